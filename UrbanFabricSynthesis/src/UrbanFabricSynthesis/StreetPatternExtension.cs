/*
 * Decodes a tree of instruction nodes into a planar street graph of Vector2d points.
 * GrowStreetPatternExtended seeds the graph with the border polygon's edges and the initial
 * segments. It then walks the node list in order and places each open node's segment in the widest
 * angular gap around its parent's end point. Every segment passes through AddGraphElement, which
 * applies the custom functions, snaps the end point to nearby crossings, segments and vertices
 * within _pars._minDist, clips it to the border and splits any edge it lands on. IntersectionTest
 * supplies the nearest crossing for those steps, and the results are left in QGraph, Nodes and
 * NodeEdgeMap.
 */
using ZalmeVan.Evaluation;
using ZalmeVan.Geometry;
using OpenTK;
using OptimizationGH;
using QuickGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using UrbanFabricSynthesis.SynthesisTreeEssentials;

namespace UrbanFabricSynthesis
{
    /// <summary>
    /// class to extend the geo plan with information from the topological surface
    /// </summary>
    class StreetPatternExtension
    {
        //poly curves to bound the genotype extension
        public static Random Rnd = new Random((int)DateTime.Now.Ticks);
        /// <summary>
        /// Inner boundary: its edges seed the graph, and a segment whose end point falls outside
        /// _outerBorder is clipped back onto one of its edges.
        /// </summary>
        private Poly2D _border;
        /// <summary>
        /// Bounds every snap step in AddGraphElement; it is only set when a border is given, so a
        /// non-null _outerBorder implies a non-null _border.
        /// </summary>
        private Poly2D _outerBorder;
        private UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> _initNet;
        private Vector3d[,] _topoPoints;

        /// <summary>
        /// Applied in list order to the end point of each non-border segment, each receiving the
        /// parent point and the previous result; a result of (-1.1111, -1.1111) drops the segment.
        /// </summary>
        private List<Func<Vector2d, Vector2d, Vector2d>> _cusomFunctions;
        /// <summary>
        /// all nodes of a genotype,iterative expanding
        /// </summary>
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> QGraph
        {
            // Set only at the end of GrowStreetPatternExtended, to the graph built in that call.
            get;
            set;
        }
        /// <summary>
        /// the initial network
        /// </summary>
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> InitNet
        {
            get { return _initNet; }
            set { _initNet = value; }
        }

        /// <summary>
        /// Rebuilt at the start of each GrowStreetPatternExtended; besides tree nodes it holds the
        /// extra nodes created when an edge is split, which appear in no node list.
        /// </summary>
        private Dictionary<InstructionNodeAbsolute, UndirectedEdge<Vector2d>> _nodeEdgeMap;
        /// <summary>
        /// map of the instruction nodes to their edges
        /// </summary>
        public Dictionary<InstructionNodeAbsolute, UndirectedEdge<Vector2d>> NodeEdgeMap
        {
            get { return _nodeEdgeMap; }
            set { _nodeEdgeMap = value; }
        }
        /// <summary>
        /// all nodes of a genotype,iterative growing
        /// </summary>
        public List<InstructionNodeAbsolute> Nodes
        {
            // After a decode this is the tree's own node list, including the nodes appended to it
            // for border edges and retried initial segments.
            get;
            set;
        }



        /// <summary>
        /// Shared with the caller, not copied: GrowStreetPatternExtended writes _minDist on this
        /// same object while seeding and restores it before growth.
        /// </summary>
        CustomizedParameters _pars;

        /// <summary>
        /// constructor of this class 
        /// </summary>
        /// <param name="pars"></param>
        /// <param name="bord"></param>
        /// <param name="outerBorder"></param>
        /// <param name="topoPoints"></param>
        /// <param name="customFunctions"></param>
        public StreetPatternExtension(CustomizedParameters pars, Poly2D bord, Poly2D outerBorder = null, Vector3d[,] topoPoints = null, List<Func<Vector2d, Vector2d, Vector2d>> customFunctions = null)
        {
            // Without a border both boundary fields stay null, which disables the adjustments in
            // AddGraphElement's three snap loops and the border clipping; crossing tests still
            // run.
            if (bord != null)
            {
                _border = bord;
                if (outerBorder != null)
                {
                    _outerBorder = outerBorder;
                }
                else
                {
                    // With no outer border given, a copy of the border offset by 1.0 serves as the
                    // outer border.
                    _outerBorder = _border.Clone();
                    _outerBorder.Offset(1.0);
                }
            }
     
            _topoPoints = topoPoints;
            _cusomFunctions = customFunctions;

            _pars = pars;
        }

