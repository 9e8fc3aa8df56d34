/*
 * Grows street networks as planar graphs. Each step takes an existing vertex, picks a direction
 * inside the widest angular gap between its streets and places a segment of a given length. The
 * segment's end is then snapped onto nearby vertices or edges within a minimum distance, clipped
 * at crossings and borders, and optionally rejected on steep terrain. Instruction-tree growth
 * works either on a QuickGraph graph that ends up in QGraph or on the Tektosyne Subdivision in
 * Graph, whose vertices carry growth DataNodes in _refNodes keyed by exact point. Later cleanup
 * passes merge close points and pull junctions onto nearby lines. Limits such as
 * ControlParameters.MaxChilds and MaxSlope are static and shared by every instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Tektosyne.Geometry;
using Subdivision = Tektosyne.Geometry.Subdivision;
using OpenTK;
using ZalmeVan.Geometry;
using ZalmeVan.Evaluation;

namespace OptimizationGH
{
    [Serializable]
    public class StreetPattern
    {
        /// <summary>
        /// Subdivision form of the network, used by GrowStreetPatternSubdiv,
        /// GrowStreetPatternBasic, ConnectNew and the Subdiv cleanup passes. Several of these
        /// replace it with a freshly built Subdivision rather than editing it in place, so a
        /// reference to it taken before such a call may no longer be the current graph afterwards.
        /// </summary>
        public Tektosyne.Geometry.Subdivision Graph
        { get; set; }
        /// <summary>
        /// QuickGraph form of the network. GrowStreetPatternNew and GrowStreetPatternWithParcels
        /// set it to their working graph, SubdivisionToQGraph rebuilds it from Graph, and the
        /// cleanup helpers without the Subdiv suffix edit it in place. It stays null until one of
        /// these setters runs, and those helpers read it without a null check.
        /// </summary>
        public QuickGraph.UndirectedGraph<Vector2d, QuickGraph.UndirectedEdge<Vector2d>> QGraph
        { get; set; }


        /// <summary>
        /// These two flags decide how GrowStreetPatternBasic turns the stored AngleToGrow into a
        /// direction. The R flag is checked first, so when both are set the L flag has no effect.
        /// </summary>
        private bool _rotSymmetryL;
        private bool _rotSymmetryR;

        /// <summary>
        /// Inner boundary polygon. AddGraphElements refuses any end point outside it,
        /// AddGraphElement clips segments that leave the outer border against its edges, and the
        /// QuickGraph growth methods seed their working graph with its edges.
        /// </summary>
        private Poly2D _border;
        /// <summary>
        /// Outer tolerance polygon; snapped points are only taken if they lie inside it. When not
        /// given it is a copy of _border offset by 1, and when _border is null it stays null, which
        /// turns off the snapping effects and the outer-border clip in AddGraphElement.
        /// </summary>
        private Poly2D _outerBorder;

        /// <summary>
        /// Snap radius: new end points, start points and cleanup candidates closer than this to an
        /// existing vertex or edge are merged onto it. The cleanup passes for points near lines use
        /// _minDist - 1 instead, so with 10 they only act below 9.
        /// </summary>
        private double _minDist = ControlParameters.MinDistance;
        /// <summary>
        /// Smallest angular gap, in degrees, between existing streets at a vertex that a new street
        /// may be placed into; a widest gap narrower than this stops growth at that vertex.
        /// </summary>
        private double _minAngle = 80;

        /// <summary>
        /// Per-vertex growth data for the Subdivision form, keyed by exact coordinates. Any code
        /// that moves or merges a vertex must re-key its entry, because GrowStreetPatternSubdiv and
        /// GrowStreetPatternBasic stop when the growing vertex has no entry, and SetNextDataNode
        /// reads the parent's entry.
        /// </summary>
        private Dictionary<PointD, DataNode> _refNodes;

        /// <summary>
        /// Height samples on a regular grid, read as [row, column] with rows along Y and columns
        /// along X. The spacing is taken from samples [0,0] and [1,1], so at least a 2 by 2 grid is
        /// needed.
        /// </summary>
        private Vector3d[,] _topoPoints;

        /// <summary>
        /// Functions applied in list order to each non-border segment in AddGraphElement. Each
        /// receives the start point and the current end point and returns a new end point; an end
        /// of (-1.1111, -1.1111) after all of them rejects the segment.
        /// </summary>
        private List<Func<Vector2d,Vector2d,Vector2d>> _cusomFunctions;

        /// <summary>
        /// Full setup. mE and maxHighDiff are written into the static ControlParameters.MaxChilds
        /// and MaxSlope, so they change the limits for every StreetPattern, not only this one;
        /// leaving maxHighDiff at int.MaxValue turns the slope check off. mD and mA become the snap
        /// radius and minimum gap angle, and rSL and rSR the symmetry switches.
        /// </summary>
        public StreetPattern(int mE, int rA, double mD, double mA, int maxL, int minL, bool rSL, bool rSR, Poly2D bord, Poly2D outerBorder = null, int maxHighDiff = int.MaxValue, Vector3d[,] topoPoints = null, List<Func<Vector2d, Vector2d, Vector2d>> customFunctions = null)
        {
            ControlParameters.MaxChilds = mE;
            _minDist = mD;
            _minAngle = mA;
            _rotSymmetryL = rSL;
            _rotSymmetryR = rSR;
            // Both borders are only set when bord is given; an outerBorder passed together with a
            // null bord is ignored, and _outerBorder then stays null.
            if (bord != null)
            {
                _border = bord;
                if(outerBorder != null)
                {
                    _outerBorder = outerBorder;
                }
                else
                {
                    _outerBorder = _border.Clone();
                    _outerBorder.Offset(1);
                }
            }
            // Starts empty; GrowStreetPatternSubdiv and AddEdge fill it, and the rebuild steps
            // replace it.
            this.Graph = new Tektosyne.Geometry.Subdivision();

            _refNodes = new Dictionary<PointD, DataNode>();

            _topoPoints = topoPoints;

            ControlParameters.MaxSlope = maxHighDiff;

            _cusomFunctions = customFunctions;
        }

        /// <summary>
        /// Lighter setup that only sets borders, terrain and custom functions. _minDist keeps its
        /// initializer value from ControlParameters.MinDistance, _minAngle stays 80, and the static
        /// MaxChilds and MaxSlope are left as they are, so a slope check for this instance only
        /// runs if something else has lowered MaxSlope.
        /// </summary>
        public StreetPattern(Poly2D bord, Poly2D outerBorder = null, Vector3d[,] topoPoints = null, List<Func<Vector2d, Vector2d, Vector2d>> customFunctions = null)
        {
            if (bord != null)
            {
                _border = bord;
                if (outerBorder != null)
                {
                    _outerBorder = outerBorder;
                }
                else
                {
                    _outerBorder = _border.Clone();
                    _outerBorder.Offset(1);
                }
            }

            Graph = new Subdivision();

            _refNodes = new Dictionary<PointD, DataNode>();

            _topoPoints = topoPoints;

            _cusomFunctions = customFunctions;
        }



        /// <summary>
        /// Rebuilds QGraph from the current Subdivision: each line of Graph becomes one undirected
        /// edge, and AddVerticesAndEdge adds any end point not yet present, so lines with exactly
        /// equal end points share a vertex. Earlier QGraph content is discarded because a new graph
        /// is created first.
        /// </summary>
        public void SubdivisionToQGraph()
        {
            QGraph = new QuickGraph.UndirectedGraph<Vector2d, QuickGraph.UndirectedEdge<Vector2d>>();
            var tempLines = Graph.ToLines();
            for (int i = 0; i < tempLines.Count(); i++)
            {
                var newEdge = new QuickGraph.UndirectedEdge<Vector2d>
                    (tempLines[i].Start.ToVector2D(), tempLines[i].End.ToVector2D());
                QGraph.AddVerticesAndEdge(newEdge);
            }
        }

        #region Grow Fractal new

        /// <summary>
        /// Grows a pattern of streets from an instructionTree.
        /// </summary>
        /// <param name="instructTree">An instruction tree.</param>
        public void GrowStreetPatternNew(ChromosomeNetworkMulti instructTree, QuickGraph.UndirectedGraph<Vector2d,QuickGraph.UndirectedEdge<Vector2d>> iniStreets)
        {
            // A null node list means there is nothing to grow, and QGraph is left as it was.
            if (instructTree.Nodes == null)
            {
                return;
            }
            // The working graph is built with parallel edges disallowed; it is assigned to QGraph
            // once growth ends.
            var localGraph = new QuickGraph.UndirectedGraph<Vector2d, QuickGraph.UndirectedEdge<Vector2d>>(false);

            // Every node starts open again, so the same tree can be grown repeatedly; Closed is
            // set during the pass to stop a node and, through the parent check, its descendants.
            foreach (InstructionNodeAbsolute n in instructTree.Nodes)
            {
                n.Closed = false;
            }

            // The snap radius is lowered to 1 while seeding, so border and initial street points
            // are only merged when almost coincident; the original radius is restored before
            // growth starts.
            var tempMin = _minDist;
            _minDist = 1;
            //Add border to local graph
            if(_border != null)
            {
                // Each border edge goes through AddGraphElement with its End as the start point
                // and isBorderEdge set, which skips the custom functions and the slope check.
                foreach (var ege in _border.Edges)
                {
                    var newEdge = new QuickGraph.UndirectedEdge<Vector2d>(ege.Start, ege.End);
                    AddGraphElement(ege.Start, ege.End, null, localGraph, true);
                }
            }
            
            foreach (var edgeStreet in iniStreets.Edges)
            {
                // If the edge count does not rise, the street is tried once more with its ends
                // swapped, since AddGraphElement treats the second point as the anchor and the
                // first as the end that may be snapped, clipped or dropped.
                int oldCount = localGraph.EdgeCount;
                AddGraphElement(edgeStreet.Source, edgeStreet.Target, null, localGraph,false);
                if (oldCount == localGraph.EdgeCount)
                {
                    AddGraphElement(edgeStreet.Target, edgeStreet.Source, null, localGraph,false);
                }
            }
            _minDist = tempMin;

            // Nodes are processed in list order, and a child reads its parent's Position, which
            // AddGraphElement moves to where the parent's segment really ended. A parent must
            // therefore come before its children in the list for them to start from its final
            // point. Nodes with a negative ParentIndex pass through both branches without growing.
            for (int i = 0; i < instructTree.Nodes.Count; i++)
            {
                bool generateStreetElement = true;
                InstructionNodeAbsolute curInstructNode = instructTree.Nodes[i];

                InstructionNodeAbsolute parentInstructNode = instructTree.Nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == curInstructNode.ParentIndex); //find the current parent (the node will be updated by the instructNode on the last change)
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode == null) { continue; } //certain nodes can have been removed by the simulation

                // A closed parent closes the child, and because children come after parents this
                // closes whole branches in a single pass.
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed == true) //check if the parent has been closed
                {
                    curInstructNode.Closed = true;
                }
                else if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed == false)
                {
                    Vector2d parentPt = parentInstructNode.Position;

                    // Degree of the parent's point in the working graph; a point not yet in the
                    // graph counts as 0, so a fresh parent never trips the MaxConnectivity check.
                    int curParentConnectivity = 0;
                    if (localGraph.ContainsVertex(parentPt))
                    {
                        curParentConnectivity = localGraph.AdjacentDegree(parentPt);
                    }
                    // When the parent already has MaxConnectivity streets it is closed together
                    // with this child, so later siblings are closed at the closed-parent check
                    // instead.
                    if (curParentConnectivity >= parentInstructNode.MaxConnectivity)
                    {
                        parentInstructNode.Closed = true;
                        curInstructNode.Closed = true;
                    }
                    else
                    {
                        double deltaAngle = 0;
                        double dirToAngle = 0;

                        List<double> nbAngleList = new List<double>();
                        // Reference point from which the neighbour angles are measured and which
                        // is rotated to place the new street.
                        Vector2d parentPtParent = new Vector2d();
                        // A root parent has no grandparent, so its first neighbour in the graph
                        // serves as the reference; a root with no neighbours is skipped without
                        // closing this node, so it is tried again on the next call.
                        if (parentInstructNode.ParentIndex == -1)
                        {
                            var parentptNb = localGraph.GetNeighbors(parentPt);
                            if (parentptNb.Count == 0) { continue; }
                            parentPtParent = parentptNb[0];
                        }
                        else
                        {
                            // Otherwise the grandparent's position is the reference. This Find
                            // returns null, and reading Position then throws, if that node is no
                            // longer in the list.
                            parentPtParent = instructTree.Nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == parentInstructNode.ParentIndex).Position;
                        }


                        // Neighbours of the parent; the angle loop starts at index 1, so the
                        // neighbour at index 0 is left out of the angle list.
                        var grandNbList = localGraph.GetNeighbors(parentPt);
                        int nbCount = grandNbList.Count;

                        // With a single neighbour the new street is placed 180 degrees from the
                        // reference, continuing straight on.
                        if (nbCount == 1)
                        {
                            dirToAngle = 180;
                        }
                        else
                        {
                            // Each other neighbour's angle around parentPt from the reference is
                            // converted to degrees and moved into the range 0 to 360, e.g. -90
                            // becomes 270.
                            for (int j = 1; j < nbCount; j++)
                            {
                                Vector2d tempPt = grandNbList[j];

                                double tempAngle = GeoAlgorithms2D.AngleBetween(parentPtParent, tempPt, parentPt);
                                tempAngle = 180 / Math.PI * tempAngle;
                                if (tempAngle < 0)
                                {
                                    tempAngle = 360 + tempAngle;
                                }
                                nbAngleList.Add(tempAngle);

                                if (tempAngle > deltaAngle)
                                {
                                    deltaAngle = tempAngle;
                                }
                            }
                            // 0 and 360 bound the circle, so the gap before the first neighbour
                            // and the gap after the last are measured as well.
                            nbAngleList.Add(0);
                            nbAngleList.Add(360);

                            nbAngleList.Sort(delegate (double y, double x) { return y.CompareTo(x); });

                            // Finds the widest gap between consecutive sorted angles; dir is the
                            // index of its lower bound. For neighbours at 90 and 200 the list is
                            // 0, 90, 200, 360: the gaps are 90, 110 and 160, so maxSpace ends at
                            // 160 and dir at 2, the 200 entry.
                            var maxSpace = nbAngleList[1];
                            int dir = 0;
                            for (int j = 2; j < nbAngleList.Count; j++)
                            {
                                double space = nbAngleList[j] - nbAngleList[j - 1];

                                if (maxSpace < space)
                                {
                                    maxSpace = space;
                                    dir = j - 1;
                                }
                            }
                            // A widest gap below _minAngle leaves no room for a street, so the
                            // node is closed instead of growing.
                            if (maxSpace < _minAngle)
                            {
                                generateStreetElement = false;
                            }
                            // Gaps of 260 degrees or more are replaced by a multiple of 90. For a
                            // gap of 300, mult is 4, Divider is drawn from 0 to 3 and maxSpace
                            // becomes 90, 180, 270 or 360. Divider is drawn only while it is -1,
                            // so later growths of the same node keep the same choice.
                            if (maxSpace >= 260)
                            {
                                Int16 mult = Convert.ToInt16(Math.Ceiling(maxSpace / 90) - 0);
                                if (curInstructNode.Divider == -1)
                                {
                                    curInstructNode.Divider = ChromosomeNetworkMulti.Rnd.Next(mult);
                                }
                                maxSpace = 90 + (curInstructNode.Divider * 90);
                            }
                            // The new direction bisects the chosen span from its lower bound: with
                            // maxSpace 160 and lower bound 200 it is 280 degrees from the
                            // reference.
                            dirToAngle = (maxSpace / 2) + nbAngleList[dir];
                        }
                        if (generateStreetElement)
                        {
                            // The node's own Angle is added as an offset to the bisector, the
                            // total is converted to radians and passed to RotatePoint with
                            // parentPt and the reference; Move then uses the node's Length to
                            // place the proposed end.
                            Vector2d nextIntersectDir = GeoAlgorithms2D.RotatePoint(parentPt, parentPtParent, GeoAlgorithms2D.DegreeToRadian(dirToAngle + curInstructNode.Angle));
                            nextIntersectDir = VectorExtensions.Move(parentPt, nextIntersectDir, curInstructNode.Length);
                            // AddGraphElement may snap, clip or reject the end; on success it
                            // writes the final end into this node's Position, which this node's
                            // children use as their parent point.
                            AddGraphElement(nextIntersectDir, parentPt, curInstructNode,localGraph);
                        }
                        else
                        {
                            curInstructNode.Closed = true;
                        }
                    }
                }
            }
            // The working graph becomes QGraph before the crossing scan that follows.
            QGraph = localGraph;

            // Clean up new graph, remove intersecting streets
            var localEdges = localGraph.Edges.ToList();
            List<Line2D> tempEdges = new List<Line2D>();
            foreach (var edge in localEdges)
            {
                tempEdges.Add(new Line2D(edge.Source, edge.Target));
            }
            for (int e = 0; e < localEdges.Count; e++)
            {
                var testEdge = localEdges[e];
                bool removeEdge = false;

                var insertPts = GeoAlgorithms2D.IntersectLines(new Line2D(testEdge.Source, testEdge.Target), tempEdges.ToArray(), null);
                if (insertPts.Count != 0)
                {
                    removeEdge = true;
                }
                if(!localGraph.ContainsVertex(testEdge.Source) | !localGraph.ContainsVertex(testEdge.Target))
                {
                    removeEdge = true;
                }

                var tempSameEdge = localGraph.Edges.ToList().Find(x => x.Source == testEdge.Target && x.Target == testEdge.Source);
                if (tempSameEdge != null)
                {
                    removeEdge = true;
                }
            }
        }

        /// <summary>
        /// Grows a pattern of streets from an instructionTree.
        /// </summary>
        /// <param name="instructTree">An instruction tree for a street pattern.</param>
        public void GrowStreetPatternWithParcels(ChromosomeNetworkMulti instructTree, QuickGraph.UndirectedGraph<Vector2d, QuickGraph.UndirectedEdge<Vector2d>> iniStreets)
        {
            // Same growth steps as GrowStreetPatternNew, except that a null node list is not
            // checked for here and would throw at the reset loop.
            var localGraph = new QuickGraph.UndirectedGraph<Vector2d, QuickGraph.UndirectedEdge<Vector2d>>(false);

            foreach (InstructionNodeAbsolute n in instructTree.Nodes)
            {
                n.Closed = false;
            }

            var tempMin = _minDist;
            // As in GrowStreetPatternNew, border and initial streets are seeded with a snap radius
            // of 1, and the configured radius is restored before the instruction nodes grow.
            _minDist = 1;
            //Add border to local graph
            if (_border != null)
            {
                foreach (var ege in _border.Edges)
                {
                    var newEdge = new QuickGraph.UndirectedEdge<Vector2d>(ege.Start, ege.End);
                    AddGraphElement(ege.Start, ege.End, null, localGraph, true);
                }
            }

            foreach (var edgeStreet in iniStreets.Edges)
            {
                int oldCount = localGraph.EdgeCount;
                AddGraphElement(edgeStreet.Source, edgeStreet.Target, null, localGraph, false);
                if (oldCount == localGraph.EdgeCount)
                {
                    AddGraphElement(edgeStreet.Target, edgeStreet.Source, null, localGraph, false);
                }
            }
            _minDist = tempMin;

            // Parents must come before their children in the list for a child to start from its
            // parent's final Position.
            for (int i = 0; i < instructTree.Nodes.Count; i++)
            {
                bool generateStreetElement = true;
                InstructionNodeAbsolute curInstructNode = instructTree.Nodes[i];

                InstructionNodeAbsolute parentInstructNode = instructTree.Nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == curInstructNode.ParentIndex); //find the current parent (the node will be updated by the instructNode on the last change)
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode == null) { continue; } //certain nodes can have been removed by the simulation

                if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed == true) //check if the parent has been closed
                {
                    curInstructNode.Closed = true;
                }
                else if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed == false)
                {
                    Vector2d parentPt = parentInstructNode.Position;

                    int curParentConnectivity = 0;
                    if (localGraph.ContainsVertex(parentPt))
                    {
                        curParentConnectivity = localGraph.AdjacentDegree(parentPt);
                    }
                    if (curParentConnectivity >= parentInstructNode.MaxConnectivity)
                    {
                        parentInstructNode.Closed = true;
                        curInstructNode.Closed = true;
                    }
                    else
                    {
                        double deltaAngle = 0;
                        double dirToAngle = 0;

                        List<double> nbAngleList = new List<double>();
                        Vector2d parentPtParent = new Vector2d();
                        // A root parent uses its first graph neighbour as the reference, and one
                        // with no neighbours is skipped without being closed.
                        if (parentInstructNode.ParentIndex == -1)
                        {
                            var parentptNb = localGraph.GetNeighbors(parentPt);
                            if (parentptNb.Count == 0) { continue; }
                            parentPtParent = parentptNb[0];
                        }
                        else
                        {
                            parentPtParent = instructTree.Nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == parentInstructNode.ParentIndex).Position;
                        }


                        var grandNbList = localGraph.GetNeighbors(parentPt);
                        int nbCount = grandNbList.Count;

                        if (nbCount == 1)
                        {
                            dirToAngle = 180;
                        }
                        else
                        {
                            for (int j = 1; j < nbCount; j++)
                            {
                                Vector2d tempPt = grandNbList[j];

                                double tempAngle = GeoAlgorithms2D.AngleBetween(parentPtParent, tempPt, parentPt);
                                tempAngle = 180 / Math.PI * tempAngle;
                                if (tempAngle < 0)
                                {
                                    tempAngle = 360 + tempAngle;
                                }
                                nbAngleList.Add(tempAngle);

                                if (tempAngle > deltaAngle)
                                {
                                    deltaAngle = tempAngle;
                                }
                            }
                            nbAngleList.Add(0);
                            nbAngleList.Add(360);

                            nbAngleList.Sort(delegate (double y, double x) { return y.CompareTo(x); });

                            var maxSpace = nbAngleList[1];
                            int dir = 0;
                            for (int j = 2; j < nbAngleList.Count; j++)
                            {
                                double space = nbAngleList[j] - nbAngleList[j - 1];

                                if (maxSpace < space)
                                {
                                    maxSpace = space;
                                    dir = j - 1;
                                }
                            }
                            if (maxSpace < _minAngle)
                            {
                                generateStreetElement = false;
                            }
                            // Wide gaps are cut to a multiple of 90 using the node's stored
                            // Divider, drawn only once per node while it is -1.
                            if (maxSpace >= 260)
                            {
                                Int16 mult = Convert.ToInt16(Math.Ceiling(maxSpace / 90) - 0);
                                if (curInstructNode.Divider == -1)
                                {
                                    curInstructNode.Divider = ChromosomeNetworkMulti.Rnd.Next(mult);
                                }
                                maxSpace = 90 + (curInstructNode.Divider * 90);
                            }
                            dirToAngle = (maxSpace / 2) + nbAngleList[dir];
                        }
                        if (generateStreetElement)
                        {
                            Vector2d nextIntersectDir = GeoAlgorithms2D.RotatePoint(parentPt, parentPtParent, GeoAlgorithms2D.DegreeToRadian(dirToAngle + curInstructNode.Angle));
                            nextIntersectDir = VectorExtensions.Move(parentPt, nextIntersectDir, curInstructNode.Length);
                            // On success the node's Position becomes the actual end of its
                            // segment.
                            AddGraphElement(nextIntersectDir, parentPt, curInstructNode,localGraph);
                        }
                        else
                        {
                            curInstructNode.Closed = true;
                        }
                    }
                }
            }
            QGraph = localGraph;

            // Clean up new graph, remove intersecting streets
            var localEdges = localGraph.Edges.ToList();
            List<Line2D> tempEdges = new List<Line2D>();
            foreach (var edge in localEdges)
            {
                tempEdges.Add(new Line2D(edge.Source, edge.Target));
            }
            for (int e = 0; e < localEdges.Count; e++)
            {
                var testEdge = localEdges[e];
                bool removeEdge = false;

                var insertPts = GeoAlgorithms2D.IntersectLines(new Line2D(testEdge.Source, testEdge.Target), tempEdges.ToArray(), null);
                if (insertPts.Count != 0)
                {
                    removeEdge = true;
                }
                if (!localGraph.ContainsVertex(testEdge.Source) | !localGraph.ContainsVertex(testEdge.Target))
                {
                    removeEdge = true;
                }

                var tempSameEdge = localGraph.Edges.ToList().Find(x => x.Source == testEdge.Target && x.Target == testEdge.Source);
                if (tempSameEdge != null)
                {
                    removeEdge = true;
                }
            }
        }

        /// <summary>
        /// Add a new street or parcel element from a parent point
        /// </summary>
        private void AddGraphElement(Vector2d newPt, Vector2d parentPt, InstructionNodeAbsolute curInstructNode, QuickGraph.UndirectedGraph<Vector2d, QuickGraph.UndirectedEdge<Vector2d>> curGraph, bool isBorderEdge = false)
        {
            // Results show up as edges added to curGraph and, when a node is given, as a new
            // Position or as Closed set to true. acceptNewElement collects rejections from the
            // checks that follow, while splitEdge and toSplitEdge record an existing edge that the
            // new end lands on and that must be cut in two.
            bool acceptNewElement = true;
            bool splitEdge = false;
            Line2D toSplitEdge = null;

            //check if add will be added to external point in graph
            if (!curGraph.ContainsVertex(parentPt))
            {
                var localEdges = curGraph.Edges.ToArray();
                List<Line2D> tempEdges = new List<Line2D>();
                foreach (var edge in localEdges)
                {
                    tempEdges.Add(new Line2D(edge.Source, edge.Target));
                }
                double toSplitDist;
                var curToSplitEdge = GeoAlgorithms2D.NearestLineToPoint(tempEdges.ToArray(), parentPt, out toSplitDist);

                //if edge within range of minDist, then split edge
                if (toSplitDist < _minDist && curToSplitEdge != null)
                {
                    // The start is moved onto the edge at the point Intersect returns for it, and
                    // the segment from there to newPt is tested for crossings so that newPt can be
                    // pulled back to the first one.
                    var newPointOnLine = curToSplitEdge.Intersect(parentPt);
                    parentPt = newPointOnLine;
                    splitEdge = true;
                    toSplitEdge = curToSplitEdge;

                    Line2D secondToSplitEdge = null;
                    bool secSplitEdge = false;
                    Line2D testLineSec = (new Line2D(parentPt, newPt));

                    if (IntersectionTest(curGraph,testLineSec,out secondToSplitEdge, out secSplitEdge, out var curIntersectPtSec))
                    {
                        newPt = curIntersectPtSec;
                    }
                    if (secSplitEdge)
                    {
                        toSplitEdge = secondToSplitEdge;
                    }
                    // The street under the snapped start point is split there, so the start
                    // vertex joins it.
                    if (curGraph.AddVertex(parentPt))
                    {
                        // Only an edge stored as Start to End is found here. AddVertex returning
                        // false means the snapped point already existed, and then no split is
                        // done.
                        var oldEdge = localEdges.FirstOrDefault(x => x.Source == curToSplitEdge.Start && x.Target == curToSplitEdge.End);
                        if (oldEdge != null)
                        {
                            curGraph.RemoveEdge(oldEdge);
                            curGraph.AddEdge(new QuickGraph.UndirectedEdge<Vector2d>(curToSplitEdge.Start, parentPt));
                            curGraph.AddEdge(new QuickGraph.UndirectedEdge<Vector2d>(curToSplitEdge.End, parentPt));
                        }
                    }
                }
                // Makes sure the start is a vertex whether or not it was snapped; calling
                // AddVertex on an existing vertex adds nothing.
                curGraph.AddVertex(parentPt);
            }
            //Check for external function like forbidden areas
            if (_cusomFunctions != null)
            {
                // Border edges bypass the custom functions. Each function sees the output of the
                // one before, so the rejection value is checked only after all have run; when it
                // appears the node is closed and nothing is added.
                if (_cusomFunctions.Count > 0 && !isBorderEdge)
                {
                    foreach (var function in _cusomFunctions)
                    {
                        newPt = function(parentPt, newPt);
                    }
                    if (newPt.X == -1.1111 && newPt.Y == -1.1111)
                    {
                        acceptNewElement = false;
                        if (curInstructNode != null) { curInstructNode.Closed = true; }
                        return;
                    }
                }
            }
            //check if new edge insxct with grpah, then cut edge at intersect
            Line2D testLine = new Line2D(parentPt, newPt);
            double curDist;
            // Clips the end at the first crossing with existing edges. This call overwrites
            // toSplitEdge and splitEdge from the start-point snap, and sets splitEdge to false
            // when nothing is crossed.
            if (IntersectionTest(curGraph, testLine, out toSplitEdge, out splitEdge, out var curIntersectPt))
            {
                newPt = curIntersectPt;
            }

            //compare new edge with all other edges in graph
            var allEdges = curGraph.Edges.ToArray();
            List<Line2D> tempAllEdges = new List<Line2D>();
            foreach (var edge in allEdges)
            {
                tempAllEdges.Add(new Line2D(edge.Source, edge.Target));
            }

            //check & promote NEW EDGE TO EDGE
            bool neParaQuEd = false;
            int maxIterations = 0;
            while (!neParaQuEd && maxIterations <= 5)
            {
                var curNearLine = GeoAlgorithms2D.NearestLineToPoint(tempAllEdges.ToArray(), newPt, out curDist);

                //if edge within range of minDist, then split edge
                if (curDist > 0 && curDist < _minDist)
                {
                    if (curNearLine != null && _outerBorder != null)
                    {
                        Vector2d newIntersectPt = curNearLine.Intersect(newPt);
                        if (_outerBorder.ContainsPoint(newIntersectPt))
                        {
                            newPt = newIntersectPt;
                        }
                        else
                        {
                            neParaQuEd = true;
                        }

                        // The nearest edge is recorded for splitting even when its snap point was
                        // refused by the outer border.
                        splitEdge = true;
                        toSplitEdge = curNearLine;

                        Line2D secondToSplitEdge = null;
                        bool secSplitEdge = false;
                        Line2D testLineSec = (new Line2D(parentPt, newPt));

                        if (IntersectionTest(curGraph, testLineSec, out secondToSplitEdge, out secSplitEdge, out var curIntersectPtSec))
                        {
                            if (_outerBorder.ContainsPoint(curIntersectPtSec))
                            {
                                newPt = curIntersectPtSec;
                            }
                            else
                            {
                                neParaQuEd = true;
                            }
                        }
                        if (secSplitEdge)
                        {
                            toSplitEdge = secondToSplitEdge;
                        }
                    }
                }
                else
                {
                    neParaQuEd = true;
                }
                maxIterations++;
            }

            //check & promote NEW POINT TO EDGE
            neParaQuEd = false;
            maxIterations = 0;
            while (!neParaQuEd && maxIterations <= 5)
            {
                var curNearPoint = GeoAlgorithms2D.NearestPointToLine(curGraph.Vertices.ToArray(), testLine, parentPt, out curDist);

                //if point within range of minDist, then move point
                if (curDist > 0 && curDist < _minDist)
                {
                    if (_outerBorder != null)
                    {
                        if (_outerBorder.ContainsPoint(curNearPoint))
                        {
                            newPt = curNearPoint;
                        }
                        else
                        {
                            neParaQuEd = true;
                        }

                        // The crossing test is rerun on the new segment with splitEdge reset
                        // first, so only a crossing found now marks an edge to split.
                        splitEdge = false;
                        testLine = (new Line2D(parentPt, newPt));

                        if (IntersectionTest(curGraph, testLine, out toSplitEdge, out splitEdge, out var curIntersectPtSec))
                        {
                            if (_outerBorder.ContainsPoint(curIntersectPtSec))
                            {
                                newPt = curIntersectPtSec;
                            }
                            else
                            {
                                neParaQuEd = true;
                            }
                        }
                    }
                }
                else
                {
                    neParaQuEd = true;
                }
                maxIterations++;
            }

            //check & promote NEW POINT TO POINT
            neParaQuEd = false;
            // Pulls the end onto the nearest vertex within _minDist. Landing on the start itself
            // or on a vertex that already has MaxChilds streets marks the element as rejected,
            // though a crossing found in the same round can still let it through at the final
            // check.
            maxIterations = 0;
            while (!neParaQuEd && maxIterations <= 5)
            {
                var curNearPoint = GeoAlgorithms2D.NearestNeighbour(curGraph.Vertices.ToArray(), newPt);
                curDist = GeoAlgorithms2D.DistancePoints(curNearPoint, newPt);

                //if point within range of minDist, then move point
                if (curDist > 0 && curDist < _minDist)
                {
                    if (_outerBorder != null)
                    {
                        if(curGraph.AdjacentDegree(curNearPoint) >= ControlParameters.MaxChilds || curNearPoint == parentPt)
                        {
                            acceptNewElement = false;
                        }

                        if (_outerBorder.ContainsPoint(curNearPoint))
                        {
                            newPt = curNearPoint;
                        }
                        else
                        {
                            neParaQuEd = true;
                        }

                        splitEdge = false;
                        testLine = (new Line2D(parentPt, newPt));

                        if (IntersectionTest(curGraph, testLine, out toSplitEdge, out splitEdge, out var curIntersectPtSec))
                        {
                            if (_outerBorder.ContainsPoint(curIntersectPtSec))
                            {
                                newPt = curIntersectPtSec;
                            }
                            else
                            {
                                neParaQuEd = true;
                            }
                        }
                    }
                }
                else
                {
                    neParaQuEd = true;
                }
                maxIterations++;
            }

            //check for a height difference via the height Points
            if (_topoPoints != null && (_cusomFunctions == null || _cusomFunctions.Count == 0) && !isBorderEdge)
            {
                if(ControlParameters.MaxSlope < int.MaxValue)
                {
                    double heightDifference = ComputeHeightDifference(parentPt, newPt);
                    double lengthBetweenPoints = GeoAlgorithms2D.DistancePoints(parentPt, newPt);
                    if (lengthBetweenPoints > 0)
                    {
                        if (Math.Abs(GeoAlgorithms2D.RadianToDegree(Math.Tanh(heightDifference / lengthBetweenPoints))) > ControlParameters.MaxSlope)
                        {
                            acceptNewElement = false;
                        }
                    }
                }
            }

            // The element goes ahead if no check rejected it or if a split is pending, so a
            // pending split overrides every earlier rejection.
            if (acceptNewElement | splitEdge) //final check --> all criteria must be true
            {
                // Border edges are added with a null node, so this closing only acts when a node
                // is passed together with isBorderEdge.
                if (isBorderEdge && curInstructNode != null) { curInstructNode.Closed = true; }
                //check if within outer border
                bool insideOuterBorder = false;
                // An end outside _outerBorder is clipped against the inner _border edges.
                // insideOuterBorder starts true here and becomes false only when LineIntersection
                // sets its second flag for some edge; with several such edges the last one in
                // order wins. The node is closed either way, so its branch stops at the border.
                if (_outerBorder != null && !_outerBorder.ContainsPoint(newPt))
                {
                    insideOuterBorder = true;
                    for (int i = 0; i < _border.Edges.Count; i++)
                    {
                        var edge = _border.Edges[i];
                        GeoAlgorithms2D.LineIntersection(edge.Start, edge.End, parentPt, newPt, out var a, out var b, out var intersection1, out var p1, out var p2);
                        if (b)
                        {
                            insideOuterBorder = false;
                            newPt = intersection1;
                        }
                    }
                    if (curInstructNode != null) { curInstructNode.Closed = true; }
                }

                //check for null vectors
                if ((newPt.X == 0 && newPt.Y == 0) || (parentPt.X == 0 && parentPt.Y == 0))
                {
                    acceptNewElement = false;
                    if (curInstructNode != null) { curInstructNode.Closed = true; }
                    return;
                }

                // When insideOuterBorder is still true, an end outside _outerBorder found no
                // border crossing, and the element is dropped in the else branch.
                if (!insideOuterBorder)
                {
                    QuickGraph.UndirectedEdge<Vector2d> newEdge = new QuickGraph.UndirectedEdge<Vector2d>(parentPt, newPt);
                    // The duplicate check only looks for an edge stored from newPt to parentPt.
                    var sameEdge = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == parentPt);
                    // If both ends are already vertices the edge just joins them, and no split is
                    // done even when splitEdge is set.
                    if (curGraph.ContainsVertex(newPt) && curGraph.ContainsVertex(parentPt))
                    {
                        if (sameEdge == null)
                        {
                            curGraph.AddEdge(newEdge);
                        }
                    }
                    else
                    {
                        if (sameEdge == null)
                        {
                            curGraph.AddVerticesAndEdge(newEdge);
                        }

                        //split close existing edge
                        if (splitEdge)
                        {
                            // The split connects both ends of the recorded edge to newPt and then
                            // removes the recorded edge in either stored direction, so the
                            // existing street is cut at the new end.
                            Vector2d existVertiA = toSplitEdge.Start;
                            Vector2d existVertiB = toSplitEdge.End;
                            QuickGraph.UndirectedEdge<Vector2d> newEdgeSplitA = new QuickGraph.UndirectedEdge<Vector2d>(existVertiA, newPt);
                            var sameEdgeSplitA = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == existVertiA);
                            QuickGraph.UndirectedEdge<Vector2d> newEdgeSplitB = new QuickGraph.UndirectedEdge<Vector2d>(existVertiB, newPt);
                            var sameEdgeSplitB = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == existVertiB);

                            if (sameEdgeSplitA == null)
                            {
                                curGraph.AddEdge(newEdgeSplitA);
                            }
                            if (sameEdgeSplitB == null)
                            {
                                curGraph.AddEdge(newEdgeSplitB);
                            }

                            //remove old disturbing edges
                            if (curGraph.ContainsVertex(toSplitEdge.Start)
                                                && curGraph.ContainsVertex(toSplitEdge.End))
                            {
                                var curRemoveEdge = curGraph.Edges.ToList()
                                    .Find(x => x.Source == toSplitEdge.Start && x.Target == toSplitEdge.End);
                                if (curGraph.ContainsEdge(curRemoveEdge))
                                {
                                    curGraph.RemoveEdge(curRemoveEdge);
                                }
                                curRemoveEdge = curGraph.Edges.ToList()
                                    .Find(x => x.Source == toSplitEdge.End && x.Target == toSplitEdge.Start);
                                if (curRemoveEdge != null && curGraph.ContainsEdge(curRemoveEdge))
                                {
                                    curGraph.RemoveEdge(curRemoveEdge);
                                }
                            }
                        }
                    }

                    // Children of this node will grow from the actual end, which may differ from
                    // the proposed one after snapping or clipping.
                    if (curInstructNode != null) { curInstructNode.Position = newPt; }
                    return;
                } //if the new Pt is outside the outer border its not valid
                else { if (curInstructNode != null) { curInstructNode.Closed = true; return; } }
            }
            else //if criteria not met the node will be closed 
            {
                if (curInstructNode != null) { curInstructNode.Closed = true; }
            }
        }

        /// <summary>
        /// Performs an intersection test with already existing nodes
        /// </summary>
        public bool IntersectionTest(QuickGraph.UndirectedGraph<Vector2d, QuickGraph.UndirectedEdge<Vector2d>> qGraph, Line2D testLine, out Line2D toSplitEdge, out bool splitEdge, out Vector2d intersectionPt)
        {
            // Returns true, the crossing nearest to testLine.Start and the edge it lies on when
            // testLine crosses any edge of qGraph; otherwise false, a null edge, splitEdge false
            // and a default (0,0) point. Points and crossed lines from IntersectLines are read by
            // the same index, so they are used as parallel lists.
            var intersecting = false;
            toSplitEdge = null;
            splitEdge = false;
            intersectionPt = new Vector2d();

            var localEdges = qGraph.Edges.ToArray();
            List<Line2D> tempEdges = new List<Line2D>();
            foreach (var edge in localEdges)
            {
                tempEdges.Add(new Line2D(edge.Source, edge.Target));
            }
            var testIntersectLines = new List<Line2D>();
            var listOfIntersectPts = GeoAlgorithms2D.IntersectLines(testLine, tempEdges.ToArray(), testIntersectLines);
            double curDist = double.MaxValue;
            var firstPt = new Vector2d();
            // With several crossings the one closest to the start wins; crossings 3 and 8 units
            // from the start give the one at 3.
            if (listOfIntersectPts.Count > 1)
            {
                for (int i = 0; i < listOfIntersectPts.Count; i++)
                {
                    var curPt = listOfIntersectPts[i];
                    double newDist = GeoAlgorithms2D.DistancePoints(testLine.Start, curPt);
                    if (curDist > newDist)
                    {
                        curDist = newDist;
                        firstPt = curPt;
                        toSplitEdge = testIntersectLines[i];
                    }
                }
                intersecting = true;
                splitEdge = true;
                intersectionPt = firstPt;
            }
            else if (listOfIntersectPts.Count == 1)
            {
                firstPt = listOfIntersectPts[0];
                toSplitEdge = testIntersectLines[0];
                intersecting = true;
                splitEdge = true;
                intersectionPt = firstPt;
            }

            return intersecting;
        }

        #endregion

        #region Grow Fractal subdiv
        /// <summary>
        /// Grows a pattern of streets from an instructionTree, via building a subdivision from all provided geometry.
        /// </summary>
        /// <param name="instructTree">An instruction tree.</param>
        /// <param name="iniStreets">A subdivision of streets. Can also just be a container for creating a new graph.</param>
        public void GrowStreetPatternSubdiv(ChromosomeNetworkMulti instructTree, Tektosyne.Geometry.Subdivision iniStreets)
        {
            // Unlike the QuickGraph growth, this works on Graph directly and needs _border to be
            // set, since AddGraphElements tests every end against it.
            foreach (InstructionNodeAbsolute n in instructTree.Nodes)
            {
                n.Closed = false;
            }

            // Initial streets are added through AddEdge, which also gives each new end point a
            // DataNode; points already registered keep their entries.
            foreach (var line in (iniStreets.ToLines()).ToList())
            {
                AddEdge(line.Start, line.End);
            }

            for (int i = 0; i < instructTree.Nodes.Count; i++)
            {
                bool generateStreetElement = true;
                InstructionNodeAbsolute curInstructNode = instructTree.Nodes[i];

                InstructionNodeAbsolute parentInstructNode = instructTree.Nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == curInstructNode.ParentIndex); //find the current parent (the node will be updated by the instructNode on the last change)
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode == null) { continue; } //certain nodes can have been removed by the simulation

                // A closed parent closes the child and prunes the branch FindBranch returns:
                // beyond 30 entries, everything after the first 30 is removed from the tree. Later
                // nodes whose parent was removed are then skipped by the null-parent check.
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed == true) //check if the parent has been closed
                {
                    curInstructNode.Closed = true;
                    var curBranch = new List<InstructionNodeAbsolute>();
                    var curIndex = instructTree.Nodes.IndexOf(curInstructNode);
                    curBranch = instructTree.FindBranch(curBranch, curIndex);
                    if(curBranch.Count > 30)
                    {
                        curBranch.RemoveRange(0, 30);
                        foreach (var branchNodes in curBranch)
                        {
                            instructTree.Nodes.Remove(branchNodes);
                        }
                    }
                }
                else if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed == false)
                {
                    PointD parentPt = parentInstructNode.Position.ToPointD();

                    // Saturation is judged by Graph's neighbour count at the parent point;
                    // reaching MaxConnectivity closes parent and child.
                    if (Graph.GetNeighbors(parentPt).Count >= parentInstructNode.MaxConnectivity)
                    {
                        generateStreetElement = false;
                        parentInstructNode.Closed = true;
                        curInstructNode.Closed = true;
                    }
                    else
                    {
                        double deltaAngle = 0;
                        double dirToAngle = 0;

                        // A GNode with neighbours and connectivity is built for every vertex on
                        // each instruction, only to find the one at the parent point, so each
                        // instruction costs time linear in the vertex count.
                        List<ZalmeVan.Evaluation.GNode> nodeList = new List<ZalmeVan.Evaluation.GNode>();
                        List<PointD> tempPointList = Graph.Nodes.ToList();
                        for (int t = 0; t < tempPointList.Count; t++)
                        {
                            nodeList.Add(new ZalmeVan.Evaluation.GNode(tempPointList[t], true));
                            var pointNb = Graph.GetNeighbors(nodeList[t].Point);
                            nodeList[t].Connectivity = pointNb.Count;
                            nodeList[t].Neighbours = pointNb;
                        }

                        List<double> nbAngleList = new List<double>();
                        var curNode = nodeList.Find(x => x.Point == parentPt);
                        // A parent point that is not a vertex of Graph skips this node without
                        // closing it.
                        if (curNode == null) { continue; }
                        // The parent's first neighbour is the reference here; unlike
                        // GrowStreetPatternNew, the grandparent's position is not used.
                        var parentPtParent = curNode.Neighbours[0];

                        if (curNode.Connectivity == 1)
                        {
                            dirToAngle = 180;
                        }
                        else
                        {
                            for (int j = 1; j < curNode.Neighbours.Count; j++)
                            {
                                PointD tempPt = curNode.Neighbours[j];

                                double tempAngle = curNode.Point.AngleBetween(parentPtParent, tempPt);
                                tempAngle = 180 / Math.PI * tempAngle;
                                if (tempAngle < 0)
                                {
                                    tempAngle = 360 + tempAngle;
                                }
                                nbAngleList.Add(tempAngle);

                                if (tempAngle > deltaAngle)
                                {
                                    deltaAngle = tempAngle;
                                }
                            }
                            nbAngleList.Add(0);
                            nbAngleList.Add(360);

                            nbAngleList.Sort(delegate (double y, double x) { return y.CompareTo(x); });

                            var maxSpace = nbAngleList[1];
                            int dir = 0;
                            for (int j = 2; j < nbAngleList.Count; j++)
                            {
                                double space = nbAngleList[j] - nbAngleList[j - 1];

                                if (maxSpace < space)
                                {
                                    maxSpace = space;
                                    dir = j - 1;
                                }
                            }
                            if (maxSpace < _minAngle)
                            {
                                generateStreetElement = false;
                            }
                            // As in the QuickGraph growth, a gap of 260 degrees or more is cut to
                            // a multiple of 90 using the node's Divider, which is drawn only once.
                            if (maxSpace >= 260)
                            {
                                Int16 mult = Convert.ToInt16(Math.Ceiling(maxSpace / 90) - 0);
                                if (curInstructNode.Divider == -1)
                                {
                                    curInstructNode.Divider = ChromosomeNetworkMulti.Rnd.Next(mult);
                                }
                                maxSpace = 90 + (curInstructNode.Divider * 90);
                            }
                            dirToAngle = (maxSpace / 2) + nbAngleList[dir];
                        }
                        if (generateStreetElement)
                        {
                            // A parent point without a DataNode ends the whole pass, not just this
                            // node, leaving the remaining nodes unprocessed.
                            if (!_refNodes.ContainsKey(parentPt)) { return; }

                            PointD nextPt = GeoAlgorithms2D.RotatePoint(parentPt.ToVector2D(),parentPtParent.ToVector2D(), GeoAlgorithms2D.DegreeToRadian(dirToAngle + curInstructNode.Angle)).ToPointD(); // rotate around parent point

                            double influence = curInstructNode.Length;
                            nextPt = parentPt.Move(nextPt, influence);

                            // Snapping order: first to the nearest vertex within _minDist, refused
                            // if it already has MaxChilds neighbours; otherwise onto the nearest
                            // edge within _minDist, where the projected point is also kept as a
                            // candidate for the fallback.
                            var nearestPoint = Graph.GetNearestNode(nextPt);
                            List<PointD> intersectPoints = new List<PointD>();


                            influence = Graph.GetDistance(nextPt, nearestPoint);
                            if(influence < _minDist)
                            {
                                if (Graph.GetNeighbors(nearestPoint).Count >= ControlParameters.MaxChilds)
                                {
                                    generateStreetElement = false;
                                }
                                else
                                {
                                    nextPt = nearestPoint;
                                }
                            }
                            else
                            {
                                var nearestEdge = Graph.FindNearestEdge(nextPt, out influence);
                                if (influence < _minDist)
                                {
                                    var tempLine = new LineD(nearestEdge.Origin, nearestEdge.Destination);
                                    nextPt = tempLine.Intersect(nextPt);
                                    intersectPoints.Add(nextPt);
                                }
                            }

                            if (generateStreetElement)
                            {
                                // On success this node moves to the new end; on failure the
                                // segment is cut back to its nearest crossing with an existing
                                // line and handed to ConnectNew.
                                if(AddGraphElements(parentPt, nextPt))
                                {
                                    curInstructNode.Position = nextPt.ToVector2D();
                                }
                                else
                                {
                                    var testLine = new LineD(parentPt, nextPt);
                                    foreach (var existingLine in Graph.ToLines())
                                    {
                                        var curIntersect = testLine.Intersect(existingLine);
                                        // Crossings at the new line's start are skipped so the
                                        // parent's own streets do not count.
                                        if (curIntersect.Exists && curIntersect.First != LineLocation.Start)
                                        {
                                            intersectPoints.Add(curIntersect.Shared.Value);
                                        }
                                    }

                                    PointD nearestIntersectPoint = new PointD();
                                    double tempDist = double.MaxValue;
                                    // The crossing nearest the parent is chosen; (0,0) left in
                                    // nearestIntersectPoint means none was found and closes the
                                    // node.
                                    if (intersectPoints.Count == 1)
                                    {
                                        nearestIntersectPoint = intersectPoints[0];
                                    }
                                    else if (intersectPoints.Count > 1)
                                    {
                                        foreach (var ipt in intersectPoints)
                                        {
                                            influence = Graph.GetDistance(parentPt, ipt);
                                            if (influence < tempDist)
                                            {
                                                tempDist = influence;
                                                nearestIntersectPoint = ipt;
                                            }
                                        }
                                    }
                                    if (nearestIntersectPoint.X == 0 && nearestIntersectPoint.Y == 0)
                                    {
                                        curInstructNode.Closed = true;
                                    }
                                    else if (ConnectNew(parentPt, ref nearestIntersectPoint))
                                    {
                                        curInstructNode.Position = nearestIntersectPoint.ToVector2D();
                                    }
                                    else {
                                        curInstructNode.Closed = true;
                                    }
                                }
                            }
                            else
                            {
                                curInstructNode.Closed = true;
                            }
                        }
                        else
                        {
                            curInstructNode.Closed = true;
                        }
                    }
                }
            }
        }
        #endregion


        #region Grow Fractal
        public bool GrowStreetPatternBasic()
        {
            // Performs one growth step without an instruction tree and returns true only if a
            // street element was added. Direction and length come from the chosen vertex's
            // DataNode in _refNodes.
            var connectionCorrect = false;
            var potGrow = true;

            List<GNode> nodeList = new List<GNode>();
            var pointList = Graph.Nodes.ToList();
            for (int i = 0; i < pointList.Count; i++)
            {
                nodeList.Add(new GNode(pointList[i], true));
                var pointNb = Graph.GetNeighbors(nodeList[i].Point);
                nodeList[i].Connectivity = pointNb.Count;
                nodeList[i].Neighbours = pointNb;
            }

            // Each vertex gets weight 1/c^5 for connectivity c from 1 up to MaxChilds - 1, and 0
            // when isolated or saturated. For connectivities 1, 2 and 3 the weights are 1, 1/32
            // and 1/243, so after normalising a dead end is picked about 97 percent of the time.
            var keyNodes = new List<GNode>();
            var keyChance = new List<double>();
            foreach (var n in nodeList)
            {
                if (n.Active)
                {
                    keyNodes.Add(n);
                    if (n.Connectivity == 0 | n.Connectivity >= ControlParameters.MaxChilds)
                    {
                        keyChance.Add(0);
                    }
                    else
                    {
                        keyChance.Add(1 / Math.Pow(n.Connectivity, 5));
                    }
                }
            }

            // With no positive weight no vertex can grow, and false is returned.
            if (keyChance.Sum() == 0) { return connectionCorrect; }
            double[] normKeyChance = keyChance.ToArray();
            Tektosyne.MathUtility.Normalize(normKeyChance);

            // Roulette selection: normalised weights are summed in order until they reach a random
            // number in [0, 1); weights 0.6 and 0.4 with 0.75 pick the second vertex.
            double rand = RndGlobal.Rnd.NextDouble();
            GNode activeNode = null;
            double curValue = 0;
            for (int i = 0; i < keyNodes.Count; i++) //determine which node is "active"
            {
                curValue += normKeyChance[i];
                if (curValue >= rand)
                {
                    activeNode = keyNodes[i];
                    break;
                }
            }

            double deltaAngle = 0;
            double dirToAngle = 0;

            // activeNode is set here, because at least one weight is positive.
            var nodeAct = activeNode.Point;
            if(Graph.GetNeighbors(nodeAct).Count >= ControlParameters.MaxChilds)
            {
                potGrow = false;
            }

            List<double> nbAngleList = new List<double>();
            // The first neighbour is the reference for both the angle measurement and the
            // rotation.
            var ptOld = activeNode.Neighbours[0];

            if (activeNode.Connectivity == 1)
            {
                dirToAngle = 180;
            }
            else
            {
                for (int j = 1; j < activeNode.Neighbours.Count; j++)
                {
                    var ptIt = activeNode.Neighbours[j];

                    double tempAngle = nodeAct.AngleBetween(ptOld, ptIt);
                    tempAngle = 180 / Math.PI * tempAngle;
                    if (tempAngle < 0)
                    {
                        tempAngle = 360 + tempAngle;
                    }
                    nbAngleList.Add(tempAngle);

                    if (tempAngle > deltaAngle)
                    {
                        deltaAngle = tempAngle;
                    }
                }
                nbAngleList.Add(0);
                nbAngleList.Add(360);

                nbAngleList.Sort(delegate (double y, double x) { return y.CompareTo(x); });

                var maxSpace = nbAngleList[1];
                int dir = 0;
                for (int j = 2; j < nbAngleList.Count; j++)
                {
                    double space = nbAngleList[j] - nbAngleList[j - 1];

                    if (maxSpace < space)
                    {
                        maxSpace = space;
                        dir = j - 1;
                    }
                }

                
                if (maxSpace < _minAngle)
                {
                    potGrow = false;
                }

                // Unlike the instruction growth, the multiple of 90 for wide gaps is redrawn on
                // every call rather than stored.
                if (maxSpace >= 260)
                {
                    Int16 mult = Convert.ToInt16(Math.Ceiling(maxSpace / 90));

                    maxSpace = 90 + (ChromosomeNetworkMulti.Rnd.Next(mult) * 90);
                }
                dirToAngle = (maxSpace / 2) + nbAngleList[dir];
            }
            if (potGrow)
            {
                if (!_refNodes.ContainsKey(nodeAct)) { return connectionCorrect; }
                // AngleToGrow is a whole number of degrees. With R it adds a random offset of the
                // same sign and smaller size to the gap bisector; with L it replaces the bisector
                // by itself minus such an offset; otherwise it is added unchanged. For 30, R adds
                // 0 to 29 degrees and L gives 1 to 30; for 0 both give no offset.
                int node = _refNodes[nodeAct].AngleToGrow;

                if (_rotSymmetryR)
                {
                    dirToAngle = (Math.PI / 180) * (dirToAngle + Math.Sign(node) * ChromosomeNetworkMulti.Rnd.Next(Math.Abs(node)));
                }
                else if (_rotSymmetryL)
                {
                    dirToAngle = (Math.PI / 180) * (node - Math.Sign(node) * ChromosomeNetworkMulti.Rnd.Next(Math.Abs(node)));

                }
                else
                {
                    dirToAngle = (Math.PI / 180) * (dirToAngle + node);
                }

                PointD curPt = GeoAlgorithms2D.RotatePoint(nodeAct.ToVector2D(), ptOld.ToVector2D(), dirToAngle).ToPointD();

                // Length comes from the DataNode; SetNextDataNode adds 10 per generation, so
                // streets lengthen outward from the seed.
                var length = _refNodes[nodeAct].LengthToGrow;
                curPt = nodeAct.Move(curPt, length);

                var nearestPoint = Graph.GetNearestNode(curPt);
                List<PointD> intersectPoints = new List<PointD>();

                
                // Same two-step snap as in GrowStreetPatternSubdiv: nearest vertex first, nearest
                // edge otherwise, with the edge projection kept as a fallback candidate.
                length = Graph.GetDistance(curPt, nearestPoint);
                if (length < _minDist)
                {
                    if (Graph.GetNeighbors(nearestPoint).Count >= ControlParameters.MaxChilds)
                    {
                        potGrow = false;
                    }
                    else
                    {
                        curPt = nearestPoint;
                    }
                }
                else
                {
                    var nearestEdge = Graph.FindNearestEdge(curPt, out length);
                    if (length < _minDist)
                    {
                        var tempLine = new LineD(nearestEdge.Origin, nearestEdge.Destination);
                        curPt = tempLine.Intersect(curPt);
                        intersectPoints.Add(curPt);
                    }
                }

                // The slope check here runs whenever terrain data exists. In AddGraphElement
                // it runs only when custom functions do not.
                if (_topoPoints != null)
                    {
                        if (ControlParameters.MaxSlope < int.MaxValue)
                        {
                            double heightDifference = ComputeHeightDifference(nodeAct.ToVector2D(), curPt.ToVector2D());
                            double lengthBetweenPoints = GeoAlgorithms2D.DistancePoints(nodeAct.ToVector2D(), curPt.ToVector2D());
                            if (lengthBetweenPoints > 0)
                            {
                                if (Math.Abs(GeoAlgorithms2D.RadianToDegree(Math.Tanh(heightDifference / lengthBetweenPoints))) > ControlParameters.MaxSlope)
                                {
                                    potGrow = false;
                                }
                            }
                        }
                    }

                if (potGrow)
                {
                    // If the direct add fails, the segment is cut at the crossing nearest the
                    // start and passed to ConnectNew; a result of (0,0) means no crossing, and
                    // false is returned.
                    connectionCorrect = AddGraphElements(nodeAct, curPt);
                    if (!connectionCorrect)
                    {
                        var testLine = new LineD(nodeAct, curPt);
                        foreach (var line in Graph.ToLines())
                        {
                            var curIntersect = testLine.Intersect(line);
                            // Keeps intersections on the existing line, except at the new line's origin.
                            if (curIntersect.Exists && curIntersect.First != LineLocation.Start)
                            {
                                intersectPoints.Add(curIntersect.Shared.Value);
                            }
                        }

                        PointD nearestIntersectPoint = new PointD();
                        double tempDist = double.MaxValue;
                        if (intersectPoints.Count == 1)
                        {
                            nearestIntersectPoint = intersectPoints[0];
                        }
                        else if (intersectPoints.Count > 1)
                        {
                            foreach (var ipt in intersectPoints)
                            {
                                length = Graph.GetDistance(nodeAct, ipt);
                                if(length < tempDist)
                                {
                                    tempDist = length;
                                    nearestIntersectPoint = ipt;
                                }
                            }
                        }
                        if (nearestIntersectPoint.X == 0 && nearestIntersectPoint.Y == 0) { }
                        else
                        {
                            connectionCorrect = ConnectNew(nodeAct, ref nearestIntersectPoint);
                        }
                    }
                }
            }
            return connectionCorrect;
        }

        private bool ConnectNew(PointD origPt, ref PointD curPt)
        {
            // Joins origPt to curPt, which lies on or near an existing edge, and returns whether a
            // connection was added; curPt is passed by reference and ends at the point actually
            // used. If an end of the nearest edge is within _minDist, curPt snaps to the closer
            // end; otherwise that edge is split at curPt.
            var connectionCorrect = false;
            var potGrow = true;

            //check if a new point should be connected to an existing (A) line or (B) point
            double curDist;
            var neighEdge = Graph.FindNearestEdge(curPt, out curDist);
            if (neighEdge == null)
            {
                return false;
            }
            PointD ptA = neighEdge.Origin;
            PointD ptB = neighEdge.Destination;
            var lengthA = Graph.GetDistance(curPt, ptA);
            var lengthB = Graph.GetDistance(curPt, ptB);
            // With _minDist 5 and edge ends 3 and 12 away, curPt moves to the end 3 away; a
            // saturated end stops the join.
            if (lengthA < _minDist | lengthB < _minDist)
            {
                if (lengthA < lengthB)
                {
                    curPt = ptA;
                }
                else
                {
                    curPt = ptB;
                }
                if (Graph.GetNeighbors(curPt).Count >= ControlParameters.MaxChilds)
                {
                    potGrow = false;
                }
                if (potGrow)
                {
                    curDist = Graph.GetDistance(curPt, origPt);
                    // If the snapped end is also within _minDist of origPt, the vertex nearest
                    // origPt is moved onto it instead of adding a short street, and its DataNode
                    // is re-keyed. This branch returns false even when the move succeeds, and
                    // origPt must have a DataNode, since the indexer throws otherwise.
                    if (curDist < _minDist)
                    {
                        int anchorVertix = Graph.FindNearestVertex(origPt);
                        if (Graph.MoveVertex(anchorVertix, curPt))
                        {
                            var tempNodeInfo = _refNodes[origPt];
                            _refNodes.Remove(origPt);
                            if (!_refNodes.ContainsKey(curPt))
                            {
                                _refNodes.Add(curPt, tempNodeInfo);
                            }
                        }
                    }
                    else
                    {
                        connectionCorrect = AddGraphElements(origPt, curPt);
                    }
                }
            }
            else
            {
                // Split branch: the nearest edge is removed by key, and the graph is rebuilt from
                // its remaining lines plus curPt joined to both former ends and to origPt.
                int fromPt = neighEdge.Key;
                if (Graph.RemoveEdge(fromPt))
                {
                    bool checkDup = true;

                    //also check if new point close to parent point
                    curDist = Graph.GetDistance(curPt, origPt);
                    if (curDist < _minDist)
                    {
                        int anchorVertix = Graph.FindNearestVertex(origPt);
                        if (Graph.MoveVertex(anchorVertix, curPt))
                        {
                            var tempNodeInfo = _refNodes[origPt];
                            _refNodes.Remove(origPt);
                            if (!_refNodes.ContainsKey(curPt))
                            {
                                _refNodes.Add(curPt, tempNodeInfo);
                            }
                        }
                        checkDup = false;
                    }

                    var curEdges = Graph.ToLines();
                    var curEdgesList = curEdges.ToList();
                    // Each new line is added only if neither direction already exists; when origPt
                    // was merged onto curPt, the origPt line is left out.
                    if (checkDup && !curEdgesList.Contains(new LineD(origPt, curPt)) && !curEdgesList.Contains(new LineD(curPt, origPt)))
                    {
                        curEdgesList.Add(new LineD(origPt, curPt));
                    }
                    if (!curEdgesList.Contains(new LineD(ptA, curPt)) && !curEdgesList.Contains(new LineD(curPt, ptA)))
                    {
                        curEdgesList.Add(new LineD(ptA, curPt));
                    }
                    if (!curEdgesList.Contains(new LineD(ptB, curPt)) && !curEdgesList.Contains(new LineD(curPt, ptB)))
                    {
                        curEdgesList.Add(new LineD(ptB, curPt));
                    }
                    curEdges = curEdgesList.ToArray();
                    Graph = new Subdivision();

                    // curPt gets an empty DataNode unless one exists, so later growth can start
                    // from it.
                    if (!_refNodes.ContainsKey(curPt))
                    {
                        _refNodes.Add(curPt, new DataNode());
                    }

                    // FromLines with 0 tolerance rebuilds the Subdivision, joining lines only at
                    // exactly equal end points; success is judged by curPt being a vertex of the
                    // new graph.
                    Graph = Subdivision.FromLines(curEdges, 0);
                    connectionCorrect = Graph.Contains(curPt);
                }
            }
            return connectionCorrect;
        }


        private double ComputeHeightDifference(Vector2d origPt, Vector2d newPt)
        {
            //determine normlaized x and y values
            double max_x = Math.Abs(_topoPoints[1, 1].X - _topoPoints[0, 0].X);
            double max_y = Math.Abs(_topoPoints[1, 1].Y - _topoPoints[0, 0].Y);

            double min_x = _topoPoints[0, 0].X - (0.5 * max_x);
            double min_y = _topoPoints[0, 0].Y - (0.5 * max_y);

            int x = Convert.ToInt32(Math.Floor((origPt.X - min_x) / max_x));
            int y = Convert.ToInt32(Math.Floor((origPt.Y - min_y) / max_y));

            // Points beyond the grid use the nearest edge sample. A zero spacing makes the
            // division non-finite, and Convert.ToInt32 then throws.
            if (x < 0)
                x = 0;
            if (x > _topoPoints.GetLength(1) - 1)
                x = (_topoPoints.GetLength(1) - 1);

            if (y < 0)
                y = 0;
            if (y > _topoPoints.GetLength(0) - 1)
                y = (_topoPoints.GetLength(0) - 1);
            double origZ = _topoPoints[y, x].Z;

            x = Convert.ToInt32(Math.Floor((newPt.X - min_x) / max_x));
            y = Convert.ToInt32(Math.Floor((newPt.Y - min_y) / max_y));

            if (x < 0)
                x = 0;
            if (x > _topoPoints.GetLength(1) - 1)
                x = (_topoPoints.GetLength(1) - 1);

            if (y < 0)
                y = 0;
            if (y > _topoPoints.GetLength(0) - 1)
                y = (_topoPoints.GetLength(0) - 1);

            double newZ = _topoPoints[y, x].Z;

            return Math.Abs(origZ - newZ);
        }

        /// <summary>
        /// Maintains a dictionary containing a datanode and its associated point. The data nodes contain changes in direction and length.
        /// </summary>
        /// <param name="oldPtKey"></param>
        /// <param name="newPtKey"></param>
        private void SetNextDataNode(PointD oldPtKey, PointD newPtKey)
        {
            // The child copies the parent's DataNode; a missing parent entry throws. Length grows
            // by 10 each generation, e.g. 40, 50, 60, and with a 10 percent chance the angle
            // shifts by Rnd.Next(10) - 5, i.e. -5 to 4 degrees. An existing entry at newPtKey is
            // kept unchanged.
            DataNode tempDataNode = new DataNode(_refNodes[oldPtKey]);
            tempDataNode.LengthToGrow += 10;
            if (RndGlobal.Rnd.NextDouble() < 0.1)
            {
                tempDataNode.AngleToGrow += RndGlobal.Rnd.Next(10) - 5;
            }
            if (!_refNodes.ContainsKey(newPtKey))
            {
                //increment influence etc.
                _refNodes.Add(newPtKey, tempDataNode);
            }
        }

        /// <summary>
        /// Add new elements to an existing subdivision graph.
        /// </summary>
        /// <param name="oldPt">The origin point of the new line.</param>
        /// <param name="newPt">The end point of the new line.</param>
        /// <returns>Returns true if creation was successful.</returns>
        private bool AddGraphElements(PointD oldPt, PointD newPt)
        {
            // Identical points would give a zero-length edge and are refused.
            if (oldPt.X == newPt.X & oldPt.Y == newPt.Y)
            {
                return false;
            }
            bool addedGraphElement = false;
            int vert1, vert2;

            bool notValid = false;

            // An end outside _border is refused; _border must be set for this check.
            if (!_border.ContainsPoint(newPt.ToVector2D()))
            {
                notValid = true;
            }
            if (!notValid)
            {
                try
                {
                    // Exceptions from the Subdivision are written to the console and rethrown, so
                    // callers still see them.
                    Graph.AddEdge(oldPt, newPt, out vert1, out vert2);
                }
                catch (Exception)
                {
                    Console.WriteLine("Add element failed");
                    throw;
                }

                // A negative vert1 from AddEdge is treated as failure; on success the new end
                // inherits growth data through SetNextDataNode.
                if(vert1 >= 0)
                {
                    addedGraphElement = true;
                    SetNextDataNode(oldPt, newPt);
                }
            }
            return addedGraphElement;
        }

        public void AddEdge(PointD pt1, PointD pt2)
        {
            // Seeds an initial street and gives each end a fresh DataNode when it has none; the
            // second end's AngleToGrow is negated, so the two ends of a seed street grow with
            // opposite angle offsets.
            if(pt1.X == pt2.X & pt1.Y == pt2.Y)
            {
                return;
            }
            Graph.AddEdge(pt1, pt2);
            if (!_refNodes.ContainsKey(pt1))
            {
                DataNode tempDataNode = new DataNode();
                _refNodes.Add(pt1, tempDataNode);
            }
            if (!_refNodes.ContainsKey(pt2))
            {
                DataNode tempDataNode = new DataNode();
                tempDataNode.AngleToGrow *= -1;
                _refNodes.Add(pt2, tempDataNode);
            }

        }

        /// <summary>
        /// Cleans up graph until there are no changes made after a certain amount of iterations.
        /// </summary>
        public void CleanUp()
        {
            bool changesMade = true;
            int currentIteration = 0;
            while (changesMade && currentIteration < 10)
            {
                currentIteration += 1;

                bool findNearPoints = false;
                bool findPointsToPoints = false;
                bool findNearLinesToLine = false;

                if (findNearPoints || findPointsToPoints || findNearLinesToLine)
                {
                    changesMade = true;
                }
                else
                {
                    changesMade = false;
                }
            }
        }

        /// <summary>
        /// Cleans up points that are too close to a line. Makes use of QGraph (UndirectedGraph).
        /// </summary>
        /// <returns>Returns true if changes were made.</returns>
        private bool CleanNearPointsToLine()
        {
            // Works on QGraph. For each line, every dead-end vertex (degree 1) that is not one of
            // its ends, lies closer than _minDist - 1 and projects strictly inside it has the line
            // NearestLineToPoint returns for it removed, in whichever direction it is stored.
            // Lines are taken once at the start, so removed edges are still visited.
            var tempEdges = QGraph.Edges.ToArray();
            var tempLines = new List<Line2D>();
            foreach (var edge in tempEdges)
            {
                tempLines.Add(new Line2D(edge.Source, edge.Target));
            }
            var tempPoints = QGraph.Vertices.ToList();
            Line2D curL;
            bool sucOperation = false;
            for (int i = 0; i < tempLines.Count; i++)
            {
                curL = tempLines[i];
                foreach (var pt in tempPoints)
                {
                    bool endPt = false;
                    if (pt == curL.Start | pt == curL.End) { endPt = true; }
                    if (!endPt)
                    {
                        double curDist = GeoAlgorithms2D.DistancePointToSegment(pt, curL.Start, curL.End, out var validPt);

                        if (validPt != curL.Start && validPt != curL.End && curDist < _minDist - 1 && QGraph.ContainsVertex(pt) && QGraph.AdjacentDegree(pt) == 1)
                        {
                            var curEdgeL = GeoAlgorithms2D.NearestLineToPoint(tempLines.ToArray(), pt, out curDist);
                            var curEdgeUnded = QGraph.Edges.ToList().Find(x => x.Source == curEdgeL.Start && x.Target == curEdgeL.End);
                            if (curEdgeUnded != null)
                            {
                                QGraph.RemoveEdge(curEdgeUnded);
                            }
                            else
                            {
                                var curEdgeUndedInv = QGraph.Edges.ToList().Find(x => x.Source == curEdgeL.End && x.Target == curEdgeL.Start);
                                if (curEdgeUndedInv != null)
                                {
                                    QGraph.RemoveEdge(curEdgeUndedInv);
                                }
                            }
                        }
                    }
                }
                // After each line, vertices left without edges are dropped from QGraph.
                tempPoints = QGraph.Vertices.ToList();
                foreach (var pt in tempPoints)
                {
                    if (QGraph.AdjacentDegree(pt) == 0)
                    {
                        QGraph.RemoveVertex(pt);
                    }
                }
            }
            return sucOperation;
        }

        private bool CleanNearPointsToPoints()
        {
            // Works on QGraph. The first remaining point gathers every other point closer than
            // _minDist; all edges leaving those points are removed, and the points' former
            // neighbours are joined to their average. For (0,0), (4,0) and (2,6) the average is
            // (2,2).
            List<Vector2d> oldPoints = new List<Vector2d>();
            oldPoints = QGraph.Vertices.ToList();
            bool pointRemovedAtAll = false;
            while (oldPoints.Count > 0)
            {
                var sortPoints = new List<Vector2d>();
                bool nearPoint = false;
                var curPointV = oldPoints[0];
                for (int i = 1; i < oldPoints.Count; i++)
                {
                    var otherPoint = oldPoints[i];
                    if (GeoAlgorithms2D.DistancePoints(curPointV, otherPoint) < _minDist)
                    {
                        if (sortPoints.Count == 0)
                        {
                            sortPoints.Add(curPointV);
                        }
                        sortPoints.Add(otherPoint);
                        nearPoint = true;
                    }
                }

                if (nearPoint)
                {
                    List<Vector2d> connectingPoints = new List<Vector2d>();
                    foreach (var firstVert in sortPoints)
                    {
                        var neighbs = QGraph.GetNeighbors(firstVert);
                        connectingPoints.AddRange(neighbs);
                        foreach (var secVert in neighbs)
                        {
                            var removingEdge = QGraph.Edges.ToList().Find(x => x.Source == firstVert && x.Target == secVert);
                            if(removingEdge != null)
                            {
                                QGraph.RemoveEdge(removingEdge);
                                pointRemovedAtAll = true;
                            }
                        }
                    }

                    Vector2d midPt = new Vector2d();
                    foreach (var sortPt in sortPoints)
                    {
                        midPt += sortPt;
                    }
                    midPt /= sortPoints.Count;

                    var existingLinesList = Graph.ToLines().ToList();

                    foreach (var conPt in connectingPoints)
                    {
                        QuickGraph.UndirectedEdge<Vector2d> newEdge = new QuickGraph.UndirectedEdge<Vector2d>(midPt, conPt);
                        var sameEdge = QGraph.Edges.ToList().Find(x => x.Source == midPt && x.Target == conPt);
                        if (sameEdge == null)
                        {
                            QGraph.AddVerticesAndEdge(newEdge);
                        }
                    }
                }
                // Only the first point leaves the work list, so other members of a merged cluster
                // are visited again later.
                oldPoints.Remove(curPointV);
            }
            // Vertices left with no edges are removed at the end.
            oldPoints = QGraph.Vertices.ToList();
            foreach (var pt in oldPoints)
            {
                if (QGraph.AdjacentDegree(pt) == 0)
                {
                    QGraph.RemoveVertex(pt);
                }
            }
            return pointRemovedAtAll;
        }

        private bool CleanNearLinesToLine()
        {
            // Works on Graph. For the first line in the list, a junction (more than one neighbour)
            // that is not one of its ends, lies closer than _minDist - 1 and projects strictly
            // inside it is moved onto the line. Its edges and the line are removed, and the graph
            // is rebuilt with the projection point joined to the junction's neighbours and to both
            // line ends. The method returns after the first such move.
            var oldEdges = Graph.ToLines().ToList();
            var points = Graph.Nodes.ToList();
            bool curChanged = false;
            bool lineRemovedAtAll = false;
            while (oldEdges.Count > 0)
            {
                curChanged = false;
                var curOwnLine = oldEdges[0];
                foreach (var pt in points)
                {
                    bool endPt = false;
                    if (pt == curOwnLine.Start | pt == curOwnLine.End) { endPt = true; }
                    if (!endPt)
                    {
                        double curDist = GeoAlgorithms2D.DistancePointToSegment(pt.ToVector2D(), curOwnLine.Start.ToVector2D(), curOwnLine.End.ToVector2D(), out var validPt);
                        var curVPt = validPt.ToPointD();
                        if (curVPt != curOwnLine.Start && curVPt != curOwnLine.End && curDist < _minDist - 1 && Graph.GetNeighbors(pt).Count > 1)
                        {
                            var connectedPts = Graph.GetNeighbors(pt).ToList();

                            SubdivisionEdge curEdge;
                            foreach (var connectPoint in connectedPts)
                            {
                                curEdge = Graph.FindEdge(pt, connectPoint);
                                var inverseCurEdge = Graph.FindEdge(connectPoint, pt);
                                if (curEdge != null && inverseCurEdge != null)
                                {
                                    // Only edges found in both directions are removed by key.
                                    Graph.RemoveEdge(curEdge.Key);
                                    lineRemovedAtAll = true;
                                }
                            }
                            curEdge = Graph.FindEdge(curOwnLine.Start, curOwnLine.End);
                            Graph.RemoveEdge(curEdge.Key);
                            connectedPts.Add(curOwnLine.Start);
                            connectedPts.Add(curOwnLine.End);

                            // The old junction's DataNode is dropped; the projection point gets
                            // none from this method.
                            if (_refNodes.ContainsKey(pt))
                            {
                                _refNodes.Remove(pt);
                            }

                            var tempEdges = Graph.ToLines();
                            var curEdgesList = tempEdges.ToList();
                            foreach (var connectPoint in connectedPts)
                            {
                                curEdgesList.Add(new LineD(curVPt, connectPoint));
                            }

                            tempEdges = curEdgesList.ToArray();
                            Graph = new Subdivision();
                            Graph = Subdivision.FromLines(tempEdges, 0);
                            curChanged = true;
                            return lineRemovedAtAll;
                        }
                    }
                }
                if (curChanged)
                {
                    oldEdges = Graph.ToLines().ToList();
                    points = Graph.Nodes.ToList();
                }
                else
                {
                    oldEdges.Remove(curOwnLine);
                }
            }
            return lineRemovedAtAll;
        }
        #endregion


        #region Grow Fractal subdiv
        /// <summary>
        /// Cleans up graph until there are no changes made after a certain amount of iterations.
        /// </summary>
        public void CleanUpSubdiv()
        {
            // Runs the three Subdiv passes in order, points to points, dead ends near lines, then
            // junctions near lines, repeating while any reports a change, for at most ten rounds.
            bool changesMade = true;
            int currentIteration = 0;
            while (changesMade && currentIteration < 10)
            {
                currentIteration += 1;

                bool findPointsToPoints = CleanNearPointsToPointsSubdiv();
                bool findNearPoints = CleanNearPointsToLineSubdiv();
                bool findNearLinesToLine = CleanNearLinesToLineSubdiv();

                if (findNearPoints || findPointsToPoints || findNearLinesToLine)
                {
                    changesMade = true;
                }
                else
                {
                    changesMade = false;
                }
            }
        }

        /// <summary>
        /// Cleans up points that are too close to a line.
        /// </summary>
        /// <returns>Returns true if changes were made.</returns>
        private bool CleanNearPointsToLineSubdiv()
        {
            // For each line, a dead end (one neighbour) that is not an end of it, lies closer than
            // _minDist - 1 and projects strictly inside it loses the edge FindNearestEdge returns
            // for it, along with its DataNode. With _minDist 10 the limit is 9. Lines and points
            // are taken once at the start and not refreshed.
            var tempLines = Graph.ToLines().ToList();
            var tempPoints = Graph.Nodes.ToList();
            LineD curL;
            DataNode curDataN;
            bool sucOperation = false;
            for (int i = 0; i < tempLines.Count; i++)
            {
                curL = tempLines[i];
                curDataN = new DataNode();
                foreach (var pt in tempPoints)
                {
                    bool endPt = false;
                    if (pt == curL.Start | pt == curL.End) { endPt = true; }

                    if (!endPt)
                    {
                        double curDist = GeoAlgorithms2D.DistancePointToSegment(pt.ToVector2D(), curL.Start.ToVector2D(), curL.End.ToVector2D(), out var validPt);
                        var curVPt = validPt.ToPointD();

                        if (curVPt != curL.Start && curVPt != curL.End && curDist < _minDist - 1 && Graph.GetNeighbors(pt).Count == 1)
                        {
                            var curEdge = Graph.FindNearestEdge(pt, out curDist);
                            if (curEdge != null && Graph.RemoveEdge(curEdge.Key))
                            {
                                if (_refNodes.ContainsKey(pt))
                                {
                                    _refNodes.Remove(pt);
                                }
                                sucOperation = true;
                            }
                        }
                    }
                }
            }
            return sucOperation;
        }

        private bool CleanNearLinesToLineSubdiv()
        {
            // Same move of a junction onto a nearby line as CleanNearLinesToLine, but the
            // junction's DataNode, or a fresh one if it had none, is carried to the projection
            // point. It returns after the first move, and CleanUpSubdiv calls it again in its next
            // round.
            var oldEdges = Graph.ToLines().ToList();
            var points = Graph.Nodes.ToList();
            bool curChanged = false;
            bool succOperation = false;
            DataNode curDataN;
            int safetyBreak = 0;
            while (oldEdges.Count > 0)
            {
                safetyBreak += 1;
                curChanged = false;
                var curOwnLine = oldEdges[0];
                curDataN = new DataNode();
                foreach (var pt in points)
                {
                    bool endPt = false;
                    if (pt == curOwnLine.Start | pt == curOwnLine.End) { endPt = true; }
                    if (!endPt)
                    {
                        double curDist = GeoAlgorithms2D.DistancePointToSegment(pt.ToVector2D(), curOwnLine.Start.ToVector2D(), curOwnLine.End.ToVector2D(), out var validPt);
                        var curVPt = validPt.ToPointD();
                        if (curVPt != curOwnLine.Start && curVPt != curOwnLine.End && curDist < _minDist - 1 && Graph.GetNeighbors(pt).Count > 1)
                        {
                            if (_refNodes.ContainsKey(pt))
                            {
                                curDataN = _refNodes[pt];
                            }
                            var connectedPts = Graph.GetNeighbors(pt).ToList(); ;

                            SubdivisionEdge curEdge;
                            foreach (var connectPoint in connectedPts)
                            {
                                curEdge = Graph.FindEdge(pt, connectPoint);
                                var inverseCurEdge = Graph.FindEdge(connectPoint, pt);
                                if (curEdge != null && inverseCurEdge != null)
                                {
                                    Graph.RemoveEdge(curEdge.Key);
                                    succOperation = true;
                                }
                            }
                            curEdge = Graph.FindEdge(curOwnLine.Start, curOwnLine.End);
                            Graph.RemoveEdge(curEdge.Key);
                            connectedPts.Add(curOwnLine.Start);
                            connectedPts.Add(curOwnLine.End);

                            if (_refNodes.ContainsKey(pt))
                            {
                                _refNodes.Remove(pt);
                            }
                            // The projection point keeps any entry it already had.
                            if (!_refNodes.ContainsKey(curVPt))
                            {
                                _refNodes.Add(curVPt, curDataN);
                            }

                            var tempEdges = Graph.ToLines();
                            var curEdgesList = tempEdges.ToList();

                            foreach (var connectPoint in connectedPts)
                            {
                                curEdgesList.Add(new LineD(curVPt, connectPoint));
                            }

                            tempEdges = curEdgesList.ToArray();
                            Graph = new Subdivision();
                            Graph = Subdivision.FromLines(tempEdges, 0);
                            curChanged = true;
                            return succOperation;
                        }
                    }
                }
                if (curChanged)
                {
                    oldEdges = Graph.ToLines().ToList();
                    points = Graph.Nodes.ToList();
                }
                else
                {
                    oldEdges.Remove(curOwnLine);
                }
            }
            return succOperation;
        }

        private bool CleanNearPointsToPointsSubdiv()
        {
            // Merges each cluster of vertices closer than _minDist to the first remaining point
            // into their average. Neighbours inside the cluster are left out when reconnecting, so
            // the merged point gets no edge to itself; the first point's DataNode, if any, moves
            // to the average, and the other members' entries are dropped.
            List<PointD> oldPoints = Graph.Vertices.Keys.ToList();
            bool nearPoint;
            bool pointRemovedAtAll = false;
            while (oldPoints.Count > 0)
            {
                var sortPoints = new List<PointD>();
                nearPoint = false;
                var curPoint = oldPoints[0];
                var curDataN = new DataNode();
                for (int i = 1; i < oldPoints.Count; i++)
                {
                    var otherPoint = oldPoints[i];
                    // Distance is measured from the cluster's first point only, so two members can
                    // be farther apart than _minDist: with _minDist 5, points at -4 and +4 along a
                    // line both join a cluster at 0.
                    if (Graph.GetDistance(curPoint, otherPoint) < _minDist)
                    {
                        if (sortPoints.Count == 0)
                        {
                            sortPoints.Add(curPoint);
                            if (_refNodes.ContainsKey(curPoint))
                            {
                                curDataN = _refNodes[curPoint];
                            }
                        }
                        sortPoints.Add(otherPoint);
                        nearPoint = true;
                    }
                }

                if (nearPoint)
                {
                    List<PointD> connectingPoints = new List<PointD>();
                    foreach (var firstVert in sortPoints)
                    {
                        var neighbs = Graph.GetNeighbors(firstVert).ToList();
                        connectingPoints.AddRange(neighbs.Where(n => !sortPoints.Contains(n)));
                        foreach (var secVert in neighbs)
                        {
                            var removingEdge = Graph.FindEdge(firstVert, secVert);
                            if(removingEdge != null)
                            {
                                Graph.RemoveEdge(removingEdge.Key);
                                pointRemovedAtAll = true;
                            }
                        }
                        if (_refNodes.ContainsKey(firstVert))
                        {
                            _refNodes.Remove(firstVert);
                        }
                    }

                    PointD midPt = new PointD();
                    foreach (var sortPt in sortPoints)
                    {
                        midPt = midPt.Add(sortPt);
                    }
                    // The members are summed and scaled by one over their count, e.g. (0,0) and
                    // (6,2) give (3,1).
                    double inverseCount = 1.0 / sortPoints.Count;
                    midPt = midPt.MultiplyD(inverseCount);

                    if (!_refNodes.ContainsKey(midPt))
                    {
                        _refNodes.Add(midPt, curDataN);
                    }

                    var existingLinesArray = Graph.ToLines();
                    var existingLinesList = existingLinesArray.ToList();
                    foreach (var connectPoint in connectingPoints)
                    {
                        existingLinesList.Add(new LineD(midPt, connectPoint));
                    }

                    existingLinesArray = existingLinesList.ToArray();

                    // The graph is rebuilt from its remaining lines plus one line from the average
                    // to each outside neighbour; 0 tolerance joins only exactly equal end points.
                    Graph = new Subdivision();
                    Graph = Subdivision.FromLines(existingLinesArray, 0);
                }
                // Only the first point leaves the work list; other members stay and are tested
                // again even though their edges are gone.
                oldPoints.Remove(curPoint);
            }
            return pointRemovedAtAll;
        }

        #endregion
    }
}
