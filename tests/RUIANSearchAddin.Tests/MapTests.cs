/*
 * Checks that a search result's map geometry moves the map's extent and scale, and that its
 * feature becomes the selection in the layer that shows its dataset. The constructor resets the
 * shared host before each test, so every asserted extent or selection comes from the call under
 * test. Results come from a real full-text search. The map-results dataset and key that Find
 * passes decide which table supplies the geometry and which layer gets the selection. Layer opens
 * feature classes from the database workspace and adds them to the map.
 */
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using RUIANSearchAddin.Helpers;
using RUIANSearchAddin.Models;
using Xunit;
using Envelope = NetTopologySuite.Geometries.Envelope;

namespace RUIANSearchAddin.Tests
{
    /// <summary>Jobs 9 and 10: a result's geometry on the map, and its selection in the map's layer.</summary>
    public class MapTests
    {
        private readonly MapModel _map;

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one: it clears the
        /// layers so a selection test sees only its own, and it sets the 5000 scale and the
        /// 100-unit square extent that the pan assertions depend on.
        /// </summary>
        public MapTests()
        {
            Host.Start();
            Host.Map.ClearLayers();
            Host.Map.MapScale = 5000;
            Host.Map.Extent = new EnvelopeClass(new Envelope(0, 100, 0, 100));
            _map = new MapModel();
        }

        /// <summary>
        /// With both optional arguments null, no map-results dataset is configured, so geometry
        /// comes from the full-text dataset by its OID. Taking [0] relies on the search returning
        /// at least one row, which holds because an unmatched search returns the no-result row.
        /// </summary>
        private static FtsResultModel Find(string text, string mapResultsDataset = null, string key = null)
        {
            var mapResults = new MapResultsDatasetConfig { DatasetName = mapResultsDataset, MapResultsToFtsKeyFieldName = key };
            FtsDefinitionModel definition = Database.Load(Database.Definition("20", Database.Addresses(mapResults: mapResults, ftsToMapKey: key)));
            return FtsHelper.Search(text, definition, definition.MinChars, definition.MaxLocations)[0];
        }