        /// <summary>
        /// Evaluation/Expanding of the genotype - decode
        /// </summary>
        /// <param name="instructTree">genotype tree</param>
        /// <param name="initSegs"></param>
        public void GrowStreetPatternExtended(ChromosomeNetworkMultiExtended instructTree, UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> initSegs)
        {
            // A tree without a node list leaves QGraph, Nodes and NodeEdgeMap as they were.
            if (instructTree.Nodes == null)
            {
                return;
            }
            // Nodes created below for border edges and initial segments continue numbering from
            // the current node count.
            int index = instructTree.Nodes.Count;

            // false disallows parallel edges in the QuickGraph graph.
            UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> curGraph = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>(false);
            _nodeEdgeMap = new Dictionary<InstructionNodeAbsolute, UndirectedEdge<Vector2d>>();

            foreach (InstructionNodeAbsolute curInstructNode in instructTree.Nodes)
            {
                // Closed is reset so every decode of the same tree starts with all nodes open.
                curInstructNode.Closed = false;
            }

            // While seeding, the snap tolerance is forced to 1.0 so border and initial segments
            // merge only when almost touching; the caller's value is put back before growth.
            double oldMinDist = _pars._minDist;
            _pars._minDist = 1.0;

            if (_border != null)
            {
                foreach (Line2D edge in _border.Edges)
                {
                    // Each border edge gets its own node, and AddGraphElement closes that node on
                    // every path, so no child grows from it; every call appends these nodes to
                    // instructTree.Nodes itself.
                    InstructionNodeAbsolute curInstructNode = new InstructionNodeAbsolute(index);
                    AddGraphElement(edge.Start, edge.End, curInstructNode, curGraph, true);
                    instructTree.Nodes.Add(curInstructNode);
                    index++;
                }
            }

            // Initial segments are first added without a node; if that adds no edge, the segment
            // is retried with a new node that joins the tree.
            foreach (var edge in initSegs.Edges)
            {
                int oldCount = curGraph.EdgeCount;
                AddGraphElement(edge.Source, edge.Target, null, curGraph);
                if (oldCount == curGraph.EdgeCount)
                {
                    InstructionNodeAbsolute curInstructNode = new InstructionNodeAbsolute(index);
                    // Swapping the ends makes edge.Target the moving end point and edge.Source the
                    // parent, so snapping now acts on the other end.
                    AddGraphElement(edge.Target, edge.Source, curInstructNode, curGraph);
                    instructTree.Nodes.Add(curInstructNode);
                    index++;
                }
            }

            _pars._minDist = oldMinDist;
            // The bound is reread each pass, so the nodes appended above are processed too, after
            // the tree's own nodes. A parent listed after its child is read with its Position from
            // before this pass.
            for (int i = 0; i < instructTree.Nodes.Count; i++)
            {
                bool flag = true;

                InstructionNodeAbsolute curInstructNode = instructTree.Nodes[i];

                InstructionNodeAbsolute parentInstructNode = instructTree.Nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == curInstructNode.ParentIndex);

                // make sure the initial node which has parentIndex of -1 pass, and for the other nodes the parentIndex is corresponding to Index
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode == null)
                {
                    // A child whose ParentIndex matches no node is skipped but left open; roots
                    // have ParentIndex -1.
                    continue;
                }
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed == true)
                {
                    // Closing propagates downward: a child of a closed parent is closed without
                    // growing.
                    curInstructNode.Closed = true;
                    continue;
                }
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed == false)
                {
                    Vector2d parentCenterPt = parentInstructNode.Position;

                    // limit the max number of children, e.g. generate the Tw pattern
                    int childCount = 0;

                    if (curGraph.ContainsVertex(parentCenterPt))
                    {
                        // The degree counts every edge at the parent's point, including the edge
                        // to its own parent.
                        childCount = curGraph.AdjacentDegree(parentCenterPt);
                    }

                    // Reaching MaxConnectivity closes the parent too, so its later children are
                    // closed by the rule above.
                    if (childCount >= parentInstructNode.MaxConnectivity)
                    {
                        parentInstructNode.Closed = true;
                        curInstructNode.Closed = true;
                        continue;
                    }
                    else
                    {
                        double largestAngle = 0.0;
                        double chosenAngle = 0.0;
                        //final is the ideal angle of the segment which is being grown
                        List<double> lstBuffAngle = new List<double>();
                        Vector2d curPt3 = new Vector2d();
                        // curPt3 is the reference from which angles are measured: a root uses its
                        // first neighbour, any other node uses its own parent's position.
                        if (parentInstructNode.ParentIndex == -1)
                        {
                            var lstAdjVertices = curGraph.GetNeighbors(parentCenterPt);
                            if (lstAdjVertices.Count == 0)
                            {
                                // A root with no edge at its point gives no reference, so the
                                // child is skipped and stays open.
                                continue;
                            }
                            curPt3 = lstAdjVertices[0];
                        }
                        else
                        {
                            //get the outside vector
                            InstructionNodeAbsolute parentNode = instructTree.Nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == parentInstructNode.ParentIndex);
                            //a point on the outside vector of current segment
                            curPt3 = parentNode.Position;
                        }

                        var lstAdjVertices1 = curGraph.GetNeighbors(parentCenterPt);
                        int n = lstAdjVertices1.Count;

                        // the one with only one adj is always the seed node
                        if (n == 1)
                        {
                            // With a single neighbour the whole circle is free, so the child
                            // continues straight away from curPt3.
                            chosenAngle = 180.0;
                        }
                        else
                        {
                            //Compute the angles between the current vector and other existing vectors
                            //only compute angle between two edges for once
                            for (int k = 1; k < n; k++)
                            {
                                Vector2d curPt4 = lstAdjVertices1[k];
                                //angle can only range from [0,180], if vector goes clock wise, multiplied by -1
                                double curAngle = GeoAlgorithms2D.AngleBetweenDegree(curPt3, curPt4, parentCenterPt);
                                // Negative (clockwise) angles are mapped onto 0..360, e.g. -90
                                // becomes 270, so all directions share one scale.
                                if (curAngle < 0)
                                {
                                    curAngle = 360 + curAngle;
                                }

                                lstBuffAngle.Add(curAngle);
                                if (curAngle > largestAngle)
                                {
                                    largestAngle = curAngle;
                                }
                            }
                            // Adding 0 and 360 and sorting turns the directions into the
                            // boundaries of the angular gaps around the parent.
                            lstBuffAngle.Add(0.0);
                            lstBuffAngle.Add(360.0);

                            lstBuffAngle.Sort((x, y) => x.CompareTo(y));

                            // The scan starts with the gap from 0 to the first direction and keeps
                            // the widest gap and its lower boundary. Example: directions 90 and
                            // 200 give [0, 90, 200, 360] and gaps 90, 110, 160, so the gap is 160
                            // with lower boundary 200.
                            double maxBuffAngle = lstBuffAngle[1];
                            int maxBuffIndex = 0;

                            for (int k = 2; k < lstBuffAngle.Count; k++)
                            {
                                //maximum buffer angle can not be the first one (0.0)
                                double curAngle = lstBuffAngle[k] - lstBuffAngle[k - 1];
                                if (maxBuffAngle < curAngle)
                                {
                                    maxBuffAngle = curAngle;
                                    maxBuffIndex = k - 1;
                                }
                            }

                            // A widest gap below _pars._minDist stops this child, which is then
                            // closed.
                            if (maxBuffAngle < _pars._minDist)
                            {
                                flag = false;
                            }
                            // A gap of 260 or more is replaced by a random multiple of 90.
                            // Example: 300 gives maxStep ceil(3.33) = 4, Divider 0..3, so a gap of
                            // 90, 180, 270 or 360; Divider is stored on the node, so later decodes
                            // reuse it.
                            if (maxBuffAngle >= 260)
                            {
                                int maxStep = Convert.ToInt16(Math.Ceiling(maxBuffAngle / 90.0) - 0.0);
                                if (curInstructNode.Divider == -1)
                                {
                                    curInstructNode.Divider = ChromosomeNetworkMulti.Rnd.Next(maxStep);
                                }
                                maxBuffAngle = 90 + curInstructNode.Divider * 90;
                            }
                            // The direction is the middle of the gap; in the example, 160 / 2 +
                            // 200 = 280.
                            chosenAngle = maxBuffAngle / 2.0 + lstBuffAngle[maxBuffIndex];
                        }

                        //if flag==true, create new element
                        if (flag == true)
                        {
                            // curPt3 is rotated about the parent by the chosen angle plus the
                            // node's own Angle offset, then VectorExtensions.Move with the node's
                            // Length gives the end point; the parent point is passed second, as
                            // the segment's start.
                            Vector2d curPt2 = GeoAlgorithms2D.RotatePoint(parentCenterPt, curPt3, GeoAlgorithms2D.DegreeToRadian(chosenAngle + curInstructNode.Angle));
                            curPt2 = VectorExtensions.Move(parentCenterPt, curPt2, curInstructNode.Length);
                            AddGraphElement(curPt2, parentCenterPt, curInstructNode, curGraph);
                        }
                        else
                        {
                            curInstructNode.Closed = true;
                            continue;
                        }
                    }
                }
            }

            QGraph = curGraph;
            Nodes = instructTree.Nodes;
        }

        /// <summary>
        /// add elements to the algorithm
        /// </summary>
        /// <param name="newPt"></param>
        /// <param name="parentPt"></param>
        /// <param name="curInstructNode"></param>
        /// <param name="curGraph"></param>
        /// <param name="isBorderEdge"></param>
        private void AddGraphElement(Vector2d newPt, Vector2d parentPt, InstructionNodeAbsolute curInstructNode, UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> curGraph,
            bool isBorderEdge = false)
        {
            // flag becomes false only when the third snap picks a full vertex or the parent
            // itself, or a custom function rejects. splitEdge and toSplitEdge name an edge to
            // split at newPt and are overwritten by each later crossing test.
            bool flag = true;
            bool splitEdge = false;
            Line2D toSplitEdge = null;
            Vector2d intsectPt, snappedPt;
            //deal with paraent pt
            if (!curGraph.ContainsVertex(parentPt))
            {
                // A parent point not yet in the graph is moved onto the nearest edge within
                // _pars._minDist, and that edge is split there, so the segment starts on the
                // network rather than next to it.
                var curEdgeList = curGraph.Edges.ToArray();

                // filter the crossings
                List<Line2D> tmpCurEdgeList = new List<Line2D>();
                foreach (UndirectedEdge<Vector2d> curEdge in curEdgeList)
                {
                    tmpCurEdgeList.Add(new Line2D(curEdge.Source, curEdge.Target));
                }

                double dist;

                //test the nearest segment to it
                Line2D nearestSeg = GeoAlgorithms2D.NearestLineToPoint(tmpCurEdgeList.ToArray(), parentPt, out dist);

                if (dist < _pars._minDist && nearestSeg != null)
                {
                    // proPt is Line2D.Intersect's point on nearestSeg for parentPt; the segment
                    // from there to newPt is then checked, and newPt is pulled back to its nearest
                    // crossing.
                    var proPt = nearestSeg.Intersect(parentPt);

                    parentPt = proPt;
                    splitEdge = true;
                    toSplitEdge = nearestSeg;
                    Line2D edge_CrossedWith_parentNew = null;
                    bool isSplitedCrossedEdge = false;
                    Line2D edgeParentNew = new Line2D(parentPt, newPt);

                    // split a crossed seg and cross the spliting seg simultaneously
                    // no interseciton test is implemented for the out of boundary & minlength cases, especial for the multi crossing cases
                    if (IntersectionTest(curGraph, edgeParentNew, out edge_CrossedWith_parentNew, out isSplitedCrossedEdge, out snappedPt))
                    {
                        newPt = snappedPt;
                    }
                    if (isSplitedCrossedEdge)
                    {
                        toSplitEdge = edge_CrossedWith_parentNew;
                    }
                    // The street under the snapped start point is split there, so the start
                    // vertex joins it.
                    if (curGraph.AddVertex(parentPt))
                    {
                        // nearestSeg was built from Source and Target, so this match finds its
                        // edge, which is replaced by two edges meeting at parentPt.
                        var oldEdge = curEdgeList.FirstOrDefault(x => x.Source == nearestSeg.Start && x.Target == nearestSeg.End);
                        if (oldEdge != null)
                        {
                            curGraph.RemoveEdge(oldEdge);
                            curGraph.AddEdge(new UndirectedEdge<Vector2d>(nearestSeg.Start, parentPt));
                            curGraph.AddEdge(new UndirectedEdge<Vector2d>(nearestSeg.End, parentPt));
                        }
                    }
                }
                // Adds the parent point unchanged when no edge was near enough; does nothing if it
                // was added above.
                curGraph.AddVertex(parentPt);
            }

            //if there is constraint custom function, run custom function
            if (_cusomFunctions != null && _cusomFunctions.Count > 0 && !isBorderEdge)
            {
                // Skipped for border edges; each function receives the parent and the current end
                // point, so later functions see earlier results.
                foreach (var curFunc in _cusomFunctions)
                {
                    newPt = curFunc(parentPt, newPt);
                }

                // Custom functions signal rejection by returning the point (-1.1111, -1.1111). The
                // segment is then dropped and the instruction node closed.
                if (newPt.X == -1.1111 && newPt.Y == -1.1111)
                {
                    flag = false;
                    if (curInstructNode != null) { curInstructNode.Closed = true; }
                    return;
                }
            }

            //first deal with crossing segments
            Line2D newEdge = new Line2D(parentPt, newPt);
            // Always reassigns toSplitEdge and splitEdge: with no crossing they become null and
            // false, replacing what the parent snap set. With a crossing the segment is cut back
            // to the crossing nearest parentPt.
            if (IntersectionTest(curGraph, newEdge, out toSplitEdge, out splitEdge, out intsectPt))
            {
                newPt = intsectPt;
            }

            //if not bundle to the existing network
            var tmpEdges = curGraph.Edges.ToArray();

            // filter the crossings
            List<Line2D> tmpCurEdgeList1 = new List<Line2D>();
            foreach (UndirectedEdge<Vector2d> curEdge in tmpEdges)
            {
                tmpCurEdgeList1.Add(new Line2D(curEdge.Source, curEdge.Target));
            }

            // snap new pt to the nearest vertex/segment
            bool snappedToClosedLine = false;
            // Up to six rounds: an end point within _pars._minDist of a segment but not on it
            // (dist > 0) is projected onto that segment, which is marked for splitting, and the
            // segment from the parent is rechecked for crossings. A projection or crossing outside
            // _outerBorder ends the loop without moving newPt.
            for (int attempt = 0; !snappedToClosedLine && attempt <= 5; attempt++)
            {
                double dist;
                Line2D nearestSeg1 = GeoAlgorithms2D.NearestLineToPoint(tmpCurEdgeList1.ToArray(), newPt, out dist);

                if (dist > 0 && dist < _pars._minDist)
                {
                    //if seg is close point
                    if (nearestSeg1 != null && _outerBorder != null)
                    {
                        var proPt = nearestSeg1.Intersect(newPt);
                        if (_outerBorder.ContainsPoint(proPt))
                        {
                            newPt = proPt;
                        }
                        else
                        {
                            snappedToClosedLine = true;
                        }

                        splitEdge = true;
                        toSplitEdge = nearestSeg1;
                        Line2D edge_CrossedWith_parentNew = null;
                        bool isSplitedCrossedEdge = false;
                        // compute the intersected point of the first intersected segment
                        // !this intersection point might change the old intersection point
                        Line2D edgeParentNew = new Line2D(parentPt, newPt);

                        // split a crossed seg and cross the spliting seg simultaneously
                        // no interseciton test is implemented for the out of boundary & minlength cases, especial for the multi crossing cases
                        if (IntersectionTest(curGraph, edgeParentNew, out edge_CrossedWith_parentNew, out isSplitedCrossedEdge, out snappedPt))
                        {
                            if (_outerBorder.ContainsPoint(snappedPt))
                            {
                                newPt = snappedPt;
                            }
                            else
                            {
                                snappedToClosedLine = true;
                            }
                        }
                        if (isSplitedCrossedEdge)
                        {
                            toSplitEdge = edge_CrossedWith_parentNew;
                        }
                    }
                }
                else
                {
                    snappedToClosedLine = true;
                }
            }

            // snap new pt to the nearest vertex):
            bool snappedOnClosedVertex = false;
            // Second snap: the vertex that NearestPointToLine finds for the segment replaces newPt
            // when within _pars._minDist and inside _outerBorder. splitEdge is cleared, since the
            // end now lands on a vertex, unless the following crossing test finds one. On the
            // first round newEdge is still the segment built before the snaps above.
            for (int attempt = 0; !snappedOnClosedVertex && attempt <= 5; attempt++)
            {
                double dist;
                Vector2d nearestVertex = GeoAlgorithms2D.NearestPointToLine(curGraph.Vertices.ToArray(), newEdge, parentPt, out dist);
                if (dist > 0 && dist < _pars._minDist)
                {
                    if (_outerBorder != null)
                    {

                        if (_outerBorder.ContainsPoint(nearestVertex))
                        {
                            newPt = nearestVertex;
                        }
                        else
                        {
                            snappedOnClosedVertex = true;
                        }

                        splitEdge = false;
                        newEdge = new Line2D(parentPt, newPt);

                        // after connect the line to the closestVertex, another line cross might be predicted
                        if (IntersectionTest(curGraph, newEdge, out toSplitEdge, out splitEdge, out intsectPt))
                        {
                            if (_outerBorder.ContainsPoint(intsectPt))
                            {
                                newPt = intsectPt;

                            }
                            else
                            {
                                snappedOnClosedVertex = true;
                            }
						}
                    }
                }
                else
                {
                    snappedOnClosedVertex = true;
                }
            }

            // snap new pt to the nearest vertex):
            snappedOnClosedVertex = false;
            // Third snap: the vertex nearest to newPt itself, with the same bounds and crossing
            // recheck as the second.
            for (int attempt = 0; !snappedOnClosedVertex && attempt <= 5; attempt++)
            {
                double dist;
                Vector2d nearestNeighbor = GeoAlgorithms2D.NearestNeighbour(curGraph.Vertices.ToArray(), newPt);
                dist = GeoAlgorithms2D.DistancePoints(nearestNeighbor, newPt);

                if (dist > 0 && dist < _pars._minDist)
                {
                    if (_outerBorder != null)
                    {
                        //whether this edge is valid
                        //the degree of the nearestvertex could exceed the max child
                        if (curGraph.AdjacentDegree(nearestNeighbor) >= ControlParameters.MaxChilds | nearestNeighbor == parentPt)
                        {
                            flag = false;
                        }

                        if (_outerBorder.ContainsPoint(nearestNeighbor))
                        {
                            newPt = nearestNeighbor;
                        }
                        else
                        {
                            snappedOnClosedVertex = true;
                        }

                        //check crossing again after snapping
                        splitEdge = false;
                        newEdge = new Line2D(parentPt, newPt);
                        if (IntersectionTest(curGraph, newEdge, out toSplitEdge, out splitEdge, out intsectPt))
                        {
                            if (_outerBorder.ContainsPoint(intsectPt))
                            {
                                newPt = intsectPt;
                            }
                            else
                            {
                                snappedOnClosedVertex = true;
                            }
						}
                    }
                }
                else
                {
                    snappedOnClosedVertex = true;
                }
            }

            // after the snapping of two modified points, another double check phase:
            if (flag | splitEdge)
            {
                if (isBorderEdge && curInstructNode != null)
                {
                    curInstructNode.Closed = true;
                }

                bool outsideGeoBorder = false;
                // test if there is case that after snapping to the vertex, the line is beyond border:
                if (_outerBorder != null)
                {
                    // An end point outside _outerBorder is clipped to the inner border: the
                    // segment is intersected with each _border edge and newPt moves to the
                    // crossing, the last crossing edge in order winning. With no crossing the
                    // segment is dropped. The node is closed either way, so nothing grows past the
                    // border.
                    if (!_outerBorder.ContainsPoint(newPt))
                    {
                        outsideGeoBorder = true;
                        for (int k = 0; k < _border.Edges.Count; k++)
                        {
                            Line2D outBorderSeg = _border.Edges[k];
                            Vector2d tmpIntPt = new Vector2d();

                            bool intersectBoder, intersected;
                            Vector2d intsectPt1, intsectPt2;

                            GeoAlgorithms2D.LineIntersection(outBorderSeg.Start, outBorderSeg.End, parentPt, newPt, out intersectBoder, out intersected, out intsectPt1, out intsectPt2, out tmpIntPt);
                            // check if the tmpNewEdge intersects with this boder
                            if (intersected)
                            {
                                outsideGeoBorder = false;
                                newPt = intsectPt1;
                            }
                        }
                        if (curInstructNode != null)
                        {
                            curInstructNode.Closed = true;
                        }
                    }
                }
                //connect this edge
                if (!outsideGeoBorder)
                {
                    UndirectedEdge<Vector2d> tmpEdge = new UndirectedEdge<Vector2d>(parentPt, newPt);
                    //check if there is a same edge existing between two points
                    var tmpCurEdge = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == parentPt);
                    //add edge
                    if (curGraph.ContainsVertex(newPt) && curGraph.ContainsVertex(parentPt))
                    {
                        if (tmpCurEdge == null)
                        {
                            curGraph.AddEdge(tmpEdge);
                            if (curInstructNode != null)
                            {
                                // Dictionary.Add expects the node to have no entry in _nodeEdgeMap
                                // yet.
                                _nodeEdgeMap.Add(curInstructNode, tmpEdge);
                            }
                        }
                    }
                    else
                    {
                        if (tmpCurEdge == null)
                        {
                            //add edge
                            curGraph.AddVerticesAndEdge(tmpEdge);
                            if (curInstructNode != null)
                            {
                                curInstructNode.Position = newPt;
                                _nodeEdgeMap.Add(curInstructNode, tmpEdge);
                            }
                        }

                        // The edge toSplitEdge is replaced by Start-newPt and End-newPt; e.g.
                        // splitting (0,0)-(10,0) at (4,0) gives halves of length 4 and 6.
                        if (splitEdge == true)
                        {
                            Vector2d existVertiA = toSplitEdge.Start;
                            Vector2d existVertiB = toSplitEdge.End;

                            var tmpEdgeA = new UndirectedEdge<Vector2d>(existVertiA, newPt);
                            var testEdgeA = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == existVertiA);

                            var tmpEdgeB = new UndirectedEdge<Vector2d>(existVertiB, newPt);
                            var testEdgeB = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == existVertiB);

                            //deal with A
                            if (testEdgeA == null)
                            {
                                //add tmp edge
                                curGraph.AddEdge(tmpEdgeA);

                                if (curInstructNode != null)
                                {
                                    curInstructNode.Position = newPt;
                                    // The node is moved to the half toward Start, replacing the
                                    // parent-to-newPt edge recorded above, and its Length becomes
                                    // that half's length.
                                    curInstructNode.Length = (float)GeoAlgorithms2D.DistancePoints(tmpEdgeA.Source, tmpEdgeA.Target);
                                    if (!_nodeEdgeMap.ContainsKey(curInstructNode))
                                    {
                                        _nodeEdgeMap.Add(curInstructNode, tmpEdgeA);
                                    }
                                    else
                                    {
                                        _nodeEdgeMap[curInstructNode] = tmpEdgeA;
                                    }
                                }
                            }
                            //deal with B
                            if (testEdgeB == null)
                            {
                                curGraph.AddEdge(tmpEdgeB);

                                if (curInstructNode != null)
                                {
                                    // The End half gets an extra node indexed by the current
                                    // vertex count, whose Angle is the angle at newPt between the
                                    // two halves plus the current node's Angle; it is recorded
                                    // only in _nodeEdgeMap.
                                    InstructionNodeAbsolute tmpInstructNodeB = new InstructionNodeAbsolute(curGraph.VertexCount);
                                    tmpInstructNodeB.Parent = curInstructNode;
                                    tmpInstructNodeB.ParentIndex = curInstructNode.Index;
                                    tmpInstructNodeB.Position = newPt;
                                    tmpInstructNodeB.Length = (float)GeoAlgorithms2D.DistancePoints(tmpEdgeB.Source, tmpEdgeB.Target);
                                    tmpInstructNodeB.Angle = (float)GeoAlgorithms2D.AngleBetweenDegree(existVertiA, existVertiB, newPt) + curInstructNode.Angle;
                                    _nodeEdgeMap.Add(tmpInstructNodeB, tmpEdgeB);
                                }
                            }

                            //remove the split edge
                            if (curGraph.ContainsVertex(toSplitEdge.Start) && curGraph.ContainsVertex(toSplitEdge.End))
                            {
                                // The original edge is removed in whichever orientation it is
                                // stored, so only the two halves remain.
                                var tmpEdgeSp = curGraph.Edges.ToList().Find(x => x.Source == toSplitEdge.Start && x.Target == toSplitEdge.End);
                                if (curGraph.ContainsEdge(tmpEdgeSp))
                                {
                                    curGraph.RemoveEdge(tmpEdgeSp);
                                }

                                tmpEdgeSp = curGraph.Edges.ToList().Find(x => x.Source == toSplitEdge.End & x.Target == toSplitEdge.Start);
                                if (tmpEdgeSp != null)
                                {
                                    if (curGraph.ContainsEdge(tmpEdgeSp))
                                    {
                                        curGraph.RemoveEdge(tmpEdgeSp);
                                    }
                                }
                            }
                        }

                    }

                    //refresh the new pt
                    if (curInstructNode != null)
                    {
                        // Position ends at the final end point, which children of this node use as
                        // their parent point.
                        curInstructNode.Position = newPt;
                    }
                }
                else
                {
                    if (curInstructNode != null)
                    {
                        curInstructNode.Closed = true;
                    }
                    return;
                }

            }
            else
            {
                // Reached when the third snap rejected its vertex and no split remains; the
                // segment is dropped and the node closed.
                if (curInstructNode != null)
                {
                    curInstructNode.Closed = true;
                }
            }

        }

        /// <summary>
        /// This tests for intersections with the entire graph
        /// </summary>
        /// <param name="qGraph"></param>
        /// <param name="testLine"></param>
        /// <param name="toSplitEdge"></param>
        /// <param name="splitEdge"></param>
        /// <param name="intersectionPt"></param>
        /// <returns></returns>
        public bool IntersectionTest(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> qGraph, Line2D testLine, out Line2D toSplitEdge, out bool splitEdge, out Vector2d intersectionPt)
        {
            // Returns true when testLine crosses any graph edge, giving the crossing nearest
            // testLine.Start and the crossed edge; otherwise toSplitEdge is null, splitEdge false
            // and the point (0,0).
            bool intersects = false;
            toSplitEdge = null;
            splitEdge = false;
            intersectionPt = new Vector2d();

            var tmpEdges = qGraph.Edges.ToArray();

            // filter the crossings
            List<Line2D> tmpCurEdgeList = new List<Line2D>();
            foreach (UndirectedEdge<Vector2d> curEdge in tmpEdges)
            {
                tmpCurEdgeList.Add(new Line2D(curEdge.Source, curEdge.Target));
            }

            List<Line2D> tempEdges = new List<Line2D>();
            // IntersectLines returns the crossing points and fills tempEdges, which is read at the
            // same index as each point.
            var tmpCrossLines = GeoAlgorithms2D.IntersectLines(testLine, tmpCurEdgeList.ToArray(), tempEdges);

            double minDist = double.MaxValue;
            Vector2d intsectPt = new Vector2d();

            // find a minimal dist arcoss all lines
            if (tmpCrossLines.Count > 1)
            {
                // Example: with start (0,0) and crossings at (7,0) and (3,0), the crossing at
                // distance 3 and its edge are chosen.
                for (int i = 0; i < tmpCrossLines.Count; i++)
                {
                    var curPt = tmpCrossLines[i];
                    double tmpDist = GeoAlgorithms2D.DistancePoints(testLine.Start, curPt);
                    if (minDist > tmpDist)
                    {
                        minDist = tmpDist;
                        intsectPt = curPt;
                        toSplitEdge = tempEdges[i];
                    }
                }
                intersects = true;
                splitEdge = true;
                intersectionPt = intsectPt;
            }
            else if (tmpCrossLines.Count == 1)
            {
                intsectPt = tmpCrossLines[0];
                toSplitEdge = tempEdges[0];
                intersects = true;
                splitEdge = true;
                intersectionPt = intsectPt;
            }

            return intersects;
        }
    }
}
