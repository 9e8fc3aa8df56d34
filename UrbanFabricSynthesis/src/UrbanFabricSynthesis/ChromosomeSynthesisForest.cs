using System.Collections.Generic;
using System;
using QuickGraph;
using System.Linq;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using UrbanFabricSynthesis.SynthesisTreeEssentials;
using OptimizationGH;
using OpenTK;
using ZalmeVan.Geometry;

namespace UrbanFabricSynthesis
{
    /// <summary>
    /// A chromosome that holds one generated street forest. Its genes are the SynthesisTreeNode
    /// keys of _nodeEdgeMap, and each key is mapped to its edge in the geometry graph.
    /// </summary>
    class ChromosomeSynthesisForest : ChromosomeBaseMulti
    {
        #region Properties
        /// <summary>
        /// This is static, so every instance shares one generator, and each constructor or Generate
        /// call reseeds it for all of them.
        /// </summary>
        public static Random Rnd = new Random((int)DateTime.Now.Ticks);
        private Poly2D _boundary;
        private int _fitnessDim;
        private List<Line2D> _initEdges;
        private UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>>
            _initialSynthesisGeometry,
            _synthesisGeometry;

        private int _seed;

        private Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>> _nodeEdgeMap;
        private List<Poly2D> _blocks;
        private List<RsTreeNode> _parcelNodes;
        #endregion

        #region Gets and Sets
        /// <summary>
        /// Initial Synthesis Forest Geometry
        /// </summary>
        public UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>> InitialSynthesisGeometry
        {
            get { return _initialSynthesisGeometry; }
            set { _initialSynthesisGeometry = value; }
        }
        /// <summary>
        /// Synthesized Forest Geometry
        /// </summary>
        public UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>> SynthesisGeometry
        {
            get { return _synthesisGeometry; }
            set { _synthesisGeometry = value; }
        }
        /// <summary>
        /// Map between nodes in the treeGeometry with the edge in original edge list, stored in Graph
        /// </summary>
        public Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>> NodeEdgeMap { get => _nodeEdgeMap; set => _nodeEdgeMap = value; }

        /// <summary>
        /// Get and sets the boundary.
        /// </summary>
        public Poly2D Boundary
        {
            get { return _boundary; }
            set { _boundary = value; }
        }
        /// <summary>
        /// Get and Set the Min Length for any given node
        /// </summary>
        public int MinLength { get; set; }
        /// <summary>
        /// Get and Set the Probability of another child is added to the node
        /// </summary>
        public double Prob2AddChild { get; set; }

