using System;


namespace CityGraphLibrary3
{        
    /// <summary>
    /// A point class with coordinates which are rounded to 6 decimal digits after the floating point
    /// </summary>
    public class CPoint
    {
        public double X;
        public double Y;
        public double Z;
                        
        /// <summary>
        /// Rounding happens only here. The fields are public, so values assigned later are not
        /// rounded. Exact == on rounded values treats 1.0000004 and 0.9999996 as the same point,
        /// 1.0.
        /// </summary>
        public CPoint(double x, double y, double z)
        {
            X = Math.Round(x, 6);
            Y = Math.Round(y, 6);
            Z = Math.Round(z, 6);
            
        }        
        
        /// <summary>
        /// The casts to object below keep the null checks from calling this operator again.
        /// </summary>
        public static bool operator == (CPoint a, CPoint b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            if (a.X == b.X && a.Y == b.Y && a.Z == b.Z)
            { return true; }
            else
            { return false; }
        }
        
        public static bool operator != (CPoint a, CPoint b)
        {           
            return !(a == b);
        }
        
        /// <summary>
        /// Compares rounded coordinates exactly, so any two CPoint instances built from the same
        /// rounded values are equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            CPoint p = obj as CPoint;

            // If parameter cannot be cast to CPoint, return false.
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return X == p.X && Y == p.Y && Z == p.Z;
        }

        public bool Equals(CPoint p)
        {
            // If parameter is null, return false.
            if (p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return (X == p.X && Y == p.Y && Z==p.Z ); ;
        }
        
        public override int GetHashCode()
        {
            return (int)X ^ (int)Y;            
        }


        /// <summary>
        /// Z takes part in the distance. A null point throws NullReferenceException.
        /// </summary>
        public double DistanceTo(CPoint point)
        {
            return CUtils.Distance(X, Y, Z, point.X, point.Y, point.Z);
            
        }
       
    }
}
