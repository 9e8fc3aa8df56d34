/*
 * Turns Rhino line networks into a directed segment graph and computes per-segment network
 * measures from its shortest-path data. Input lines become CLine segments. DividePathsByLength,
 * RemoveDoubledPoints, GenerateVisibilityPaths and ProcessSimpleAllPaths then build PathsVector,
 * which pairs every segment with a reversed twin, and PathsNonVector, which holds one direction of
 * each. AssignIds numbers PathsVector so that BuildGraphAdjacencyMatrix can fill cost rows by
 * VectorId. Init must run once PathsNonVector is final, because it sizes every result array from
 * its count and clears both weight lists. Most Process methods read the Graph matrices and walk
 * NextMatrix for each start and finish pair, either on CPU threads that merge per-worker partial
 * sums under a lock or in Alea GPU kernels that use atomic adds, and all of them write into the
 * shared result arrays.
 */
using Alea;
using Alea.CSharp;

using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

using static Alea.DeviceFunction;
using static CityGraphLibrary2.CUtils;

namespace CityGraphLibrary2
{
    /// <summary>
    /// Holds the result arrays that every Process method writes, indexed by start id or by a
    /// segment's ReducedId, plus the cost coefficients and the split pieces built before the graph.
    /// The summed arrays (bc, count, bw, gw, cost_dist, wcd) are only ever added to. A second run
    /// without a new Init therefore sums on top of the first, while cc, cco, cw and deg are
    /// overwritten.
    /// </summary>
    public class CBuilder : CityGraphLibrary2.ABuilder<Rhino.Geometry.Line, Rhino.Geometry.Point3d>
    {
        /// <summary>
        /// Weights for the length, angle and extra-weight terms of an edge cost.
        /// BuildGraphAdjacencyMatrix stores them, and the tag text built in the CPU Process methods
        /// reuses them to print each term.
        /// </summary>
        public Double lngCf, angCf, adEdgCf;
        /// <summary>
        /// Number of counted shortest paths that pass through each segment; every visited segment
        /// on a walked path gets 1 added.
        /// </summary>
        public int[] result_bc;
        public int[] result_deg;
        /// <summary>
        /// Number of finishes reached from each start within the radius; this is the count used by
        /// the closeness formulas.
        /// </summary>
        public int[] result_count;
        /// <summary>
        /// Sum over paths through a segment of origin weight times destination weight divided by
        /// exp(Beta * cost distance).
        /// </summary>
        public float[] result_bw;
        /// <summary>
        /// Per start, the sum of destination weight divided by exp(Beta * metric distance) over the
        /// reached finishes.
        /// </summary>
        public float[] result_gw;
        /// <summary>
        /// Per start, the sum of cost distances to every reached finish; it is the divisor for
        /// result_cc and result_cco.
        /// </summary>
        public float[] result_cost_dist;
        /// <summary>
        /// Per start, the sum of cost distance times destination weight; it is the divisor for
        /// result_cw.
        /// </summary>
        public float[] result_wcd;
        /// <summary>
        /// count^2.5 divided by the cost sum. result_cco keeps the same ratio without the power,
        /// and both are +infinity for a start that reached nothing.
        /// </summary>
        public float[] result_cc;
        public float[] result_cco;
        public float[] result_cw;
        /// <summary>
        /// Pieces built by DividePathsByLength. GenerateVisibilityPaths skips any candidate line
        /// equal to one of them, and ProcessSimpleAllPaths turns them into forward and backward
        /// graph segments.
        /// </summary>
        public List<CLine> pathsSegements = new List<CLine>();
        /// <summary>
        /// A block has 16 threads per axis and each thread covers 2 items per axis, so one block
        /// covers 32 items. For 100 segments, the grid size (100 - 1) / 32 + 1 = 4 blocks per axis
        /// covers 128 items, and the kernels bounds-check the surplus.
        /// </summary>
        const int BlockSize = 16, ThreadSize = 2, VirtualBlockSize = BlockSize * ThreadSize;

        /// <summary>
        /// Copy constructor. The result arrays, origin and destination weights, obstacles,
        /// parameters and graph matrices are shared by reference with the source builder. The four
        /// path lists and WeightsOther are new lists; the path lists hold the same CLine objects, so
        /// changing a segment here changes it in the source too.
        /// </summary>
        public CBuilder(CBuilder builder)
        {
            this.isBC = builder.isBC;
            this.isBW = builder.isBW;
            this.isCC = builder.isCC;
            this.isCW = builder.isCW;
            this.isGW = builder.isGW;
            this.isDEG = builder.isDEG;
            this.isLN = builder.isLN;
            this.isGG = builder.isGG;
            this.isTag = builder.isTag;
            this.isPath = builder.isPath;
            this.lngCf = builder.lngCf;
            this.angCf = builder.angCf;
            this.adEdgCf = builder.adEdgCf;

            // Kept in the same order as in Init, because the kernels read it by position and not
            // by name.
            flags = new bool[] { isBC, isBW, isCC, isCW, isGW, isGG, isTag, isPath, isDEG, isLN };
            result_bc = builder.result_bc;
            result_count = builder.result_count;
            result_bw = builder.result_bw;
            result_gw = builder.result_gw;
            result_cost_dist = builder.result_cost_dist;
            result_wcd = builder.result_wcd;
            result_deg = builder.result_deg;
            result_cc = builder.result_cc;
            result_cco = builder.result_cco;
            result_cw = builder.result_cw;
            ObjectObstacles = builder.ObjectObstacles;
            ObjectPaths = builder.ObjectPaths;
            WeightsOrigin = builder.WeightsOrigin;
            WeightsDestination = builder.WeightsDestination;
            WeightsOther = new List<double>(builder.WeightsOther);
            Obstacles = builder.Obstacles;

            PathsNonVector = new List<CLine>();
            builder.PathsNonVector.ForEach(item => PathsNonVector.Add(item));

            PathsVector = new List<CLine>();
            builder.PathsVector.ForEach(item => PathsVector.Add(item));
            
            PathsVisibility = new List<CLine>();
            builder.PathsVisibility.ForEach(item => PathsVisibility.Add(item));

            PathsEndPoints = new List<CPoint>();
            builder.PathsEndPoints.ForEach(item => PathsEndPoints.Add(item));

            ResultLenfth = builder.ResultLenfth;
            Parameters = builder.Parameters;

            // When the source has no graph, this constructor builds none.
            if(builder.Graph != null)
            {
                // A new CIGraph object is made, but every matrix assigned below is the source's
                // own array, so writes through either builder's graph reach both.
                Graph = new CIGraph(builder.Graph.Dimension);
                Graph.AdjacencyMatrix = builder.Graph.AdjacencyMatrix;
                Graph.CostDistanceMatrix = builder.Graph.CostDistanceMatrix;
                Graph.CostMatrix = builder.Graph.CostMatrix;
                Graph.Dimension = builder.Graph.Dimension;
                Graph.MetricDistanceMatrix = builder.Graph.MetricDistanceMatrix;
                Graph.NextMatrix = builder.Graph.NextMatrix;
                Graph._paths_non_vector = builder.Graph._paths_non_vector;
                Graph._paths_vector = builder.Graph._paths_vector;
                Graph.reduced_min_dist_matrix = builder.Graph.reduced_min_dist_matrix;
            }

            // The builder type decides later how FindReducedId matches start and finish points.
            this.Type = builder.Type;
        }

        /// <summary>
        /// Passes the raw Rhino inputs to the base constructor. The result arrays declared here
        /// stay null until Init runs.
        /// </summary>
        public CBuilder(List<Rhino.Geometry.Line> paths, List<Rhino.Geometry.Line> obstacles) : base(paths, obstacles) { }

        /// <summary>
        /// Reads which measures are wanted, then allocates result arrays and output trees. Call it
        /// after the segment lists reach their final size and before any Process method. It clears
        /// the origin and destination weights, so callers must refill them afterwards.
        /// </summary>
        public void Init()
        {
            // A flag is true only when every bit of its mask constant is set in MaskInput, so a
            // constant with two bits needs both.
            isBC = (Parameters.MaskInput & Measures.bc_flag_input) == Measures.bc_flag_input;
            isBW = (Parameters.MaskInput & Measures.bw_flag_input) == Measures.bw_flag_input;
            isCC = (Parameters.MaskInput & Measures.cc_flag_input) == Measures.cc_flag_input;
            isCW = (Parameters.MaskInput & Measures.cw_flag_input) == Measures.cw_flag_input;
            isGW = (Parameters.MaskInput & Measures.g_flag_input) == Measures.g_flag_input;
            isDEG = (Parameters.MaskInput & Measures.deg_flag_input) == Measures.deg_flag_input;
            // The length-output switch is read into isLN and stored as the last flag, but no shown
            // loop reads it.
            isLN = (Parameters.MaskInput & Measures.output_geometry_length) == Measures.output_geometry_length;

            // Same all-bits test with the operands swapped; the AND is symmetric.
            isGG = (Measures.tree_graph_geometry_flag_input & Parameters.MaskInput) == Measures.tree_graph_geometry_flag_input;
            isTag = (Measures.tree_tags_flag_input & Parameters.MaskInput) == Measures.tree_tags_flag_input;
            isPath = (Measures.pth_flag_input & Parameters.MaskInput) == Measures.pth_flag_input;
            // Kernel positions: 0 BC, 1 BW, 2 CC, 3 CW, 4 GW, 5 GG, 6 Tag, 7 Path, 8 DEG, 9 LN.
            // The kernels index flags[0], flags[1], flags[2], flags[3], flags[4] and flags[8], so
            // reordering this list changes which measure each kernel computes.
            flags = new bool[] { isBC, isBW, isCC, isCW, isGW, isGG, isTag, isPath, isDEG, isLN };

            // Every result array is sized by the current PathsNonVector count. The Process methods
            // index these arrays by start ids and by ReducedId values, so those ids must stay
            // below this count.
            result_bc = new int[PathsNonVector.Count];
            result_count = new int[PathsNonVector.Count];
            result_bw = new float[PathsNonVector.Count];
            result_gw = new float[PathsNonVector.Count];
            result_cost_dist = new float[PathsNonVector.Count];
            result_wcd = new float[PathsNonVector.Count];
            result_deg = new int[PathsNonVector.Count];
            result_cc = new float[PathsNonVector.Count];
            result_cco = new float[PathsNonVector.Count];
            result_cw = new float[PathsNonVector.Count];

            // Weights are indexed by position in the start and finish arrays, so they must be
            // refilled to match those arrays before a Process call.
            WeightsOrigin.Clear();
            WeightsDestination.Clear();

            // Fresh trees drop path geometry, graph lines, lengths and tags from any earlier run.
            Tree = new DataTree<Rhino.Geometry.Line>();
            TreeGraphGeometry = new DataTree<Rhino.Geometry.Line>();
            TreePathLengths = new DataTree<double>();
            TreeTags = new DataTree<string>();

        }

