/*
 * Splits a block polygon into a binary tree of regions, breadth-first through a shared queue. Each
 * dequeued node is cut by a horizontal ('H') or vertical ('V') line across its bounding rectangle
 * at the split rate, and the two halves become queued children, while regions that cannot be cut
 * become leaves. DetermineOperation picks the operator from the parcel width and the region's
 * edges that lie on the block boundary. It also leaves _activatedRootEdge for CreateSubdivisions,
 * which uses it to record which street node each cut belongs to. Those recorded lists can later
 * rebuild a tree through GrowFromNodes, which replays each node's stored operator instead of
 * choosing again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenTK;


using ZalmeVan.Geometry;
using UrbanFabricSynthesis.SynthesisTreeEssentials;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{   
   /// <summary>
   /// Holds one block's tree; every constructor grows it at once, so the node and leaf lists are
   /// filled when construction returns.
   /// </summary>
   public class RsTree
    {   
        public Polygon BlockBoundary { get; set; }
        CustomizedParameters _pars;
        public CustomizedParameters Pars { get { return _pars; } set { _pars = value; } }
        /// <summary>
        /// Breadth-first work queue shared by Grow and GrowFromNodes; the constructors put Root in
        /// it before growing.
        /// </summary>
        Queue<RsTreeNode> _rsTreeNodesQ;
        public RsTreeNode Root { get; set; }
        public int minParcelLength { get; set; }
        /// <summary>
        /// Nodes visited during growth, in visiting order; RsTreeLeaves gets the nodes that were
        /// not cut, plus, in GrowFromNodes, fresh leaf nodes standing in for missing children.
        /// </summary>
        public List<RsTreeNode> RsTreeNodes { get { return _rsTreeNodes; } set { _rsTreeNodes = value; } }
        public List<RsTreeNode> RsTreeLeaves { get; set; }

        List<RsTreeNode> _rsTreeNodes;
        /// <summary>
        /// Root boundary edge matched by the last street-facing edge found in DetermineOperation;
        /// CreateSubdivisions reads it right after to find the street node for the cut.
        /// </summary>
        Line2D _activatedRootEdge;
        /// <summary>
        /// For each street node, the tree nodes whose cuts were credited to its edge, in the order
        /// they were cut.
        /// </summary>
        Dictionary<SynthesisTreeNode, List<RsTreeNode>> _synNodeRsNodeMap;
        public Dictionary<SynthesisTreeNode, List<RsTreeNode>> SynNodeRsNodeMap { get { return _synNodeRsNodeMap; } set { _synNodeRsNodeMap = value; } }
        KeyValuePair<Poly2D, List<SynthesisTreeNode>> _blockSynNodes;
        /// <summary>
        /// Block edge to the street node lying along it; each edge maps to at most one node.
        /// </summary>
        Dictionary<Line2D, SynthesisTreeNode> _synNodeEdgeMap;
        public Dictionary<Line2D, SynthesisTreeNode> SynNodeEdgeMap { get { return _synNodeEdgeMap; } set { _synNodeEdgeMap = value; } }


        /// <summary>
        /// Tolerance in radians for snapping angles in DeterminePolyRotAngleRad.
        /// </summary>
        double _angleRotationEps = 0.01;

        /// <summary>
        /// Grows from bare vertices; both maps stay empty, so no street-node pairs are recorded
        /// during the cuts.
        /// </summary>
        public RsTree(Vector2d[] blockBoundaryVertices, CustomizedParameters par)
        {
            BlockBoundary = new Polygon(blockBoundaryVertices);
            _pars = new CustomizedParameters();
            _pars = par;
            _rsTreeNodesQ = new Queue<RsTreeNode>();
            Root = new RsTreeNode(0, 0, null);
            Root.Region = BlockBoundary;
            _rsTreeNodesQ.Enqueue(Root);
            RsTreeNodes = new List<RsTreeNode>();
            RsTreeLeaves = new List<RsTreeNode>();

            //Set empty Dictionaries (not used in this constructor, but for the function "GrowFromNodes" that might be called later)
            SynNodeEdgeMap = new Dictionary<Line2D, SynthesisTreeNode>();
            SynNodeRsNodeMap = new Dictionary<SynthesisTreeNode, List<RsTreeNode>>();

            Grow(Root);


        }

        /// <summary>
        /// Pairs street nodes with block edges before growing, so cuts made along a street edge can
        /// be recorded in SynNodeRsNodeMap under that street node. Only the first ring of the
        /// polygon's points forms the boundary.
        /// </summary>
        public RsTree(KeyValuePair<Poly2D, List<SynthesisTreeNode>> blockSynNodes, CustomizedParameters par)
        {
            _blockSynNodes = blockSynNodes;
            SetSynNodeEdgeMap(false);
            BlockBoundary = new Polygon(blockSynNodes.Key.Points[0]);
            _pars = new CustomizedParameters();
            _pars = par;
            _rsTreeNodesQ = new Queue<RsTreeNode>();
            Root = new RsTreeNode(0, 0, null);
            Root.Region = BlockBoundary;
            _rsTreeNodesQ.Enqueue(Root);
            RsTreeNodes = new List<RsTreeNode>();
            RsTreeLeaves = new List<RsTreeNode>();
            Grow(Root);
        }

        /// <summary>
        /// Rebuilds a tree from a map recorded earlier; the supplied map is kept as given and no
        /// operator is chosen anew.
        /// </summary>
        public RsTree(KeyValuePair<Poly2D, List<SynthesisTreeNode>> blockSynNodes, CustomizedParameters par, Dictionary<SynthesisTreeNode, List<RsTreeNode>> synNodeRsNodeMap)
        {
            _blockSynNodes = blockSynNodes;
            SynNodeRsNodeMap = synNodeRsNodeMap;
            SetSynNodeEdgeMap(true);
            BlockBoundary = new Polygon(blockSynNodes.Key.Points[0]);
            _pars = new CustomizedParameters();
            _pars = par;
            _rsTreeNodesQ = new Queue<RsTreeNode>();
            Root = new RsTreeNode(0, 0, null);
            Root.Region = BlockBoundary;
            _rsTreeNodesQ.Enqueue(Root);
            RsTreeNodes = new List<RsTreeNode>();
            RsTreeLeaves = new List<RsTreeNode>();
            GrowFromNodes(Root);
        }

        /// <summary>
        /// Pairs each street node with the first block edge nearly collinear to its segment (within
        /// 10 degrees and distance 1) that is not already paired with another street node.
        /// </summary>
        void SetSynNodeEdgeMap(bool synNodeRsNodePairExist)
        {
            //Find edge belonging to each node on block polygon
            SynNodeEdgeMap = new Dictionary<Line2D, SynthesisTreeNode>();
            // A supplied map is kept intact; otherwise a fresh one gets an empty list per street
            // node, so CreateSubdivisions can append without checking keys.
            if (!synNodeRsNodePairExist)
            {
                SynNodeRsNodeMap = new Dictionary<SynthesisTreeNode, List<RsTreeNode>>();
            }
            foreach (var synNode in _blockSynNodes.Value)
            {
                foreach (var bEdge in _blockSynNodes.Key.Edges)
                {
                    // A street node with no free matching edge gets no entry, and a second node
                    // along the same edge takes the next matching edge.
                    if (CheckQuasiCollinear(synNode.StreetSegment, bEdge, 10, 1) && !_synNodeEdgeMap.ContainsKey(bEdge))
                    {
                        _synNodeEdgeMap.Add(bEdge, synNode);
                        break;
                    }
                }
                if (!synNodeRsNodePairExist)
                {
                    if (!SynNodeRsNodeMap.ContainsKey(synNode))
                    {
                        SynNodeRsNodeMap.Add(synNode, new List<RsTreeNode>());
                    }
                }
            }
        }


        /// <summary>
        /// Index counts across the whole tree in creation order, not by heap position: if the
        /// root's children 1 and 2 are made and node 1 stays a leaf, node 2's children become 3 and
        /// 4.
        /// </summary>
        public bool Grow(RsTreeNode parent)
        {
            RsTreeNodes.Add(parent);

            int nodeCount = 0;
            int index = 0;
            while (_rsTreeNodesQ.Any())
            {
               RsTreeNode dQItem = _rsTreeNodesQ.Dequeue();
                if (dQItem != null)
                {
                    RsTreeNodes.Add(dQItem);
                    Polygon[] subdivisions;
                    if (CreateSubdivisions(dQItem, out subdivisions))
                    {
                        int level = dQItem.Level + 1;
                        index++;
                        RsTreeNode lChild;
                        lChild = new RsTreeNode(index, level, dQItem);
                        // The cut is made on a rotated copy of the region, so each half goes
                        // through RotatePolygonsBack with the angle copied into it before it
                        // becomes a child region.
                        lChild.Region = subdivisions[0].RotatePolygonsBack(subdivisions[0].RotatedAngle);
                        dQItem.LeftChild = lChild;
                        _rsTreeNodesQ.Enqueue(lChild);
                        index++;
                        RsTreeNode rChild;
                        rChild = new RsTreeNode(index, level, dQItem);
                        rChild.Region = subdivisions[1].RotatePolygonsBack(subdivisions[1].RotatedAngle);
                        dQItem.RightChild = rChild;
                        _rsTreeNodesQ.Enqueue(rChild);
                    }
                    else
                    {
                        RsTreeLeaves.Add(dQItem);
                    }
                    nodeCount++;
                    // Stops after 1001 dequeued nodes; anything still queued then lands in neither
                    // list.
                    if (nodeCount > 1000)
                    {
                        break;
                    }
                }
            }

            if (RsTreeNodes.Count > 1) { return true; } else { return false; }
        }

        /// <summary>
        /// Rebuilds the tree shape from the recorded nodes alone, as an implicit array heap:
        /// ordered by level, then by longer street segment first, and node i gets children 2i+1 and
        /// 2i+2. An empty map leaves the given root as the only leaf.
        /// </summary>
        public bool GrowFromNodes(RsTreeNode parents)
        {
            //Set RsNodes based on order of SynNodes
            //First, get all RsNodes of SynNodes in a list:
            List<RsTreeNode> rsNodesList = new List<RsTreeNode>();
            // Tags each recorded node with its street node so the sort below can read that node's
            // segment length.
            foreach (var pair in _synNodeRsNodeMap)
            {
                foreach (var rsNode in pair.Value)
                {
                    rsNode.synNode = pair.Key;
                    rsNodesList.Add(rsNode);
                }
            }

            // Sorted list [a,b,c,d,e] links a to b and c, and b to d and e; c, d and e get no
            // children here, and the loop stops once 2i+1 runs past the end.
            List<RsTreeNode> rsNodesSorted = rsNodesList.OrderBy(rsNode => rsNode.Level).ThenByDescending(rsNode => rsNode.synNode.StreetSegment.Length).ToList();
            //Connect all sorted RsNodes
            for (int i = 0; i < rsNodesSorted.Count; i++)
            {
                if (2 * i + 1 >= rsNodesSorted.Count) { break; }
                rsNodesSorted[i].LeftChild = rsNodesSorted[2 * i + 1];
                if (2 * i + 2 >= rsNodesSorted.Count) { break; }
                rsNodesSorted[i].RightChild = rsNodesSorted[2 * i + 2];
            }

            // With nothing recorded, the given root becomes the lone node and leaf, and false is
            // returned.
            if (rsNodesSorted.Count == 0)
            {
                RsTreeNodes.Add(parents);
                RsTreeLeaves.Add(parents);
                return false;
            }

            // The first sorted node acts as root: it takes the whole block and index 0, on which
            // the 2i+1 and 2i+2 indices below build.
            rsNodesSorted[0].Region = BlockBoundary;
            rsNodesSorted[0].Level = 0;
            rsNodesSorted[0].Index = 0;
            _rsTreeNodesQ.Enqueue(rsNodesSorted[0]);

            int nodeCount = 0;
            while (_rsTreeNodesQ.Any())
            {
                RsTreeNode dQItem = _rsTreeNodesQ.Dequeue();
                if (dQItem != null)
                {
                    RsTreeNodes.Add(dQItem);
                    Polygon[] subdivisions;
                    // Existing children take the halves and are queued; a missing child is
                    // replaced by a fresh leaf that holds its half but goes only into
                    // RsTreeLeaves, not RsTreeNodes.
                    if (CreateSubdivisionsFromNodes(dQItem, out subdivisions))
                    {
                        if (dQItem.LeftChild != null)
                        {
                            dQItem.LeftChild.Index = dQItem.Index * 2 + 1;
                            dQItem.LeftChild.Region = subdivisions[0].RotatePolygonsBack(subdivisions[0].RotatedAngle);
                            dQItem.LeftChild.Level = dQItem.Level + 1;
                            _rsTreeNodesQ.Enqueue(dQItem.LeftChild);
                        } else
                        {
                            RsTreeNode leaf = new RsTreeNode(dQItem.Index * 2 + 1, dQItem.Level + 1, dQItem);
                            leaf.Region = subdivisions[0].RotatePolygonsBack(subdivisions[0].RotatedAngle);
                            RsTreeLeaves.Add(leaf);
                        }
                        if (dQItem.RightChild != null)
                        {
                            dQItem.RightChild.Index = dQItem.Index * 2 + 2;
                            dQItem.RightChild.Region = subdivisions[1].RotatePolygonsBack(subdivisions[1].RotatedAngle);
                            dQItem.RightChild.Level = dQItem.Level + 1;
                            _rsTreeNodesQ.Enqueue(dQItem.RightChild);
                        } else
                        {
                            RsTreeNode leaf = new RsTreeNode(dQItem.Index * 2 + 2, dQItem.Level + 1, dQItem);
                            leaf.Region = subdivisions[1].RotatePolygonsBack(subdivisions[1].RotatedAngle);
                            RsTreeLeaves.Add(leaf);
                        }
                    }
                    else
                    {
                        // A node whose cut fails is a leaf even if it has children, which are then
                        // never visited.
                        RsTreeLeaves.Add(dQItem);
                    }
                    nodeCount++;
                    if (nodeCount > 1000)
                    {
                        break;
                    }
                }
            }

            if (RsTreeNodes.Count > 1) { return true; } else { return false; }
        }

        /// <summary>
        /// Returns 'H', 'V' or 'o' (no cut). Street edges are region edges quasi-collinear (10
        /// degrees, distance 1) with a root boundary edge; a region with none gets 'o'.
        /// </summary>
        public char DetermineOperation(Polygon region)
        {
            List<Line2D> edgesHaveToBeSubdivided = new List<Line2D>();
            List<Line2D> edgesNotSubdivided = new List<Line2D>();
            for (int i = 0; i < region.Edges.Length; i++)
            {
                bool tmp = false;
                for (int j = 0; j < Root.Region.Edges.Length; j++)
                {
                    if (CheckQuasiCollinear(region.Edges[i], Root.Region.Edges[j], 10, 1))
                    {
                        // Overwritten on each match, so the last street edge in edge order decides
                        // the value.
                        _activatedRootEdge = Root.Region.Edges[j];
                        edgesHaveToBeSubdivided.Add(region.Edges[i]);
                        tmp = true;
                        break;
                    }
                }
                if (!tmp) { edgesNotSubdivided.Add(region.Edges[i]); }
            }
            if (edgesHaveToBeSubdivided.Count == 0)
            {
                return 'o';
            }

            //Sort the edges according to their length
            edgesHaveToBeSubdivided.Sort(delegate (Line2D l1, Line2D l2) { return Comparer<double>.Default.Compare(l1.Length, l2.Length); });
            edgesNotSubdivided.Sort(delegate (Line2D l1, Line2D l2) { return Comparer<double>.Default.Compare(l1.Length, l2.Length); });
            // Sorted ascending, so Last() is the longest street edge and index Count-2 the second
            // longest.
            Line2D subdivideThisFirst = edgesHaveToBeSubdivided.Last();

            //CHECK IF THE EDGE THAT SHOULD NOT BE SUBDIVIDED IS QUASI PARALLEL AND QUASI AS LONG AS THE LONGEST EDGE
            bool checkSecondEdgeResult = false;
            double distRectangularEdgesSplitLater = 0;
            if (edgesHaveToBeSubdivided.Count > 1)
            {
                Line2D adjacentSecondEdgeToBeSubdivided = new Line2D();
                // Walks down from the second-longest street edge to the first one that does not
                // intersect the longest, and judges only that one.
                for (int i = edgesHaveToBeSubdivided.Count - 2; i >= 0; i--)
                {
                    if (!edgesHaveToBeSubdivided.Last().Intersect(edgesHaveToBeSubdivided[i]))
                    {
                        adjacentSecondEdgeToBeSubdivided = edgesHaveToBeSubdivided[i];
                        if (adjacentSecondEdgeToBeSubdivided.Length == 0) { break; }
                        distRectangularEdgesSplitLater = edgesHaveToBeSubdivided.Last().DistanceToLine(adjacentSecondEdgeToBeSubdivided);
                        // It counts when it is within 10 degrees of parallel (or in relation 0),
                        // more than two parcel widths away, and longer than 1.1 parcel widths;
                        // with width 10 that means a gap over 20 and a length over 11.
                        if (CheckQuasiParallel(edgesHaveToBeSubdivided.Last(), adjacentSecondEdgeToBeSubdivided, 10, 2 * Pars._parcelWidth) &&
                            (adjacentSecondEdgeToBeSubdivided.Length - Pars._parcelWidth > Pars._parcelWidth * 0.1))
                        {
                            checkSecondEdgeResult = true;
                        }
                        break;
                    }
                }
            }

            //1. Calculate the split lengths from the angles
            double splitLength = subdivideThisFirst.Length * (Pars._splitRate <= 0.5 ? Pars._splitRate : 1 - Pars._splitRate);
            if (checkSecondEdgeResult)
            {
                // With an opposite street edge, the span between the two edges is used instead of
                // the edge length.
                splitLength = distRectangularEdgesSplitLater * (Pars._splitRate <= 0.5 ? Pars._splitRate : 1 - Pars._splitRate); ;
            }
            char usedSlicingOperator = DetermineSlicingDirection(subdivideThisFirst, splitLength, checkSecondEdgeResult);
            if (usedSlicingOperator == 'o')
            {
                // Falls back to the second-longest street edge, judged without the parallel case.
                usedSlicingOperator = secondLongestStreetHeuristic(edgesHaveToBeSubdivided);
            }

            return usedSlicingOperator;
        }

        /// <summary>
        /// Chooses the operator on the unrotated region, then cuts a copy rotated by RotatedAngle;
        /// returns true only when the cut yields at least two polygons, which carry that angle.
        /// </summary>
        public bool CreateSubdivisions(RsTreeNode node, out Polygon[] subdivisions)
        {
            Polygon tmp = node.Region;
            subdivisions = new Polygon[2];

            char usedSlicingOperator = DetermineOperation(tmp);
            tmp = node.Region.RotatePolygonWithAngle(node.Region.RotatedAngle);
            node.SlicingOperator = usedSlicingOperator;


            //2. Calculate Slicing direction (from the angles)
            double splitValue = 0;
            // The cutting line overshoots the bounding rectangle by ten parcel widths at both
            // ends, so it crosses the whole region.
            double epsilon = 10 * Pars._parcelWidth;
            Line2D slicingLine;
            if (usedSlicingOperator == 'H')
            {
                // Example: bottom 0, top 50 and split rate 0.4 put the horizontal cut at y = 20.
                splitValue = tmp.MinBoundary.Bottom + Math.Abs(tmp.MinBoundary.Top - tmp.MinBoundary.Bottom) * Pars._splitRate;
                slicingLine = new Line2D(tmp.MinBoundary.Left - epsilon, splitValue, tmp.MinBoundary.Right + epsilon, splitValue);
            }
            else if (usedSlicingOperator == 'V')
            {
                splitValue = tmp.MinBoundary.Left + Math.Abs(tmp.MinBoundary.Right - tmp.MinBoundary.Left) * Pars._splitRate;
                slicingLine = new Line2D(splitValue, tmp.MinBoundary.Top + epsilon, splitValue, tmp.MinBoundary.Bottom - epsilon);
            }
            else
            {
                // 'o' gives NaN, which skips the cut and leaves the node as a leaf.
                splitValue = double.NaN;
                slicingLine = new Line2D();
            }

            if (!double.IsNaN(splitValue) && slicingLine.Length != 0)
            {
                Line2D[] edges;
                slicingLine = tmp.IntersectWith(slicingLine, out edges);
                if (edges.Length == 0)
                {
                    return false;
                }
                node.SlicingLine = slicingLine;

                //Add RSNodes/SynNodes pairs        
                foreach (var edge in SynNodeEdgeMap.Keys)
                {
                    if (CheckQuasiCollinear(edge, _activatedRootEdge, 10, 1))
                    {
                        SynthesisTreeNode synNode = SynNodeEdgeMap[edge];
                        SynNodeRsNodeMap[synNode].Add(node);
                        break;
                    }
                }
                subdivisions = tmp.PolygonsFromLines(edges); //This function call should be after setting the SlicingLine
                if (subdivisions.Length < 1 || subdivisions == null || subdivisions[0] == null)
                {
                    subdivisions = new Polygon[1];
                    subdivisions[0] = tmp;
                    subdivisions[0].RotatedAngle = 0;
                }
                // The halves carry the region's angle so the caller can rotate them back.
                subdivisions[0].RotatedAngle = tmp.RotatedAngle;
                if (subdivisions.Length > 1)
                {
                    subdivisions[1].RotatedAngle = tmp.RotatedAngle;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same cut as CreateSubdivisions, but the operator comes from the recorded node instead
        /// of being determined again.
        /// </summary>
        public bool CreateSubdivisionsFromNodes(RsTreeNode node, out Polygon[] subdivisions)
        {
            Polygon baseRegion = node.Region.RotatePolygonWithAngle(node.Region.RotatedAngle);
            subdivisions = new Polygon[2];
            // A stored operator other than 'H' or 'V', such as the default char, cuts nothing and
            // returns false.
            char operationalIndex = node.SlicingOperator;
            //2. Calculate Slicing direction (from the angles)
            double splitValue = 0;
            double epsilon = 10 * Pars._parcelWidth;
            Line2D slicingLine;

            if (operationalIndex == 'H')
            {
                splitValue = baseRegion.MinBoundary.Bottom + Math.Abs(baseRegion.MinBoundary.Top - baseRegion.MinBoundary.Bottom) * Pars._splitRate;
                slicingLine = new Line2D(baseRegion.MinBoundary.Left - epsilon, splitValue, baseRegion.MinBoundary.Right + epsilon, splitValue);
            }
            else if (operationalIndex == 'V')
            {
                splitValue = baseRegion.MinBoundary.Left + Math.Abs(baseRegion.MinBoundary.Right - baseRegion.MinBoundary.Left) * Pars._splitRate;
                slicingLine = new Line2D(splitValue, baseRegion.MinBoundary.Top + epsilon, splitValue, baseRegion.MinBoundary.Bottom - epsilon);
            }
            else
            {
                splitValue = double.NaN;
                slicingLine = new Line2D();
            }

            if (!double.IsNaN(splitValue) && slicingLine.Length != 0)
            {
                Line2D[] edges;
                slicingLine = baseRegion.IntersectWith(slicingLine, out edges);
                if (edges.Length == 0)
                {
                    return false;
                }
                node.SlicingLine = slicingLine;
                subdivisions = baseRegion.PolygonsFromLines(edges); //This function call should be after setting the SlicingLine

                if (subdivisions.Length < 1 || subdivisions == null || subdivisions[0] == null)
                {
                    subdivisions = new Polygon[1];
                    subdivisions[0] = baseRegion;
                    subdivisions[0].RotatedAngle = 0;
                }
                subdivisions[0].RotatedAngle = baseRegion.RotatedAngle;
                if (subdivisions.Length > 1)
                {
                    subdivisions[1].RotatedAngle = baseRegion.RotatedAngle;
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// True when the lines are farther apart than epsilonDist and either their relation has
        /// integer value 0 or they lie within epsilonAng degrees of parallel.
        /// </summary>
        bool CheckQuasiParallel(Line2D l1, Line2D l2, double epsilonAng, double epsilonDist)
        {
            Line2DIntersection intersectionResult = l1.getLine2DIntersection(l2);
            int intScore = (int)intersectionResult.Relation;

            // The angle difference is turned into degrees and folded into 0..180, so a difference
            // of 350 becomes 10.
            double angBetweenLines = Math.Abs(l1.Angle - l2.Angle) * (180 / Math.PI) % 360;
            if (angBetweenLines > 180) { angBetweenLines = Math.Abs(angBetweenLines - 360); }
            bool isQuasiParallel = false;
            // Above 90 plus eps the angle is compared with 180, otherwise with 0: with eps 10, 175
            // counts as parallel and 95 does not.
            if (angBetweenLines - 90 > epsilonAng)
            {
                if (Math.Abs(angBetweenLines - 180) < epsilonAng) { isQuasiParallel = true; }
            }
            else
            {
                if (angBetweenLines < epsilonAng) { isQuasiParallel = true; }
            }

            double dist = l1.DistanceToLine(l2);
            bool isDistQuasiEqual = false;
            if (dist > epsilonDist * 1) { isDistQuasiEqual = true; }


            if (isDistQuasiEqual && (intScore == 0 || isQuasiParallel)) { return true; }
            return false;
        }

        bool CheckQuasiCollinear(Line2D l1, Line2D l2, double epsilonAng, double epsilonDist)
        {
            Line2DIntersection intersectionResult = l1.getLine2DIntersection(l2);
            Line2DRelation intScore = intersectionResult.Relation;

            double angBetweenLines = Math.Abs(l1.Angle - l2.Angle) * (180 / Math.PI) % 360;
            if (angBetweenLines > 180) { angBetweenLines = Math.Abs(angBetweenLines - 360); }
            bool isQuasiParallel = false;
            if (angBetweenLines - 90 > epsilonAng)
            {
                if (Math.Abs(angBetweenLines - 180) < epsilonAng) { isQuasiParallel = true; }
            }
            else
            {
                if (angBetweenLines < epsilonAng) { isQuasiParallel = true; }
            }

            double dist = l1.DistanceToLine(l2);
            bool isDistQuasiEqual = false;
            if (dist < epsilonDist * 1) { isDistQuasiEqual = true; }


            // && binds tighter than ||, so any intersection counts; otherwise the lines must be
            // within epsilonAng degrees of parallel and closer than epsilonDist.
            if (intScore == Line2DRelation.Intersection || isQuasiParallel && isDistQuasiEqual) { return true; }
            return false;
        }

        /// <summary>
        /// Finds the angle that turns the longest edge of the minimal bounding rectangle onto the
        /// nearest axis and rotates the region's vertices in place by it. It needs at least one
        /// edge of positive length, or index stays -1.
        /// </summary>
        void DeterminePolyRotAngleRad(Polygon region)
        {
            double maxLength = 0;
            int index = -1;
            for (int i = 0; i < region.MinBoundary.Edges.Count; i++)
            {
                if (region.MinBoundary.Edges[i].Length > maxLength)
                {
                    maxLength = region.MinBoundary.Edges[i].Length;
                    index = i;
                }
            }
            double angle = region.MinBoundary.Edges[index].Angle;
            // Brings the angle into 0..pi, so an edge and its reverse are treated alike.
            if (angle > Math.PI)
            {
                angle = angle - 2 * Math.PI;
            }
            if (angle < 0)
            {
                angle = angle + Math.PI;
            }
            // Example: 0.3 rad is below pi/4, so RotatedAngle = -0.3 turns the edge horizontal,
            // while 1.2 rad gives pi/2 - 1.2, about 0.37, turning it vertical. Within eps of pi/2
            // neither branch sets the angle.
            if (angle - Math.PI / 2 > _angleRotationEps)
            {
                if (angle - Math.PI * 3 / 4 > _angleRotationEps) { region.RotatedAngle = Math.PI - angle; }
                else { region.RotatedAngle = Math.PI / 2 - angle; }
            }
            else if (Math.PI / 2 - angle > _angleRotationEps)
            {
                if (angle - Math.PI / 4 > _angleRotationEps) { region.RotatedAngle = Math.PI / 2 - angle; }
                else { region.RotatedAngle = -angle; }
            }

            if (Math.Abs(region.RotatedAngle) > _angleRotationEps)
            {
                // Plain 2D rotation about the origin; the bounding rectangle and edges are rebuilt
                // from the new vertices.
                for (int i = 0; i < region.Vertices.Length; i++)
                {
                    Vector2d v = region.Vertices[i];
                    double xRot = v.X * Math.Cos(region.RotatedAngle) -
                        v.Y * Math.Sin(region.RotatedAngle);
                    double yRot = v.X * Math.Sin(region.RotatedAngle) +
                        v.Y * Math.Cos(region.RotatedAngle);
                    region.Vertices[i] = new Vector2d(xRot, yRot);
                }
                Vector2d[] minRect = GeoAlgorithms2D.MinimalBoundingRectangle(
                    new List<Vector2d>(region.Vertices));
                region.MinBoundary = new Poly2D(minRect);
                region.Edges = GeoAlgorithms2D.ConnectPoints(true, region.Vertices);
            }
            else
            {
                region.RotatedAngle = 0;
            }
        }

        /// <summary>
        /// Needs a split length of at least 0.9 parcel widths, else 'o': with width 10, 9.5 passes
        /// and 8 does not. A steep edge, with angle strictly inside (pi/4, 3pi/4) or (-3pi/4,
        /// -pi/4), gets 'H' and any other edge 'V'; an opposite parallel street edge swaps the two.
        /// </summary>
        char DetermineSlicingDirection(Line2D slicingLine, double lengthSlicingLine, bool sLineIsParallel)
        {

            double min1 = -3 * Math.PI / 4;
            double max1 = -Math.PI / 4;
            double min2 = Math.PI / 4;
            double max2 = 3 * Math.PI / 4;
            if (lengthSlicingLine >= Pars._parcelWidth || Pars._parcelWidth - lengthSlicingLine <= Pars._parcelWidth * 0.1)
            {
                if ((slicingLine.Angle > min1 && slicingLine.Angle < max1) ||
                     (slicingLine.Angle > min2 && slicingLine.Angle < max2))
                {
                    if (sLineIsParallel) { return 'V'; } else { return 'H'; }
                }
                else
                {
                    if (sLineIsParallel) { return 'H'; } else { return 'V'; }
                }
            }
            else
            {
                return 'o';
            }
        }

        /// <summary>
        /// Uses index Count-2, the second-longest edge once the list is sorted ascending; with
        /// fewer than two edges the answer is 'o'.
        /// </summary>
        char secondLongestStreetHeuristic(List<Line2D> edgesOnStreet)
        {
            if (edgesOnStreet.Count > 1)
            {
                Line2D subdivideThisAlternateSecond = edgesOnStreet[edgesOnStreet.Count - 2];
                double splitLengthAlternateSecond = subdivideThisAlternateSecond.Length * (Pars._splitRate <= 0.5 ? Pars._splitRate : 1 - Pars._splitRate);
                return DetermineSlicingDirection(subdivideThisAlternateSecond, splitLengthAlternateSecond, false);


            }

            return 'o';
        }

        /// <summary>
        /// Applies only when the bounding box area exceeds twice the squared parcel width (200 for
        /// width 10) and edges lie both on and off the street. It scans from the end, returning the
        /// first street edge longer than two parcel widths, else the first other edge longer than
        /// five, else null.
        /// </summary>
        Line2D longestEdgeHueristic(List<Line2D> edgesOnStreet, List<Line2D> edgesNotOnStreet, Polygon region)
        {
            if (GeoAlgorithms2D.BoundingBox(region.Vertices).Area > 2 * Pars._parcelWidth * Pars._parcelWidth)
            {
                if (edgesOnStreet.Count > 0 && edgesNotOnStreet.Count > 0)
                {
                    //Do we have candidates?
                    for (int i = edgesOnStreet.Count - 1; i >= 0; i--)
                    {
                        if (edgesOnStreet[i].Length > 2 * Pars._parcelWidth)
                        {
                            return edgesOnStreet[i];
                        }
                    }
                    for (int i = edgesNotOnStreet.Count - 1; i >= 0; i--)
                    {
                        if (edgesNotOnStreet[i].Length > 5 * Pars._parcelWidth)
                        {
                            return edgesNotOnStreet[i];
                        }
                    }
                }
            }
            return null;
        }


    }
}
