using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;
using OpenTK;

namespace ZalmeVan.Geometry
{
    // A polygon as one or more closed loops (no repeated closing point). Top is the largest y,
    // Bottom the smallest; Area is unsigned.
    public class Poly2D
    {
        Vector2d[][] _points;

        public Poly2D() : this(new Vector2d[0]) { }
        public Poly2D(Vector2d[] points) { Points = new[] { (Vector2d[])points.Clone() }; }
        public Poly2D(Poly2D poly) { Points = poly.Points.Select(l => (Vector2d[])l.Clone()).ToArray(); }
        // The axis-parallel rectangle between the two corners.
        public Poly2D(double right, double top, double left, double bottom)
            : this(new[] { new Vector2d(left, bottom), new Vector2d(right, bottom), new Vector2d(right, top), new Vector2d(left, top) }) { }

        public Vector2d[][] Points
        {
            get { return _points; }
            set { _points = value; Edges = value.SelectMany(l => GeoAlgorithms2D.ConnectPoints(true, l)).ToList(); }
        }
        public Vector2d[] PointsFirstLoop => Points[0];
        public List<Line2D> Edges { get; private set; }

        public double Area => Math.Abs(Points.Sum(l => GeoAlgorithms2D.PolygonArea(l)));
        public Vector2d Center => GeoAlgorithms2D.Centroid(PointsFirstLoop.ToList());
        public double Left => All.Min(p => p.X);
        public double Right => All.Max(p => p.X);
        public double Top => All.Max(p => p.Y);
        public double Bottom => All.Min(p => p.Y);
        IEnumerable<Vector2d> All => Points.SelectMany(l => l);

        public Poly2D Clone() => new Poly2D(this);

        public bool ContainsPoint(Vector2d p) => GeoAlgorithms2D.PointInPolygon(p, this);

        // Grows the polygon by dist (shrinks it if negative) with mitred corners. Returns false and
        // keeps the polygon when nothing is left; of several pieces the largest is kept.
        public bool Offset(double dist)
        {
            var f = new GeometryFactory();
            var rings = Points.Select(l => f.CreateLinearRing(l.Concat(l.Take(1)).Select(p => new Coordinate(p.X, p.Y)).ToArray())).ToArray();
            var buffered = f.CreatePolygon(rings[0], rings.Skip(1).ToArray()).Buffer(dist, new BufferParameters { JoinStyle = NetTopologySuite.Operation.Buffer.JoinStyle.Mitre, MitreLimit = 10 });
            var best = Enumerable.Range(0, buffered.NumGeometries).Select(buffered.GetGeometryN).OfType<Polygon>().OrderByDescending(g => g.Area).FirstOrDefault();
            if (best == null || best.IsEmpty) return false;
            Points = new[] { best.Shell }.Concat(best.Holes).Select(r => GeometryConverter.ToPoly2D(r.Coordinates).PointsFirstLoop).ToArray();
            return true;
        }
    }

    // Like System.Drawing.RectangleF: Top is the given y and the rectangle reaches to Top + Height.
    public class Rect2D
    {
        public Rect2D(double x, double y, double width, double height) { Left = x; Top = y; Width = width; Height = height; }

        public double Left { get; }
        public double Top { get; }
        public double Width { get; }
        public double Height { get; }
        public double Area => Width * Height;
        public Vector2d TopLeft => new Vector2d(Left, Top);
        public Vector2d BottomRight => new Vector2d(Left + Width, Top + Height);
        public Vector2d[] Points => new[] { TopLeft, new Vector2d(Left + Width, Top), BottomRight, new Vector2d(Left, Top + Height) };

        public Poly2D ToPoly2D() => new Poly2D(Points);

        // True when the segment has a point in the rectangle (inside or on its border).
        public bool IntersectsWith(Line2D line)
        {
            bool In(Vector2d p) => p.X >= Left && p.X <= Left + Width && p.Y >= Top && p.Y <= Top + Height;
            return In(line.Start) || In(line.End) || GeoAlgorithms2D.ConnectPoints(true, Points).Any(e => e.getLine2DIntersection(line).Exists);
        }
    }
}