        /// <summary>
        /// Keeps both X and Y coordinates, the full 3D length of the Rhino line, and the two Z
        /// values as separate arguments.
        /// </summary>
        public override CLine ConvertLine(Rhino.Geometry.Line line)
        {
            return new CLine(line.From.X, line.From.Y, line.To.X, line.To.Y, line.Length, line.From.Z, line.To.Z);
        }

        public override CPoint ConvertPoint(Rhino.Geometry.Point3d point)
        {
            return new CPoint(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Appends to PathsNonVector and Obstacles without clearing them, so calling it twice
        /// duplicates every segment.
        /// </summary>
        public override void ConvertToInternalTypes(List<Rhino.Geometry.Line> paths, List<Rhino.Geometry.Line> obstacles)
        {
            for (int i = 0; i < paths.Count(); i++)
            {
                var item = ConvertLine(paths[i]);
                PathsNonVector.Add(item);
            }

            for (int i = 0; i < obstacles.Count(); i++)
            {
                var item = ConvertLine(obstacles[i]);
                Obstacles.Add(item);
            }
        }

        /// <summary>
        /// For each start and finish pair of PathsNonVector indices, finds the cheapest route over
        /// both travel directions of both segments. The route goes into the tree as flat lines
        /// under branch {startId, endId}. The result is built only from Graph.SimpleDijkstra and
        /// FindPathDijkstra, not from NextMatrix.
        /// </summary>
        public void ProcessResultDijkstra(int[] start, int[] finish, out DataTree<Rhino.Geometry.Line> tree)
        {
            int[] parents = new int[PathsVector.Count];
            int[] parentsFlipped = new int[PathsVector.Count];
            tree = new DataTree<Rhino.Geometry.Line>();
            GH_Path path = null;
            double[][] distancesMatrix = new double[PathsVector.Count][];

            foreach (int startId in start)
            {
                // A start segment can be entered in either direction, so both its forward VectorId
                // and its flipped twin's VectorId are searched.
                int vecStartId = PathsNonVector[startId].VectorId;
                int vecStartIdFlipped = PathsNonVector[startId].FlippedSegment.VectorId;

                // Rows for both start directions are allocated before the searches, and each
                // SimpleDijkstra call hands back the matrix it was given.
                distancesMatrix[vecStartId] = new double[PathsVector.Count];
                distancesMatrix[vecStartIdFlipped] = new double[PathsVector.Count];
                
                // Two searches per start give distance and parent arrays for each direction. Both
                // are reused for every finish in the inner loop.
                distancesMatrix = Graph.SimpleDijkstra(vecStartId, out var distanceTmp, out parents, distancesMatrix);
                distancesMatrix = Graph.SimpleDijkstra(vecStartIdFlipped, out var distanceTmpFl, out parentsFlipped, distancesMatrix);
                
                foreach (int endId in finish)
                {
                    // A start paired with itself yields no route.
                    if (startId == endId) continue;
                    List<int> listTmp = new List<int>();
                    int vecEndId = PathsNonVector[endId].VectorId;
                    int vecEndIdFlipped = PathsNonVector[endId].FlippedSegment.VectorId;

                    double d1Tmp = distanceTmp[vecEndId];
                    double d2Tmp = distanceTmp[vecEndIdFlipped];
                    double d1TmpFl = distanceTmpFl[vecEndId];
                    double d2TmpFl = distanceTmpFl[vecEndIdFlipped];

                    // The smallest of the four direction combinations decides the route. If all
                    // four are +infinity, the finish is unreachable and is skipped. Example:
                    // distances 7, 5, 9, 5 give 5.
                    double minDist = new List<double>() { d1Tmp, d1TmpFl, d2Tmp, d2TmpFl }.Min();
                    if (minDist == Double.PositiveInfinity) continue;

                    // The four checks run in sequence with no else, so on a tie the last matching
                    // combination wins. Example: with 5 for both d1TmpFl and d2TmpFl, the
                    // flipped-to-flipped path is kept.
                    if (d1Tmp == minDist)
                    {
                        listTmp = Graph.FindPathDijkstra(parents, vecStartId, vecEndId);
                    }
                    if (d1TmpFl == minDist)
                    {
                        listTmp = Graph.FindPathDijkstra(parentsFlipped, vecStartIdFlipped, vecEndId);
                    }
                    if (d2Tmp == minDist)
                    {
                        listTmp = Graph.FindPathDijkstra(parents, vecStartId, vecEndIdFlipped);
                    }
                    if (d2TmpFl == minDist)
                    {
                        listTmp = Graph.FindPathDijkstra(parentsFlipped, vecStartIdFlipped, vecEndIdFlipped);
                    }

                    // Every segment of the chosen path is flattened to Z = 0 and added under the
                    // same {startId, endId} branch.
                    for (int i = 0; i < listTmp.Count; i++)
                    {
                        path = new GH_Path(new int[] { startId, endId });
                        var line = PathsVector[listTmp[i]];
                        tree.Add(new Rhino.Geometry.Line(line.From.X, line.From.Y, 0, line.To.X, line.To.Y, 0), path);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a connector from each point to the cross point at the same index, so both lists
        /// must be equally long. Like every graph segment, the connector gets a flipped twin in
        /// PathsVector, while only its forward copy goes to PathsNonVector. AssignIds has to run
        /// again afterwards.
        /// </summary>
        public void InitStartFinishLines(List<CPoint> st_points, List<CPoint> st_cross_points)
        {
            for (int x = 0; x < st_points.Count; x++)
            {
                CLine forwardSegment = new CLine(st_points[x], st_cross_points[x], false);
                CLine backwardSegment = new CLine(st_cross_points[x], st_points[x], true);
                forwardSegment.FlippedSegment = backwardSegment;
                backwardSegment.FlippedSegment = forwardSegment;

                PathsVector.Add(forwardSegment);
                PathsVector.Add(backwardSegment);
                PathsNonVector.Add(forwardSegment);
            }
        }

        /// <summary>
        /// Splits the segment nearest to a point at the cross point, replaces that segment and its
        /// twin in both lists with up to two new pairs, and returns the removed segment. When
        /// UseGenerated is false, generated visibility segments are never chosen. With no
        /// candidate, First throws.
        /// </summary>
        public CLine DivideByPoint(CPoint point, out CPoint cross_point)
        {
            CLine nearest;
            if(Parameters.UseGenerated)
            {
                nearest = PathsVector.OrderBy(a => a.DistanceTo(point)).First();
            }
            else
            {
                nearest = PathsVector.Where(a => !a.IsGenerated).OrderBy(a => a.DistanceTo(point)).First();
            }
            
            // Both directions are removed, and List.Remove ignores an item that is absent. This
            // works whichever twin was nearest, even though only one direction is in
            // PathsNonVector.
            PathsVector.Remove(nearest);
            PathsVector.Remove(nearest.FlippedSegment);
            PathsNonVector.Remove(nearest);
            PathsNonVector.Remove(nearest.FlippedSegment);

            // With no cross point, the point itself is used as the split position, and the flag
            // set below restores null for the caller at the end.
            cross_point = nearest.GetCrossPoint(point);
            var not_cross_point = false;
            if (cross_point == null)
            {
                cross_point = point;
                not_cross_point = true;
            }

            // Both forward pieces run from an end of the old segment to the split point, so the
            // two pieces meet at the split point, each with a backward twin pointing away from it.
            CLine forwardSegment1 = new CLine(nearest.To, cross_point, false);
            CLine forwardSegment2 = new CLine(nearest.From, cross_point, false);
            CLine backwardSegment1 = new CLine(cross_point, nearest.To, true);
            CLine backwardSegment2 = new CLine(cross_point, nearest.From, true);            
            forwardSegment1.FlippedSegment = backwardSegment1;
            backwardSegment1.FlippedSegment = forwardSegment1;
            forwardSegment2.FlippedSegment = backwardSegment2;
            backwardSegment2.FlippedSegment = forwardSegment2;

            // A split at an end of the old segment gives one zero-length piece, and that piece is
            // left out of both lists.
            if (forwardSegment1.Length > 0)
            {
                PathsVector.Add(forwardSegment1);
                PathsVector.Add(backwardSegment1);
                PathsNonVector.Add(forwardSegment1);
            }
            if (forwardSegment2.Length > 0)
            {
                PathsVector.Add(forwardSegment2);
                PathsVector.Add(backwardSegment2);
                PathsNonVector.Add(forwardSegment2);
            }
            // The caller receives null when GetCrossPoint found nothing, even though the point
            // itself was used for the split.
            if (not_cross_point)
            {
                cross_point = null;
            }

            return nearest;
        }

        /// <summary>
        /// Splits each segment longer than length into pieces no longer than it, and collects every
        /// end point for visibility generation. Each segment, its end points and its pieces get
        /// its list index as object id and line id.
        /// </summary>
        public override void DividePathsByLength(double length)
        {
            for (int i = 0; i < PathsNonVector.Count; i++)
            {
                var item = PathsNonVector[i];
                // The segment's list index becomes its object id and the line id of both its end
                // points. GenerateVisibilityPaths uses the line id to avoid linking two ends of
                // the same input line.
                item.AssignObjectId(i);
                item.From.LineId = i;
                item.To.LineId = i;
                // A segment no longer than the limit is kept whole, and both of its ends join the
                // point pool. Ends shared with neighbours appear twice until RemoveDoubledPoints
                // runs.
                if (item.Length <= length)
                {
                    pathsSegements.Add(item);
                    PathsEndPoints.Add(item.From);
                    PathsEndPoints.Add(item.To);
                }
                else
                {
                    // Consecutive division points form the pieces, so n points give n - 1 pieces,
                    // each tagged with the parent's object id. All the points join the pool for
                    // visibility links.
                    CPoint[] pointTmp = item.DivideByLength(length);
                    PathsEndPoints.AddRange(pointTmp);
                    for (int j = 0; j < pointTmp.Length - 1; j++)
                    {
                        pathsSegements.Add(new CLine(pointTmp[j], pointTmp[j + 1], false));
                        pathsSegements.Last().AssignObjectId(i);
                    }
                }
            }
        }

        /// <summary>
        /// VectorId becomes the position in PathsVector, and the graph matrices are indexed by it.
        /// Run it again after any change to PathsVector (DivideByPoint, InitStartFinishLines,
        /// ProcessSimpleAllPaths) and before building the matrix.
        /// </summary>
        public void AssignIds()
        {
            for (int i = 0; i < PathsVector.Count; i++)
            {
                PathsVector[i].VectorId = i;
            }
        }

        /// <summary>
        /// For every directed segment A, links each segment B that starts where A ends and stores
        /// the turn cost in AdjacencyMatrix[A][B]. Only cells with a link are written. Degree
        /// counting treats +infinity cells as no edge. Passing graph = true also records
        /// centre-to-centre lines and tag text for drawing.
        /// </summary>
        public void BuildGraphAdjacencyMatrix(double lngCf, double angCf, double adEdgCf, Boolean graph = false)
        {
            this.lngCf = lngCf;
            this.angCf = angCf;
            this.adEdgCf = adEdgCf;

            // The longest segment normalises the length term, so a pair of longest segments costs
            // lngCf for length. Max throws on an empty PathsVector.
            double vertexSizeMax = PathsVector.Max(s => s.Length);

            int dimension = PathsVector.Count;
            // Ends closer than 0.5 units count as joined, which absorbs small gaps between lines
            // drawn to meet.
            double vertexDestination = 0.5;
            Graph = new CIGraph(dimension);
            foreach (CLine itemA in PathsVector)
            {
                // Scans all segments for every segment, so the cost grows with the square of the
                // segment count.
                var entryPoints = PathsVector.Where(a => itemA.To.DistanceTo(a.From) < vertexDestination).ToList();
                foreach (CLine itemB in entryPoints)
                {
                    // Skips a link from a segment to itself or to its own reversed twin, so a path
                    // cannot turn back along the same line.
                    if (itemA.VectorId != itemB.VectorId && itemA.VectorId != itemB.FlippedSegment.VectorId )
                    {
                        // The angle is rounded to 5 decimals and made non-negative before it
                        // enters the cost.
                        var angle = Math.Abs(Math.Round(itemB.GetAngleBetween(itemA, true), 5));
                        if (angle != -1)
                        {
                            // Example: lengths 10 and 20 with a longest segment of 40 and a 90
                            // degree turn give lineLength 15. With lngCf = angCf = 1 the cost is
                            // 15/40 + 90/180 = 0.875.
                            var lineLength = (itemA.Length + itemB.Length) / 2;

                            double cost = 0;
                            var weightsOtherSum = 0.0;

                            // When WeightsOther has values, it is indexed by VectorId and must
                            // hold one value per PathsVector entry. The extra term adds adEdgCf
                            // times the sum of both segments' values.
                            if (WeightsOther.Count > 0)
                            {
                                weightsOtherSum += WeightsOther[itemA.VectorId];
                                weightsOtherSum += WeightsOther[itemB.VectorId];
                                cost = lngCf * (lineLength / vertexSizeMax) + angCf * (angle / 180.0) + adEdgCf * weightsOtherSum;
                            }
                            else {
                                cost = lngCf * (lineLength / vertexSizeMax) + angCf * (angle / 180.0);

                            }

                            Graph.AdjacencyMatrix[itemA.VectorId][itemB.VectorId] = cost;

                            // The raw average length and angle are kept apart from the cost so
                            // tags can show them later.
                            Graph.CostMatrix[itemA.VectorId][itemB.VectorId] = new CCost(lineLength, angle);

                            if (graph)
                            {
                                // The L term prints lngCf times the raw average length, not the
                                // normalised length used in the cost, while C prints the cost
                                // itself.
                                var tag = " L: " + (lngCf * lineLength).ToString("0.00") + " A: " + (angCf * angle).ToString("0.00") + "° S: " + (adEdgCf * weightsOtherSum).ToString("0.00") + " C: " + cost.ToString("0.00");

                                InverseGraphGeometry.Add(new CLine(itemA.Center, itemB.Center, false));
                                InverseGraphTags.Add(tag);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links end points that are within FilterRadius of each other and come from different
        /// input lines. A link is kept only if it is new, has length, crosses no tested obstacle,
        /// is not already a piece, and passes through no other nearby point. The tolerance argument
        /// is not read.
        /// </summary>
        public override void GenerateVisibilityPaths(double tolerance)
        {
            foreach (CPoint point1Item in PathsEndPoints)
            {
                // The nearby points are gathered once per point and serve both as link candidates
                // and as the set checked for pass-through.
                var groupedLines = PathsEndPoints.Where(a => a.DistanceTo(point1Item) < Parameters.FilterRadius).ToList();
                foreach (CPoint point2Item in groupedLines)
                {
                    // Points from the same input line share a LineId, so they are never linked to
                    // each other.
                    if (point1Item != point2Item && point1Item.LineId != point2Item.LineId)
                    {
                        CLine testLine = new CLine(point1Item, point2Item, false);

                        // Duplicates are found by comparing CLine hash codes against every stored
                        // link, which is a linear scan each time.
                        var alreadyExists = PathsVisibility.Any(a => a.GetHashCode()  == testLine.GetHashCode());
                        if (alreadyExists) continue;

                        if (testLine.Length == 0) continue;

                        bool shouldIgnore = false;
                        // Obstacle testing comes first. Contains uses CLine equality to drop links
                        // that repeat an existing piece.
                        if (!IsIntersectedWithObstacles(testLine) && !pathsSegements.Contains(testLine))
                        {
                            // A link that runs through a third nearby point is dropped, which
                            // leaves the two shorter links through that point.
                            foreach (CPoint point in groupedLines)
                            {
                                if (point != point1Item && point != point2Item)
                                {
                                    if (testLine.checkPointOnLine(point))
                                    {
                                        shouldIgnore = true;
                                        break;
                                    }
                                }
                            }
                            if (!shouldIgnore)
                            {
                                PathsVisibility.Add(testLine);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true at the first obstacle the test line intersects.
        /// </summary>
        private Boolean IsIntersectedWithObstacles(CLine testLine)
        {
            var didFind = false;
            var center = testLine.Center;
            var lengthHalf = testLine.Length / 2;

            foreach (CLine item2 in Obstacles)
            {
                // Only obstacles with an end closer to the test line's centre than half its
                // length, that is, inside the circle with the line as diameter, are passed to
                // Intersects.
                if(item2.From.DistanceTo(center) < lengthHalf || item2.To.DistanceTo(center) < lengthHalf)
                {
                    if (testLine.Intersects(item2) != null)
                    {
                        return true;
                    }
                }
            }

            return didFind;
        }

        /// <summary>
        /// Rebuilds the working graph lists from the split pieces and the visibility links.
        /// PathsNonVector is emptied first, while PathsVector keeps its entries, and a segment
        /// already in PathsVector is not added again.
        /// </summary>
        public override void ProcessSimpleAllPaths()
        {
            PathsNonVector.Clear();

            if (pathsSegements.Count > 0)
            {
                foreach (var forwardSegment in pathsSegements)
                {
                    CLine backwardSegment = new CLine(forwardSegment.To, forwardSegment.From, true);
                    // Each forward segment gets a new reversed twin, and each side holds a
                    // reference to the other. Graph code reaches the opposite direction through
                    // these references.
                    forwardSegment.FlippedSegment = backwardSegment;
                    backwardSegment.FlippedSegment = forwardSegment;
                    if (PathsVector.Any(a => a == forwardSegment)) continue;
                    PathsVector.Add(forwardSegment);
                    PathsVector.Add(backwardSegment);
                    PathsNonVector.Add(forwardSegment);
                }
            }
            if (PathsVisibility.Count > 0)
            {
                foreach (var item in PathsVisibility)
                {
                    CLine backwardSegment = new CLine(item.To, item.From, true);
                    item.FlippedSegment = backwardSegment;
                    backwardSegment.FlippedSegment = item;
                    if (PathsVector.Any(a => a == item)) continue;
                    // Visibility links are marked as generated in both directions. DivideByPoint
                    // and FindReducedId then skip them when Parameters.UseGenerated is false.
                    item.IsGenerated = true;
                    backwardSegment.IsGenerated = true;
                    PathsVector.Add(item);
                    PathsVector.Add(backwardSegment);
                    PathsNonVector.Add(item);
                }
            }
        }

        public override void RemoveDoubledPoints()
        {
            // Both steps use CPoint's default equality and hash code. The first instance of each
            // equal point is kept, in its original order.
            PathsEndPoints = PathsEndPoints.Distinct().ToList();
            PathsEndPoints = PathsEndPoints.GroupBy(customer => customer).Select(group => group.First()).ToList();
        }

        /// <summary>
        /// Line inputs are matched to segments by exact end points in either direction before the
        /// pairwise run.
        /// </summary>
        public void ProcessResultPairwiceParallel(List<Rhino.Geometry.Line> start, List<Rhino.Geometry.Line> finish)
        {
            MapInputs(start, finish, out int[] startIds, out int[] finishIds);
            ProcessResultPairwiceParallel(startIds, finishIds);
        }

        /// <summary>
        /// Point inputs are matched by FindReducedId's point rules before the pairwise run.
        /// </summary>
        public void ProcessResultPairwiceParallel(List<Rhino.Geometry.Point3d> start, List<Rhino.Geometry.Point3d> finish)
        {
            MapInputs(start, finish, out int[] startIds, out int[] finishIds);
            ProcessResultPairwiceParallel(startIds, finishIds);
        }

        /// <summary>
        /// Maps start and finish lines to segment ids and runs every start against every finish on
        /// the GPU.
        /// </summary>
        public void ProcessResultAllCUDA(List<Rhino.Geometry.Line> start, List<Rhino.Geometry.Line> finish)
        {
            MapInputs(start, finish, out int[] startIds, out int[] finishIds);
            ProcessResultAllCUDA(startIds, finishIds);
        }

        /// <summary>
        /// Maps start and finish points to segment ids and runs every start against every finish on
        /// the GPU.
        /// </summary>
        public void ProcessResultAllCUDA(List<Rhino.Geometry.Point3d> start, List<Rhino.Geometry.Point3d> finish)
        {
            MapInputs(start, finish, out int[] startIds, out int[] finishIds);
            ProcessResultAllCUDA(startIds, finishIds);
        }

        /// <summary>
        /// Maps start and finish lines to segment ids and runs every start against every finish on
        /// CPU threads.
        /// </summary>
        public void ProcessResultAllParallel(List<Rhino.Geometry.Line> start, List<Rhino.Geometry.Line> finish)
        {
            MapInputs(start, finish, out int[] startIds, out int[] finishIds);
            ProcessResultAllParallel(startIds, finishIds);
        }

        /// <summary>
        /// Maps start and finish points to segment ids and runs every start against every finish on
        /// CPU threads.
        /// </summary>
        public void ProcessResultAllParallel(List<Rhino.Geometry.Point3d> start, List<Rhino.Geometry.Point3d> finish)
        {
            MapInputs(start, finish, out int[] startIds, out int[] finishIds);
            ProcessResultAllParallel(startIds, finishIds);
        }

        /// <summary>
        /// GPU kernel for all start and finish pairs. Each thread takes a 2 by 2 tile: starts z,
        /// z+1 and finishes q, q+1. The packed inputs are: intVars[0] NextMatrix; intVars[1]
        /// reduced ids per vector index, starts and finishes; doubleVars[0] cost distances;
        /// doubleVars[1] metric distances; doubleVars[2][0] destination weights; doubleVars[2][1]
        /// radius and beta. Atomic adds are needed because many threads update the same segment.
        /// </summary>
        private static void Static(int[][][] intVars, double[][][] doubleVars, KeyValuePair<int,int>[][] reduced_min_dist_matrix, 
            int[] result_bc, int[] result_count, float[] result_bw, float[] result_gw, float[] result_cost_dist, float[] result_wcd,
            int MaskInput, double[,] tmpMultiplication, bool[] flags)
        {
            var paths = intVars[1][0];
            var startIds = intVars[1][1];
            var finishIds = intVars[1][2];

            var s = startIds.Length;
            var f = finishIds.Length;

            // Example: blockIdx.x 1, blockDim.x 16 and threadIdx.x 3 give c = 19. Then q = 38, so
            // the thread handles finishes 38 and 39.
            var c = blockIdx.x * blockDim.x + threadIdx.x; // finish
            var r = blockIdx.y * blockDim.y + threadIdx.y; // start

            var z = r * ThreadSize;
            var q = c * ThreadSize;
            var radius = doubleVars[2][1][0];
            var beta = doubleVars[2][1][1];

            for (int i = 0; i < ThreadSize; i++)
            {
                for (int j = 0; j < ThreadSize; j++)
                {
                    // Tiles hanging past the start or finish count do nothing, which is how the
                    // rounded-up grid stays in bounds.
                    if (z + i < s && q + j < f)
                    {
                        var startId = startIds[z + i];
                        var endId = finishIds[q + j];
                        
                        if (startId == endId) continue;
                        // The pair table returns the two vector indices that the distance matrices
                        // and NextMatrix use for this start and finish.
                        var tmpKeyVal = reduced_min_dist_matrix[startId][endId];
                        var d = doubleVars[0][tmpKeyVal.Key][tmpKeyVal.Value];
                        if (d == Double.PositiveInfinity) continue;
                        var metricDist = doubleVars[1][tmpKeyVal.Key][tmpKeyVal.Value];
                        // A radius of zero or less turns the metric distance cut off.
                        if (radius > 0 && metricDist > radius)
                        {
                            continue;
                        }

                        var parentId = tmpKeyVal.Key;
                        var nextId = tmpKeyVal.Value;

                        float bw = 0.0f;
                        if (flags[1])
                        {
                            // Example: weight product 2 with beta 0.1 and cost 10 gives 2 / e^1,
                            // about 0.736, added to every segment on the path.
                            var betterACalc = Exp(beta * d);
                            bw = (float)(tmpMultiplication[z + i, q + j] / betterACalc);
                        }

                        var noPath = false;
                        // Follows NextMatrix[parentId][nextId] until it reaches parentId. A -1 or
                        // a step that stays on the same index ends the walk as no path.
                        while (parentId != nextId)
                        {
                            // Catches no path between A and B
                            if (intVars[0][parentId][nextId] == -1 || nextId == intVars[0][parentId][nextId])
                            {
                                noPath = true;
                                break;
                            }

                            if (flags[0])
                            {
                                // The reduced id of each vector segment, not its vector index,
                                // selects the result slot, so both directions of a segment add to
                                // one slot.
                                AtomicAdd(AddressOf(ref result_bc[paths[nextId]]), 1);
                            }
                            if (flags[1])
                            {
                                AtomicAdd(AddressOf(ref result_bw[paths[nextId]]), bw);
                            }

                            nextId = intVars[0][parentId][nextId];
                        }
                        if (noPath) continue;

                        // Gravity uses the metric distance, whereas betweenness weighting uses the
                        // cost distance.
                        if (flags[4])
                        {
                            var alpha = Exp(beta * metricDist);
                            AtomicAdd(AddressOf(ref result_gw[startId]), (float) (doubleVars[2][0][q + j] / alpha));
                        }

                        if (flags[0])
                        {
                            // The walk stops at parentId without counting it, so it is counted
                            // here once the path is known to exist.
                            AtomicAdd(AddressOf(ref result_bc[paths[parentId]]), 1);
                        }
                        if (flags[1])
                        {
                            AtomicAdd(AddressOf(ref result_bw[paths[parentId]]), bw);
                        }

                        // Cost sum and count are always added. Static2 needs them whenever the CC
                        // flag is on.
                        AtomicAdd(AddressOf(ref result_cost_dist[startId]), (float) d);
                        AtomicAdd(AddressOf(ref result_count[startId]), 1);
                        if (flags[3])
                        {
                            AtomicAdd(AddressOf(ref result_wcd[startId]), (float) d * (float) doubleVars[2][0][q + j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GPU kernel that turns the sums from Static into per-segment measures. Each thread
        /// handles ThreadSize consecutive indices k. intVars2 holds, per PathsNonVector position,
        /// the forward and flipped VectorIds used for the degree count.
        /// </summary>
        private static void Static2(int[][] intVars2, int[] result_bc, int[] result_count, float[] result_bw, float[] result_gw, float[] result_cost_dist, float[] result_wcd, float[] result_cc, float[] result_cco, float[] result_cw, float sumOfDestinationWeights,  int MaskInput, bool[] flags, double[][] AdjacencyMatrix, int[] result_deg)
        {
            var pathsVectorSrc = intVars2[0];
            var pathsVectorFlippedSrc = intVars2[1];
            var pathsSize = pathsVectorSrc.Length;
            var tid = threadIdx.x;
            var i = (blockIdx.x * blockDim.x + tid) * ThreadSize;

            for (var j = 0; j < ThreadSize; j++)
            {
                if (i + j < pathsSize)
                {
                    var k = i + j;

                    if (flags[2])
                    {
                        // Example: count 4 and cost sum 8 give cc = 4^2.5 / 8 = 32 / 8 = 4 and cco
                        // = 4 / 8 = 0.5. A zero cost sum divides the count by 0.01 instead. A
                        // start that reached nothing gets +infinity.
                        if (result_count[k] != 0)
                        {
                            var nominatorCC = Pow(result_count[k], 2.5);
                            var nominatorCCO = result_count[k];
                            if (result_cost_dist[k] == 0.0f)
                            {
                                result_cc[k] = result_cco[k] = result_count[k] / 0.01f;
                            }
                            else
                            {
                                result_cc[k] = (float) nominatorCC / result_cost_dist[k];
                                result_cco[k] = (float) nominatorCCO / result_cost_dist[k];
                            }
                        }
                        else
                        {
                            result_cc[k] = result_cco[k] = Single.PositiveInfinity;
                        }
                    }

                    if (flags[3])
                    {
                        // Total destination weight over the weighted cost sum. A zero sum divides
                        // by 0.01, and no destination weight at all gives +infinity.
                        if (sumOfDestinationWeights != 0.0f)
                        {
                            if (result_wcd[k] == 0.0f)
                            {
                                result_cw[k] = (float) sumOfDestinationWeights / 0.01f;
                            }
                            else
                            {
                                result_cw[k] = (float) sumOfDestinationWeights / result_wcd[k];
                            }
                        }
                        else
                        {
                            result_cw[k] = Single.PositiveInfinity;
                        }
                    }

                    if (flags[8])
                    {
                        // Degree is the number of outgoing links, counted as the non-infinite
                        // cells in the adjacency rows of both directions of the segment.
                        var deg = 0;
                        foreach (var e in AdjacencyMatrix[pathsVectorSrc[k]])
                        {
                            if (e != Double.PositiveInfinity)
                            {
                                deg += 1;
                            }
                        }
                        foreach (var e in AdjacencyMatrix[pathsVectorFlippedSrc[k]])
                        {
                            if (e != Double.PositiveInfinity)
                            {
                                deg += 1;
                            }
                        }

                        result_deg[k] = deg;
                    }
                }
            }
        }

        /// <summary>
        /// Pairwise GPU kernel: start index n is paired only with finish index n, so the start and
        /// finish arrays must be equally long. Here doubleVars[2] holds destination weights, origin
        /// weights and then radius and beta. Unlike Static, it adds the weighted cost sum without
        /// checking the CW flag.
        /// </summary>
        private void StaticPairwice(int[][][] intVars, double[][][] doubleVars, KeyValuePair<int, int>[][] reduced_min_dist_matrix,
            int[] result_bc, int[] result_count, float[] result_bw, float[] result_gw, float[] result_cost_dist, float[] result_wcd, int MaskInput, bool[] flags)
        {
            var paths = intVars[1][0];
            var startIds = intVars[1][1];
            var finishIds = intVars[1][2];
            var allEnd = finishIds.Length;
            var tid = threadIdx.x * ThreadSize;
            // Example: blockIdx.x 2 with 16 threads and threadIdx.x 5 gives c = 2*16*2 + 10 = 74.
            // The thread handles pairs 74 and 75.
            var c = blockIdx.x * blockDim.x * ThreadSize + tid; // finish
            var radius = doubleVars[2][2][0];
            var beta = doubleVars[2][2][1];

            for (int i = 0; i < ThreadSize; i++)
            {
                for (int k = 0; k < ThreadSize; k++)
                {
                    // Only the diagonal of the 2 by 2 loop runs, so each thread covers ThreadSize
                    // pairs and not ThreadSize squared.
                    if (i == k && c + k < allEnd)
                    {
                        var startId = startIds[c + i];
                        var endId = finishIds[c + k];

                        if (startId == endId) continue;
                        var tmpKeyVal = reduced_min_dist_matrix[startId][endId];
                        var d = doubleVars[0][tmpKeyVal.Key][tmpKeyVal.Value];
                        if (d == Double.PositiveInfinity) continue;
                        var metricDist = doubleVars[1][tmpKeyVal.Key][tmpKeyVal.Value];
                        if (radius > 0 && metricDist > radius)
                        {
                            continue;
                        }

                        var parentId = tmpKeyVal.Key;
                        var nextId = tmpKeyVal.Value;

                        float bw = 0.0f;

                        if (flags[1])
                        {
                            var betterACalc = Exp(beta * d);
                            // Weight product for pair c+i: its destination weight times its origin
                            // weight, reduced by exp(beta * cost distance).
                            bw = (float) (doubleVars[2][0][c + k] * doubleVars[2][1][c + i] / betterACalc);
                        }

                        var noPath = false;
                        while (parentId != nextId)
                        {
                            if (intVars[0][parentId][nextId] == -1 || nextId == intVars[0][parentId][nextId])
                            {
                                noPath = true;
                                break;
                            }

                            if (flags[0])
                            {
                                AtomicAdd(AddressOf(ref result_bc[paths[nextId]]), 1);
                            }
                            if (flags[1])
                            {
                                AtomicAdd(AddressOf(ref result_bw[paths[nextId]]), bw);
                            }

                            nextId = intVars[0][parentId][nextId];
                        }
                        if (noPath) continue;

                        if (flags[4])
                        {
                            var alpha = Exp(beta * metricDist);
                            AtomicAdd(AddressOf(ref result_gw[startId]), (float) (doubleVars[2][0][c + k] / alpha));
                        }

                        if (flags[0])
                        {
                            AtomicAdd(AddressOf(ref result_bc[paths[parentId]]), 1);
                        }
                        if (flags[1])
                        {
                            AtomicAdd(AddressOf(ref result_bw[paths[parentId]]), bw);
                        }
                        
                        AtomicAdd(AddressOf(ref result_cost_dist[startId]), (float) d);
                        AtomicAdd(AddressOf(ref result_count[startId]), 1);
                        AtomicAdd(AddressOf(ref result_wcd[startId]), (float) d * (float) doubleVars[2][0][c + k]);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the origin-by-destination weight products, runs Static for all pairs, then runs
        /// Static2 to derive the closeness, weighted closeness and degree arrays. GpuManaged lets
        /// Alea move the managed arrays between host and device. The grid covers PathsVector.Count
        /// rounded up to a multiple of 32 on each axis.
        /// </summary>
        [GpuManaged]
        public void ProcessResultAllCUDA(int[] start, int[] finish)
        {
            int dimension = PathsVector.Count();
            var startId = -1;
            var endCount = finish.Count();

            // Rows are start positions and columns finish positions. The start and finish counts
            // must not exceed the PathsNonVector count.
            double[,] tmpMultiplication = new double[PathsNonVector.Count, PathsNonVector.Count];
            double sumOfDestinationWeights = WeightsDestination.Sum();

            var po = new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };
            // The products are needed only for weighted betweenness, so the matrix stays zero
            // otherwise.
            if ((Parameters.MaskInput & Measures.bw_flag_input) == Measures.bw_flag_input)
            {
                for (var i = 0; i < start.Count(); i++)
                {
                    startId = start[i];
                    // Each pass fills row i: cell [i, j] holds origin weight i times destination
                    // weight j.
                    Parallel.For(0, endCount, po, j =>
                    {
                        tmpMultiplication[i, j] = WeightsDestination[j] * WeightsOrigin[i];
                    });
                }
            }

            var local = Gpu.Default;
            // A 2D grid: the y axis walks starts and the x axis walks finishes, in tiles of 32.
            dim3 grid1 = new dim3((dimension-1) / VirtualBlockSize + 1, (dimension-1) / VirtualBlockSize + 1, 1);
            dim3 block1 = new dim3(BlockSize, BlockSize, 1);

            dim3 grid2 = new dim3((dimension - 1) / VirtualBlockSize + 1, 1, 1);
            dim3 block2 = new dim3(BlockSize, 1, 1);

            local.Launch(Static, new LaunchParam(grid1, block1),
                new int[][][] {
                    Graph.NextMatrix,
                    new int[][] {
                        Graph._paths_vector.Select(s => s.ReducedId).ToArray(),
                        start,
                        finish
                    }
                },
                new double[][][] {
                    Graph.CostDistanceMatrix,
                    Graph.MetricDistanceMatrix,
                    new double[][] {
                    WeightsDestination.ToArray(),
                    new double[] { Parameters.Radius, Parameters.Beta }
                    }
                },
                Graph.reduced_min_dist_matrix,
                result_bc,
                result_count,
                result_bw,
                result_gw,
                result_cost_dist,
                result_wcd,
                Parameters.MaskInput,
                tmpMultiplication,
                flags
            );

            // Each PathsNonVector position is mapped to the VectorIds of its two directions, so
            // Static2 can read both adjacency rows for the degree.
            var tmpIds = PathsNonVector.Select(a => a.VectorId).ToArray();
            var tmpIdsFl = PathsNonVector.Select(a => a.FlippedSegment.VectorId).ToArray();
            // Static2 reads the sums that Static wrote, so it runs second. The 1D grid covers
            // PathsVector.Count positions.
            local.Launch(Static2, new LaunchParam(grid2, block2),
                 new int[][] {
                     tmpIds,
                     tmpIdsFl
                 },
                 result_bc,
                 result_count,
                 result_bw,
                 result_gw,
                 result_cost_dist,
                 result_wcd,
                 result_cc,
                 result_cco,
                 result_cw,
                 (float) sumOfDestinationWeights,
                 Parameters.MaskInput,
                 flags,
                 Graph.AdjacencyMatrix,
                 result_deg
                );
        }

        /// <summary>
        /// Pairwise GPU run: StaticPairwice handles start n with finish n on a 1D grid, then
        /// Static2 derives the per-segment measures from the sums.
        /// </summary>
        [GpuManaged]
        public void ProcessResultPairwiceCUDA(int[] start, int[] finish)
        {
            int vertexNumber = PathsVector.Count();
            var startId = -1;
            var endCount = finish.Count();

            double[,] tmpMultiplication = new double[PathsNonVector.Count, PathsNonVector.Count];
            double sumOfDestinationWeights = WeightsDestination.Sum();

            var po = new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };

            var local = Gpu.Default;
            dim3 grid1 = new dim3((vertexNumber - 1) / VirtualBlockSize + 1, (vertexNumber - 1) / VirtualBlockSize + 1, 1);
            dim3 block1 = new dim3(BlockSize, BlockSize, 1);

            dim3 grid2 = new dim3((vertexNumber - 1) / VirtualBlockSize + 1, 1, 1);
            dim3 block2 = new dim3(BlockSize, 1, 1);

            var numberOfBlocks = (vertexNumber - 1) / VirtualBlockSize + 1;

            // The 1D grid covers PathsVector.Count pairs rounded up to a multiple of 32, and pairs
            // past the finish count do nothing.
            local.Launch(StaticPairwice, new LaunchParam(grid2, block2),
                new int[][][] {
                    Graph.NextMatrix,
                    new int[][] {
                        Graph._paths_vector.Select(s => s.ReducedId).ToArray(),
                        start,
                        finish
                    }
                },
                new double[][][] {
                    Graph.CostDistanceMatrix,
                    Graph.MetricDistanceMatrix,
                    new double[][] {
                    WeightsDestination.ToArray(),
                    WeightsOrigin.ToArray(),
                    new double[] { Parameters.Radius, Parameters.Beta }
                    }
                },
                Graph.reduced_min_dist_matrix,
                result_bc,
                result_count,
                result_bw,
                result_gw,
                result_cost_dist,
                result_wcd,
                Parameters.MaskInput,
                flags
            );

            var tmpIds = PathsNonVector.Select(a => a.VectorId).ToArray();
            var tmpIdsFl = PathsNonVector.Select(a => a.FlippedSegment.VectorId).ToArray();
            local.Launch(Static2, new LaunchParam(grid2, block2),
                 new int[][] {
                     tmpIds,
                     tmpIdsFl
                 },
                 result_bc,
                 result_count,
                 result_bw,
                 result_gw,
                 result_cost_dist,
                 result_wcd,
                 result_cc,
                 result_cco,
                 result_cw,
                 (float) sumOfDestinationWeights,
                 Parameters.MaskInput,
                 flags,
                 Graph.AdjacencyMatrix,
                 result_deg
                );
        }

        /// <summary>
        /// CPU run over every start and finish. Starts run in sequence; for each start the finishes
        /// run in parallel, each worker keeping a dictionary of partial sums per id. Workers merge
        /// under a lock, and closeness, weighted closeness and degree for that start are then
        /// derived from the merged totals. Columns 9 to 11 of results are used, so ResultLenfth
        /// must be at least 12.
        /// </summary>
        public void ProcessResultAllParallel(int[] start, int[] finish)
        {
            var results = new double[PathsNonVector.Count, ResultLenfth];
            var startId = -1;
            var vecStartId = -1;
            var endCount = finish.Count();
            var parentsKeyMatrix = new int[start.Count(), finish.Count()][];
            double[,] tmpMultiplication = new double[PathsNonVector.Count, PathsNonVector.Count];
            double sumOfDestinationWeights = WeightsDestination.Sum();

            var po = new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };

            if (isBW)
            {
                // Row i holds the weights for start position i times each destination weight. They
                // are read later by [i, j] for the betweenness weight.
                for (var i = 0; i < start.Count(); i++)
                {
                    startId = start[i];
                    // Same fill of origin and destination weight products as in the GPU path.
                    Parallel.For(0, endCount, po, j =>
                    {
                        tmpMultiplication[i, j] = WeightsDestination[j] * WeightsOrigin[i];
                    });
                }
            }
            for (var i = 0; i < start.Count(); i++)
            {
                startId = start[i];
                // The tree branch uses the VectorId of PathsVector[startId], while the measures
                // use startId itself.
                vecStartId = PathsVector[startId].VectorId;

                // Each worker starts with an empty dictionary, adds to it in the body, and hands
                // it to the merge step once at the end.
                Parallel.For<Dictionary<int, double[]>>(0, endCount, po, () => new Dictionary<int, double[]>(), (j, loopState, partialResults) =>
                {
                    // An entry for the start is made before any skip, so the merge also visits
                    // starts that reached nothing.
                    if (!partialResults.ContainsKey(startId))
                    {
                        partialResults[startId] = new double[ResultLenfth];
                    }

                    var finishId = finish[j];

                    if (startId == finishId)
                    {
                        return partialResults;
                    }

                    // Same lookup as in the GPU kernel: the pair table gives the vector indices
                    // that the cost, metric and next matrices use.
                    var tmpKeyVal = Graph.reduced_min_dist_matrix[startId][finishId];
                    var d = Graph.CostDistanceMatrix[tmpKeyVal.Key][tmpKeyVal.Value];
                    if (d == Double.PositiveInfinity)
                    {
                        return partialResults;
                    }

                    var metricDist = Graph.MetricDistanceMatrix[tmpKeyVal.Key][tmpKeyVal.Value];
                    // A radius of zero or less turns the metric distance cut off.
                    if (Parameters.Radius > 0 && metricDist > Parameters.Radius)
                    {
                        return partialResults;
                    }
                    
                    var parentId = tmpKeyVal.Key;
                    var nextId = tmpKeyVal.Value;

                    double bw = 0;

                    if (isBW)
                    {
                        // e to the power Beta times the cost distance divides the weight product,
                        // so with a positive Beta far pairs add less.
                        var betterACalc = Math.Pow(Math.E, Parameters.Beta * d);
                        bw = tmpMultiplication[i, j] / betterACalc;
                    }

                    // The walk is only needed for betweenness or for drawing, so gravity and
                    // closeness alone skip it.
                    if (isBC || isBW || isGG || isTag || isPath)
                    {
                        List<int> segmentsVector = new List<int>();

                        // The walk runs from tmpKeyVal.Value along NextMatrix until it reaches
                        // tmpKeyVal.Key. Each visited vector index is kept in order for the
                        // drawing step.
                        while (parentId != nextId)
                        {
                            // Catches no path between A and B
                            if (Graph.NextMatrix[parentId][nextId] == -1 || nextId == Graph.NextMatrix[parentId][nextId])
                            {
                                // A -1 entry or a step that stays put means no route; the worker's
                                // dictionary is returned without the cost and count updates below.
                                return partialResults;
                            }

                            var tmpId = Graph._paths_vector[nextId].ReducedId;
                            if (!partialResults.ContainsKey(tmpId))
                            {
                                partialResults[tmpId] = new double[ResultLenfth];
                            }

                            if (isBC)
                            {
                                partialResults[tmpId][Measures.index_bc]++;
                            }
                            if (isBW)
                            {
                                partialResults[tmpId][Measures.index_bw] += bw;
                            }
                            if (isGG || isTag || isPath)
                            {
                                segmentsVector.Add(nextId);
                            }

                            nextId = Graph.NextMatrix[parentId][nextId];
                        }

                        // The final segment is not visited by the walk, so it is counted
                        // separately.
                        var tmpIdA = Graph._paths_vector[parentId].ReducedId;
                        if (!partialResults.ContainsKey(tmpIdA))
                        {
                            partialResults[tmpIdA] = new double[ResultLenfth];
                        }

                        if (isBC)
                        {
                            partialResults[tmpIdA][Measures.index_bc]++;
                        }
                        if (isBW)
                        {
                            partialResults[tmpIdA][Measures.index_bw] += bw;
                        }

                        if (isGG || isTag || isPath)
                        {
                            // segmentsVector now runs from Value to Key, so consecutive entries
                            // give each link of the route.
                            segmentsVector.Add(parentId);

                            // For the Tree purpose
                            var vecEndId = PathsVector[finishId].VectorId;
                            var root_path = new GH_Path(new int[] { vecStartId, vecEndId });
                            for (int k = 0; k < segmentsVector.Count() - 1; k++)
                            {
                                var curr = segmentsVector[k];
                                var next = segmentsVector[k + 1];

                                if (isGG)
                                {
                                    // Graph geometry joins the centres of consecutive segments,
                                    // flattened to Z = 0.
                                    var centerA = PathsVector[curr].Center;
                                    var centerB = PathsVector[next].Center;

                                    // The trees are shared by all workers, so every add is locked.
                                    lock (TreeGraphGeometry)
                                    {
                                        TreeGraphGeometry.Add(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(centerA.X, centerA.Y, 0.0), new Rhino.Geometry.Point3d(centerB.X, centerB.Y, 0.0)), root_path);
                                    }
                                }

                                if (isPath)
                                {
                                    // The drawn segment is the flipped twin, so the line runs
                                    // opposite to the walked vector direction.
                                    var currSegment = PathsVector[curr].FlippedSegment;
                                    var nextA = currSegment.From;
                                    var nextB = currSegment.To;

                                    lock (Tree)
                                    {
                                        Tree.Add(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(nextA.X, nextA.Y, 0.0), new Rhino.Geometry.Point3d(nextB.X, nextB.Y, 0.0)), root_path);
                                    }
                                }

                                if (isTag)
                                {
                                    double costOther = 0.0;

                                    // Extra weights are indexed by vector index, the same as in
                                    // BuildGraphAdjacencyMatrix.
                                    if (WeightsOther.Count() > 0)
                                    {
                                        costOther = WeightsOther[curr] + WeightsOther[next];
                                    }

                                    // Reads the raw length and angle stored for the link from next
                                    // to curr.
                                    var tmpCost = Graph.CostMatrix[next][curr];
                                    
                                    string text = " L: " + (lngCf * tmpCost.LineLength).ToString("0.00") + " A: " + (angCf * tmpCost.LineAngle).ToString("0.00") + "° S: " + (adEdgCf * costOther).ToString("0.00") + " C: " + d.ToString("0.00") + " ";

                                    lock (TreeTags)
                                    {
                                        // Sub-branch 0 gets the full tag text and sub-branch 1 the
                                        // bare angle, both under {vecStartId, vecEndId}.
                                        TreeTags.Add(text, new GH_Path(new int[] { vecStartId, vecEndId, 0 }));
                                        TreeTags.Add(tmpCost.LineAngle.ToString("0.00"), new GH_Path(new int[] { vecStartId, vecEndId, 1 }));
                                    }
                                }
                            }

                            // The loop draws all but the last entry, so the last walked segment is
                            // drawn here.
                            if (isPath)
                            {
                                var currSegment = PathsVector[segmentsVector[segmentsVector.Count() - 1]].FlippedSegment;
                                var nextA = currSegment.From;
                                var nextB = currSegment.To;

                                lock (Tree)
                                {
                                    Tree.Add(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(nextA.X, nextA.Y, 0.0), new Rhino.Geometry.Point3d(nextB.X, nextB.Y, 0.0)), root_path);
                                }
                            }
                        }
                    }

                    if (isGW)
                    {
                        // Calculating Beta distance: pow(Math.E, Beta * Distance)
                        var alpha = Math.Pow(Math.E, Parameters.Beta * metricDist);
                        // Destination weight j belongs to finish position j, so WeightsDestination
                        // must line up with the finish array.
                        partialResults[startId][Measures.index_gw] += (WeightsDestination[j] / alpha);
                    }
                    // Slot 7 holds the cost sum, slot 8 the sum of cost times destination weight and
                    // slot 9 the pair count.
                    partialResults[startId][7] += d;
                    if (isCW)
                    {
                        partialResults[startId][8] += d * WeightsDestination[j];
                    }
                    partialResults[startId][9] += 1;

                    return partialResults;
                }, localPartial =>
                {
                    // the lock is called once per worker at the end of the loop, so performance 
                    // is much better than calling it once per iteration
                    lock (results)
                    {
                        // Columns 9, 10 and 11 collect count, cost sum and weighted cost sum per
                        // id. The bc, gw and bw slots go straight into the result arrays.
                        foreach (var key in localPartial.Keys)
                        {
                            result_bc[key] += (int)localPartial[key][Measures.index_bc];
                            result_gw[key] += (float)localPartial[key][Measures.index_gw];
                            result_bw[key] += (float)localPartial[key][Measures.index_bw];
                            results[key, 9] += localPartial[key][9];
                            results[key, 10] += localPartial[key][7];
                            if (isCW)
                            {
                                results[key, 11] += localPartial[key][8];
                            }
                        }
                    }
                });

                // Derived values are computed only after the parallel loop for this start has
                // merged. If a start id repeats in the input, its totals keep growing and the
                // ratios are recomputed from them.
                if (isCC)
                {
                    if (results[startId, 9] != 0)
                    {
                        // Example: 4 reached finishes with cost sum 8 give cc = 32 / 8 = 4 and cco
                        // = 0.5. A zero cost sum uses count / 0.01 for both.
                        var nominatorCC = Math.Pow(results[startId, 9], 2.5);
                        var nominatorCCO = results[startId, 9];
                        if (results[startId, 10] == 0)
                        {
                            result_cc[startId] = result_cco[startId] = (float)(results[startId, 9] / 0.01);
                        }
                        else
                        {
                            result_cc[startId] = (float)(nominatorCC / results[startId, 10]);
                            result_cco[startId] = (float)(nominatorCCO / results[startId, 10]);
                        }
                    }
                    else
                    {
                        result_cc[startId] = result_cco[startId] = Single.PositiveInfinity;
                    }
                }

                if (isCW)
                {
                    // Total destination weight over the weighted cost sum. A zero weighted sum
                    // uses 0.01 instead, and no destination weight gives +infinity.
                    if(sumOfDestinationWeights != 0)
                    {
                        if(results[startId, 11] == 0)
                        {
                            result_cw[startId] = (float)(sumOfDestinationWeights / 0.01);
                        }
                        else
                        {
                            result_cw[startId] = (float)(sumOfDestinationWeights / results[startId, 11]);
                        }
                    }
                    else
                    {
                        result_cw[startId] = Single.PositiveInfinity;
                    }
                }

                if (isDEG)
                {
                    // Use either first or second index
                    var pathId = PathsNonVector[startId].VectorId;
                    var pathIdFlipped = PathsNonVector[startId].FlippedSegment.VectorId;
                    // Outgoing links of both directions are summed. Example: 2 links from the
                    // forward row and 3 from the flipped row give degree 5.
                    result_deg[startId] = Graph.AdjacencyMatrix[pathId].Count(a => a != Double.PositiveInfinity) + Graph.AdjacencyMatrix[pathIdFlipped].Count(a => a != Double.PositiveInfinity);
                }
            }
        }

        /// <summary>
        /// Adds, for every start and finish, the metric distance of their vector pair plus half of
        /// each end segment's length to TreePathLengths under {startId, finishId}. Example: end
        /// segments 10 and 6 with a matrix distance of 20 give 28.
        /// </summary>
        public void CalculateMetricMatrix(int[] start, int[] finish)
        {
            ParallelOptions po = new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };
            for (int i = 0; i < start.Length; i++)
            {
                var startId = start[i];
                for (int j = 0; j < finish.Length; j++)
                {
                    var finishId = finish[j];
                    var path = new GH_Path(new int[] { startId, finishId });
                    var distance = (PathsNonVector[startId].Length + PathsNonVector[finishId].Length) / 2;
                    var tmpKeyVal = Graph.reduced_min_dist_matrix[startId][finishId];

                    // Accumulated distance to that point / 2 half of each edge
                    TreePathLengths.Add(Graph.MetricDistanceMatrix[tmpKeyVal.Key][tmpKeyVal.Value] + distance, path);
                }
            }
        }

        /// <summary>
        /// Same length as CalculateMetricMatrix, but start[i] pairs only with finish[i], so finish
        /// must be at least as long as start.
        /// </summary>
        public void CalculateMetricMatrixPairwise(int[] start, int[] finish)
        {
            ParallelOptions po = new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };
            for (int i = 0; i < start.Length; i++)
            {
                var startId = start[i];
                var finishId = finish[i];
                var path = new GH_Path(new int[] { startId, finishId });
                var distance = (PathsNonVector[startId].Length + PathsNonVector[finishId].Length) / 2;
                var tmpKeyVal = Graph.reduced_min_dist_matrix[startId][finishId];

                // Accumulated distance to that point / 2 half of each edge
                TreePathLengths.Add(Graph.MetricDistanceMatrix[tmpKeyVal.Key][tmpKeyVal.Value] + distance, path);
            }
        }

        /// <summary>
        /// CPU pairwise run: start[j] pairs only with finish[j], and the pairs run in parallel with
        /// per-worker partial sums merged under a lock. Closeness, weighted closeness and degree
        /// are derived afterwards for every start. Origin and destination weights are both read at
        /// index j, so the weight lists must line up with the pair index.
        /// </summary>
        public void ProcessResultPairwiceParallel(int[] start, int[] finish)
        {
            var endCount = finish.Count();
            var parentsKeyMatrix = new int[start.Count(), finish.Count()][];

            var results = new double[PathsNonVector.Count, ResultLenfth];
            double[,] tmpMultiplication = new double[PathsNonVector.Count, PathsNonVector.Count];

            var sumOfDestinationWeights = WeightsDestination.Sum();

            ParallelOptions po = new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };

            Parallel.For<Dictionary<int, double[]>>(0, start.Count(), po, () => new Dictionary<int, double[]>(), (j, loopState, partialResults) =>
            {
                // Each iteration keeps its own start; the totals below are computed for every start.
                var startId = start[j];
                var vecStartId = PathsVector[startId].VectorId;
                if (!partialResults.ContainsKey(startId))
                {
                    partialResults[startId] = new double[ResultLenfth];
                }

                // The finish at the same index is the only one paired with this start, so finish
                // must be at least as long as start.
                var finishId = finish[j];
                if (startId == finishId)
                {
                    return partialResults;
                }

                var tmpKeyVal = Graph.reduced_min_dist_matrix[startId][finishId];
                var d = Graph.CostDistanceMatrix[tmpKeyVal.Key][tmpKeyVal.Value];
                if (d == Double.PositiveInfinity)
                {
                    return partialResults;
                }
                var metricDist = Graph.MetricDistanceMatrix[tmpKeyVal.Key][tmpKeyVal.Value];
                if (Parameters.Radius > 0  && metricDist > Parameters.Radius)
                {
                    return partialResults;
                }

                var parentId = tmpKeyVal.Key;
                var nextId = tmpKeyVal.Value;

                double bw = 0;

                if (isBW)
                {
                    var betterACalc = Math.Pow(Math.E, Parameters.Beta * d);
                    // Both weights are read at the pair index j, so no product matrix is needed.
                    bw = WeightsDestination[j] * WeightsOrigin[j] / betterACalc;
                }

                if (isBC || isBW || isGG || isTag || isPath)
                {
                    List<int> segmentsVector = new List<int>();

                    // The walk runs from tmpKeyVal.Value along NextMatrix to tmpKeyVal.Key,
                    // counting and collecting each segment as in the all-pairs method.
                    while (parentId != nextId)
                    {
                        // Catches no path between A and B
                        if (Graph.NextMatrix[parentId][nextId] == -1 || nextId == Graph.NextMatrix[parentId][nextId])
                        {
                            // No route: the worker's dictionary is returned without the cost and
                            // count updates below.
                            return partialResults;
                        }

                        var tmpId = Graph._paths_vector[nextId].ReducedId;
                        if (!partialResults.ContainsKey(tmpId))
                        {
                            partialResults[tmpId] = new double[ResultLenfth];
                        }

                        if (isBC)
                        {
                            partialResults[tmpId][Measures.index_bc]++;
                        }
                        if (isBW)
                        {
                            partialResults[tmpId][Measures.index_bw] += bw;
                        }
                        if (isGG || isTag || isPath)
                        {
                            segmentsVector.Add(nextId);
                        }

                        nextId = Graph.NextMatrix[parentId][nextId];
                    }

                    // The final segment is not visited by the walk, so it is counted separately.
                    var tmpIdA = Graph._paths_vector[parentId].ReducedId;
                    if (!partialResults.ContainsKey(tmpIdA))
                    {
                        partialResults[tmpIdA] = new double[ResultLenfth];
                    }

                    if (isBC)
                    {
                        partialResults[tmpIdA][Measures.index_bc]++;
                    }
                    if (isBW)
                    {
                        partialResults[tmpIdA][Measures.index_bw] += bw;
                    }
                    // The tree outputs are built from the segments that the walk collected.
                    if (isGG || isTag || isPath)
                    {
                        segmentsVector.Add(parentId);

                        // For the Tree purpose
                        var vecEndId = PathsVector[finishId].VectorId;
                        var root_path = new GH_Path(new int[] { vecStartId, vecEndId });
                        for (int k = 0; k < segmentsVector.Count() - 1; k++)
                        {
                            var curr = segmentsVector[k];
                            var next = segmentsVector[k + 1];

                            if(isGG)
                            {
                                var centerA = PathsVector[curr].Center;
                                var centerB = PathsVector[next].Center;

                                lock (TreeGraphGeometry)
                                {
                                    TreeGraphGeometry.Add(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(centerA.X, centerA.Y, 0.0), new Rhino.Geometry.Point3d(centerB.X, centerB.Y, 0.0)), root_path);
                                }
                            }

                            if (isTag)
                            {
                                double costOther = 0.0;

                                if (WeightsOther.Count() > 0)
                                {
                                    costOther = WeightsOther[curr] + WeightsOther[next];
                                }

                                // Reads the raw length and angle stored for the link from next to
                                // curr.
                                var tmpCost = Graph.CostMatrix[next][curr];

                                string text = " L: " + (lngCf * tmpCost.LineLength).ToString("0.00") + " A: " + (angCf * tmpCost.LineAngle).ToString("0.00") + "° S: " + (adEdgCf * costOther).ToString("0.00") + " C: " + d.ToString("0.00") + " ";

                                lock (TreeTags)
                                {
                                    TreeTags.Add(text, new GH_Path(new int[] { vecStartId, vecEndId, 0 }));
                                    TreeTags.Add(tmpCost.LineAngle.ToString("0.00"), new GH_Path(new int[] { vecStartId, vecEndId, 1 }));
                                }
                            }

                            if (isPath)
                            {
                                // The drawn segment is the flipped twin, so the line runs opposite
                                // to the walked vector direction.
                                var currSegment = PathsVector[curr].FlippedSegment;
                                var nextA = currSegment.From;
                                var nextB = currSegment.To;

                                lock (Tree)
                                {
                                    Tree.Add(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(nextA.X, nextA.Y, 0.0), new Rhino.Geometry.Point3d(nextB.X, nextB.Y, 0.0)), root_path);
                                }
                            }
                        }

                        if (isPath)
                        {
                            // The loop draws all but the last entry, so the last walked segment is
                            // drawn here.
                            var currSegment = PathsVector[segmentsVector[segmentsVector.Count() - 1]].FlippedSegment;
                            var nextA = currSegment.From;
                            var nextB = currSegment.To;

                            lock (Tree)
                            {
                                Tree.Add(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(nextA.X, nextA.Y, 0.0), new Rhino.Geometry.Point3d(nextB.X, nextB.Y, 0.0)), root_path);
                            }
                        }
                    }
                }

                if (isGW)
                {
                    // Calculating Beta distance: pow(Math.E, Beta * Distance)
                    var alpha = Math.Pow(Math.E, Parameters.Beta * metricDist);
                    partialResults[startId][Measures.index_gw] += (WeightsDestination[j] / alpha);
                }
                // Slot 7 holds the cost sum, slot 8 the sum of cost times destination weight and
                // slot 9 the pair count. These merge into columns 10, 11 and 9.
                partialResults[startId][7] += d;
                if (isCW)
                {
                    partialResults[startId][8] += d * WeightsDestination[j];
                }
                partialResults[startId][9] += 1;

                return partialResults;
            }, localPartial =>
            {
                // the lock is called once per worker at the end of the loop, so performance 
                // is much better than calling it once per iteration
                lock (results)
                {
                    // Column 11 is merged here even without isCW. Slot 8 then stays zero, so the
                    // merge adds nothing.
                    foreach (var key in localPartial.Keys)
                    {
                        result_bc[key] += (int)localPartial[key][Measures.index_bc];
                        result_gw[key] += (float)localPartial[key][Measures.index_gw];
                        result_bw[key] += (float)localPartial[key][Measures.index_bw];
                        results[key, 9] += localPartial[key][9];
                        results[key, 10] += localPartial[key][7];
                        results[key, 11] += localPartial[key][8];
                    }
                }
            });

            // Runs after all pairs have merged, so each start's totals are complete before the
            // ratios are taken.
            foreach (var startId in start)
            {
                if (isCC)
                {
                    if (results[startId, 9] != 0)
                    {
                        var nominatorCC = Math.Pow(results[startId, 9], 2.5);
                        var nominatorCCO = results[startId, 9];
                        if (results[startId, 10] == 0)
                        {
                            result_cc[startId] = result_cco[startId] = (float)(results[startId, 9] / 0.01);
                        }
                        else
                        {
                            result_cc[startId] = (float)(nominatorCC / results[startId, 10]);
                            result_cco[startId] = (float)(nominatorCCO / results[startId, 10]);
                        }
                    }
                    else
                    {
                        result_cc[startId] = result_cco[startId] = Single.PositiveInfinity;
                    }
                }

                if (isCW)
                {
                    if (sumOfDestinationWeights != 0)
                    {
                        if (results[startId, 11] == 0)
                        {
                            result_cw[startId] = (float)(sumOfDestinationWeights / 0.01);
                        }
                        else
                        {
                            result_cw[startId] = (float)(sumOfDestinationWeights / results[startId, 11]);
                        }
                    }
                    else
                    {
                        result_cw[startId] = Single.PositiveInfinity;
                    }
                }

                if (isDEG)
                {
                    // Use either first or second index
                    var pathId = PathsNonVector[startId].VectorId;
                    var pathIdFlipped = PathsNonVector[startId].FlippedSegment.VectorId;
                    result_deg[startId] = Graph.AdjacencyMatrix[pathId].Count(a => a != Double.PositiveInfinity) + Graph.AdjacencyMatrix[pathIdFlipped].Count(a => a != Double.PositiveInfinity);
                }
            }
        }

        /// <summary>
        /// Turns Grasshopper start and finish inputs into segment id arrays. The runtime type name
        /// of the first item decides how the whole list is cast, so a list mixing lines and points
        /// throws on the first cast that does not fit. An empty list means every segment.
        /// </summary>
        public void ConvertInputToIdArrays(List<object> startObject, List<object> finishObject, ref List<Rhino.Geometry.Line> additionalGeometry, out int[] startInd, out int[] finishInd)
        {
            startInd = null;
            finishInd = null;

            if (startObject.Count > 0)
            {           
                if (startObject.First().GetType().ToString() == "Grasshopper.Kernel.Types.GH_Line")
                {
                    var start = new List<Rhino.Geometry.Line>();
                    foreach (var item in startObject)
                    {
                        var tmp = (GH_Line)item;
                        start.Add(new Rhino.Geometry.Line(tmp.Value.From, tmp.Value.To));
                    }
                    // Lines are matched by exact end points in either direction.
                    startInd = MapInput(start, SEGMENT_TYPE.Start);
                }
                else
                {
                    var start = new List<Rhino.Geometry.Point3d>();
                    foreach (var item in startObject)
                    {
                        var tmp = (GH_Point)item;
                        start.Add(new Rhino.Geometry.Point3d(tmp.Value));
                    }

                    // For point inputs, helper lines from each point to its nearest segment are
                    // added to the caller's list when the extra-geometry bit is set.
                    if ((Measures.additional_geometry_flag_input & (Parameters.MaskInput)) == Measures.additional_geometry_flag_input)
                    {
                        additionalGeometry.AddRange(AddHelperLinesIfInputIsPoints(start));
                    }

                    startInd = MapInput(start, SEGMENT_TYPE.Start);
                }
            }

            if (finishObject.Count > 0)
            {
                if (finishObject.First().GetType().ToString() == "Grasshopper.Kernel.Types.GH_Line")
                {
                    var finish = new List<Rhino.Geometry.Line>();
                    foreach (var item in finishObject)
                    {
                        var tmp = (GH_Line)item;
                        finish.Add(new Rhino.Geometry.Line(tmp.Value.From, tmp.Value.To));
                    }
                    finishInd = MapInput(finish, SEGMENT_TYPE.Finish);
                }
                else
                {
                    var finish = new List<Rhino.Geometry.Point3d>();
                    foreach (var item in finishObject)
                    {
                        var tmp = (GH_Point)item;
                        finish.Add(new Rhino.Geometry.Point3d(tmp.Value));
                    }

                    if ((Measures.additional_geometry_flag_input & (Parameters.MaskInput)) == Measures.additional_geometry_flag_input)
                    {
                        additionalGeometry.AddRange(AddHelperLinesIfInputIsPoints(finish));
                    }
                    
                    finishInd = MapInput(finish, SEGMENT_TYPE.Finish);
                }
            }

            // If inputs are empty we take all possible values
            if(startObject.Count() == 0 && finishObject.Count() > 0)
            {
                startInd = PathsNonVector.Select(a => a.ReducedId).ToArray();
            }else if(finishObject.Count() == 0 && startObject.Count() > 0)
            {
                finishInd = PathsNonVector.Select(a => a.ReducedId).ToArray();
            }else if (finishObject.Count() == 0 && startObject.Count() == 0)
            {
                startInd = finishInd =  PathsNonVector.Select(a => a.ReducedId).ToArray();
            }
        }

        /// <summary>
        /// Draws one line from each input point to the centre of its nearest segment, with the
        /// centre flattened to Z = 0. It throws when PathsNonVector is empty.
        /// </summary>
        private List<Rhino.Geometry.Line> AddHelperLinesIfInputIsPoints(List<Rhino.Geometry.Point3d> input)
        {
            var additionalGeometry = new List<Rhino.Geometry.Line>();

            foreach (var point3d in input)
            {
                var closest = PathsNonVector.OrderBy(a => a.DistanceTo(point3d.X, point3d.Y, point3d.Z)).First();
                var mid = new Rhino.Geometry.Point3d(closest.Center.X, closest.Center.Y, 0.0);

                additionalGeometry.Add(new Rhino.Geometry.Line(point3d, mid));
            }

            return additionalGeometry;
        }

        /// <summary>
        /// Builds the list of closeness-type measure actions whose mask bits are all set, in the
        /// order CC, CCO, CW.
        /// </summary>
        private List<RefAction> DefineExternalMeasures()
        {
            var actions = new List<RefAction>();

            if ((Parameters.MaskInput & Measures.cc_flag_input) == Measures.cc_flag_input) actions.Add(new RefAction(Measures.calculateCC));

            if ((Parameters.MaskInput & Measures.cc_o_flag_input) == Measures.cc_o_flag_input) actions.Add(new RefAction(Measures.calculateCCO));

            if ((Parameters.MaskInput & Measures.cw_flag_input) == Measures.cw_flag_input) actions.Add(new RefAction(Measures.calculateCW));

            return actions;
        }

        /// <summary>
        /// Builds the list of path-based measure actions whose mask bits are all set, in the order
        /// BC, GW, BW.
        /// </summary>
        private List<RefAction> DefineInternalMeasures()
        {
            var actions = new List<RefAction>();

            if ((Parameters.MaskInput & Measures.bc_flag_input) == Measures.bc_flag_input) actions.Add(new RefAction(Measures.calculateBC));

            if ((Parameters.MaskInput & Measures.g_flag_input) == Measures.g_flag_input) actions.Add(new RefAction(Measures.calculateGW));

            if ((Parameters.MaskInput & Measures.bw_flag_input) == Measures.bw_flag_input) actions.Add(new RefAction(Measures.calculateBW));

            return actions;
        }

        /// <summary>
        /// Maps each line to a segment id, keeping the input order, so position i of the result
        /// belongs to line i.
        /// </summary>
        public Int32[] MapInput(List<Rhino.Geometry.Line> list, SEGMENT_TYPE type)
        {
            Int32[] tmp = new Int32[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                tmp[i] = FindReducedId(list[i], type);
            }
            return tmp;
        }

        /// <summary>
        /// Maps each point to a segment id with the point rules of FindReducedId, keeping the input
        /// order.
        /// </summary>
        public Int32[] MapInput(List<Rhino.Geometry.Point3d> list, SEGMENT_TYPE type)
        {
            Int32[] tmp = new Int32[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                tmp[i] = FindReducedId(list[i], type);
            }
            return tmp;
        }

        /// <summary>
        /// Matches start lines with type Start and finish lines with type Finish. For lines the
        /// type has no effect on the match.
        /// </summary>
        private void MapInputs(List<Rhino.Geometry.Line> start, List<Rhino.Geometry.Line> finish, out int[] startIds, out int[] finishIds )
        {
            startIds = new Int32[start.Count];
            finishIds = new Int32[finish.Count];

            for (int i = 0; i < start.Count; i++)
            {
                startIds[i] = FindReducedId(start[i], SEGMENT_TYPE.Start);
            }

            for (int i = 0; i < finish.Count; i++)
            {
                finishIds[i] = FindReducedId(finish[i], SEGMENT_TYPE.Finish);
            }
        }

        /// <summary>
        /// Matches start points with type Start and finish points with type Finish. In a Full
        /// builder this picks which end of a segment must sit on the point.
        /// </summary>
        private void MapInputs(List<Rhino.Geometry.Point3d>  start, List<Rhino.Geometry.Point3d>  finish, out int[] startIds, out int[] finishIds)
        {
            startIds = new Int32[start.Count];
            finishIds = new Int32[finish.Count];

            for (int i = 0; i < start.Count; i++)
            {
                startIds[i] = FindReducedId(start[i], SEGMENT_TYPE.Start);
            }

            for (int i = 0; i < finish.Count; i++)
            {
                finishIds[i] = FindReducedId(finish[i], SEGMENT_TYPE.Finish);
            }
        }

        /// <summary>
        /// Finds the PathsNonVector segment whose ends equal the line's ends in either order. Find
        /// gives null when nothing matches, so reading ReducedId then throws a
        /// NullReferenceException. The type argument is not used.
        /// </summary>
        public int FindReducedId(Rhino.Geometry.Line line, SEGMENT_TYPE type = SEGMENT_TYPE.No)
        {
            CPoint from = new CPoint(line.FromX, line.FromY, line.FromZ);
            CPoint to = new CPoint(line.ToX, line.ToY, line.ToZ);

            return PathsNonVector.Find(a => 
                (a.From == from && a.To == to) ||
                (a.From == to && a.To == from)
            ).ReducedId;
        }

        /// <summary>
        /// In a Full builder, a finish point must be the From end of a vector segment and a start
        /// point its To end. A flipped match is replaced by its forward twin so both give one id.
        /// Otherwise the nearest PathsNonVector segment wins, leaving out generated ones unless
        /// UseGenerated is set.
        /// </summary>
        public int FindReducedId(Rhino.Geometry.Point3d point, SEGMENT_TYPE type = SEGMENT_TYPE.No)
        {
            var point3d = new CPoint(point.X, point.Y, point.Z);
            int id;
            if (type == SEGMENT_TYPE.Finish && Type == BUILDER_TYPE.Full)
            {
                var item = PathsVector.Find(a => a.From == point3d);
                item = (item.IsFlipped) ? item.FlippedSegment : item;
                id = item.ReducedId;
            }
            else if (type == SEGMENT_TYPE.Start && Type == BUILDER_TYPE.Full)
            {
                var item = PathsVector.Find(a => a.To == point3d);
                item = (item.IsFlipped) ? item.FlippedSegment : item;
                id = item.ReducedId;
            }
            else
            {
                if (Parameters.UseGenerated)
                {
                    id = PathsNonVector.OrderBy(a => a.DistanceTo(point3d)).First().ReducedId;
                }
                else
                {
                    id = PathsNonVector.Where(a => !a.IsGenerated).OrderBy(a => a.DistanceTo(point3d)).First().ReducedId;
                }
            }
            return id;
        }

        /// <summary>
        /// Shape of a measure step: it receives the parameters and a results matrix by reference,
        /// so the step can replace the matrix as well as fill it.
        /// </summary>
        public delegate void RefAction(SParameters T1, ref double[,] T2);
    }
}
