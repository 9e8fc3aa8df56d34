using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alea;

namespace CityGraphLibrary2
{
    /// <summary>
    /// Graph structure for keeping all information obtained during shortest path calculation 
    /// </summary>
    public class CIGraph
    {
        /// <summary>
        ///  Number of edges
        /// </summary>
        public int Dimension = 0;

        /// <summary>
        /// Matrix of 0's and inf's for applying Floyd-warshall on it
        /// </summary>
        public double[][] AdjacencyMatrix;

        /// <summary>
        /// Graph contains shortest from A to B distances that consist of sums of angles and lengths.
        /// </summary>
        public double[][] CostDistanceMatrix;

        /// <summary>
        /// Distances graph includes only shortest from A to B distances.
        /// </summary>
        public double[][] MetricDistanceMatrix;

        /// <summary>
        /// Keeps next vertices for finding a path
        /// </summary>
        public int[][] NextMatrix;

        public CCost[][] CostMatrix;

        public KeyValuePair<int, int>[][] reduced_min_dist_matrix;

        public List<CLine> _paths_non_vector;

        public List<CLine> _paths_vector;

        /// <summary>
        /// Graph constructor
        /// </summary>
        /// <param name="dimension">Number of edges</param>
        public CIGraph(int dimension)
        {
            Dimension = dimension;

            AdjacencyMatrix = new double[dimension][];
            CostDistanceMatrix = new double[dimension][];
            MetricDistanceMatrix = new double[dimension][];
            NextMatrix = new int[dimension][];
            CostMatrix = new CCost[dimension][];

            for (int i = 0; i < dimension; ++i)
            {
                AdjacencyMatrix[i] = new double[dimension];
                CostDistanceMatrix[i] = new double[dimension];
                MetricDistanceMatrix[i] = new double[dimension];
                NextMatrix[i] = new int[dimension];
                CostMatrix[i] = new CCost[dimension];

                for (int j = 0; j < dimension; ++j)
                {
                    // Every pair starts unreachable; callers must fill in finite weights for the
                    // real edges before running a shortest-path search.
                    AdjacencyMatrix[i][j] = Double.PositiveInfinity;
                    CostDistanceMatrix[i][j] = Double.PositiveInfinity;
                    MetricDistanceMatrix[i][j] = Double.PositiveInfinity;
                    CostMatrix[i][j] = null;
                    // Next starts at the row index, so a direct edge i to j reports i as the step
                    // before j.
                    NextMatrix[i][j] = i;
                }
            }
        }

        /// <summary>
        /// Multi-threaded implementation of Floyd-Warshall for shortest path search
        /// </summary>
        public void FloydWarshalParallel()
        {
            ParallelOptions options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            int n = Dimension;

            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    // The search works on a copy of the adjacency weights, so AdjacencyMatrix
                    // keeps the raw edge costs for SimpleDijkstra.
                    CostDistanceMatrix[i][j] = AdjacencyMatrix[i][j];
                    NextMatrix[i][j] = Double.IsPositiveInfinity(AdjacencyMatrix[i][j]) ? -1 : i;

                    if (CostMatrix[i][j] != null)
                    {
                        // Metric distance is seeded only where a CCost exists; other pairs stay at
                        // infinity until a shorter route through k sets them.
                        MetricDistanceMatrix[i][j] = CostMatrix[i][j].LineLength;
                    }
                }
            }

