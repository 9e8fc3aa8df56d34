using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using OpenTK;

namespace ZalmeVan.Geometry
{
    // Angles are radians, counter-clockwise positive, unless the name says Degree.
    public static class GeoAlgorithms2D
    {
        public enum IntersectionType { None, Touching, Crossing }

        public static double DegreeToRadian(double deg) => deg * Math.PI / 180;
        public static double RadianToDegree(double rad) => rad * 180 / Math.PI;

        public static double DistancePoints(Vector2d a, Vector2d b) => (a - b).Length;

        // Distances up to Eps count as 0: the point lies on the segment.
        public static double DistancePointToSegment(Vector2d p, Vector2d a, Vector2d b, out Vector2d closest)
        {
            var d = b - a;
            double t = d.LengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, Vector2d.Dot(p - a, d) / d.LengthSquared));
            closest = a + d * t;
            double dist = (p - closest).Length;
            return dist <= Line2D.Eps ? 0 : dist;
        }

        // Angle at center turning a towards b, in (-pi, pi].
        public static double AngleBetween(Vector2d a, Vector2d b, Vector2d center) => AngleBetweenR(a - center, b - center);
        public static double AngleBetweenDegree(Vector2d a, Vector2d b, Vector2d center) => RadianToDegree(AngleBetween(a, b, center));
        public static double AngleBetweenR(Vector2d v1, Vector2d v2) => Math.Atan2(Line2D.Cross(v1, v2), Vector2d.Dot(v1, v2));

        public static Vector2d RotatePoint(Vector2d center, Vector2d p, double rad)
        {
            var v = p - center;
            return center + new Vector2d(v.X * Math.Cos(rad) - v.Y * Math.Sin(rad), v.X * Math.Sin(rad) + v.Y * Math.Cos(rad));
        }

        public static Line2D[] ConnectPoints(bool closed, Vector2d[] points)
        {
            int n = points.Length < 2 ? 0 : closed ? points.Length : points.Length - 1;
            return Enumerable.Range(0, n).Select(i => new Line2D(points[i], points[(i + 1) % points.Length])).ToArray();
        }

        // Positive for counter-clockwise points.
        public static double PolygonArea(Vector2d[] points)
        {
            double a = 0;
            for (int i = 0; i < points.Length; i++)
                a += Line2D.Cross(points[i], points[(i + 1) % points.Length]);
            return a / 2;
        }

        public static Vector2d Centroid(List<Vector2d> points)
        {
            double a = PolygonArea(points.ToArray()), x = 0, y = 0;
            if (Math.Abs(a) < 1e-12) return points.Aggregate(Vector2d.Zero, (s, p) => s + p) / points.Count;
            for (int i = 0; i < points.Count; i++)
            {
                Vector2d p = points[i], q = points[(i + 1) % points.Count];
                double c = Line2D.Cross(p, q);
                x += (p.X + q.X) * c;
                y += (p.Y + q.Y) * c;
            }
            return new Vector2d(x / (6 * a), y / (6 * a));
        }

        // Points on the outline count as inside.
        public static bool PointInPolygon(Vector2d p, Poly2D poly)
        {
            if (poly.Edges.Any(e => DistancePointToSegment(p, e.Start, e.End, out _) <= Line2D.Eps)) return true;
            bool inside = false;
            foreach (var e in poly.Edges)
                if ((e.Start.Y > p.Y) != (e.End.Y > p.Y) && p.X < e.Start.X + (p.Y - e.Start.Y) * (e.End.X - e.Start.X) / (e.End.Y - e.Start.Y))
                    inside = !inside;
            return inside;
        }

        public static Rect2D BoundingBox(Vector2d[] points)
        {
            double minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
            return new Rect2D(minX, minY, points.Max(p => p.X) - minX, points.Max(p => p.Y) - minY);
        }

        // The bounding box grown by 0.001 on every side, so lines drawn across it reach past the points.
        public static Rect2D BoundingBoxAdjusted(Vector2d[] points)
        {
            var b = BoundingBox(points);
            return new Rect2D(b.Left - 0.001, b.Top - 0.001, b.Width + 0.002, b.Height + 0.002);
        }

        // Corners (counter-clockwise) of the smallest-area rectangle around the points; empty for no points.
        public static Vector2d[] MinimalBoundingRectangle(List<Vector2d> points)
        {
            var hull = ConvexHull(points);
            if (hull.Count == 0) return new Vector2d[0];
            Vector2d[] best = null;
            double bestArea = double.MaxValue;
            for (int i = 0; i < Math.Max(1, hull.Count - 1); i++)
            {
                var u = hull.Count == 1 ? Vector2d.UnitX : hull[i + 1] - hull[i];
                if (u.Length == 0) continue;
                u.Normalize();
                var v = new Vector2d(-u.Y, u.X);
                double a0 = hull.Min(p => Vector2d.Dot(p, u)), a1 = hull.Max(p => Vector2d.Dot(p, u));
                double b0 = hull.Min(p => Vector2d.Dot(p, v)), b1 = hull.Max(p => Vector2d.Dot(p, v));
                if ((a1 - a0) * (b1 - b0) < bestArea)
                {
                    bestArea = (a1 - a0) * (b1 - b0);
                    best = new[] { u * a0 + v * b0, u * a1 + v * b0, u * a1 + v * b1, u * a0 + v * b1 };
                }
            }
            return best;
        }

        // Monotone chain; the hull is closed (first point repeated at the end) when it has 2+ points.
        static List<Vector2d> ConvexHull(List<Vector2d> points)
        {
            var pts = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (pts.Count < 2) return pts;
            var hull = new List<Vector2d>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var p in pts)
                {
                    while (hull.Count >= start + 2 && Line2D.Cross(hull[hull.Count - 1] - hull[hull.Count - 2], p - hull[hull.Count - 2]) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                pts.Reverse();
            }
            hull.Add(hull[0]);
            return hull;
        }

        public static int NearestPoint(Vector2d[] points, Vector2d p)
        {
            int best = -1;
            for (int i = 0; i < points.Length; i++)
                if (best < 0 || DistancePoints(points[i], p) < DistancePoints(points[best], p)) best = i;
            return best;
        }

        public static Vector2d NearestNeighbour(Vector2d[] points, Vector2d p) => points[NearestPoint(points, p)];

        // The segment nearest to p, or null (distance double.MaxValue) for no lines.
        public static Line2D NearestLineToPoint(Line2D[] lines, Vector2d p, out double dist)
        {
            Line2D best = null;
            dist = double.MaxValue;
            foreach (var l in lines)
            {
                double d = DistancePointToSegment(p, l.Start, l.End, out _);
                if (d < dist) { dist = d; best = l; }
            }
            return best;
        }

        // The point nearest to the segment line, not counting the point skip.
        public static Vector2d NearestPointToLine(Vector2d[] points, Line2D line, Vector2d skip, out double dist)
        {
            var best = new Vector2d();
            dist = double.MaxValue;
            foreach (var p in points)
            {
                double d = DistancePointToSegment(p, line.Start, line.End, out _);
                if (p != skip && d < dist) { dist = d; best = p; }
            }
            return best;
        }

        // Points where line meets the lines, except at line's own Start or at an end of both: inside
        // a hit line, where it can be split, or at its end, where line passes through (that end
        // itself); a line lying along line gives its ends inside line and line's End inside it.
        // hitLines, if given, receives the hit line for each point.
        public static List<Vector2d> IntersectLines(Line2D line, IEnumerable<Line2D> lines, List<Line2D> hitLines)
        {
            var res = new List<Vector2d>();
            foreach (var l in lines)
            {
                var isect = Line2D.Intersect(line, l, Line2D.Eps);
                if (isect.Exists && isect.First != Line2DLocation.NW && isect.First != Line2DLocation.Corner)
                {
                    res.Add(isect.Shared.Value);
                    hitLines?.Add(l);
                }
                else if (isect.Relation == Line2DRelation.OnLine)
                    foreach (var p in new[] { l.Start, l.End, line.End })
                        if (Inside(p, p == line.End ? l : line))
                        {
                            res.Add(p);
                            hitLines?.Add(l);
                        }
            }
            return res;
        }

        static bool Inside(Vector2d p, Line2D s) => DistancePointToSegment(p, s.Start, s.End, out _) == 0 && DistancePoints(p, s.Start) > Line2D.Eps && DistancePoints(p, s.End) > Line2D.Eps;

        public static Vector2d? LineIntersection(Vector2d a1, Vector2d a2, Vector2d b1, Vector2d b2, Func<IntersectionType, bool> accept)
        {
            var isect = Line2D.Intersect(new Line2D(a1, a2), new Line2D(b1, b2), Line2D.Eps);
            var type = !isect.Exists ? IntersectionType.None : isect.First == Line2DLocation.MidMid ? IntersectionType.Crossing : IntersectionType.Touching;
            return accept(type) && isect.Exists ? isect.Shared : null;
        }

        public static Line2DIntersection LineIntersection(Line2D a, Line2D b, double eps) => Line2D.Intersect(a, b, eps);

        // linesIntersect: the lines are not parallel; segmentsIntersect: the segments meet at
        // intersection; close1/close2: the points of each segment nearest to the other line's crossing.
        public static void LineIntersection(Vector2d a1, Vector2d a2, Vector2d b1, Vector2d b2, out bool linesIntersect, out bool segmentsIntersect,
            out Vector2d intersection, out Vector2d close1, out Vector2d close2)
        {
            Vector2d d1 = a2 - a1, d2 = b2 - b1;
            double den = Line2D.Cross(d1, d2);
            linesIntersect = den != 0;
            if (!linesIntersect)
            {
                segmentsIntersect = false;
                intersection = close1 = close2 = new Vector2d(double.NaN, double.NaN);
                return;
            }
            double t = Line2D.Cross(b1 - a1, d2) / den, u = Line2D.Cross(b1 - a1, d1) / den;
            intersection = a1 + d1 * t;
            segmentsIntersect = t >= 0 && t <= 1 && u >= 0 && u <= 1;
            close1 = a1 + d1 * Math.Max(0, Math.Min(1, t));
            close2 = b1 + d2 * Math.Max(0, Math.Min(1, u));
        }

        // Cell centres on the lattice through start, spaced size apart, inside box (box.Top is its
        // upper edge; rows run down from it, left to right), whose cell a line of net passes through.
        public static List<Vector2d> GetGridPoints(Vector2d start, Rect2D box, List<Line2D> net, double size)
        {
            var res = new List<Vector2d>();
            double x0 = start.X + Math.Ceiling((box.Left - start.X) / size) * size;
            double y0 = start.Y + Math.Floor((box.Top - start.Y) / size) * size;
            for (double y = y0; y >= box.Top - box.Height; y -= size)
                for (double x = x0; x <= box.Left + box.Width; x += size)
                {
                    var cell = new Rect2D(x - size / 2, y - size / 2, size, size);
                    if (net.Any(cell.IntersectsWith)) res.Add(new Vector2d(x, y));
                }
            return res;
        }

        // Nodes the lines at their crossings, so that Polygonize finds the enclosed faces.
        public static NtsGeometry Add_lines_to_graph(List<NtsGeometry> lines)
        {
            var f = new GeometryFactory();
            return f.BuildGeometry(lines).Union();
        }

        public static ICollection<NtsGeometry> Polygonize(NtsGeometry nodedLines)
        {
            var polygonizer = new Polygonizer();
            polygonizer.Add(nodedLines);
            return polygonizer.GetPolygons();
        }
    }
}
