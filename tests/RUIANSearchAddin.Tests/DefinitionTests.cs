/*
 * Loads search definitions through Database.Load and checks the results. It covers the shipped
 * config.json definition, the fallbacks for limits that are missing or not numbers, and
 * owner-qualified table names. It also checks the user messages sent when a connection file, a
 * dataset or a dataset's FTS configuration is missing.
 */
using RUIANSearchAddin.Models;
using Xunit;

namespace RUIANSearchAddin.Tests
{
    /// <summary>Job 4: search definitions load from the configuration and the database.</summary>
    public class DefinitionTests
    {
        [Fact]
        public void ShippedConfigurationLoadsItsDefinitionWithDatasetTemplateAndLimits()
        {
            FtsDefinitionConfig config = new AddInConfigModel("config/config.json").Config.FtsDefinitions[0];
            // Only the connection file is swapped, so everything else checked below comes from the
            // shipped config and the rows that ruian.sql creates.
            config.SdeConnectFile = Database.SdeFile;

            FtsDefinitionModel definition = Database.Load(config);

            Assert.Equal("Adresní místa", definition.FtsName);
            Assert.Equal(20, definition.MaxLocations);
            Assert.Equal(3, definition.MinChars);
            Assert.Null(definition.SpatialFilterGeometry);
            FtsDatasetDefinitionModel dataset = Assert.Single(definition.FtsDatasets);
            Assert.Equal("ruian.adresni_mista", dataset.FtsDataset.BrowseName);
            Assert.Same(dataset.FtsDataset, dataset.MapResultsDataset);
            Assert.Contains("to_tsquery", dataset.FtsQueryConfig.Config.WhereClauseTemplate);
            Assert.Equal("{0}:*", dataset.FtsQueryConfig.Config.StringTemplate);
        }

        [Fact]
        public void LimitsThatAreNotNumbersFallBackAndOwnerQualifiedNamesMatch()
        {
            FtsDatasetConfig addresses = Database.Addresses(mapResults: new MapResultsDatasetConfig { DatasetName = "ruian.adresni_body" });
            // "mnoho" is not a number and MinChars is then set to null, so both limits fall back,
            // to 20 and 3.
            FtsDefinitionConfig config = Database.Definition("mnoho", addresses);
            config.MinChars = null;
            // These owner-qualified names have to match the unqualified tables created in the
            // ruian schema.
            config.FtsConfigTable.TableName = "ruian.fts_config";

            FtsDefinitionModel definition = Database.Load(config);

            Assert.Equal(20, definition.MaxLocations);
            Assert.Equal(3, definition.MinChars);
            Assert.Equal("ruian.adresni_body", Assert.Single(definition.FtsDatasets).MapResultsDataset.BrowseName);
        }

        [Fact]
        public void MissingConnectionFileOrDatasetRejectsTheDefinition()
        {
            FtsDefinitionConfig noFile = Database.Definition("20", Database.Addresses());
            noFile.SdeConnectFile = "config/neni.sde";
            FtsDatasetConfig noDataset = Database.Addresses();
            noDataset.DatasetName = "neni";

            // The file load runs first, so the first message belongs to the missing file and the
            // second to the missing dataset neni.
            using (var messages = new UserMessages())
            {
                Assert.Null(Database.Load(noFile));
                Assert.Null(Database.Load(Database.Definition("20", noDataset)));

                Assert.Contains("Nepodařilo se nalézt sde soubor", messages.Received[0].Message);
                Assert.Contains("Nepodařilo se nalézt dataset neni", messages.Received[1].Message);
            }
        }

        /// <summary>
        /// Four cases: adresni_body has no fts_config row, the config table has no column named
        /// neni, the budovy row names the field neexistuje, which budovy lacks, and the obce row
        /// has an empty config.
        /// </summary>
        [Theory]
        [InlineData("adresni_body", "config", "ve FTS konfigurační tabulce chybí konfigurace pro tento dataset")]
        [InlineData("adresni_mista", "neni", "ve FTS konfigurační tabulce chybí systémové atributy")]
        [InlineData("budovy", "config", "pole neexistuje nebylo nalezeno")]
        [InlineData("obce", "config", "chybí konfigurační JSON šablona")]
        public void DatasetWithoutItsFtsConfigurationIsReportedAndSkipped(string datasetName, string fieldNameFtsConfig, string error)
        {
            FtsDatasetConfig dataset = Database.Addresses();
            dataset.DatasetName = datasetName;
            FtsDefinitionConfig config = Database.Definition("20", dataset);
            config.FtsConfigTable.FieldNameFtsConfig = fieldNameFtsConfig;

            using (var messages = new UserMessages())
            {
                FtsDefinitionModel definition = Database.Load(config);

                Assert.Contains(error, Assert.Single(messages.Received).Message);
                // The definition itself still loads; only the dataset whose configuration failed
                // is left out.
                Assert.Empty(definition.FtsDatasets);
            }
        }
    }
}
