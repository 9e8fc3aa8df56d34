using System;
using OpenTK;

namespace ZalmeVan.Geometry
{
    // Parallel is the default (0): parallel, or a zero-length line. Collinear: on one line without
    // overlap; OnLine: on one line and overlapping. The lines cross (Shared is set): Intersection
    // inside both segments, Divergent elsewhere (at an end or outside).
    public enum Line2DRelation { Parallel, Collinear, OnLine, Divergent, Intersection }

    // First (where Shared lies): MidMid inside both lines; NW/NE at the first line's Start/End and
    // inside the second; MidTop/MidBottom inside the first and at the second's Start/End; Corner at an
    // end of both. Locate(p): MidMid on the segment, NW on its line outside it, East left of
    // Start->End, North right of it.
    public enum Line2DLocation { None, MidMid, NW, NE, MidTop, MidBottom, Corner, East, North }

    public class Line2DIntersection
    {
        public bool Exists { get; set; }
        public Vector2d? Shared { get; set; }
        public Line2DLocation First { get; set; }
        public Line2DRelation Relation { get; set; }
    }

    public class Line2D
    {
        internal const double Eps = 1e-6;

        public Line2D() { }
        public Line2D(double x1, double y1, double x2, double y2) : this(new Vector2d(x1, y1), new Vector2d(x2, y2)) { }
        public Line2D(Vector2d start, Vector2d end) { Start = start; End = end; }

        public static Line2D Empty => new Line2D();

        public Vector2d Start { get; set; }
        public Vector2d End { get; set; }
        public Vector2d Vector => End - Start;
        public double Length => Vector.Length;
        // Radians in (-pi, pi], counter-clockwise from the x axis.
        public double Angle => Math.Atan2(End.Y - Start.Y, End.X - Start.X);
        public Vector2d DirectionVectorStartEnd => Length == 0 ? Vector2d.Zero : Vector / Length;
        public Vector2d DirectionVectorEndStart => -DirectionVectorStartEnd;

        public Line2D Clone() => new Line2D(Start, End);

        // Foot of the perpendicular from p on the (infinite) line.
        public Vector2d Intersect(Vector2d p)
        {
            var d = Vector;
            double l2 = d.LengthSquared;
            return l2 == 0 ? Start : Start + d * (Vector2d.Dot(p - Start, d) / l2);
        }

        public bool Intersect(Line2D line) => DistanceToLine(line) <= Eps;

        public Line2DIntersection getLine2DIntersection(Line2D line) => Intersect(this, line, Eps);

        // Smallest distance between the two segments (0 where they touch).
        public double DistanceToLine(Line2D line)
        {
            if (Intersect(this, line, Eps).Exists) return 0;
            return Math.Min(Math.Min(GeoAlgorithms2D.DistancePointToSegment(line.Start, Start, End, out _), GeoAlgorithms2D.DistancePointToSegment(line.End, Start, End, out _)),
                Math.Min(GeoAlgorithms2D.DistancePointToSegment(Start, line.Start, line.End, out _), GeoAlgorithms2D.DistancePointToSegment(End, line.Start, line.End, out _)));
        }

        public Line2DLocation Locate(Vector2d p)
        {
            double len = Length, side = Cross(Vector, p - Start) / (len == 0 ? 1 : len);
            if (side > Eps) return Line2DLocation.East;
            if (side < -Eps) return Line2DLocation.North;
            double t = len == 0 ? 0 : Vector2d.Dot(p - Start, Vector) / (len * len);
            return t >= -Eps / Math.Max(len, Eps) && t <= 1 + Eps / Math.Max(len, Eps) ? Line2DLocation.MidMid : Line2DLocation.NW;
        }

        internal static double Cross(Vector2d a, Vector2d b) => a.X * b.Y - a.Y * b.X;

        // eps is a distance: points closer than eps to an end count as that end.
        internal static Line2DIntersection Intersect(Line2D a, Line2D b, double eps)
        {
            var res = new Line2DIntersection();
            Vector2d d1 = a.Vector, d2 = b.Vector, q = b.Start - a.Start;
            double l1 = d1.Length, l2 = d2.Length;
            if (l1 == 0 || l2 == 0) return res;
            double den = Cross(d1, d2);
            if (Math.Abs(den) <= 1e-12 * l1 * l2)
            {
                if (Math.Abs(Cross(d1, q)) / l1 > eps) return res;
                double t0 = Vector2d.Dot(q, d1) / (l1 * l1), t1 = Vector2d.Dot(b.End - a.Start, d1) / (l1 * l1);
                double overlap = (Math.Min(1, Math.Max(t0, t1)) - Math.Max(0, Math.Min(t0, t1))) * l1;
                res.Relation = overlap > eps ? Line2DRelation.OnLine : Line2DRelation.Collinear;
                return res;
            }
            double t = Cross(q, d2) / den, u = Cross(q, d1) / den;
            int ta = Where(t, eps / l1), ub = Where(u, eps / l2);
            res.Exists = ta >= 0 && ub >= 0;
            // Where the lines meet, a point counted as an end is that end.
            res.Shared = !res.Exists || ta == 1 && ub == 1 ? a.Start + d1 * t : ta == 0 ? a.Start : ta == 2 ? a.End : ub == 0 ? b.Start : b.End;
            res.Relation = ta == 1 && ub == 1 ? Line2DRelation.Intersection : Line2DRelation.Divergent;
            if (!res.Exists) res.First = Line2DLocation.None;
            else if (ta == 1 && ub == 1) res.First = Line2DLocation.MidMid;
            else if (ub == 1) res.First = ta == 0 ? Line2DLocation.NW : Line2DLocation.NE;
            else if (ta == 1) res.First = ub == 0 ? Line2DLocation.MidTop : Line2DLocation.MidBottom;
            else res.First = Line2DLocation.Corner;
            return res;
        }

        // -1 outside, 0 at start, 1 between, 2 at end.
        static int Where(double t, double e) => t < -e || t > 1 + e ? -1 : t <= e ? 0 : t < 1 - e ? 1 : 2;
    }
}
