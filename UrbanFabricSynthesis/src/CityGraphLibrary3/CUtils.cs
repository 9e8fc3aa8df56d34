/*
 * Static helpers for the graph code: Euclidean distance, planar angles between vectors and between
 * line segments, parsing a string of binary digits into an int mask, and copying one CBuilder's
 * settings and graph into a new builder. None of them keeps state between calls, so they can be
 * called in any order. The angle helpers read only X and Y, so every angle is measured in the XY
 * plane whatever the Z values are.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using System.Text.RegularExpressions;

namespace CityGraphLibrary3
{
    /// <summary>
    /// This class consists a series of general utility functions used for the project.
    /// </summary>
    public static class CUtils
    {
        #region - UTIL -
        public enum BUILDER_TYPE { Full = 0, Segments = 1 };
        public enum SEGMENT_TYPE { Start = 0, Finish = 1, No = 2 };

        /// <summary>
        /// Version spells out the same digits as literals instead of reading MajorVersion and
        /// MinorVersion, so a change to either constant does not change Version.
        /// </summary>
        public const string MinorVersion = "61";
        public const string MajorVersion = "3";
        public static string Version = "3" + "." + "61";
        public const string AuthorName = "Jane Sample";
        public const string AuthorContact = "Sample University " + "\n" + "jane.sample@university.example";
                
        /// <summary>
        /// Calculates distance between two points in 2D or 3D space
        /// </summary>        
        public static double Distance(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // For planar points pass equal z values, e.g. (0,0,0) to (3,4,0) gives sqrt(9 + 16) =
            // 5.
            return Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2) + (z1 - z2) * (z1 - z2));
        }        
        
        /// <summary>
        /// Calculates the signed 2D angle between two vectors
        /// </summary>
        /// <param name="vector1"></param>
        /// <param name="vector2"></param>
        /// <returns></returns>
        public static double GetAngleBetweenVectors(CPoint vector1, CPoint vector2)
        {
            // det is the z part of the cross product of the XY parts and dot their dot product, so
            // Atan2(det, dot) is the signed angle from vector1 to vector2, between -π and π and
            // positive when counterclockwise: (1,0) to (0,1) gives det 1, dot 0, so π/2, and
            // swapping the arguments gives -π/2.
            double det = vector1.X * vector2.Y - vector2.X * vector1.Y;
            double dot = vector1.X * vector2.X + vector1.Y * vector2.Y;
            return Math.Atan2(det, dot);
        }

        /// <summary>
        /// Same signed angle for Rhino points read as vectors from the origin.
        /// </summary>
        public static double GetAngleBetweenVectors(Rhino.Geometry.Point3d vector1, Rhino.Geometry.Point3d vector2)
        {
            double det = vector1.X * vector2.Y - vector2.X * vector1.Y;
            double dot = vector1.X * vector2.X + vector1.Y * vector2.Y;
            return Math.Atan2(det, dot);
        }
                
        /// <summary>
        /// Calculates angle in degrees between two line segments
        /// </summary>
        /// <param name="lineA"></param>
        /// <param name="lineB"></param>
        /// <param name="reverseA"></param>
        /// <param name="reverseB"></param>
        /// <returns></returns>
        public static double GetAbsRoundAngleBetweenVectors(Rhino.Geometry.Line lineA, Rhino.Geometry.Line lineB, bool reverseA = false, bool reverseB = false)
        {
            // Each line becomes a flat direction vector From to To, or To to From when its reverse
            // flag is set, so the caller can point both segments away from or into a shared node.
            double ax, ay, bx, by;
            if (reverseA)
            {
                ax = lineA.From.X - lineA.To.X;
                ay = lineA.From.Y - lineA.To.Y;
            }
            else
            {
                ax = lineA.To.X - lineA.From.X;
                ay = lineA.To.Y - lineA.From.Y;
            }

            if (reverseB)
            {
                bx = lineB.From.X - lineB.To.X;
                by = lineB.From.Y - lineB.To.Y;
            }
            else
            {
                bx = lineB.To.X - lineB.From.X;
                by = lineB.To.Y - lineB.From.Y;
            }

            // VectorAngle gives the unsigned angle in radians, which is turned into degrees and
            // rounded to 5 decimals; A (0,0) to (1,0) and B (0,0) to (1,1) give 45, and with
            // reverseA the direction of A is (-1,0) and the result is 135.
            return Math.Abs(Math.Round(Vector3d.VectorAngle(new Vector3d(ax, ay, 0), new Vector3d(bx, by, 0)) * (180.0 / Math.PI), 5));

        }
                       
       /// <summary>
       /// Parses a string of binary digits into an integer
       /// </summary>
       /// <param name="MaskInput"></param>
       /// <returns></returns>
        public static int ConvertStringToBinaryInt(string MaskInput)
        {
            // Only 1 to 32 characters, each 0 or 1, pass; an empty string fails the match and
            // throws below.
            var rgx = new Regex("^[01]{1,32}$", RegexOptions.Compiled);
            int Mask = 0;
            if (rgx.IsMatch(MaskInput))
            {
                
                // Base-2 conversion, e.g. "101" gives 5; a full 32-digit string starting with 1
                // fills the sign bit and comes out negative.
                return Mask = Convert.ToInt32(MaskInput, 2);
                
            }
            else
            {
                throw new InvalidOperationException("Wrong input mask");
            }

        }
                
        
        /// <summary>
        /// Copy CBuilder to another one
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="builderToCopy"></param>
        public static void CopyBuilder(ref CBuilder builder, ref CBuilder builderToCopy)
        {
            // The caller's variable is pointed at a new CBuilder, so the object it referred to
            // before is left unchanged.
            builder = new CBuilder();
            builder.PathsNonVector = builderToCopy.PathsNonVector;
            // ToArray builds a new array holding the same elements, so later changes to the array
            // of one builder do not show in the other.
            builder.PathsVector = builderToCopy.PathsVector.ToArray<CGLine>();
            // Of the parameters only Beta, MaskInput, Pairwise and Radius are copied; FilterRadius
            // and UseGenerated are not read from builderToCopy.
            builder.Parameters.Beta = builderToCopy.Parameters.Beta;
            builder.Parameters.MaskInput = builderToCopy.Parameters.MaskInput;
            builder.Parameters.Pairwise = builderToCopy.Parameters.Pairwise;
            builder.Parameters.Radius = builderToCopy.Parameters.Radius;
            builder.MetricLengthCoeff = builderToCopy.MetricLengthCoeff;
            builder.AngularCoeff = builderToCopy.AngularCoeff;
            builder.EdgeWeightCoeff = builderToCopy.EdgeWeightCoeff;
            builder.Type = builderToCopy.Type;

            builder.IsDirected = builderToCopy.IsDirected;
            // The graph is only rebuilt when the source has one; otherwise builder.Graph stays as
            // the new CBuilder sets it.
            if (builderToCopy.Graph != null)
            {
                builder.Graph = new CIGraph(builderToCopy.Graph.Dimension);
                // ToDictionary creates a new dictionary with the same keys and values, so entries
                // added or removed in one builder's adjacency do not appear in the other's, while
                // CostDistanceMatrix is assigned directly.
                builder.Graph.AdjacencyMatrix = builderToCopy.Graph.AdjacencyMatrix.ToDictionary(s => s.Key, s => s.Value);
                builder.Graph.CostDistanceMatrix = builderToCopy.Graph.CostDistanceMatrix;
            }

        }
        #endregion

    }
}
