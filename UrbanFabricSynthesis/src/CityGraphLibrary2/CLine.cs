using System;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Linq;

namespace CityGraphLibrary2
{
    /// <summary>
    /// Simple line representation with its center.
    /// </summary>
    public class CLine
    {
        /// <summary>
        /// Object id is the line id. Lines with the same object id are created from one input OSM line
        /// </summary>
        public int ObjectId;

        /// <summary>
        /// Vector id is an id of directed segment (segments with different directions for calculating correct angles) 
        /// </summary>
        public int VectorId;

        /// <summary>
        /// Reduced id is an id of one segment, without vectors
        /// </summary>
        public int ReducedId;

        /// <summary>
        /// True if line has flipped version of itself
        /// </summary>
        public bool IsFlipped = false;

        /// <summary>
        /// True if line is one of edges of divided road segment
        /// </summary>
        public bool IsGenerated = false;
        public CLine FlippedSegment;

        public CPoint From;
        public CPoint To;

        public CPoint Center;

        public double Length;

        /// <summary>
        /// Constructor for creating <see cref="CLine"/> from points.
        /// </summary>
        /// <param name="x1">Start x</param>
        /// <param name="y1">Start y</param>
        /// <param name="x2">End x</param>
        /// <param name="y2">End y</param>
        /// <param name="z1">Start z</param>
        /// <param name="z2">End z</param>
        /// <param name="flip">Flipped segment is already created</param>
        public CLine(double x1, double y1, double x2, double y2, double z1, double z2, bool flip = false)
        {
            From = new CPoint(x1, y1, z1);
            To = new CPoint(x2, y2, z2);

            CalculateLength();
            CalculateCenterPoint();
            IsFlipped = flip;
        }

        /// <summary>
        /// Constructor for creating <see cref="CLine"/> from points.
        /// </summary>
        /// <param name="x1">Start x</param>
        /// <param name="y1">Start y</param>
        /// <param name="x2">End x</param>
        /// <param name="y2">End y</param>
        /// <param name="length">Segment length</param>
        /// <param name="z1">Start z</param>
        /// <param name="z2">End z</param>
        /// <param name="flip">Flipped segment is already created</param>
        public CLine(double x1, double y1, double x2, double y2, double length, double z1, double z2, bool flip = false)
        {
            // The given length is stored as is and not checked against the distance between the
            // points.
            From = new CPoint(x1, y1, z1);
            To = new CPoint(x2, y2, z2);
            Length = length;
            CalculateCenterPoint();
            IsFlipped = flip;
        }

        /// <summary>
        /// Constructor for creating <see cref="CLine"/> from points.
        /// </summary>
        /// <param name="point_1">From point</param>
        /// <param name="point_2">To point</param>
        public CLine(CPoint point_1, CPoint point_2, bool flip = false)
        {
            From = point_1;
            To = point_2;

            CalculateLength();
            CalculateCenterPoint();
            IsFlipped = flip;
        }

        /// <summary>
        /// Marks line object id as id
        /// </summary>
        /// <param name="id"></param>
        public void AssignObjectId(int id)
        {
            ObjectId = id;
        }

        /// <summary>
        /// Marks line vector id as id
        /// </summary>
        /// <param name="id"></param>
        public void AssignVectorId(int id)
        {
            VectorId = id;
        }

        /// <summary>
        /// Stores the flipped version of original segment
        /// </summary>
        /// <param name="flippedSegment"></param>
        public void AssignFlippedSegment(CLine flippedSegment)
        {
            FlippedSegment = flippedSegment;
        }

        /// <summary>
        /// Calculates length between two points
        /// </summary>
        private void CalculateLength()
        {
            Length = From.DistanceTo(To);
        }

        /// <summary>
        /// Calculates center point
        /// </summary>
        public void CalculateCenterPoint()
        {
            double y_center = From.Y + To.Y;
            double x_center = From.X + To.X;
            double z_center = From.Z + To.Z;
            Center = new CPoint(x_center / 2, y_center / 2, z_center / 2);
        }

