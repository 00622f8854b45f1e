// Stand-in for ArcObjects' SDE workspace (ESRI.ArcGIS.DataSourcesGDB, ESRI.ArcGIS.Geodatabase):
// not ESRI's code, written from the add-in's calls. The geodatabase is a PostgreSQL + PostGIS
// database reached through Npgsql; an .sde connection file is a text file holding an Npgsql
// connection string.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using Npgsql;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    [ProgId("esriDataSourcesGDB.SdeWorkspaceFactory")]
    public class SdeWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return new Workspace(File.ReadAllText(fileName).Trim());
        }
    }
}

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A PostgreSQL database; its datasets are its own tables, named "schema.table".</summary>
    public class Workspace : IWorkspace, IWorkspace2, IFeatureWorkspace, IDatabaseConnectionInfo2, ISQLSyntax
    {
        /// <summary>
        /// The database's own tables (not the system's, nor an extension's such as PostGIS's
        /// spatial_ref_sys) with their first geometry column, its SRID and its geometry type.
        /// </summary>
        internal const string TablesSql = @"SELECT DISTINCT ON (c.oid) n.nspname || '.' || c.relname, g.f_geometry_column::text, g.srid, g.type
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
LEFT JOIN geometry_columns g ON g.f_table_schema = n.nspname AND g.f_table_name = c.relname
WHERE c.relkind = 'r' AND n.nspname NOT IN ('pg_catalog', 'information_schema')
AND NOT EXISTS (SELECT 1 FROM pg_depend d WHERE d.classid = 'pg_class'::regclass AND d.objid = c.oid AND d.deptype = 'e')";

        private readonly string _connectionString;

        public Workspace(string connectionString)
        {
            _connectionString = connectionString;
        }

        public esriConnectionDBMS ConnectionDBMS => esriConnectionDBMS.esriDBMS_PostgreSQL;

        /// <summary>Runs the SQL with its parameters and reads every row.</summary>
        internal List<object[]> Query(string sql, params (string Name, object Value)[] parameters)
        {
            var rows = new List<object[]>();
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Name, parameter.Value);
                connection.Open();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                }
            }
            return rows;
        }

        /// <summary>True when the database can be connected to.</summary>
        public bool Exists()
        {
            try
            {
                Query("SELECT 1");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Feature classes are the tables with a geometry column, tables the others.</summary>
        public IEnumDatasetName get_DatasetNames(esriDatasetType DatasetType)
        {
            var names = new List<IDatasetName>();
            foreach (object[] table in Query(TablesSql + " ORDER BY c.oid"))
            {
                bool isFeatureClass = table[1] != DBNull.Value;
                if (DatasetType == esriDatasetType.esriDTAny || (DatasetType == esriDatasetType.esriDTFeatureClass) == isFeatureClass)
                    names.Add(new DatasetName(this, (string)table[0]));
            }
            return new EnumDatasetName(names.GetEnumerator());
        }

        public bool get_NameExists(esriDatasetType Type, string Name)
        {
            IEnumDatasetName names = get_DatasetNames(Type);
            IDatasetName name;
            while ((name = names.Next()) != null)
                if (string.Equals(name.Name, Name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>Opens a table; a table with a geometry column opens as a feature class.</summary>
        public ITable OpenTable(string Name)
        {
            List<object[]> table = Query(TablesSql + " AND c.oid = to_regclass(@name)", ("name", Name));
            if (table.Count == 0)
                throw new ArgumentException("Table not found: " + Name);

            List<object[]> attributes = Query("SELECT a.attname::text, t.typcategory::text FROM pg_attribute a JOIN pg_type t ON t.oid = a.atttypid WHERE a.attrelid = to_regclass(@name) AND a.attnum > 0 AND NOT a.attisdropped ORDER BY a.attnum", ("name", Name));
            List<string> columns = attributes.ConvertAll(column => (string)column[0]);
            // PostgreSQL's string types are text fields, its numeric types numbers, the rest blobs.
            List<esriFieldType> types = attributes.ConvertAll(column => (string)column[1] == "S" ? esriFieldType.esriFieldTypeString
                : (string)column[1] == "N" ? esriFieldType.esriFieldTypeDouble : esriFieldType.esriFieldTypeBlob);
            object[] info = table[0];
            if (info[1] == DBNull.Value)
                return new Table(this, (string)info[0], columns, types);
            return new FeatureClass(this, (string)info[0], columns, types, (string)info[1], Convert.ToInt32(info[2]), (string)info[3]);
        }

        public IFeatureClass OpenFeatureClass(string Name)
        {
            return OpenTable(Name) as IFeatureClass ?? throw new ArgumentException("Not a feature class: " + Name);
        }

        private class DatasetName : IDatasetName, IName
        {
            private readonly Workspace _workspace;

            public DatasetName(Workspace workspace, string name)
            {
                _workspace = workspace;
                Name = name;
            }

            public string Name { get; }

            public object Open() => _workspace.OpenTable(Name);
        }

        private class EnumDatasetName : IEnumDatasetName
        {
            private readonly IEnumerator<IDatasetName> _names;

            public EnumDatasetName(IEnumerator<IDatasetName> names)
            {
                _names = names;
            }

            public IDatasetName Next() => _names.MoveNext() ? _names.Current : null;
        }
    }
}
