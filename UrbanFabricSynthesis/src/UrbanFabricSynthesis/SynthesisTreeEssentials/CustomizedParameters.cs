/*
 * Holds the tunable settings of a synthesis run as public fields, set either to the defaults of
 * the parameterless constructor or from the full constructor, and copied with Clone.
 * StreetPatternExtension reads _minDist as its snap tolerance and overwrites it temporarily while
 * seeding.
 */
namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    /// <summary>
    /// the essential customized parameters to run the synthesis
    /// It is useful for a UI to wrap them easily
    /// </summary>
    public class CustomizedParameters
    {
        public int _scalingFactor;

        public int _maxLength;
        public int _minLength;

        public int _angleRange;
        public int _nChildren;

        public int _treeDepth;

        public double _minAngleD;
        /// <summary>
        /// Snap distance throughout AddGraphElement and the minimum angular gap in
        /// GrowStreetPatternExtended; the default 1.0 equals the tolerance forced while seeding.
        /// </summary>
        public double _minDist;

        public int _maxRank;
        public int _rank;

        public double _minBlockArea;
        public double _blockOffset;

        /// <summary>
        /// Neither constructor assigns _minParcelArea, so it stays 0.
        /// </summary>
        public int _minParcelArea;
        public int _maxArea;

        public int _parcelDepth;
        public int _parcelWidth;
        public double _splitRate;

        public int _density;

        public int _seed;

        public CustomizedParameters()
        {
            _scalingFactor = 1;

            _maxLength = 100;
            _minLength = 20;

            _angleRange = 90;
            _nChildren = 3;

            _treeDepth = 7;

            _minAngleD = 10.0;
            _minDist = 1.0;
            _minBlockArea = 800;
            _blockOffset = 0;

            _maxRank = 4;
            _rank = 0;
            _maxArea = 10;

            _parcelDepth = 5;
            _parcelWidth = 22;
            _splitRate = 0.5;
            _density = 10;

            _seed = -1;
        }

        /// <summary>
        /// Parameters are not in field order: density comes between blockOffset and maxRank, so
        /// callers must follow this signature.
        /// </summary>
        public CustomizedParameters(int scalingFactor, int maxLength, int minLength, int angleRange, int nChildren,
            int treeDepth, double minAngle, double minDist, double minBlockArea, double blockOffset,
            int density, int maxRank, int rank, int maxArea, int parcelDepth, int parcelWidth, double splitRate, int seed)
        {
            _scalingFactor = scalingFactor;

            _maxLength = maxLength;
            _minLength = minLength;

            _angleRange = angleRange;
            _nChildren = nChildren;

            _treeDepth = treeDepth;

            _minAngleD = minAngle;
            _minDist = minDist;

            _minBlockArea = minBlockArea;
            _blockOffset = blockOffset;

            _maxRank = maxRank;
            _rank = rank;
            _maxArea = maxArea;

            _parcelDepth = parcelDepth;
            _parcelWidth = parcelWidth;
            _splitRate = splitRate;
            _density = density;

            _seed = seed;
        }

        /// <summary>
        /// A copy that can be changed without changing these parameters.
        /// </summary>
        public CustomizedParameters Clone()
        {
            // All fields are int or double, so the memberwise copy is fully independent of the
            // original.
            return (CustomizedParameters)MemberwiseClone();
        }
    }
}
