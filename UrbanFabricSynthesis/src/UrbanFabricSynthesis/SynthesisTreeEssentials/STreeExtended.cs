/*
 * Splits a block polygon into a binary tree of smaller regions by cutting it again and again with
 * axis-parallel lines. The root is first rotated so that the longest edge of its minimum bounds
 * lies along an axis. Each region then gets an operator: 'H' or 'V' if its longest edge on the
 * block boundary is wide enough to cut, 'o' if it stays a leaf. Leaves are rotated back at the
 * end. The constructor chooses the mode, and only the instruction-node mode records split nodes
 * per block edge, which GrowFromNodes can later rebuild into a new tree. Root must be set before
 * growth starts, and DetermineOperation must run before CreateSubdivision, which reads the root
 * edge that it chose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK;
using QuickGraph;

using ZalmeVan.Geometry;
using OptimizationGH;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    /// <summary>
    /// Holds the root, the leaves and the node lists of one subdivision. With the parameterless
    /// constructor every list stays null until one of the Initialize methods runs.
    /// </summary>
    class STreeExtended
    {
        #region fields&props
        /// <summary>
        /// Current depth during recursive growth. It goes up before the children are built and down
        /// after, so DefineNewSTreeNode gives each child its parent's level + 1; it is set back to
        /// 0 once growth ends.
        /// </summary>
        int _levelCounter;
        /// <summary>
        /// Only ever incremented, so the nodes made by DefineNewSTreeNode are numbered in creation
        /// order (parent before children) across every growth on this instance.
        /// </summary>
        int _nodeIdx;
        /// <summary>
        /// Index in Root.Region.Edges of the edge that CheckBuildingWidth last matched to a
        /// region's longest street edge.
        /// </summary>
        int _rootEdgeIdx;

        /// <summary>
        /// Source of the tolerances and ratios used here: _scalingFactor (distance tolerance),
        /// _splitRate, _minDist and _parcelWidth.
        /// </summary>
        CustomizedParameters _pars;

        /// <summary>
        /// Filled in the order leaves are reached, with the left subtree before the right.
        /// </summary>
        public List<STreeNode> Leaves { get; set; }

        /// <summary>
        /// Gets every node whose first operator was 'H' or 'V', including those later turned into
        /// leaves, each added after its children.
        /// </summary>
        public List<STreeNode> STreeNodes { get; protected set; }

        // only for grow from edge idx
        Line2D _activatedRootEdge;

        // only for grow from edge poly
        Poly2D _blockBound;

        // only for grow from graph
        public KeyValuePair<Poly2D, Dictionary<int, InstructionNodeAbsolute>> BlockEdgeIdxInsNodePair
        {
            get { return _blockEdgeIdxInsNodePair; }
            set { _blockEdgeIdxInsNodePair = value; }
        }
        /// <summary>
        /// Key is the unrotated block polygon. Value maps an edge's position in Key.Edges to an
        /// instruction node, and CreateSubdivision uses it to file split nodes.
        /// </summary>
        KeyValuePair<Poly2D, Dictionary<int, InstructionNodeAbsolute>> _blockEdgeIdxInsNodePair;

        // only for custom input_segMap
        public List<Tuple<int, int>> BlockSegMap
        {
            get { return _blockSegMap; }
            set { _blockSegMap = value; }
        }
        List<Tuple<int, int>> _blockSegMap;
        protected STreeNode Root { get; set; }

        public STreeNode[] Roots { get; protected set; }

        public Dictionary<InstructionNodeAbsolute, List<STreeNode>> InsNodeStNodes
        {
            get { return _insNodeStNodes; }
            set { _insNodeStNodes = value; }
        }
        /// <summary>
        /// Filled by CreateSubdivision: for each instruction node, the split nodes whose street
        /// edge matched that node's block edge. GrowFromNodes reads it.
        /// </summary>
        Dictionary<InstructionNodeAbsolute, List<STreeNode>> _insNodeStNodes;

        public List<int> ParcelBlockEdgeIdx
        {
            get { return _parcelBlockEdgeIdx; }
            set { _parcelBlockEdgeIdx = value; }
        }
        /// <summary>
        /// Set by Initialize2 to each leaf's BlockEdgeID, in the same order as Leaves.
        /// </summary>
        List<int> _parcelBlockEdgeIdx;

        /// <summary>
        /// Angles in radians whose magnitude is at or below this count as no rotation.
        /// </summary>
        double rotationEpsilon = 0.01;
        #endregion

        #region methods
        public STreeExtended()
        {

        }

        /// <summary>
        /// Instruction-node mode. A null pars falls back to default parameters, and the tree is
        /// grown at once with the InsNodeStNodes bookkeeping.
        /// </summary>
        public STreeExtended(KeyValuePair<Poly2D, Dictionary<int, InstructionNodeAbsolute>> blockEdgeIdxInsNodePair, CustomizedParameters pars)
        {
            if(pars==null)
            {
                _pars = new CustomizedParameters();
            }else
            {
                _pars = pars;
            }

            _blockEdgeIdxInsNodePair = new KeyValuePair<Poly2D, Dictionary<int, InstructionNodeAbsolute>>();
            _blockEdgeIdxInsNodePair = blockEdgeIdxInsNodePair;

            Initialize();
        }

        /// <summary>
        /// Segment-map mode: grows the tree with CreateTreeAndSyntax2, which records no instruction
        /// nodes.
        /// </summary>
        public STreeExtended(Poly2D blockBound, List<Tuple<int, int>> blockSegMap, CustomizedParameters pars )
        {
            if (pars == null)
            {
                _pars = new CustomizedParameters();
            }
            else
            {
                _pars = pars;
            }

            _blockBound = blockBound;
            BlockSegMap = new List<Tuple<int, int>>();
            BlockSegMap = blockSegMap;

            Initialize2();
        }

        /// <summary>
        /// Geometry-only mode: grows the tree with InitializeGeom, which does nothing when
        /// blockBound is null.
        /// </summary>
        public STreeExtended(Poly2D blockBound, CustomizedParameters pars)
        {
            if (pars == null)
            {
                _pars = new CustomizedParameters();
            }
            else
            {
                _pars = pars;
            }

            _blockBound = blockBound;

            InitializeGeom();
        }
        #region initialization
        /// <summary>
        /// Clears the lists, then, only if the block polygon exists, rotates it, grows the tree and
        /// rotates the leaves' root regions back. With a null Key, Leaves stays empty.
        /// </summary>
        public void Initialize()
        {
            Leaves = new List<STreeNode>();
            STreeNodes = new List<STreeNode>();
            InsNodeStNodes = new Dictionary<InstructionNodeAbsolute, List<STreeNode>>();
            _activatedRootEdge = new Line2D();

            if (BlockEdgeIdxInsNodePair.Key != null)
            {
                // The rotated root is built only from the block's first point list.
                STreePoly rootRegion = RotateRootBlock(new Poly2D(BlockEdgeIdxInsNodePair.Key.Points[0]));
                // Root has to exist before the recursion, because DetermineOperation and each
                // node's RootRegion read Root.Region; it is then replaced by the node the
                // recursion returns.
                Root = new STreeNode(rootRegion);

                Root = CreateTreeAndSyntax(rootRegion);

                _levelCounter = 0;

                List<STreePoly> poly = new List<STreePoly>();


                foreach (STreeNode n in Leaves)
                {
                    poly.Add(n.Region);
                    // RotateRegionBack sets rotatedAngle to 0 on what it rotates, so a region
                    // whose angle is already within rotationEpsilon passes through unchanged;
                    // leaves whose region is the root region are skipped.
                    if (n.IsLeaf() && n.Region != n.RootRegion)
                    {
                        n.RootRegion = RotateRegionBack(n.RootRegion.rotatedAngle, n.RootRegion, this.rotationEpsilon);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as Initialize, but on _blockBound without instruction-node bookkeeping, and it
        /// also collects each leaf's block edge ID.
        /// </summary>
        public void Initialize2()
        {
            Leaves = new List<STreeNode>();
            STreeNodes = new List<STreeNode>();
            _activatedRootEdge = new Line2D();

            STreePoly rootRegion = RotateRootBlock(_blockBound);
            Root = new STreeNode(rootRegion);
                
            Root = CreateTreeAndSyntax2(rootRegion);

            ParcelBlockEdgeIdx = new List<int>();
            _levelCounter = 0;

            foreach (STreeNode n in Leaves)
            {
                if (n.IsLeaf() && n.Region != n.RootRegion)
                {
                    n.RootRegion = RotateRegionBack(n.RootRegion.rotatedAngle, n.RootRegion, this.rotationEpsilon);
                }
                ParcelBlockEdgeIdx.Add(n.Region.BlockEdgeID);
            }
        }

        /// <summary>
        /// Rebuilds the tree from nodes recorded by an earlier Initialize, only when there are
        /// recorded nodes and a block polygon. Any exception is swallowed, which can leave Leaves
        /// partly filled.
        /// </summary>
        public void CreateTreeFromNodes()
        {
            try
            {
                if (InsNodeStNodes != null && InsNodeStNodes.Count > 0)
                {
                    if (BlockEdgeIdxInsNodePair.Key != null)
                    {
                        // The rotation and the split work on a clone of the block polygon.
                        Poly2D block2Divide = BlockEdgeIdxInsNodePair.Key.Clone();
                        STreePoly rootRegion = RotateRootBlock(block2Divide);
                        GrowFromNodes(rootRegion);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns the block as an STreePoly turned so the longest edge of its minimum bounds lies
        /// along the x or y axis. The angle used is kept in rotatedAngle so RotateRegionBack and
        /// RotateLineBack can undo it.
        /// </summary>
        STreePoly RotateRootBlock(Poly2D tmpBlock)
        {
            STreePoly rootRegion = new STreePoly(tmpBlock.Points[0]);
            // Rotate and recalculate minimum bounding box
            // Largest edge of minimum bounds
            double max = 0;
            int maxIdx = 0;
            // Strict > keeps the first of several equally long edges.
            for (int i = 0; i < rootRegion.minBounds.Edges.Count; i++)
            {
                if (rootRegion.minBounds.Edges[i].Length > max)
                {
                    max = rootRegion.minBounds.Edges[i].Length;
                    maxIdx = i;
                }
            }

            double angle = rootRegion.minBounds.Edges[maxIdx].Angle;

            // transform to [0,PI] range
            if (angle > Math.PI)
                angle -= 2 * Math.PI;
            if (angle < 0)
                angle += Math.PI;

            // Picks the turn to the nearest axis. For example, angle 2.0 is past π/2 but not 3π/4,
            // so rotatedAngle = π/2 − 2.0 ≈ −0.429, which makes the edge vertical. Angle 0.3 is
            // below π/4, so rotatedAngle = −0.3, which makes it horizontal.
            if (angle - Math.PI / 2 > rotationEpsilon)
            {
                if (angle - 3 * Math.PI / 4 > rotationEpsilon)
                {
                    rootRegion.rotatedAngle = Math.PI - angle;
                }
                else
                {
                    rootRegion.rotatedAngle = Math.PI / 2 - angle;
                }
            }
            else
            {
                // An angle within rotationEpsilon of π/2 is already vertical, so no rotation is
                // assigned here.
                if (Math.PI / 2 - angle > rotationEpsilon)
                {
                    if (angle - Math.PI / 4 > rotationEpsilon)
                    {
                        rootRegion.rotatedAngle = Math.PI / 2 - angle;
                    }
                    else
                    {
                        rootRegion.rotatedAngle = -angle;
                    }
                }
            }

            // Turns each vertex counter-clockwise about the origin by rotatedAngle, with the
            // standard 2D rotation matrix.
            if (Math.Abs(rootRegion.rotatedAngle) > rotationEpsilon)
            {
                for (int i = 0; i < rootRegion.Vertices.Length; i++)
                {
                    Vector2d pt = rootRegion.Vertices[i];

                    double x = pt.X * Math.Cos(rootRegion.rotatedAngle) - pt.Y * Math.Sin(rootRegion.rotatedAngle);
                    double y = pt.X * Math.Sin(rootRegion.rotatedAngle) + pt.Y * Math.Cos(rootRegion.rotatedAngle);
                    rootRegion.Vertices[i] = new Vector2d(x, y);
                }
                // Bounds and Edges are rebuilt from the turned vertices because the split lines
                // and edge tests use them.
                rootRegion.Bounds = GeoAlgorithms2D.BoundingBoxAdjusted(rootRegion.Vertices);
                rootRegion.Edges = GeoAlgorithms2D.ConnectPoints(true, rootRegion.Vertices);
            }
            else
            {
                rootRegion.rotatedAngle = 0;
            }
            return rootRegion;
        }

        /// <summary>
        /// Uses the same rotation steps as RotateRootBlock, inline on _blockBound, then grows the
        /// tree with CreateTreeAndSyntax2 and rotates leaf root regions back as Initialize does.
        /// </summary>
        public void InitializeGeom()
        {
            Leaves = new List<STreeNode>();
            STreeNodes = new List<STreeNode>();
            InsNodeStNodes = new Dictionary<InstructionNodeAbsolute, List<STreeNode>>();
            _activatedRootEdge = new Line2D();

            if (_blockBound != null)
            {
                STreePoly rootRegion = new STreePoly(_blockBound.Points[0]);
                // Rotate and recalculate minimum bounding box
                // Largest edge of minimum bounds
                double max = 0;
                int maxIdx = 0;
                for (int i = 0; i < rootRegion.minBounds.Edges.Count; i++)
                {
                    if (rootRegion.minBounds.Edges[i].Length > max)
                    {
                        max = rootRegion.minBounds.Edges[i].Length;
                        maxIdx = i;
                    }
                }

                double angle = rootRegion.minBounds.Edges[maxIdx].Angle;

                // transform to [0,PI] range
                if (angle > Math.PI)
                    angle -= 2 * Math.PI;
                if (angle < 0)
                    angle += Math.PI;

                if (angle - Math.PI / 2 > rotationEpsilon)
                {
                    if (angle - 3 * Math.PI / 4 > rotationEpsilon)
                    {
                        rootRegion.rotatedAngle = Math.PI - angle;
                    }
                    else
                    {
                        rootRegion.rotatedAngle = Math.PI / 2 - angle;
                    }
                }
                else
                {
                    if (Math.PI / 2 - angle > rotationEpsilon)
                    {
                        if (angle - Math.PI / 4 > rotationEpsilon)
                        {
                            rootRegion.rotatedAngle = Math.PI / 2 - angle;
                        }
                        else
                        {
                            rootRegion.rotatedAngle = -angle;
                        }
                    }
                }

                if (Math.Abs(rootRegion.rotatedAngle) > rotationEpsilon)
                {
                    for (int i = 0; i < rootRegion.Vertices.Length; i++)
                    {
                        Vector2d pt = rootRegion.Vertices[i];

                        double x = pt.X * Math.Cos(rootRegion.rotatedAngle) - pt.Y * Math.Sin(rootRegion.rotatedAngle);
                        double y = pt.X * Math.Sin(rootRegion.rotatedAngle) + pt.Y * Math.Cos(rootRegion.rotatedAngle);
                        rootRegion.Vertices[i] = new Vector2d(x, y);
                    }
                    rootRegion.Bounds = GeoAlgorithms2D.BoundingBoxAdjusted(rootRegion.Vertices);
                    rootRegion.Edges = GeoAlgorithms2D.ConnectPoints(true, rootRegion.Vertices);
                }
                else
                {
                    rootRegion.rotatedAngle = 0;
                }

                // Set before growth for the same reason as in Initialize: the recursion reads
                // Root.Region.
                Root = new STreeNode(rootRegion);
                Root = CreateTreeAndSyntax2(rootRegion);

                _levelCounter = 0;
                List<STreePoly> poly = new List<STreePoly>();

                foreach (STreeNode n in Leaves)
                {
                    poly.Add(n.Region);
                    if (n.IsLeaf() && n.Region != n.RootRegion)
                    {
                        n.RootRegion = RotateRegionBack(n.RootRegion.rotatedAngle, n.RootRegion, this.rotationEpsilon);
                    }
                }
            }
        }

        /// <summary>
        /// Re-splits the block along the nodes recorded in InsNodeStNodes, reusing their stored
        /// operators. It returns true when more than one leaf results. With no recorded nodes,
        /// orderedList[0] throws, so CreateTreeFromNodes calls it only when there are entries.
        /// </summary>
        public bool GrowFromNodes(STreePoly blockBoundary)
        {
            Leaves = new List<STreeNode>();
            List<STreeNode> nList = new List<STreeNode>();
            foreach (var v in InsNodeStNodes)
            {
                foreach (var v1 in v.Value)
                {
                    // Tags each node with its instruction node before the nodes are flattened into
                    // one list.
                    v1.InsNode = v.Key;
                    nList.Add(v1);
                }
            }

            // Shallower levels come first, and within a level the longer split lines come first;
            // this order decides the tree shape below.
            var orderedList =
                nList.OrderBy(stNode => stNode.Level)
                    .ThenByDescending(stNode => stNode.sLineLength)
                    .ToList();

            // connect StNodes
            for (int i = 0; i < orderedList.Count; i++)
            {
                // Links the sorted list as an implicit binary tree, where item i has children 2i+1
                // and 2i+2. With 5 nodes: 0→1,2 and 1→3,4; at i = 2, 5 ≥ 5 stops the loop.
                if (2 * i + 1 >= orderedList.Count)
                    break;
                orderedList[i].LeftChild = orderedList[2 * i + 1];
                orderedList[2 * i + 1].Parent = orderedList[i];

                if (2 * i + 2 >= orderedList.Count)
                    break;
                orderedList[i].RightChild = orderedList[2 * i + 2];
                orderedList[2 * i + 2].Parent = orderedList[i];
            }

            // The first node becomes the root and takes the whole rotated block; every other
            // region comes from cutting it down the tree.
            orderedList[0].Region = blockBoundary;
            orderedList[0].angle = blockBoundary.rotatedAngle;
            orderedList[0].Level = 0;
            orderedList[0].Index = 0;

            if (orderedList[0].Region != null)
                CreateSTreeFromNodes(orderedList[0]);

            // A single leaf means the block was never cut.
            if (Leaves.Count > 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// A failed cut turns the node into a leaf after rotating it back; a piece without a
        /// recorded child becomes a leaf of its own.
        /// </summary>
        STreeNode CreateSTreeFromNodes(STreeNode curNode)
        {
            STreePoly[] subRegions = new STreePoly[2];
            // True only when the cut gave two pieces; in that case subRegions holds both.
            if (CreateSubdivisionsFromNodes(curNode, out subRegions))
            {
                if (curNode.LeftChild != null)
                {
                    curNode.LeftChild.Region = subRegions[0];
                    // Children inherit the parent's rotation so rotateBack can undo it at the
                    // leaves.
                    curNode.LeftChild.angle = curNode.Region.rotatedAngle;
                    curNode.LeftChild.Level = curNode.Level + 1;
                    CreateSTreeFromNodes(curNode.LeftChild);
                }
                else
                {
                    // This node is not linked to curNode and not returned; it reaches Leaves only
                    // through the recursion.
                    STreeNode leaf = new STreeNode(subRegions[0]);
                    leaf.angle = curNode.Region.rotatedAngle;
                    CreateSTreeFromNodes(leaf);
                }

                if (subRegions.Length > 1)
                {
                    if (curNode.RightChild != null)
                    {
                        curNode.RightChild.Region = subRegions[1];
                        curNode.RightChild.angle = curNode.Region.rotatedAngle;
                        curNode.RightChild.Level = curNode.Level + 1;
                        CreateSTreeFromNodes(curNode.RightChild);
                    }
                    else
                    {
                        STreeNode leaf = new STreeNode(subRegions[1]);
                        leaf.angle = curNode.Region.rotatedAngle;
                        CreateSTreeFromNodes(leaf);
                    }
                }
            }
            else
            {
                // 'o' marks a leaf everywhere in this class.
                curNode.Operator = 'o';
                curNode.rotateBack(this.rotationEpsilon);
                Leaves.Add(curNode);
            }
            return curNode;
        }

        /// <summary>
        /// Creates a node at the current depth and picks its operator. DetermineOperation also sets
        /// _activatedRootEdge, which CreateSubdivision reads next for the same node, so this must
        /// run first.
        /// </summary>
        STreeNode DefineNewSTreeNode(STreePoly _region)
        {
            STreeNode n = new STreeNode(_levelCounter);
            n.Region = _region;
            n.angle = _region.rotatedAngle;
            
            char _operator = DetermineOperation(n);
            n.Operator = _operator;

            n.Index = _nodeIdx;
            _nodeIdx++;
            return n;
        }

        /// <summary>
        /// Grows the subtree for one region recursively, building the left child fully before the
        /// right, and counts its leaves. A node marked 'o' is rotated back at once and added to
        /// Leaves.
        /// </summary>
        protected STreeNode CreateTreeAndSyntax(STreePoly _region)
        {
            STreeNode n = DefineNewSTreeNode(_region);

            if (n.Operator != 'o')
            {
                STreePoly[] subRegions = CreateSubdivision(n);

                // CreateSubdivision returns the node's own region when it could not cut, so the
                // node becomes a leaf even though its operator was 'H' or 'V'.
                if (subRegions[0] == n.Region)
                {
                    n.Operator = 'o';
                    n.NoOfLeaves = 1;
                    n.rotateBack(this.rotationEpsilon);
                    Leaves.Add(n);
                }
                else
                {
                    // Raised before building both children so that each gets the same level.
                    _levelCounter++;
                    STreeNode left = new STreeNode();

                    left = CreateTreeAndSyntax(subRegions[0]);
                    left.Parent = n;
                    n.LeftChild = left;
                    // A leaf child adds 1 and an inner child adds its own total. For example, a
                    // left leaf plus a right child with 2 leaves gives NoOfLeaves = 3.
                    if (left.Operator != 'o')
                    {
                        n.NoOfLeaves += left.NoOfLeaves;
                    }
                    else
                    {
                        n.NoOfLeaves += 1;
                    }

                    if (subRegions.Length > 1)
                    {
                        STreeNode right = new STreeNode();
                        right = CreateTreeAndSyntax(subRegions[1]);
                        right.Parent = n;
                        n.RightChild = right;
                        if (right.Operator != 'o')
                        {
                            n.NoOfLeaves += right.NoOfLeaves;
                        }
                        else
                        {
                            n.NoOfLeaves += 1;
                        }
                    }
                    _levelCounter--;
                }
                STreeNodes.Add(n);
            }
            else
            {
                n.NoOfLeaves = 1;
                n.rotateBack(this.rotationEpsilon);
                Leaves.Add(n);
            }

            // Runs after the children are built, so every node in the tree shares the root's
            // region.
            n.RootRegion = Root.Region;
            return n;
        }

        /// <summary>
        /// Same recursion as CreateTreeAndSyntax, but it cuts with CreateSubdivision2, which fills
        /// no InsNodeStNodes.
        /// </summary>
        protected STreeNode CreateTreeAndSyntax2(STreePoly _region)
        {
            STreeNode n = DefineNewSTreeNode(_region);

            if (n.Operator != 'o')
            {
                STreePoly[] subRegions = CreateSubdivision2(n);

                if (subRegions[0] == n.Region)
                {
                    n.Operator = 'o';
                    n.NoOfLeaves = 1;
                    n.rotateBack(this.rotationEpsilon);
                    Leaves.Add(n);
                }
                else
                {
                    _levelCounter++;
                    STreeNode left = new STreeNode();

                    left = CreateTreeAndSyntax2(subRegions[0]);
                    left.Parent = n;
                    n.LeftChild = left;
                    if (left.Operator != 'o')
                    {
                        n.NoOfLeaves += left.NoOfLeaves;
                    }
                    else
                    {
                        n.NoOfLeaves += 1;
                    }

                    if (subRegions.Length > 1)
                    {
                        STreeNode right = new STreeNode();
                        right = CreateTreeAndSyntax2(subRegions[1]);
                        right.Parent = n;
                        n.RightChild = right;
                        if (right.Operator != 'o')
                        {
                            n.NoOfLeaves += right.NoOfLeaves;
                        }
                        else
                        {
                            n.NoOfLeaves += 1;
                        }
                    }
                    _levelCounter--;
                }
                STreeNodes.Add(n);
            }
            else
            {
                n.NoOfLeaves = 1;
                n.rotateBack(this.rotationEpsilon);
                Leaves.Add(n);
            }

            n.RootRegion = Root.Region;
            return n;
        }

        /// <summary>
        /// Sorts the region's edges into those lying on the root boundary (street edges) and the
        /// others. No street edge gives 'o'; otherwise CheckBuildingWidth decides from the longest
        /// entry. Each edge is tested against every root edge, so it can appear in both lists and
        /// in either more than once.
        /// </summary>
        char DetermineOperation(STreeNode _curSTreeNode)
        {
            List<Line2D> tmpShortlines = new List<Line2D>();
            List<Line2D> tmpLonglines = new List<Line2D>();
            char op;
            double edgeAngle, rootAngle;
            bool isQuasiCollinear;

            for (int k = 0; k < Root.Region.Edges.Length; k++)
            {
                for (int i = 0; i < _curSTreeNode.Region.Edges.Length; i++)
                {
                    Line2DRelation rel = Root.Region.Edges[k].getLine2DIntersection(_curSTreeNode.Region.Edges[i]).Relation;
                    // Angle difference folded into [0, π); a value near 0 or near π means
                    // parallel, so opposite directions also count.
                    edgeAngle = Math.Abs(_curSTreeNode.Region.Edges[i].Angle - Root.Region.Edges[k].Angle) % Math.PI;
                    isQuasiCollinear = false;

                    if (edgeAngle > (Math.PI / 2))
                    {
                        if (Math.Abs(edgeAngle - Math.PI) < 0.01)
                        {
                            isQuasiCollinear = true;
                        }
                    }
                    else if (edgeAngle < 0.01)
                    {
                        isQuasiCollinear = true;
                    }

                    // An edge counts as on the street when it is collinear with a root edge, or
                    // parallel within 0.01 rad and closer than _scalingFactor.
                    if (rel == Line2DRelation.Collinear ||
                        (isQuasiCollinear && _curSTreeNode.Region.Edges[i].DistanceToLine(Root.Region.Edges[k]) < 1 * _pars._scalingFactor))
                    {
                        tmpShortlines.Add(_curSTreeNode.Region.Edges[i]);
                    }
                    else
                    {
                        tmpLonglines.Add(_curSTreeNode.Region.Edges[i]);
                    }
                }
            }

            // A region touching no block boundary is not cut.
            if (tmpShortlines.Count == 0)
            {
                return op = 'o';
            }
            // Ascending by length, so Last() is the longest.
            tmpShortlines.Sort((l1, l2) => Comparer<double>.Default.Compare(l1.Length, l2.Length));
            tmpLonglines.Sort((l1, l2) => Comparer<double>.Default.Compare(l1.Length, l2.Length));

            // When two street edges are apart and separated by more than _minDist × _splitRate,
            // the longest non-street edge is added at the end, so the next width check uses it.
            // The break leaves only the inner loop, so later pairs can add it again.
            if (tmpShortlines.Count >= 2)
            {
                for (int i = 0; i < tmpShortlines.Count - 1; i++)
                {
                    for (int j = i + 1; j < tmpShortlines.Count; j++)
                    {
                        if (!tmpShortlines[i].Intersect(tmpShortlines[j])
                        && tmpShortlines[i].DistanceToLine(tmpShortlines[j]) > _pars._minDist * _pars._splitRate)
                        {
                            if (tmpLonglines.Count > 0)
                            {
                                tmpShortlines.Add(tmpLonglines.Last());
                                break;
                            }
                        }
                    }
                }
            }

            // First check against the last entry: either the added edge or the longest street
            // edge.
            op = CheckBuildingWidth(tmpShortlines);
            if (op != 'o') return op;

            // On 'o', the last entry is dropped and the width is checked again against the new
            // last entry. An empty list falls through to 'o'.
            tmpShortlines.RemoveAt(tmpShortlines.Count - 1);
            if (tmpShortlines.Count > 0)
            {
                for (int i = 0; i < tmpShortlines.Count; i++)
                {
                    op = CheckBuildingWidth(tmpShortlines);
                    if (op != 'o') return op; 
                }
            }

            return op = 'o';
        }

        /// <summary>
        /// Cuts the node's region at the value from CalculateSplitValue. 'H' gives a horizontal
        /// line across the bounds, and anything else gives a vertical one. It then files the node
        /// under the instruction node of the block edge it faces. It returns one region, the node's
        /// own, when no cut is made.
        /// </summary>
        public STreePoly[] CreateSubdivision(STreeNode _curSTreeNode)
        {

            int op = _curSTreeNode.Operator == 'H' ? 1 : 0;
            double splitIndex;
            Line2D split;
            splitIndex = _curSTreeNode.CalculateSplitValue(_pars._splitRate);

            if (op == 1)
                split = new Line2D(
                _curSTreeNode.Region.Bounds.TopLeft.X,
                splitIndex,
                _curSTreeNode.Region.Bounds.BottomRight.X,
                splitIndex);
            else
                split = new Line2D(
                splitIndex,
                _curSTreeNode.Region.Bounds.TopLeft.Y,
                splitIndex,
                _curSTreeNode.Region.Bounds.BottomRight.Y);

            STreePoly[] subRegions;
            // A degenerate split line returns the region itself, which marks the node as a leaf.
            if (double.IsNaN(split.Length) || split.Length == 0)
            {
                subRegions = new STreePoly[1];
                subRegions[0] = _curSTreeNode.Region;
            }
            else
            {
                Line2D[] edges;
                // The line across the full bounds is replaced by its part inside the region, whose
                // length later becomes sLineLength.
                split = _curSTreeNode.Region.IntersectsWith(split, out edges);

                subRegions = _curSTreeNode.Region.CalculateSplitPolygons(edges);
                if (subRegions.Length < 1)
                {
                    subRegions = new STreePoly[1];
                    subRegions[0] = _curSTreeNode.Region;
                }

                // The pieces keep the parent's rotation so leaves can be rotated back.
                subRegions[0].rotatedAngle = _curSTreeNode.angle;
                if (subRegions.Length > 1)
                {
                    subRegions[1].rotatedAngle = _curSTreeNode.angle;
                }

                // find building block & parcelISOdata
                int edgeIdx = 0;

                // Requires BlockEdgeIdxInsNodePair.Key to be set; only the instruction-node mode
                // calls this method.
                var pair = BlockEdgeIdxInsNodePair;

                // The root edge is in rotated coordinates, so it is turned back before being
                // compared with the unrotated block edges.
                Line2D unrotatedRootEdge = RotateLineBack(Root.Region.rotatedAngle,
                    new Line2D(_activatedRootEdge.Start.X, _activatedRootEdge.Start.Y, _activatedRootEdge.End.X, _activatedRootEdge.End.Y),
                    this.rotationEpsilon);
                foreach (Line2D edge in pair.Key.Edges)
                {
                    // An angle tolerance of 10 exceeds any folded difference in [0, π), so only
                    // collinearity or a distance under 1.0 decides the match.
                    if (CheckQuasiCollinear(edge, unrotatedRootEdge, 1.0, 10.0))
                    {
                        // Only the first matching block edge is tried. If its index has no
                        // instruction node, the node is not recorded.
                        if (!BlockEdgeIdxInsNodePair.Value.ContainsKey(edgeIdx))
                        {
                            break;
                        }
                        var insNode = BlockEdgeIdxInsNodePair.Value[edgeIdx];

                        if (!InsNodeStNodes.ContainsKey(insNode))
                        {
                            InsNodeStNodes.Add(insNode, new List<STreeNode>());
                        }

                        // Stores the cut length so GrowFromNodes can order nodes of the same level
                        // by it.
                        _curSTreeNode.sLineLength = split.Length;
                        InsNodeStNodes[insNode].Add(_curSTreeNode);
                        break;
                    }
                    edgeIdx++;
                }
            }
            return subRegions; 
        }

        /// <summary>
        /// Same cut as CreateSubdivision without the instruction-node bookkeeping, so it needs no
        /// block/instruction pair.
        /// </summary>
        public STreePoly[] CreateSubdivision2(STreeNode _curSTreeNode)
        {

            int op = _curSTreeNode.Operator == 'H' ? 1 : 0;
            double splitIndex;
            Line2D split;
            splitIndex = _curSTreeNode.CalculateSplitValue(_pars._splitRate);

            if (op == 1)
                split = new Line2D(
                _curSTreeNode.Region.Bounds.TopLeft.X,
                splitIndex,
                _curSTreeNode.Region.Bounds.BottomRight.X,
                splitIndex);
            else
                split = new Line2D(
                splitIndex,
                _curSTreeNode.Region.Bounds.TopLeft.Y,
                splitIndex,
                _curSTreeNode.Region.Bounds.BottomRight.Y);

            STreePoly[] subRegions;
            if (double.IsNaN(split.Length) || split.Length == 0)
            {
                subRegions = new STreePoly[1];
                subRegions[0] = _curSTreeNode.Region;
            }
            else
            {
                Line2D[] edges;
                split = _curSTreeNode.Region.IntersectsWith(split, out edges);

                subRegions = _curSTreeNode.Region.CalculateSplitPolygons(edges);
                if (subRegions.Length < 1)
                {
                    subRegions = new STreePoly[1];
                    subRegions[0] = _curSTreeNode.Region;
                }

                subRegions[0].rotatedAngle = _curSTreeNode.angle;
                if (subRegions.Length > 1)
                {
                    subRegions[1].rotatedAngle = _curSTreeNode.angle;
                }
            }
            return subRegions;
        }

        /// <summary>
        /// Cuts a recorded node's region at a fixed fraction of its bounds, ignoring
        /// CalculateSplitValue. It is true only when two pieces result; each failure returns false
        /// and leaves subdivisions with one or two slots.
        /// </summary>
        public bool CreateSubdivisionsFromNodes(STreeNode node, out STreePoly[] subdivisions)
        {
            subdivisions = new STreePoly[2];
            double splitIndex;

            Line2D split;
            switch (node.Operator)
            {
                case 'V':
                    // For example, Left 10, Width 40 and _splitRate 0.5 put the vertical line at x
                    // = 30.
                    splitIndex = node.Region.Bounds.Left + node.Region.Bounds.Width * _pars._splitRate;
                    split = new Line2D(
                                splitIndex,
                                node.Region.Bounds.TopLeft.Y,
                                splitIndex,
                                node.Region.Bounds.BottomRight.Y);
                    break;
                case 'H':
                    splitIndex = node.Region.Bounds.Top + node.Region.Bounds.Height * _pars._splitRate;
                    split = new Line2D(
                                node.Region.Bounds.TopLeft.X,
                                splitIndex,
                                node.Region.Bounds.BottomRight.X,
                                splitIndex);
                    break;
                default:
                    splitIndex = double.NaN;
                    split = new Line2D();
                    break;
            }

            // An operator other than 'V' or 'H' gives NaN here, so the node becomes a leaf.
            if (double.IsNaN(splitIndex) || split.Length == 0)
            {
                return false;
            }
            else
            {
                Line2D[] edges;
                // This overload also takes _parcelWidth. With no crossing edges, nothing can be
                // cut.
                split = node.Region.IntersectsWith(split, _pars._parcelWidth, out edges);
                if (edges.Length == 0)
                    return false;

                subdivisions = node.Region.CalculateSplitPolygons(edges);
                // A failed split returns the node's own region with its angle cleared.
                if (subdivisions == null || subdivisions.Length < 1 || subdivisions[0] == null)
                {
                    subdivisions = new STreePoly[1];
                    subdivisions[0] = node.Region;
                    subdivisions[0].rotatedAngle = 0;
                    return false;
                }
                subdivisions[0].rotatedAngle = node.angle;
                // A single piece still counts as a failed cut.
                if (subdivisions.Length > 1)
                {
                    subdivisions[1].rotatedAngle = node.angle;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Undoes a turn by rotating both endpoints by −angle. For example, angle π/2 sends (0, 1)
        /// to (1, 0). Angles within rotationEpsilon leave the line as given.
        /// </summary>
        public Line2D RotateLineBack(double angle, Line2D line2Rotate, double rotationEpsilon)
        {
            Line2D tmp = line2Rotate;
            if (Math.Abs(angle) > rotationEpsilon)
            {
                double signAngle = -angle;

                Vector2d pt = tmp.Start;

                double x = pt.X * Math.Cos(signAngle) - pt.Y * Math.Sin(signAngle);
                double y = pt.X * Math.Sin(signAngle) + pt.Y * Math.Cos(signAngle);
                tmp.Start = new Vector2d(x, y);

                pt = tmp.End;

                x = pt.X * Math.Cos(signAngle) - pt.Y * Math.Sin(signAngle);
                y = pt.X * Math.Sin(signAngle) + pt.Y * Math.Cos(signAngle);
                tmp.End = new Vector2d(x, y);
            }
            return tmp;
        }

        /// <summary>
        /// Turns every vertex by −angle, then rebuilds Edges and Bounds. It sets rotatedAngle to 0
        /// so a second call does not turn the region again.
        /// </summary>
        public STreePoly RotateRegionBack(double angle, STreePoly _region, double rotationEpsilon)
        {
            STreePoly region = _region;
            if (Math.Abs(angle) > rotationEpsilon)
            {
                double signAngle = -angle;

                for (int i = 0; i < region.Vertices.Length; i++)
                {
                    Vector2d pt = region.Vertices[i];

                    double x = pt.X * Math.Cos(signAngle) - pt.Y * Math.Sin(signAngle);
                    double y = pt.X * Math.Sin(signAngle) + pt.Y * Math.Cos(signAngle);
                    region.Vertices[i] = new Vector2d(x, y);
                }
                region.rotatedAngle = 0;
                region.Edges = GeoAlgorithms2D.ConnectPoints(true, region.Vertices);
                region.Bounds = GeoAlgorithms2D.BoundingBoxAdjusted(region.Vertices);
            }
            return region;

        }

        /// <summary>
        /// Picks the cut for the last (longest) entry. It cuts only when length × _splitRate
        /// exceeds _parcelWidth; for example, 40 × 0.5 = 20 &gt; 15 cuts. A steep edge (angle in
        /// (π/4, 3π/4) or (−3π/4, −π/4)) gives 'H', otherwise 'V'.
        /// </summary>
        public char CheckBuildingWidth(List<Line2D> edgesOnStreet)
        {
            Line2D longestLine = edgesOnStreet.Last<Line2D>();
            double dist = longestLine.Length * _pars._splitRate;
            double leftBottom = -3.0 / 4.0 * Math.PI;
            double bottom = -1.0 / 4.0 * Math.PI;
            double top = 1.0 / 4.0 * Math.PI;
            double rightTop = 3.0 / 4.0 * Math.PI;
            double dist2check = _pars._parcelWidth;

            // Runs before the width test, so _activatedRootEdge and _rootEdgeIdx are updated even
            // when the result is 'o'. With no match, they keep their earlier values.
            for (int i = 0; i < Root.Region.Edges.Length; i++)
            {
                if (CheckQuasiCollinear(longestLine, Root.Region.Edges[i], 1 * _pars._scalingFactor, 0.01))
                {
                    _activatedRootEdge = Root.Region.Edges[i];
                    _rootEdgeIdx = i;
                    break;
                }
            }

            if (dist > dist2check)
            {
                if (longestLine.Angle > leftBottom && longestLine.Angle < bottom || longestLine.Angle > top && longestLine.Angle < rightTop)
                    return 'H';
                else
                    return 'V';
            }
            else
            {                
                return 'o';
            }
        }

        /// <summary>
        /// True when the two lines are collinear, or parallel within epsilon_angle (in either
        /// direction) and closer than epsilon_dist.
        /// </summary>
        public bool CheckQuasiCollinear(Line2D line1, Line2D line2, double epsilon_dist, double epsilon_angle)
        {
            Line2DRelation rel = line1.getLine2DIntersection(line2).Relation;
            // For example, angles 0.005 and π − 0.003 fold to π − 0.008, which is within 0.01 of
            // π, so the lines count as parallel.
            double edgeAngle = Math.Abs(line1.Angle - line2.Angle) % Math.PI;
            bool isQuasiCollinear = false;

            if (edgeAngle > Math.PI / 2)
            {
                if (Math.Abs(edgeAngle - Math.PI) < epsilon_angle)
                {
                    isQuasiCollinear = true;
                }
            }
            else if (edgeAngle < epsilon_angle)
            {
                isQuasiCollinear = true;
            }

            if (rel == Line2DRelation.Collinear ||
                (isQuasiCollinear && line1.DistanceToLine(line2) < epsilon_dist))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares start with start and end with end, so the same segment given in reverse order
        /// is not equal.
        /// </summary>
        public bool CheckEqualLineSegs(Line2D line1, Line2D line2, double epsilon)
        {
            if (CheckEqualPoints(line1.Start, line2.Start, epsilon) && CheckEqualPoints(line1.End, line2.End, epsilon)) 
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Both coordinate differences must be strictly below epsilon.
        /// </summary>
        public bool CheckEqualPoints(Vector2d pnt1, Vector2d pnt2, double epsilon)
        {
            if (Math.Abs(pnt1.X-pnt2.X) < epsilon && Math.Abs(pnt1.Y-pnt2.Y)<epsilon)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #endregion
    }
}
