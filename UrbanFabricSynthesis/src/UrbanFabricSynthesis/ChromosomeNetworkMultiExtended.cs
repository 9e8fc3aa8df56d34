/*
 * Encodes a street layout as a chromosome for a multi-objective evolutionary search. The genome is
 * a flat list of instruction nodes that form a tree through each node's ParentIndex, with roots at
 * the vertices of an initial network. Initialize builds a random tree and hands it to
 * StreetPatternExtension, which grows the street graph. The graph gives blocks, and
 * ParcelGenerator2 subdivides the blocks into parcels. Mutate and Crossover edit the node list and
 * search parameters in place, and MapToPhenotype exports streets, blocks and parcels as
 * Grasshopper curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OptimizationGH;
using QuickGraph;
using OpenTK;
using ZalmeVan.Geometry;
using OptimizationGH.Optimization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ZalmeVan.Optimization;
using ZalmeVan.Evaluation;
using UrbanFabricSynthesis.SynthesisTreeEssentials;
using ZalmeVan.Geometry.PlotGeneration;
using Polygon = ZalmeVan.Geometry.PlotGeneration.Polygon;

namespace UrbanFabricSynthesis
{
    internal partial class ChromosomeNetworkMultiExtended : ChromosomeBaseMulti
    {
        /// <summary>
        /// Shared by every instance. The copy constructor and Generate replace it, so reseeding one
        /// chromosome changes the random sequence for all of them.
        /// </summary>
        public new static Random Rnd = new Random((int)DateTime.Now.Ticks);
        Poly2D _border;
        CustomizedParameters _pars;
        UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> _initNetwork;

        Poly2D _outerBorder;
        Dictionary<InstructionNodeAbsolute, UndirectedEdge<Vector2d>> _nodeEdgeMap;
        Dictionary<Poly2D, List<InstructionNodeAbsolute>> _blockInstNodesMap;
        Dictionary<Poly2D, Dictionary<int, InstructionNodeAbsolute>> _blockEdgeIdxInsNodeMap;
        List<Poly2D> _blocks;
        List<Poly2D> _parcels;

        //
        // Constructors
        //
        public ChromosomeNetworkMultiExtended()
        {
            // Leaves border, networks and maps null and never calls Initialize, so this instance
            // has no genome until Generate runs.
            _pars = new CustomizedParameters();
            _ID = _lastID++;
        }

        /// <summary>
        /// InitNetwork and _pars must be assigned before Initialize, which reads both. An identity
        /// of -1 takes the next value of the running ID counter, and any other value is used as
        /// given.
        /// </summary>
        public ChromosomeNetworkMultiExtended(CustomizedParameters pars, UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> iniNet, Poly2D boundary, int dimension, Poly2D outerBound = null, Vector3d[,] topoPoints = null, List<Func<Vector2d, Vector2d, Vector2d>> customFunctions = null, int identity = -1)
        {
            this._pars = pars;
            this._border = boundary;
            this._outerBorder = outerBound;
            this.InitNetwork = iniNet;
            _fitnessValues = new double[dimension];
            _nodeEdgeMap = new Dictionary<InstructionNodeAbsolute, UndirectedEdge<Vector2d>>();
            _blockInstNodesMap = new Dictionary<Poly2D, List<InstructionNodeAbsolute>>();
            _blocks = new List<Poly2D>();
            _parcels = new List<Poly2D>();
            Initialize();
            _ID = (identity == -1) ? _lastID++ : identity;

            // RefID equals the chromosome's own ID until a copy points it at its source.
            this.RefID = _ID;

            Age = 0;
        }

        public ChromosomeNetworkMultiExtended(ChromosomeNetworkMultiExtended source, int seed = -1)
        {
            // Copying reseeds the shared generator, either from its own next value or from the
            // given seed.
            if (seed == -1)
                Rnd = new Random(Rnd.Next());
            else
                Rnd = new Random(seed);

            // Each node is copied through its own Clone, so crossover and mutation on the copy act
            // on separate node objects.
            Nodes = new List<InstructionNodeAbsolute>();
            foreach (InstructionNodeAbsolute node in source.Nodes)
            {
                InstructionNodeAbsolute node2 = (InstructionNodeAbsolute)node.Clone();
                Nodes.Add(node2);
            }
            _fitnessValues = new double[source.FitnessValues.Length];
            for (int i = 0; i < source.FitnessValues.Length; i++)
            {
                _fitnessValues[i] = source.FitnessValues[i];
            }
            if (source.Border != null)
                Border = new Poly2D(source.Border);

            if (source.OuterBorder != null)
                OuterBorder = new Poly2D(source.OuterBorder);
            Origin = source.Origin;
            // The graph, maps and block and parcel lists below are the source's own objects, not
            // copies, so a change made to one through either chromosome is seen by both.
            Network = source.Network;
            InitNetwork = source.InitNetwork;
            _pars = source._pars;
            NrArmsProbab = source.NrArmsProbab;
            Age = source.Age;
            // The copy records its source's ID as RefID and then takes a new ID of its own.
            RefID = source.ChromoID;
            _nodeEdgeMap = source._nodeEdgeMap;
            _blockInstNodesMap = source._blockInstNodesMap;
            Blocks = source.Blocks;
            Parcels = source.Parcels;

            _ID = _lastID++;
        }

        // initialize
        private void Initialize()
        {
            // Clears every map and the node list, because a failed attempt below calls this method
            // again and must not leave earlier nodes behind.
            BlockEdgeIdxInsNodeMap = new Dictionary<Poly2D, Dictionary<int, InstructionNodeAbsolute>>();
            BlockInstNodesMap = new Dictionary<Poly2D, List<InstructionNodeAbsolute>>();
            NodeEdgeMap = new Dictionary<InstructionNodeAbsolute, UndirectedEdge<Vector2d>>();
            Nodes = new List<InstructionNodeAbsolute>();

            Origin = new Vector2d(0, 0);

            // Build initial tree
            List<InstructionNodeAbsolute> initParentNodes = new List<InstructionNodeAbsolute>();
            // Root indices run 0, 1, 2… in vertex order, and CreateTree continues numbering from
            // Nodes.Count.
            int idx = 0;
            foreach (var initVert in this.InitNetwork.Vertices)
            {
                InstructionNodeAbsolute initNode = new InstructionNodeAbsolute(idx);
                idx++;
                Vector2d pos = new Vector2d(initVert.X, initVert.Y);
                initNode.Position = pos;
                initNode.Angle = 0;
                initNode.Length = 0;
                initNode.MaxConnectivity = 4;
                initNode.ParentIndex = -1;
                Nodes.Add(initNode);
                // Each root is listed three times, so CreateTree gives every root three children
                // at its first level.
                for (int i = 0; i < 3; i++)
                {
                    initParentNodes.Add(initNode);
                }
            }
            CreateTree(initParentNodes, _pars._treeDepth);
            // Grow network for each patch
            StreetPatternExtension streetPatternExtension = new StreetPatternExtension(_pars, Border, OuterBorder, null, null);
            // The street pattern is grown from this chromosome's tree, and its node list then
            // replaces the tree.
            streetPatternExtension.GrowStreetPatternExtended(this, InitNetwork);
            Nodes = streetPatternExtension.Nodes;
            // A null node list means growth failed. The whole build is retried with new random
            // draws and continues until growth succeeds.
            if (Nodes == null)
            {
                Initialize();
                return;
            }

            Network = streetPatternExtension.QGraph;
            NodeEdgeMap = streetPatternExtension.NodeEdgeMap;

            // Blocks must exist before parcels, since ParcelGenerator2 subdivides _blocks.
            _blocks = CreateBlocks();


            _parcels = ParcelGenerator2();
        }

        public new List<InstructionNodeAbsolute> Nodes
        {
            get;
            private set;
        }

        public Vector2d Origin
        {
            get;
            set;
        }

        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> InitNetwork
        {
            get { return _initNetwork; }
            set { this._initNetwork = value; }
        }

        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> Network
        {
            get;
            set;
        }
        public Poly2D Border
        {
            get { return _border; }
            set { this._border = value; }
        }

        public Poly2D OuterBorder
        {
            get { return _outerBorder; }
            set { this._outerBorder = value; }
        }

        public double NrArmsProbab
        {
            get;
            set;
        }

        /// <summary>
        /// Scans every node for the largest Index. It returns 0 for an empty list or when no index
        /// is positive.
        /// </summary>
        public long HighestIdx
        {
            get
            {
                long maxIdx = 0;
                foreach (InstructionNodeAbsolute node in Nodes)
                {
                    if (node.Index > maxIdx)
                    {
                        maxIdx = node.Index;
                    }
                }
                return maxIdx;
            }
        }

        #region getters_setters
        public List<Poly2D> Blocks
        {
            get { return _blocks; }
            set { this._blocks = value; }
        }

        public List<Poly2D> Parcels
        {
            get { return _parcels; }
            set { this._parcels = value; }
        }

        public CustomizedParameters Parameters
        {
            get { return _pars; }
            set { this._pars = value; }
        }

        public Dictionary<InstructionNodeAbsolute, UndirectedEdge<Vector2d>> NodeEdgeMap
        {
            get { return _nodeEdgeMap; }
            set { this._nodeEdgeMap = value; }
        }

        public Dictionary<Poly2D, List<InstructionNodeAbsolute>> BlockInstNodesMap
        {
            get { return _blockInstNodesMap; }
            set { this._blockInstNodesMap = value; }
        }

        public Dictionary<Poly2D, Dictionary<int, InstructionNodeAbsolute>> BlockEdgeIdxInsNodeMap
        {
            get { return _blockEdgeIdxInsNodeMap; }
            set { this._blockEdgeIdxInsNodeMap = value; }
        }
        #endregion

        public override IMultiChromosome CreateNew()
        {
            // Builds a new random chromosome with the same parameters, initial network, border and
            // objective count. OuterBorder is not passed, so the new instance has none.
            return new ChromosomeNetworkMultiExtended(this._pars, this.InitNetwork, this.Border, this.FitnessValues.Length);
        }

        public override IMultiChromosome Clone()
        {
            // Uses the copy constructor with its default seed, so cloning also reseeds the shared
            // generator.
            return new ChromosomeNetworkMultiExtended(this);
        }

        /// <summary>
        /// Grows the tree one level per repetition. Each entry in parents gets exactly one child,
        /// so a node listed k times has k children on the next level. A repetitions value of 0 or
        /// less adds nothing.
        /// </summary>
        public void CreateTree(List<InstructionNodeAbsolute> parents, int repetitions)
        {
            int depth = 1;
            List<InstructionNodeAbsolute> branchNodes = new List<InstructionNodeAbsolute>();
            while (repetitions > 0)
            {
                foreach (var parentNode in parents)
                {
                    // The index is the current list size. The angle is an integer in [-r/2,
                    // r-1-r/2]; for an angle range of 60 that is -30 to 29. The length lies in
                    // [_minLength, _minLength+_maxLength-1].
                    InstructionNodeAbsolute node = new InstructionNodeAbsolute(Nodes.Count, Rnd.Next(_pars._angleRange) - _pars._angleRange / 2, Rnd.Next(_pars._maxLength) + _pars._minLength);
                    node.ParentIndex = parentNode.Index;
                    // MaxConnectivity lies in [2, _nChildren]; for _nChildren = 4 it is 2, 3 or 4.
                    node.MaxConnectivity = Rnd.Next(_pars._nChildren - 1) + 2;
                    node.Parent = parentNode;
                    Nodes.Add(node);

                    int n = (Rnd.Next(_pars._nChildren - 1)) + 1; // n can not be null

                    // The node always goes into the next level once, and n-1 further entries may
                    // be added for extra branches.
                    branchNodes.Add(node);
                    for (int j = 0; j < n - 1; j++)
                    {
                        // Up to depth 3 every extra entry is kept. Deeper, each one is kept with
                        // chance (n+1)/depth, capped at 1. For depth 6 and n = 2 that is 3/6 = 0.5
                        // per entry, which thins the tree as it deepens.
                        if (depth > 3)
                        {
                            double numb = Rnd.NextDouble();
                            if (((1 / (depth / Convert.ToDouble(n + 1)))) >= numb)
                            {
                                branchNodes.Add(node);
                            }
                        }
                        else
                        {
                            branchNodes.Add(node);
                        }
                    }
                }
                parents = new List<InstructionNodeAbsolute>();
                parents.AddRange(branchNodes);
                branchNodes = new List<InstructionNodeAbsolute>();
                depth = depth + 1;
                repetitions--;
            }
        }

        /// <summary>
        /// Seed -1 reseeds from the clock. Any other seed is also stored in _pars and reseeds from
        /// that seed, which makes the rebuild repeatable.
        /// </summary>
        public override void Generate(int seed = -1)
        {
            if (seed == -1)
                Rnd = new Random((int)DateTime.Now.Ticks);
            else
            {
                _pars._seed = seed;
                Rnd = new Random(seed);
            }

            // Fitness is reset to zeros with the same number of objectives, and RefID and Age
            // restart before the genome is rebuilt from scratch.
            _fitnessValues = new double[this.FitnessValues.Length];
            RefID = _ID;
            Age = 0;

            Initialize();
        }

        /// <summary>
        /// Returns a tree with three branches. Branch {0} holds the street segments, {1} the outer
        /// loops of the blocks and {2} those of the parcels, all placed at z = 0.
        /// </summary>
        public override GH_Structure<GH_Curve> MapToPhenotype()
        {
            GH_Structure<GH_Curve> tree = new GH_Structure<GH_Curve>();

            // Street network
            GH_Path path = new GH_Path(0);
            List<Line2D> listLines = GraphTools.ToListLine2D(Network);
            foreach (var line in listLines) // Lineloop
            {
                Rhino.Geometry.Curve curve = new Rhino.Geometry.LineCurve(new Rhino.Geometry.Line(line.Start.X, line.Start.Y, 0, line.End.X, line.End.Y, 0));
                tree.Append(new GH_Curve(curve), path);
            }

            // Blocks loops
            GH_Path path2 = new GH_Path(1);
            foreach (var block in _blocks) // Lineloop
            {
                List<Rhino.Geometry.Point3d> points = new List<Rhino.Geometry.Point3d>();
                for (int i = 0; i < block.PointsFirstLoop.Length; i++)
                {
                    Vector2d point = block.PointsFirstLoop[i];
                    points.Add(new Rhino.Geometry.Point3d(point.X, point.Y, 0));
                }
                Rhino.Geometry.Curve curve = new Rhino.Geometry.PolylineCurve(points);
                tree.Append(new GH_Curve(curve), path2);
            }

            // Parcel polylcurves
            GH_Path path3 = new GH_Path(2);
            foreach (var parcel in _parcels) // Lineloop
            {
                List<Rhino.Geometry.Point3d> points = new List<Rhino.Geometry.Point3d>();
                for (int i = 0; i < parcel.PointsFirstLoop.Length; i++)
                {
                    Vector2d point = parcel.PointsFirstLoop[i];
                    points.Add(new Rhino.Geometry.Point3d(point.X, point.Y, 0));
                }
                Rhino.Geometry.Curve curve = new Rhino.Geometry.PolylineCurve(points);
                tree.Append(new GH_Curve(curve), path3);
            }

            return tree;
        }
        
        public override void AssignResult(object result)
        {
        }

        /// <summary>
        /// The candidates are nodes whose ParentIndex is at most _treeDepth, roots included. The
        /// count is the candidate count times the rate, rounded up; 40 candidates at 0.05 gives 2.
        /// </summary>
        public override void Mutate(double mutateRate)
        {
            List<InstructionNodeAbsolute> nodes = this.Nodes.FindAll(delegate (InstructionNodeAbsolute InstructionNodeAbsolute)
            {
                return InstructionNodeAbsolute.ParentIndex <= _pars._treeDepth;
            });

            int TotalMutations = Convert.ToInt16(Math.Ceiling(nodes.Count * mutateRate));
            // Drawn once for the whole call, so every node mutation in one call changes the same
            // attribute: angle below 0.45, length below 0.9, otherwise MaxConnectivity.
            double rnd = Rnd.NextDouble();
            for (int i = 0; i < TotalMutations; i++)
            {
                // The index is drawn from 2 up to the last candidate, and the same node may be
                // picked more than once.
                InstructionNodeAbsolute nodeUpdate = nodes[Rnd.Next(nodes.Count - 2) + 2]; // can't mutate first two nodes bc they make up the patch.
                if (rnd < (0.45))
                {
                    nodeUpdate.Angle = Rnd.Next(_pars._angleRange) - _pars._angleRange / 2;
                }
                else if (rnd < (0.9))
                {
                    nodeUpdate.Length = Rnd.Next(_pars._maxLength) + _pars._minLength;
                }
                else
                {
                    nodeUpdate.MaxConnectivity = Rnd.Next(_pars._nChildren - 1) + 2;
                }
            }

            // Reuses the draw above. Parameters mutate only when it falls below the rate, so at a
            // rate of 0.05 this happens only in calls whose node mutations were all angle changes.
            if (rnd < mutateRate)
            {
                // Picks one parameter to change. Each of the first four has chance 0.2, and
                // _nChildren and _treeDepth have 0.1 each.
                double rnd2 = Rnd.NextDouble();
                if (rnd2 < (0.2))
                {
                    // Rnd.Next(3) - 1 is -1, 0 or 1, so this step can lower, raise or keep the
                    // value.
                    _pars._minLength = _pars._minLength + (Rnd.Next(3) - 1);
                }
                else if (rnd2 < (0.4))
                {
                    _pars._maxLength = _pars._maxLength + (Rnd.Next(3) - 1);
                }
                else if (rnd2 < (0.6))
                {
                    _pars._angleRange = _pars._angleRange + (Rnd.Next(3) - 1);
                }
                else if (rnd2 < (0.8))
                {
                    // The step is -0.1, 0 or 0.1. The value is then clamped to the range [0, 1].
                    NrArmsProbab = NrArmsProbab + ((Rnd.Next(3) - 1) / 10.0);
                    if (NrArmsProbab > 1)
                    {
                        NrArmsProbab = 1;
                    }
                    if (NrArmsProbab < 0)
                    {
                        NrArmsProbab = 0;
                    }
                }
                else if (rnd2 < (0.9))
                {
                    // The step is -1, 0 or 1, and the value is kept within [2, 5] so that
                    // Rnd.Next(_nChildren - 1) stays valid.
                    _pars._nChildren = _pars._nChildren + (Rnd.Next(3) - 1);
                    if (_pars._nChildren > 5)
                    {
                        _pars._nChildren = 5;
                    }
                    if (_pars._nChildren < 2)
                    {
                        _pars._nChildren = 2;
                    }
                }
                else
                {
                    // Rnd.Next(2) - 1 is only -1 or 0, so this step can lower the depth or leave
                    // it, but never raise it. The result is clamped to [1, 15].
                    _pars._treeDepth = _pars._treeDepth + (Rnd.Next(2) - 1);
                    if (_pars._treeDepth > 15)
                    {
                        _pars._treeDepth = 15;
                    }
                    if (_pars._treeDepth < 1)
                    {
                        _pars._treeDepth = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every descendant of parIdx, depth first, by scanning all nodes for matching
        /// ParentIndex at each level. The start node itself is not included. Results are appended
        /// to the list passed in, and that same list is returned.
        /// </summary>
        public List<InstructionNodeAbsolute> FindBranch(List<InstructionNodeAbsolute> branchNodes, long parIdx)
        {
            List<InstructionNodeAbsolute> branch = this.Nodes.FindAll(delegate (InstructionNodeAbsolute InstructionNodeAbsolute)
            {
                return InstructionNodeAbsolute.ParentIndex == parIdx;
            });
            if (branch.Count > 0)
            {
                branchNodes.AddRange(branch);
                foreach (var node in branch)
                {
                    FindBranch(branchNodes, node.Index);
                }
            }
            return branchNodes;
        }

        public override void Crossover(IMultiChromosome pair){ MyCrossover(pair); }

        /// <summary>
        /// Swaps one subtree between this chromosome and the pair, changing both in place. Only the
        /// node lists change; Network, Blocks and Parcels keep their previous values.
        /// </summary>
        public void MyCrossover(IMultiChromosome pair)
        {
            // A null pair casts to null and ends the call, while a pair of another chromosome type
            // throws on the cast.
            var pair2 = ((ChromosomeNetworkMultiExtended)pair);

            //quit if there is no pair
            if (pair2 == null)
            {
                return;
            }

            //can't crossover if there are too few nodes in one or the other
            List<InstructionNodeAbsolute> nodesA = this.Nodes.FindAll(delegate (InstructionNodeAbsolute InstructionNodeAbsolute)
            {
                // The candidates are nodes whose ParentIndex is below this chromosome's
                // _treeDepth. With fewer than four there is nothing to pick, because the first
                // three are never chosen.
                return InstructionNodeAbsolute.ParentIndex < _pars._treeDepth;
            });
            if (nodesA.Count < 4)
            {
                return;
            }

            // The index lies in [3, Count-1]. The trunk's parent index is saved so the incoming
            // subtree can be attached at the same place.
            int iA = Rnd.Next(nodesA.Count - 3) + 3;
            InstructionNodeAbsolute trunkA = nodesA[iA];

            long parIdxA = trunkA.ParentIndex;

            //check for branches after this node
            List<InstructionNodeAbsolute> branchNodesA = new List<InstructionNodeAbsolute>();
            branchNodesA = this.FindBranch(branchNodesA, trunkA.Index);
            branchNodesA.Add(trunkA);


            List<InstructionNodeAbsolute> nodesB = pair2.Nodes.FindAll(delegate (InstructionNodeAbsolute InstructionNodeAbsolute)
            {
                return InstructionNodeAbsolute.ParentIndex < pair2.Parameters._treeDepth;
            });
            if (nodesB.Count < 4)
            {
                return;
            }

            int iB = Rnd.Next(nodesB.Count - 3) + 3;
            InstructionNodeAbsolute trunkB = nodesB[iB];

            long parIdxB = trunkB.ParentIndex;

            //check for branches after this node
            List<InstructionNodeAbsolute> branchNodesB = new List<InstructionNodeAbsolute>();
            branchNodesB = pair2.FindBranch(branchNodesB, trunkB.Index);
            branchNodesB.Add(trunkB);

            // Both subtrees leave their owners before reindexing, so HighestIdx below measures
            // only the nodes that stay.
            foreach (InstructionNodeAbsolute node in branchNodesA)
            {
                if (Nodes.Contains(node))
                    Nodes.Remove(node);
            }

            foreach (InstructionNodeAbsolute node in branchNodesB)
            {
                if (pair2.Nodes.Contains(node))
                    pair2.Nodes.Remove(node);
            }

            //swap branches, shifting the node IDs past the highest existing ID
            long higestIdxA = HighestIdx;
            foreach (InstructionNodeAbsolute node in branchNodesB)
            {
                long newIdx = node.Index + higestIdxA;
                node.Index = newIdx;
                node.ParentIndex = node.ParentIndex + higestIdxA;
            }
            this.Nodes.AddRange(branchNodesB);
            // The trunk's shifted parent index is overwritten so it hangs from the node where the
            // removed trunk was attached.
            trunkB.ParentIndex = parIdxA;

            long higestIdxB = pair2.HighestIdx;
            foreach (InstructionNodeAbsolute node in branchNodesA)
            {
                long newIdx = node.Index + higestIdxB;
                node.Index = newIdx;
                node.ParentIndex = node.ParentIndex + higestIdxB;
            }
            pair2.Nodes.AddRange(branchNodesA);
            trunkA.ParentIndex = parIdxB;
        }

        /// <summary>
        /// Subdivides each block in BlockEdgeIdxInsNodeMap with an STreeExtended built from that
        /// block's edge-to-node map. Each leaf region of the tree becomes a parcel.
        /// </summary>
        public List<Poly2D> ParcelGenerator()
        {
            List<Poly2D> listPolys = new List<Poly2D>();

            foreach (KeyValuePair<Poly2D, Dictionary<int, InstructionNodeAbsolute>> pair in BlockEdgeIdxInsNodeMap)
            {
                // Creating parcels
                STreeExtended sTree = new STreeExtended(pair, _pars);
                // Leaves is reset before building so that only this block's leaves are read
                // afterwards.
                sTree.Leaves = new List<SynthesisTreeEssentials.STreeNode>();
                sTree.CreateTreeFromNodes();
                foreach (SynthesisTreeEssentials.STreeNode leaf in sTree.Leaves)
                {
                    listPolys.Add(new Poly2D(leaf.Region.Vertices));
                }
            }
            return listPolys;
        }

        public List<Poly2D> ParcelGenerator2()
        {
            List<List<Vector2d>> parcels = new List<List<Vector2d>>();

            // Creating parcels
            Subdivision subdivision = Subdivision.FromPolygons(GeometryConverter.ToListofVector2dArray(this._blocks), 0);
            // Lengths are multiplied by the scaling factor and the area limit by its square; for a
            // factor of 2 and a _maxArea of 500 the limit passed on is 2000.
            Parameter parameters = new Parameter(_pars._minDist * _pars._scalingFactor, _pars._maxArea * _pars._scalingFactor * _pars._scalingFactor,
                _pars._minDist * _pars._scalingFactor, 0, 0, 0.3, 10 * _pars._scalingFactor, 15 * _pars._scalingFactor, _pars._parcelWidth * _pars._scalingFactor, _pars._parcelDepth * _pars._scalingFactor, _pars._scalingFactor, new List<Line2D>());
            // The block faces are read before the split tree is built.
            Vector2d[][] remPlots = subdivision.ToPolygons();
            STree sTree = new STree(subdivision, parameters);
            Vector2d[][] polygonsL = sTree.ToPolygons();
            var leaves = sTree.Leaves;
            List<Polygon> polygonsTest = sTree.Regions.ToList();
            List<Vector2d> Vertices = new List<Vector2d>();
            // Every polygon produced by the split tree becomes a parcel.
            for (int i = 0; i < polygonsL.GetLength(0); i++)
            {
                Vertices = polygonsL[i].ToList();
                parcels.Add(Vertices);
            }
            // Block faces are also kept as parcels when their area is below the unscaled _maxArea,
            // so small blocks appear as whole parcels.
            for (int j = 0; j < remPlots.GetLength(0); j++)
            {
                Polygon poly = new Polygon(remPlots[j]);
                if (poly.GetArea() < this._pars._maxArea)
                {
                    Vertices = remPlots[j].ToList();
                    parcels.Add(Vertices);
                }
            }
            List<Poly2D> listPoly = new List<Poly2D>();
            for (int i = 0; i < parcels.Count; i++)
            {
                listPoly.Add(new Poly2D(parcels[i].ToArray()));
            }
            return listPoly;
        }
    }
}
