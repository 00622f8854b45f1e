/*
 * Sets up what every test shares. On first use, the static constructor writes the connection
 * string from RUIAN_TEST_DB into a temporary .sde file and rebuilds the ruian schema from
 * ruian.sql plus the rows below. Addresses, Definition and Load build and load search definitions
 * over that database. Host holds the one ArcMap application, and UserMessages collects what is
 * sent on the default messenger. Parallel tests are switched off for the whole assembly because
 * every test shares this database, the static Host and Messenger.Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using GalaSoft.MvvmLight.Messaging;
using Npgsql;
using RUIANSearchAddin.Internal;
using RUIANSearchAddin.Messages;
using RUIANSearchAddin.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RUIANSearchAddin.Tests
{
    /// <summary>
    /// The test database: the shipped schema (db/ruian.sql) plus the rows below, in the PostgreSQL
    /// whose connection string RUIAN_TEST_DB holds, and the .sde file pointing at it.
    /// </summary>
    internal static class Database
    {
        /// <summary>
        /// This is read when the class is first touched, so a missing variable surfaces as a
        /// TypeInitializationException in whichever test uses Database first.
        /// </summary>
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("RUIAN_TEST_DB")
            ?? throw new InvalidOperationException("RUIAN_TEST_DB is not set: run the tests with the README's command.");

        public static readonly string SdeFile = Path.Combine(Path.GetTempPath(), "ruian-tests.sde");

        /// <summary>
        /// The obce rows are three squares: the first two share the edge x = -740000 and the third
        /// lies far off. Each kod 1001 to 1003 point in adresni_body and adresni_mista falls inside
        /// a different square. The adresni_body rows are inserted starting with kod 1003, so
        /// objectid order differs from kod order. The adresni_mista and fts_config tables come from
        /// ruian.sql. Here they get an empty point (kod 1004) and a text with a doubled-quote
        /// apostrophe. The fts_config rows copy every existing config to ulice, point budovy at a
        /// field it lacks and give obce an empty config.
        /// </summary>
        const string Rows = @"
CREATE TABLE ruian.obce (objectid serial PRIMARY KEY, kod integer, shape geometry(Polygon, 5514));
INSERT INTO ruian.obce (kod, shape) VALUES
    (1, 'SRID=5514;POLYGON((-750000 -1050000, -740000 -1050000, -740000 -1040000, -750000 -1040000, -750000 -1050000))'),
    (2, 'SRID=5514;POLYGON((-740000 -1050000, -730000 -1050000, -730000 -1040000, -740000 -1040000, -740000 -1050000))'),
    (3, 'SRID=5514;POLYGON((-600000 -1165000, -590000 -1165000, -590000 -1155000, -600000 -1155000, -600000 -1165000))');
CREATE TABLE ruian.adresni_body (objectid serial PRIMARY KEY, kod integer, shape geometry(Point, 5514));
INSERT INTO ruian.adresni_body (kod, shape) VALUES
    (1003, 'SRID=5514;POINT(-595010 -1160010)'), (1001, 'SRID=5514;POINT(-745010 -1045010)'), (1002, 'SRID=5514;POINT(-735010 -1045010)');
CREATE TABLE ruian.budovy (objectid serial PRIMARY KEY, adresa text, cislo text, shape geometry(Polygon, 5514));
INSERT INTO ruian.budovy (adresa, cislo, shape) VALUES
    ('Café O''Neill 7, Praha', '007', 'SRID=5514;POLYGON((-744100 -1044200, -743900 -1044200, -743900 -1043800, -744100 -1043800, -744100 -1044200))');
INSERT INTO ruian.adresni_mista (adresa, kod, shape) VALUES
    ('Hlavní 12, Praha', 1001, 'SRID=5514;POINT(-745000 -1045000)'),
    ('Hlavní 14, Praha', 1002, 'SRID=5514;POINT(-735000 -1045000)'),
    ('Hlavní 12, Brno', 1003, 'SRID=5514;POINT(-595000 -1160000)'),
    ('Nová 1, Praha', 1004, 'SRID=5514;POINT EMPTY'),
    ('Café O''Neill 7, Praha', 1005, 'SRID=5514;POINT(-744000 -1044000)');
CREATE TABLE ruian.ulice (objectid serial PRIMARY KEY, nazev text, fts tsvector GENERATED ALWAYS AS (to_tsvector('simple', nazev)) STORED);
INSERT INTO ruian.ulice (nazev) VALUES ('Hlavní'), ('Nová');
INSERT INTO ruian.fts_config (table_name, field_name, config) SELECT 'ulice', field_name, config FROM ruian.fts_config;
INSERT INTO ruian.fts_config (table_name, field_name, config) VALUES ('budovy', 'neexistuje', '{""where"": ""x""}'), ('obce', 'kod', '');";

        /// <summary>
        /// The schema is dropped with CASCADE first, so every run starts from ruian.sql and these
        /// rows alone. ruian.sql is read from the test output directory, so it has to be copied
        /// there.
        /// </summary>
        static Database()
        {
            File.WriteAllText(SdeFile, ConnectionString);
            Execute("DROP SCHEMA IF EXISTS ruian CASCADE;" + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ruian.sql")) + Rows);
        }

        public static void Execute(string sql)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Defaults to adresni_mista, with adresa as the FTS field and kod as FieldNameUrlId. Tests
        /// change the name, the map results or the key to reach other cases.
        /// </summary>
        public static FtsDatasetConfig Addresses(string searchStringReqs = "alpha", MapResultsDatasetConfig mapResults = null, string ftsToMapKey = null) => new FtsDatasetConfig
        {
            DatasetName = "adresni_mista",
            FieldNameFts = "adresa",
            SearchStringReqs = searchStringReqs,
            FieldNameUrlId = "kod",
            FtsToMapResultsKeyFieldName = ftsToMapKey,
            MapResultsDataset = mapResults
        };

        /// <summary>A definition over the test database, with the shipped FTS config table.</summary>
        public static FtsDefinitionConfig Definition(string maxLocations, params FtsDatasetConfig[] datasets) => new FtsDefinitionConfig
        {
            FtsName = "Test",
            SdeConnectFile = SdeFile,
            MaxLocations = maxLocations,
            MinChars = "3",
            FtsDatasets = datasets.ToList(),
            FtsConfigTable = new FtsTableConfig { TableName = "fts_config", FieldNameFtsTable = "table_name", FieldNameFts = "field_name", FieldNameFtsConfig = "config" }
        };

        /// <summary>
        /// Gives null when the definition is rejected, as the missing-file and missing-dataset test
        /// shows.
        /// </summary>
        public static FtsDefinitionModel Load(FtsDefinitionConfig definition) => FtsDefinitionModel.TrySetFtsDefinition(definition);
    }

    /// <summary>ArcMap as the add-in sees it: one application, since ArcMap.Application keeps the first it finds.</summary>
    internal static class Host
    {
        public static readonly MapClass Map = new MapClass();

        public static readonly MxApplicationClass Application = new MxApplicationClass(new MxDocumentClass(Map));

        /// <summary>
        /// Initializes the add-in only when no startup object is live, so tests that call this in
        /// any order share one registration.
        /// </summary>
        public static void Start()
        {
            if (AddInStartupObject.GetThis() == null)
                new AddInStartupObject().InitializeByHost(Application);
        }
    }

    /// <summary>The user messages sent while it lives.</summary>
    internal sealed class UserMessages : IDisposable
    {
        public readonly List<UserMessage> Received = new List<UserMessage>();

        public UserMessages()
        {
            // Received.Add is the handler, so messages are kept in the order they were sent; tests
            // index them by that order.
            Messenger.Default.Register<UserMessage>(this, Received.Add);
        }

        public void Dispose()
        {
            // Unregistering keeps messages sent by later tests out of this list.
            Messenger.Default.Unregister(this);
        }
    }
}