            for (int k = 0; k < n; ++k)
            {
                // Rows for a fixed k are independent, so they run in parallel, while k itself must
                // stay sequential because each pass depends on the previous one.
                Parallel.For(0, n, options, () => 0, (i, loop, j) =>
                 {
                     for (j = 0; j < n; ++j)
                     {
                         // The diagonal is skipped, so CostDistanceMatrix[i][i] keeps its seeded
                         // value and the negative-cycle check below only sees negative seeds.
                         if (i != j)
                         {
                             double temp = CostDistanceMatrix[i][k] + CostDistanceMatrix[k][j];
                             if (temp < CostDistanceMatrix[i][j])
                             {
                                 CostDistanceMatrix[i][j] = temp;
                                 // Metric length follows the route chosen by combined cost, so it
                                 // may be longer than the purely shortest metric route.
                                 MetricDistanceMatrix[i][j] = MetricDistanceMatrix[i][k] + MetricDistanceMatrix[k][j];
                                 // The step before j on the i to j route is taken from the k to j
                                 // route, which keeps NextMatrix as a predecessor table.
                                 NextMatrix[i][j] = NextMatrix[k][j];
                             }
                         }
                     }
                     return 0;
                 }, j => { });
            }
            for (int i = 0; i < n; ++i)
            {
                if (CostDistanceMatrix[i][i] < 0)
                    throw new Exception("Graph contains a negative-weight cycle");
            }
        }

        /// <summary>
        /// Multi-threaded implementation of Floyd-Warshall for shortest path search CUDA graphics card
        /// </summary>
        [GpuManaged]
        public void FloydWarshalParallelCUDA()
        {
            var gpu = Gpu.Default;
            var dim = Dimension;

            var data = new double[dim, dim];
            var lenghtdata = new double[dim, dim];

            var next = new int[dim, dim];

            for (int i = 0; i < dim; ++i)
            {
                for (int j = 0; j < dim; ++j)
                {
                    data[i, j] = AdjacencyMatrix[i][j];
                    if (CostMatrix[i][j] != null)
                    {
                        lenghtdata[i, j] = CostMatrix[i][j].LineLength;
                    }
                    else
                    {
                        // Missing edges get length 0 here, unlike the CPU version which leaves
                        // them at infinity.
                        lenghtdata[i, j] = 0;
                    }
                    // On the GPU path the diagonal and pairs without an edge use -1 as "no
                    // predecessor", which is the value findSimplePath treats as an empty path.
                    next[i, j] = i != j && !Double.IsPositiveInfinity(data[i, j]) ? i : -1;
                }
            }
            for (int k = 0; k < dim; ++k)
            {
                // The diagonal is zeroed so a vertex's distance to itself never comes from a loop
                // through other vertices.
                data[k, k] = 0;
            }

            // The kernel gets copies, so the local source arrays are not changed by the run.
            var dataCopy = Copy(data);
            var lengthDataCopy = Copy(lenghtdata);

            // Block size 32 with 2 stages is passed straight to the multi-stage GPU kernel.
            var algorithm = new FloydWarshallMultiStageExplicit(32, 2);
            double[,] dist = null;
            int[,] nextFin = null;
            double[,] metricDistanc = null;

            algorithm.Run(gpu, dataCopy, next, lengthDataCopy, out dist, out nextFin, out metricDistanc, false);

            for (int i = 0; i < dim; ++i)
            {
                for (int j = 0; j < dim; ++j)
                {
                    NextMatrix[i][j] = nextFin[i, j];
                    CostDistanceMatrix[i][j] = dist[i, j];
                    MetricDistanceMatrix[i][j] = metricDistanc[i, j];

                }

            }

        }

        /// <summary>
        /// Assumes a square array; only GetLength(0) is read, so a non-square input would be copied
        /// wrongly or throw.
        /// </summary>
        public static T[,] Copy<T>(T[,] g)
        {
            var flatG = g;
            var n = flatG.GetLength(0);

            var result = new T[n, n];
            for (var x = 0; x < n; x++)
            {
                for (var y = 0; y < n; y++)
                {
                    result[x, y] = flatG[x, y];
                }
            }
            return result;
        }

        /// <summary>
        /// Initialize reduced_min_dist_matrix
        /// </summary>
        public void MergeGraphEdges()
        {
            // Assumes the first half of _paths_non_vector holds one direction of each segment and
            // FlippedSegment the other, so Dimension must be even.
            int half_size = Dimension / 2;

            reduced_min_dist_matrix = new KeyValuePair<int, int>[half_size][];  // reduced matrix
            for (int j = 0; j < half_size; j++)
            {
                reduced_min_dist_matrix[j] = new KeyValuePair<int, int>[half_size];
            }

            for (int i = 0; i < half_size; i++)       // assign new numbers to lines
            {
                // Each segment and its flipped twin share one reduced id, so the reduced matrix is
                // indexed per undirected segment.
                _paths_non_vector[i].ReducedId = _paths_non_vector[i].FlippedSegment.ReducedId = i;
            }

            for (int i = 0; i < half_size; i++)  // change to reduced matrix
            {
                CLine path1 = _paths_non_vector[i];
                int pi = path1.VectorId;

                for (int j = 0; j < half_size; j++)
                {
                    CLine path2 = _paths_non_vector[j];
                    int pj = path2.VectorId;
                    // A segment is not compared with itself or with its own reverse.
                    if (path1.FlippedSegment.VectorId == pj || i == j)
                    {
                        continue;
                    }
                    var d1 = CostDistanceMatrix[pi][pj];
                    var d2 = CostDistanceMatrix[pi][path2.FlippedSegment.VectorId];
                    var d3 = CostDistanceMatrix[pj][pi];
                    var d4 = CostDistanceMatrix[path2.FlippedSegment.VectorId][pi];

                    // Of four directed combinations the cheapest is kept; if all are infinite the
                    // pair stays at its default value.
                    var m = new List<double>() { d1, d2, d3, d4 }.Min();
                    if (m == Double.PositiveInfinity)
                        continue;

                    var x = pj;
                    var y = pi;

                    if (d2 == m)
                    {
                        x = path2.FlippedSegment.VectorId;
                    }
                    else if (d3 == m)
                    {
                        y = pj;
                        x = pi;
                    }
                    else if (d4 == m)
                    {
                        y = path2.FlippedSegment.VectorId;
                        x = pi;
                    }

                    // The matrix is symmetric and stores the directed pair (start, end) of the
                    // cheapest route, so a path can be rebuilt from NextMatrix.
                    reduced_min_dist_matrix[path1.ReducedId][path2.ReducedId] =
                        reduced_min_dist_matrix[path2.ReducedId][path1.ReducedId]
                        = new KeyValuePair<int, int>(y, x);
                }
            }
        }

        /// <summary>
        /// Builds a path between two nodes.
        /// </summary>
        /// <param name="next_for_a"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public List<int> FindPathDijkstra(int[] next_for_a, int a, int b)
        {
            // The path is built backwards: it starts at b and ends at a.
            List<int> path = new List<int>();

            path.Add(b);
            if (a == b)
                return path;
            int u = next_for_a[b];

            // Loops forever or fails if b cannot be reached from a, because the parent chain then
            // ends in -1 instead of a.
            while (u != a)
            {
                path.Add(u);
                u = next_for_a[u];
            }

            path.Add(a);
            return path;
        }

        /// <summary>
        /// Dijkstra algorithm for the source vertex. Returns matrix of real lengths.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="dist_matrix"></param>
        /// <param name="parent"></param>
        /// <param name="dist_real_length_matrix"></param>
        /// <returns></returns>
        public double[][] SimpleDijkstra(int a, out double[] dist_matrix, out int[] parent, double[][] dist_real_length_matrix)  // returns real length matrix
        {
            int numOfNodes = Dimension;

            double[] dist = new double[numOfNodes];
            bool[] used = new bool[numOfNodes];
            parent = new int[numOfNodes];

            double[][] graph = AdjacencyMatrix;
            // Only row a is replaced, so one shared matrix can collect results for several
            // sources.
            dist_real_length_matrix[a] = new double[numOfNodes];

            //Initialize arrays
            for (int i = 0; i < numOfNodes; ++i)
            {
                used[i] = false;
                dist[i] = Double.PositiveInfinity;
                parent[i] = -1;
            }
            dist[a] = 0;

            for (int i = 0; i < numOfNodes; ++i)
            {
                //Find the index of the minimum distance node
                int u = -1;
                for (int j = 0; j < numOfNodes; ++j)
                    if (!used[j] && (u == -1 || dist[j] < dist[u]))
                        u = j;

                // This is the O(n^2) array version; u is the closest unvisited vertex, and it may
                // still be at infinity when nothing more is reachable.
                used[u] = true;

                //Recalculate distance to neighboors
                for (int v = 0; v < numOfNodes; v++)
                {
                    int index = v;
                    double weight = graph[u][v];
                    if (dist[index] > dist[u] + weight)
                    {
                        dist[index] = dist[u] + weight;
                        // Needs a CostMatrix entry for every edge with a finite weight; an edge
                        // with a weight but no cost object throws here.
                        dist_real_length_matrix[a][index] = dist_real_length_matrix[a][u] + CostMatrix[u][v].LineLength;
                        parent[index] = u;
                    }
                }
            }

            dist_matrix = dist;
            return dist_real_length_matrix;
        }

        /// <summary>
        /// This function returns shortest path between objects 
        /// using Floyd-Warshal algorithm (O(n^3)) for small graphs
        /// </summary>
        /// <param name="from">Source id</param>
        /// <param name="to">Destination id</param>
        /// <returns>Ids of lines in shortest path</returns>
        public List<int> FindPath(int from, int to)
        {
            List<int> path = new List<int>();
            findSimplePath(from, to, ref path);
            return path;
        }

        /// <summary>
        /// This function returns shortest path between objects 
        /// using Floyd-Warshal algorithm (O(n^3)) for small graphs
        /// </summary>
        /// <param name="from">Source id</param>
        /// <param name="to">Destination id</param>
        /// <returns>Ids of lines in shortest path</returns>
        public List<int> FindPath2(int from, int to)
        {
            List<int> path = new List<int>();
            findSimplePath2(from, to, ref path);
            return path;
        }

        /// <summary>
        /// Recurrent finding of simple path with returning path containg only 
        /// half vertices
        /// </summary>
        /// <param name="from">Id of segment from</param>
        /// <param name="to">Id of segment to</param>
        /// <param name="path">Pathbuilder</param>
        private void findSimplePath2(int from, int to, ref List<int> path)
        {
            if (from == to)
            {
                path.Add(from);
                return;
            }

            // A -1 predecessor means no route, and the partial path is cleared so callers get an
            // empty list.
            if (NextMatrix[from][to] == -1)
            {
                path.Clear();
                return;
            }

            // A vertex is added only once, which stops the recursion from repeating an entry.
            if (!path.Contains(to))
            {
                path.Add(to);
            }

            findSimplePath2(from, NextMatrix[from][to], ref path);
        }

        /// <summary>
        /// Recurrent finding of simple path with returning path containg all 
        /// vertices
        /// </summary>
        /// <param name="from">Id of segment from</param>
        /// <param name="to">Id of segment to</param>
        /// <param name="path">Pathbuilder</param>
        private void findSimplePath(int from, int to, ref List<int> path)
        {
            if (from == to)
            {
                // Ids are turned into reduced ids, so both directions of a segment show up as the
                // same number.
                path.Add(_paths_vector[from].ReducedId);
                return;
            }

            if (NextMatrix[from][to] == -1)
            {
                path.Clear();
                return;
            }

            path.Add(_paths_vector[to].ReducedId);
            findSimplePath(from, NextMatrix[from][to], ref path);
        }
    }
}
