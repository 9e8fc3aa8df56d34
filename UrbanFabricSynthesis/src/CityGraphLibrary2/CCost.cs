namespace CityGraphLibrary2
{
    /// <summary>
    /// Cost obtained during SelectShortestPaths 
    /// </summary>
    public class CCost
    {
        /// <summary>
        /// Length is the metric part of the cost and the angle is the turn part; the shortest-path
        /// code reads LineLength to build metric distances.
        /// </summary>
        public double LineLength;
        public double LineAngle;

        /// <summary>
        /// Constructor to define <see cref="CCost"/>
        /// </summary>
        /// <param name="lineLength">Length of parent segment</param>
        /// <param name="lineAngle">Angle of parent segment</param>
        public CCost(double lineLength, double lineAngle)
        {
            LineLength = lineLength;
            LineAngle = lineAngle;
        }

        /// <summary>
        /// Override ToString to display <see cref="CCost"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Both values are shown with two decimals, for example "L: 12.50 A: 90.00°".
            return "L: " + LineLength.ToString("0.00") + " A: " + LineAngle.ToString("0.00") + "°";
        }
    }
}
