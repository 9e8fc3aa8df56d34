using System;

namespace OptimizationGH
{
    // Growth data StreetPattern keeps per vertex of its subdivision: the turn and length of the next street.
    [Serializable]
    public class DataNode
    {
        public DataNode() { }
        public DataNode(DataNode source)
        {
            AngleToGrow = source.AngleToGrow;
            LengthToGrow = source.LengthToGrow;
        }

        public int AngleToGrow { get; set; } = ControlParameters.AngleRange;
        public double LengthToGrow { get; set; } = ControlParameters.MinLength;
    }
}