        private static FeatureLayerClass Layer(string name)
        {
            // Layers are opened from the same database file the definitions load from, so the
            // layer's dataset name can match a result's map-results dataset.
            var workspace = (IFeatureWorkspace)WorkspaceHelper.GetWorkspaceFromFile(Database.SdeFile);
            var layer = new FeatureLayerClass(workspace.OpenFeatureClass(name));
            Host.Map.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Returns XMin, YMin, XMax, YMax in that order, so a test can compare a whole envelope in
        /// one assert.
        /// </summary>
        private static double[] Extent() => new[] { Host.Map.Extent.XMin, Host.Map.Extent.YMin, Host.Map.Extent.XMax, Host.Map.Extent.YMax };

        [Fact]
        public void PanToAPointCentresTheExtentAndKeepsTheScaleWhileZoomSetsIt()
        {
            IGeometry point = Find("Hlavní 14", "adresni_body", "kod").GetMapResultGeometry();

            // Pan with scale -1: the asserted extent is still 100 by 100, the size the constructor
            // set, so only its position changes and the scale stays 5000.
            _map.PanZoomFlashToFeature(point, true, -1);
            Assert.Equal(new[] { -735060.0, -1045060, -734960, -1044960 }, Extent());
            Assert.Equal(5000, Host.Map.MapScale);

            // Zoom with 1000 replaces the scale with the given value.
            _map.PanZoomFlashToFeature(point, false, 1000);
            Assert.Equal(1000, Host.Map.MapScale);
        }

        [Fact]
        public void PolygonSetsItsEnvelopeAndEmptyGeometryIsReported()
        {
            // For a polygon the extent becomes its envelope, 200 wide by 400 tall, rather than a
            // 100-unit extent around a point.
            _map.PanZoomFlashToFeature(Find("Café", "budovy", "adresa").GetMapResultGeometry(), false, 1000);
            Assert.Equal(new[] { -744100.0, -1044200, -743900, -1043800 }, Extent());

            // Messages are collected only inside this block, so Single proves that exactly one
            // message was reported.
            using (var messages = new UserMessages())
            {
                _map.PanZoomFlashToFeature(Find("Nová").GetMapResultGeometry(), true, -1);
                Assert.Equal("Prvek nemá geometrii, nelze provést akci.", Assert.Single(messages.Received).Message);
                // The extent is unchanged from the polygon zoom, so a result with empty geometry
                // reports a message and does not move the map.
                Assert.Equal(new[] { -744100.0, -1044200, -743900, -1043800 }, Extent());
            }
        }

        [Fact]
        public void GeometryComesFromTheFtsDatasetByOidWhenThereIsNoKey()
        {
            FtsResultModel result = Find("Hlavní 14");

            // When no key is configured, the id field falls back to objectid.
            Assert.Equal("objectid", result.MapResultIdFieldName);
            Assert.Equal(-735000, ((IPoint)result.GetMapResultGeometry()).X);
        }

        [Fact]
        public void SelectionBecomesTheResultsFeatureInTheLayerShowingItsDataset()
        {
            FeatureLayerClass points = Layer("ruian.adresni_body");
            FeatureLayerClass buildings = Layer("ruian.budovy");

            _map.SelectFeatureInMapResultsLayer(Find("Hlavní 14", "adresni_body", "kod"));
            // The second selection, in a different layer, leaves the first layer's selection in
            // place, so both layers end up with their own feature.
            _map.SelectFeatureInMapResultsLayer(Find("Café", "budovy", "adresa"));

            Assert.Equal(new[] { 3 }, points.SelectedOids);
            Assert.Equal(new[] { 1 }, buildings.SelectedOids);
        }

        [Fact]
        public void TextKeyOfDigitsWithLeadingZerosFindsAndSelectsItsFeature()
        {
            FeatureLayerClass buildings = Layer("ruian.budovy");
            var mapResults = new MapResultsDatasetConfig { DatasetName = "budovy", MapResultsToFtsKeyFieldName = "cislo" };
            FtsDefinitionModel definition = Database.Load(Database.Definition("20", Database.Addresses(mapResults: mapResults, ftsToMapKey: "adresa")));
            // The key "007" is passed as text. The lookup through the cislo field must keep its
            // leading zeros to reach feature 1, which the next two asserts check through both
            // geometry and selection.
            var result = new FtsResultModel(definition.FtsDatasets[0], "Café O'Neill 7, Praha", "5", "1005", "007");

            Assert.Equal(-744100, result.GetMapResultGeometry().Envelope.XMin);
            _map.SelectFeatureInMapResultsLayer(result);
            Assert.Equal(new[] { 1 }, buildings.SelectedOids);
        }

        [Fact]
        public void MissingLayerIsReportedAndBrokenLayerThrows()
        {
            FtsResultModel result = Find("Hlavní 14", "adresni_body", "kod");
            using (var messages = new UserMessages())
            {
                // No layer was added, so the missing layer is reported as a message and nothing is
                // thrown.
                _map.SelectFeatureInMapResultsLayer(result);
                Assert.Contains("nepodařilo nalézt vrstvu pro dataset ruian.adresni_body", Assert.Single(messages.Received).Message);
            }

            // A layer built over a table that is then dropped stays in the map but no longer
            // works, so this time selection throws instead of reporting a message.
            Database.Execute("CREATE TABLE ruian.adresni_body_stare (objectid serial PRIMARY KEY, shape geometry(Point, 5514))");
            Layer("ruian.adresni_body_stare");
            Database.Execute("DROP TABLE ruian.adresni_body_stare");

            Assert.Contains("není však validní", Assert.Throws<Exception>(() => _map.SelectFeatureInMapResultsLayer(result)).Message);
        }
    }
}
