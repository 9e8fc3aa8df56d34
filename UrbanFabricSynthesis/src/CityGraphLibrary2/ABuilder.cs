/*
 * Abstract base for graph builders, generic over the caller's line type T and point type P. The
 * main constructor stores the raw inputs and allocates the internal lists, weight lists,
 * parameters and output trees. It then calls ConvertToInternalTypes so that a derived class can
 * turn the inputs into CLine lists. Derived classes also supply the path splitting and processing
 * steps that the component calls in order.
 */
using System.Collections.Generic;
using Grasshopper;
using Rhino.Geometry;

namespace CityGraphLibrary2
{
    public abstract class ABuilder<T, P>
    {
        public List<T> ObjectObstacles;
        public List<T> ObjectPaths;

        public List<double> WeightsOrigin;
        public List<double> WeightsDestination;
        public List<double> WeightsOther;

        protected List<CLine> Obstacles;
        public List<CLine> PathsNonVector;
        public List<CLine> PathsVector;
        protected List<CLine> PathsVisibility;
        public List<CPoint> PathsEndPoints;
        public List<CLine> InverseGraphGeometry = new List<CLine>();
        public List<string> InverseGraphTags = new List<string>();

        protected int ResultLenfth = 15;

        public CUtils.BUILDER_TYPE Type = CUtils.BUILDER_TYPE.Segments;

        public DataTree<T> TreeGraphGeometry;
        public DataTree<T> Tree;
        public DataTree<string> TreeTags;
        public DataTree<double> TreePathLengths;

        /// <summary>
        /// Measure switches, all false until set elsewhere; the component checks isGW, isBW and
        /// isCW to decide which weight lists are required.
        /// </summary>
        public bool isBC = false, isBW = false, isCC = false, isCW = false, isGW = false, isDEG = false, isGG = false, isTag = false, isPath = false, isLN = false;

        public CParameters Parameters;
        public CIGraph Graph;
        public bool[] flags;
        /// <summary>
        /// ConvertToInternalTypes runs from this constructor, so the derived override executes
        /// before the derived constructor body; it can rely on the lists allocated here but not on
        /// state that body sets.
        /// </summary>
        public ABuilder(List<T> paths, List<T> obstacles)
        {
            ObjectObstacles = obstacles;
            ObjectPaths = paths;

            PathsNonVector = new List<CLine>();
            PathsVector = new List<CLine>();
            Obstacles = new List<CLine>();
            PathsVisibility = new List<CLine>();
            PathsEndPoints = new List<CPoint>();

            WeightsOrigin = new List<double>();
            WeightsDestination = new List<double>();
            WeightsOther = new List<double>();

            Parameters = new CParameters();
            TreeGraphGeometry = new DataTree<T>();
            Tree = new DataTree<T>();
            TreeTags = new DataTree<string>();
            TreePathLengths = new DataTree<double>();

            ConvertToInternalTypes(paths, obstacles);
        }

        /// <summary>
        /// This constructor allocates nothing, leaving every list, tree and Parameters null.
        /// </summary>
        public ABuilder() { }
        public abstract CPoint ConvertPoint(P point);
        public abstract CLine ConvertLine(T line);
        public abstract void ConvertToInternalTypes(List<T> paths, List<T> obstacles);

        public abstract void DividePathsByLength(double length);
        public abstract void GenerateVisibilityPaths(double tolerance);
        public abstract void RemoveDoubledPoints();
        public abstract void ProcessSimpleAllPaths();
    }
}
