/*
 * Builds one runtime full-text search definition from its JSON configuration. It opens the SDE
 * workspace named by the connection file and resolves each listed dataset, the optional
 * map-results datasets and an optional spatial filter geometry against that workspace. The
 * constructor is private, so the static TrySetFtsDefinition is the only way to create an instance.
 * For each dataset it asks FtsHelper for a query template and wraps the results in an
 * FtsDatasetDefinitionModel. A failure is reported to the user as an error UserMessage through the
 * MVVM Light messenger, and the method returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GalaSoft.MvvmLight.Messaging;
using RUIANSearchAddin.Messages;
using RUIANSearchAddin.Helpers;

namespace RUIANSearchAddin.Models
{
    public class FtsDefinitionModel
    {
        private string _ftsName;
        private int _maxLocations;
        private int _minChars;
        private IGeometry _spatialFilterGeometry;
        private List<FtsDatasetDefinitionModel> _ftsDatasets;
        /// <summary>
        /// The constructor sets this to false for every new definition.
        /// </summary>
        private bool _isActive;

        public string FtsName
        {
            get { return _ftsName; }
            private set { _ftsName = value; }
        }

        public int MaxLocations
        {
            get { return _maxLocations; }
            set { _maxLocations = value; }
        }

        public int MinChars
        {
            get { return _minChars; }
            set { _minChars = value; }
        }

        public IGeometry SpatialFilterGeometry
        {
            get { return _spatialFilterGeometry; }
            set { _spatialFilterGeometry = value; }
        }

        public List<FtsDatasetDefinitionModel> FtsDatasets
        {
            get { return _ftsDatasets; }
            set { _ftsDatasets = value; }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        private FtsDefinitionModel(string ftsName, int maxLocations, int minChars, List<FtsDatasetDefinitionModel> ftsDatasets, IGeometry spatialFilterGeometry)
        {
            FtsName = ftsName;
            MaxLocations = maxLocations;
            MinChars = minChars;
            FtsDatasets = ftsDatasets;
            SpatialFilterGeometry = spatialFilterGeometry;
            IsActive = false;

        }

        /// <summary>
        /// Returns null rather than throwing, so callers must check the result. Exceptions from the
        /// steps below, including the ones thrown here on purpose, all land in the catch block.
        /// </summary>
        public static FtsDefinitionModel TrySetFtsDefinition(FtsDefinitionConfig ftsDefinition)
        {
            try
            {
                IWorkspace sdeWorkspace = WorkspaceHelper.GetWorkspaceFromFile(ftsDefinition.SdeConnectFile);
                // A workspace that cannot be opened aborts the whole definition, because every
                // dataset is looked up in it.
                if (sdeWorkspace == null) { throw new Exception(String.Format("Nepodařilo otevřít workspace {0}.", ftsDefinition.SdeConnectFile)); }
                //dataset
                List<FtsDatasetDefinitionModel> ftsDatasets = new List<FtsDatasetDefinitionModel>();
                FtsDatasetDefinitionModel ftsDatasetDefinitionModel;
                IDataset ftsDSet, mapResultsDatasetLocal;
                string mapResultsToFtsKeyFieldName, fieldNameUrlId, goToUrl, goToUrlLabel;
                // A null FtsDatasets list makes this loop throw, and the catch turns that into a
                // null result. An empty list yields a definition with no datasets.
                foreach (FtsDatasetConfig ftsDataset in ftsDefinition.FtsDatasets)
                {
                    //fts dataset
                    ftsDSet = WorkspaceHelper.GetDatasetByNameFromWorkspace(ftsDataset.DatasetName, sdeWorkspace, esriDatasetType.esriDTAny);
                    if (ftsDSet == null) { throw new Exception(String.Format("Nepodařilo se nalézt dataset {0}.", ftsDataset.DatasetName)); }

                    //map results dataset
                    mapResultsDatasetLocal = null;
                    if (ftsDataset.MapResultsDataset != null && !String.IsNullOrEmpty(ftsDataset.MapResultsDataset.DatasetName))
                    {
                         mapResultsDatasetLocal = WorkspaceHelper.GetDatasetByNameFromWorkspace(ftsDataset.MapResultsDataset.DatasetName, sdeWorkspace, esriDatasetType.esriDTAny);
                    }
                    // If no map-results dataset is configured or found, results are located in the
                    // FTS dataset itself, so a missing map-results dataset is not an error.
                    if (mapResultsDatasetLocal == null) { mapResultsDatasetLocal = ftsDSet;}

                    //vazebni pole mezi FTS FC a Map Results
                    if (String.IsNullOrEmpty(ftsDataset.FieldNameFts)) { throw new Exception(String.Format("Fts pole pro dataset {0} není v konfiguračním souboru definováno.", ftsDataset.DatasetName)); }
                    mapResultsToFtsKeyFieldName = string.Empty;
                    if (ftsDataset.MapResultsDataset != null) { mapResultsToFtsKeyFieldName = ftsDataset.MapResultsDataset.MapResultsToFtsKeyFieldName; }
                    fieldNameUrlId = string.Empty;
                    if (!string.IsNullOrEmpty(ftsDataset.FieldNameUrlId)) { fieldNameUrlId = ftsDataset.FieldNameUrlId; }
                    goToUrl = string.Empty;
                    if (!string.IsNullOrEmpty(ftsDataset.GoToUrl)) { goToUrl = ftsDataset.GoToUrl; }
                    goToUrlLabel = string.Empty;
                    if (!string.IsNullOrEmpty(ftsDataset.GoToUrlLabel)) { goToUrlLabel = ftsDataset.GoToUrlLabel; }

                    //fts query template
                    FtsConfigModel ftsConfigModel;
                    // A dataset with no query template is skipped without notice, so the
                    // definition can end up with fewer datasets than configured.
                    if (FtsHelper.TryGetFtsQueryTemplate(ftsDSet, ftsDefinition, out ftsConfigModel))
                    {
                        ftsDatasetDefinitionModel = new FtsDatasetDefinitionModel(ftsDSet, ftsDataset.FieldNameFts, ftsDataset.FtsToMapResultsKeyFieldName, mapResultsDatasetLocal, mapResultsToFtsKeyFieldName, ftsConfigModel, ftsDataset.SearchStringReqs, goToUrl, goToUrlLabel, fieldNameUrlId);
                        ftsDatasets.Add(ftsDatasetDefinitionModel);
                    }

                }
                int maxLocations;
                // Non-numeric or missing values fall back to defaults. For example, maxLocations
                // "abc" gives 20, and a missing minChars gives 3.
                if (!Int32.TryParse(ftsDefinition.MaxLocations, out maxLocations)) { maxLocations = 20; }
                int minChars;
                if (!Int32.TryParse(ftsDefinition.MinChars, out minChars)) { minChars = 3; }
                //spatial filter
                IGeometry spatialFilterGeometry = null;
                IDataset spatialFilterDataset;
                // The spatial filter applies only when the dataset name, ID field and ID values
                // are all filled. If the dataset cannot be found, the filter stays null and no
                // error is raised.
                if (ftsDefinition.SpatialFilter != null && !String.IsNullOrEmpty(ftsDefinition.SpatialFilter.DatasetName) && !String.IsNullOrEmpty(ftsDefinition.SpatialFilter.IdFieldName) && !String.IsNullOrEmpty(ftsDefinition.SpatialFilter.IdValues))
                {
                    //najit dataset
                    spatialFilterDataset = WorkspaceHelper.GetDatasetByNameFromWorkspace(ftsDefinition.SpatialFilter.DatasetName, sdeWorkspace, esriDatasetType.esriDTAny);
                    if (spatialFilterDataset != null)
                    {
                        //getGeom a set spatialFilter
                        spatialFilterGeometry = FtsHelper.GetGeometryForSpatialFilter(spatialFilterDataset, ftsDefinition.SpatialFilter.IdFieldName, ftsDefinition.SpatialFilter.IdValues);
                    }
                }

                return new FtsDefinitionModel(ftsDefinition.FtsName, maxLocations, minChars, ftsDatasets, spatialFilterGeometry);
            }
            catch (Exception exc)
            {
                // The message carries the full exception text twice: once inside the formatted
                // summary and once as the separate detail argument.
                Messenger.Default.Send(new UserMessage(String.Format("Nepodařilo se vytvořit konfiguraci pro fulltextové vyhledávání {0}. \n\n Chyba: {1}",ftsDefinition.FtsName, exc.ToString()),exc.ToString(), UserMessageType.Error));
                return null;
            }
            
        }
    }
}
