/*
 * Builds all-pairs shortest-path tables for a graph whose edges are CCost entries in a
 * string-keyed dictionary, each naming a cell by Segment1Id and Segment2Id.
 * DirectedAdjacencyMatrix or UnDirectedAdjacencyMatrix must run first to fill CostDistanceMatrix.
 * A Floyd–Warshall method, on the CPU through Parallel.For or on the GPU through Alea, then
 * overwrites that matrix in place with shortest costs and fills NextMatrix with predecessors; the
 * AngleAndMetric variants also sum edge angle and length along each chosen route. The MergeEdges
 * methods collapse the 2N-vertex tables to N×N by taking, for each pair, the cheapest entry
 * between vertices 2i/2i+1 and 2j/2j+1. GetPath reads NextMatrix to list a route, and
 * SimpleDijkstra with FindPathDijkstra gives single-source routes from the same cost matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alea;
using Alea.CSharp;
using System.Runtime;


namespace CityGraphLibrary3
{
    /// <summary>
    /// All matrices are fields shared between calls: each method reads what an earlier one left
    /// there, and the merge methods replace them with smaller arrays.
    /// </summary>
    public class CIGraph
    {
        /// <summary>
        /// Edge list; each value's Segment1Id and Segment2Id give the matrix cell, and Cost,
        /// LineAngle and LineLength give its weights. The string keys are not read by this class.
        /// </summary>
        public Dictionary<String, CCost> AdjacencyMatrix;

        /// <summary>
        /// Holds direct edge costs, with +infinity where there is no edge, after an adjacency
        /// build, and shortest-path costs after a Floyd–Warshall run.
        /// </summary>
        public float[,] CostDistanceMatrix;
        /// <summary>
        /// Angle and metric tables hold the LineAngle and LineLength totals along the cheapest-cost
        /// route; they are filled only by the AngleAndMetric methods.
        /// </summary>
        public float[,] AngleDistanceMatrix;
        public float[,] MetricDistanceMatrix;

        /// <summary>
        /// Predecessor table: NextMatrix[i, j] is the vertex just before j on the route from i, or
        /// -1 for none. It is stored as short, so vertex indices must fit in 16 bits.
        /// </summary>
        public short[,] NextMatrix;
        /// <summary>
        /// Vertex count that sizes every matrix; it is set by the constructor.
        /// </summary>
        public short Dimension = 0;

        /// <summary>
        /// Kernel launches use BlockSize×BlockSize threads per block, and each thread covers a 2×2
        /// tile, so one block covers VirtualBlockSize = 2×BlockSize cells per side.
        /// </summary>
        private const int BlockSize = 16;
        private const int ThreadSize = 2;
        private const int VirtualBlockSize = 32;


        public CIGraph(short dimension)
        {
            Dimension = dimension;
            AdjacencyMatrix = new Dictionary<string, CCost>();
        }

        //Floyd-Warshall CPU
        public void FloydWarshalCPU()
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var n = Dimension;
            NextMatrix = new short[n, n];
            // Next holds the predecessor of j on the route from i. It is seeded with i for every
            // pair that has an edge, and with -1 on the diagonal and for pairs with no edge.
            for (short i = 0; i < n; ++i)
            for (short j = 0; j < n; ++j)
                NextMatrix[i, j] = (i != j && !float.IsPositiveInfinity(CostDistanceMatrix[i, j])) ? i : (short) -1;

            // Stages k must run in order because each stage reads the results of the earlier ones,
            // while the rows i of one stage run in parallel. This is consistent because, while
            // CostDistanceMatrix[k, k] is 0 or +infinity, row k and column k cannot improve during
            // stage k, so no thread writes a cell that another thread reads.
            for (int k = 0; k < n; k++)
            {
                // The thread-local overload is used so that its int local can serve as the column
                // counter j; the init returns 0 and the final action does nothing.
                Parallel.For(0, n, options, () => 0, (i, loop, j) =>
                {
                    for (j = 0; j < n; j++)
                    {
                        // Diagonal cells are skipped, so they keep the value the adjacency build
                        // gave them: 0 for a self edge, +infinity otherwise.
                        if (i != j)
                        {
                            // If either term is +infinity the sum is +infinity and the test fails,
                            // so missing edges never create routes.
                            if (CostDistanceMatrix[i, k] + CostDistanceMatrix[k, j] < CostDistanceMatrix[i, j])
                            {
                                CostDistanceMatrix[i, j] = CostDistanceMatrix[i, k] + CostDistanceMatrix[k, j];
                                // Route i→j now ends with the last leg of k→j, so the predecessor
                                // of j is the one stored for k→j. Example: edges 0→1 and 1→2 give
                                // Next[1,2]=1; at k=1, Next[0,2] becomes 1, and GetPath(0,2) then
                                // yields 2, 1, 0.
                                NextMatrix[i, j] = NextMatrix[k, j];
                            }
                        }
                    }
                    return 0;
                }, j => { });
            }

            // Throws if any diagonal entry is negative after all stages.
            for (int i = 0; i < n; i++)
            {
                if (CostDistanceMatrix[i, i] < 0)
                {
                    throw new System.Exception("Graph contains a negative-weight cycle");
                }
            }
        }

        public void FloydWarshalDirectedAngleAndMetricCPU()
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };

            var n = Dimension;
            NextMatrix = new short[n, n];
            for (short i = 0; i < n; ++i)
            for (short j = 0; j < n; ++j)
                NextMatrix[i, j] = (i != j && !float.IsPositiveInfinity(CostDistanceMatrix[i, j])) ? i : (short)-1;

            // New zero-filled arrays; only cells named by an edge are set below. The other cells
            // stay 0 rather than +infinity, so these two matrices do not mark missing edges;
            // CostDistanceMatrix does.
            AngleDistanceMatrix = new float[n, n];
            MetricDistanceMatrix = new float[n, n];

            // ElementAt(i) enumerates the dictionary up to position i on every call, so each
            // parallel index reads its own entry. Values are written only at [Segment1Id,
            // Segment2Id], in that direction, even when the cost matrix was built undirected.
            Parallel.For(0, AdjacencyMatrix.Count(), options, (i) =>
            {
                var element = AdjacencyMatrix.ElementAt(i);
                var value = element.Value;
                if (value.Segment1Id == value.Segment2Id)
                {
                    AngleDistanceMatrix[value.Segment1Id, value.Segment2Id] = 0f;
                    MetricDistanceMatrix[value.Segment1Id, value.Segment2Id] = 0f;
                }
                else
                {
                    AngleDistanceMatrix[value.Segment1Id, value.Segment2Id] = (float)value.LineAngle;
                    MetricDistanceMatrix[value.Segment1Id, value.Segment2Id] = (float)value.LineLength;
                }
            });

            for (int k = 0; k < n; k++)
            {
                Parallel.For(0, n, options, () => 0, (i, loop, j) =>
                {
                    for (j = 0; j < n; j++)
                    {
                        if (i != j)
                        {
                            // Angle and length are carried along with the cost improvement rather
                            // than minimized on their own, so each holds the total for the
                            // cheapest-cost route. Example: if 0→1→2 costs less than 0→2,
                            // MetricDistanceMatrix[0,2] becomes the length of 0→1 plus that of
                            // 1→2.
                            if (CostDistanceMatrix[i, k] + CostDistanceMatrix[k, j] < CostDistanceMatrix[i, j])
                            {
                                CostDistanceMatrix[i, j] = CostDistanceMatrix[i, k] + CostDistanceMatrix[k, j];
                                MetricDistanceMatrix[i, j] = MetricDistanceMatrix[i, k] + MetricDistanceMatrix[k, j];
                                AngleDistanceMatrix[i, j] = AngleDistanceMatrix[i, k] + AngleDistanceMatrix[k, j];
                                NextMatrix[i, j] = NextMatrix[k, j];
                            }
                        }
                    }
                    return 0;
                }, j => { });
            }

            for (int i = 0; i < n; i++)
            {
                if (CostDistanceMatrix[i, i] < 0)
                {
                    throw new System.Exception("Graph contains a negative-weight cycle");
                }
            }
        }

        /// <summary>
        /// Must run before any Floyd–Warshall method. It fills CostDistanceMatrix with +infinity,
        /// then writes each edge's Cost at [Segment1Id, Segment2Id] only; a self edge gets 0
        /// instead of its Cost. If two entries name the same cell, which one remains depends on
        /// thread timing.
        /// </summary>
        public void DirectedAdjacencyMatrix()
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var n = Dimension;

            CostDistanceMatrix = new float[n, n];
            Parallel.For(0, n,
                options,
                i =>
                {
                    for( var j = 0; j < n; j++)
                        CostDistanceMatrix[i,j] = float.PositiveInfinity;
                }
                );

            Parallel.For(0, AdjacencyMatrix.Count(), options, (i) =>
            {
                var element = AdjacencyMatrix.ElementAt(i);
                var value = element.Value;
                if (value.Segment1Id == value.Segment2Id)
                {
                    CostDistanceMatrix[value.Segment1Id, value.Segment2Id] = 0.0f;
                }
                else
                {
                    CostDistanceMatrix[value.Segment1Id, value.Segment2Id] = (float)value.Cost;
                }
            });


        }

        /// <summary>
        /// Same as DirectedAdjacencyMatrix, but each edge is written into both [a, b] and [b, a],
        /// so an entry in either direction can overwrite the other.
        /// </summary>
        public void UnDirectedAdjacencyMatrix()
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var n = Dimension;
            CostDistanceMatrix = new float[n, n];
            Parallel.For(0, n,
                options,
                i =>
                {
                    for (var j = 0; j < n; j++)
                        CostDistanceMatrix[i, j] = float.PositiveInfinity;
                }
                );

            Parallel.For(0, AdjacencyMatrix.Count(), options, (i) =>
            {
                var element = AdjacencyMatrix.ElementAt(i);
                var value = element.Value;
                if (value.Segment1Id == value.Segment2Id)
                {
                    CostDistanceMatrix[value.Segment1Id, value.Segment2Id] = CostDistanceMatrix[value.Segment2Id, value.Segment1Id] = 0.0f;
                }
                else
                {
                    CostDistanceMatrix[value.Segment1Id, value.Segment2Id] = CostDistanceMatrix[value.Segment2Id, value.Segment1Id] = (float)value.Cost;
                }
            });
        }


        //Floyd-Warshall CUDA
        [GpuManaged]
        public void FloydWarshalDirectedCUDA()
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var gpu = Gpu.Default;
            var n = Dimension;
            NextMatrix = new short[n, n];
            for (short i = 0; i < n; ++i)
            for (short j = 0; j < n; ++j)
                NextMatrix[i, j] = (i != j && !float.IsPositiveInfinity(CostDistanceMatrix[i, j])) ? i : (short) -1;

            // Next is seeded on the host as in FloydWarshalCPU, then both matrices go by ref to
            // the multi-stage GPU solver, which may replace the field arrays. No negative-cycle
            // check is made here.
            var fwwranged = new FloydWarshallMultiStageExplicit(VirtualBlockSize, ThreadSize);
            fwwranged.Run(gpu, ref CostDistanceMatrix, ref NextMatrix);
        }

        [GpuManaged]
        public void FloydWarshalDirectedAngleAndMetricCUDA()
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var gpu = Gpu.Default;
            var n = Dimension;
            NextMatrix = new short[n, n];
            for (short i = 0; i < n; ++i)
                for (short j = 0; j < n; ++j)
                    NextMatrix[i, j] = (i != j && !float.IsPositiveInfinity(CostDistanceMatrix[i, j])) ? i : (short)-1;

            AngleDistanceMatrix = new float[n, n];
            MetricDistanceMatrix = new float[n, n];

            // Angle and metric edge weights are loaded on the host as in the CPU variant before
            // the solver receives all four matrices by ref.
            var fwwranged = new FloydWarshallMultiStageAngleAndMetricExplicit(VirtualBlockSize, ThreadSize);
            Parallel.For(0, AdjacencyMatrix.Count(), options, (i) =>
            {
                var element = AdjacencyMatrix.ElementAt(i);
                var value = element.Value;
                if (value.Segment1Id == value.Segment2Id)
                {
                    AngleDistanceMatrix[value.Segment1Id, value.Segment2Id] = 0f;
                    MetricDistanceMatrix[value.Segment1Id, value.Segment2Id] = 0f;
                }
                else
                {
                    AngleDistanceMatrix[value.Segment1Id, value.Segment2Id] = (float)value.LineAngle;
                    MetricDistanceMatrix[value.Segment1Id, value.Segment2Id] = (float)value.LineLength;
                }
            });
            fwwranged.Run(gpu, ref CostDistanceMatrix, ref MetricDistanceMatrix, ref AngleDistanceMatrix, ref NextMatrix);
        }

        
        //Path Reduction
        public void MergeEdgesMaACPU(int pathsNonVectorCount)
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var lockw = new object();

            var blocks = new dim3((pathsNonVectorCount - 1) / VirtualBlockSize + 1, (pathsNonVectorCount - 1) / VirtualBlockSize + 1, 1);
            var threads = new dim3(BlockSize, BlockSize, 1);
            var distReduced = new float[pathsNonVectorCount, pathsNonVectorCount];
            var mdistReduced = new float[pathsNonVectorCount, pathsNonVectorCount];
            var adistReduced = new float[pathsNonVectorCount, pathsNonVectorCount];
            var nextReduced = new short[pathsNonVectorCount, pathsNonVectorCount];

            for (int i = 0; i < pathsNonVectorCount; ++i)
            {
                var indA = i*2;
                var indAf = indA + 1;
                Parallel.For(0, pathsNonVectorCount, options, (j) =>
                {


                    if (i == j)
                    {
                        // The diagonal gets cost 0 and no predecessor; its metric and angle cells
                        // keep the array default of 0.
                        distReduced[i, j] = 0.0f;
                        nextReduced[i, j] = -1;
                    }
                    else
                    {

                        var indB = j * 2;
                        var indBf = indB + 1;

                        //IJ, IJ+1, I+1J, I+1J+1
                        var tl = CostDistanceMatrix[indA, indB];
                        var tr = CostDistanceMatrix[indAf, indB];
                        var bl = CostDistanceMatrix[indA, indBf];
                        var br = CostDistanceMatrix[indAf, indBf];

                        // Strict comparisons in the order tl, tr, bl, br mean that on a tie the
                        // earlier entry is kept. Example: tl=5, tr=3, bl=3, br=4 gives a min of 3
                        // from tr, that is, from vertex 2i+1 to 2j.
                        var min = tl;
                        var minsi = indA;
                        var minsj = indB;

                        if (tr < min)
                        {
                            min = tr;
                            minsi = indAf;
                            minsj = indB;
                        }
                        if (bl < min)
                        {
                            min = bl;
                            minsi = indA;
                            minsj = indBf;
                        }
                        if (br < min)
                        {
                            min = br;
                            minsi = indAf;
                            minsj = indBf;
                        }

                        // No predecessor means the chosen pair has no route, so the reduced cell
                        // gets cost 0 rather than +infinity, and -1 as predecessor.
                        if (NextMatrix[minsi, minsj] == -1)
                        {
                            distReduced[i, j] = 0.0f;
                            nextReduced[i, j] = -1;
                        }
                        else
                        {
                            distReduced[i, j] = min;
                            mdistReduced[i, j] = MetricDistanceMatrix[minsi, minsj];
                            adistReduced[i, j] = AngleDistanceMatrix[minsi, minsj];
                            // Maps the predecessor vertex back to its reduced node by halving: 6
                            // and 7 both become 3. The predecessor is taken from the cheapest of
                            // the four vertex pairs.
                            nextReduced[i, j] = NextMatrix[minsi, minsj] % 2 == 0 ? (short)(NextMatrix[minsi, minsj] / 2) : (short)((NextMatrix[minsi, minsj] - 1) / 2);
                        }

                    }

                });

            }

            // The old full-size arrays are replaced, so after this call every matrix is N×N;
            // Dimension is not changed.
            CostDistanceMatrix = null;
            AngleDistanceMatrix = null;
            MetricDistanceMatrix = null;
            NextMatrix = null;
            CostDistanceMatrix = distReduced;
            MetricDistanceMatrix = mdistReduced;
            AngleDistanceMatrix = adistReduced;
            NextMatrix = nextReduced;

        }

        //Path Reduction
        public void MergeEdgesCPU(int pathsNonVectorCount)
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var lockw = new object();

            var blocks = new dim3((pathsNonVectorCount - 1) / VirtualBlockSize + 1, (pathsNonVectorCount - 1) / VirtualBlockSize + 1, 1);
            var threads = new dim3(BlockSize, BlockSize, 1);
            var distReduced = new float[pathsNonVectorCount, pathsNonVectorCount];
            var nextReduced = new short[pathsNonVectorCount, pathsNonVectorCount];

            for (int i = 0; i < pathsNonVectorCount; ++i)
            {
                var indA = i * 2;
                var indAf = indA + 1;
                Parallel.For(0, pathsNonVectorCount, options, (j) =>
                {
                    
                    if (i == j)
                    {
                        distReduced[i, j] = 0.0f;
                        nextReduced[i, j] = -1;
                    }
                    else
                    {

                    var indB = j * 2;
                    var indBf = indB + 1;

                    //IJ, IJ+1, I+1J, I+1J+1
                    var tl = CostDistanceMatrix[indA, indB];
                    var tr = CostDistanceMatrix[indAf, indB];
                    var bl = CostDistanceMatrix[indA, indBf];
                    var br = CostDistanceMatrix[indAf, indBf];

                    var min = tl;
                    var minsi = indA;
                    var minsj = indB;

                    if (tr < min)
                    {
                        min = tr;
                        minsi = indAf;
                        minsj = indB;
                    }
                    if (bl < min)
                    {
                        min = bl;
                        minsi = indA;
                        minsj = indBf;
                    }
                    if (br < min)
                    {
                        min = br;
                        minsi = indAf;
                        minsj = indBf;
                    }

                    if (NextMatrix[minsi, minsj] == -1)
                    {
                        distReduced[i, j] = 0.0f;
                        nextReduced[i, j] = -1;
                    }
                    else
                    {
                        distReduced[i, j] = min;
                        nextReduced[i, j] = NextMatrix[minsi, minsj] % 2 == 0 ? (short)(NextMatrix[minsi, minsj] / 2) : (short)((NextMatrix[minsi, minsj] - 1) / 2);
                    }

                    }

                });

            }

            CostDistanceMatrix = null;
            NextMatrix = null;
            CostDistanceMatrix = distReduced;
            NextMatrix = nextReduced;

        }


        [GpuManaged]
        public void MergeEdgesCUDA(int pathsNonVectorCount)
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var gpu = Gpu.Default;

            var blocks = new dim3((pathsNonVectorCount - 1) / VirtualBlockSize + 1, (pathsNonVectorCount - 1) / VirtualBlockSize + 1, 1);
            var threads = new dim3(BlockSize, BlockSize, 1);
            var distReduced = gpu.Allocate<float>(pathsNonVectorCount, pathsNonVectorCount);
            var nextReduced = gpu.Allocate<short>(pathsNonVectorCount, pathsNonVectorCount);

            gpu.Launch(PrecomputeDestances, new LaunchParam(blocks, threads), CostDistanceMatrix, NextMatrix, distReduced, nextReduced, pathsNonVectorCount);

            CostDistanceMatrix = null;
            NextMatrix = null;
            // The reduced results are copied back into new host arrays, and the device buffers are
            // freed only after the copy.
            CostDistanceMatrix = Gpu.CopyToHost(distReduced);
            NextMatrix = Gpu.CopyToHost(nextReduced);

            Gpu.Free(distReduced);
            Gpu.Free(nextReduced);
        }
        

        /// <summary>
        /// GPU form of MergeEdgesMaACPU, with the same grid and the same rules for each cell.
        /// </summary>
        [GpuManaged]
        public void MergeEdgesMaACUDA(int pathsNonVectorCount)
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            var gpu = Gpu.Default;

            var blocks = new dim3((pathsNonVectorCount - 1) / VirtualBlockSize + 1, (pathsNonVectorCount - 1) / VirtualBlockSize + 1, 1);
            var threads = new dim3(BlockSize, BlockSize, 1);
            var distReduced = gpu.Allocate<float>(pathsNonVectorCount, pathsNonVectorCount);
            var mdistReduced = gpu.Allocate<float>(pathsNonVectorCount, pathsNonVectorCount);
            var adistReduced = gpu.Allocate<float>(pathsNonVectorCount, pathsNonVectorCount);
            var nextReduced = gpu.Allocate<short>(pathsNonVectorCount, pathsNonVectorCount);

            gpu.Launch(PrecomputeDestancesMaA, new LaunchParam(blocks, threads),
                CostDistanceMatrix,
                MetricDistanceMatrix,
                AngleDistanceMatrix,
                NextMatrix, 
                distReduced,
                mdistReduced,
                adistReduced,
                nextReduced, 
                pathsNonVectorCount);

            CostDistanceMatrix = null;
            MetricDistanceMatrix = null;
            AngleDistanceMatrix = null;
            NextMatrix = null;
            CostDistanceMatrix = Gpu.CopyToHost(distReduced);
            MetricDistanceMatrix = Gpu.CopyToHost(mdistReduced);
            AngleDistanceMatrix = Gpu.CopyToHost(adistReduced);
            NextMatrix = Gpu.CopyToHost(nextReduced);

            Gpu.Free(distReduced);
            Gpu.Free(mdistReduced);
            Gpu.Free(adistReduced);
            Gpu.Free(nextReduced);
        }


        /// <summary>
        /// Kernel body run by each thread: it handles reduced rows i and i+1 and columns j and j+1,
        /// applies the same minimum-of-four rule as MergeEdgesMaACPU, and writes each output cell
        /// once.
        /// </summary>
        [GpuManaged]
        private void PrecomputeDestancesMaA(float[,] dist,
            float[,] mdist,
            float[,] adist,
            short[,] next,
            float[,] rdist,
            float[,] rmdist,
            float[,] radist,
            short[,] rnext,
            int nvn)
        {
            var bx = threadIdx.x * 2; //Because I have two threads per "virtualthread", this will be either 0 or 2
            var by = threadIdx.y * 2; //Because I have two threads per "virtualthread", this will be either 0 or 2
            // With 16×16 blocks, i = 32·blockIdx.y + 2·threadIdx.y, which is always even. For
            // blockIdx.y = 1 and threadIdx.y = 5, i = 42, so the thread covers rows 42 and 43.
            var i = blockDim.y * blockIdx.y * 2 + by;   //If we have 16 virtualblocks, this is the virtual element * 2 + 0 or 2, based on thread. Just i.
            var j = blockDim.x * blockIdx.x * 2 + bx;   //If we have 16 virtualblocks, this is the virtual element * 2 + 0 or 2, based on thread. Just j.
            for (int ind = 0; ind < 2; ++ind)
            {
                // A tile that runs past N skips the missing rows or columns instead of exiting, so
                // partly filled tiles still write their valid cells.
                if (i + ind >= nvn)
                {
                    continue;
                }

                var indA = (i + ind) * 2; //vertex
                var indAf = indA + 1; //finish Vertex

                for (int os = 0; os < 2; ++os)
                {
                    if (j + os >= nvn)
                    {
                        continue;
                    }

                    if (i + ind == j + os)
                    {
                        rdist[i + ind, j + os] = 0f;
                        rnext[i + ind, j + os] = -1;
                        continue;
                    }

                    var indB = (j + os) * 2;
                    var indBf = indB + 1;

                    var tl = dist[indA, indB];
                    var tr = dist[indAf, indB];
                    var bl = dist[indA, indBf];
                    var br = dist[indAf, indBf];

                    var min = tl;
                    var mini = indA;
                    var minj = indB;
                    if (tr < min)
                    {
                        min = tr;
                        mini = indAf;
                        minj = indB;
                    }
                    if (bl < min)
                    {
                        min = bl;
                        mini = indA;
                        minj = indBf;
                    }

                    if (br < min)
                    {
                        min = br;
                        mini = indAf;
                        minj = indBf;
                    }

                    // Unreachable pairs get cost 0 and -1; rmdist and radist are not written for
                    // them.
                    if (next[mini, minj] == -1)
                    {
                        rdist[i + ind, j + os] = 0f;
                        rnext[i + ind, j + os] = -1;
                        continue;
                    }

                    rdist[i + ind, j + os] = min;
                    rmdist[i + ind, j + os] = mdist[mini, minj];
                    radist[i + ind, j + os] = adist[mini, minj];
                    // Halves the full-graph predecessor to the reduced node index, as the CPU
                    // version does.
                    rnext[i + ind, j + os] = (short) (next[mini, minj] % 2 == 0
                        ? next[mini, minj] / 2
                        : (next[mini, minj] - 1) / 2);
                }
            }

        }


        /// <summary>
        /// Cost-and-predecessor kernel launched by MergeEdgesCUDA; it applies the same rules as
        /// PrecomputeDestancesMaA without the metric and angle outputs.
        /// </summary>
        [GpuManaged]
        private void PrecomputeDestances(float[,] dist,
            short[,] next,
            float[,] rdist,
            short[,] rnext,
            int nvn)
        {
            var bx = threadIdx.x * 2; //Because I have two threads per "virtualthread", this will be either 0 or 2
            var by = threadIdx.y * 2; //Because I have two threads per "virtualthread", this will be either 0 or 2
            var i = blockDim.y * blockIdx.y * 2 + by;   //If we have 16 virtualblocks, this is the virtual element * 2 + 0 or 2, based on thread. Just i.
            var j = blockDim.x * blockIdx.x * 2 + bx;   //If we have 16 virtualblocks, this is the virtual element * 2 + 0 or 2, based on thread. Just j.
            for (int ind = 0; ind < 2; ++ind)
            {
                if (i + ind >= nvn)
                {
                    continue;
                }

                var indA = (i + ind) * 2; //vertex
                var indAf = indA + 1; //finish Vertex

                for (int os = 0; os < 2; ++os)
                {
                    if (j + os >= nvn)
                    {
                        continue;
                    }

                    if (i + ind == j + os)
                    {
                        rdist[i + ind, j + os] = 0f;
                        rnext[i + ind, j + os] = -1;
                        continue;
                    }

                    var indB = (j + os) * 2;
                    var indBf = indB + 1;

                    var tl = dist[indA, indB];
                    var tr = dist[indAf, indB];
                    var bl = dist[indA, indBf];
                    var br = dist[indAf, indBf];

                    var min = tl;
                    var mini = indA;
                    var minj = indB;
                    if (tr < min)
                    {
                        min = tr;
                        mini = indAf;
                        minj = indB;
                    }
                    if (bl < min)
                    {
                        min = bl;
                        mini = indA;
                        minj = indBf;
                    }

                    if (br < min)
                    {
                        min = br;
                        mini = indAf;
                        minj = indBf;
                    }

                    if (next[mini, minj] == -1)
                    {
                        rdist[i + ind, j + os] = 0f;
                        rnext[i + ind, j + os] = -1;
                        continue;
                    }

                    rdist[i + ind, j + os] = min;
                    rnext[i + ind, j + os] = (short)(next[mini, minj] % 2 == 0 ? next[mini, minj] / 2 : (next[mini, minj] - 1) / 2);
                }
            }
        }


        /// <summary>
        /// Walks Parent backward from B until it reaches A, so the returned list runs from B to A.
        /// If B is unreachable from A, Parent gives -1 and the list is empty, as GetPath's is.
        /// </summary>
        public List<int> FindPathDijkstra(int[] Parent, int A, int B)
        {
            List<int> P = new List<int>();
            P.Add(B);

            if (A != B)
            {
                var tempParent = Parent[B];
                // Parent must come from SimpleDijkstra run with origin A. The walk stops on
                // meeting A, so A is added once, after the loop.
                while (tempParent != A)
                {
                    if (tempParent == -1) return new List<int>();
                    P.Add(tempParent);
                    tempParent = Parent[tempParent];
                }
                P.Add(A);
            }

            return P;
        }

        /// <summary>
        /// Dijkstra from OriginId over CostDistanceMatrix in O(n²), scanning all vertices instead
        /// of using a heap. DistMatrix must already hold at least n elements because only its
        /// contents are reset. Parent is replaced with a new array in which -1 marks the origin and
        /// unreachable vertices.
        /// </summary>
        public void SimpleDijkstra(int n,
            int OriginId,
            ref double[] DistMatrix,
            ref int[] Parent)
        {
            bool[] Visit = new bool[n];
            Parent = new int[n];
            for (int i = 0; i < n; ++i)
            {
                Visit[i] = false;
                DistMatrix[i] = Double.PositiveInfinity;
                Parent[i] = -1;
            }
            DistMatrix[OriginId] = 0;

            for (int count = 0; count < n; ++count)
            {
                // Picks the unvisited vertex with the smallest distance. One always exists because
                // each of the n rounds marks one vertex. Once the reachable part is done its
                // distance is +infinity, and relaxing from it changes nothing.
                int u = -1;
                for (int i = 0; i < n; ++i)
                {
                    if (Visit[i] == false && (u == -1 || DistMatrix[i] < DistMatrix[u]))
                    {
                        u = i;
                    }
                }
                Visit[u] = true;

                // Every v is relaxed, visited ones included. With non-negative costs a visited v
                // already has a distance no larger than u's, so it is not updated. A +infinity
                // cost makes alt +infinity, which never passes the test.
                for (int v = 0; v < n; ++v)
                {
                    double alt = DistMatrix[u] + this.CostDistanceMatrix[u,v];
                    if (DistMatrix[v] > alt)
                    {
                        DistMatrix[v] = alt;
                        Parent[v] = u;
                    }
                }
            }


        }

        /// <summary>
        /// Recursively walks NextMatrix back from To to From, so the path comes out reversed, for
        /// example [2, 1, 0] for the route 0→1→2. Recursion depth equals the number of hops. If any
        /// step has no predecessor, the list is cleared and returned empty; every frame adds before
        /// recursing, so no outer frame adds anything after that.
        /// </summary>
        public void GetPath(int From, int To, ref List<int> path)
        {
            if (From == To)
            {
                path.Add(From);
            }
            else
            {
                if (NextMatrix[From, To] == -1)
                {
                    path.Clear();
                    return;
                }
                // The Contains check keeps To from being added twice when the caller passes a list
                // that already holds it; it scans the list at every step.
                if (!path.Contains(To))
                {
                    path.Add(To);
                }
                GetPath(From, NextMatrix[From, To], ref path);
            }

        }
        

    }
}
