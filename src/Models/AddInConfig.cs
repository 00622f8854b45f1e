using System.Collections.Generic;
using Newtonsoft.Json;

namespace RUIANSearchAddin.Models
{
    /// <summary>
    /// Root of the JSON configuration; property names map to the JSON keys given in each
    /// JsonProperty attribute.
    /// </summary>
    public class AddInConfig
    {
        [JsonProperty("resDoubleClick")] // panFlash, panSelect, zoomFlash, zoomSelect; nezadano, cokoli jineho -> panFlash
        public string ResDoubleClick { get; set; }

        [JsonProperty("ftsDefinitions")]
        public List<FtsDefinitionConfig> FtsDefinitions { get; set; }
    }

    public class FtsDefinitionConfig
    {
        [JsonProperty("ftsDefName")]
        public string FtsName { get; set; }

        [JsonProperty("sdeConnectFile")]
        public string SdeConnectFile { get; set; }

        /// <summary>
        /// Kept as string; FtsDefinitionModel parses it and falls back to 20 when it is missing or
        /// not an integer.
        /// </summary>
        [JsonProperty("maxLocations")]
        public string MaxLocations { get; set; }

        /// <summary>
        /// Kept as string; parsed later with a fallback of 3 when missing or not an integer.
        /// </summary>
        [JsonProperty("minChars")]
        public string MinChars { get; set; }

        [JsonProperty("spatialFilter")]
        public SpatialFilter SpatialFilter { get; set; }

        [JsonProperty("ftsDatasets")]
        public List<FtsDatasetConfig> FtsDatasets { get; set; }

        [JsonProperty("ftsConfigTable")]
        public FtsTableConfig FtsConfigTable { get; set; }
    }

    public class SpatialFilter
    {
        [JsonProperty("datasetName")]
        public string DatasetName { get; set; }

        [JsonProperty("idFieldName")]
        public string IdFieldName { get; set; }

        /// <summary>
        /// Passed unchanged to FtsHelper.GetGeometryForSpatialFilter; the filter is applied only
        /// when dataset name, id field and this value are all non-empty.
        /// </summary>
        [JsonProperty("idValues")]
        public string IdValues { get; set; }
    }

    public class FtsDatasetConfig
    {
        [JsonProperty("datasetName")] // parcely, ulice, budovy...
        public string DatasetName { get; set; }

        [JsonProperty("fieldNameFts")]
        public string FieldNameFts { get; set; }

        [JsonProperty("searchStringReqs")]
        public string SearchStringReqs { get; set; }

        [JsonProperty("fieldNameUrlId")] // pokud je urceno, pouziva se pro vyhledavani url adresy, pokud ne, pouziva se OID
        public string FieldNameUrlId { get; set; }

        [JsonProperty("goToUrl")] // url adresa pro akci url do external browser
        public string GoToUrl { get; set; }

        [JsonProperty("goToUrlLabel")] // nazev itemu pro kontextove menu
        public string GoToUrlLabel { get; set; }

        [JsonProperty("ftsToMapResultsKeyFieldName")] // ID pole pro selectFeature v map
        public string FtsToMapResultsKeyFieldName { get; set; }

        /// <summary>
        /// When null or its dataset name is empty, the FTS dataset itself is used for map results.
        /// </summary>
        [JsonProperty("mapResultsDataset")]
        public MapResultsDatasetConfig MapResultsDataset { get; set; }
    }

    public class FtsTableConfig
    {
        [JsonProperty("tableName")] // tableParcel, tableUlice, tableBudovy...
        public string TableName { get; set; }

        [JsonProperty("fieldNameFtsTable")] // fts pole v tabulce fts
        public string FieldNameFtsTable { get; set; }

        [JsonProperty("fieldNameFts")] // fts cislo v tabulce fts
        public string FieldNameFts { get; set; }

        [JsonProperty("fieldNameFtsConfig")] // field fts ve vyhledavaci tabulce- vazebni na tabulku fts
        public string FieldNameFtsConfig { get; set; }
    }

    public class MapResultsDatasetConfig
    {
        [JsonProperty("datasetName")] // dataset, na kterou se ma dat externi odkaz, pro Adresni body tez FeatureClass na osite polygony
        public string DatasetName { get; set; }

        /// <summary>
        /// When this is empty on a result, the FTS dataset's OID field is used as the map key
        /// instead.
        /// </summary>
        [JsonProperty("mapResultsToFtsKeyFieldName")] // ID pole v osite polygony pro zaslani jako vazebne do FTS
        public string MapResultsToFtsKeyFieldName { get; set; }
    }
}
