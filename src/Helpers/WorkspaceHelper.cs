using System;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace RUIANSearchAddin.Helpers
{
    /// <summary>
    /// Opens geodatabase workspaces from connection files and reads single geometries from them;
    /// every COM cursor opened here is released before returning.
    /// </summary>
    public static class WorkspaceHelper
    {
        /// <summary>
        /// Ziska workspace (sde nebo gdb) na zaklade cesty
        /// </summary>
        /// <param name="workspaceFilePath">Cesta k souboru .sde nebo .gdb</param>
        /// <returns>Workspace</returns>
        public static IWorkspace GetWorkspaceFromFile(string workspaceFilePath)
        {
            // The exception names a parameter that does not exist on this method, so callers
            // catching by ParamName will not see "workspaceFilePath".
            if (string.IsNullOrEmpty(workspaceFilePath))
                throw new ArgumentNullException("workspaceFileRelativePath");

            // Stays null when the extension is neither .gdb nor .sde or the workspace does not
            // exist, so callers must check the result for null.
            IWorkspace myWs = null;
            string workspaceFactory = string.Empty;

            // pokud je poskytnuta relativni cesta, dopocitam absolutni cestu k souboru se spojenim
            if (!Path.IsPathRooted(workspaceFilePath))
                workspaceFilePath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), workspaceFilePath);

            // na zaklade typu workspacu nastavim pracovni prostor
            if (Path.GetExtension(workspaceFilePath) == ".gdb")
            {
                // A file geodatabase is a folder, so Directory.Exists is used here while the .sde
                // branch uses File.Exists.
                if (!Directory.Exists(workspaceFilePath))
                {
                    throw new FileNotFoundException(string.Format("Nepodařilo se nalézt souborovou gdb {0}.", workspaceFilePath));
                }

                // The ProgID is resolved through COM at run time, so this string must match the
                // registered factory name exactly.
                workspaceFactory = "esriDataSourcesGDB.FileGDBWorkspaceFactory";
            }
            else if (Path.GetExtension(workspaceFilePath) == ".sde")
            {
                if (!File.Exists(workspaceFilePath))
                {
                    throw new FileNotFoundException(string.Format("Nepodařilo se nalézt sde soubor připojení {0}.", workspaceFilePath));
                }

                workspaceFactory = "esriDataSourcesGDB.SdeWorkspaceFactory";
            }

            // vytvorim instanci workspace
            if (!string.IsNullOrEmpty(workspaceFactory))
            {
                // CreateObject activates the factory by its ProgID and throws for an unregistered
                // one.
                // OpenFromFile runs twice, once for the Exists check and once for the result, so
                // every successful call opens the workspace two times.
                IWorkspaceFactory aWorkspaceFactory = (IWorkspaceFactory)Microsoft.VisualBasic.Interaction.CreateObject(workspaceFactory);

                // pokud se podari otevrit pracovni prostor, nastavim ho jako vystup
                if (aWorkspaceFactory.OpenFromFile(workspaceFilePath, 0).Exists())
                    myWs = aWorkspaceFactory.OpenFromFile(workspaceFilePath, 0);
            }

            return myWs;
        }

        /// <summary>
        /// Finds the first dataset of the given type whose name matches exactly or whose last
        /// dot-separated part matches, so "owner.Table" is found by "Table". Returns null when
        /// nothing matches or either argument is missing.
        /// </summary>
        public static IDataset GetDatasetByNameFromWorkspace(string datasetName, IWorkspace workspace, esriDatasetType datasetType = esriDatasetType.esriDTFeatureClass)
        {
            IDataset returnDataset = null;

            // pokud jsou poskytem obe parametry, prohledam datovou sadu
            if (workspace != null && !string.IsNullOrEmpty(datasetName))
            {
                IEnumDatasetName datasets = workspace.get_DatasetNames(datasetType);            

                IDatasetName singleDataset;
                while ((singleDataset = datasets.Next()) != null)
                {
                    // Only the text after the last dot is compared, so "db.owner.Table" also
                    // matches "Table"; if two owners hold the same table name, the first one
                    // enumerated is returned.
                    if (singleDataset.Name == datasetName || (singleDataset.Name.Contains(".") && (singleDataset.Name.Substring(singleDataset.Name.LastIndexOf(".") + 1) == datasetName)))
                    {
                        // A match that is not an IName stops the loop anyway and leaves the result
                        // null.
                        if (singleDataset is IName)
                            returnDataset = ((IName)singleDataset).Open() as IDataset;

                        break;
                    }
                }


            }

            return returnDataset;
        }

        /// <summary>
        /// Returns the shape of the first feature whose field equals the value, or null when no
        /// feature matches.
        /// </summary>
        public static IGeometry GetMapResultGeometryByFtsField(IDataset dataset, string fieldName, string fieldValue)
        {
            IGeometry returnGeometry = null;

            // kontroluju parametry
            if (dataset == null)
                throw new ArgumentNullException("dataset");

            if (string.IsNullOrEmpty(fieldValue))
                throw new ArgumentNullException("fieldValue");

            if (string.IsNullOrEmpty(fieldName))
                throw new ArgumentNullException("fieldName");

            // query filtr pro dotaz na JEN tu zaznam, ktery chci, tedy na konkretni identifikator
            IFeatureClass featureClass = dataset as IFeatureClass;

            IQueryFilter queryFilter = new QueryFilterClass();

            // nastavim sql dotaz - predpokladam, ze chci ziskat hodnotu konkretniho policka zaznamu. kvuli tomu muze jit o cislo nebo o retezec
            string whereClause = string.Empty;
            int tryParseTmp;
            // A value that parses as Int32 is written without quotes unless the field is a text
            // field, so "007" in a text field stays '007'.
            IField field = featureClass.Fields.get_Field(featureClass.Fields.FindField(fieldName));
            if (field.Type != esriFieldType.esriFieldTypeString && Int32.TryParse(fieldValue, out tryParseTmp))
            {
                whereClause = string.Format("{0} = {1}", fieldName, tryParseTmp);
            }
            else
            {
                // Single quotes are doubled so a value like O'Neil stays one SQL literal: O'Neil
                // becomes 'O''Neil'.
                whereClause = string.Format("{0} = '{1}'", fieldName, fieldValue.Replace("'", "''"));
            }

            queryFilter.WhereClause = whereClause;

            // chci, aby dotaz vratil JEN pole s geometrii
            queryFilter.SubFields = featureClass.ShapeFieldName;

            // proved hledani
            using (ComReleaser comReleaser = new ComReleaser())
            {
                // A recycling cursor reuses one feature object, which is fine here because only
                // the first feature's Shape is read.
                IFeatureCursor featureCursor = featureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(featureCursor);

                if (featureCursor != null)
                {
                    IFeature feature = featureCursor.NextFeature();
                    if (feature != null)
                        returnGeometry = feature.Shape;
                }
            }

            return returnGeometry;
        }
    }
}
