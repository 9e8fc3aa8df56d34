/*
 * Computes per-node network measures over every origin–destination pair formed from startInd and
 * finishInd. The measures are route counts (result_bc), weighted route totals (result_bw),
 * length-shared weights (result_bn), closeness (result_cc, result_cw) and gravity sums
 * (result_gw). Each can run over the whole network or only for pairs within a radius, either on
 * the GPU through Alea kernels or on CPU threads through Parallel.For. Route-based measures
 * rebuild each route by walking NextMatrix backwards from the destination to the origin, while
 * closeness and gravity read the cost matrix directly. The is* flags from the base class choose
 * which measures run, and each method writes into the shared result_* arrays and PathTree in
 * place. The radius methods first mark pairs whose walked route is longer than the radius, and
 * every later measure skips those pairs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rhino.Geometry;
using System.Linq;

using Alea;
using static Alea.CSharp.GpuExtensions;
using Alea.Parallel;

using Grasshopper;
using Grasshopper.Kernel.Data;

namespace CityGraphLibrary3
{
    /// <summary>
    /// Implements the base calculator's entry points for all pairs; it keeps no state of its own
    /// and works only on the builder and the fields inherited from ACalculator.
    /// </summary>
    public class CCalculatorAll : ACalculator
    {
        /// <summary>
        /// The builder is forwarded unchanged to the base constructor, which owns it for all later
        /// calls.
        /// </summary>
        public CCalculatorAll(ref CBuilder builder) : base(ref builder)
        {
        }
        /// <summary>
        /// GPU version of the all-pairs run. Kernels get a square 2D grid in which every thread
        /// handles a 2×2 tile, two origins by two destinations; grid2 and block2 are the 1D layout
        /// for the per-origin finishing kernels. Each result buffer is seeded on the device from
        /// the current host array, filled by atomic adds, copied back into the field and freed
        /// before the next measure starts.
        /// </summary>
        [GpuManaged]
        public override void ProcessResultAllCUDA(Func<float, float, float, float> formula)
        {
            Gpu gpu = Gpu.Default;
            int nPaths = builder.PathsNonVector.Count();
            // Ceiling division: with nPaths 100 and a VirtualBlockSize of 32 this gives 99/32+1 =
            // 4 blocks per axis, while an exact 64 gives 63/32+1 = 2 with no empty extra row. Both
            // axes use the same count, so kernels that take x from blockIdx.x and those that take
            // it from blockIdx.y cover the same index range.
            dim3 grid = new dim3((nPaths - 1) / VirtualBlockSize + 1, (nPaths - 1) / VirtualBlockSize + 1, 1);
            dim3 block = new dim3(BlockSize, BlockSize, 1);
            dim3 grid2 = new dim3((nPaths - 1) / VirtualBlockSize + 1, 1, 1);
            dim3 block2 = new dim3(BlockSize, 1, 1);
            // Empty arrays give the kernel launches and the final frees a non-null argument when
            // no weighted measure is selected; they are replaced by device copies under exactly
            // the condition that frees them at the end.
            float[] weights = new float[] { };
            float[] ddf = new float[] { };
            if (isBW || isCW || isGW || isBN)
            {
                // Destination weights go to the device as weights and origin weights as ddf, both
                // narrowed to float for the single-precision kernels. The kernels index them by
                // node id, so they must cover every id that appears in startInd and finishInd.
                float[] gWeightsDest = WeightsDestination.Select(s => (float)s).ToArray();
                float[] gWeightsOrig = WeightsOrigin.Select(s => (float)s).ToArray();
                weights = gpu.Allocate(gWeightsDest);
                ddf = gpu.Allocate(gWeightsOrig);
            }

            if (isBC)
            {
                // The kernel only adds to this buffer, so counts already present in result_bc are
                // kept and the new route counts are added on top of them.
                int[] gResult_bc = gpu.Allocate(result_bc);
                gpu.Launch(CalculateBC, new LaunchParam(grid, block),
                    builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, gResult_bc, startInd, finishInd, startInd.Count(), finishInd.Count()
                ); ;

                // The host field is replaced by the copied-back array, so it now holds the summed
                // counts.
                result_bc = Gpu.CopyToHost(gResult_bc);
                Gpu.Free(gResult_bc);
            }

            // Gravity, weighted and length-shared measures all need pair weights, so the decay
            // matrix is built once on the CPU and turned into weights on the GPU before any of the
            // three kernels runs.
            if (isBN || isBW || isGW)
            {
                float[,] weightsNodesPaths = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];
                float[,] formulaDist = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];
                // Limits the inner parallel loops to one worker per logical processor.
                ParallelOptions opt = new ParallelOptions() { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

                // The outer loop is sequential and only the destinations run in parallel.
                // Parallel.For returns after all of them finish, so the captured i and from stay
                // fixed for the lambda, and every iteration writes its own [from, to] cell, so no
                // lock is needed.
                for (int i = 0; i < startInd.Count(); i++)
                {
                    int from = startInd[i];
                    Parallel.For(0, finishInd.Count(), opt, j =>
                    {
                        // Self pairs are skipped and keep a decay factor of zero in formulaDist.
                        if (startInd[i] == finishInd[j]) return;
                        int to = finishInd[j];
                        float costDist = builder.Graph.CostDistanceMatrix[from, to];
                        // With no formula the decay factor is e^(Beta·cost); for example Beta 0.1
                        // and cost 10 give e^1 ≈ 2.718. With a formula its result plus one is
                        // used, so a formula that returns 0 yields a divisor of 1. Metric and
                        // angle distances are passed only when IncludeMaA is set, and zeros
                        // otherwise.
                        if (formula == null) formulaDist[from, to] = (float)Math.Exp(builder.Parameters.Beta * costDist);
                        else
                        {
                            if (builder.IncludeMaA)
                            {
                                float metric = builder.Graph.MetricDistanceMatrix[from, to];
                                float angle = builder.Graph.AngleDistanceMatrix[from, to];
                                formulaDist[from, to] = formula(costDist, metric, angle) + 1;
                            }
                            else
                            {
                                formulaDist[from, to] = formula(costDist, 0, 0) + 1;
                            }
                        }
                    });
                }
                // A fresh zeroed device matrix, indexed by node id for both origin and
                // destination, receives the weight of every pair in the tile grid.
                weightsNodesPaths = gpu.Allocate(new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count]);

                // Must run before the gravity, BW and BN launches, which all read its output. The
                // decay factor divides the weights, so pairs with a larger factor contribute less
                // to every later measure.
                gpu.Launch(CalculateODWeights, new LaunchParam(grid, block),
                    weightsNodesPaths, formulaDist, startInd, finishInd, startInd.Count(), finishInd.Count(), weights, ddf
                );

                if (isGW)
                {
                    float[] gResult_gw = gpu.Allocate(result_gw);
                    // For each origin the kernel sums destination weight ÷ decay factor over all
                    // its destinations into result_gw.
                    gpu.Launch(CalculateGravity, new LaunchParam(grid, block),
                        gResult_gw, formulaDist, weights, startInd, finishInd,
                        startInd.Count(), finishInd.Count(), (float)builder.PathsNonVector.Max(s=>s.Length)
                    );
                    result_gw = Gpu.CopyToHost(gResult_gw);
                    Gpu.Free(gResult_gw);
                }
                // Only the device weight matrix is read after this point, so the host decay matrix
                // reference is dropped before the betweenness kernels run.
                formulaDist = null;

                if (isBW)
                {
                    float[] gResult_bw = gpu.Allocate(result_bw);
                    // Every node on a complete route, origin and destination included, receives
                    // the full pair weight once.
                    gpu.Launch(CalculateBW, new LaunchParam(grid, block),
                        weightsNodesPaths, builder.Graph.NextMatrix, gResult_bw, startInd, finishInd, startInd.Count(), finishInd.Count()
                    ); ;

                    result_bw = Gpu.CopyToHost(gResult_bw);
                    Gpu.Free(gResult_bw);
                }
                if (isBN)
                {
                    float[] gResult_bn = gpu.Allocate(result_bn);
                    // Segment lengths in node-id order; the BN kernel uses them to split each pair
                    // weight along its route.
                    float[] pathsLength = builder.PathsNonVector.Select(s => (float)s.Length).ToArray();
                    // The kernel divides each pair weight among the route's nodes in proportion to
                    // their segment lengths, so each complete pair adds exactly its weight to
                    // result_bn in total.
                    gpu.Launch(CalculateBN, new LaunchParam(grid, block),
                        weightsNodesPaths, pathsLength, builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, gResult_bn, startInd, finishInd, startInd.Count(), finishInd.Count()
                    ); ;

                    result_bn = Gpu.CopyToHost(gResult_bn);
                    Gpu.Free(gResult_bn);

                }
                // Freed only after both the BW and BN kernels, since both read this matrix.
                Gpu.Free(weightsNodesPaths);
            }
            // Closeness is computed in two launches: the first adds up cost distances per origin
            // into zeroed buffers, and the second turns each sum into its reciprocal.
            if (isCC || isCW)
            {
                // A newly allocated array starts at zero, which the atomic sums in step 1 rely on;
                // it is indexed by node id, so it is sized like result_cc rather than by the
                // number of origins.
                float[] d_pathsLength = gpu.Allocate(new float[result_cc.Count()]);
                float[] d_w_pathsLength = new float[] { };
                float[] result_cw_gpu = new float[] { };
                if (isCW) d_w_pathsLength = gpu.Allocate(new float[result_cw.Count()]);
                // Receives the destination weights in weights so that step 1 can also sum cost ×
                // destination weight when isCW is set.
                gpu.Launch(CalculateCCStep1, new LaunchParam(grid, block),
                    builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, d_pathsLength, d_w_pathsLength, startInd, finishInd, startInd.Count(), finishInd.Count(), weights, isCW
                );
                float[] result_cc_gpu = gpu.Allocate(result_cc);
                if (isCW) result_cw_gpu = gpu.Allocate(result_cw);
                // One thread per two origins, so grid2 needs only the first axis.
                gpu.Launch(CalculateCCStep2, new LaunchParam(grid2, block2),
                    d_pathsLength, d_w_pathsLength, result_cc_gpu, result_cw_gpu, startInd, startInd.Count(), builder.PathsNonVector.Count(), isCW
                );
                Gpu.Free(d_pathsLength);
                result_cc = Gpu.CopyToHost(result_cc_gpu);
                Gpu.Free(result_cc_gpu);
                if (isCW)
                {
                    Gpu.Free(d_w_pathsLength);
                    result_cw = Gpu.CopyToHost(result_cw_gpu);
                    Gpu.Free(result_cw_gpu);
                }

            }
            // The same condition as the allocation, so the placeholder empty arrays are never
            // passed to Free.
            if (isBW || isCW || isGW || isBN)
            {
                Gpu.Free(weights);
                Gpu.Free(ddf);
            };
        }
        /// <summary>
        /// CPU version of the all-pairs run, in two phases. First, when a weighted measure needs
        /// them, it fills full n×n matrices: weights holds origin weight × destination weight ÷
        /// decay, and ddf holds destination weight ÷ decay. Then it walks each pair's route and
        /// adds to the result arrays, with one shared lock around every update.
        /// </summary>
        public override void ProcessResultAllParallel(Func<float, float, float, float> formula)
        {
            float[,] weights = new float[builder.PathsNonVector.Count(), builder.PathsNonVector.Count()];

            int start = startInd.Count();
            int finish = finishInd.Count();
            // One lock object serializes all writes to the shared result arrays and to the
            // per-origin sums captured by the lambdas.
            object locking = new object();
            float[,] ddf = new float[builder.PathsNonVector.Count(), builder.PathsNonVector.Count()];
            ParallelOptions opt = new ParallelOptions() { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

            if (isBW || isBN || isGW)
            {
                // This phase does not skip self pairs, so their cells are also filled; the
                // accumulation phase below skips them anyway.
                for (int i = 0; i < start; i++)
                {
                    int from = this.startInd[i];
                    Parallel.For(0, finish, opt, j =>
                    {
                        int to = this.finishInd[j];
                        float costDist = builder.Graph.CostDistanceMatrix[from, to];
                        float d;
                        if (formula == null) d = ((float)Math.Exp((double)builder.Parameters.Beta * (double)costDist));
                        else
                        {
                            if (builder.IncludeMaA)
                            {
                                float metric = builder.Graph.MetricDistanceMatrix[from, to];
                                float angle = builder.Graph.AngleDistanceMatrix[from, to];
                                d = (formula(costDist, metric, angle) + 1f);
                            }
                            else
                            {
                                d = (formula(costDist, 0f, 0f) + 1f);
                            }
                        }
                        // Example: destination weight 3, origin weight 2 and decay 1.5 give ddf 2
                        // and weights 4.
                        ddf[from,to] = (float)WeightsDestination[to] / d;
                        weights[from, to] = (float)WeightsDestination[to] * (float)WeightsOrigin[from] / d;
                    });
                }
            }
            // Accumulation phase. pathsLength, weightedPathsLength and gravityValue are locals
            // captured by the lambda and shared by all iterations for this origin, which is why
            // each update to them takes the lock.
            for (int i = 0; i < start; i++)
            {
                int from = startInd[i];
                float pathsLength = 0;
                float weightedPathsLength = 0;
                double gravityValue = 0;
                Parallel.For(0, finish, opt, j =>
                {
                    int to = finishInd[j];
                    // Self pairs return before any walk, so they never add to counts, sums or
                    // gravity.
                    if (startInd[i] == finishInd[j]) return;
                    float costDist = builder.Graph.CostDistanceMatrix[from, to];
                    Line lineStart = builder.PathsNonVector[from];

                    // The counter starts with the origin's segment length and gains the length of
                    // each walked node, so it ends as the length of the whole route with both ends
                    // included.
                    double lengthCounter = lineStart.Length;
                    List<int> lineHelper = null;
                    float weightContribuition = 0;
                    float weightToGravity = 0;
                    float weightToBN = 0;
                    if (isBW || isGW || isBN)
                    {
                        if (isBW) weightContribuition = weights[from, to];
                        if (isGW) weightToGravity = ddf[from, to];
                        if (isBN)
                        {
                            weightToBN = weights[from, to];
                            lineHelper = new List<int>();
                        }
                    }
                    // NextMatrix[from, to] holds the node before to on the route from from, so the
                    // walk steps back from the destination until to equals from. For a route 3→5→7
                    // with from 3 the loop visits 7, then next[3,7] = 5, then next[3,5] = 3, and
                    // exits.
                    while (from != to)
                    {
                        // A value of -1, or a node that points to itself, ends the walk and
                        // returns from the lambda, so that pair adds nothing to the origin count
                        // or to the closeness and gravity sums below.
                        if (builder.Graph.NextMatrix[from, to] == -1 || to == builder.Graph.NextMatrix[from, to]) return;
                        if (isBC) lock (locking) {result_bc[to]++; }
                        if (isBW) lock (locking) { result_bw[to] += weightContribuition; }
                        if (isBN)
                        {
                            lengthCounter += builder.PathsNonVector[to].Length;
                            lineHelper.Add(to);
                        }
                        to = builder.Graph.NextMatrix[from, to];
                    }
                    // The origin is counted once, only after a complete walk, so every node on the
                    // route, both ends included, gets one count per pair.
                    if (isBC) lock (locking) {result_bc[from]++; }
                    if (isBW) lock (locking) { result_bw[from] += weightContribuition; }
                    if (isBN)
                    {
                        lock (locking)
                        {
                            // Each node's share is its segment length ÷ route length. Example:
                            // origin 2, intermediate 3 and destination 5 give a total of 10, so a
                            // weight of 4 is split as 0.8, 1.2 and 2.0, which adds back up to 4.
                            float multiplier = (float)(builder.PathsNonVector[from].Length / lengthCounter);
                            result_bn[from] += weightToBN * multiplier;
                            foreach(int s in lineHelper)
                            {
                                multiplier = (float)(builder.PathsNonVector[s].Length / lengthCounter);
                                result_bn[s] += weightToBN * multiplier;
                            }
                        }
                    }
                    // Reached only for pairs with a complete route, so unreachable destinations
                    // add nothing to the closeness sums.
                    if (isCC) lock (locking) { pathsLength += costDist; }
                    // The weighted sum multiplies each cost by the destination's weight, looked up
                    // through finishInd[j] because to has been walked back to from.
                    if (isCW) lock (locking) { weightedPathsLength += (costDist * (float)WeightsDestination[(int)finishInd[j]]); }
                    if (isGW) lock (locking) { gravityValue += weightToGravity; }
                });
                // Reciprocal of the summed cost, for example costs 2, 3 and 5 give 1/10 = 0.1. An
                // origin that reaches nothing keeps a sum of 0 and gets positive infinity.
                if (isCC) result_cc[from] = (pathsLength == 0) ? float.PositiveInfinity : 1/pathsLength;
                if (isCW) result_cw[from] = (weightedPathsLength == 0) ? float.PositiveInfinity : 1/weightedPathsLength;
                // Gravity is summed in double and stored as float.
                if (isGW) result_gw[from] = (float)gravityValue;
            }
            // Drops the two n×n matrices once every origin has been processed.
            weights = null;
            ddf = null;
        }
        /// <summary>
        /// GPU version of the radius run. It first launches CalculateRadiusPass to fill
        /// notPassedRadius_d, and every later kernel reads that matrix to skip marked pairs, so the
        /// pass has to come first. Closeness is finished differently from the all-pairs run, using
        /// the count of in-radius destinations.
        /// </summary>
        [GpuManaged]
        public override void ProcessResultRadiusCUDA(double radius, Func<float, float, float, float> formula)
        {
            Gpu gpu = Gpu.Default;
            int nPaths = builder.PathsNonVector.Count();
            dim3 grid = new dim3((nPaths - 1) / VirtualBlockSize + 1, (nPaths - 1) / VirtualBlockSize + 1, 1);
            dim3 block = new dim3(BlockSize, BlockSize, 1);
            dim3 grid2 = new dim3((nPaths - 1) / VirtualBlockSize + 1, 1, 1);
            dim3 block2 = new dim3(BlockSize, 1, 1);
            float[] weights = new float[] { };
            float[] ddf = new float[] { };

            // A zeroed short matrix; the pass writes 1 for a pair whose walked route exceeded the
            // radius, in both [from, to] and [to, from].
            short[,] notPassedRadius_d = gpu.Allocate(new short[builder.PathsNonVector.Count,builder.PathsNonVector.Count]);
            // Segment lengths by node id, shared by the radius pass and by the BN kernel below.
            float[] lengthsNodes_d = builder.PathsNonVector.Select(s => (float)s.Length).ToArray();
            gpu.Launch( CalculateRadiusPass, new LaunchParam( grid, block ), builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, lengthsNodes_d, (float)radius, notPassedRadius_d, startInd, finishInd, startInd.Count(), finishInd.Count() );

            if ( isBW || isCW || isGW || isBN )
            {
                float[] gWeightsDest = WeightsDestination.Select( s => (float)s ).ToArray();
                float[] gWeightsOrig = WeightsOrigin.Select( s => (float)s ).ToArray();
                weights = gpu.Allocate(gWeightsDest);
                ddf = gpu.Allocate(gWeightsOrig);
            }

            if ( isBC )
            {
                int[] gResult_bc = gpu.Allocate( result_bc );
                gpu.Launch( CalculateRadiusBC, new LaunchParam( grid, block ),
                    builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, notPassedRadius_d, gResult_bc, startInd, finishInd, startInd.Count(), finishInd.Count()
                ); ;

                result_bc = Gpu.CopyToHost( gResult_bc );
                Gpu.Free( gResult_bc );
            }

            if ( isBN || isBW || isGW )
            {
                // Starts empty and is replaced by a device allocation before the weights kernel
                // writes to it.
                float[,] weightsNodesPaths = new float[0, 0];
                float[,] formulaDist = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];
                ParallelOptions opt = new ParallelOptions() { MaxDegreeOfParallelism = System.Environment.ProcessorCount };


                for ( int i = 0; i < startInd.Count(); i++ )
                {
                    int from = startInd[i];
                    Parallel.For( 0, finishInd.Count(), opt, j =>
                    {
                        if ( startInd[i] == finishInd[j] ) return;
                        int to = finishInd[j];
                        float costDist = builder.Graph.CostDistanceMatrix[from, to];
                        // Decay factor built in the same way as in the all-pairs GPU run; the
                        // radius mask is applied later by each kernel, not here.
                        if ( formula == null ) formulaDist[from, to] = (float)Math.Exp( builder.Parameters.Beta * costDist );
                        else
                        {
                            if ( builder.IncludeMaA )
                            {
                                float metric = builder.Graph.MetricDistanceMatrix[from, to];
                                float angle = builder.Graph.AngleDistanceMatrix[from, to];
                                formulaDist[from, to] = formula( costDist, metric, angle ) + 1;
                            }
                            else
                            {
                                formulaDist[from, to] = formula( costDist, 0, 0 ) + 1;
                            }
                        }
                    } );
                }
                weightsNodesPaths = gpu.Allocate( new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count] );

                gpu.Launch( CalculateODWeights, new LaunchParam( grid, block ),
                    weightsNodesPaths, formulaDist, startInd, finishInd, startInd.Count(), finishInd.Count(), weights, ddf
                );

                if ( isGW )
                {
                    float[] gResult_gw = gpu.Allocate( result_gw );
                    // Same sum as the all-pairs gravity kernel, except that marked pairs add
                    // nothing.
                    gpu.Launch( CalculateRadiusGravity, new LaunchParam( grid, block ),
                        notPassedRadius_d, gResult_gw, formulaDist, weights, startInd, finishInd,
                        startInd.Count(), finishInd.Count(), (float)builder.PathsNonVector.Max( s => s.Length )
                    );
                    result_gw = Gpu.CopyToHost( gResult_gw );
                    Gpu.Free( gResult_gw );
                }
                formulaDist = null;

                if ( isBW )
                {
                    float[] gResult_bw = gpu.Allocate( result_bw );
                    gpu.Launch( CalculateRadiusBW, new LaunchParam( grid, block ),
                        weightsNodesPaths, builder.Graph.NextMatrix, notPassedRadius_d, gResult_bw, startInd, finishInd, startInd.Count(), finishInd.Count()
                    ); ;

                    result_bw = Gpu.CopyToHost( gResult_bw );
                    Gpu.Free( gResult_bw );
                }
                if ( isBN )
                {
                    float[] gResult_bn = gpu.Allocate( result_bn );
                    gpu.Launch( CalculateRadiusBN, new LaunchParam( grid, block ),
                        weightsNodesPaths, lengthsNodes_d, builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, notPassedRadius_d, gResult_bn, startInd, finishInd, startInd.Count(), finishInd.Count()
                    ); ;

                    result_bn = Gpu.CopyToHost( gResult_bn );
                    Gpu.Free( gResult_bn );

                }
                Gpu.Free(weightsNodesPaths);
            }
            if ( isCC || isCW )
            {
                // Explicitly zero-filled, because step 1 only adds to these sums atomically.
                float[] d_pathsLength = gpu.Allocate(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(0f,builder.PathsNonVector.Count)));
                float[] d_w_pathsLength = new float[] { };
                float[] result_cw_gpu = new float[] { };
                if ( isCW ) d_w_pathsLength = gpu.Allocate(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(0f,builder.PathsNonVector.Count)));
                // count holds the number of in-radius destinations per origin, and wcount the sum
                // of their destination weights; both start at zero as new arrays.
                int[] count = gpu.Allocate(new int[builder.PathsNonVector.Count]);
                float[] wcount = gpu.Allocate(new float[builder.PathsNonVector.Count]);
                gpu.Launch( CalculateRadiusCCStep1, new LaunchParam( grid, block ),
                    builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, notPassedRadius_d, count, wcount, d_pathsLength, d_w_pathsLength, startInd, finishInd, startInd.Count(), finishInd.Count(), weights, isCW
                );
                float[] result_cc_gpu = gpu.Allocate( result_cc );
                if ( isCW ) result_cw_gpu = gpu.Allocate( result_cw );
                // Step 2 raises the destination count (or weight sum) to the power 2.5 and divides
                // by the cost sum, giving infinity when either is zero.
                gpu.Launch( CalculateRadiusCCStep2, new LaunchParam( grid2, block2 ),
                    d_pathsLength, d_w_pathsLength, result_cc_gpu, result_cw_gpu, count, wcount, startInd, startInd.Count(), builder.PathsNonVector.Count(), isCW
                );
                Gpu.Free( d_pathsLength );
                result_cc = Gpu.CopyToHost( result_cc_gpu );
                Gpu.Free( result_cc_gpu );
                Gpu.Free(count);
                if ( isCW )
                {
                    Gpu.Free( d_w_pathsLength );
                    result_cw = Gpu.CopyToHost( result_cw_gpu );
                    Gpu.Free( result_cw_gpu );
                    Gpu.Free(wcount);
                }

            }
            if ( isBW || isCW || isGW || isBN )
            {
                Gpu.Free( weights );
                Gpu.Free( ddf );

            }
            // Freed last, since every radius kernel above reads it.
            Gpu.Free( notPassedRadius_d );
        }



        /// <summary>
        /// CPU version of the radius run. The weights phase matches the all-pairs CPU version; then
        /// a pass marks pairs beyond the radius in a bool matrix, and the accumulation phase skips
        /// those pairs. Closeness divides count^2.5 by the summed cost instead of taking a plain
        /// reciprocal.
        /// </summary>
        public override void ProcessResultRadiusParallel(double radius, Func<float, float, float, float> formula)
        {
            float[,] weights = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];

            int start = startInd.Count();
            int finish = finishInd.Count();
            object locking = new object();
            float[,] ddf = new float[builder.PathsNonVector.Count(), builder.PathsNonVector.Count()];
            ParallelOptions opt = new ParallelOptions() { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

            if (isBW || isBN || isGW)
            {
                for (int i = 0; i < start; i++)
                {
                    int from = this.startInd[i];
                    Parallel.For(0, finish, opt, j =>
                    {
                        int to = this.finishInd[j];
                        float costDist = builder.Graph.CostDistanceMatrix[from, to];
                        float d;
                        if (formula == null) d = ((float)Math.Exp((double)builder.Parameters.Beta * (double)costDist));
                        else
                        {
                            if (builder.IncludeMaA)
                            {
                                float metric = builder.Graph.MetricDistanceMatrix[from, to];
                                float angle = builder.Graph.AngleDistanceMatrix[from, to];
                                d = (formula(costDist, metric, angle) + 1f);
                            }
                            else
                            {
                                d = (formula(costDist, 0f, 0f) + 1f);
                            }
                        }
                        ddf[from, to] = (float)WeightsDestination[to] / d;
                        weights[from, to] = (float)WeightsDestination[to] * (float)WeightsOrigin[from] / d;
                    });
                }
            }
            // True for a pair whose cumulative segment length along its route exceeds the radius;
            // set in both directions.
            bool[,] notPassedRadius = new bool[builder.PathsNonVector.Count, builder.PathsNonVector.Count];
            for ( int i = 0; i < start; i++ )
            {
                int from = startInd[i];
                // The destination loop here covers every destination index.
                Parallel.For( 0, finish, opt, j =>
                 {
                     int to = finishInd[j];
                     double currentLength = 0;
                     if ( startInd[i] == finishInd[j] ) return;
                     // The origin segment is checked on its own first, so an origin longer than
                     // the radius excludes every one of its destinations.
                     currentLength += builder.PathsNonVector[from].Length;

                     if ( currentLength > radius )
                     {
                         notPassedRadius[finishInd[j], from] = notPassedRadius[from, finishInd[j]] = true;
                         return;
                     }
                     while ( from != to )
                     {
                         // A broken route ends the check without marking the pair; the
                         // accumulation walk later drops such pairs on its own.
                         if ( builder.Graph.NextMatrix[from, to] == -1 || to == builder.Graph.NextMatrix[from, to] ) break;
                         currentLength += builder.PathsNonVector[to].Length;
                         // Example with radius 10: origin 4 plus destination 5 gives 9, which
                         // passes, and adding an intermediate of 3 gives 12 > 10, so the pair is
                         // marked.
                         if ( currentLength > radius )
                         {
                             // Both cells are set, so a pair marked in either direction stays
                             // excluded in both directions.
                             notPassedRadius[finishInd[j], from] = notPassedRadius[from, finishInd[j]] = true;
                             break;
                         }
                         to = builder.Graph.NextMatrix[from, to];
                     }
                 } );
            }
            // Accumulation phase, the same as the all-pairs version apart from the radius skip and
            // the counters used by closeness.
            for ( int i = 0; i < start; i++ )
            {
                int from = startInd[i];
                float pathsLength = 0;
                float weightedPathsLength = 0;
                double gravityValue = 0;
                int count = 0;
                float wcount = 0;

                Parallel.For( 0, finish, opt, j =>
                {
                    int to = finishInd[j];
                    if ( from == to ) return;
                    // Marked pairs leave before any walk, so they add nothing to any measure.
                    if ( notPassedRadius[from, to] ) return;
                    float costDist = builder.Graph.CostDistanceMatrix[from, to];
                    Line lineStart = builder.PathsNonVector[from];

                    double lengthCounter = lineStart.Length;
                    List<int> lineHelper = null;
                    float weightContribuition = 0;
                    float weightToGravity = 0;
                    float weightToBN = 0;
                    if ( isBW || isGW || isBN )
                    {
                        if ( isBW ) weightContribuition = weights[from, to];
                        if ( isGW ) weightToGravity = ddf[from, to];
                        if ( isBN )
                        {
                            weightToBN = weights[from, to];
                            lineHelper = new List<int>();
                        }
                    }
                    while ( from != to )
                    {
                        if ( builder.Graph.NextMatrix[from, to] == -1 || to == builder.Graph.NextMatrix[from, to] ) return;
                        if ( isBC ) lock ( locking ) { result_bc[to]++; }
                        if ( isBW ) lock ( locking ) { result_bw[to] += weightContribuition; }
                        if ( isBN )
                        {
                            lengthCounter += builder.PathsNonVector[to].Length;
                            lineHelper.Add( to );
                        }
                        to = builder.Graph.NextMatrix[from, to];
                    }
                    if ( isBC ) lock ( locking ) { result_bc[from]++; }
                    if ( isBW ) lock ( locking ) { result_bw[from] += weightContribuition; }
                    if ( isBN )
                    {
                        lock ( locking )
                        {
                            float multiplier = (float)( builder.PathsNonVector[from].Length / lengthCounter );
                            result_bn[from] += weightToBN * multiplier;
                            foreach ( int s in lineHelper )
                            {
                                multiplier = (float)( builder.PathsNonVector[s].Length / lengthCounter );
                                result_bn[s] += weightToBN * multiplier;
                            }
                        }
                    }
                    if ( isCC ) lock ( locking ) { pathsLength += costDist; }
                    if ( isCW ) lock ( locking ) { weightedPathsLength += (costDist * (float)WeightsDestination[(int)finishInd[j]]); }
                    if ( isGW ) lock ( locking ) { gravityValue += weightToGravity; }
                    // Reached only for pairs with a complete route inside the radius, so count is
                    // the number of destinations that closeness actually summed.
                    lock ( locking )
                    {
                        count++;
                        if ( isCW ) wcount += (float)WeightsDestination[(int)finishInd[j]];
                    }
                } );
                // Example: 4 reachable destinations with costs summing to 8 give 4^2.5 / 8 = 32 /
                // 8 = 4. An origin with no destinations in reach has a sum of 0 and gets infinity.
                if ( isCC ) result_cc[from] = ( pathsLength == 0 ) ? float.PositiveInfinity : (float)Math.Pow( count, 2.5 ) / pathsLength;
                // Same scheme with weights: wcount^2.5 divided by the weighted cost sum, for
                // example 9^2.5 / 81 = 243 / 81 = 3.
                if ( isCW ) result_cw[from] = ( weightedPathsLength == 0 ) ? float.PositiveInfinity : (float)Math.Pow( wcount, 2.5 ) / weightedPathsLength;
                if ( isGW ) result_gw[from] = (float)gravityValue;
            }
            weights = null;
            ddf = null;
        }
        /// <summary>
        /// Fills PathTree with route data for each origin–destination pair that has a complete
        /// route, and only when isPath is set. It runs on CPU threads through Parallel.For, with
        /// the same body as CalculateGraphInformationCPU.
        /// </summary>
        public override void CalculateGraphInformationCUDA()
        {
            int start = startInd.Count();
            int finish = finishInd.Count();
            object locking = new object();
            ParallelOptions opt = new ParallelOptions() { MaxDegreeOfParallelism = System.Environment.ProcessorCount };
            if (isPath) { 
            for (int i = 0; i < start; i++)
            {
                int from = this.startInd[i];
                Parallel.For(0, finish, opt, j =>
                {
                    if (startInd[i] == finishInd[j]) return;
                    int to = finishInd[j];
                    double metricDist = 0;
                    List<object> path = new List<object>();
                        // The walk collects the route's nodes from the destination backwards and
                        // leaves out the origin, which is added once the walk is complete.
                        while (from != to)
                    {
                        if (builder.Graph.NextMatrix[from, to] == -1 || to == builder.Graph.NextMatrix[from, to]) return;
                        path.Add((short)to);
                        metricDist += builder.PathsNonVector[to].Length;
                        to = builder.Graph.NextMatrix[from, to];
                    }
                    // PathTree is shared by every iteration, so all three appends happen under one
                    // lock. Branch {from, dest, 0} lists the route nodes from destination to
                    // origin, branch 1 holds the cost distance and branch 2 the summed segment
                    // lengths; for lengths 2, 3 and 5 that sum is 10.
                    lock (locking)
                    {
                            metricDist += builder.PathsNonVector[from].Length;
                            path.Add(from);
                            PathTree.AddRange(path, new GH_Path(from, finishInd[j], 0));
                            PathTree.Add(builder.Graph.CostDistanceMatrix[from, finishInd[j]], new GH_Path(from, finishInd[j], 1));
                            PathTree.Add((float)metricDist, new GH_Path(from, finishInd[j], 2));
                        }
                    });
            }
            } 
        }
        /// <summary>
        /// CPU route dump with the same walk, the same branch layout and the same locking as
        /// CalculateGraphInformationCUDA.
        /// </summary>
        public override void CalculateGraphInformationCPU()
        {
            int start = startInd.Count();
            int finish = finishInd.Count();
            object locking = new object();
            ParallelOptions opt = new ParallelOptions() { MaxDegreeOfParallelism = System.Environment.ProcessorCount };
            if (isPath) { 
                for (int i = 0; i < start; i++)
                {
                    int from = this.startInd[i];
                    Parallel.For(0, finish, opt, j =>
                    {
                        if (startInd[i] == finishInd[j]) return;
                        int to = finishInd[j];
                        double metricDist = 0;
                        List<object> path = new List<object>();
                        while (from != to)
                        {
                            if (builder.Graph.NextMatrix[from, to] == -1 || to == builder.Graph.NextMatrix[from, to]) return;
                            path.Add((short)to);
                            metricDist += builder.PathsNonVector[to].Length;
                            to = builder.Graph.NextMatrix[from, to];
                        }
                        lock (locking)
                        {
                            metricDist += builder.PathsNonVector[from].Length;
                            path.Add(from);
                            // Branch paths use finishInd[j] rather than to, because to has been
                            // walked back to the origin by this point.
                            PathTree.AddRange(path, new GH_Path(from, finishInd[j], 0));
                            PathTree.Add(builder.Graph.CostDistanceMatrix[from, finishInd[j]], new GH_Path(from, finishInd[j], 1));
                            PathTree.Add((float)metricDist, new GH_Path(from, finishInd[j], 2));
                        }
                    });
                }
            } 
        }
        /// <summary>
        /// Kernel that marks pairs beyond the radius. Each thread walks the routes of its 2×2 tile,
        /// starting from the origin's length and adding each walked node's length, and writes 1 in
        /// both directions once the total exceeds the radius. Unlike the CPU pass, the origin's
        /// length alone is only compared after the first walked segment has been added, and a pair
        /// with from equal to to never enters the loop.
        /// </summary>
        static void CalculateRadiusPass(float[,] dist, short[,] next, float[] lengths, float radius, short[,] notPassedRadius, short[] s, short[] f, int ns, int nf)
        {
            // Thread indices are doubled because each thread handles two consecutive origins and
            // two consecutive destinations.
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            // Example: with blockDim 16, blockIdx.y 1 and threadIdx.y 3, x = 16·1·2 + 6 = 38, so
            // this thread handles origin slots 38 and 39.
            var x = blockDim.y * blockIdx.y * 2 + resY;
            var y = blockDim.x * blockIdx.x * 2 + resX;
            float currentLength = 0;

            for ( int s1 = 0; s1 < 2; s1++ )
            {
                // Guards the partial tiles at the grid edge, where x + s1 can run past the origin
                // count.
                if ( x + s1 >= ns ) continue;
                int from = s[x + s1];

                for ( int f1 = 0; f1 < 2; f1++ )
                {
                    if ( y + f1 < nf )
                    {
                        var to = f[y + f1];
                        currentLength = lengths[from];
                        while ( from != to )
                        {
                            if ( next[from, to] == -1 || to == next[from, to] ) break;
                            currentLength += lengths[to];
                            if ( currentLength > radius )
                            {
                                notPassedRadius[from, f[y + f1]] = notPassedRadius[f[y + f1], from] = 1;
                                break;
                            }
                            to = next[from, to];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Route-count kernel: each node on each complete route gets one count per pair, added
        /// atomically because routes of many threads share nodes.
        /// </summary>
        static void CalculateBC(float[,] dist, short[,] next, int[] bc, short[] s, short[] f, int ns, int nf)
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.y * blockIdx.y * 2 + resY;
            var y = blockDim.x * blockIdx.x * 2 + resX;


            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                int from = s[x + s1];

                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        var to = f[y + f1];
                        if (from == to) continue;
                        bool pathFound = true;
                        while (from != to)
                        {
                            if (next[from, to] == -1 || to == next[from, to]) { pathFound = false; break; }
                            Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bc[to]), 1);
                            to = next[from, to];
                        }
                        // The origin is counted only when the walk actually reached it.
                        if (pathFound) Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bc[from]), 1);
                    }
                }
            }
        }
        /// <summary>
        /// Length-shared kernel with two walks per pair. The first adds up every segment length on
        /// the route, because each node's share needs the total before anything is added; the
        /// second adds weight × length ÷ total to each node.
        /// </summary>
        static void CalculateBN(
            float[,] weights, float[] lengths, float[,] dist, short[,] next, float[] bn, short[] s, short[] f, int ns, int nf
            )
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.y * blockIdx.y * 2 + resY;
            var y = blockDim.x * blockIdx.x * 2 + resX;


            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                int from = s[x + s1];

                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        int to = f[y + f1];
                        if (from == to) continue;
                        float weightedContribution = weights[from, to];
                        float totalPath = lengths[from];
                        int toIn = to;
                        bool pathFound = true;
                        while (from != toIn)
                        {
                            if (next[from, toIn] == -1 || toIn == next[from, toIn]) { pathFound = false; break; }
                            totalPath += lengths[toIn];
                            toIn = next[from, toIn];
                        }
                        // A broken route skips the whole pair, so no partial shares are written.
                        if (!pathFound) continue;
                        // Resets the walk to the destination for the second pass.
                        toIn = f[y + f1];
                        while (from != toIn)
                        {
                            if (next[from, toIn] == -1 || toIn == next[from, toIn]) { pathFound = false; break; }
                            Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bn[toIn]), weightedContribution * (lengths[toIn] / totalPath));
                            toIn = next[from, toIn];
                        }
                        if (pathFound) Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bn[from]), weightedContribution * (lengths[from] / totalPath));
                    }
                }
            }
        }
        /// <summary>
        /// Weighted route kernel: every node on a complete route receives the full pair weight. The
        /// output parameter is named bn, but ProcessResultAllCUDA passes result_bw's device copy
        /// into it.
        /// </summary>
        static void CalculateBW(
            float[,] weights, short[,] next, float[] bn, short[] s, short[] f, int ns, int nf
            )
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.y * blockIdx.y * 2 + resY;
            var y = blockDim.x * blockIdx.x * 2 + resX;


            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                int from = s[x + s1];

                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        var to = f[y + f1];
                        if (from == to) continue;
                        float weightedContribution = weights[from, to];
                        bool pathFound = true;
                        while (from != to)
                        {
                            if (next[from, to] == -1 || to == next[from, to]) { pathFound = false; break; }
                            Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bn[to]), weightedContribution);
                            to = next[from, to];
                        }
                        if (pathFound) Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bn[from]), weightedContribution);
                    }
                }
            }
        }
        /// <summary>
        /// Closeness step 1. Here x comes from blockIdx.x, the reverse of the route kernels, which
        /// the square grid makes equivalent. Each thread adds up its two destinations locally and
        /// issues one atomic add per origin.
        /// </summary>
        static void CalculateCCStep1(float[,] dist, short[,] next, float[] mc, float[] wmc, short[] s, short[] f, int ns, int nf, float[] wd, bool isWeighted)
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.x * blockIdx.x * 2 + resX;
            var y = blockDim.y * blockIdx.y * 2 + resY;
            float auxMC = 0;
            float auxWMC = 0;


            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                int from = s[x + s1];
                // Reset for each origin so the two origin rows of a tile do not mix their sums.
                auxMC = 0;
                auxWMC = 0;
                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        var to = f[y + f1];
                        if (from == to) continue;
                        auxMC += dist[from, to];
                        // wd is the destination weight array, so the weighted sum is cost ×
                        // destination weight.
                        if (isWeighted) auxWMC += (dist[from, to] * wd[to]);
                    }
                }
                Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref mc[from]), auxMC);
                if (isWeighted) Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref wmc[from]), auxWMC);
            }
        }
        /// <summary>
        /// Closeness step 2 on the 1D grid: each thread turns the summed costs of two origins into
        /// reciprocals, or infinity when a sum is zero.
        /// </summary>
        void CalculateCCStep2(float[] pathsLength, float[] weightedPathsLength, float[] cc, float[] cw, short[] s, int ns, int nodesCount, bool isWeighted)
        {
            var resX = threadIdx.x * 2;
            var x = blockDim.x * blockIdx.x * 2 + resX;

            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                short from = s[x + s1];
                cc[from] = (pathsLength[from] == 0) ? float.PositiveInfinity : 1f / pathsLength[from];
                if(isWeighted) cw[from] = (weightedPathsLength[from] == 0) ? float.PositiveInfinity : 1f / weightedPathsLength[from];
            }
        }
        /// <summary>
        /// Gravity kernel: ddf receives the decay matrix and wd the destination weights, so each
        /// origin gains destination weight ÷ decay factor for every destination other than itself,
        /// added once per origin per thread.
        /// </summary>
        void CalculateGravity(float[] g, float[,] ddf, float[] wd, short[] s, short[] f, int ns, int nf, float maxLength)
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.x * blockIdx.x * 2 + resX;
            var y = blockDim.y * blockIdx.y * 2 + resY;

            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                int from = s[x + s1];
                float auxG = 0;

                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        var to = f[y + f1];
                        if (from == to) continue;
                        auxG += wd[to]/ddf[from,to];
                    }
                }
                Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref g[from]), auxG);
            }
        }

        /// <summary>
        /// Same counting as CalculateBC, except that pairs marked beyond the radius are skipped
        /// before the walk.
        /// </summary>
        static void CalculateRadiusBC(float[,] dist, short[,] next, short[,] notPassedRadius, int[] bc, short[] s, short[] f, int ns, int nf)
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.y * blockIdx.y * 2 + resY;
            var y = blockDim.x * blockIdx.x * 2 + resX;


            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                int from = s[x + s1];

                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        var to = f[y + f1];
                        if (from == to) continue;
                        if (notPassedRadius[from, to] == 1) continue;
                        bool pathFound = true;
                        while (from != to)
                        {
                            if (next[from, to] == -1 || to == next[from, to]) { pathFound = false; break; }
                            Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bc[to]), 1);
                            to = next[from, to];
                        }
                        if (pathFound) Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bc[from]), 1);
                    }
                }
            }
        }
        /// <summary>
        /// Same as CalculateBW, except that pairs marked beyond the radius contribute nothing.
        /// </summary>
        static void CalculateRadiusBW(float[,] weights, short[,] next, short[,] notPassedRadius, float[] bn, short[] s, short[] f, int ns, int nf)
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.y * blockIdx.y * 2 + resY;
            var y = blockDim.x * blockIdx.x * 2 + resX;


            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                int from = s[x + s1];

                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        var to = f[y + f1];
                        if (from == to) continue;
                        if (notPassedRadius[from, to] == 1) continue;
                        float weightedContribution = weights[from, to];
                        bool pathFound = true;
                        while (from != to)
                        {
                            if (next[from, to] == -1 || to == next[from, to]) { pathFound = false; break; }
                            Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bn[to]), weightedContribution);
                            to = next[from, to];
                        }
                        if (pathFound) Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref bn[from]), weightedContribution);
                    }
                }
            }
        }

        /// <summary>
        /// Radius closeness step 1. It also counts the in-radius destinations and adds up their
        /// weights, so step 2 can scale the result by that count. Atomic adds are issued only when
        /// at least one destination was counted, so fully excluded tiles write nothing.
        /// </summary>
        static void CalculateRadiusCCStep1(float[,] dist, short[,] next, short[,] notPassedRadius, int[] count, float[] wcount, float[] mc, float[] wmc, short[] s, short[] f, int ns, int nf, float[] wd, bool isWeighted)
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.x * blockIdx.x * 2 + resX;
            var y = blockDim.y * blockIdx.y * 2 + resY;
            float auxMC = 0;
            int auxC = 0;
            float auxWC = 0;
            float auxWMC = 0;


            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                int from = s[x + s1];
                auxMC = 0;
                auxWMC = 0;
                // All four partial sums are reset for each origin row of the tile.
                auxC = 0;
                auxWC = 0;
                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        var to = f[y + f1];
                        if (from == to) continue;
                        if (notPassedRadius[from, to] == 1) continue;
                        auxMC += dist[from, to];
                        auxC++;
                        if (isWeighted)
                        {
                            auxWC += wd[to];
                            auxWMC += (dist[from, to] * wd[to]);
                        }
                    }
                }
                if ( auxC > 0 )
                {
                    Alea.DeviceFunction.AtomicAdd( Alea.DeviceFunction.AddressOf( ref count[from] ), auxC );
                    Alea.DeviceFunction.AtomicAdd( Alea.DeviceFunction.AddressOf( ref mc[from] ), auxMC );
                    if (isWeighted)
                    {
                        Alea.DeviceFunction.AtomicAdd( Alea.DeviceFunction.AddressOf( ref wcount[from] ), auxWC);
                        Alea.DeviceFunction.AtomicAdd(Alea.DeviceFunction.AddressOf(ref wmc[from]), auxWMC);
                    }
                }
            }
        }
        /// <summary>
        /// Radius closeness step 2: count^2.5 ÷ summed cost, and for the weighted variant
        /// wcount^2.5 ÷ weighted sum. An origin with no counted destinations, or with a zero sum,
        /// gets positive infinity.
        /// </summary>
        void CalculateRadiusCCStep2(float[] pathsLength, float[] weightedPathsLength, float[] cc, float[] cw, int[] count, float[] wcount, short[] s, int ns, int nodesCount, bool isWeighted)
        {
            var resX = threadIdx.x * 2;
            var x = blockDim.x * blockIdx.x * 2 + resX;

            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;
                short from = s[x + s1];
                if (count[from] > 0) cc[from] = (pathsLength[from] == 0) ? float.PositiveInfinity : (float)Alea.DeviceFunction.Pow(count[from], 2.5) / pathsLength[from];
                else cc[from] = float.PositiveInfinity;
                // The weighted result is guarded by the plain count, not by wcount, and is written
                // only when isWeighted is set.
                if (isWeighted && count[from] > 0) cw[from] = (weightedPathsLength[from] == 0) ? float.PositiveInfinity : (float)Alea.DeviceFunction.Pow(wcount[from], 2.5) / weightedPathsLength[from];
                else if ( isWeighted && count[from] == 0) cw[from] = float.PositiveInfinity;
            }
        }
        /// <summary>
        /// Radius gravity kernel: the same per-origin sum as CalculateGravity, skipping marked
        /// pairs.
        /// </summary>
        void CalculateRadiusGravity(short[,] notPassedRadius,float[] g, float[,] ddf, float[] wd, short[] s, short[] f, int ns, int nf, float maxLength)
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.x * blockIdx.x * 2 + resX;
            var y = blockDim.y * blockIdx.y * 2 + resY;

            for ( int s1 = 0; s1 < 2; s1++ )
            {
                if ( x + s1 >= ns ) continue;
                int from = s[x + s1];
                float auxG = 0;

                for ( int f1 = 0; f1 < 2; f1++ )
                {
                    if ( y + f1 < nf )
                    {
                        var to = f[y + f1];
                        if ( from == to ) continue;
                        if ( notPassedRadius[from, to] == 1 ) continue;
                        auxG += (wd[to] / ddf[from, to]);
                    }
                }
                Alea.DeviceFunction.AtomicAdd( Alea.DeviceFunction.AddressOf( ref g[from] ), auxG );
            }
        }

        /// <summary>
        /// Radius version of CalculateBN: the same two walks and length shares, but marked pairs
        /// are skipped before the first walk.
        /// </summary>
        static void CalculateRadiusBN(
            float[,] weights, float[] lengths, float[,] dist, short[,] next, short[,] notPassedRadius, float[] bn, short[] s, short[] f, int ns, int nf
            )
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.y * blockIdx.y * 2 + resY;
            var y = blockDim.x * blockIdx.x * 2 + resX;


            for ( int s1 = 0; s1 < 2; s1++ )
            {
                if ( x + s1 >= ns ) continue;
                int from = s[x + s1];

                for ( int f1 = 0; f1 < 2; f1++ )
                {
                    if ( y + f1 < nf )
                    {
                        int to = f[y + f1];
                        if ( from == to ) continue;
                        if ( notPassedRadius[from, to] == 1 ) continue;
                        float weightedContribution = weights[from, to];
                        float totalPath = lengths[from];
                        int toIn = to;
                        bool pathFound = true;
                        while ( from != toIn )
                        {
                            if ( next[from, toIn] == -1 || toIn == next[from, toIn] ) { pathFound = false; break; }
                            totalPath += lengths[toIn];
                            toIn = next[from, toIn];
                        }
                        if ( !pathFound ) continue;
                        toIn = f[y + f1];
                        while ( from != toIn )
                        {
                            if ( next[from, toIn] == -1 || toIn == next[from, toIn] ) { pathFound = false; break; }
                            Alea.DeviceFunction.AtomicAdd( Alea.DeviceFunction.AddressOf( ref bn[toIn] ), weightedContribution * ( lengths[toIn] / totalPath ) );
                            toIn = next[from, toIn];
                        }
                        if ( pathFound ) Alea.DeviceFunction.AtomicAdd( Alea.DeviceFunction.AddressOf( ref bn[from] ), weightedContribution * ( lengths[from] / totalPath ) );
                    }
                }
            }
        }

        /// <summary>
        /// Pair-weight kernel: each cell of the thread's tile gets origin weight × destination
        /// weight ÷ decay factor; for example 2 × 3 ÷ 1.5 = 4. Callers pass the device destination
        /// weights as wd and the origin weights, stored in ddf, as wo. Self pairs are not skipped
        /// here.
        /// </summary>
        static void CalculateODWeights(float[,] weights, float[,] fdist, short[] s, short[] f, int ns, int nf, float[] wd, float[] wo)
        {
            var resX = threadIdx.x * 2;
            var resY = threadIdx.y * 2;

            var x = blockDim.y * blockIdx.y * 2 + resY;
            var y = blockDim.x * blockIdx.x * 2 + resX;

            for (int s1 = 0; s1 < 2; s1++)
            {
                if (x + s1 >= ns) continue;

                for (int f1 = 0; f1 < 2; f1++)
                {
                    if (y + f1 < nf)
                    {
                        weights[s[x + s1], f[y + f1]] = wo[s[x + s1]] * wd[f[y + f1]] / fdist[s[x + s1], f[y + f1]];
                    }
                }
            }
        }
    }


}
