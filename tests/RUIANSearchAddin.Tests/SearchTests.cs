/*
 * Runs the full-text search the way the panel does, with the loaded definition's own minimum
 * length and result cap, against the test database. The tests cover the keys reported for each
 * hit, the cutoff for short text, the single no-result row, datasets skipped by their
 * search-string requirement, one cap shared across datasets, and a spatial filter built from
 * polygon features. Each test loads its own definition, so the tests share no state.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;
using RUIANSearchAddin.Helpers;
using RUIANSearchAddin.Models;
using Xunit;

namespace RUIANSearchAddin.Tests
{
    /// <summary>Job 6: the search as the panel runs it, with the definition's own limits.</summary>
    public class SearchTests
    {
        private static List<FtsResultModel> Search(string text, FtsDefinitionModel definition)
        {
            // The definition supplies MinChars and MaxLocations, so the tests see exactly the
            // limits that the definition string sets.
            return FtsHelper.Search(text, definition, definition.MinChars, definition.MaxLocations);
        }

        [Fact]
        public void TextOfSeveralTokensFindsTheMatchingAddresses()
        {
            var mapResults = new MapResultsDatasetConfig { DatasetName = "adresni_body", MapResultsToFtsKeyFieldName = "kod" };
            FtsDefinitionModel definition = Database.Load(Database.Definition("20", Database.Addresses(mapResults: mapResults, ftsToMapKey: "kod")));

            // The surrounding spaces do not stop the match. Ordering by IdValue gives the asserts
            // a fixed order that does not depend on the order the database returns.
            List<FtsResultModel> results = Search(" Hlavní 12 ", definition).OrderBy(r => r.IdValue).ToList();

            Assert.Equal(new[] { "Hlavní 12, Praha", "Hlavní 12, Brno" }, results.Select(r => r.Label));
            Assert.Equal(new[] { "1", "3" }, results.Select(r => r.OidValue));
            Assert.Equal(new[] { "1001", "1003" }, results.Select(r => r.IdValue));
            // With a key configured, the map id field is kod, and its values match IdValue.
            Assert.All(results, r => Assert.Equal("kod", r.MapResultIdFieldName));
            Assert.Equal(new[] { "1001", "1003" }, results.Select(r => r.MapResultIdFieldValue));
        }

        [Fact]
        public void ShortTextFindsNothingAndOddCharactersOrNoMatchGiveTheNoResultRow()
        {
            FtsDefinitionModel definition = Database.Load(Database.Definition("20", Database.Addresses()));

            // Text this short yields an empty list, not the no-result row.
            Assert.Empty(Search("Hl ", definition));
            // Quote-and-comment text is searched as plain text: like an unmatched word, it gives
            // the no-result row and raises no error.
            foreach (string text in new[] { "Hlavní'); --", "Neexistující" })
            {
                FtsResultModel result = Assert.Single(Search(text, definition));
                // The no-result row is told apart by the OID "-1".
                Assert.Equal("-1", result.OidValue);
                Assert.Equal("Nebyly nalezeny žádné výsledky", result.Label);
            }
        }

        [Fact]
        public void ResultsOfATableWithoutKeyAndItsNoResultRowAreKeyedByItsOid()
        {
            var streets = new FtsDatasetConfig { DatasetName = "ulice", FieldNameFts = "nazev", SearchStringReqs = "alpha" };
            FtsDefinitionModel definition = Database.Load(Database.Definition("20", streets));

            FtsResultModel result = Assert.Single(Search("Nová", definition));
            Assert.Equal(new[] { "objectid", "2" }, new[] { result.MapResultIdFieldName, result.MapResultIdFieldValue });
            // The no-result row carries "-1" as its map id value as well.
            Assert.Equal("-1", Assert.Single(Search("Neexistující", definition)).MapResultIdFieldValue);
        }

        [Fact]
        public void AlphanumericDatasetIsSkippedForTextWithoutDigitAndMaxLocationsCapsAllDatasets()
        {
            // Both address datasets share a cap of 3, and the first one accepts only alphanumeric
            // text.
            FtsDefinitionModel definition = Database.Load(Database.Definition("3", Database.Addresses("alphanumeric"), Database.Addresses()));

            List<FtsResultModel> words = Search("Hlavní", definition);
            List<FtsResultModel> withNumber = Search("Hlavní 12", definition);

            // Text without a digit skips dataset 0, so all three hits come from dataset 1. With a
            // digit, dataset 0 gives two hits and dataset 1 one, and the cap of 3 applies to the
            // total.
            Assert.Equal(3, words.Count);
            Assert.All(words, r => Assert.Same(definition.FtsDatasets[1], r.FtsDatasetDefinition));
            Assert.Equal(new[] { 0, 0, 1 }, withNumber.Select(r => definition.FtsDatasets.IndexOf(r.FtsDatasetDefinition)));
        }

        [Fact]
        public void SpatialFilterKeepsOnlyAddressesInTheUnionOfItsPolygons()
        {
            FtsDefinitionConfig config = Database.Definition("20", Database.Addresses());
            // IdValues is a comma-separated list of kod values, and the polygons of those features
            // are unioned.
            config.SpatialFilter = new SpatialFilter { DatasetName = "obce", IdFieldName = "kod", IdValues = "1,2" };
            FtsDefinitionModel definition = Database.Load(config);

            IEnvelope union = definition.SpatialFilterGeometry.Envelope;
            List<FtsResultModel> results = Search("Hlavní", definition);

            // The union's envelope spans both polygons, from -750000 to -730000 in X and from
            // -1050000 to -1040000 in Y.
            Assert.Equal(new[] { -750000.0, -1050000, -730000, -1040000 }, new[] { union.XMin, union.YMin, union.XMax, union.YMax });
            Assert.Equal(new[] { "Hlavní 12, Praha", "Hlavní 14, Praha" }, results.Select(r => r.Label).OrderBy(l => l));
        }

        [Fact]
        public void SpatialFilterOnDatasetWithoutPolygonsIsReportedAndLeftOut()
        {
            FtsDefinitionConfig config = Database.Definition("20", Database.Addresses());
            // The filter names a dataset without polygons. Loading reports a message about the
            // geometry type and leaves SpatialFilterGeometry null instead of throwing.
            config.SpatialFilter = new SpatialFilter { DatasetName = "adresni_body", IdFieldName = "kod", IdValues = "1001" };

            using (var messages = new UserMessages())
            {
                FtsDefinitionModel definition = Database.Load(config);

                Assert.Null(definition.SpatialFilterGeometry);
                Assert.Contains("špatný typ geometrie", Assert.Single(messages.Received).Message);
            }
        }
    }
}