        public List<Line2D> InitEdges
        {
            get { return _initEdges; }
            set { _initEdges = value; }
        }
        /// <summary>
        /// Returns 0 when the map is empty. Crossover uses this value as an offset to keep grafted
        /// node indices apart from existing ones.
        /// </summary>
        public int HighestIdx
        {
            get
            {
                var idx = 0;
                foreach (var cur in this._nodeEdgeMap.Keys)
                {
                    if (cur.Idx > idx) idx = cur.Idx;
                }
                return idx;
            }
        }
        public CustomizedParameters Parameters { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// generate empty chromosome with random parameter values
        /// </summary>
        public ChromosomeSynthesisForest()
        {
            _ID = _lastID++;
        }
        /// <summary>
        /// generate new chromosome with random parameter values
        /// </summary>
        public ChromosomeSynthesisForest(CustomizedParameters pars, Poly2D boundary, List<Line2D> initEdges, int fitnessDim = 1, int id = -1)
        {
            if (pars != null)
            {
                this.Parameters = pars;
            }
            else
            {
                Parameters = new CustomizedParameters
                {
                    _scalingFactor = 1,
                    _maxLength = 100,
                    _angleRange = 90,
                    _nChildren = 3,
                    _treeDepth = 7,
                    _minAngleD = 10,
                    _minDist = 1,
                    _maxRank = 4,
                    _rank = 0,
                    _maxArea = 10,
                    _parcelDepth = 5,
                    _parcelWidth = 22,
                    _splitRate = 0.5,
                    _density = 10
                };
            }
            // A _seed of -1 means a time-based seed. Any other value makes the shared generator
            // reproducible.
            if (Parameters._seed == -1)
            {
                Rnd = new Random((int)DateTime.Now.Ticks);
            }
            else
            {
                Rnd = new Random(Parameters._seed);
            }
            _fitnessDim = fitnessDim;
            _fitnessValues = new double[_fitnessDim];

            _seed = Parameters._seed;


            // Input Geometry
            _boundary = boundary;
            _initEdges = initEdges;
            // Output Geometry
            _nodeEdgeMap = new Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>>();
            // 2) calculate derived dependent parameters
            SetParameters();

            // Initialize Functions
            Initialize();

            // 3) set ID
            _ID = id == -1 ? _lastID++ : id;
            RefID = _ID;
            Age = 0;
        }
        /// <summary>
        /// copy constructor keeps same id
        /// </summary>
        /// <param name="source"></param>
        /// <param name="seed"></param>
        public ChromosomeSynthesisForest(ChromosomeSynthesisForest source, int seed = -1)
        {
            if (seed == -1)
            {
                Rnd = new Random(Rnd.Next());
            }
            else
            {
                Rnd = new Random(seed);
            }

            // The map keys are cloned so that mutating this copy leaves the source's nodes
            // unchanged. The edges are rebuilt from the same endpoints and tag.
            this._nodeEdgeMap = new Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>>();

            // Clone the node:Edge Map
            foreach (var cur in source.NodeEdgeMap)
            {
                this._nodeEdgeMap.Add(
                (SynthesisTreeNode)cur.Key.Clone(),
                    new TaggedUndirectedEdge<Vector2d, double>(
                        cur.Value.Source,
                        cur.Value.Target,
                        cur.Value.Tag
                    )
                );
            }

            _fitnessValues = new double[source.FitnessValues.Length];
            for (var i = 0; i < source.FitnessValues.Length; i++)
            {
                _fitnessValues[i] = source.FitnessValues[i];
            }

            if (source.Boundary != null) _boundary = new Poly2D(source.Boundary);
            // The edge list and the synthesis graph are shared by reference with the source.
            // Parameters is copied, as Mutate changes it.
            if (source.InitEdges != null) _initEdges = source.InitEdges;


            // Geometry
            this._synthesisGeometry = source.SynthesisGeometry;
            // Parameters
            this.Parameters = source.Parameters.Clone();
            this.MinLength = source.MinLength;
            this.Prob2AddChild = source.Prob2AddChild;

            this.Age = source.Age;
            // RefID records the parent chromosome, while the copy gets a fresh ID despite the
            // summary.
            this.RefID = source.ChromoID;
            _ID = _lastID++;
        }
        #endregion


        #region private functions

        private void Initialize()
        {
            SynthesisForest synForest = new SynthesisForest(this.Parameters, this.Boundary, this.InitEdges);
            if (synForest != null)
            {
                _initialSynthesisGeometry = synForest.SynthesisForestGeometry;
                _nodeEdgeMap = synForest.NodeEdgeMap;
                _blocks = synForest.BlockGenerator();
                _parcelNodes = synForest.ParcelGenerator();
            }
        }

        private void SetParameters()
        {
            MinLength = 20;
            Prob2AddChild = 1;
        }


        public override void AssignResult(object result)
        {

        }


        /// <summary>
        /// Mutate a single source.
        /// </summary>
        /// <param name="mutateRate">user-defined mutision rate how many cells in the tree will be selected</param>
        public override void Mutate(double mutateRate)
        {
            // Evaluate how many nodes
            int nChildrens = this._nodeEdgeMap.Count;
            // At least trim one children
            int nTrim = System.Convert.ToInt16(Math.Ceiling(mutateRate * nChildrens));

            // Possibility
            double pos = Rnd.NextDouble();

            var ChildrenEdgePair = this._nodeEdgeMap.Keys.ToList();
            for (int i = 0; i < nTrim; i++)
            {

                // All the possible branches, at least we will preserve the starting two branches
                // skip the first two nodes of the tree
                int idx = Rnd.Next(nChildrens - 2) + 2;

                var curChild = ChildrenEdgePair[idx];
                if (pos < 0.45)
                {
                    curChild.AngleRelativeDeg = Rnd.Next(Parameters._angleRange) - Parameters._angleRange / 2;
                }
                else if (pos < 0.9)
                {
                    curChild.Length = Rnd.Next(Parameters._maxLength) + MinLength;
                }
                else
                {
                    // Randomly add up more children into the tree
                    // Randomly assign how many children will the current node have
                    curChild.NChildren = Rnd.Next(Parameters._nChildren - 1) + 2;
                }
            }

            // Small Chance For the Sub parameters change
            if (pos < mutateRate)
            {
                double pos1 = Rnd.NextDouble();
                if (pos1 < 0.2)
                {
                    // Next(3) - 1 gives -1, 0 or 1, so these tweaks lower, raise or keep a value.
                    Parameters._minLength += (Rnd.Next(3) - 1);
                }
                else if (pos1 < 0.4)
                {
                    Parameters._maxLength += (Rnd.Next(3) - 1);
                }
                else if (pos1 < 0.6)
                {
                    Parameters._angleRange += (Rnd.Next(3) - 1);
                }
                else if (pos1 < 0.8)
                {
                    this.Prob2AddChild += (Rnd.Next(3) - 1) / 10.0;
                    if (this.Prob2AddChild > 1) this.Prob2AddChild = 1;
                    if (this.Prob2AddChild < 0)
                    {
                        this.Prob2AddChild = 0;
                        // Returning here skips nothing, because this is the last step.
                        return;
                    }
                }
                else if (pos1 < 0.9)
                {
                    Parameters._nChildren += (Rnd.Next(3) - 1);
                    // This keeps _nChildren between 1 and 4.
                    if (Parameters._nChildren + 1 > 5)
                    {
                        Parameters._nChildren = 4;
                    }
                    if (Parameters._nChildren < 1) Parameters._nChildren = 1;
                }
                else
                {
                    Parameters._treeDepth += (Rnd.Next(3) - 1);
                    if (Parameters._treeDepth > 15) Parameters._treeDepth = 15;
                    if (Parameters._treeDepth < 1) Parameters._treeDepth = 1;
                }
            }

        }

        /// <summary>
        /// Depth-first collection of every descendant of the node with index parIdx, where each
        /// node is appended before its own children. Every key must have a non-null Parent.
        /// </summary>
        private bool FindBranch(int parIdx, ref List<SynthesisTreeNode> branchNodes)
        {
            List<SynthesisTreeNode> childrens =
                this._nodeEdgeMap.Keys.ToList().FindAll(
                    SynNode =>
                        SynNode.Parent.Idx == parIdx);

            if (childrens.Count > 0)
            {
                branchNodes.AddRange(childrens);
                foreach (var cur in childrens)
                {
                    var curIdx = cur.Idx;
                    this.FindBranch(curIdx, ref branchNodes);
                }
                return true;
            }
            return false;
        }

        public override void Crossover(IMultiChromosome pair)
        {
            var curPair = (ChromosomeSynthesisForest)pair;
            if (curPair != null)
            {
                // Candidates are the nodes whose parent index is below _treeDepth. Fewer than 4
                // candidates means no crossover, because the first 3 are protected.
                List<SynthesisTreeNode> ChildrenNodes =
                    this._nodeEdgeMap.Keys.ToList().FindAll(
                        synNode =>
                            synNode.Parent.Idx < Parameters._treeDepth);

                if (ChildrenNodes.Count < 4)
                {
                    return;
                }
                else
                {
                    int idx = Rnd.Next(ChildrenNodes.Count - 3) + 3;
                    var node = ChildrenNodes[idx];
                    var parIdx = node.Parent.Idx;
                    List<SynthesisTreeNode> branchNodes = new List<SynthesisTreeNode>();
                    // The subtree collected is the one under the chosen node's parent, so it
                    // includes the node's siblings and their branches as well as the node itself.
                    this.FindBranch(parIdx, ref branchNodes);
                    branchNodes.Add(node);

                    List<SynthesisTreeNode> ChildrenNodes1 =
                        curPair._nodeEdgeMap.Keys.ToList().FindAll(
                            synNode =>
                                synNode.Parent.Idx < curPair.Parameters._treeDepth);

                    if (ChildrenNodes1.Count < 4)
                    {
                        return;
                    }
                    else
                    {
                        int idx1 = Rnd.Next(ChildrenNodes1.Count - 3) + 3;
                        var node1 = ChildrenNodes1[idx1];
                        var parIdx1 = node1.Parent.Idx;
                        var nodeParent1 = node1.Parent;

                        // Remove the Nodes that going to be swapped, and hold them temprarily in the Dictionary;
                        Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>> rmPairs = new Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>>();
                        foreach (var cur in branchNodes)
                        {
                            if (_nodeEdgeMap.ContainsKey(cur))
                            {
                                var sourcePair = _nodeEdgeMap[cur];
                                rmPairs.Add(cur, sourcePair);

                                this._nodeEdgeMap.Remove(cur);
                            }
                        }
                        // Find the nodes will be Removed in the curPair 
                        Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>> rmPairs1 = new Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>>();
                        List<SynthesisTreeNode> branchNodes1 = new List<SynthesisTreeNode>();
                        curPair.FindBranch(parIdx1, ref branchNodes1);
                        branchNodes1.Add(node1);

                        foreach (var cur in branchNodes1)
                        {
                            if (curPair.NodeEdgeMap.ContainsKey(cur))
                            {
                                var targetPair = curPair.NodeEdgeMap[cur];
                                rmPairs1.Add(cur, targetPair);
                                curPair.NodeEdgeMap.Remove(cur);
                            }
                        }

                        // The highest index is read after the branch has been removed, and the
                        // incoming subtree's indices are shifted by that amount to avoid clashing
                        // with the remaining ones.
                        int highestThisIdx = this.HighestIdx;
                        SynthesisTreeNode matchedNodeForFirst = this._nodeEdgeMap.Keys.ToList().Find(synNode => synNode.Idx == highestThisIdx);
                        // Add the second branch before this, increase the idx of the the entire subtree accordingly.
                        foreach (var cur in rmPairs1)
                        {
                            cur.Key.Idx += highestThisIdx;
                            // Only the roots of the grafted subtree are reparented to the node
                            // with the highest index, so the internal parent links of the
                            // subtree are kept.
                            if (!rmPairs1.ContainsKey(cur.Key.Parent)) cur.Key.Parent = matchedNodeForFirst;
                            this._nodeEdgeMap.Add(cur.Key, cur.Value);
                        }

                        // Add the second Branch
                        node1.Parent = node.Parent;
                        int highestThatIdx = curPair.HighestIdx;
                        SynthesisTreeNode matchedNodeForSecond = curPair.NodeEdgeMap.Keys.ToList().Find(synNode => synNode.Idx == highestThatIdx);
                        foreach (var cur in rmPairs)
                        {
                            cur.Key.Idx += highestThatIdx;
                            if (!rmPairs.ContainsKey(cur.Key.Parent)) cur.Key.Parent = matchedNodeForSecond;
                            curPair.NodeEdgeMap.Add(cur.Key, cur.Value);
                        }
                        node.Parent = nodeParent1;
                    }
                }
            }
        }

        /// <summary>
        /// generate new chromosome with random parameters
        /// </summary>
        public override void Generate(int seed = -1)
        {
            // 1) randomly select parameter values
            if (seed == -1)
                Rnd = new Random((int)DateTime.Now.Ticks);
            else
            {
                this._seed = seed;
                // The seed is stored, but the generator here is unseeded and does not use it.
                Rnd = new Random();
            }

            // This resets the fitness values to zeros while keeping the same dimension.
            _fitnessValues = new double[FitnessValues.Length];
            // 3) set ID
            RefID = _ID;
            Age = 0;
            // 2) calculate derived dependent parameters
            // Initialize Functions
            Initialize();

        }

        /// <summary>
        /// No phenotype mapping is provided; returns null
        /// </summary>
        /// <returns></returns>
        public override GH_Structure<GH_Curve> MapToPhenotype()
        {
            return null;
        }

        /// <summary>
        /// self barren copy constructor
        /// </summary>
        /// <returns>empty chromosome of same class that calls this method</returns>
        public override IMultiChromosome CreateNew()
        {
            // The new chromosome receives a copy of Parameters and shares the boundary and edges,
            // and its constructor reseeds the static Rnd from Parameters._seed.
            return new ChromosomeSynthesisForest(Parameters.Clone(), _boundary, _initEdges, _fitnessValues.Length);
        }
        /// <summary>
        /// Returns copy of current object
        /// </summary>
        /// <returns></returns>
        public override IMultiChromosome Clone()
        {
            return new ChromosomeSynthesisForest(this);
        }
        #endregion

    }
}
