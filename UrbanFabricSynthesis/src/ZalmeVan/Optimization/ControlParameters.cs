namespace ZalmeVan.Optimization
{
    // Settings shared by the street-network growth (StreetPattern, instruction trees) and StreetBlocks.
    // OptimizationGH.ControlParameters reaches the same values.
    public class ControlParameters
    {
        public static int MinLength { get; set; } = 30;
        public static int LengthRange { get; set; } = 100;
        public static int MinDistance { get; set; } = 20;
        public static int AngleRange { get; set; } = 10;
        public static int MaxChilds { get; set; } = 4;
        public static int TreeDepth { get; set; } = 7;
        public static float ProbabToAddArms { get; set; } = 1;
        public static int MaxSlope { get; set; } = int.MaxValue;
        public static int MinBlockSize { get; set; } = 800;
    }
}
