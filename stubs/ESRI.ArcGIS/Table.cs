// Stand-in for ArcObjects' tables, feature classes, cursors and rows (ESRI.ArcGIS.Geodatabase):
// not ESRI's code, written from the add-in's calls. A search runs
// SELECT [prefix] <fields> FROM <table> WHERE (<where>) [AND ST_Intersects(<shape>, <geometry>)] [postfix]
// on PostgreSQL; the where, prefix and postfix clauses are the caller's SQL, the filter geometry
// goes as a parameter (WKT and SRID), and the shape is read as WKT into the stand-in geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>Field names, found regardless of case, and the table's field types.</summary>
    public class Fields : IFields
    {
        private readonly IList<string> _names;
        private readonly IList<esriFieldType> _types;

        internal Fields(IList<string> names, IList<esriFieldType> types = null)
        {
            _names = names;
            _types = types;
        }

        public int FindField(string Name)
        {
            for (int i = 0; i < _names.Count; i++)
                if (string.Equals(_names[i], Name, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        public IField get_Field(int Index) => new Field(_types[Index]);
    }

    public class Field : IField
    {
        internal Field(esriFieldType type)
        {
            Type = type;
        }

        public esriFieldType Type { get; }
    }

    public class Table : IDataset, ITable
    {
        private readonly Workspace _workspace;
        private readonly List<string> _columns;
        private readonly List<esriFieldType> _types;

        internal Table(Workspace workspace, string browseName, List<string> columns, List<esriFieldType> types)
        {
            _workspace = workspace;
            BrowseName = browseName;
            _columns = columns;
            _types = types;
        }

        public string BrowseName { get; }

        public IWorkspace Workspace => _workspace;

        public virtual esriDatasetType Type => esriDatasetType.esriDTTable;

        public IFields Fields => new Fields(_columns, _types);

        public int FindField(string Name) => Fields.FindField(Name);

        /// <summary>The objectid column.</summary>
        public string OIDFieldName => _columns.FirstOrDefault(c => string.Equals(c, "objectid", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;

        /// <summary>The geometry column; null for a table.</summary>
        internal virtual string Shape => null;

        internal virtual ISpatialReference ShapeSpatialReference => null;

        /// <summary>
        /// Recycling is ignored and all rows are read at once, so each NextRow gives a new row
        /// object. An ArcObjects recycling cursor instead reuses one row object and fetches rows as
        /// it goes.
        /// </summary>
        public ICursor Search(IQueryFilter QueryFilter, bool Recycling) => Select(QueryFilter);

        internal Cursor Select(IQueryFilter filter)
        {
            // SubFields is a comma list whose empty entries are skipped; "*" means all. The OID is always read.
            string subFields = filter.SubFields;
            List<string> fields = string.IsNullOrWhiteSpace(subFields) || subFields.Trim() == "*"
                ? new List<string>(_columns)
                : subFields.Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
            var selected = new Fields(fields);
            // Only a column named objectid counts as the OID here, whereas ArcObjects uses the
            // table's registered ObjectID field under any name.
            if (OIDFieldName.Length > 0 && selected.FindField(OIDFieldName) == -1)
                fields.Insert(0, OIDFieldName);
            int shapeIndex = Shape == null ? -1 : selected.FindField(Shape);

            var definition = filter as IQueryFilterDefinition2;
            var sql = new StringBuilder("SELECT ");
            if (!string.IsNullOrEmpty(definition?.PrefixClause))
                sql.Append(definition.PrefixClause).Append(' ');
            sql.Append(string.Join(", ", fields.Select((f, i) => i == shapeIndex ? "ST_AsText(" + f + ")" : f)));
            sql.Append(" FROM ").Append(BrowseName);

            var conditions = new List<string>();
            var parameters = new List<(string, object)>();
            if (!string.IsNullOrWhiteSpace(filter.WhereClause))
                conditions.Add("(" + filter.WhereClause + ")");
            var spatialFilter = filter as ISpatialFilter;
            // SpatialRel and SearchOrder are never read, so the test is always ST_Intersects,
            // whereas ArcObjects applies the relation the filter names.
            if (Shape != null && spatialFilter?.Geometry != null && !spatialFilter.Geometry.IsEmpty)
            {
                conditions.Add("ST_Intersects(" + (spatialFilter.GeometryField ?? Shape) + ", ST_GeomFromText(@geometry, @srid))");
                parameters.Add(("geometry", ((GeometryClass)spatialFilter.Geometry).ToWkt()));
                parameters.Add(("srid", (spatialFilter.Geometry.SpatialReference ?? ShapeSpatialReference).FactoryCode));
            }
            if (conditions.Count > 0)
                sql.Append(" WHERE ").Append(string.Join(" AND ", conditions));
            if (!string.IsNullOrEmpty(definition?.PostfixClause))
                sql.Append(' ').Append(definition.PostfixClause);

            List<object[]> rows = _workspace.Query(sql.ToString(), parameters.ToArray());
            if (shapeIndex > -1)
                foreach (object[] row in rows)
                    if (row[shapeIndex] != DBNull.Value)
                        row[shapeIndex] = GeometryClass.FromWkt((string)row[shapeIndex], ShapeSpatialReference);
            return new Cursor(selected, rows, Shape != null, shapeIndex);
        }
    }

    public class FeatureClass : Table, IFeatureClass, IGeoDataset
    {
        internal FeatureClass(Workspace workspace, string browseName, List<string> columns, List<esriFieldType> types, string shapeFieldName, int srid, string geometryType)
            : base(workspace, browseName, columns, types)
        {
            ShapeFieldName = shapeFieldName;
            SpatialReference = new SpatialReferenceClass(srid);
            // PostGIS types such as MULTIPOLYGON or POLYGONM are taken by their kind.
            if (geometryType.Contains("POLYGON")) ShapeType = esriGeometryType.esriGeometryPolygon;
            else if (geometryType.Contains("LINESTRING")) ShapeType = esriGeometryType.esriGeometryPolyline;
            else if (geometryType.StartsWith("MULTIPOINT")) ShapeType = esriGeometryType.esriGeometryMultipoint;
            else if (geometryType.StartsWith("POINT")) ShapeType = esriGeometryType.esriGeometryPoint;
        }

        public override esriDatasetType Type => esriDatasetType.esriDTFeatureClass;

        public string ShapeFieldName { get; }

        public esriGeometryType ShapeType { get; }

        public ISpatialReference SpatialReference { get; }

        internal override string Shape => ShapeFieldName;

        internal override ISpatialReference ShapeSpatialReference => SpatialReference;

        IFeatureCursor IFeatureClass.Search(IQueryFilter Filter, bool Recycling) => Select(Filter);
    }

    /// <summary>The rows a search read; rows of a feature class are features.</summary>
    public class Cursor : ICursor, IFeatureCursor
    {
        private readonly Fields _fields;
        private readonly List<object[]> _rows;
        private readonly bool _features;
        private readonly int _shapeIndex;
        private int _next;

        internal Cursor(Fields fields, List<object[]> rows, bool features, int shapeIndex)
        {
            _fields = fields;
            _rows = rows;
            _features = features;
            _shapeIndex = shapeIndex;
        }

        public int FindField(string Name) => _fields.FindField(Name);

        public IRow NextRow()
        {
            if (_next == _rows.Count)
                return null;
            object[] values = _rows[_next++];
            return _features ? new Feature(_fields, values, _shapeIndex) : new Row(_fields, values);
        }

        public IFeature NextFeature() => (IFeature)NextRow();
    }

    public class Row : IRow
    {
        private readonly object[] _values;

        internal Row(IFields fields, object[] values)
        {
            Fields = fields;
            _values = values;
        }

        public IFields Fields { get; }

        public object get_Value(int Index) => _values[Index];
    }

    public class Feature : Row, IFeature
    {
        private readonly int _shapeIndex;

        internal Feature(IFields fields, object[] values, int shapeIndex)
            : base(fields, values)
        {
            _shapeIndex = shapeIndex;
        }

        /// <summary>Null when the shape was not read or is NULL.</summary>
        public IGeometry Shape => _shapeIndex > -1 ? get_Value(_shapeIndex) as IGeometry : null;

        public IGeometry ShapeCopy
        {
            get
            {
                var shape = (GeometryClass)Shape;
                return shape == null ? null : GeometryClass.Wrap(shape.Nts.Copy(), shape.SpatialReference);
            }
        }
    }
}
