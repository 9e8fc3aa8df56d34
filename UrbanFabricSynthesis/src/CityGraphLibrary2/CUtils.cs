using System;
using System.Text.RegularExpressions;

namespace CityGraphLibrary2
{
    /// <summary>
    /// Utils class for calculating distance and angle.
    /// </summary>
    public static class CUtils
    {
        /// <summary>
        /// Gets <see cref="CUtils"/> library version
        /// </summary>
        public static string Version = $"{MajorVersion}.{MinorVersion}";

        public const string MinorVersion = "292";
        public const string MajorVersion = "2";
        public const string AuthorName = "Jane Doe";
        public const string AuthorContact = "Example University \njane.doe@university.example";

        /// <summary>
        /// Geometry operation: gets distance between two points
        /// </summary>
        /// <param name="x1">X coordinate of source</param>
        /// <param name="y1">Y coordinate of source</param>
        /// <param name="z1">Z coordinate of source</param>
        /// <param name="x2">X coordinate of dest</param>
        /// <param name="y2">Y coordinate of dest</param>
        /// <param name="z2">Z coordinate of dest</param>
        /// <returns></returns>
        public static double Distance(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            return Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2) + (z1 - z2) * (z1 - z2));
        }

        /// <summary>
        /// Calculates angle between vectors
        /// </summary>
        /// <param name="vector1">Vector 1</param>
        /// <param name="vector2">Vector 2</param>
        /// <returns>Angle in radians</returns>
        public static double GetAngleBetweenVectors(CPoint vector1, CPoint vector2)
        {
            // The cross product gives the sine part and the dot product the cosine part, so Atan2
            // returns a signed angle; for example (1,0) to (0,1) gives pi/2.
            double x = vector1.X * vector2.Y - vector2.X * vector1.Y;
            double y = vector1.X * vector2.X + vector1.Y * vector2.Y;
            return Math.Atan2(x, y);
        }

        /// <summary>
        /// Creates Additional Angular Distance cost
        /// </summary>
        /// <param name="builder">Base Builder with FirstAngular cost</param>
        /// <param name="otherWeights">A vector of other weights for combinational distance</param>
        public static void CreateADCostList(CBuilder builder, System.Collections.Generic.List<double> otherWeights)
        {
            // Weights are appended, so calling this twice adds them twice.
            for (int i = 0; i < otherWeights.Count; i++)
            {
                builder.WeightsOther.Add(otherWeights[i]);
            }
        }

        /// <summary>
        /// Converts string representation of 32 bit number to int
        /// </summary>
        /// <param name="MaskInput"></param>
        /// <returns></returns>
        public static int ConvertStringToBinaryInt(string MaskInput)
        {
            // Only 1 to 32 characters of 0 and 1 are accepted; a 32-digit value starting with 1
            // becomes a negative int.
            Regex re = new Regex(@"^[01]{1,32}$", RegexOptions.Compiled);

            int base2Int;
            if (re.IsMatch(MaskInput))
            {
                base2Int = base2Int = Convert.ToInt32(MaskInput, 2);
            }
            else
            {
                // Any other string, including an empty one, throws instead of giving a default
                // mask.
                throw new InvalidOperationException("Wrong input mask");
            }

            return base2Int;
        }

        /// <summary>
        /// Segment types for creating graph
        /// </summary>
        public enum SEGMENT_TYPE
        {
            Start,
            Finish,
            No
        }

        /// <summary>
        /// Defines how builder will construct shortest path graph
        /// </summary>
        public enum BUILDER_TYPE
        {
            Full,
            Segments
        }
    }
}