        /// <summary>
        /// Divide line by given length
        /// </summary>
        /// <param name="length">Target length</param>
        /// <returns>Divided segments</returns>
        public CPoint[] DivideByLength(double length)
        {
            var list = new List<CPoint>();

            var segmentLength = Length;
            // A step of zero or less returns null instead of an empty array.
            if (length <= 0)
                return null;

            // Whole steps only: a length of 10 with step 3 gives 3 steps and points at 0, 3, 6, 9,
            // then To is added.
            int lines = (int)(segmentLength / length);

            var x1 = From.X;
            var y1 = From.Y;
            var z1 = From.Z;

            var x2 = To.X;
            var y2 = To.Y;
            var z2 = To.Z;

            // A zero-length line divides by zero here, which gives non-finite point coordinates.
            var coef = length / segmentLength;
            for (int i = 0; i <= lines; i++)
            {
                list.Add(new CPoint(
                    x1 + i * coef * (x2 - x1),
                    y1 + i * coef * (y2 - y1),
                    ObjectId,
                    z1 + i * coef * (z2 - z1)
                ));
            }

            // The end point is added only when the last step does not already land on it.
            if (list.Last() != To)
            {
                list.Add(To);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Calculates angle between two lines in degrees or radians.
        /// </summary>
        /// <param name="line_2">Other line</param>
        /// <param name="return_degrees">True if need to return degrees</param>
        /// <returns></returns>
        public double GetAngleBetween(CLine line_2, bool return_degrees)
        {
            // Only the XY projection is used; the result is the signed angle from this line to
            // line_2 in the range -pi to pi.
            var angle_between = CUtils.GetAngleBetweenVectors(
                 new CPoint(To.X - From.X, To.Y - From.Y, 0),
                 new CPoint(line_2.To.X - line_2.From.X, line_2.To.Y - line_2.From.Y, 0)
                 );

            // Only NaN input coordinates give NaN here; the result is then reported as a zero
            // turn.
            if (Double.IsNaN(angle_between))
                return 0;

            if (return_degrees)
                angle_between *= 180 / Math.PI;

            return angle_between;
        }

        /// <summary>
        /// Calculates if line intersects with another line
        /// </summary>
        /// <param name="line">Other line</param>
        /// <returns>Intersection point if it exists</returns>
        public CPoint Intersects(CLine line)
        {
            // The below described algorithm is taken from the library CLEX-lib.
            const double SMALL_NUM = 0.01;
            // Finds the closest approach of the two infinite lines through the segments; t is not
            // clamped, so the point can lie outside either segment.
            var s1_p0 = line.From;
            var s1_p1 = line.To;
            var s2_p0 = From;
            var s2_p1 = To;
            var i0 = new CPoint(0, 0, 0);

            var w = new CPoint(0, 0, 0);
            double t = 0;
            double s = 0;

            // Point.
            var p0 = new CPoint(0, 0, 0);
            var p1 = new CPoint(0, 0, 0);
            var p2 = new CPoint(0, 0, 0);

            p0.X = s1_p0.X - s2_p0.X;
            p0.Y = s1_p0.Y - s2_p0.Y;
            p0.Z = s1_p0.Z - s2_p0.Z;

            p1.X = s2_p1.X - s2_p0.X;
            p1.Y = s2_p1.Y - s2_p0.Y;
            p1.Z = s2_p1.Z - s2_p0.Z;

            // Segments shorter than 0.01 on every axis are treated as points and give no
            // intersection.
            if (Math.Abs(p1.X) < SMALL_NUM && Math.Abs(p1.Y) < SMALL_NUM && Math.Abs(p1.Z) < SMALL_NUM)
            {
                return null;
            }

            p2.X = s1_p1.X - s1_p0.X;
            p2.Y = s1_p1.Y - s1_p0.Y;
            p2.Z = s1_p1.Z - s1_p0.Z;

            if (Math.Abs(p2.X) < SMALL_NUM && Math.Abs(p2.Y) < SMALL_NUM && Math.Abs(p2.Z) < SMALL_NUM)
            {
                return null;
            }

            double d1343 = p0.X * p1.X + p0.Y * p1.Y + p0.Z * p1.Z;
            double d4321 = p1.X * p2.X + p1.Y * p2.Y + p1.Z * p2.Z;
            double d1321 = p0.X * p2.X + p0.Y * p2.Y + p0.Z * p2.Z;
            double d4343 = p1.X * p1.X + p1.Y * p1.Y + p1.Z * p1.Z;
            double d2121 = p2.X * p2.X + p2.Y * p2.Y + p2.Z * p2.Z;

            var denom = d2121 * d4343 - d4321 * d4321;

            // Nearly parallel lines are rejected with the same 0.01 tolerance, which is in
            // squared-length units.
            if (Math.Abs(denom) < SMALL_NUM)
            {
                return null;
            }

            var numer = d1343 * d4321 - d1321 * d4343;

            t = numer / denom;
            s = (d1343 + d4321 * t) / d4343;

            // The result is the point on the argument line; s is computed but not used.
            w.X = s1_p0.X + t * p2.X;
            w.Y = s1_p0.Y + t * p2.Y;
            w.Z = s1_p0.Z + t * p2.Z;

            return w;
        }

        /// <summary>
        /// Calculates intersection point in 2D using ray casting algorithm
        /// </summary>
        /// <param name="line">Line to intersect</param>
        /// <returns>2D intersection point</returns>
        public CPoint Intersects2D(CLine line)
        {
            double s, t;

            s = (this.From.Y - line.From.Y) * (line.To.X - line.From.X) - (this.From.X - line.From.X) * (line.To.Y - line.From.Y);

            var denominator = (this.To.X - this.From.X) * (line.To.Y - line.From.Y) - (this.To.Y - this.From.Y) * (line.To.X - line.From.X);

            // Parallel lines: for collinear ones an endpoint is returned when it falls in the
            // other's X and Y range.
            if (denominator == 0)
            {
                if (s == 0)
                {
                    if (InRange(this.From.X, line.From.X, line.To.X) && InRange(this.From.Y, line.From.Y, line.To.Y))
                    {
                        return this.From;
                    }
                    else if (InRange(line.From.X, this.From.X, this.To.X) && InRange(line.From.Y, this.From.Y, this.To.Y))
                    {
                        return line.From;
                    }
                    else if (InRange(this.To.X, line.From.X, line.To.X) && InRange(this.To.Y, line.From.Y, line.To.Y))
                    {
                        return this.To;
                    }
                    else if (InRange(line.To.X, this.From.X, this.To.X) && InRange(line.To.Y, this.From.Y, this.To.Y))
                    {
                        return line.To;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            t = s / denominator;
            // t is the parameter along this line and must lie in [0,1] for a segment hit.
            if ((t < 0) || (t > 1))
            {
                return null;
            }
            s = ((this.From.Y - line.From.Y) * (this.To.X - this.From.X) - (this.From.X - line.From.X) * (this.To.Y - this.From.Y)) / denominator;
            if ((s < 0) || (s > 1))
            {
                return null;
            }

            // The returned point always has Z equal to 0.
            return new CPoint(this.From.X + t * (this.To.X - this.From.X), this.From.Y + t * (this.To.Y - this.From.Y), 0);
        }

        /// <summary>
        /// Checks if point is on line.
        /// </summary>
        /// <param name="point">Point to check</param>
        /// <returns>True if point exists on this line</returns>
        public bool checkPointOnLine(CPoint point)
        {
            var closest = this.ClosestPointToSegment(point, this.From, this.To);
            var distance = closest.DistanceTo(point);
            // Points within 0.01 of the closest point on the segment count as on the line.
            if (distance < 0.01)
            {
                return true;
            }

            return false;
        }

        public static bool operator ==(CLine a, CLine b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Direction is ignored here, so a segment equals its flipped twin under ==, while
            // Equals(object) also compares ids.
            if ((a.From == b.From && a.To == b.To) || (a.From == b.To && a.To == b.From))
                return true;

            return false;

        }

        public override bool Equals(object obj)
        {
            CLine p = obj as CLine;

            if ((object)p == null)
            {
                return false;
            }

            return ObjectId == p.ObjectId && VectorId == p.VectorId && From == p.From && To == p.To;
        }

        public bool Equals(CLine p)
        {
            return ((object)p != null) && ObjectId == p.ObjectId && VectorId == p.VectorId && From == p.From && To == p.To && Center == p.Center && Length == p.Length;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ ObjectId;
        }

        public static bool operator !=(CLine a, CLine b)
        {
            return !(a == b);
        }

        private static bool InRange(double v, double a, double b)
        {
            return v >= Math.Min(a, b) && v <= Math.Max(a, b);
        }

        private CPoint ClosestPointToSegment(CPoint P, CPoint A, CPoint B)
        {
            var pP = new Line(A.X, A.Y, A.Z, B.X, B.Y, B.Z);
            var pF = new Rhino.Geometry.Point3d(P.X, P.Y, P.Z);
            // The closest point is limited to the segment ends.
            var pClosest = pP.ClosestPoint(pF, true);
            return new CPoint(pClosest.X, pClosest.Y, pClosest.Z);
        }

        public double DistanceTo(CPoint point)
        {
            var closest = this.ClosestPointToSegment(point, this.From, this.To);
            return closest.DistanceTo(point);
        }

        public double DistanceTo(double x, double y, double z)
        {
            CPoint dest = new CPoint(x, y, z);
            var closest = this.ClosestPointToSegment(dest, this.From, this.To);
            return closest.DistanceTo(dest);
        }

        public CPoint GetCrossPoint(CPoint point)
        {
            var closest = this.ClosestPointToSegment(point, this.From, this.To);
            var distance = closest.DistanceTo(point);

            // Returns null when the point already lies within 0.001 of the segment, otherwise the
            // foot point on it.
            if (distance < 0.001)
            {
                return null;
            }

            return closest;
        }
    }
}
