/*
 * Holds one full-text-search dataset definition: the FTS dataset and its searched field, the
 * parsed query templates, a link to a map-results dataset through a key field on each side, and an
 * optional URL with its label. Every value arrives through the constructor; FtsDataset, GoToUrl
 * and GoToUrlLabel stay publicly settable, while the other properties cannot change from outside
 * after construction.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Newtonsoft.Json;
using RUIANSearchAddin.Helpers;

namespace RUIANSearchAddin.Models
{
    public class FtsDatasetDefinitionModel
    {
        private IDataset _ftsDataset;
        private string _fieldNameFts;
        private string _goToUrl;
        private string _goToUrlLabel;
        private string _searchStringReqs;
        private FtsConfigModel _ftsQueryConfig;
        private string _fieldNameUrlId;
        /// <summary>
        /// _fieldNameRelToMapResultsDataset backs FtsToMapResultsKeyFieldName and
        /// _fieldNameRelToFtsDataset backs MapResultsToFtsKeyFieldName, so field and property names
        /// describe the same key from opposite ends.
        /// </summary>
        private string _fieldNameRelToMapResultsDataset;
        private IDataset _mapResultsDataset;
        private string _fieldNameRelToFtsDataset;

        public IDataset FtsDataset
        {
            get { return _ftsDataset; }
            set { _ftsDataset = value; }
        }

        public string FieldNameFts
        {
            get { return _fieldNameFts; }
            private set { _fieldNameFts = value; }
        }

        public string GoToUrl
        {
            get { return _goToUrl; }
            set { _goToUrl = value; }
        }

        public string GoToUrlLabel
        {
            get { return _goToUrlLabel; }
            set { _goToUrlLabel = value; }
        }

        public string SearchStringReqs
        {
            get { return _searchStringReqs; }
            private set { _searchStringReqs = value; }
        }

        /// <summary>
        /// Holds the templates parsed by FtsConfigModel; the constructor parameter that fills it is
        /// named ftsQueryTemplate.
        /// </summary>
        public FtsConfigModel FtsQueryConfig
        {
            get { return _ftsQueryConfig; }
            private set { _ftsQueryConfig = value; }
        }

        public string FieldNameUrlId
        {
            get { return _fieldNameUrlId; }
            private set { _fieldNameUrlId = value; }
        }

        public string FtsToMapResultsKeyFieldName
        {
            get { return _fieldNameRelToMapResultsDataset; }
            private set { _fieldNameRelToMapResultsDataset = value; }
        }

        public IDataset MapResultsDataset
        {
            get { return _mapResultsDataset; }
            private set { _mapResultsDataset = value; }
        }

        public string MapResultsToFtsKeyFieldName
        {
            get { return _fieldNameRelToFtsDataset; }
            private set { _fieldNameRelToFtsDataset = value; }
        }

        /// <summary>
        /// Inicializuje definici FTS datasetu ze zadanych parametru. 
        /// </summary>
        public FtsDatasetDefinitionModel(IDataset ftsDataset, string fieldNameFts, string fieldNameRelToMapResultsDataset, IDataset mapResultsDataset, string fieldNameRelToFtsDataset, FtsConfigModel ftsQueryTemplate, string searchStringReqs, string goToUrl, string goToUrlLabel, string fieldNameUrlId)
        {
            // Each argument is stored as given, with no null or emptiness checks, so a missing
            // value shows up only where a caller uses it.
            this.FtsDataset = ftsDataset;
            this.FieldNameFts = fieldNameFts;
            this.FtsQueryConfig = ftsQueryTemplate;
            this.SearchStringReqs = searchStringReqs;
            this.GoToUrl = goToUrl;
            this.GoToUrlLabel = goToUrlLabel;
            this.FieldNameUrlId = fieldNameUrlId;
            // Both key field names are plain strings, so swapping fieldNameRelToMapResultsDataset
            // and fieldNameRelToFtsDataset at a call site compiles and silently crosses the two
            // keys.
            this.FtsToMapResultsKeyFieldName = fieldNameRelToMapResultsDataset;
            this.MapResultsDataset = mapResultsDataset;
            this.MapResultsToFtsKeyFieldName = fieldNameRelToFtsDataset;

        }


    }
}
