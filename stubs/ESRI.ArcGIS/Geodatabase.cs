// Stand-in for ArcObjects' geodatabase interfaces (ESRI.ArcGIS.Geodatabase): not ESRI's code,
// written from the add-in's calls. Workspace.cs and Table.cs run them on PostgreSQL + PostGIS.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriDatasetType
    {
        esriDTAny = 1,
        esriDTFeatureClass = 5,
        esriDTTable = 10
    }

    public enum esriConnectionDBMS
    {
        esriDBMS_Oracle = 1,
        esriDBMS_SQLServer = 3,
        esriDBMS_PostgreSQL = 5
    }

    public enum esriFieldType
    {
        esriFieldTypeDouble = 3,
        esriFieldTypeString = 4,
        esriFieldTypeBlob = 8
    }

    public enum esriSpatialRelEnum
    {
        esriSpatialRelIntersects = 1
    }

    public enum esriSearchOrder
    {
        esriSearchOrderAttribute = 1
    }

    public interface IWorkspaceFactory
    {
        IWorkspace OpenFromFile(string fileName, int hWnd);
    }

    public interface IWorkspace
    {
        bool Exists();

        IEnumDatasetName get_DatasetNames(esriDatasetType DatasetType);
    }

    public interface IWorkspace2
    {
        bool get_NameExists(esriDatasetType Type, string Name);
    }

    public interface IFeatureWorkspace
    {
        ITable OpenTable(string Name);

        IFeatureClass OpenFeatureClass(string Name);
    }

    /// <summary>
    /// ISQLSyntax has no members in this stub, unlike ArcObjects, where it parses and qualifies
    /// table and field names.
    /// </summary>
    public interface ISQLSyntax
    {
    }

    public interface IDatabaseConnectionInfo2
    {
        esriConnectionDBMS ConnectionDBMS { get; }
    }

    public interface IDatasetName
    {
        string Name { get; }
    }

    public interface IEnumDatasetName
    {
        IDatasetName Next();
    }

    public interface IDataset
    {
        string BrowseName { get; }

        IWorkspace Workspace { get; }

        esriDatasetType Type { get; }
    }

    public interface IGeoDataset
    {
        ISpatialReference SpatialReference { get; }
    }

    public interface IFields
    {
        int FindField(string Name);

        IField get_Field(int Index);
    }

    public interface IField
    {
        esriFieldType Type { get; }
    }

    public interface ITable
    {
        IFields Fields { get; }

        int FindField(string Name);

        string OIDFieldName { get; }

        ICursor Search(IQueryFilter QueryFilter, bool Recycling);
    }

    public interface IFeatureClass
    {
        IFields Fields { get; }

        string OIDFieldName { get; }

        string ShapeFieldName { get; }

        esriGeometryType ShapeType { get; }

        IFeatureCursor Search(IQueryFilter Filter, bool Recycling);
    }

    public interface IRow
    {
        IFields Fields { get; }

        object get_Value(int Index);
    }

    public interface IFeature : IRow
    {
        IGeometry Shape { get; }

        IGeometry ShapeCopy { get; }
    }

    public interface ICursor
    {
        int FindField(string Name);

        IRow NextRow();
    }

    public interface IFeatureCursor
    {
        int FindField(string Name);

        IFeature NextFeature();
    }

    public interface IQueryFilter
    {
        string SubFields { get; set; }

        string WhereClause { get; set; }
    }

    public interface IQueryFilterDefinition2
    {
        string PrefixClause { get; set; }

        string PostfixClause { get; set; }
    }

    public interface ISpatialFilter : IQueryFilter
    {
        IGeometry Geometry { get; set; }

        string GeometryField { get; set; }

        esriSpatialRelEnum SpatialRel { get; set; }

        esriSearchOrder SearchOrder { get; set; }
    }

    /// <summary>Which fields (a comma list, "*" all) and rows a search reads.</summary>
    public class QueryFilterClass : IQueryFilter, IQueryFilterDefinition2
    {
        public string SubFields { get; set; } = "*";

        public string WhereClause { get; set; }

        public string PrefixClause { get; set; }

        public string PostfixClause { get; set; }
    }

    /// <summary>A query filter that also keeps only the features intersecting its geometry.</summary>
    public class SpatialFilterClass : QueryFilterClass, ISpatialFilter
    {
        public IGeometry Geometry { get; set; }

        public string GeometryField { get; set; }

        public esriSpatialRelEnum SpatialRel { get; set; }

        public esriSearchOrder SearchOrder { get; set; }
    }
}
