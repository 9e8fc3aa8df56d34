/*
 * Builds a street network inside a boundary polygon from seed trees of SynthesisTreeNodes and
 * stores it as an undirected graph of points, from which blocks and their parcels are derived.
 * Initialize runs a fixed order: take a main direction from the boundary's bounding rectangle,
 * make one tree per seed, put the boundary and initial segments into the graph, grow each node's
 * edge into the widest free angular gap at its parent's end, then match block sides back to nodes
 * and build an RsTree per block. Edges enter the graph mainly through AddGraphElement, which snaps
 * ends to nearby edges and vertices within parameters._minDist, cuts at crossings, clips at the
 * boundary and splits crossed edges. Nodes share a Closed flag across these steps: a closed node
 * stops growing and so do its children. The parameters object is read throughout, and part of the
 * setup changes it for a while.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalmeVan.Evaluation;
using ZalmeVan.Geometry;
using OpenTK;
using QuickGraph;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    /// <summary>
    /// contains all the generated trees...
    /// </summary>
    partial class SynthesisForest
    {
        /// <summary>
        /// Street network as points joined by undirected edges. Every constructor passes false, so
        /// parallel edges are refused, and the edges added in this class carry their length as the
        /// tag.
        /// </summary>
        private UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>> _synthesisForestGeometry;
        public UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>> SynthesisForestGeometry
        {
            get { return _synthesisForestGeometry; }
            set { _synthesisForestGeometry = value; }
        }
        /// <summary>
        /// When built by Initialize, index 0 is the tree grown from the boundary centre and index
        /// i+1 the tree from initial segment i, and each tree's TreeIdx equals its position;
        /// AddGraphElement indexes this list by TreeIdx when it appends split nodes.
        /// </summary>
        private List<SynthesisTree> _synthesisTrees;
        public List<SynthesisTree> SynthesisTrees
        {
            get { return _synthesisTrees; }
            set { _synthesisTrees = value; }
        }
        /// <summary>
        /// Tree node to the graph edge placed for it. AddGraphElement fills it, mostly with Add,
        /// which throws for a node already present; ConnectBlockEdgeSynNodes later replaces the
        /// whole map with entries only for nodes matched to block sides.
        /// </summary>
        private Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>> _nodeEdgeMap;
        public Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>> NodeEdgeMap
        {
            get { return _nodeEdgeMap; }
            set { _nodeEdgeMap = value; }
        }

        //for pl map
        private Dictionary<Poly2D, List<SynthesisTreeNode>> _blockSynNodesMap;
        /// <summary>
        /// Block polygon to the nodes whose edges lie along its sides; a block gets an entry only
        /// when at least one such node was found, and one node can be listed under several blocks.
        /// </summary>
        public Dictionary<Poly2D, List<SynthesisTreeNode>> BlockSynNodesMap
        {
            get { return _blockSynNodesMap; }
            set { _blockSynNodesMap = value; }
        }
        private Dictionary<SynthesisTreeNode, List<RsTreeNode>> _synNodeRsNodeMap;
        /// <summary>
        /// Tree node to its RsTreeNode list; Initialize keeps the first list found for a node
        /// across blocks and also stores it on the node.
        /// </summary>
        public Dictionary<SynthesisTreeNode, List<RsTreeNode>> SynNodeRsNodeMap
        {
            get { return _synNodeRsNodeMap; }
            set { _synNodeRsNodeMap = value; }
        }


        /// <summary>
        /// Shared by reference with every node and tree built here, so changes made during setup or
        /// by parAngleAdjustment are seen by all of them.
        /// </summary>
        public CustomizedParameters parameters { get; set; }
        public Poly2D boundary { get; set; }
        public List<Line2D> initialStreetSegs { get; set; }

        /// <summary>
        /// Seeded from the clock, so the random turn chosen for very wide gaps differs between
        /// runs; it is the only source of randomness in this class.
        /// </summary>
        Random Rnd = new Random((int)DateTime.Now.Ticks);
        /// <summary>
        /// Leaves every container empty and runs no initialization; a caller has to set parameters,
        /// boundary and segments and call Initialize itself.
        /// </summary>
        public SynthesisForest()
        {
            parameters = new CustomizedParameters();
            boundary = new Poly2D();
            initialStreetSegs = new List<Line2D>();

            _synthesisTrees = new List<SynthesisTree>();
            _synthesisForestGeometry = new UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>>(false);
            _nodeEdgeMap = new Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>>();
            _blockSynNodesMap = new Dictionary<Poly2D, List<SynthesisTreeNode>>();
            _synNodeRsNodeMap = new Dictionary<SynthesisTreeNode, List<RsTreeNode>>();
        }
        public SynthesisForest(CustomizedParameters pars, Poly2D bound, List<Line2D> initEdges)
        {
            // Initialize runs at the end, so pars, bound and initEdges must already be usable: the
            // boundary needs points and initEdges must not be null.
            parameters = pars;
            boundary = bound;
            initialStreetSegs = new List<Line2D>();
            initialStreetSegs = initEdges;

            _synthesisTrees = new List<SynthesisTree>();
            _synthesisForestGeometry = new UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>>(false);
            _nodeEdgeMap = new Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>>();
            _blockSynNodesMap = new Dictionary<Poly2D, List<SynthesisTreeNode>>();
            _synNodeRsNodeMap = new Dictionary<SynthesisTreeNode, List<RsTreeNode>>();
            Initialize();
        }
        /// <summary>
        /// Initialize synthesis forest with trees
        /// </summary>
        public SynthesisForest(CustomizedParameters pars, Poly2D bound, List<SynthesisTree> synTrees)
        {
            // Wraps trees built elsewhere without running Initialize, so the geometry and all maps
            // start empty.
            parameters = pars;
            boundary = bound;
            _synthesisTrees = synTrees;
            _synthesisForestGeometry = new UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>>(false);
            _nodeEdgeMap = new Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>>();
            _blockSynNodesMap = new Dictionary<Poly2D, List<SynthesisTreeNode>>();
            _synNodeRsNodeMap = new Dictionary<SynthesisTreeNode, List<RsTreeNode>>();
        }

        /// <summary>
        /// The steps depend on each other in this order: the trees must exist before the graph is
        /// grown from their nodes, and the blocks need the nodes' edges in _nodeEdgeMap before
        /// RsTrees can be built for them.
        /// </summary>
        public void Initialize()
        {
            double initAngleD = InitializeAngleD();

            //initialise
            InitializeTreesFromInitSegs(initAngleD);
            //initialize skeleton
            InitializeForest();

            //initialise rstree for each block
            try
            {
                // Any exception during block matching or RsTree building is caught and ignored,
                // which leaves BlockSynNodesMap and SynNodeRsNodeMap holding whatever was added
                // before it.
                ConnectBlockEdgeSynNodes();
                foreach (var blockSynNodesPair in BlockSynNodesMap)
                {
                    RsTree rsTree4CurBlock = new RsTree(blockSynNodesPair, parameters);
                    foreach (var synRsNodesPair in rsTree4CurBlock.SynNodeRsNodeMap)
                    {
                        // A node that already has an RsTreeNode list from an earlier block keeps
                        // that list; later blocks do not overwrite it.
                        if (!SynNodeRsNodeMap.ContainsKey(synRsNodesPair.Key))
                        {
                            SynNodeRsNodeMap.Add(synRsNodesPair.Key, synRsNodesPair.Value);
                            synRsNodesPair.Key.RsTreeNodes = synRsNodesPair.Value;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns, in degrees, the angle of the longest side of the minimal bounding rectangle
        /// around the boundary's first loop; this becomes the growth direction of every seed.
        /// </summary>
        private double InitializeAngleD()
        {
            Vector2d[] boundingRect = GeoAlgorithms2D.MinimalBoundingRectangle(new List<Vector2d>(boundary.PointsFirstLoop));

            //find long side of bounding rectangle
            Line2D prevLine = new Line2D(boundingRect[0], boundingRect[1]);
            // Compares the sides between consecutive corners starting from the first pair; because
            // the test is strict, a side that only ties keeps the earlier one, so for a square the
            // angle of the side from corner 0 to corner 1 is returned.
            for (int i = 1; i < boundingRect.Length - 1; i++)
            {
                Line2D curLine = new Line2D(boundingRect[i], boundingRect[i + 1]);
                if (prevLine.Length < curLine.Length)
                {
                    prevLine = curLine;
                }
            }

            return GeoAlgorithms2D.RadianToDegree(prevLine.Angle);
        }
        /// <summary>
        /// initialise skeleton
        /// </summary>
        /// <param name="initAngleD"></param>
        private void InitializeTreesFromInitSegs(double initAngleD)
        {
            // Running node index: each new root gets the total node count of the trees built
            // before it, so if tree 0 ends up with 7 nodes, the first initial-segment root gets
            // index 7.
            int idx = 0;

            Vector2d center = boundary.Center;
            // The centre seed is a segment of length 1 from the boundary centre toward initAngleD.
            double radius = 1;

            // The seed runs along initAngleD, as its children do from its end.
            double initAngleR = GeoAlgorithms2D.DegreeToRadian(initAngleD);
            Vector2d initPnt = new Vector2d(center.X + radius * Math.Cos(initAngleR), center.Y + radius * Math.Sin(initAngleR));

            //create new filaments starting from center with a length of radius and one child and angle of angleD in the first direction
            Line2D initLine = new Line2D(center, initPnt);

            // The root has no parent and may take parameters._nChildren children.
            SynthesisTreeNode initNode = new SynthesisTreeNode(idx, radius, initAngleD, parameters._nChildren, null);
            initNode.isRoot = true;
            initNode.pars = this.parameters;
            initNode.StreetSegment = initLine;
            _synthesisTrees.Add(new SynthesisTree(parameters, boundary, initNode));
            // The SynthesisTree constructor may add nodes to the tree, so the index advances by
            // the tree's actual node count and not by one.
            idx += _synthesisTrees[0].SynthesisTreeNodes.Count;
            _synthesisTrees[0].TreeIdx = 0;
            _synthesisTrees[0].SetTreeIdx2Nodes(0);


            if (initialStreetSegs.Count > 0)
            {
                //check init street segments for direction
                for (int i = 0; i < initialStreetSegs.Count; i++)
                {
                    var initSeg = initialStreetSegs[i];
                    // Orients the segment so that its End, where children attach, lies inside the
                    // boundary.
                    CheckInitialStreetSegDirection(ref initSeg);
                    // The root takes the segment's own length but the forest-wide angle
                    // initAngleD, not the direction of the segment.
                    SynthesisTreeNode initNode4InitSeg = new SynthesisTreeNode(idx, initSeg.Length, initAngleD, parameters._nChildren, null);
                    initNode4InitSeg.isRoot = true;
                    initNode4InitSeg.StreetSegment = initSeg;
                    _synthesisTrees.Add(new SynthesisTree(parameters, this.boundary, initNode4InitSeg));
                    // Offset by one because position 0 already holds the centre seed's tree.
                    _synthesisTrees[i + 1].TreeIdx = i + 1;
                    _synthesisTrees[i + 1].SetTreeIdx2Nodes(i + 1);
                    idx += _synthesisTrees[i + 1].SynthesisTreeNodes.Count;
                }
            }

        }


        /// <summary>
        /// initialise skeleton
        /// </summary>
        private void InitializeForest()
        {
            int idx = 0;

            //set temporarily the min dist in order to prevent the case that disjoint hight cycle regions occur 
            double tempMinDist = parameters._minDist;
            // AddGraphElement reads _minDist for all its snap tests, so the borders and initial
            // segments snap only within 1 unit; the saved value has to be put back right after,
            // before the trees grow.
            parameters._minDist = 1;

            AddInitialSegsAndBorders();

            parameters._minDist = tempMinDist;

            foreach (var treeI in _synthesisTrees)
            {
                idx += treeI.SynthesisTreeNodes.Count;
            }

            // A flat list of every node of every tree, in tree order. It is walked once by index
            // and nothing is appended during the walk.
            List<SynthesisTreeNode> queue = new List<SynthesisTreeNode>();


            foreach (var tree in _synthesisTrees)
            {
                for (var i = 0; i < tree.SynthesisTreeNodes.Count; i++)
                {
                    var node = tree.SynthesisTreeNodes[i];
                    // Clears any earlier Closed marks so that every node gets a fresh chance to
                    // grow.
                    node.Closed = false;
                    queue.Add(node);
                }
            }
            for (var i = 0; i < queue.Count; i++)
            {
                var cont = true;
                // Each child reads whatever street segment end its parent holds at that moment;
                // AddGraphElement rewrites the parent's segment when the parent's edge is placed,
                // so the order of this list affects where children attach.
                var node = queue[i];
                SynthesisTreeNode parentNode = node.Parent;
                // Roots are never placed by this walk; only edges from a parent's end to a child
                // are added.
                if (parentNode == null)
                {
                    continue;
                }
                // Closure passes down: once a parent is closed, each later child of it is closed
                // without being tried.
                if (parentNode.Closed)
                {
                    node.Closed = true;
                    continue;
                }
                // A node grows only from its parent's end point when that point is already a graph
                // vertex; otherwise it is left as it is and stays open.
                Vector2d parentPnt = parentNode.StreetSegment.End;

                //vertex already in the graph!!!
                if (_synthesisForestGeometry.ContainsVertex(parentPnt))
                {

                    //is parentPnt free adjacent? --> than
                    if (_synthesisForestGeometry.AdjacentDegree(parentPnt) < parentNode.NChildren + 1)
                    {
                        // Reached only while parentPnt has fewer than NChildren + 1 edges, one for
                        // the edge coming in and one per child. currRotAngle is the turn, in
                        // degrees, of refPnt about parentPnt that gives the new direction.
                        double currRotAngle = 0;

                        List<double> angles = new List<double>();
                        //Direction of constructing New Node
                        Vector2d refPnt = new Vector2d();

                        var neighbors = _synthesisForestGeometry.GetNeighbors(parentPnt);
                        if (neighbors.Count > 0)
                        {
                            
                                // The reference direction is the first neighbour for a child of a
                                // root, and otherwise the grandparent's end point. With a single
                                // neighbour the turn is 180 degrees, which continues straight on
                                // away from refPnt.
                                if (parentNode.Parent == null)
                                {
                                refPnt = neighbors[0];
                                }
                                else
                                {
                                    refPnt = parentNode.Parent.StreetSegment.End;
                                }
                            

                            //if adjacent nodes for current parent exist
                            if (neighbors.Count == 1)
                            {
                                //in the first direction build it straight, than adapt angle
                                //due to newly added vertices
                                currRotAngle = 180;

                            }
                            else
                            {
                                //get fitting cycle
                                //rotate a line which point towards the prev segment 360 times by d degree around
                                //the current end point of the filament. check if the rotated line points towards a
                                //free adjacent vertex in the QuickGraph
                                for (int i2 = 1; i2 < neighbors.Count; i2++)
                                {
                                    // Measures each neighbour after the first against refPnt about
                                    // parentPnt and folds negative results into 0..360, so a
                                    // result of -90 becomes 270.
                                    var curNeigbor = neighbors[i2];
                                    double pathAngleD = GeoAlgorithms2D.AngleBetweenDegree(refPnt, curNeigbor, parentPnt);
                                    if (pathAngleD < 0)
                                    {
                                        pathAngleD = 360.0 + pathAngleD;
                                    }
                                    angles.Add(pathAngleD);

                                }
                                // 0 and 360 stand for the reference direction itself, so the gaps
                                // before the first neighbour and after the last one are counted
                                // too.
                                angles.Add(0);
                                angles.Add(360);
                                angles.Sort(delegate (double x, double y)
                                {
                                    return x.CompareTo(y);
                                });
                                // Starts from the first gap, angles[1] - angles[0], and keeps the
                                // widest gap and the index of the angle where it begins. For
                                // neighbours at 90 and 200 the sorted list is 0, 90, 200, 360, the
                                // gaps are 90, 110 and 160, and the widest starts at index 2.
                                double fittingRegionAngle = angles[1];
                                int fittingIndex = 0;
                                for (int i3 = 2; i3 < angles.Count; i3++)
                                {
                                    double dist = angles[i3] - angles[i3 - 1];
                                    if (fittingRegionAngle < dist)
                                    {
                                        fittingRegionAngle = dist;
                                        fittingIndex = i3 - 1;
                                    }
                                }

                                

                                // When even the widest gap is narrower than parameters._minAngleD,
                                // the node is closed instead of squeezed in.
                                if (fittingRegionAngle < parameters._minAngleD)
                                {
                                    cont = false;
                                }

                                // A gap wider than 270 degrees, for example with no neighbour
                                // besides the reference, is replaced by a random 90, 180, 270 or
                                // 360: Ceiling(gap / 90) is 4 here, so rand falls in 0..3.
                                if (fittingRegionAngle > 270)
                                {
                                    var nAngle = Convert.ToInt16(Math.Ceiling(fittingRegionAngle / 90));
                                    var rand = Rnd.Next(nAngle);
                                    fittingRegionAngle = 90 + rand * 90;
                                }

                                // Aims at the middle of the chosen gap: in the earlier example 160
                                // / 2 + 200 gives a turn of 280 degrees.
                                currRotAngle = fittingRegionAngle / 2 + angles[fittingIndex];
                            }

                            if (cont)
                            {
                                //calculate rotated end point of node
                                Vector2d rotPnt = GeoAlgorithms2D.RotatePoint(parentPnt, refPnt, GeoAlgorithms2D.DegreeToRadian(currRotAngle));
                                //move the point to get new edge by the length of treenode
                                rotPnt = parentPnt.Move(rotPnt, (float)node.Length);

                                // AddGraphElement may move or refuse the new end and closes the
                                // node when it does not place it.
                                AddGraphElement(rotPnt, parentPnt, node);


                            }
                            else
                            {
                                node.Closed = true;
                            }
                        }
                    }

                    else
                    {
                        // The parent already has all the edges it may take, so the parent and this
                        // child are both closed.
                        parentNode.Closed = true;
                        node.Closed = true;
                    }

                }
            }



        }
        /// <summary>
        /// Alternative skeleton build: walks the nodes breadth-first from the node with Idx 0, then
        /// keeps the union of two minimum spanning trees over the edges it reached, one favouring
        /// short edges and one favouring long ones, and puts those edges into the forest geometry.
        /// </summary>
        private void InitializeForest2()
        {
            AddInitialSegsAndBorders();

            int idx = 0;
            var initialTree = new UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>>(false);
            var minImportanceTree = new UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>>(false);

            foreach (var tree in _synthesisTrees)
            {
                idx += tree.SynthesisTreeNodes.Count;
            }

            {
                // root ends up as the last node found with Idx 0. childrenMap groups children
                // under their parent's Idx across all trees, so Idx values have to be unique
                // across the whole forest for each group to hold the children of one parent only.
                SynthesisTreeNode root = null;
                //creation of single root
                var childrenMap = new Dictionary<long, List<SynthesisTreeNode>>(idx);
                foreach (var tree in _synthesisTrees)
                {
                    foreach (var node in tree.SynthesisTreeNodes)
                    {
                        if (node.Idx == 0) root = node;
                        // A tree's root has no parent, so it is no one's child.
                        if (node.Parent == null) continue;

                        if (!childrenMap.ContainsKey(node.Parent.Idx))
                        {
                            childrenMap[node.Parent.Idx] = new List<SynthesisTreeNode>();
                        }
                        childrenMap[node.Parent.Idx].Add(node);
                    }
                }
                // Without a node with Idx 0 there is nowhere to start the walk.
                if (root == null) throw new ArgumentException("Synthesis Tree does not contain a node with index 0");

                var q = new Queue<SynthesisTreeNode>();
                {
                    // Holds the nodes already taken, by Idx. A node is taken only if its parent
                    // was taken, so every kept edge hangs from the root through parent links.
                    var eligibleNodeMap = new Dictionary<long, SynthesisTreeNode>(idx);
                    eligibleNodeMap[root.Idx] = root;

                    initialTree.AddVerticesAndEdge(new TaggedUndirectedEdge<Vector2d, double>(root.StreetSegment.Start, root.StreetSegment.End, root.StreetSegment.Length));
                    // The second graph inverts the weights so that long edges become cheap: with
                    // _maxLength 50 an edge of length 40 weighs 460 and one of length 10 weighs
                    // 490. This holds only while every length stays below _maxLength * 10.
                    minImportanceTree.AddVerticesAndEdge(new TaggedUndirectedEdge<Vector2d, double>(root.StreetSegment.Start, root.StreetSegment.End, parameters._maxLength * 10 - root.StreetSegment.Length));
                    root.Closed = true;
                    foreach (var node in childrenMap[root.Idx])
                    {
                        q.Enqueue(node);
                    }
                    while (q.Count > 0)
                    {
                        var node = q.Dequeue();
                        // Each node is handled at most once. A node that was already closed before
                        // this walk, or whose parent was not taken, is closed and its children are
                        // never queued.
                        if (!node.Closed)
                        {
                            if (eligibleNodeMap.ContainsKey(node.Parent.Idx))
                            {
                                initialTree.AddVerticesAndEdge(new TaggedUndirectedEdge<Vector2d, double>(node.StreetSegment.Start, node.StreetSegment.End, node.StreetSegment.Length));
                                minImportanceTree.AddVerticesAndEdge(new TaggedUndirectedEdge<Vector2d, double>(node.StreetSegment.Start, node.StreetSegment.End, parameters._maxLength * 10 - node.StreetSegment.Length));

                                eligibleNodeMap[node.Idx] = node;
                                if (childrenMap.ContainsKey(node.Idx))
                                {
                                    foreach (var childNode in childrenMap[node.Idx])
                                    {
                                        q.Enqueue(childNode);
                                    }
                                }
                            }
                            node.Closed = true;
                        }
                    }
                    {

                        // Prim's algorithm runs on each graph with the tag as the edge weight.
                        var listInitialTree = QuickGraph.Algorithms.AlgorithmExtensions.MinimumSpanningTreePrim(initialTree, e1 => e1.Tag).ToList();
                        var listMinImportanceTree = QuickGraph.Algorithms.AlgorithmExtensions.MinimumSpanningTreePrim(minImportanceTree, e1 => e1.Tag).ToList();
                        //combine
                        {
                            var ec = new EdgeComparer();
                            listInitialTree.Sort(ec);
                            listMinImportanceTree.Sort(ec);
                            int e = 0;
                            // Each edge of the long-favouring tree gets its length back as the
                            // tag, since _maxLength * 10 minus the stored weight is the original
                            // length, and is added when the short-favouring list does not already
                            // hold it under EdgeComparer.
                            for (int i = 0; i < listMinImportanceTree.Count; i++)
                            {
                                TaggedUndirectedEdge<Vector2d, double> revEdge = new TaggedUndirectedEdge<Vector2d, double>(listMinImportanceTree[i].Source, listMinImportanceTree[i].Target, parameters._maxLength * 10 - listMinImportanceTree[i].Tag);
                                if (listInitialTree.BinarySearch(revEdge, ec) < 0)
                                {
                                    listInitialTree.Add(revEdge);
                                    e++;
                                }
                            }
                            {
                                for (var i = 0; i < listInitialTree.Count; i++)
                                {
                                    // AddVerticesAndEdge returns false when the graph refuses the
                                    // edge, for example because an edge between those points
                                    // already exists and parallel edges are off; such edges go
                                    // through AddGraphElement with no node instead.
                                    if (!_synthesisForestGeometry.AddVerticesAndEdge(listInitialTree[i]))
                                    {
                                        AddGraphElement(listInitialTree[i].Source, listInitialTree[i].Target, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// returns all blocks of the forest
        /// </summary>
        public List<Poly2D> BlockGenerator()
        {
            // The blocks are the map's keys, in the dictionary's enumeration order; a null or
            // empty map gives an empty list.
            List<Poly2D> blocks = new List<Poly2D>();
            if (BlockSynNodesMap != null && BlockSynNodesMap.Count > 0)
            {
                foreach (var blockSynNodesPair in BlockSynNodesMap)
                {
                    blocks.Add(blockSynNodesPair.Key);
                }
            }
            return blocks;
        }

        /// <summary>
        /// returns the parcels (leaves of the rs trees) of all blocks
        /// </summary>
        public List<RsTreeNode> ParcelGenerator()
        {
            // Builds a fresh RsTree for each block on every call, passing the existing
            // SynNodeRsNodeMap, and collects its leaves; if either map is null or empty the list
            // comes back empty.
            List<RsTreeNode> parcels = new List<RsTreeNode>();
            if (BlockSynNodesMap != null && BlockSynNodesMap.Count > 0 && SynNodeRsNodeMap != null && SynNodeRsNodeMap.Count > 0)
            {
                foreach (var blockSynNodesPair in BlockSynNodesMap)
                {
                    RsTree rsTree4CurBlock = new RsTree(blockSynNodesPair, parameters, SynNodeRsNodeMap);
                    parcels.AddRange(rsTree4CurBlock.RsTreeLeaves);
                }
            }
            return parcels;
        }

        /// <summary>
        /// adds the initial street segments and the boundary edges to the forest geometry
        /// </summary>
        private void AddInitialSegsAndBorders()
        {
            // The boundary edges go in before the initial segments, so the segments that cross
            // them end there and split those border edges.
            for (int i = 0; i < boundary.Edges.Count; i++)
            {
                // curNode is null in these calls, so the border flag closes no node here.
                AddGraphElement(boundary.Edges[i].Start, boundary.Edges[i].End, null, true);
            }
            for (int i = 0; i < initialStreetSegs.Count; i++)
            {
                AddGraphElement(initialStreetSegs[i].Start, initialStreetSegs[i].End, null);
            }
        }


        /// <summary>
        /// Places the edge from parentPnt to newPnt for curNode, which is null for borders and
        /// initial segments, after adjusting both ends. A new parentPnt near an edge is moved onto
        /// it, the line is cut at its first crossing, and newPnt is pulled onto nearby edges and
        /// vertices within _minDist. An end outside the boundary is clipped or dropped, a crossed
        /// edge is split at the new end, and curNode's segment and map entry follow the edge
        /// placed. curNode is closed when the edge is refused, and whenever its end lay outside the
        /// boundary.
        /// </summary>
        private void AddGraphElement(Vector2d newPnt, Vector2d parentPnt, SynthesisTreeNode curNode, bool isBorderEdge = false)
        {
            bool add = true;

            bool snapping2Edge = false;
            Line2D edge2Split = null;
            double dist = 0.0;

            // Limits each snapping loop below to q + 1 passes: with _nChildren 3, q is 4 and a
            // loop runs at most 5 times.
            int q = parameters._nChildren + 1;//just to be sure to avoid dead-ends...


            VertexComparer vc = new VertexComparer();
            // These snapshots are taken before this call changes the graph. The sorted vertices
            // serve binary search and the Line2D list serves the geometry tests, and all later
            // tests in this call use these same edges.
            var vertSorted = _synthesisForestGeometry.Vertices.ToList();

            vertSorted.Sort(vc);
            var gEdges = _synthesisForestGeometry.Edges.ToList();
            List<Line2D> edges = new List<Line2D>();
            foreach (var gEdge in gEdges.ToArray())
            {
                edges.Add(new Line2D(gEdge.Source, gEdge.Target));
            }

            {
                //check if parentPnts exists in SFGeometry and connect to new vert
                if (vertSorted.BinarySearch(parentPnt, vc) < 0)
                {
                    // A parentPnt that is not yet a vertex is moved onto the nearest edge when it
                    // lies closer than _minDist, and the new line is then cut at its first
                    // crossing. The point, moved or not, is added as a vertex.
                    var nearestLine = GeoAlgorithms2D.NearestLineToPoint(edges.ToArray(), parentPnt, out dist);
                    if (dist < parameters._minDist && nearestLine != null)
                    {
                        parentPnt = nearestLine.Intersect(parentPnt);

                        Line2D edgeParent2NewPnt = null;
                        bool intersectionParent = false;
                        var lineParent2NewPnt = new Line2D(parentPnt, newPnt);
                        Vector2d parentPntInteresect;
                        if (TestIntersection(edges, lineParent2NewPnt, out edgeParent2NewPnt, out intersectionParent, out parentPntInteresect))
                        {
                            newPnt = parentPntInteresect;
                        }
                        snapping2Edge = intersectionParent;
                    }

                    _synthesisForestGeometry.AddVertex(parentPnt);
                }

                var line = new Line2D(parentPnt, newPnt);

                Vector2d interPnt;
                // TestIntersection assigns all its outs, so when the line crosses nothing
                // snapping2Edge goes back to false and edge2Split to null, even if they were set
                // above.
                if (TestIntersection(edges, line, out edge2Split, out snapping2Edge, out interPnt))
                {
                    newPnt = interPnt;
                }


                {
                    // The discard flags only end their loops; whether an edge is placed is decided
                    // later from add, snapping2Edge and the boundary test.
                    var discard = false;
                    //check if diff between new vertice and edges
                    for (var i = 0; !discard && i <= q; i++)
                    {
                        var nearestLine = GeoAlgorithms2D.NearestLineToPoint(edges.ToArray(), newPnt, out dist);
                        // A distance of 0 means newPnt already lies on an edge, and a distance of
                        // at least _minDist means no edge is near it; either one ends the loop.
                        if (dist > 0 && dist < parameters._minDist)
                        {
                            if (nearestLine != null && boundary != null)
                            {
                                var nearestPoint = nearestLine.Intersect(newPnt);
                                if (boundary.ContainsPoint(nearestPoint))
                                {
                                    // The point on the nearest edge is taken only if it lies
                                    // inside the boundary; otherwise the loop stops and newPnt
                                    // stays where it was.
                                    newPnt = nearestPoint;
                                }
                                else
                                {
                                    discard = true;
                                }
                                {
                                    Line2D edgeParent2NewPnt2 = null;
                                    bool intersectionParent = false;
                                    var lineParent2NewPnt = new Line2D(parentPnt, newPnt);
                                    Vector2d intersectionPnt;
                                    // After the move, the line from parentPnt is cut again at its
                                    // first crossing, and the edge crossed there becomes the one
                                    // to split.
                                    if (TestIntersection(edges, lineParent2NewPnt, out edgeParent2NewPnt2, out intersectionParent, out intersectionPnt))
                                    {
                                        if (boundary.ContainsPoint(intersectionPnt))
                                        {
                                            newPnt = intersectionPnt;
                                        }
                                        else
                                        {
                                            discard = true;
                                        }
                                        edge2Split = edgeParent2NewPnt2;
                                        snapping2Edge = intersectionParent;
                                    }
                                }

                            }
                        }
                        else
                        {
                            discard = true;
                        }

                    }

                    {
                        //check diff between parentPnt and Vertices
                        var discard2 = false;
                        // The second loop pulls newPnt onto an existing vertex that
                        // NearestPointToLine reports within (0, _minDist) for the line and
                        // parentPnt, as long as that vertex lies inside the boundary.
                        for (var i = 0; !discard2 && i <= q; i++)
                        {
                            var nearestPnt = GeoAlgorithms2D.NearestPointToLine(_synthesisForestGeometry.Vertices.ToArray(), line, parentPnt, out dist);
                            if (dist > 0 && dist < parameters._minDist)
                            {
                                if (boundary != null)
                                {
                                    if (boundary.ContainsPoint(nearestPnt))
                                    {
                                        newPnt = nearestPnt;
                                    }
                                    else
                                    {
                                        discard2 = true;

                                    }
                                    snapping2Edge = false;
                                    // The line is rebuilt toward the moved end, and the next pass
                                    // and the third loop both use it.
                                    line = new Line2D(parentPnt, newPnt);
                                    if (TestIntersection(edges, line, out edge2Split, out snapping2Edge, out Vector2d intersectionPnt))
                                    {
                                        if (boundary.ContainsPoint(intersectionPnt))
                                        {
                                            newPnt = intersectionPnt;
                                        }
                                        else
                                        {
                                            discard2 = true;
                                        }
                                    }  
                                }
                            }
                            else
                            {
                                discard2 = true;
                            }

                        }
                    }


                    {

                        var discard3 = false;
                        // The third loop pulls newPnt onto the nearest vertex when that vertex
                        // lies within (0, _minDist), and then cuts the line again at its first
                        // crossing.
                        for (var i = 0; !discard3 && i <= q; i++)
                        {
                            var nearestPnt = GeoAlgorithms2D.NearestNeighbour(_synthesisForestGeometry.Vertices.ToArray(), newPnt);
                            dist = GeoAlgorithms2D.DistancePoints(nearestPnt, newPnt);

                            if (dist > 0 && dist < parameters._minDist)
                            {
                                if (boundary != null)
                                {
                                    // Snapping onto a vertex that already has _nChildren edges, or
                                    // onto parentPnt itself, which would give an edge of zero
                                    // length, marks the edge as refused; add is never set back to
                                    // true.
                                    if (_synthesisForestGeometry.AdjacentDegree(nearestPnt) >= parameters._nChildren || nearestPnt == parentPnt)
                                        add = false;
                                    if (boundary.ContainsPoint(nearestPnt))
                                    {
                                        newPnt = nearestPnt;
                                    }
                                    else
                                    {
                                        discard3 = true;
                                    }

                                    snapping2Edge = false;
                                    line = new Line2D(parentPnt, newPnt);
                                    if (TestIntersection(edges, line, out edge2Split, out snapping2Edge, out Vector2d intersectionPnt))
                                    {

                                        if (boundary.ContainsPoint(intersectionPnt))
                                        {
                                            newPnt = intersectionPnt;
                                        }
                                        else
                                        {
                                            discard3 = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                discard3 = true;
                            }

                        }



                    }

                }
            }



            // A refused edge is still placed when the last crossing test found an edge to split.
            if (add || snapping2Edge)
            {
                //close border nodes
                if (isBorderEdge && curNode != null)
                {
                    // Only calls that pass both a node and the border flag reach this close.
                    curNode.Closed = true;
                }

                var disregard = false;
                //curnode crossing boundary?
                //set angle to boundary-cross_angle close filament and add new point on boundary
                if (boundary != null)
                {
                    // An end outside the boundary is kept only if the street meets a boundary edge
                    // beyond the snap distance of its start. In that case the end is placed on that
                    // crossing. Either way the node stops growing.
                    if (!boundary.ContainsPoint(newPnt))
                    {
                        // Assumed dropped until a boundary edge offers a place to end on.
                        disregard = true;
                        for (var i = 0; i < boundary.Edges.Count; i++)
                        {
                            var bEdge = boundary.Edges[i];
                            bool intersect;
                            bool colinear;
                            Vector2d segment1Closest;
                            Vector2d segment2Closest;
                            Vector2d relative;
                            GeoAlgorithms2D.LineIntersection(bEdge.Start, bEdge.End, parentPnt, newPnt, out intersect, out colinear, out segment1Closest, out segment2Closest, out relative);

                            // The clipped end, segment1Closest, lies on the boundary edge; ToSnap
                            // rejects it when it is within _minDist of parentPnt, so no near-zero
                            // edge is made. With _minDist 2, a clip point 1.5 away from parentPnt
                            // is skipped.
                            if(colinear && !ToSnap(parentPnt, segment1Closest))
                            {
                                //change angle
                                disregard = false;
                                newPnt = segment1Closest;
                                break;
                            }
                        }
                        // The node stops growing even when its end was clipped onto the boundary.
                        if (curNode != null)
                        {
                            curNode.Closed = true;
                        }

                    }


                }

                if (!disregard)
                {
                    // The tag is the straight-line length between the two ends.
                    var eDist = GeoAlgorithms2D.DistancePoints(parentPnt, newPnt);
                    var newEdge = new TaggedUndirectedEdge<Vector2d, double>(parentPnt, newPnt, eDist);
                    List<TaggedUndirectedEdge<Vector2d, double>> gEdgesSorted = _synthesisForestGeometry.Edges.ToList();
                    var gVertsSorted = _synthesisForestGeometry.Vertices.ToList();
                    EdgeComparer ec = new EdgeComparer();
                    gEdgesSorted.Sort(ec);
                    // Compares against all current edges, sorted with EdgeComparer because
                    // TestExistanceEdge uses binary search.
                    var eAlreadyExists = TestExistanceEdge(newEdge, gEdgesSorted);

                    // When both ends are already vertices, only a missing edge is added and no
                    // edge is split.
                    if (TestExistanceEdgeVert(newPnt, parentPnt, gVertsSorted))
                    {
                        if (!eAlreadyExists)
                        {
                            _synthesisForestGeometry.AddEdge(newEdge);

                            //randpunkt crossing
                            if (curNode != null)
                            {
                                curNode.StreetSegment = new Line2D(newEdge.Source, newEdge.Target);
                                // Dictionary.Add throws if curNode already has an entry, so a node
                                // has to reach this point at most once.
                                this._nodeEdgeMap.Add(curNode, newEdge);
                            }
                        }
                    }
                    else
                    {
                        if (!eAlreadyExists)
                        {
                            // At least one end is new; AddVerticesAndEdge adds the missing
                            // vertices along with the edge.
                            _synthesisForestGeometry.AddVerticesAndEdge(newEdge);

                            //randpunkt crossing
                            if (curNode != null)
                            {
                                curNode.StreetSegment = new Line2D(newEdge.Source, newEdge.Target);
                                this._nodeEdgeMap.Add(curNode, newEdge);
                            }
                        }

                        //split edge!
                        if (snapping2Edge)
                        {
                            // Cuts edge2Split at newPnt into two pieces that each end at newPnt
                            // and are tagged with their lengths: the edge (0,0)-(10,0) cut at
                            // (4,0) gives pieces of 4 and 6.
                            var edge2split_start = edge2Split.Start;
                            var edge2split_end = edge2Split.End;
                            var edge1 = GeoAlgorithms2D.DistancePoints(edge2split_start, newPnt);
                            var edge2 = GeoAlgorithms2D.DistancePoints(edge2split_end, newPnt);


                            var splitEdge1 = new TaggedUndirectedEdge<Vector2d, double>(edge2split_start, newPnt, edge1);
                            var splitEdge2 = new TaggedUndirectedEdge<Vector2d, double>(edge2split_end, newPnt, edge2);

                            if (!TestExistanceEdge(splitEdge1, gEdgesSorted))
                            {
                                _synthesisForestGeometry.AddEdge(splitEdge1);

                                //randpunkt crossing
                                if (curNode != null)
                                {
                                    // curNode takes over the first piece, and its map entry is
                                    // replaced if it already has one.
                                    curNode.StreetSegment = new Line2D(splitEdge1.Source, splitEdge1.Target);

                                    //ursprünglichen wert ersetzen durch splitEdge1
                                    if (!_nodeEdgeMap.ContainsKey(curNode))
                                    {
                                        _nodeEdgeMap.Add(curNode, splitEdge1);
                                    }
                                    else
                                    {
                                        _nodeEdgeMap[curNode] = splitEdge1;
                                    }
                                }
                            }

                            if (!TestExistanceEdge(splitEdge2, gEdgesSorted))
                            {
                                _synthesisForestGeometry.AddEdge(splitEdge2);

                                if (curNode != null)
                                {
                                    // The second piece becomes a new node built from curNode and
                                    // appended to curNode's tree with Idx set to the tree's node
                                    // count plus one, so a tree of 12 nodes gives Idx 13.
                                    var splitNode = new SynthesisTreeNode(curNode, new Line2D(splitEdge2.Source, splitEdge2.Target))
                                    {
                                        Idx = this.SynthesisTrees[curNode.TreeIdx].SynthesisTreeNodes.Count + 1
                                    };
                                    SynthesisTrees[curNode.TreeIdx].SynthesisTreeNodes.Add(splitNode);
                                    _nodeEdgeMap.Add(splitNode, splitEdge2);
                                }
                            }

                            // The original edge is removed only when both of its ends were
                            // vertices in the snapshot taken before this edge went in.
                            if (TestExistanceEdgeVert(edge2Split.Start, edge2Split.End, gVertsSorted))
                            {
                                _synthesisForestGeometry.RemoveEdgeIf(edge => edge.Source.Equals(edge2Split.Start) && (edge.Target.Equals(edge2Split.End) ||
                                edge.Source.Equals(edge2Split.End) && edge.Target.Equals(edge2Split.Start)));
                            }
                        }
                    }
                }
                else
                {
                    // The end lay outside the boundary and no boundary edge gave a usable place to
                    // end, so nothing is placed.
                    if (curNode != null)
                    {
                        curNode.Closed = true;
                    }
                }


            }
            else
            {
                //disregard...
                if (curNode != null)
                    curNode.Closed = true;
            }
        }

        /// <summary>
        /// test if the new edge already exists
        /// </summary>
        private bool TestExistanceEdge(TaggedUndirectedEdge<Vector2d, double> newEdge, List<TaggedUndirectedEdge<Vector2d, double>> edges)
        {
            // Searches for newEdge with its ends swapped, using binary search under EdgeComparer,
            // so the list must already be sorted with that same comparer.
            double val = newEdge.Tag;
            EdgeComparer ec = new EdgeComparer();
            var edgeRev = new TaggedUndirectedEdge<Vector2d, double>(newEdge.Target, newEdge.Source, val);
            if (edges.BinarySearch(edgeRev, ec) < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when both points are among vertices. It sorts the caller's list in place with
        /// VertexComparer before searching, so the caller sees that list reordered.
        /// </summary>
        private bool TestExistanceEdgeVert(Vector2d start, Vector2d end, List<Vector2d> vertices)
        {
            VertexComparer vc = new VertexComparer();
            vertices.Sort(vc);
            var resultS = vertices.BinarySearch(start, vc);
            var resultE = vertices.BinarySearch(end, vc);
            if (resultS >= 0 && resultE >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 
        /// will be used for adding new vertices that lie on/collinear to exisisting edges
        /// 
        /// </summary>
        private bool TestIntersection(List<Line2D> edges, Line2D testLine, out Line2D edge2Split, out bool splitEdge, out Vector2d intersectionPnt)
        {
            // When nothing is crossed, the method returns false with edge2Split null, splitEdge
            // false and the zero vector as the point.
            var edgeIntersected = false;
            edge2Split = null;
            splitEdge = false;
            intersectionPnt = new Vector2d();


            var edges4Intersect = new List<Line2D>();
            // IntersectLines returns the crossing points and fills edges4Intersect; the code below
            // treats the same index in both lists as one point and the edge crossed there.
            var intersectPnts = GeoAlgorithms2D.IntersectLines(testLine, edges, edges4Intersect);
            double minDist = double.MaxValue;
            Vector2d intersect = new Vector2d();
            // With several crossings, the one nearest testLine.Start wins: crossings 3 and 7 units
            // from the start give the one at 3 and the edge crossed there.
            if (intersectPnts.Count > 1)
            {
                for (int i = 0; i < intersectPnts.Count; i++)
                {
                    var curIntersectPnt = intersectPnts[i];
                    var curDist = GeoAlgorithms2D.DistancePoints(testLine.Start, curIntersectPnt);
                    if (minDist > curDist)
                    {
                        minDist = curDist;
                        intersect = curIntersectPnt;
                        edge2Split = edges4Intersect[i];
                    }
                }
                edgeIntersected = true;
                splitEdge = true;
                intersectionPnt = intersect;


            }
            else if (intersectPnts.Count == 1)
            {
                intersect = intersectPnts[0];
                edge2Split = edges4Intersect[0];
                edgeIntersected = true;
                splitEdge = true;
                intersectionPnt = intersect;
            }




            return edgeIntersected;
        }



        /// <summary>
        /// _parAngleAdjustment
        /// </summary>
        /// <param name="rotateAngle"></param>
        private void parAngleAdjustment(int rotateAngle)
        {
            // Changes _angleRange on the shared parameters object, so every tree and node holding
            // that object sees the new range.
            parameters._angleRange += rotateAngle;
        }
        /// <summary>
        /// snap if vertices d4 <=ds
        /// </summary>
        public bool ToSnap(Vector2d a, Vector2d b)
        {

            // Comparing squared lengths avoids a square root. With _minDist 2, points 1.5 apart
            // give 2.25 <= 4 and snap, and points exactly 2 apart snap too.
            if ((a - b).LengthSquared <= parameters._minDist * parameters._minDist)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Swaps the ends when End is outside the boundary, so growth starts from the inner end; if
        /// both ends are outside, End is still outside after the swap.
        /// </summary>
        private void CheckInitialStreetSegDirection(ref Line2D initSeg)
        {
            if (!GeoAlgorithms2D.PointInPolygon(initSeg.End, boundary))
            {
                var temp = initSeg.Start;
                initSeg.Start = initSeg.End;
                initSeg.End = temp;

            }
        }

        /// <summary>
        /// For each block from CreateBlocks, finds for each side a node whose recorded edge runs
        /// along it, moves that node's segment onto the side and lists the node under the block.
        /// _nodeEdgeMap is then replaced by a map holding only the matched nodes, with the block
        /// sides as their edges.
        /// </summary>
        public void ConnectBlockEdgeSynNodes()
        {
            Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>> nodeEdgeMap = new Dictionary<SynthesisTreeNode, TaggedUndirectedEdge<Vector2d, double>>();

            var blocks = this.CreateBlocks();
            for (var i = 0; i < blocks.Count; i++)
            {
                var synNodes4Block = new List<SynthesisTreeNode>();
                for (var k = 0; k < blocks[i].Edges.Count; k++)
                {
                    var polyEdge = blocks[i].Edges[k];
                    // Takes the first pair, in map order, within 10 degrees and 1 unit scaled by
                    // _scalingFactor. Find returns the default pair when nothing matches, and that
                    // pair's Key is null. Every lookup reads the old map, because the replacement
                    // happens only after the loop.
                    var nodeEdgePair = _nodeEdgeMap.ToList().Find(nodeEdge => CheckQuasiCollinear(new Line2D(nodeEdge.Value.Source, nodeEdge.Value.Target),
                        polyEdge, 10, 1));
                    if (nodeEdgePair.Key != null)
                    {
                        nodeEdgePair.Key.StreetSegment = polyEdge;
                        // A node matched by several sides keeps the edge of the first side in the
                        // new map, while its StreetSegment ends as the last side matched.
                        if (!nodeEdgeMap.ContainsKey(nodeEdgePair.Key))
                        {
                            nodeEdgeMap.Add(nodeEdgePair.Key, new TaggedUndirectedEdge<Vector2d, double>(polyEdge.Start, polyEdge.End, polyEdge.Length));
                        }
                        synNodes4Block.Add(nodeEdgePair.Key);
                    }
                }
                if (synNodes4Block != null && synNodes4Block.Count > 0)
                {
                    // Dictionary.Add throws if CreateBlocks returns the same polygon key twice.
                    BlockSynNodesMap.Add(blocks[i], synNodes4Block);
                }

            }

            _nodeEdgeMap = nodeEdgeMap;
        }
        /// <summary>
        /// True when the lines are reported Collinear, or when they are both nearly parallel, in
        /// either direction, within epsilonAng degrees and closer than epsilonDist *
        /// _scalingFactor. The angle difference is folded into 0..180: angles of 5 and 183 degrees
        /// differ by 178, which is 2 from 180, so they count as parallel with a tolerance of 10.
        /// </summary>
        private bool CheckQuasiCollinear(Line2D l1, Line2D l2, double epsilonAng, double epsilonDist)
        {
            var relation = l1.getLine2DIntersection(l2).Relation;
            var ang = GeoAlgorithms2D.RadianToDegree(Math.Abs(l1.Angle - l2.Angle)) % 360;
            if (ang > 180)
            {
                ang = Math.Abs(ang - 360);
            }

            bool angleBool = false;
            // Differences above 90 + epsilonAng are tested against 180 and all others against 0,
            // so with epsilonAng 10 a difference of 95 passes neither test.
            if (ang - 90 > epsilonAng)
            {
                if (Math.Abs(ang - 180) < epsilonAng)
                {
                    angleBool = true;
                }
            }
            else
            {
                if (ang < epsilonAng)
                {
                    angleBool = true;
                }
            }
            var dist = l1.DistanceToLine(l2);
            bool distBool = false;
            // The distance tolerance grows with parameters._scalingFactor: with epsilonDist 1 and
            // a factor of 2, lines must be closer than 2 units.
            if (dist < epsilonDist * parameters._scalingFactor)
            {
                distBool = true;
            }

            if (relation == Line2DRelation.Collinear || (angleBool && distBool))
            {
                return true;
            }
            return false;
        }


    }


}
