/*
 * Grows a street network inside a closed border polygon by following a list of instruction nodes,
 * each giving an angle, a length, a parent index and a connectivity cap. Two representations are
 * used. GrowStreetPatternNew and GrowStreetPatternWithParcels build a QuickGraph undirected graph
 * through AddGraphElement, which snaps every new segment to nearby vertices, edges, crossings and
 * the outer border. GrowStreetPatternSubdiv and GrowStreetPatternBasic grow the Tektosyne
 * Subdivision in Graph through AddGraphElements and ConnectNew. Every grow method aims a new
 * street into the widest angular gap at the parent vertex. _refNodes holds per-vertex growth data
 * and has to be updated whenever Graph vertices are moved, merged or rebuilt. The cleanup methods
 * merge close points and reattach dangling ends, and the first constructor writes limits into the
 * static ControlParameters.
 */
using System;
using System.Collections.Generic;

using OpenTK; // containing Vector2d
using Tektosyne.Geometry; // containing PointD class and Subdivision class
using Tektosyne; // containing math utility
using ZalmeVan.Evaluation;
using ZalmeVan.Geometry;

using System.Linq;
using QuickGraph; // containing undirected graph and algorithms

namespace OptimizationGH
{
    /// <summary>
    /// One street network being grown, together with its border polygons, distance and angle
    /// thresholds, optional topography and per-vertex growth data. Graph and QGraph are alternative
    /// stores: the Subdivision grow methods and their cleanups work on Graph, while the QuickGraph
    /// grow methods assign their result to QGraph.
    /// </summary>
    [Serializable]
    class StreetPatternAbs
    {
        /// <summary>
        /// Tektosyne subdivision used by GrowStreetPatternSubdiv, GrowStreetPatternBasic,
        /// ConnectNew and the Subdiv cleanups. ConnectNew and several cleanups replace it with a
        /// subdivision rebuilt from a line list, so a reference or edge key taken earlier can be
        /// stale after those calls.
        /// </summary>
        public Subdivision Graph { get; set; }
        /// <summary>
        /// Set at the end of GrowStreetPatternNew and GrowStreetPatternWithParcels to the graph
        /// just grown, or rebuilt from Graph by SubdivisionToQGraph. CleanNearPointsToLine and
        /// CleanNearPointsToPoints modify it in place.
        /// </summary>
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> QGraph { get; set; }

        /// <summary>
        /// Rotation-symmetry flags, read only in GrowStreetPatternBasic. The right flag is tested
        /// first, so when both are true the right-hand rule applies.
        /// </summary>
        private bool _rotSymmetryL;
        private bool _rotSymmetryR;
        /// <summary>
        /// Snap radius. Points or edges closer than this are merged or connected. The first
        /// constructor overwrites the initial value, and the QuickGraph grow methods drop it to 1
        /// while they write the border and seed streets.
        /// </summary>
        private double _minDist = ControlParameters.MinDistance;
        /// <summary>
        /// Smallest free gap, in degrees, that a vertex must keep between its streets for a new
        /// branch to start there. The second constructor keeps this default of 80.
        /// </summary>
        private double _minAngle = 80.0;

        /// <summary>
        /// Closed polygon the network grows in. AddGraphElements calls ContainsPoint on it, so
        /// Subdivision growth needs a border. AddGraphElement clips segments against its edges.
        /// </summary>
        private Poly2D _border;
        /// <summary>
        /// Wider polygon inside which snapped end points may land. If it is null, the three
        /// snapping passes in AddGraphElement leave the end point where it is.
        /// </summary>
        private Poly2D _outerBorder;

        /// <summary>
        /// Growth data keyed by Subdivision vertex position: the angle and length a street started
        /// from that vertex uses. AddEdge and SetNextDataNode create entries, and ConnectNew and
        /// the merge cleanups move them. GrowStreetPatternSubdiv and GrowStreetPatternBasic stop
        /// when the parent point has no entry.
        /// </summary>
        Dictionary<PointD, DataNode> _refNodes;

        // topology points (if slope analysis is enabled)
        private Vector3d[,] _topoPoints;

        // list of functions for problem-specific constraints
        List<Func<Vector2d, Vector2d, Vector2d>> _cusomFunctions;

        /// <summary>
        /// constructor for the street network
        /// </summary>
        /// <param name="mE">max Edge: the street network will can be divided to maximal e equal edges (e is between 2 and 4)</param>
        /// <param name="mD">min Distancea: the minimal distance between two streetPoints if two points will be grow within the distance, they will connect - e.g. 100 [m]</param>
        /// <param name="mA">min Angle: the minimale Angle between two streets from the same point - e.g. 80 [degree]</param>
        /// <param name="maxL">the max length of a street - e.g. 200 [m]</param>
        /// <param name="minL">the min length of a street - e.g. 20 [m]</param>
        /// <param name="rSL">rotationsymmetry left: each street crossing will create an equal angle between the new part <br></br> - e.g. existing angle are 30.80.50, the new angle will be 40.15.15 and the creating continues on the left side</param>
        /// <param name="rSR">see rSL - the creating continues on the right side</param>
        /// <param name="bord">border of new part: a polyline (closed) where the street network can grow e.g. the area between two roads</param>
        /// <param name="outerBorder">outbord of new part: if an outbord is defined while generating a subset of the district it is possible to extend the domain - e.g. when otherwise cul-de-sac would have developed</param>
        /// <param name="maxHighDiff">maximum height difference per road segment</param>
        /// <param name="topoPoints">grid of topography points used for the slope constraint</param>
        /// <param name="customFunctions">optional set of functions to be applied to each newly grown segment (additional constraints)</param>
        public StreetPatternAbs(int mE, int rA, double mD, double mA, int maxL, int minL, bool rSL, bool rSR, Poly2D bord, Poly2D outerBorder = null, int maxHighDiff = int.MaxValue, Vector3d[,] topoPoints = null, List<Func<Vector2d, Vector2d, Vector2d>> customFunctions = null)
        {
            // MaxChilds is static, so this value becomes the degree cap for every later snapping
            // check in AddGraphElement, GrowStreetPatternSubdiv, GrowStreetPatternBasic and
            // ConnectNew, even on other instances.
            ControlParameters.MaxChilds = mE;
            _minDist = mD;
            _minAngle = mA;

            _rotSymmetryL = rSL;
            _rotSymmetryR = rSR;

            // With no border both border fields stay null. The outer-border snapping in
            // AddGraphElement is then skipped.
            if (bord != null)
            {
                _border = bord;

                if (outerBorder != null)
                {
                    _outerBorder = outerBorder;
                }
                else
                {
                    // Without an explicit outer border, one is derived from the inner border
                    // offset by 1.0.
                    _outerBorder = _border.Clone();
                    _outerBorder.Offset(1.0f);
                }
            }

            // The subdivision starts empty. Seed streets enter it through AddEdge, called directly
            // or from GrowStreetPatternSubdiv.
            Graph = new Subdivision();

            _refNodes = new Dictionary<PointD, DataNode>();

            // The slope check in AddGraphElement and GrowStreetPatternBasic runs only when this
            // grid is present, no custom functions are set and ControlParameters.MaxSlope,
            // assigned next, is below int.MaxValue. The default maxHighDiff of int.MaxValue
            // therefore turns slope checks off.
            _topoPoints = topoPoints;

            // maximum height difference for slope constraint
            ControlParameters.MaxSlope = maxHighDiff;

            // add custom functions 
            _cusomFunctions = customFunctions;
        }
        /// <summary>
        /// constructor for a urban pattern
        /// </summary>
        /// <param name="bord">border of new part: a polyline (closed) where the street network can grow e.g. the area between two roads</param>
        /// <param name="outerBorder">outbord of new part: if an outbord is defined while generating a subset of the district it is possible to extend the domain - e.g. when otherwise cul-de-sac would have developed</param>
        /// <param name="customFunctions">optional set of functions to be applied to each newly grown segment (additional constraints)</param>
        public StreetPatternAbs(Poly2D bord, Poly2D outerBorder = null, Vector3d[,] topoPoints = null, List<Func<Vector2d, Vector2d, Vector2d>> customFunctions = null)
        {
            // Same border setup as the first constructor. This constructor leaves
            // ControlParameters untouched, so MaxChilds and MaxSlope keep whatever values were set
            // before.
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
                    _outerBorder.Offset(1.0f);
                }
            }

            Graph = new Subdivision();

            _refNodes = new Dictionary<PointD, DataNode>();

            _topoPoints = topoPoints;

