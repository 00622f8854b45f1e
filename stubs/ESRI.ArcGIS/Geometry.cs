// Stand-in for ArcObjects' geometry (ESRI.ArcGIS.Geometry): not ESRI's code, written from the
// add-in's calls. Each geometry wraps a NetTopologySuite geometry. There is no projection engine:
// Project only takes the new spatial reference.
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Union;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType
    {
        esriGeometryNull = 0,
        esriGeometryPoint = 1,
        esriGeometryMultipoint = 2,
        esriGeometryPolyline = 3,
        esriGeometryPolygon = 4
    }

    public interface ISpatialReference
    {
        int FactoryCode { get; }
    }

    /// <summary>A spatial reference known by its factory code (the SRID).</summary>
    public class SpatialReferenceClass : ISpatialReference
    {
        public SpatialReferenceClass(int factoryCode)
        {
            FactoryCode = factoryCode;
        }

        public int FactoryCode { get; }
    }

    public interface IGeometry
    {
        bool IsEmpty { get; }

        ISpatialReference SpatialReference { get; set; }

        IEnvelope Envelope { get; }

        void Project(ISpatialReference newReferenceSystem);
    }

    public interface IPoint : IGeometry
    {
        double X { get; set; }

        double Y { get; set; }
    }

    public interface IPolyline : IGeometry
    {
    }

    public interface IPolygon : IGeometry
    {
    }

    public interface IEnvelope : IGeometry
    {
        double XMin { get; }

        double YMin { get; }

        double XMax { get; }

        double YMax { get; }

        void CenterAt(IPoint p);
    }

    public interface IEnumGeometry
    {
        IGeometry Next();

        void Reset();
    }

    public interface IGeometryCollection
    {
        void AddGeometry(IGeometry inGeometry, object before, object after);
    }

    public interface ITopologicalOperator
    {
        void ConstructUnion(IEnumGeometry geometries);
    }

    public abstract class GeometryClass : IGeometry
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        internal abstract NtsGeometry Nts { get; }

        public ISpatialReference SpatialReference { get; set; }

        public bool IsEmpty => Nts.IsEmpty;

        public IEnvelope Envelope => new EnvelopeClass(Nts.EnvelopeInternal) { SpatialReference = SpatialReference };

        /// <summary>
        /// Coordinates keep their numbers in this stub, whereas ArcObjects' Project transforms them
        /// into the new system.
        /// </summary>
        public void Project(ISpatialReference newReferenceSystem)
        {
            SpatialReference = newReferenceSystem;
        }

        /// <summary>Wraps a NetTopologySuite geometry in the stand-in class of its kind.</summary>
        internal static GeometryClass Wrap(NtsGeometry nts, ISpatialReference spatialReference)
        {
            GeometryClass geometry;
            // Only points, lineal and polygonal geometries are wrapped here. A multipoint or a
            // geometry collection throws NotSupportedException, whereas ArcObjects has multipoint
            // and geometry bag classes for them.
            if (nts is Point point) geometry = new PointClass { X = point.IsEmpty ? double.NaN : point.X, Y = point.IsEmpty ? double.NaN : point.Y };
            else if (nts is ILineal) geometry = new PolylineClass(nts);
            else if (nts is IPolygonal) geometry = new PolygonClass(nts);
            else throw new NotSupportedException(nts.GeometryType);
            geometry.SpatialReference = spatialReference;
            return geometry;
        }

        internal static GeometryClass FromWkt(string wkt, ISpatialReference spatialReference)
        {
            return Wrap(new WKTReader().Read(wkt), spatialReference);
        }

        internal string ToWkt() => Nts.AsText();
    }

    public class PointClass : GeometryClass, IPoint
    {
        public double X { get; set; } = double.NaN;

        public double Y { get; set; } = double.NaN;

        internal override NtsGeometry Nts => double.IsNaN(X) || double.IsNaN(Y) ? Factory.CreatePoint() : Factory.CreatePoint(new Coordinate(X, Y));
    }

    public class PolylineClass : GeometryClass, IPolyline
    {
        private readonly NtsGeometry _nts;

        internal PolylineClass(NtsGeometry nts)
        {
            _nts = nts;
        }

        internal override NtsGeometry Nts => _nts;
    }

    public class PolygonClass : GeometryClass, IPolygon, ITopologicalOperator
    {
        private NtsGeometry _nts;

        public PolygonClass()
        {
            _nts = Factory.CreatePolygon();
        }

        internal PolygonClass(NtsGeometry nts)
        {
            _nts = nts;
        }

        internal override NtsGeometry Nts => _nts;

        /// <summary>This polygon becomes the union of the given polygons, in their spatial reference.</summary>
        public void ConstructUnion(IEnumGeometry geometries)
        {
            var parts = new List<NtsGeometry>();
            geometries.Reset();
            IGeometry geometry;
            while ((geometry = geometries.Next()) != null)
            {
                parts.Add(((GeometryClass)geometry).Nts);
                SpatialReference = SpatialReference ?? geometry.SpatialReference;
            }
            _nts = UnaryUnionOp.Union(parts, Factory) ?? Factory.CreatePolygon();
        }
    }

    public class EnvelopeClass : GeometryClass, IEnvelope
    {
        private Envelope _envelope;

        internal EnvelopeClass(Envelope envelope)
        {
            _envelope = envelope.Copy();
        }

        internal override NtsGeometry Nts => Factory.ToGeometry(_envelope);

        public double XMin => _envelope.MinX;

        public double YMin => _envelope.MinY;

        public double XMax => _envelope.MaxX;

        public double YMax => _envelope.MaxY;

        /// <summary>Moves the envelope so that its centre is the point; its size stays.</summary>
        public void CenterAt(IPoint p)
        {
            double halfWidth = _envelope.Width / 2, halfHeight = _envelope.Height / 2;
            _envelope = new Envelope(p.X - halfWidth, p.X + halfWidth, p.Y - halfHeight, p.Y + halfHeight);
        }
    }

    public class GeometryBagClass : GeometryClass, IGeometryCollection, IEnumGeometry
    {
        private readonly List<IGeometry> _geometries = new List<IGeometry>();
        private int _next;

        internal override NtsGeometry Nts => Factory.BuildGeometry(_geometries.ConvertAll(g => ((GeometryClass)g).Nts));

        /// <summary>Adds the geometry at the end; before and after are not used.</summary>
        public void AddGeometry(IGeometry inGeometry, object before, object after)
        {
            _geometries.Add(inGeometry);
        }

        public IGeometry Next() => _next < _geometries.Count ? _geometries[_next++] : null;

        public void Reset()
        {
            _next = 0;
        }
    }
}
