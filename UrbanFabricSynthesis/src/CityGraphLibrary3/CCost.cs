/*
 * Pairs two segment ids with a line length, a line angle and a cost, all stored exactly as given
 * with nothing derived.
 */
namespace CityGraphLibrary3
{
    public class CCost
    {
        public double LineLength;
        public double LineAngle;
        public double Cost;

        public int Segment1Id;
        public int Segment2Id;

        public CCost(double lineLength, double lineAngle, double Cost, int Segment1Id, int Segment2Id)
        {
            this.LineLength = lineLength;
            this.LineAngle = lineAngle;
            this.Cost = Cost;

            this.Segment1Id = Segment1Id;
            this.Segment2Id = Segment2Id;
        }

        public override string ToString()
        {
            // Cost and the segment ids are left out; a length of 3.5 and an angle of 90 give "L:
            // 3.50 A: 90.00°".
            return "L: " + this.LineLength.ToString("0.00") + " A: " + this.LineAngle.ToString("0.00") + "°";
        }
    }
}
