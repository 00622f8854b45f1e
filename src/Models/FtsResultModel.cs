/*
 * Holds one full-text search hit: the matched text, its object ID and ID values, and the key
 * needed to find the matching feature in the map-results dataset. The constructor decides which
 * field and value identify that feature. GetMapResultGeometry passes that pair to WorkspaceHelper
 * to fetch the geometry.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using RUIANSearchAddin.Helpers;

namespace RUIANSearchAddin.Models
{
    public class FtsResultModel
    {
        private string _oidValue;
        private string _idValue;
        private string _ftsFieldValue;
        private string _label;
        private FtsDatasetDefinitionModel _ftsDatasetDefinition;
        private string _mapResultIdFieldName;
        private string _mapResultIdFieldValue;
        private IDataset _mapResultsDataset;

        public string OidValue
        {
            get { return _oidValue; }
            private set { _oidValue = value; }
        }

        public string IdValue
        {
            get { return _idValue; }
            private set { _idValue = value; }
        }

        public string FtsFieldValue
        {
            get { return _ftsFieldValue; }
            private set { _ftsFieldValue = value; }
        }

        public string Label
        {
            get { return _label; }
            private set { _label = value; }
        }

        public FtsDatasetDefinitionModel FtsDatasetDefinition
        {
            get { return _ftsDatasetDefinition; }
            set { _ftsDatasetDefinition = value; }
        }

        public string MapResultIdFieldName
        {
            get { return _mapResultIdFieldName; }
            private set { _mapResultIdFieldName = value; }
        }

        public string MapResultIdFieldValue
        {
            get { return _mapResultIdFieldValue; }
            private set { _mapResultIdFieldValue = value; }
        }

        public IDataset MapResultsDataset
        {
            get { return _mapResultsDataset; }
            private set { _mapResultsDataset = value; }
        }

        public FtsResultModel(FtsDatasetDefinitionModel ftsDatasetDefinition, string ftsFieldValue, string oidValue, string idValue, string ftsToMapResultsKeyFieldValue)
        {
            FtsFieldValue = ftsFieldValue;
            // The label shown for a hit is simply the matched FTS text.
            Label = String.Format("{0}", ftsFieldValue);
            FtsDatasetDefinition = ftsDatasetDefinition;
            OidValue = oidValue;
            IdValue = idValue;
            MapResultsDataset = ftsDatasetDefinition.MapResultsDataset;
            // Chooses how the map-results feature is identified. A non-empty key value from the
            // FTS row pairs with the configured MapResultsToFtsKeyFieldName; otherwise the hit
            // falls back to the object ID. For example, a key value of "1234" gives the configured
            // key field with "1234", while an empty key gives the OID field name with OidValue.
            if (!String.IsNullOrEmpty(ftsToMapResultsKeyFieldValue))
            {
                MapResultIdFieldName = ftsDatasetDefinition.MapResultsToFtsKeyFieldName;
                MapResultIdFieldValue = ftsToMapResultsKeyFieldValue;
            }
            else
            {
                // A feature class is also an ITable, so this serves a table and a feature class alike.
                MapResultIdFieldName = (ftsDatasetDefinition.FtsDataset as ITable).OIDFieldName;
                MapResultIdFieldValue = OidValue;
            }
        }

        /// <summary>
        /// The geometry is fetched on each call and is not cached in the model.
        /// </summary>
        public IGeometry GetMapResultGeometry()
        {
            return WorkspaceHelper.GetMapResultGeometryByFtsField(this.FtsDatasetDefinition.MapResultsDataset, MapResultIdFieldName, MapResultIdFieldValue);
        }
    }
}
