using System;

namespace CityGraphLibrary2
{
    /// <summary>
    /// Simple point representation
    /// </summary>
    public class CPoint
    {
        public double X;
        public double Y;
        public double Z;
        public int LineId;

        /// <summary>
        /// Creates new <see cref="CPoint"/>
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="z">Z coordinate</param>
        public CPoint(double x, double y, double z)
        {
            // Coordinates are rounded to 6 decimals so points from different computations compare
            // equal with the exact == below.
            X = Math.Round(x, 6);
            Y = Math.Round(y, 6);
            Z = Math.Round(z, 6);
            LineId = -1;
        }

        /// <summary>
        /// Creates new <see cref="CPoint"/>
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="line_id">Id of parent line</param>
        /// <param name="z">Z coordinate</param>
        public CPoint(double x, double y, int line_id, double z)
        {
            X = Math.Round(x, 6);
            Y = Math.Round(y, 6);
            Z = Math.Round(z, 6);
            LineId = line_id;
        }

        public static bool operator ==(CPoint a, CPoint b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            if (a.X == b.X && a.Y == b.Y && a.Z == b.Z)
                return true;

            return false;

        }

        public static bool operator !=(CPoint a, CPoint b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            CPoint p = obj as CPoint;

            if ((object)p == null)
            {
                return false;
            }

            return (X == p.X) && (Y == p.Y) && (Z == p.Z);
        }

        public bool Equals(CPoint p)
        {
            // Compares coordinates, matching Equals(object) and the == operator.
            return ((object)p != null) && (X == p.X) && (Y == p.Y) && (Z == p.Z);
        }

        public override int GetHashCode()
        {
            // The hash uses only coordinates, so equal points on different instances
            // hash the same.
            return (int)X ^ (int)Y;
        }

        /// <summary>
        /// Calculates distance to another point
        /// </summary>
        /// <param name="point">Point to calculate distance</param>
        /// <returns>Distance to another point</returns>
        public double DistanceTo(CPoint point)
        {
            return CUtils.Distance(X, Y, Z, point.X, point.Y, point.Z);
        }
    }
}