            // add custom functions 
            _cusomFunctions = customFunctions;
        }

        /// <summary>
        /// post process for plotting and addtional far growing
        /// </summary>
        public void SubdivisionToQGraph()
        {
            // QGraph is replaced, not merged. Each subdivision line becomes one undirected edge,
            // and AddVerticesAndEdge adds missing end points. Because Vector2d compares by value,
            // lines that share an end point join at the same vertex.
            QGraph = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>();
            LineD[] allLines = Graph.ToLines();

            for (int i = 0; i < allLines.Count(); i++)
            {
                UndirectedEdge<Vector2d> curUEdge = new UndirectedEdge<Vector2d>(allLines[i].Start.ToVector2D(), allLines[i].End.ToVector2D());
                QGraph.AddVerticesAndEdge(curUEdge);
            }
        }

        /// <summary>
        /// core function for generating street patterns - abstract instructions
        /// </summary>
        /// <param name="instructTree">the instructions calculated from the lsystem tree</param>
        /// <param name="iniStreets">the initail point which should be connected</param>
        public void GrowStreetPatternNew(ChromosomeNetworkMultiAbs instructTree, UndirectedEdge<Vector2d> iniStreets)
        {
            // The false argument turns off parallel edges, so a second edge between the same two
            // vertices is not added.
            UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> curGraph = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>(false);

            // reset
            foreach (InstructionNodeAbsolute curNode in instructTree.nodes)
            {
                // Only Closed is reset. A Divider drawn in an earlier run stays on its node, so a
                // reused instruction tree repeats its rotation-symmetry choices.
                curNode.Closed = false;
            }

            // first write border to graph:
            double tempMinDist = _minDist;
            // While the border and seed street are written, a 1-unit snap radius keeps those fixed
            // points from being pulled onto each other. The real radius is restored once both have
            // been added.
            _minDist = 1;
            if (_border != null)
            {
                foreach (Line2D curEdge in _border.Edges)
                {
                    UndirectedEdge<Vector2d> curUEdge = new UndirectedEdge<Vector2d>(curEdge.Start, curEdge.End);
                    AddGraphElement(curEdge.Start, curEdge.End, null, curGraph, true);
                }
            }
            
            // add point 
            UndirectedEdge<Vector2d> curStreets = iniStreets;
            // AddGraphElement takes the new point first and the parent second, so the seed's
            // Target becomes the parent vertex. If Target is not yet a vertex, it is snapped onto
            // a border edge within 1 unit and that edge is split there.
            AddGraphElement(curStreets.Source, curStreets.Target, null, curGraph, false);

            // store grow orientation
            Dictionary<long, Tuple<double, Vector2d>> orientationDic = new Dictionary<long, Tuple<double, Vector2d>>(instructTree.nodes.Count());

            // Heading bookkeeping starts here: each instruction index maps to an absolute heading
            // in degrees and the end point computed from it. Children later extend from this
            // stored point and heading, not from the graph geometry. Example: Angle 450 gives 450
            // % 360 = 90 degrees, forward vector (0, 1), and with Length 50 the point is Source +
            // (0, 50).
            InstructionNodeAbsolute firstNode = instructTree.nodes[0];
            double orientation = (firstNode.Angle % 360);
            double orientationinRadians = (orientation / 180) * Math.PI;
            Vector2d curForward = new Vector2d(Math.Cos(orientationinRadians), Math.Sin(orientationinRadians));
            Vector2d initialPoint = curStreets.Source + curForward * firstNode.Length;
            orientationDic[firstNode.Index] = new Tuple<double, Vector2d>(orientation, initialPoint);

            // if street is initial, use extra rule
            Tuple<double, Vector2d> init = orientationDic[firstNode.Index];
            // The second node's heading is measured from the reversed first heading: (360 + (h1 -
            // 180) + a2) % 360. Example: h1 = 90 and a2 = 90 give (360 - 90 + 90) % 360 = 0, so
            // the second street runs along +X from the first end point. The leading 360 keeps the
            // sum positive for any h1 in 0..359 and a2 of at least -180.
            double orientationSec = (360 + (init.Item1 - 180) + instructTree.nodes[1].Angle) % 360;
            double orientationinRadiansSec = (orientationSec / 180) * Math.PI;
            Vector2d curForwardSec = new Vector2d(Math.Cos(orientationinRadiansSec), Math.Sin(orientationinRadiansSec));
            Vector2d initialPointSec = init.Item2 + curForwardSec * instructTree.nodes[1].Length;
            orientationDic[instructTree.nodes[1].Index] = new Tuple<double, Vector2d>(orientationSec, initialPointSec);

            _minDist = tempMinDist;

            // last grown point, reused if the parent orientation is unknown
            Vector2d newPoint = initialPointSec;

            // Nodes are handled in list order, so a parent must come before its children for its
            // Position and Closed flag to be set when they are reached.
            for (int i = 0; i < instructTree.nodes.Count(); i++)
            {
                bool splitOn = true;
                InstructionNodeAbsolute curInstructNode = instructTree.nodes[i];
                // A linear search on every iteration makes the loop quadratic in the node count.
                InstructionNodeAbsolute parentInstructNode = instructTree.nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == curInstructNode.ParentIndex);
                // A child whose parent index is absent from the list is skipped but not closed.
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode == null)
                {
                    continue;
                }

                // Closing spreads down the tree: once a parent is closed, each of its descendants
                // is closed when reached.
                if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed)
                {
                    curInstructNode.Closed = true;
                    continue;
                }

                // Root nodes (ParentIndex below 0) match none of these branches and add nothing
                // themselves.
                if (curInstructNode.ParentIndex >= 0 && !parentInstructNode.Closed)
                {
                    // Position is the end point AddGraphElement stored when the parent's own
                    // segment was placed.
                    Vector2d parentVert = parentInstructNode.Position;

                    int degree = 0;
                    // if parentVert is not null, neighbors have to be found
                    if (curGraph.ContainsVertex(parentVert))
                    {
                        // If the parent position is not a graph vertex, the degree stays 0 and the
                        // cap check passes.
                        degree = curGraph.AdjacentDegree(parentVert);
                    }

                    // if the node has reached the maximal number of children connections, end further growing
                    if (degree >= parentInstructNode.MaxConnectivity)
                    {
                        // A full parent is closed together with the child, so the parent's
                        // remaining children are closed by the earlier check without further
                        // degree tests.
                        parentInstructNode.Closed = true;
                        curInstructNode.Closed = true;
                        continue;
                    }

                    double maxAngle = 0;
                    double gridAngle = 0;
                    List<double> allAngle = new List<double>();
                    Vector2d firstUE;
                    // The reference direction for angles is the grandparent's position. A parent
                    // that is a root has no grandparent, so its first graph neighbour is used
                    // instead. If it has no neighbour, the child is skipped without being closed.
                    if (parentInstructNode.ParentIndex == -1)
                    {
                        List<Vector2d> parentNeighbor = curGraph.GetNeighbors(parentVert);
                        if (parentNeighbor.Count == 0)
                        {
                            continue;
                        }
                        firstUE = parentNeighbor[0]; // for the first street, no parentStreet is given, find neighbor vert, which is the right direction
                    }
                    else
                    {
                        firstUE = instructTree.nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == parentInstructNode.ParentIndex).Position;
                    }


                    // The neighbours are read again from the graph. Their count decides between
                    // the single-street rule and the gap search.
                    List<Vector2d> neighbors = curGraph.GetNeighbors(parentVert); // new grow Segment should be orthogonal to actual
                    int n = neighbors.Count;
                    if (n == 1)
                    {
                        // With one street, gridAngle 180 cancels the -180 in the heading formula
                        // below, so the child heading is the parent heading plus the instruction
                        // angle. Example: parent heading 0 and Angle 90 give (360 - 180 + 180 +
                        // 90) % 360 = 90.
                        gridAngle = 180; // if only 1 street connects, the followed street will have a orthogonal angle (90degree)
                    }
                    else
                    {
                        // The loop starts at index 1 and measures every other neighbour from
                        // firstUE around parentVert. AngleBetween gives radians, which are
                        // converted to degrees and wrapped into 0..360.
                        for (int idx = 1; idx < n; idx++)
                        {
                            Vector2d secUE = neighbors[idx];
                            double angle = GeoAlgorithms2D.AngleBetween(firstUE, secUE, parentVert);

                            angle = (180 / Math.PI) * angle;
                            if (angle < 0)
                            {
                                angle = 360 + angle;
                            }
                            allAngle.Add(angle);

                            // store maximum angle
                            if (angle > maxAngle)
                            {
                                maxAngle = angle; // maximum angle
                            }
                        }
                        // Adding 0 and 360 as bounds turns the sorted list into edges of angular
                        // sectors around the vertex, including the sector that wraps past the
                        // reference direction. The comparison sorts ascending.
                        allAngle.Add(0);
                        allAngle.Add(360);
                        allAngle.Sort(new Comparison<double>((y, x) => y.CompareTo(x)));

                        // find maximum angle
                        double gridMaxAngle = allAngle[1];
                        // The search starts with the first sector (0 to allAngle[1]) and keeps the
                        // widest one together with the index of its lower bound. Example:
                        // neighbours at 90 and 180 degrees give [0, 90, 180, 360], sectors 90, 90
                        // and 180, so the widest is 180 with lower bound index 2.
                        int gridMaxAngleIndex = 0;

                        for (int x = 2; x < allAngle.Count; x++)
                        {
                            double diff = allAngle[x] - allAngle[x - 1];
                            if (gridMaxAngle < diff)
                            {
                                gridMaxAngle = diff;
                                gridMaxAngleIndex = x - 1;
                            }
                        }

                        // A widest sector below _minAngle means the vertex is already crowded. The
                        // node is then closed instead of grown.
                        if (gridMaxAngle < _minAngle)
                        {
                            splitOn = false;
                        }

                        // rotation-symmetric grid
                        if (gridMaxAngle >= 260)
                        {
                            // A sector of 260 degrees or more is split into quarter turns. divider
                            // = ceil(gap / 90), and a random Divider in [0, divider) is drawn once
                            // per node and then reused. Example: a gap of 270 gives divider 3, so
                            // the sector becomes 90, 180 or 270 degrees and the bisector lies 45,
                            // 90 or 135 degrees past the lower bound.
                            int divider = Convert.ToInt16(Math.Ceiling(gridMaxAngle / 90) - 0);

                            // set controlParameters for children propagation
                            if (curInstructNode.Divider == -1)
                            {
                                curInstructNode.Divider = ChromosomeNetworkMultiAbs.rand.Next(divider);
                            }
                            gridMaxAngle = 90 + curInstructNode.Divider * 90;
                        }

                        // The new direction bisects the chosen sector. Example continued: 180 / 2
                        // + allAngle[2] = 90 + 180 = 270 degrees from the reference.
                        gridAngle = (gridMaxAngle / 2) + allAngle[gridMaxAngleIndex];
                    }

                    if (splitOn)
                    {
                        // The new point is built from the parent's stored heading and end point,
                        // so it can differ from parentVert if AddGraphElement snapped the parent's
                        // segment elsewhere. The new heading and point are stored for this node's
                        // own children.
                        if (orientationDic.ContainsKey(curInstructNode.Parent.Index))
                        {
                            Tuple<double, Vector2d> init2 = orientationDic[curInstructNode.Parent.Index];
                            double orientation2 = (360 + (init2.Item1 - 180) + (gridAngle + curInstructNode.Angle)) % 360;
                            double orientationinRadians2 = (orientation2 / 180) * Math.PI;
                            Vector2d curForward2 = new Vector2d(Math.Cos(orientationinRadians2), Math.Sin(orientationinRadians2));
                            newPoint = init2.Item2 + curForward2 * curInstructNode.Length;
                            orientationDic[curInstructNode.Index] = new Tuple<double, Vector2d>(orientation2, newPoint);
                        }

                        // restore centerline and add rest of street pattern
                        AddGraphElement(newPoint, parentVert, curInstructNode, curGraph);
                    }
                    else
                    {
                        curInstructNode.Closed = true;
                    }
                }
            }
            // The grown graph is published as QGraph before the checks below run.
            QGraph = curGraph;

            List<UndirectedEdge<Vector2d>> allEdgesField = QGraph.Edges.ToList();
            List<Line2D> allLine = new List<Line2D>();
            foreach (UndirectedEdge<Vector2d> curUEdge in allEdgesField)
            {
                Line2D curLine = new Line2D(curUEdge.Source, curUEdge.Target);
                allLine.Add(curLine);
            }

            for (int i = 0; i < allEdgesField.Count; i++)
            {
                UndirectedEdge<Vector2d> testEdge = allEdgesField[i];

                bool removeEdge = false;

                // remove overlapping streets
                if (GeoAlgorithms2D.IntersectLines(new Line2D(testEdge.Source, testEdge.Target), allLine.ToArray(), null).Count != 0)
                {
                    removeEdge = true;
                }
                // remove not connected edge
                if (!curGraph.ContainsVertex(testEdge.Source) | !curGraph.ContainsVertex(testEdge.Target))
                {
                    removeEdge = true;
                }
                // remove overlapping edges
                if (curGraph.Edges.ToList().Find(x => x.Source == testEdge.Target && x.Target == testEdge.Source) != null)
                {
                    removeEdge = true;
                }
            }
        }

        /// <summary>
        /// core function for generating street patterns - absolute instructions and multi parcel activation
        /// </summary>
        /// <param name="instructTree">the instructions calculated from the lsystem tree</param>
        /// <param name="iniStreets">the initial segment, at which left and right sides next segments will grow</param>
        public void GrowStreetPatternWithParcels(ChromosomeNetworkMultiAbs instructTree, UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> iniStreets)
        {
            // Same flow as GrowStreetPatternNew, except that seed streets come from a graph and
            // new directions are measured from graph neighbours instead of stored headings.
            UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> curGraph = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>(false);

            // reset
            foreach (InstructionNodeAbsolute curNode in instructTree.nodes)
            {
                // Only Closed is reset. Divider values from earlier runs carry over.
                curNode.Closed = false;
            }

            // first write border to graph:
            double tempMinDist = _minDist;
            // A 1-unit snap radius is used while the border and seed streets are added, and the
            // real radius is restored afterwards.
            _minDist = 1;
            if (_border != null)
            {
                foreach (Line2D curEdge in _border.Edges)
                {
                    UndirectedEdge<Vector2d> curUEdge = new UndirectedEdge<Vector2d>(curEdge.Start, curEdge.End);
                    AddGraphElement(curEdge.Start, curEdge.End, null, curGraph, true);
                }
            }

            // add first street element
            foreach (UndirectedEdge<Vector2d> curUEdge in iniStreets.Edges)
            {
                // Edge counts before and after show whether the seed edge was placed. If it was
                // not, the seed is retried with its ends swapped, which makes the other end the
                // parent vertex that gets snapped.
                int beforeEdgeCount = curGraph.EdgeCount;
                AddGraphElement(curUEdge.Source, curUEdge.Target, null, curGraph, false);
                int afterEdgeCount = curGraph.EdgeCount;
                if (beforeEdgeCount == afterEdgeCount)
                {
                    AddGraphElement(curUEdge.Target, curUEdge.Source, null, curGraph, false);
                }

            }

            _minDist = tempMinDist;

            for (int i = 0; i < instructTree.nodes.Count; i++)
            {
                bool splitOn = true;
                InstructionNodeAbsolute curInstructNode = instructTree.nodes[i];
                InstructionNodeAbsolute parentInstructNode = instructTree.nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == curInstructNode.ParentIndex);
                // Proceeds for root nodes and for children whose parent is present. A missing
                // parent skips the child without closing it.
                if (curInstructNode.ParentIndex < 0 || parentInstructNode != null)
                {
                    if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed)
                    {
                        curInstructNode.Closed = true;
                        continue;
                    }
                    if (curInstructNode.ParentIndex >= 0 && !parentInstructNode.Closed)
                    {
                        Vector2d parentVert = parentInstructNode.Position;

                        int degree = 0;
                        // if parentVert is not null, neighbors have to be found
                        if (curGraph.ContainsVertex(parentVert))
                        {
                            // A parent position that is not yet a graph vertex counts as degree 0.
                            degree = curGraph.AdjacentDegree(parentVert);
                        }

                        // if the node has reached the maximal number of children connections, end further growing
                        if (degree >= parentInstructNode.MaxConnectivity)
                        {
                            // A full parent is closed along with the child, so its other children
                            // are closed when reached.
                            parentInstructNode.Closed = true;
                            curInstructNode.Closed = true;
                            continue;
                        }

                        double maxAngle = 0;
                        double gridAngle = 0;
                        List<double> allAngle = new List<double>();
                        // Default zero vector, replaced in both branches below.
                        Vector2d firstUE = new Vector2d();
                        // Root parents take their first graph neighbour as the reference direction
                        // and are skipped while they have none. Other parents use the
                        // grandparent's position.
                        if (parentInstructNode.ParentIndex == -1)
                        {
                            List<Vector2d> parentNeighbor = curGraph.GetNeighbors(parentVert);
                            if (parentNeighbor.Count == 0)
                            {
                                continue;
                            }
                            firstUE = parentNeighbor[0]; // for the first street, no parentStreet is given, find neighbor vert, which is the right direction
                        }
                        else
                        {
                            firstUE = instructTree.nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == parentInstructNode.ParentIndex).Position;
                        }


                        List<Vector2d> neighbors = curGraph.GetNeighbors(parentVert);
                        int n = neighbors.Count;
                        if (n == 1)
                        {
                            // With one street the rotation below is 180 plus the instruction angle
                            // from the single neighbour, so Angle 0 continues straight through the
                            // parent.
                            gridAngle = 180; // if only 1 street connects, the followed street will have a orthogonal angle (90degree)
                        }
                        else
                        {
                            // Angles to the other neighbours, measured from firstUE and wrapped
                            // into 0..360 degrees. The same sector search as in
                            // GrowStreetPatternNew follows.
                            for (int idx = 1; idx < n; idx++)
                            {
                                Vector2d secUE = neighbors[idx];
                                double angle = GeoAlgorithms2D.AngleBetween(firstUE, secUE, parentVert);

                                angle = (180 / Math.PI) * angle;
                                if (angle < 0)
                                {
                                    angle = 360 + angle;
                                }
                                allAngle.Add(angle);

                                // store maximum angle
                                if (angle > maxAngle)
                                {
                                    maxAngle = angle; // maximum angle
                                }
                            }
                            allAngle.Add(0);
                            allAngle.Add(360);
                            allAngle.Sort(new Comparison<double>((y, x) => y.CompareTo(x)));

                            // find maximum angle
                            double gridMaxAngle = allAngle[1];
                            // Widest sector and its lower-bound index. Example: neighbours at 120
                            // and 240 give sectors of 120 each, and the first one (index 0) is
                            // kept because only strictly larger gaps replace it.
                            int gridMaxAngleIndex = 0;

                            for (int x = 2; x < allAngle.Count; x++)
                            {
                                double diff = allAngle[x] - allAngle[x - 1];
                                if (gridMaxAngle < diff)
                                {
                                    gridMaxAngle = diff;
                                    gridMaxAngleIndex = x - 1;
                                }
                            }

                            // A vertex whose free sectors are all below _minAngle is closed
                            // instead of grown.
                            if (gridMaxAngle < _minAngle)
                            {
                                splitOn = false;
                            }

                            // rotation-symmetric grid
                            if (gridMaxAngle >= 260)
                            {
                                // Wide sectors of 260 degrees or more are reduced to 90, 180 or
                                // more degrees using a Divider that is drawn once per node and
                                // then kept.
                                int divider = Convert.ToInt16(Math.Ceiling(gridMaxAngle / 90) - 0);

                                // set controlParameters for children propagation
                                if (curInstructNode.Divider == -1)
                                {
                                    curInstructNode.Divider = ChromosomeNetworkMultiAbs.rand.Next(divider);
                                }
                                gridMaxAngle = 90 + curInstructNode.Divider * 90;
                            }

                            // Bisector of the chosen sector. Example: sector 0..120 gives 60
                            // degrees from firstUE.
                            gridAngle = (gridMaxAngle / 2) + allAngle[gridMaxAngleIndex];
                        }

                        if (splitOn)
                        {
                            // firstUE is rotated about parentVert by the bisector plus the
                            // instruction angle, converted to radians, and Move is then applied
                            // with the instruction length to give the end point.
                            Vector2d newPoint = GeoAlgorithms2D.RotatePoint(parentVert, firstUE, GeoAlgorithms2D.DegreeToRadian(gridAngle + curInstructNode.Angle));
                            newPoint = parentVert.Move(newPoint, curInstructNode.Length); // move new point

                            // restore centerline and add rest of street pattern
                            AddGraphElement(newPoint, parentVert, curInstructNode, curGraph);
                        }
                        else
                        {
                            curInstructNode.Closed = true;
                        }
                    }
                }
            }
            
            // post-processing...
            QGraph = curGraph;

            List<UndirectedEdge<Vector2d>> allEdgesField = QGraph.Edges.ToList();
            List<Line2D> allLine = new List<Line2D>();
            foreach (UndirectedEdge<Vector2d> curUEdge in allEdgesField)
            {
                Line2D curLine = new Line2D(curUEdge.Source, curUEdge.Target);
                allLine.Add(curLine);
            }

            for (int i = 0; i < allEdgesField.Count; i++)
            {
                UndirectedEdge<Vector2d> testEdge = allEdgesField[i];

                bool removeEdge = false;

                // remove overlapping streets
                if (GeoAlgorithms2D.IntersectLines(new Line2D(testEdge.Source, testEdge.Target), allLine.ToArray(), null).Count != 0)
                {
                    removeEdge = true;
                }
                // remove not connected edge
                if (!curGraph.ContainsVertex(testEdge.Source) | !curGraph.ContainsVertex(testEdge.Target))
                {
                    removeEdge = true;
                }
                // remove overlapping edges
                if (curGraph.Edges.ToList().Find(x => x.Source == testEdge.Target && x.Target == testEdge.Source) != null)
                {
                    removeEdge = true;
                }
            }
        }

        /// <summary>
        /// verify constraints
        /// </summary>
        /// <param name="newPt"></param>
        /// <param name="parentPt"></param>
        /// <param name="curInstructNode"></param>
        /// <param name="curGraph"></param>
        /// <param name="isBorderEdge"></param>
        private void AddGraphElement(Vector2d newPt, Vector2d parentPt, InstructionNodeAbsolute curInstructNode, UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> curGraph, bool isBorderEdge = false)
        {
            // indicator for whether the point is valid
            bool splitOn = true;

            // split and toSplitEdge record an existing edge that the new segment ends on and that
            // must be divided there. Later steps overwrite them as the end point moves.
            bool split = false;
            Line2D toSplitEdge = null;
            double distMin;
            // A parent that is not yet a vertex, such as a seed end point, is pulled onto the
            // nearest edge within _minDist, and that edge is split at the new vertex.
            if (!curGraph.ContainsVertex(parentPt)) // if parent vert is not existing
            {
                UndirectedEdge<Vector2d>[] allUEdges = curGraph.Edges.ToArray();

                List<Line2D> allEdges = new List<Line2D>();
                foreach (UndirectedEdge<Vector2d> curUEdge in allUEdges)
                {
                    allEdges.Add(new Line2D(curUEdge.Source, curUEdge.Target));
                }

                // NearestLineToPoint returns the closest edge and its distance through distMin.
                Line2D testOnEdge = GeoAlgorithms2D.NearestLineToPoint(allEdges.ToArray(), parentPt, out distMin);
                if (distMin < _minDist && testOnEdge != null) // if it is near a existing edge
                {
                    // The parent is replaced by the point on that edge returned by Intersect, so
                    // the segment starts on the existing street.
                    Vector2d newParentPoint = testOnEdge.Intersect(parentPt); // create there
                    parentPt = newParentPoint;
                    
                    // parent-point is on a existing edge, new Edge from this point to the existing edge will split the existing edge in left and right side of it
                    split = true;
                    toSplitEdge = testOnEdge;

                    Line2D crossEdge = null;
                    bool edgeSplit = false;
                    Line2D intersectionTest = new Line2D(parentPt, newPt);
                    Vector2d intersectionPt;
                    // If the segment from the moved parent crosses an edge, the end point is
                    // pulled back to the crossing returned by IntersectionTest.
                    if (IntersectionTest(curGraph, intersectionTest, out crossEdge, out edgeSplit, out intersectionPt))
                    {
                        newPt = intersectionPt;
                    }

                    if (edgeSplit)
                    {
                        toSplitEdge = crossEdge;
                    }
                    // The street under the snapped start point is split there, so the start
                    // vertex joins it.
                    if (curGraph.AddVertex(parentPt))
                    {
                        // Only an edge stored with the same Start and End order as the snapshot
                        // line is found and replaced by the two halves that meet at the new
                        // vertex.
                        var oldEdge = allUEdges.FirstOrDefault(x => x.Source == testOnEdge.Start && x.Target == testOnEdge.End);
                        if (oldEdge != null)
                        {
                            curGraph.RemoveEdge(oldEdge);
                            curGraph.AddEdge(new UndirectedEdge<Vector2d>(testOnEdge.Start, parentPt));
                            curGraph.AddEdge(new UndirectedEdge<Vector2d>(testOnEdge.End, parentPt));
                        }
                    }

                }
                // Makes sure the parent exists even when no edge was close enough. For a vertex
                // already present the call adds nothing.
                curGraph.AddVertex(parentPt);
            }
            
            // check for custom constraints
            // skip this step if it is a border edge
            if (_cusomFunctions != null && _cusomFunctions.Count > 0 && !isBorderEdge)
            {
                // Custom functions are chained: each receives the parent and the end point
                // returned by the previous function. Border edges bypass them.
                foreach (Func<Vector2d, Vector2d, Vector2d> func in _cusomFunctions)
                {
                    newPt = func(parentPt, newPt);
                }
                
                // new point will be -1.1111,-1.1111, if any constraint fails
                if(newPt == new Vector2d(-1.1111, -1.1111))
                {
                    // The sentinel result closes the node and leaves the graph unchanged.
                    splitOn = false;
                    if (curInstructNode != null)
                    {
                        curInstructNode.Closed = true;
                    }
                    return;
                }
            }

            // Crossing test for the segment in its current state. It overwrites split and
            // toSplitEdge with its own outcome, and on a hit the end point moves to the crossing
            // nearest the parent.
            Line2D currentEdge = new Line2D(parentPt, newPt);
            Vector2d newPtField;
            
            if (IntersectionTest(curGraph, currentEdge, out toSplitEdge, out split, out newPtField))
            {
                newPt = newPtField;
            }

            // Edge snapshot for the nearest-edge pass. It is not refreshed inside the loop.
            UndirectedEdge<Vector2d>[] allUEdges2 = curGraph.Edges.ToArray();

            List<Line2D> allEdges2 = new List<Line2D>();
            foreach (UndirectedEdge<Vector2d> curUEdge in allUEdges2)
            {
                allEdges2.Add(new Line2D(curUEdge.Source, curUEdge.Target));
            }

            // collect all necessary distances
            bool maxIterFound = false;
            // First snapping pass: the end point is pulled onto an edge closer than _minDist. The
            // loop runs at most six rounds (iter 0 to 5) and stops once the end lies farther away,
            // lies exactly on an edge, or would leave the outer border.
            for (int iter = 0; !maxIterFound & iter <= 5; iter++)
            {
                Line2D nearestEdge = GeoAlgorithms2D.NearestLineToPoint(allEdges2.ToArray(), newPt, out distMin);
                // distMin > 0 leaves an end point that already lies on an edge where it is.
                if (distMin > 0 && distMin < _minDist)
                {
                    // With no outer border this branch does nothing, and the loop simply runs out
                    // its rounds.
                    if (nearestEdge != null && _outerBorder != null)
                    {
                        Vector2d nearestPoint = nearestEdge.Intersect(newPt);
                        // The projected point is used only if it lies inside the outer border.
                        // Otherwise the pass ends, but the edge is still marked for splitting.
                        if (_outerBorder.ContainsPoint(nearestPoint))
                        {
                            newPt = nearestPoint;
                        }
                        else
                        {
                            maxIterFound = true;
                        }
                        split = true;
                        toSplitEdge = nearestEdge;

                        Line2D crossEdge = null;
                        bool edgeSplit = false;
                        Line2D intersectionTest = new Line2D(parentPt, newPt);
                        Vector2d intersectionPt;
                        // After the move, the segment is tested again for crossings. The nearest
                        // crossing inside the outer border becomes the end point.
                        if (IntersectionTest(curGraph, intersectionTest, out crossEdge, out edgeSplit, out intersectionPt))
                        {
                            if (_outerBorder.ContainsPoint(intersectionPt))
                            {
                                newPt = intersectionPt;
                            }
                            else
                            {
                                maxIterFound = true;
                            }
                        }

                        // A crossing found here replaces the edge to split.
                        if (edgeSplit)
                        {
                            toSplitEdge = crossEdge;
                        }
                    }
                }
                else
                {
                    maxIterFound = true;
                }
            }

            maxIterFound = false;
            // Second pass: the end point moves onto an existing vertex lying within _minDist of
            // currentEdge. currentEdge is the segment as it stood before the first pass, and it is
            // rebuilt after each move.
            for (int iter = 0; !maxIterFound & iter <= 5; iter++)
            {
                Vector2d nearestVertex = GeoAlgorithms2D.NearestPointToLine(curGraph.Vertices.ToArray(), currentEdge, parentPt, out distMin);
                if (distMin > 0 && distMin < _minDist)
                {
                    if (_outerBorder != null)
                    {
                        if (_outerBorder.ContainsPoint(nearestVertex))
                        {
                            newPt = nearestVertex;
                        }
                        else
                        {
                            maxIterFound = true;
                        }
                        // Landing on a vertex means no edge split is needed, unless the following
                        // crossing test sets split again.
                        split = false;

                        currentEdge = new Line2D(parentPt, newPt);
                        Vector2d intersectionPt;
                        // The segment to the merged vertex is tested for crossings. A crossing
                        // inside the outer border replaces the end point.
                        if (IntersectionTest(curGraph, currentEdge, out toSplitEdge, out split, out intersectionPt))
                        {
                            if (_outerBorder.ContainsPoint(intersectionPt))
                            {
                                newPt = intersectionPt;
                            }
                            else
                            {
                                maxIterFound = true;
                            }
                        }
                    }
                }
                else
                {
                    maxIterFound = true;
                }
            }

            maxIterFound = false;
            // Third pass: the end point is merged with the nearest vertex within _minDist of the
            // end itself, for up to six rounds.
            for (int iter = 0; !maxIterFound & iter <= 5; iter++)
            {
                Vector2d nearestVertex2 = GeoAlgorithms2D.NearestNeighbour(curGraph.Vertices.ToArray(), newPt);
                distMin = GeoAlgorithms2D.DistancePoints(nearestVertex2, newPt);
                if (distMin > 0 && distMin < _minDist)
                {
                    if (_outerBorder != null)
                    {
                        // A vertex that already has MaxChilds streets, or that is the parent
                        // itself, turns splitOn off. The end point is still moved, so the segment
                        // is only added if the crossing test below sets split.
                        if (curGraph.AdjacentDegree(nearestVertex2) >= ControlParameters.MaxChilds || nearestVertex2 == parentPt)
                        {
                            splitOn = false;
                        }
                        if (_outerBorder.ContainsPoint(nearestVertex2))
                        {
                            newPt = nearestVertex2;
                        }
                        else
                        {
                            maxIterFound = true;
                        }
                        // As in the second pass, the merged end is a vertex, and only a new
                        // crossing marks an edge for splitting.
                        split = false;

                        currentEdge = new Line2D(parentPt, newPt);
                        Vector2d intersectionPt;
                        if (IntersectionTest(curGraph, currentEdge, out toSplitEdge, out split, out intersectionPt))
                        {
                            if (_outerBorder.ContainsPoint(intersectionPt))
                            {
                                newPt = intersectionPt;
                            }
                            else
                            {
                                maxIterFound = true;
                            }
                        }
                    }
                }
                else
                {
                    maxIterFound = true;
                }
            }

            // check road switching
            if (_topoPoints != null && (_cusomFunctions == null || _cusomFunctions.Count == 0) && !isBorderEdge && ControlParameters.MaxSlope < int.MaxValue)
            {
                // The height difference between the nearest grid samples at both ends is divided
                // by the horizontal length, and the result of Tanh is converted to degrees and
                // compared with MaxSlope. Example: a 5 m rise over 100 m gives 0.05, Tanh about
                // 0.04996, about 2.86 degrees, which passes whenever MaxSlope is 3 or more.
                // Zero-length segments skip the test.
                double heightDifference = ComputeHeightDifference(parentPt, newPt);
                double distance = GeoAlgorithms2D.DistancePoints(parentPt, newPt);
                if (distance > 0 && Math.Abs(GeoAlgorithms2D.RadianToDegree(Math.Tanh(heightDifference / distance))) > ControlParameters.MaxSlope)
                {
                    splitOn = false;
                }
            }

            // add elements to graph
            if (splitOn || split)
            {
                // A segment is added if every check held, or if its end lies on an existing edge
                // that is then split.
                if (isBorderEdge && curInstructNode != null)
                {
                    curInstructNode.Closed = true;
                }

                // An end outside the outer border marks the segment as a street running off the
                // area. It is kept only if it crosses a border edge.
                bool onTheStreet = false;
                if (_outerBorder != null && !_outerBorder.ContainsPoint(newPt))
                {
                    onTheStreet = true;
                    // Every border edge is tested. When LineIntersection reports out4, the end
                    // moves to out1, so a later matching border edge overrides an earlier one.
                    for (int i = 0; i < _border.Edges.Count; i++)
                    {
                        Line2D curEdge = _border.Edges[i];
                        Vector2d out1, out2, intersection = new Vector2d();
                        bool out3, out4;

                        GeoAlgorithms2D.LineIntersection(curEdge.Start, curEdge.End, parentPt, newPt, out out3, out out4, out out1, out out2, out intersection);
                        if (out4)
                        {
                            onTheStreet = false;
                            newPt = out1;
                        }
                    }

                    // A node whose segment reached or passed the outer border is closed, so
                    // nothing grows beyond the border.
                    if (curInstructNode != null)
                    {
                        curInstructNode.Closed = true;
                    }
                }

                if (!onTheStreet)
                {
                    UndirectedEdge<Vector2d> curUEdge = new UndirectedEdge<Vector2d>(parentPt, newPt);
                    // Looks for an existing edge stored in reverse, newPt to parentPt, so the same
                    // street is not entered twice with swapped ends.
                    UndirectedEdge<Vector2d> curUEdge2 = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == parentPt);

                    // When both ends are already vertices, the segment only links them and no edge
                    // is split.
                    if (curGraph.ContainsVertex(newPt) && curGraph.ContainsVertex(parentPt))
                    {
                        if (curUEdge2 == null)
                        {
                            curGraph.AddEdge(curUEdge);
                        }
                    }
                    else
                    {
                        // Here newPt is a new vertex. AddVerticesAndEdge adds it together with the
                        // edge, and the edge it landed on is divided next.
                        if (curUEdge2 == null)
                        {
                            curGraph.AddVerticesAndEdge(curUEdge);
                        }

                        // split edge in left and right hand side
                        if (split)
                        {
                            //create left edge
                            Vector2d existVertiA = toSplitEdge.Start;
                            // The edge under the new vertex is replaced by two halves, Start to
                            // newPt and End to newPt. Each half is added only if no reversed copy
                            // exists.
                            Vector2d existVertiB = toSplitEdge.End;

                            UndirectedEdge<Vector2d> curUEdgeLeft = new UndirectedEdge<Vector2d>(existVertiA, newPt);
                            UndirectedEdge<Vector2d> curUEdgeLeft2 = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == existVertiA);

                            //create right edge
                            UndirectedEdge<Vector2d> curUEdgeRight = new UndirectedEdge<Vector2d>(existVertiB, newPt);
                            UndirectedEdge<Vector2d> curUEdgeRight2 = curGraph.Edges.ToList().Find(x => x.Source == newPt && x.Target == existVertiB);

                            // if exist, do nothing, else add edge
                            if (curUEdgeLeft2 == null)
                            {
                                curGraph.AddEdge(curUEdgeLeft);
                            }
                            if (curUEdgeRight2 == null)
                            {
                                curGraph.AddEdge(curUEdgeRight);
                            }

                            // if new edges are sufficient and existing are still in the graph, remove the old
                            if (curGraph.ContainsVertex(toSplitEdge.Start) && curGraph.ContainsVertex(toSplitEdge.End))
                            {
                                // if exist, remove edge
                                UndirectedEdge<Vector2d> curUEdgeTemp = curGraph.Edges.ToList().Find(x => x.Source == toSplitEdge.Start && x.Target == toSplitEdge.End);
                                // The original edge is removed in either stored orientation. Both
                                // lookups use exact end points, so an edge with slightly different
                                // coordinates stays in place.
                                if (curGraph.ContainsEdge(curUEdgeTemp))
                                {
                                    curGraph.RemoveEdge(curUEdgeTemp);
                                }

                                // if exist, remove edge
                                curUEdgeTemp = curGraph.Edges.ToList().Find(x => x.Source == toSplitEdge.End && x.Target == toSplitEdge.Start);
                                if (curUEdgeTemp != null && curGraph.ContainsEdge(curUEdgeTemp))
                                {
                                    curGraph.RemoveEdge(curUEdgeTemp);
                                }
                            }
                        }
                    }

                    // Position is set only when a segment was actually placed. Children start from
                    // this snapped end, not from the planned point.
                    if (curInstructNode != null)
                    {
                        curInstructNode.Position = newPt;
                    }
                }
                else
                {
                    if (curInstructNode != null)
                    {
                        curInstructNode.Closed = true;
                    }
                }
            }
            else
            {
                if (curInstructNode != null)
                {
                    curInstructNode.Closed = true;
                }
            }
        }

        /// <summary>
        /// new intersection tests for cross-edges
        /// </summary>
        /// <param name="qGraph">current branch</param>
        /// <param name="testLine">merge across street</param>
        /// <param name="toSplitEdge">gives back the merged street</param>
        /// <param name="splitEdge">true if another street was hit</param>
        /// <param name="intersectionPt">merged point at street</param>
        /// <returns></returns>
        public bool IntersectionTest(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> qGraph, Line2D testLine, out Line2D toSplitEdge, out bool splitEdge, out Vector2d intersectionPt)
        {
            // Finds where testLine crosses edges of qGraph and reports the crossing closest to
            // testLine.Start along with the edge it lies on. Returns false and leaves the outputs
            // at null, false and the zero vector when nothing is crossed.
            bool atLeastOne = false;

            toSplitEdge = null;
            splitEdge = false;
            intersectionPt = new Vector2d();

            // Edges are converted to Line2D so that IntersectLines can test them in one call. It
            // fills linesResults with the hit lines, read below at the same index as each point.
            UndirectedEdge<Vector2d>[] allUEdges = qGraph.Edges.ToArray();
            List<Line2D> allEdges = new List<Line2D>();
            foreach (UndirectedEdge<Vector2d> curUEdge in allUEdges)
            {
                allEdges.Add(new Line2D(curUEdge.Source, curUEdge.Target));
            }

            List<Line2D> linesResults = new List<Line2D>();
            List<Vector2d> ptss = GeoAlgorithms2D.IntersectLines(testLine, allEdges.ToArray(), linesResults);

            double minDist = double.MaxValue;
            Vector2d minPt = new Vector2d();
            // With several crossings, the one nearest the start wins. Example: hits at distances
            // 30 and 12 from the start give the 12 one and its edge.
            if (ptss.Count > 1)
            {
                for (int i = 0; i < ptss.Count; i++)
                {
                    Vector2d curPt = ptss[i];
                    double curDist = GeoAlgorithms2D.DistancePoints(testLine.Start, curPt);
                    if (minDist > curDist)
                    {
                        minDist = curDist;
                        minPt = curPt;
                        toSplitEdge = linesResults[i];
                    }
                }
                atLeastOne = true;
                splitEdge = true;
                intersectionPt = minPt;
            }
            else if (ptss.Count == 1)
            {
                // A single crossing is taken directly.
                minPt = ptss[0];
                toSplitEdge = linesResults[0];
                atLeastOne = true;
                splitEdge = true;
                intersectionPt = minPt;
            }
            return atLeastOne;
        }

        /// <summary>
        /// core function for generating street patterns - abstract instructions
        /// </summary>
        /// <param name="instructTree">the instructions calculated from the lsystem tree</param>
        /// <param name="iniStreets">the initail point which should be connected</param>
        public void GrowStreetPatternSubdiv(ChromosomeNetworkMultiAbs instructTree, Subdivision iniStreets)
        {
            // reset
            foreach (InstructionNodeAbsolute curNode in instructTree.nodes)
            {
                // Closed flags are cleared so a reused tree grows again. Dividers drawn earlier
                // are kept.
                curNode.Closed = false;
            }

            // The seed streets are copied into Graph through AddEdge, which also creates _refNodes
            // entries for their end points.
            List<LineD> seedStreets = iniStreets.ToLines().ToList();
            foreach (LineD curStreet in seedStreets)
            {
                AddEdge(curStreet.Start, curStreet.End);
            }

            // Nodes are processed in list order, and the list can shrink during the loop when a
            // branch is pruned below.
            for (int i = 0; i < instructTree.nodes.Count; i++)
            {
                bool splitOn = true;
                InstructionNodeAbsolute curInstructNode = instructTree.nodes[i];
                InstructionNodeAbsolute parentInstructNode = instructTree.nodes.Find(InstructionNodeAbsolute => InstructionNodeAbsolute.Index == curInstructNode.ParentIndex);
                // Proceeds for roots and for children whose parent is present. Roots themselves
                // match neither branch below.
                if (curInstructNode.ParentIndex < 0 || parentInstructNode != null)
                {
                    if (curInstructNode.ParentIndex >= 0 && parentInstructNode.Closed)
                    {
                        // A closed parent closes the child. FindBranch then collects the branch
                        // from this node, and every entry after its first 30 is deleted from
                        // instructTree.nodes itself, so the tree stays shorter for later runs as
                        // well.
                        curInstructNode.Closed = true;

                        // remove constraint for memory allocation
                        List<InstructionNodeAbsolute> branch = new List<InstructionNodeAbsolute>();
                        int index = instructTree.nodes.IndexOf(curInstructNode);
                        branch = instructTree.FindBranch(branch, index);
                        if (branch.Count > 30)
                        {
                            branch.RemoveRange(0, 30);
                            foreach(InstructionNodeAbsolute node in branch)
                            {
                                instructTree.nodes.Remove(node);
                            }
                        }

                        continue;
                    }
                    if (curInstructNode.ParentIndex >= 0 && !parentInstructNode.Closed)
                    {
                        // find source street and position -> previous street pt and direction
                        PointD parentPt = parentInstructNode.Position.ToPointD();
                        // A parent that already has MaxConnectivity neighbours in Graph is closed
                        // together with the child.
                        if (Graph.GetNeighbors(parentPt).Count >= parentInstructNode.MaxConnectivity)
                        {
                            splitOn = false;
                            parentInstructNode.Closed = true;
                            curInstructNode.Closed = true;
                            continue;
                        }

                        double maxAngle = 0;
                        double gridAngle = 0;
                        List<double> allAngle = new List<double>();
                        // A GNode with its neighbour list is rebuilt for every subdivision vertex
                        // on each instruction, so each step costs time in proportion to the whole
                        // graph.
                        List<GNode> allNodes = new List<GNode>();
                        List<PointD> allKeys = Graph.Nodes.ToList();

                        for (int idx = 0; idx < allKeys.Count; idx++)
                        {
                            allNodes.Add(new GNode(allKeys[idx], true));
                            IList<PointD> allNeighbours = Graph.GetNeighbors(allNodes[idx].Point);
                            allNodes[idx].Connectivity = allNeighbours.Count;
                            allNodes[idx].Neighbours = allNeighbours;
                        }

                        PointD firstUE = new PointD();
                        // If the parent position is not a subdivision vertex, nothing is grown and
                        // the child stays open.
                        GNode curGNode = allNodes.Find(Node => Node.Point == parentPt);

                        if (curGNode != null)
                        {
                            // The first neighbour is the reference direction. With one neighbour,
                            // 180 degrees points straight away from it.
                            firstUE = curGNode.Neighbours[0];
                            if (curGNode.Connectivity == 1)
                            {
                                gridAngle = 180;
                            }
                            else
                            {
                                // Angles of the other neighbours are measured from firstUE,
                                // converted to degrees and wrapped into 0..360 for the sector
                                // search below.
                                for (int idx = 1; idx < curGNode.Neighbours.Count; idx++)
                                {
                                    PointD secUE = curGNode.Neighbours[idx];
                                    double angle = curGNode.Point.AngleBetween(firstUE, secUE);

                                    angle = (180 / Math.PI) * angle;
                                    if (angle < 0)
                                    {
                                        angle = 360 + angle;
                                    }
                                    allAngle.Add(angle);

                                    // store maximum angle
                                    if (angle > maxAngle)
                                    {
                                        maxAngle = angle; // maximum angle
                                    }
                                }
                                allAngle.Add(0);
                                allAngle.Add(360);
                                allAngle.Sort(new Comparison<double>((y, x) => y.CompareTo(x)));

                                // find maximum angle
                                double gridMaxAngle = allAngle[1];
                                // Widest free sector and its lower bound, found as in the
                                // QuickGraph grow methods. Example: neighbours at 90 and 270 give
                                // sectors 90, 180 and 90, so the widest is 180 with lower bound
                                // index 1.
                                int gridMaxAngleIndex = 0;

                                for (int x = 2; x < allAngle.Count; x++)
                                {
                                    double diff = allAngle[x] - allAngle[x - 1];
                                    if (gridMaxAngle < diff)
                                    {
                                        gridMaxAngle = diff;
                                        gridMaxAngleIndex = x - 1;
                                    }
                                }

                                // Sectors below _minAngle leave no room for a new street, so the
                                // node is closed.
                                if (gridMaxAngle < _minAngle)
                                {
                                    splitOn = false;
                                }

                                // rotation-symmetric grid
                                if (gridMaxAngle >= 260)
                                {
                                    // Sectors of 260 degrees or more are cut to 90 plus a multiple
                                    // of 90, using a Divider that is drawn once per node.
                                    int divider = Convert.ToInt16(Math.Ceiling(gridMaxAngle / 90) - 0);

                                    // set controlParameters for children propagation
                                    if (curInstructNode.Divider == -1)
                                    {
                                        curInstructNode.Divider = ChromosomeNetworkMultiAbs.rand.Next(divider);
                                    }
                                    gridMaxAngle = 90 + curInstructNode.Divider * 90;
                                }

                                // Bisector of the chosen sector. Example continued: 180 / 2 + 90 =
                                // 180 degrees from the reference.
                                gridAngle = (gridMaxAngle / 2) + allAngle[gridMaxAngleIndex];
                            }

                            if (splitOn)
                            {
                                // Without growth data for the parent, the whole method returns,
                                // and the remaining instructions are not processed in this call.
                                if (!_refNodes.ContainsKey(parentPt))
                                {
                                    return;
                                }

                                // The reference neighbour is rotated about the parent by the
                                // bisector plus the instruction angle, and Move is then applied
                                // with the instruction length.
                                PointD newPoint = GeoAlgorithms2D.RotatePoint(parentPt.ToVector2D(), firstUE.ToVector2D(), GeoAlgorithms2D.DegreeToRadian(gridAngle + curInstructNode.Angle)).ToPointD();

                                newPoint = parentPt.Move(newPoint, curInstructNode.Length);

                                // find the closed Node and the closed line
                                bool split = false;
                                // Snapping: a vertex within _minDist replaces the end unless it
                                // already has MaxChilds neighbours, in which case nothing is
                                // grown. Otherwise an edge within _minDist supplies a projected
                                // end, which is also kept as a candidate in curPoints.
                                PointD closedPt = Graph.GetNearestNode(newPoint);
                                List<PointD> curPoints = new List<PointD>();
                                double dist = Graph.GetDistance(newPoint, closedPt);
                                if (dist < _minDist)
                                {
                                    // control if connectivity of this node is set
                                    if (Graph.GetNeighbors(closedPt).Count >= ControlParameters.MaxChilds)
                                    {
                                        splitOn = false;
                                    }
                                    else
                                    {
                                        newPoint = closedPt;
                                    }
                                }
                                else
                                {
                                    SubdivisionEdge closedEdge = Graph.FindNearestEdge(newPoint, out dist);
                                    if (dist < _minDist)
                                    {
                                        LineD tempLine = new LineD(closedEdge.Origin, closedEdge.Destination);
                                        newPoint = tempLine.Intersect(newPoint);
                                        curPoints.Add(newPoint);
                                    }
                                }

                                if (splitOn)
                                {
                                    // AddGraphElements adds the segment if its end lies inside the
                                    // border and the subdivision accepts the edge. Success moves
                                    // the node's Position to the new end.
                                    split = AddGraphElements(parentPt, newPoint);

                                    if (split)
                                    {
                                        curInstructNode.Position = newPoint.ToVector2D();
                                    }
                                    // cross-edge
                                    else
                                    {
                                        // When the direct add fails, the segment's intersections
                                        // with existing lines become candidate ends. Only
                                        // intersections that Tektosyne reports at LineLocation.End
                                        // of extendedLine are kept.
                                        LineD extendedLine = new LineD(parentPt, newPoint);

                                        foreach (LineD line in Graph.ToLines())
                                        {
                                            LineIntersection intersectionOut = extendedLine.Intersect(line);
                                            if (intersectionOut.Exists)
                                            {
                                                if (intersectionOut.First == LineLocation.End)
                                                {
                                                    curPoints.Add((PointD)intersectionOut.Shared);
                                                }
                                            }
                                        }


                                        // find nearest point on these lines
                                        PointD tempPoint = new PointD();
                                        double minDist = double.MaxValue;
                                        // Among several candidates, the one closest to the parent
                                        // is used.
                                        if (curPoints.Count == 1)
                                        {
                                            tempPoint = curPoints[0];
                                        }
                                        else if (curPoints.Count > 1)
                                        {
                                            foreach (PointD curCurPoint in curPoints)
                                            {
                                                dist = Graph.GetDistance(parentPt, curCurPoint);
                                                if (dist < minDist)
                                                {
                                                    minDist = dist;
                                                    tempPoint = curCurPoint;
                                                }
                                            }
                                        }

                                        // The default point (0, 0) stands for no candidate, so a
                                        // candidate exactly at the origin is treated as none and
                                        // the node is closed.
                                        if (!(tempPoint.X == 0.0 & tempPoint.Y == 0.0))
                                        {
                                            // ConnectNew may move tempPoint onto an existing
                                            // vertex through the ref parameter. The node then
                                            // records that final point.
                                            split = ConnectNew(parentPt, ref tempPoint);
                                            if (split)
                                            {
                                                curInstructNode.Position = tempPoint.ToVector2D();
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
        }

        /// <summary>
        /// core function for generating street patterns - relative instructions
        /// </summary>
        /// <returns>returns true if the process was successfully</returns>
        public bool GrowStreetPatternBasic()
        {
            // One random growth step: a vertex is picked with a bias toward dead ends, a street is
            // grown from it using its _refNodes data, and the result is snapped and added. Returns
            // true only when a segment was added.
            bool returnBool = false;
            bool split = true;

            // get all vertices with or without sources
            List<PointD> allKeys = Graph.Nodes.ToList();
            // A GNode is built for every subdivision vertex, holding its neighbour list and
            // connectivity.
            List<GNode> allNodes = new List<GNode>();
            for (int i = 0; i < allKeys.Count; i++)
            {
                allNodes.Add(new GNode(allKeys[i], true));
                IList<PointD> allNeighbours = Graph.GetNeighbors(allNodes[i].Point);
                allNodes[i].Connectivity = allNeighbours.Count;
                allNodes[i].Neighbours = allNeighbours;
            }

            // find all active nodes
            List<GNode> allActiveNodes = new List<GNode>();
            // Selection weight is 1 / connectivity^5, and 0 for isolated or full vertices.
            // Example: connectivity 1 gives 1, 2 gives 1/32, about 0.031, and 3 gives 1/243, so
            // dead ends are strongly preferred.
            List<double> allActiveProbability = new List<double>();
            foreach (GNode curNode in allNodes)
            {
                if (curNode.Active)
                {
                    allActiveNodes.Add(curNode);

                    if (curNode.Connectivity == 0 | curNode.Connectivity >= ControlParameters.MaxChilds)
                    {
                        allActiveProbability.Add(0);
                    }
                    else
                    {
                        allActiveProbability.Add(1.0f / Math.Pow(curNode.Connectivity, 5));
                    }
                }
            }
            //normalize
            double[] allActiveProbabilityNormalized = allActiveProbability.ToArray();
            // MathUtility.Normalize rescales the weights so that they sum to 1 before the draw.
            MathUtility.Normalize(allActiveProbabilityNormalized);

            // choose active node
            double randNum = RndGlobal.Rnd.NextDouble();
            // Roulette-wheel choice: the first vertex whose running weight sum reaches the random
            // draw is picked. Example: weights 0.94, 0.03, 0.03 and a draw of 0.96 select the
            // second vertex.
            GNode action = null;
            double sum = 0.0f;
            for (int i = 0; i < allActiveNodes.Count; i++)
            {
                sum += allActiveProbabilityNormalized[i];
                if (sum >= randNum)
                {
                    action = allActiveNodes[i];
                    break;
                }
            }
            // If no vertex reaches the draw, the step ends without growing.
            if (action == null)
            {
                return false;
            }

            double angle = 0.0f;
            double split_angle = 0.0f;

            // get neighbour and angle
            PointD selectedNode = action.Point;
            // A full vertex disables growth, but the angle work below still runs.
            if (Graph.GetNeighbors(selectedNode).Count >= ControlParameters.MaxChilds)
            {
                split = false;
            }
            List<double> allAngle = new List<double>();
            // The first neighbour is the reference direction. A single neighbour gives 180
            // degrees, pointing straight away from it.
            PointD firstUE = action.Neighbours[0];
            if (action.Connectivity == 1)
            {
                split_angle = 180;
            }
            else
            {
                for (int i = 1; i < action.Neighbours.Count; i++)
                {
                    PointD secUE = action.Neighbours[i];
                    double curAngle = action.Point.AngleBetween(firstUE, secUE);

                    curAngle = (180 / Math.PI) * curAngle;
                    if (curAngle < 0)
                    {
                        curAngle = 360 + curAngle;
                    }
                    allAngle.Add(curAngle);

                    if (curAngle > angle)
                    {
                        angle = curAngle; // maximum angle
                    }
                }
                allAngle.Add(0);
                allAngle.Add(360);
                allAngle.Sort(new Comparison<double>((y, x) => y.CompareTo(x)));

                // find maximum angle
                double curSplitAngle = allAngle[1];
                int curSplitAngleIndex = 0;

                for (int i = 2; i < allAngle.Count; i++)
                {
                    double diff = allAngle[i] - allAngle[i - 1];
                    if (curSplitAngle < diff)
                    {
                        curSplitAngle = diff;
                        curSplitAngleIndex = i - 1;
                    }
                }

                if (curSplitAngle < _minAngle)
                {
                    split = false;
                }

                // rotation-symmetric grid
                if (curSplitAngle >= 260)
                {
                    // Wide sectors of 260 degrees or more are cut into quarter turns with a fresh
                    // random choice on every call. Example: a 300-degree gap gives divider 4 and a
                    // sector of 90, 180, 270 or 360 degrees.
                    int divider = Convert.ToInt16(Math.Ceiling(curSplitAngle / 90));
                    curSplitAngle = 90 + ChromosomeNetworkMultiAbs.rand.Next(divider) * 90;
                }

                // Bisector of the chosen sector, in degrees from the reference.
                split_angle = (curSplitAngle / 2) + allAngle[curSplitAngleIndex];
            }

            if (split)
            {
                // get parent data stored in external curve parameters
                // with rotation-symmetric disturbance
                if (!_refNodes.ContainsKey(selectedNode))
                {
                    // A vertex without growth data cannot grow, and the step fails.
                    return false;
                }
                // AngleToGrow is an offset in degrees taken from the vertex's growth data.
                int gridAngle = _refNodes[selectedNode].AngleToGrow;
                // Right symmetry adds a random offset in [0, AngleToGrow) to the bisector. Left
                // symmetry uses AngleToGrow minus such an offset and does not use the bisector.
                // Otherwise the full AngleToGrow is added. Each result is converted to radians for
                // RotatePoint.
                if (_rotSymmetryR)
                {
                    split_angle = (double)((split_angle + ChromosomeNetworkMultiAbs.rand.Next(gridAngle)) * (Math.PI / 180));
                }
                else if (_rotSymmetryL)
                {
                    split_angle = (double)((gridAngle - ChromosomeNetworkMultiAbs.rand.Next(gridAngle)) * (Math.PI / 180));
                }
                else
                {
                    split_angle = (double)((split_angle + gridAngle) * (Math.PI / 180));
                }

                // The reference neighbour is rotated about the chosen vertex, and Move is then
                // applied with LengthToGrow from the vertex's data.
                PointD curPt = GeoAlgorithms2D.RotatePoint(selectedNode.ToVector2D(), firstUE.ToVector2D(), split_angle).ToPointD();
                double gridDistance = _refNodes[selectedNode].LengthToGrow;
                curPt = selectedNode.Move(curPt, gridDistance);

                // Snapping as in GrowStreetPatternSubdiv: a vertex within _minDist replaces the
                // end unless it is full, which blocks growth. Otherwise a projected point on an
                // edge within _minDist becomes the end and a candidate.
                PointD closedPt = Graph.GetNearestNode(curPt);
                List<PointD> curPoints = new List<PointD>();
                double dist = Graph.GetDistance(curPt, closedPt);
                if (dist < _minDist)
                {
                    // control if connectivity of this node is set
                    if (Graph.GetNeighbors(closedPt).Count >= ControlParameters.MaxChilds)
                    {
                        split = false;
                    }
                    else
                    {
                        curPt = closedPt;
                    }
                }
                else
                {

                    SubdivisionEdge closedEdge = Graph.FindNearestEdge(curPt, out dist);
                    if (dist < _minDist)
                    {
                        LineD tempLine = new LineD(closedEdge.Origin, closedEdge.Destination);
                        curPt = tempLine.Intersect(curPt);
                        curPoints.Add(curPt);
                    }
                }

                // check slope constraint
                if(_topoPoints != null && (_cusomFunctions == null || _cusomFunctions.Count == 0) && ControlParameters.MaxSlope < int.MaxValue)
                {
                    // Same slope test as AddGraphElement. Here border edges are not excluded,
                    // since only grown streets reach this code.
                    double heightDifference = ComputeHeightDifference(selectedNode.ToVector2D(), curPt.ToVector2D());
                    double distance = GeoAlgorithms2D.DistancePoints(selectedNode.ToVector2D(), curPt.ToVector2D());
                    if (distance > 0 && Math.Abs(GeoAlgorithms2D.RadianToDegree(Math.Tanh(heightDifference / distance))) > ControlParameters.MaxSlope)
                    {
                        split = false;
                    }
                }

                if (split)
                {
                    // A direct add is tried first. On failure, crossings at the segment's end are
                    // collected and the closest one is connected through ConnectNew.
                    returnBool = AddGraphElements(selectedNode, curPt);

                    // cross-edge
                    if (!returnBool)
                    {
                        LineD extendedLine = new LineD(selectedNode, curPt);

                        foreach (LineD line in Graph.ToLines())
                        {
                            LineIntersection intersectionOut = extendedLine.Intersect(line);
                            if (intersectionOut.Exists)
                            {
                                if (intersectionOut.First == LineLocation.End)
                                {
                                    curPoints.Add((PointD)intersectionOut.Shared);
                                }
                            }
                        }


                        // find nearest point on these lines
                        PointD tempPoint = new PointD();
                        double minDist = double.MaxValue;
                        if (curPoints.Count == 1)
                        {
                            tempPoint = curPoints[0];
                        }
                        else if (curPoints.Count > 1)
                        {
                            foreach (PointD curCurPoint in curPoints)
                            {
                                dist = Graph.GetDistance(selectedNode, curCurPoint);
                                if (dist < minDist)
                                {
                                    minDist = dist;
                                    tempPoint = curCurPoint;
                                }
                            }
                        }

                        // The default (0, 0) point means no candidate was found, and the step then
                        // returns false.
                        if (!(tempPoint.X == 0.0 & tempPoint.Y == 0.0))
                        {
                            returnBool = ConnectNew(selectedNode, ref tempPoint);
                        }
                    }


                }
            }

            // True only when AddGraphElements or ConnectNew placed a segment.
            return returnBool;
        }

        /// <summary>
        /// check for closed line - restore it and add new edge to if the new point is on a existing edge
        /// </summary>
        /// <param name="origPt">holds the point to continue growing</param>
        /// <param name="curPt">the new grown pt</param>
        /// <returns>true, if the closed edge was connected and the segment was added to the graph</returns>
        private bool ConnectNew(PointD origPt, ref PointD curPt)
        {
            // out1 is the result. out2 is cleared when the endpoint chosen for snapping is already
            // full.
            bool out1 = false;
            bool out2 = true;

            double distToCurLine;
            // find nearest point shared segment
            // check min angle: if a segment will have two outcoming edges, the smallest angle have to be greater than minAngle
            SubdivisionEdge curEdge = Graph.FindNearestEdge(curPt, out distToCurLine);

            // An empty subdivision has no nearest edge, so nothing can be connected.
            if (curEdge == null)
            {
                return false;
            }

            PointD first = curEdge.Origin;
            PointD second = curEdge.Destination;

            // If curPt lies within _minDist of either end of the nearest edge, it snaps to the
            // closer end and no edge split is needed. Example: distances 3 and 40 with _minDist 10
            // snap it to the origin end.
            double distStart = Graph.GetDistance(curPt, first);
            double distEnd = Graph.GetDistance(curPt, second);

            if (distStart < _minDist | distEnd < _minDist)
            {
                if (distStart < distEnd)
                {
                    curPt = first;
                }
                else
                {
                    curPt = second;
                }

                // control if connectivity of this node is set
                if (Graph.GetNeighbors(curPt).Count >= ControlParameters.MaxChilds)
                {
                    // A full end vertex blocks the connection, and the method returns false.
                    out2 = false;
                }

                if (out2)
                {
                    // If the snapped end lies within _minDist of origPt, no street is added. The
                    // vertex nearest origPt is moved onto the end instead, and its growth data
                    // moves with it. This path returns false.
                    distToCurLine = Graph.GetDistance(curPt, origPt);
                    if (distToCurLine < _minDist)
                    {
                        int closedVert = Graph.FindNearestVertex(origPt);
                        if (Graph.MoveVertex(closedVert, curPt))
                        {
                            // set / restore segment param
                            DataNode refData = _refNodes[origPt];
                            _refNodes.Remove(origPt);
                            if (!_refNodes.ContainsKey(curPt))
                                _refNodes.Add(curPt, refData);
                        }
                    }
                    else
                    {
                        // Otherwise the street from origPt to the snapped vertex is added
                        // normally.
                        out1 = AddGraphElements(origPt, curPt);
                    }
                }
            }
            else
            {
                int curIndex = curEdge.Key;
                // A curPt in the middle of an edge splits that edge. The edge is removed and the
                // subdivision is rebuilt from lines. If the removal fails, nothing changes and
                // false is returned.
                if (Graph.RemoveEdge(curIndex))
                {
                    bool splitSeg = true;
                    distToCurLine = Graph.GetDistance(curPt, origPt);
                    // When curPt is within _minDist of origPt, the origin vertex is moved onto
                    // curPt, taking its growth data, and no separate street from origPt is drawn.
                    if (distToCurLine < _minDist)
                    {
                        int closedVert = Graph.FindNearestVertex(origPt);
                        if (Graph.MoveVertex(closedVert, curPt))
                        {
                            // set / restore segment param
                            DataNode refData = _refNodes[origPt];
                            _refNodes.Remove(origPt);
                            if (!_refNodes.ContainsKey(curPt))
                                _refNodes.Add(curPt, refData);
                        }

                        splitSeg = false;
                    }

                    LineD[] allLines = Graph.ToLines();
                    List<LineD> Lines = allLines.ToList();
                    // The line list gets origPt to curPt and the two halves first to curPt and
                    // second to curPt. Each is skipped if already present in either direction.
                    if (splitSeg && !Lines.Contains(new LineD(origPt, curPt)) && !Lines.Contains(new LineD(curPt, origPt)))
                    {
                        Lines.Add(new LineD(origPt, curPt));
                    }
                    if (!Lines.Contains(new LineD(first, curPt)) && !Lines.Contains(new LineD(curPt, first)))
                    {
                        Lines.Add(new LineD(first, curPt));
                    }
                    if (!Lines.Contains(new LineD(second, curPt)) && !Lines.Contains(new LineD(curPt, second)))
                    {
                        Lines.Add(new LineD(second, curPt));
                    }
                    allLines = Lines.ToArray();

                    // new subdivison
                    Graph = new Subdivision();

                    // curPt gets default growth data unless it already has some, so later growth
                    // from it passes the _refNodes check.
                    if (!_refNodes.ContainsKey(curPt))
                    {
                        _refNodes.Add(curPt, new DataNode());
                    }

                    // restore graph
                    Graph = Subdivision.FromLines(allLines);
                    // After the rebuild, success means curPt exists as a vertex. Edge keys from
                    // before the rebuild are no longer valid.
                    out1 = Graph.Contains(curPt);
                }
            }

            return out1;
        }

        /// <summary>
        /// raytrace for height differences along road segment (not a nice solution)
        /// </summary>
        /// <param name="origPt"></param>
        /// <param name="newPt"></param>
        /// <returns></returns>
        private double ComputeHeightDifference(Vector2d origPt, Vector2d newPt)
        {
            // get all data to compute distance
            double cellWidth = Math.Abs(_topoPoints[1, 1].X - _topoPoints[0, 0].X);
            // Cell size is read from the spacing between samples [0,0] and [1,1], so the grid
            // needs at least two rows and two columns. Rows run along Y and columns along X.
            double cellHeight = Math.Abs(_topoPoints[1, 1].Y - _topoPoints[0, 0].Y);
            double tempX = _topoPoints[0, 0].X - 0.5 * cellWidth;
            // The grid origin is shifted back by half a cell, so flooring picks the nearest
            // sample. Example: first sample at X 0 with width 10 gives tempX -5; X = 14 gives
            // floor(19 / 10) = 1, and X = 16 gives floor(21 / 10) = 2.
            double tempY = _topoPoints[0, 0].Y - 0.5 * cellHeight;
            // first height value
            int posX_orig_idx = Convert.ToInt32(Math.Floor((origPt.X - tempX) / cellWidth));
            int posY_orig_idx = Convert.ToInt32(Math.Floor((origPt.Y - tempY) / cellHeight));
            // Indices are clamped into the grid, so points outside it use the nearest edge sample.
            if (posX_orig_idx < 0) posX_orig_idx = 0;
            if (posX_orig_idx > _topoPoints.GetLength(1) - 1) posX_orig_idx = _topoPoints.GetLength(1) - 1;
            if (posY_orig_idx < 0) posY_orig_idx = 0;
            if (posY_orig_idx > _topoPoints.GetLength(0) - 1) posY_orig_idx = _topoPoints.GetLength(0) - 1;
            double origZ = _topoPoints[posY_orig_idx, posX_orig_idx].Z;
            // second height value
            int posX_test_idx = Convert.ToInt32(Math.Floor((newPt.X - tempX) / cellWidth));
            int posY_test_idx = Convert.ToInt32(Math.Floor((newPt.Y - tempY) / cellHeight));
            if (posX_test_idx < 0) posX_test_idx = 0;
            if (posX_test_idx > _topoPoints.GetLength(1) - 1) posX_test_idx = _topoPoints.GetLength(1) - 1;
            if (posY_test_idx < 0) posY_test_idx = 0;
            if (posY_test_idx > _topoPoints.GetLength(0) - 1) posY_test_idx = _topoPoints.GetLength(0) - 1;
            // The same lookup is done for the second point. Only the two end samples are compared,
            // and the terrain between them is not read.
            double testZ = _topoPoints[posY_test_idx, posX_test_idx].Z;
            return Math.Abs(origZ - testZ);
        }

        /// <summary>
        /// data exchange between segments if the closed point was connected - set parent - child segments
        /// </summary>
        /// <param name="oldPtKey"></param>
        /// <param name="newPtKey"></param>
        private void SetNextDataNode(PointD oldPtKey, PointD newPtKey)
        {
            // The child copies the parent's growth data, grows 10 units longer, and with 10
            // percent chance shifts its angle by Next(10) - 5, which ranges from -5 to +4 degrees.
            DataNode refData = new DataNode(_refNodes[oldPtKey]);
            refData.LengthToGrow = refData.LengthToGrow + 10.0f;

            if (RndGlobal.Rnd.NextDouble() < 0.1f)
            {
                refData.AngleToGrow = refData.AngleToGrow + RndGlobal.Rnd.Next(10) - 5;
            }

            // An existing entry for the new point is kept, so reaching an already known vertex
            // does not overwrite its data.
            if (!_refNodes.ContainsKey(newPtKey))
                _refNodes.Add(newPtKey, refData);
        }

        /// <summary>
        /// check if new point grow to oldPt directly or connect two existing points or connect to a existing edge
        /// starting point is fixed
        /// </summary>
        /// <param name="oldPt"></param>
        /// <param name="newPt"></param>
        /// <returns></returns>
        private bool AddGraphElements(PointD oldPt, PointD newPt)
        {
            // Adds oldPt to newPt to the subdivision if newPt lies inside the border. Growth data
            // is passed to newPt only when the subdivision returns a non-negative edge key.
            bool returnBool = false;

            // check of new point is in border
            bool val = false;

            if (!_border.ContainsPoint(newPt.ToVector2D()))
            {
                val = true;
            }

            if (!val)
            {
                int edgeKey, rightRegionKey;

                try
                {
                    // Exceptions from the subdivision are logged and rethrown, so a failed add
                    // ends the calling grow step.
                    Graph.AddEdge(oldPt, newPt, out edgeKey, out rightRegionKey);
                }
                catch (Exception)
                {
                    Console.WriteLine("Add element failed");
                    throw;
                }
                // AddEdge works
                if (edgeKey >= 0)
                {
                    returnBool = true;
                    SetNextDataNode(oldPt, newPt);
                }
            }
            return returnBool;
        }

        /// <summary>
        /// Adds a seed street to the subdivision and creates default growth data for any end point
        /// that has none.
        /// </summary>
        public void AddEdge(PointD pt1, PointD pt2)
        {
            Graph.AddEdge(pt1, pt2);

            // to improve the performance the refNote is created if it is used - check parent code in callback
            if (!_refNodes.ContainsKey(pt1))
            {
                DataNode refNode = new DataNode();
                _refNodes.Add(pt1, refNode);
            }
            if (!_refNodes.ContainsKey(pt2))
            {
                DataNode refNode = new DataNode();
                // The second end's angle offset is negated, so growth from the two ends of a seed
                // street turns to opposite sides.
                refNode.AngleToGrow *= -1;
                _refNodes.Add(pt2, refNode);
            }
        }

        /// <summary>
        /// remove small segments and closed iterations
        /// </summary>
        public void CleanUp()
        {
            bool returnBool = true;
            int i = 0;

            while (returnBool & i < 10)
            {
                i++;
                bool out1 = false;
                bool out2 = false;
                bool out3 = false;
                if (out1 || out2 || out3)
                {
                    returnBool = true;
                }
                else
                {
                    returnBool = false;
                }
            }

        }

        /// <summary>
        /// new clean up method
        /// </summary>
        /// <returns></returns>
        private bool CleanNearPointsToLine()
        {
            // For each edge, dangling vertices lying close to its interior are found, and the edge
            // nearest each such vertex is removed. Isolated vertices are then dropped. The vertex
            // list is refreshed after each edge.
            UndirectedEdge<Vector2d>[] allUEdges = QGraph.Edges.ToArray();
            List<Line2D> allEdges = new List<Line2D>();
            foreach (UndirectedEdge<Vector2d> curUEdge in allUEdges)
            {
                allEdges.Add(new Line2D(curUEdge.Source, curUEdge.Target));
            }

            List<Vector2d> allPts = QGraph.Vertices.ToList();
            bool edgeSplit = false;

            for (int i = 0; i < allEdges.Count; i++)
            {
                Line2D testEdge = allEdges[i];
                foreach (Vector2d curPt in allPts)
                {
                    bool isConnected = false;
                    // A vertex at either end of the tested edge is skipped, since its distance to
                    // that edge is zero.
                    if (curPt == testEdge.Start | curPt == testEdge.End)
                        isConnected = true;

                    if (!isConnected)
                    {
                        Vector2d closedPt;
                        double distLineSeg = GeoAlgorithms2D.DistancePointToSegment(curPt, testEdge.Start, testEdge.End, out closedPt);

                        // Closeness uses _minDist - 1, and a foot point at an edge end does not
                        // count. Example: _minDist 10 accepts a vertex 8 units from the edge's
                        // interior.
                        if (closedPt != testEdge.Start & closedPt != testEdge.End && distLineSeg < _minDist - 1)
                        {
                            if (QGraph.ContainsVertex(curPt) && QGraph.AdjacentDegree(curPt) == 1)
                            {
                                // get line of edge where the intersection is near 

                                Line2D curEdgeL = GeoAlgorithms2D.NearestLineToPoint(allEdges.ToArray(), curPt, out distLineSeg);
                                // The nearest line to the dangling vertex includes its own edge at
                                // distance zero, so that edge is typically the one removed. Both
                                // stored orientations are tried.
                                UndirectedEdge<Vector2d> curUedge = QGraph.Edges.ToList().Find(x => x.Source == curEdgeL.Start && x.Target == curEdgeL.End);
                                if (curUedge != null)
                                {
                                    QGraph.RemoveEdge(curUedge);
                                }
                                else
                                {
                                    curUedge = QGraph.Edges.ToList().Find(x => x.Source == curEdgeL.End && x.Target == curEdgeL.Start);
                                    if (curUedge != null)
                                    {
                                        QGraph.RemoveEdge(curUedge);
                                    }
                                }
                            }
                        }
                    }
                }

                // remove single vertices
                allPts = QGraph.Vertices.ToList();
                // Vertices left with no edges are removed after each edge is processed.
                foreach (Vector2d curPt in allPts)
                {
                    if (QGraph.AdjacentDegree(curPt) == 0)
                    {
                        QGraph.RemoveVertex(curPt);
                    }
                }
            }

            return edgeSplit;
        }

        /// <summary>
        /// Merges clusters of close vertices in QGraph. Each remaining vertex in turn seeds a
        /// cluster of all vertices within _minDist of it, which is not transitive. The cluster's
        /// edges are removed and its former neighbours are joined to the cluster's average
        /// position. Returns true if any edge was removed.
        /// </summary>
        private bool CleanNearPointsToPoints()
        {
            List<Vector2d> allPts = new List<Vector2d>();
            allPts = QGraph.Vertices.ToList();
            bool returnBool = false;
            // The vertex list is a snapshot, and each entry seeds one cluster test. Merged
            // vertices stay in the list and are tested later against the changed graph.
            while (allPts.Count > 0)
            {
                List<Vector2d> DoublePts = new List<Vector2d>();
                bool NearBool = false;

                // get first pt
                Vector2d firstPt = allPts[0];

                // find near pts
                for (int i = 1; i < allPts.Count; i++)
                {
                    Vector2d secPt = allPts[i];

                    // The seed joins the cluster only once, when the first close vertex is found.
                    if (GeoAlgorithms2D.DistancePoints(firstPt, secPt) < _minDist)
                    {
                        if (DoublePts.Count == 0)
                        {
                            DoublePts.Add(firstPt);
                        }
                        DoublePts.Add(secPt);
                        NearBool = true;
                    }
                }

                // if Near is true, copy all Conx and create new pts
                if (NearBool)
                {
                    // calc averagePos
                    Vector2d midPt = new Vector2d();

                    List<Vector2d> allConnections = new List<Vector2d>();
                    foreach (Vector2d firstVert in DoublePts)
                    {
                        // Neighbours are collected before edges are removed, so a cluster member
                        // that was also a neighbour is reconnected to the midpoint.
                        List<Vector2d> curConnections = QGraph.GetNeighbors(firstVert);

                        allConnections.AddRange(curConnections);

                        foreach (Vector2d secVert in curConnections)
                        {
                            // Only edges stored as firstVert to secVert match here. Edges stored
                            // the other way round are left in place.
                            UndirectedEdge<Vector2d> curUedge = QGraph.Edges.ToList().Find(x => x.Source == firstVert && x.Target == secVert);
                            if (curUedge != null)
                            {
                                QGraph.RemoveEdge(curUedge);
                                returnBool = true;
                            }
                        }
                    }

                    foreach (Vector2d curPt in DoublePts)
                    {
                        midPt += curPt;
                    }
                    // Midpoint is the plain average. Example: (0,0), (4,0) and (2,6) give (2,2).
                    midPt /= DoublePts.Count;

                    List<LineD> allLine = Graph.ToLines().ToList();

                    // build new street pattern
                    foreach (Vector2d conPt in allConnections)
                    {
                        UndirectedEdge<Vector2d> newUEdge = new UndirectedEdge<Vector2d>(midPt, conPt);

                        // A duplicate midpoint edge is skipped only when it was stored in the same
                        // direction.
                        UndirectedEdge<Vector2d> curUedge = QGraph.Edges.ToList().Find(x => x.Source == midPt && x.Target == conPt);
                        if (curUedge == null)
                        {
                            QGraph.AddVerticesAndEdge(newUEdge);
                        }
                    }
                }

                // remove to first pts
                allPts.Remove(firstPt);
            }

            // remove single points
            allPts = QGraph.Vertices.ToList();
            // Vertices left without edges after merging are removed.
            foreach (Vector2d curPt in allPts)
            {
                if (QGraph.AdjacentDegree(curPt) == 0)
                {
                    QGraph.RemoveVertex(curPt);
                }
            }
            return returnBool;
        }

        /// <summary>
        /// seperate method for anti sprawl calculation
        /// </summary>
        /// <returns></returns>
        private bool CleanNearLinesToLine()
        {
            // Handles vertices that sit near the middle of another line and have more than one
            // street. All edges of such a vertex are removed, the line is removed, and the
            // vertex's neighbours plus the line's ends are reconnected to its foot point on the
            // line. At most one vertex is moved per call.
            List<LineD> allLinesOuter = Graph.ToLines().ToList();
            List<PointD> allPtsOuter = Graph.Nodes.ToList();


            bool out1 = false;
            bool out3 = false;

            // control if line is not used
            // if it is unused remove it
            LineD curLine = new LineD();

            int counter = 0;
            // The first line in the list is tested against every vertex, and lines with no close
            // vertex are dropped from the list.
            while (allLinesOuter.Count > 0)
            {
                counter++;
                out1 = false;
                curLine = allLinesOuter[0];
                foreach (PointD curPt in allPtsOuter)
                {
                    bool isConnected = false;
                    if (curPt == curLine.Start | curPt == curLine.End)
                        isConnected = true;

                    if (!isConnected)
                    {
                        Vector2d testPoint;
                        double distLineSeg = GeoAlgorithms2D.DistancePointToSegment(curPt.ToVector2D(), curLine.Start.ToVector2D(), curLine.End.ToVector2D(), out testPoint);
                        PointD closedPt = testPoint.ToPointD();

                        // The threshold is _minDist - 1 to the line's interior, and the vertex
                        // must have more than one neighbour. Single dead ends are handled by
                        // CleanNearPointsToLineSubdiv.
                        if (closedPt != curLine.Start & closedPt != curLine.End && distLineSeg < _minDist - 1 && Graph.GetNeighbors(curPt).Count > 1)
                        {
                            // new delete line:  delete all connection to the point and add the pts to the curLine-Graph
                            // get all connections without the selected line
                            List<PointD> allPts = Graph.GetNeighbors(curPt).ToList();

                            SubdivisionEdge curUedge;
                            foreach (PointD curCon in allPts)
                            {
                                // An edge is removed only when both half-edges are found.
                                curUedge = Graph.FindEdge(curPt, curCon);
                                SubdivisionEdge curRevEdge = Graph.FindEdge(curCon, curPt);
                                if (curUedge != null & curRevEdge != null)
                                {
                                    Graph.RemoveEdge(curUedge.Key);
                                    out3 = true;
                                }
                            }
                            // The target line is removed as well, so its ends become neighbours of
                            // the new foot vertex.
                            curUedge = Graph.FindEdge(curLine.Start, curLine.End);
                            Graph.RemoveEdge(curUedge.Key);
                            // get other connections
                            allPts.Add(curLine.Start);
                            allPts.Add(curLine.End);

                            // remove connected refNodes
                            if (_refNodes.ContainsKey(curPt))
                            {
                                // The moved vertex loses its growth data, and the foot point gets
                                // none in this variant.
                                _refNodes.Remove(curPt);
                            }

                            // restore edge
                            LineD[] allLines = Graph.ToLines();
                            // Every collected neighbour is joined to the foot point, and the
                            // subdivision is rebuilt from the full line list.
                            List<LineD> Lines = allLines.ToList();
                            foreach (PointD conPt in allPts)
                            {
                                Lines.Add(new LineD(closedPt, conPt));
                            }
                            allLines = Lines.ToArray();

                            // new subdivison
                            Graph = new Subdivision();
                            Graph = Subdivision.FromLines(allLines);

                            out1 = true;
                            // Returns right after the first change. out3 is true once any edge was
                            // removed.
                            return out3;
                        }
                    }
                }

                if (out1)
                {
                    allLinesOuter = Graph.ToLines().ToList();
                    allPtsOuter = Graph.Nodes.ToList();
                }
                else
                {
                    // Without a change the tested line is dropped and the next one is checked.
                    allLinesOuter.Remove(curLine);
                }
            }
            return out3;
        }



        /// <summary>
        /// seperate method for anti sprawl calculation
        /// </summary>
        public void CleanUpSubdiv()
        {
            // Runs the three Subdivision cleanups in a fixed order: point merges, dangling ends
            // near lines, then junctions near lines. It repeats while a round reports a change,
            // for at most 10 rounds.
            bool returnBool = true;
            int i = 0;

            while (returnBool & i < 10)
            {
                i++;
                bool out1 = CleanNearPointsToPointsSubdiv();
                bool out2 = CleanNearPointsToLineSubdiv();
                bool out3 = CleanNearLinesToLineSubdiv();
                if (out1 || out2 || out3)
                {
                    returnBool = true;
                }
                else
                {
                    returnBool = false;
                }
            }
        }

        /// <summary>
        /// seperate method for anti sprawl calculation
        /// </summary>
        /// <returns></returns>
        private bool CleanNearPointsToLineSubdiv()
        {
            // Dangling vertices (one neighbour) lying within _minDist - 1 of another line's
            // interior lose their nearest edge and their growth data. Returns true if any edge was
            // removed.
            List<LineD> allLinesOuter = Graph.ToLines().ToList();
            List<PointD> allPtsOuter = Graph.Nodes.ToList();

            // control if line is not used
            // if it is unused remove it
            LineD curLine = new LineD();

            bool out1 = false;
            // Both lists are snapshots taken once. Points and lines removed during the loop are
            // still visited, and a failed RemoveEdge simply does nothing.
            for (int j = 0; j < allLinesOuter.Count; j++)
            {
                curLine = allLinesOuter[j];
                DataNode prevRefNode = new DataNode();
                foreach (PointD curPt in allPtsOuter)
                {
                    bool isConnected = false;
                    // A vertex at either end of the tested line is skipped.
                    if (curPt == curLine.Start | curPt == curLine.End)
                        isConnected = true;

                    if (!isConnected)
                    {
                        Vector2d testPoint;
                        double distLineSeg = GeoAlgorithms2D.DistancePointToSegment(curPt.ToVector2D(), curLine.Start.ToVector2D(), curLine.End.ToVector2D(), out testPoint);
                        PointD closedPt = testPoint.ToPointD();

                        // Example: _minDist 10 catches a dead end 8 units from the interior of a
                        // line. A foot point at a line end does not count.
                        if (closedPt != curLine.Start & closedPt != curLine.End && distLineSeg < _minDist - 1 && Graph.GetNeighbors(curPt).Count == 1)
                        {
                            // remove connected refNodes
                            SubdivisionEdge curUedge = Graph.FindNearestEdge(curPt, out distLineSeg);
                            // The nearest edge to a dangling vertex is usually its own edge at
                            // distance zero, so the dead-end street is removed.
                            if (curUedge != null && Graph.RemoveEdge(curUedge.Key))
                            {
                                if (_refNodes.ContainsKey(curPt))
                                {
                                    _refNodes.Remove(curPt);
                                }
                                out1 = true;
                            }
                        }
                    }
                }
            }
            return out1;
        }

        /// <summary>
        /// seperate method for anti sprawl calculation
        /// </summary>
        /// <returns></returns>
        private bool CleanNearPointsToPointsSubdiv()
        {
            // Same clustering as CleanNearPointsToPoints, but on the subdivision and with growth
            // data. The seed's data is kept for the midpoint, every member's entry is removed, and
            // the subdivision is rebuilt after each merge.
            List<PointD> allPts = new List<PointD>();
            allPts = Graph.Vertices.Keys.ToList();
            bool returnBool = false;
            // Each snapshot vertex seeds one cluster test. Vertices already merged remain in the
            // list and are checked against the rebuilt graph.
            while (allPts.Count > 0)
            {
                List<PointD> DoublePts = new List<PointD>();
                bool NearBool = false;

                // get first pt
                PointD firstPt = allPts[0];

                // Growth data passed on to the midpoint. If the seed has none, a fresh default
                // node is used.
                DataNode prevRefNode = new DataNode();

                // find near pts
                for (int i = 1; i < allPts.Count; i++)
                {
                    PointD secPt = allPts[i];

                    // Clusters are not transitive: only vertices within _minDist of the seed join
                    // it.
                    if (Graph.GetDistance(firstPt, secPt) < _minDist)
                    {
                        if (DoublePts.Count == 0)
                        {
                            DoublePts.Add(firstPt);
                            if (_refNodes.ContainsKey(firstPt))
                            {
                                prevRefNode = _refNodes[firstPt];
                            }
                        }
                        DoublePts.Add(secPt);
                        NearBool = true;
                    }
                }

                // if Near is true, copy all Conx and create new pts
                if (NearBool)
                {
                    // calc averagePos
                    List<PointD> allConnections = new List<PointD>();
                    foreach (PointD firstVert in DoublePts)
                    {
                        // Neighbours are gathered before edges are removed. Cluster members among
                        // them are rejoined to the midpoint.
                        List<PointD> curConnections = Graph.GetNeighbors(firstVert).ToList();

                        allConnections.AddRange(curConnections);

                        foreach (PointD secVert in curConnections)
                        {
                            SubdivisionEdge curUedge = Graph.FindEdge(firstVert, secVert);
                            if (curUedge != null)
                            {
                                Graph.RemoveEdge(curUedge.Key);
                                returnBool = true;
                            }
                        }

                        // remove connected refNodes
                        if (_refNodes.ContainsKey(firstVert))
                        {
                            // Each member's growth data is dropped, because the member is replaced
                            // by the midpoint.
                            _refNodes.Remove(firstVert);
                        }
                    }

                    PointD midPt = new PointD();
                    foreach (PointD curPt in DoublePts)
                    {
                        midPt += curPt;
                    }
                    // Average of the cluster. Example: (0,0) and (6,0) give (3,0).
                    midPt = midPt.MultiplyD(1.0 / DoublePts.Count);

                    // store previous refNode
                    if (!_refNodes.ContainsKey(midPt))
                    {
                        // The midpoint keeps any existing entry. Otherwise it takes the seed's
                        // data.
                        _refNodes.Add(midPt, prevRefNode);
                    }

                    // restore edge
                    LineD[] allLines = Graph.ToLines();
                    // Lines from the midpoint to every collected neighbour are added before the
                    // subdivision is rebuilt.
                    List<LineD> Lines = allLines.ToList();
                    foreach (PointD conPt in allConnections)
                    {
                        Lines.Add(new LineD(midPt, conPt));
                    }
                    allLines = Lines.ToArray();

                    // new subdivison
                    Graph = new Subdivision();
                    // The rebuilt subdivision replaces Graph, and edge keys and neighbour lists
                    // from before are invalid.
                    Graph = Subdivision.FromLines(allLines);
                }

                // remove to first pts
                allPts.Remove(firstPt);
            }
            return returnBool;
        }

        /// <summary>
        /// remove
        /// </summary>
        /// <returns></returns>
        private bool CleanNearLinesToLineSubdiv()
        {
            // Same junction move as CleanNearLinesToLine, but the moved vertex's growth data goes
            // to the foot point on the line. At most one vertex is moved per call.
            List<LineD> allLinesOuter = Graph.ToLines().ToList();
            List<PointD> allPtsOuter = Graph.Nodes.ToList();

            bool out1 = false;
            bool out3 = false;

            // control if line is not used
            // if it is unused remove it
            LineD curLine;

            int counter = 0;
            // The first remaining line is tested against every vertex. A line with no close
            // junction is dropped from the list.
            while (allLinesOuter.Count > 0)
            {
                counter++;
                out1 = false;
                curLine = allLinesOuter[0];
                DataNode prevRefNode = new DataNode();
                foreach (PointD curPt in allPtsOuter)
                {
                    bool isConnected = false;
                    if (curPt == curLine.Start | curPt == curLine.End)
                        isConnected = true;

                    if (!isConnected)
                    {
                        Vector2d testPoint;
                        double distLineSeg = GeoAlgorithms2D.DistancePointToSegment(curPt.ToVector2D(), curLine.Start.ToVector2D(), curLine.End.ToVector2D(), out testPoint);
                        PointD closedPt = testPoint.ToPointD();

                        // A vertex with more than one neighbour, lying within _minDist - 1 of the
                        // line's interior, is moved onto the line.
                        if (closedPt != curLine.Start & closedPt != curLine.End && distLineSeg < _minDist - 1 && Graph.GetNeighbors(curPt).Count > 1)
                        {
                            if (_refNodes.ContainsKey(curPt))
                            {
                                // The junction's growth data is kept before its entry is removed,
                                // then stored at the foot point.
                                prevRefNode = _refNodes[curPt];
                            }

                            // new delete line:  delete all connection to the point and add the pts to the curLine-Graph
                            // get all connections without the selected line
                            List<PointD> allPts = Graph.GetNeighbors(curPt).ToList();

                            SubdivisionEdge curUedge;
                            foreach (PointD curCon in allPts)
                            {
                                curUedge = Graph.FindEdge(curPt, curCon);
                                SubdivisionEdge curRevEdge = Graph.FindEdge(curCon, curPt);
                                if (curUedge != null & curRevEdge != null)
                                {
                                    Graph.RemoveEdge(curUedge.Key);
                                    out3 = true;
                                }
                            }
                            // The tested line is removed as well, and its ends are added to the
                            // points reconnected to the foot point.
                            curUedge = Graph.FindEdge(curLine.Start, curLine.End);
                            Graph.RemoveEdge(curUedge.Key);
                            // get other connections
                            allPts.Add(curLine.Start);
                            allPts.Add(curLine.End);

                            // remove connected refNodes
                            if (_refNodes.ContainsKey(curPt))
                            {
                                _refNodes.Remove(curPt);
                            }

                            // store previous refNode
                            if (!_refNodes.ContainsKey(closedPt))
                            {
                                // An existing entry at the foot point is kept. Otherwise it takes
                                // the moved vertex's data.
                                _refNodes.Add(closedPt, prevRefNode);
                            }

                            // restore edge
                            LineD[] allLines = Graph.ToLines();
                            // Every collected neighbour is joined to the foot point, and the
                            // subdivision is rebuilt from the line list.
                            List<LineD> Lines = allLines.ToList();
                            foreach (PointD conPt in allPts)
                            {
                                Lines.Add(new LineD(closedPt, conPt));
                            }
                            allLines = Lines.ToArray();

                            // new subdivison
                            Graph = new Subdivision();
                            Graph = Subdivision.FromLines(allLines);

                            out1 = true;
                            // Returns after the first move. CleanUpSubdiv calls again in its next
                            // round while changes continue.
                            return out3;
                        }
                    }
                }

                if (out1)
                {
                    allLinesOuter = Graph.ToLines().ToList();
                    allPtsOuter = Graph.Nodes.ToList();
                }
                else
                {
                    // No vertex qualified for this line, so it is removed from the work list.
                    allLinesOuter.Remove(curLine);
                }
            }
            return out3;
        }
    }
}
