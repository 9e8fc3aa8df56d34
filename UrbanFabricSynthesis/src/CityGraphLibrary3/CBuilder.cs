/*
 * Turns a list of street line segments into a graph whose nodes are segments, or directed halves
 * of segments, and whose edges join segments that meet at their endpoints, each edge carrying a
 * length, an angle and a weighted cost. PathsNonVector is the shared working list:
 * DividePathsByLength appends to it, DivideByPoint splits it, and every other method reads it.
 * CreateDirectionPaths must run on the final list before BuildDirectedGraphAdjacencyList, because
 * that builder reaches each line through the entries' LineIndex. Either builder fills
 * Graph.AdjacencyMatrix with entries keyed "a/b". CalculateInverseGraph then copies those entries
 * into GraphTree, and CalculateDegreeCentrality derives shared vertices and their incident lines.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Collections;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Render;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CityGraphLibrary3
{
    public class CBuilder
    {
        public List<Line> PathsNonVector;
        /// <summary>
        /// Holds two entries per line in PathsNonVector: slot 2i for the line's own direction and
        /// slot 2i+1 for the reverse.
        /// </summary>
        public CGLine[] PathsVector;
        public CParameters Parameters;

        public CIGraph Graph;
        public DataTree<float> GraphTree;
        public DataTree<int> RefTree;
        public List<int> DegreeCentrality;
        public List<Point3d> Verticies;

        /// <summary>
        /// The three coefficients weight the cost terms: normalised length, angle divided by 180,
        /// and summed edge weights. The undirected builder uses only the length term.
        /// </summary>
        public double MetricLengthCoeff = 1;
        public double AngularCoeff = 0;
        public double EdgeWeightCoeff = 0;

        public CUtils.BUILDER_TYPE Type = CUtils.BUILDER_TYPE.Segments;
        public bool IsDirected = true;
        public bool IncludeMaA = false;

        public CBuilder()
        {
            PathsNonVector = new List<Line>();
            Parameters = new CParameters();
        }

        /// <summary>
        /// Appends to PathsNonVector without clearing it first. Lines no longer than the given
        /// length are copied whole, and longer ones are cut into consecutive pieces between the
        /// division points.
        /// </summary>
        public void DividePathsByLength(double length, List<Line> paths)
        {
            for (int i = 0; i < paths.Count(); i++)
            {
                var item = paths[i];

                if (item.Length <= length) { PathsNonVector.Add(item); continue; }

                Point3d[] segmentsPoints;
                item.ToNurbsCurve().DivideByLength(length, true, out segmentsPoints);

                for (int j = 0; j < segmentsPoints.Length - 1; j++)
                {
                    PathsNonVector.Add(new Line(segmentsPoints[j], segmentsPoints[j + 1]));
                }

                // Handles a remainder past the last division point. Example: a line of 10 divided
                // by 3 gives points 0, 3, 6 and 9, and the remainder 9–10 (1 > 0.2) becomes its
                // own piece. Divided by 3.3, the points are 0, 3.3, 6.6 and 9.9, and the remainder
                // of 0.1 is merged by replacing 6.6–9.9 with 6.6–10.
                if (segmentsPoints.Last().DistanceTo(item.To) > 0.0001)
                {
                    if (segmentsPoints.Last().DistanceTo(item.To) <= 0.2)
                    {
                        // The last element removed is the final piece just added in the loop
                        // above.
                        PathsNonVector.RemoveAt(PathsNonVector.Count() - 1);
                        PathsNonVector.Add(new Line(segmentsPoints[segmentsPoints.Length - 2], item.To));
                    }
                    else
                    {
                        PathsNonVector.Add(new Line(segmentsPoints.Last(), item.To));
                    }

                }

            }

        }

        /// <summary>
        /// Rebuilds the array from scratch, so it must be called again after PathsNonVector
        /// changes. The second argument is always the entry's own slot, and the third is the slot
        /// of the same line in the other direction.
        /// </summary>
        public void CreateDirectionPaths()
        {
            PathsVector = new CGLine[(PathsNonVector.Count()) * 2];

            for (int i = 0; i < PathsNonVector.Count(); i++)
            {
                PathsVector[i * 2] = new CGLine(i, (i * 2), (i * 2) + 1, false);
                PathsVector[(i * 2) + 1] = new CGLine(i, (i * 2) + 1, (i * 2), true);
            }

        }

        /// <summary>
        /// Snaps each point onto its nearest segment, splits that segment there, and finally links
        /// each point to its snapped location. Each point searches the list again, so a later point
        /// can land on a half created by an earlier one.
        /// </summary>
        public void DivideByPoint(List<Point3d> points)
        {
            var temp = new List<Point3d>();

            foreach (var item in points)
            {
                int closestIndex = -1;
                double distance = double.MaxValue;

                for (int i = 0; i < PathsNonVector.Count(); i++)
                {
                    Line line = PathsNonVector[i];
                    double dist = line.DistanceTo(item, true);
                    if (dist < distance)
                    {
                        closestIndex = i;
                        distance = dist;
                    }
                }

                // This is reached only when PathsNonVector is empty.
                if (closestIndex == -1)
                {
                    throw new Exception("No line geometry found");
                }

                var line1 = PathsNonVector[closestIndex];
                Point3d closestPoint = line1.ClosestPoint(item, true);
                temp.Add(closestPoint);


                // Both halves are added before the original is removed, so closestIndex still
                // points at the original while its ends are read. If the projection falls on an
                // endpoint, one half has zero length.
                PathsNonVector.Add(new Line(PathsNonVector[closestIndex].From, closestPoint));
                PathsNonVector.Add(new Line(closestPoint, PathsNonVector[closestIndex].To));
                PathsNonVector.RemoveAt(closestIndex);
            }

            // Connectors are added only after all splits, so no later point can split them.
            // temp[j] pairs with points[j].
            for (int j = 0; j < points.Count(); j++)
            {
                PathsNonVector.Add(new Line(points[j], temp[j]));
            }
        }

        /// <summary>
        /// Nodes are lines, and each unordered pair is visited once with j &gt;= i, so keys are
        /// always "i/j" with i &lt;= j. Every line gets a zero-cost self entry.
        /// </summary>
        public void BuildUndirectedGraphAdjacencyMatrix()
        {
            var locking = new object();
            double eps = 0.01;
            double maxSegmentLength = PathsNonVector.Max(s => s.Length);

            var linesCount = (short)(PathsNonVector.Count());

            // Drops the previous graph's data before a new one replaces it.
            if (Graph != null)
            {
                Graph.AdjacencyMatrix.Clear();
                Graph.NextMatrix = null;
                GC.Collect();
            }

            Graph = new CIGraph(linesCount);

            ParallelOptions po = new ParallelOptions();
            po.MaxDegreeOfParallelism = Environment.ProcessorCount;

            for (int i = 0; i < linesCount; i++)
            {
                var itemA = PathsNonVector[i];

                // The inner loop runs in parallel for each i. The shared lock serialises Add on
                // the one AdjacencyMatrix.
                Parallel.For(i, linesCount, po, j =>
                {
                    var itemB = PathsNonVector[j];

                    if (i == j)
                    {
                        lock (locking)
                        {
                            Graph.AdjacencyMatrix.Add($"{i}/{j}", new CCost(0, 0,0, i, j));
                        }
                    }
                    else if (itemA.To.DistanceTo(itemB.To) < eps ||
                             itemA.From.DistanceTo(itemB.To) < eps ||
                             itemA.From.DistanceTo(itemB.From) < eps ||
                             itemA.To.DistanceTo(itemB.From) < eps
                             )
                    {
                        // Example: lines of 4 and 6 with a longest segment of 10 and
                        // MetricLengthCoeff 1 give lengthAvg 5 and cost 0.5. The angle is stored
                        // as 0.
                        double lengthAvg = (itemA.Length + itemB.Length) / 2;
                        double cost = (MetricLengthCoeff) * (lengthAvg / (maxSegmentLength));

                        lock (locking)
                        {
                            Graph.AdjacencyMatrix.Add($"{i}/{j}", new CCost(lengthAvg, 0, cost, i, j));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Merges endpoints that lie within 1e-8 into vertices. segments[j] lists the indices of
        /// the lines touching vertex j, and its count is that vertex's degree. An empty
        /// PathsNonVector makes First() throw.
        /// </summary>
        public void CalculateDegreeCentrality()
        {
            if (RefTree != null)
            {
                Verticies.Clear();
                DegreeCentrality.Clear();
                GraphTree = null;
                GC.Collect();
            }

            Verticies = new List<Point3d>();
            DegreeCentrality = new List<int>();
            RefTree = new DataTree<int>();

            var segments = new List<List<int>>();
            // The first line seeds two vertices, which is why the loop starts at 1.
            Verticies.Add(PathsNonVector.First().From);
            Verticies.Add(PathsNonVector.First().To);
            segments.Add(new List<int> { 0 });
            segments.Add(new List<int> { 0 });
            double eps = 0.00000001;

            for (int i = 1; i < PathsNonVector.Count(); i++)
            {
                Line line = PathsNonVector[i];
                bool isFrom = false;
                bool isTo = false;

                for (int j = 0; j < Verticies.Count(); j++)
                {
                    if (!isFrom && Verticies[j].DistanceTo(line.From) < eps)
                    {
                        isFrom = true;
                        segments[j].Add(i);
                    }

                    // A zero-length line matches the same vertex for both ends, so it is counted
                    // twice there.
                    if (!isTo && Verticies[j].DistanceTo(line.To) < eps)
                    {
                        isTo = true;
                        segments[j].Add(i);
                    }

                    if (isFrom && isTo)
                    {
                        break;
                    }
                }

                if (!isFrom)
                {
                    Verticies.Add(line.From);
                    segments.Add(new List<int> { i });
                }

                if (!isTo)
                {
                    Verticies.Add(line.To);
                    segments.Add(new List<int> { i });
                }
            }

            // Branch {i} of RefTree lists the lines at Verticies[i], and DegreeCentrality[i] is
            // their count.
            for (int i = 0; i < segments.Count(); i++)
            {
                GH_Path key = new GH_Path(i);
                DegreeCentrality.Add(segments[i].Count());
                RefTree.AddRange(segments[i], key);

            }

        }

        /// <summary>
        /// Each adjacency entry becomes branch {Segment1Id, Segment2Id} holding three floats in the
        /// order length, angle, cost. The lock keeps the three adds of one entry together. Branch
        /// order follows parallel completion, so it can vary between runs.
        /// </summary>
        public void CalculateInverseGraph()
        {
            object locking = new object();

            if (GraphTree != null)
            {
                GraphTree = null;
                GC.Collect();
            }

            GraphTree = new DataTree<float>();

            Parallel.ForEach(Graph.AdjacencyMatrix, item =>
            {
                var CCost = item.Value;
                var key = new GH_Path(new int[] { CCost.Segment1Id, CCost.Segment2Id });
                float length = (float)CCost.LineLength;
                float angle = (float)CCost.LineAngle;
                float cost = (float)CCost.Cost;

                lock (locking)
                {
                    GraphTree.Add(length, key);
                    GraphTree.Add(angle, key);
                    GraphTree.Add(cost, key);
                }
            });
        }

        /// <summary>
        /// Nodes are PathsVector entries. An edge runs from an entry to any entry of a different
        /// line whose start lies within 0.1 of this entry's end. A non-empty EdgeWeightList is
        /// indexed by entry Index, so it needs one value per entry.
        /// </summary>
        public void BuildDirectedGraphAdjacencyList(List<double> EdgeWeightList)
        {
            object locking = new object();
            double maxSegmentLength = PathsNonVector.Max(s => s.Length);

            // The count is of directed entries, twice the number of lines.
            var linesCount = (short)(PathsVector.Count());

            if (Graph != null)
            {
                Graph.AdjacencyMatrix.Clear();
                Graph.NextMatrix = null;
                GC.Collect();
            }

            Graph = new CIGraph(linesCount);

            ParallelOptions po = new ParallelOptions();
            po.MaxDegreeOfParallelism = Environment.ProcessorCount;

            double threshold = 0.1;

            // Both ends of every entry are indexed under the entry's Index, so a search can return
            // an entry whose wrong end is nearby. The distance check below removes those.
            using (var rtree = new RTree())
            {
                ////Insert start end end vertices of each shape to a search tree - Index, Point
                foreach (var item in PathsVector)
                {
                    rtree.Insert(PathsNonVector[item.LineIndex].From, item.Index);
                    rtree.Insert(PathsNonVector[item.LineIndex].To, item.Index);
                }



                Parallel.For(0, PathsVector.Count(), po, i =>
                {
                    var currentItem = PathsVector[i];
                    var currentShape = PathsNonVector[currentItem.LineIndex];
                    Point3d srcPoint;

                    // A flipped entry travels from To to From, so its end is From. Otherwise its
                    // end is To.
                    if (currentItem.isFlipped)
                    {
                        srcPoint = currentShape.From;
                    }
                    else
                    {
                        srcPoint = currentShape.To;
                    }

                    Dictionary<int, int> collection = new Dictionary<int, int>();
                    var sphere = new Sphere(srcPoint, threshold);

                    // Searches share the one lock with the Add calls below. The dictionary gathers
                    // each hit Index once.
                    lock (locking)
                    {
                        rtree.Search(sphere, SearchCallback, collection);
                    }

                    foreach (var item in collection)
                    {
                        var targetItem = PathsVector[item.Key];
                        var targetShape = PathsNonVector[targetItem.LineIndex];
                        Point3d targetPoint;

                        // The target's start is To when flipped and From otherwise.
                        if (targetItem.isFlipped)
                        {
                            targetPoint = targetShape.To;
                        }
                        else
                        {
                            targetPoint = targetShape.From;
                        }

                        if (srcPoint.DistanceTo(targetPoint) > threshold) continue;


                        // Skips the twin of the same line, so no edge reverses along one segment.
                        if (currentItem.LineIndex == targetItem.LineIndex) continue;

                        var lineRadAngle = CUtils.GetAbsRoundAngleBetweenVectors(currentShape, targetShape, currentItem.isFlipped, targetItem.isFlipped);

                        // An angle of -1 from the helper is treated as no edge.
                        if (lineRadAngle == -1) continue;

                        double length = (currentShape.Length + targetShape.Length) / 2;
                        double cost = 0;

                        double edgeSum = 0;
                        if ( EdgeWeightList.Count > 0 )
                        { 

                            edgeSum += EdgeWeightList[currentItem.Index];
                            edgeSum += EdgeWeightList[targetItem.Index];
                            // Example: lengths 4 and 6, longest 10, angle 90, MetricLengthCoeff 1
                            // and AngularCoeff 1 give 0.5 + 0.5 = 1.0, plus EdgeWeightCoeff times
                            // the two entries' weights.
                            cost = (MetricLengthCoeff) * (length / (maxSegmentLength)) + (AngularCoeff) * (lineRadAngle / 180) + (EdgeWeightCoeff) * edgeSum;
                        }
                        else
                        {
                            cost = (MetricLengthCoeff) * (length / (maxSegmentLength)) + (AngularCoeff) * (lineRadAngle / 180);
                        }

                        lock (locking)
                        {
                            Graph.AdjacencyMatrix.Add($"{currentItem.Index}/{targetItem.Index}", new CCost(length, lineRadAngle, cost, currentItem.Index, targetItem.Index));
                        }
                    }
                });
            }
        }


        //Helpers
        static void SearchCallback(Object sender, RTreeEventArgs e)
        {
            if (e != null)
            {
                // The tag is the dictionary passed to Search.
                var myDict = e.Tag as Dictionary<int, int>;
                if (myDict != null)
                {

                    // The dictionary works as a set keyed by the hit Id. The value is ignored, and
                    // a repeat hit just overwrites it.
                    myDict[e.Id] = 0;
                }
            }
        }

    }

}
