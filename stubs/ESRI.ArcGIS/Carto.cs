// Stand-in for ArcObjects' map and layers (ESRI.ArcGIS.Carto): not ESRI's code, written from the
// add-in's calls. The map only holds its extent, scale and layers; a feature layer's selection is
// computed by running the query on its feature class.
using System.Collections.Generic;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public enum esriSelectionResultEnum
    {
        esriSelectionResultNew = 0
    }

    public interface ILayer
    {
        bool Valid { get; }
    }

    public interface IEnumLayer
    {
        ILayer Next();
    }

    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; }
    }

    public interface IFeatureSelection
    {
        void SelectFeatures(IQueryFilter Filter, esriSelectionResultEnum Method, bool justOne);
    }

    public interface IMap
    {
        IEnumLayer get_Layers(UID uid, bool recursive);

        ISpatialReference SpatialReference { get; set; }

        double MapScale { get; set; }
    }

    public interface IActiveView
    {
        IEnvelope Extent { get; set; }

        IMap FocusMap { get; }

        IScreenDisplay ScreenDisplay { get; }

        void Refresh();
    }

    public class MapClass : IMap, IActiveView
    {
        private readonly List<ILayer> _layers = new List<ILayer>();

        public ISpatialReference SpatialReference { get; set; }

        public double MapScale { get; set; }

        public IEnvelope Extent { get; set; }

        public IMap FocusMap => this;

        public IScreenDisplay ScreenDisplay { get; } = new ScreenDisplayClass();

        public void AddLayer(ILayer layer)
        {
            _layers.Add(layer);
        }

        public void ClearLayers()
        {
            _layers.Clear();
        }

        /// <summary>The map has no group layers and no layer kinds to filter by, so every layer is listed.</summary>
        public IEnumLayer get_Layers(UID uid, bool recursive)
        {
            return new EnumLayer(_layers.GetEnumerator());
        }

        public void Refresh()
        {
        }

        private class EnumLayer : IEnumLayer
        {
            private readonly IEnumerator<ILayer> _layers;

            public EnumLayer(IEnumerator<ILayer> layers)
            {
                _layers = layers;
            }

            public ILayer Next() => _layers.MoveNext() ? _layers.Current : null;
        }
    }

    /// <summary>A layer over a feature class; as a dataset it is its feature class.</summary>
    public class FeatureLayerClass : IFeatureLayer, IFeatureSelection, IDataset
    {
        public FeatureLayerClass(IFeatureClass featureClass)
        {
            FeatureClass = featureClass;
        }

        public IFeatureClass FeatureClass { get; }

        /// <summary>Object ids of the selected features.</summary>
        public List<int> SelectedOids { get; } = new List<int>();

        private IDataset Dataset => (IDataset)FeatureClass;

        public string BrowseName => Dataset.BrowseName;

        public IWorkspace Workspace => Dataset.Workspace;

        public esriDatasetType Type => Dataset.Type;

        /// <summary>Valid while the feature class is still in its workspace.</summary>
        public bool Valid => ((IWorkspace2)Workspace).get_NameExists(esriDatasetType.esriDTFeatureClass, BrowseName);

        public void SelectFeatures(IQueryFilter Filter, esriSelectionResultEnum Method, bool justOne)
        {
            // Only a new selection is asked for: it replaces the old one.
            SelectedOids.Clear();

            IFeatureCursor cursor = FeatureClass.Search(Filter, false);
            int oidIndex = cursor.FindField(FeatureClass.OIDFieldName);
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
            {
                int oid = System.Convert.ToInt32(feature.get_Value(oidIndex));
                if (!SelectedOids.Contains(oid))
                    SelectedOids.Add(oid);
                if (justOne)
                    break;
            }
        }
    }
}
