/*
 * Computes route-based measures for a list of origin–destination pairs over a precomputed
 * shortest-path graph. Each measure is selected by its flag (isBC, isBW, isBN, isCC, isCW, isGW)
 * and written into the matching result_* array: counts or weights of routes through each vertex,
 * reciprocal summed costs per origin, and a per-origin sum of destination weight over deterrence.
 * Each measure has a GPU path made of Alea kernels and a CPU path made of Parallel.For loops. Both
 * come in an unbounded form and in a form that drops pairs whose route is longer than a radius.
 * Routes are rebuilt by walking NextMatrix from the destination back to the origin, and a -1 entry
 * or a self-reference ends the walk as unreachable. Two further methods store each pair's vertex
 * list, cost and summed vertex length in PathTree.
 */
using Alea;
using Alea.CSharp;
using Alea.Parallel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CityGraphLibrary3
{
    /// <summary>
    /// Pairs startInd[k] with finishInd[k]: the per-pair loops and kernels read both arrays with
    /// the same index, so they are used as parallel arrays of equal length. Results are added into
    /// the result_* arrays or rewritten per origin, so their starting contents come from the base
    /// class.
    /// </summary>
    public class CCalculatorPairwice : ACalculator
    {
        /// <summary>
        /// Hands the builder to the base class; this class keeps no state of its own.
        /// </summary>
        public CCalculatorPairwice(ref CBuilder builder) : base(ref builder)
        {

        }

        #region CUDA
        /// <summary>
        /// Runs the unbounded measures on the default GPU in a fixed order: BC, then deterrence and
        /// OD weights feeding GW, BW and BN, then the two-step closeness. [GpuManaged] lets host
        /// arrays such as the graph matrices go straight into launches. Result buffers are
        /// allocated from the host arrays, copied back and freed around each launch.
        /// </summary>
        [GpuManaged]
        public override void ProcessResultAllCUDA(Func<float, float, float, float> formula)
        {
            var gpu = Gpu.Default;
            var numSteps = builder.PathsNonVector.Count();

            // Ceiling division over the largest of node count and pair counts. Example: largest
            // 1000 and VirtualBlockSize 64 give 999 / 64 + 1 = 16 blocks. Inside the kernels each
            // thread covers two consecutive indices, 2·(blockIdx·blockDim + threadIdx) and the one
            // after it.
            var blockCount      = (System.Math.Max(numSteps, System.Math.Max(startInd.Count(), finishInd.Count())) - 1) / VirtualBlockSize + 1;
            // 2D launch for kernels that cover every start index against every finish index.
            var lp              = new LaunchParam(new dim3(blockCount, blockCount), new dim3(BlockSize, BlockSize));
            // 1D launch for kernels that handle one pair per index, two per thread.
            var lp1d            = new LaunchParam(new dim3(blockCount), new dim3(BlockSize));

            // These stay empty unless a weighted measure is requested. CalculateCCStep1 reads its
            // wd argument only when isCW is set, which also fills these.
            float[] oDevice     = new float[0];
            float[] dDevice     = new float[0];
            if (isBW || isCW || isGW || isBN)
            {
                // Weights are narrowed to float because every kernel takes float arrays.
                float[] wd      = WeightsDestination.Select(s => (float)s).ToArray();
                float[] wo      = WeightsOrigin.Select(s => (float)s).ToArray();
                dDevice         = gpu.Allocate(wd);
                oDevice         = gpu.Allocate(wo);
            }

            #region StageCalculate
            if (isBC)
            {
                var result = gpu.Allocate(result_bc);

                // Pairs share vertices, so the kernel increments the copied result with atomic
                // adds rather than plain writes.
                gpu.Launch(CalculateBC, lp1d, builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, result, startInd, finishInd, startInd.Count(), finishInd.Count());

                // The copied-back array replaces the host result, so later reads see the GPU
                // counts.
                result_bc = Gpu.CopyToHost(result);
                Gpu.Free(result);
            }

            if (isBN || isBW || isGW)
            {
                // Node-by-node deterrence matrix filled on the host. Only entries for a start
                // vertex and a different finish vertex are written; all other cells stay 0.
                float[,] formulaDist = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];

                ParallelOptions opt = new ParallelOptions { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

                // The outer loop is sequential and Parallel.For blocks until its iterations
                // finish, so the i captured by the inner lambda stays fixed while they run.
                for (int i = 0; i < startInd.Count(); i++)
                {
                    int from = startInd[i];

                    Parallel.For(0, finishInd.Count(), opt, j =>
                    {
                        // Same-vertex combinations are skipped, which leaves those cells of
                        // formulaDist at 0.
                        if (startInd[i] == finishInd[j])
                            return;

                        int to      = finishInd[j];
                        var dist    = builder.Graph.CostDistanceMatrix[from, to];

                        // Without a formula the deterrence is exp(Beta · cost); for example Beta =
                        // -0.01 and cost 100 give exp(-1) ≈ 0.368. With a formula the result is
                        // raised by one. Metric and angle distances are passed only when
                        // IncludeMaA is set, and zeros are passed otherwise.
                        if (formula == null)
                            formulaDist[from, to] = (float)System.Math.Exp(builder.Parameters.Beta * dist);
                        else formulaDist[from, to] = builder.IncludeMaA ? formula(dist, builder.Graph.MetricDistanceMatrix[from, to], builder.Graph.AngleDistanceMatrix[from, to]) + 1 : formula(dist, 0, 0) + 1;
                    });
                }

                // This has a node-by-node shape, as the kernels index it with vertex ids.
                float[,] weights = gpu.Allocate(new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count]);

                // Fills weights[s, f] = wo[s] · wd[f] / deterrence for every start against every
                // finish, not only the listed pairs. Example: wo = 2, wd = 3 and deterrence 0.5
                // give 12.
                gpu.Launch(CalculateODWeights, lp, weights, formulaDist, startInd, finishInd, startInd.Count(), finishInd.Count(), dDevice, oDevice);

                if (isGW)
                {
                    var result  = gpu.Allocate(result_gw);

                    // Each pair adds wd[to] / deterrence to its origin; wd = 3 with deterrence 0.5
                    // adds 6. This reads formulaDist, so it has to run before that reference is
                    // dropped.
                    gpu.Launch(CalculateGravity, lp1d, result, formulaDist, dDevice, startInd, finishInd, startInd.Count(), finishInd.Count(), (float)builder.PathsNonVector.Max(s => s.Length));

                    result_gw   = Gpu.CopyToHost(result);
                    Gpu.Free(result);
                }
                // Drops the host reference once GW has used it; BW and BN read only the device
                // weights.
                formulaDist = null;

                if (isBW)
                {
                    var result  = gpu.Allocate(result_bw);

                    // Each reachable pair adds its OD weight to every vertex on its route, both
                    // ends included.
                    gpu.Launch(CalculateBW, lp1d, weights, builder.Graph.NextMatrix, result, startInd, finishInd, startInd.Count(), finishInd.Count());

                    result_bw = Gpu.CopyToHost(result);
                    Gpu.Free(result);
                }
                if (isBN)
                {
                    var result  = gpu.Allocate(result_bn);
                    // Per-vertex lengths let BN split a pair's weight in proportion to how much of
                    // the route each vertex covers.
                    var lengths = builder.PathsNonVector.Select(s => (float)s.Length).ToArray();

                    gpu.Launch(CalculateBN, lp1d, weights, lengths, builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, result, startInd, finishInd, startInd.Count(), finishInd.Count());

                    result_bn = Gpu.CopyToHost(result);
                    Gpu.Free(result);
                }

                // Freed only after both BW and BN have read it.
                Gpu.Free(weights);
            }

            if (isCC || isCW)
            {
                // Per-origin cost sums, starting at zero and sized like result_cc so that vertex
                // ids index them directly.
                var gpu_mc  = gpu.Allocate(new float[result_cc.Count()]);
                // Stay empty unless isCW; step 1 and step 2 touch them only when their isWeighted
                // argument is true.
                var gpu_wmc = new float[0];
                var gpu_cw  = new float[0];
                if (isCW)
                    gpu_wmc = gpu.Allocate(new float[result_cw.Count()]);

                // Step 1 sums each pair's shortest cost, and the cost times the destination weight
                // when weighted, into its origin's entry.
                gpu.Launch(CalculateCCStep1, lp1d, builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, gpu_mc, gpu_wmc, startInd, finishInd, startInd.Count(), finishInd.Count(), dDevice, isCW);

                var rCC     = gpu.Allocate(result_cc);
                if (isCW)
                    gpu_cw = gpu.Allocate(result_cw);
                // Launched after step 1 on the same GPU, so it reads the finished sums and turns
                // them into reciprocals for each listed start vertex.
                gpu.Launch(CalculateCCStep2, lp1d, gpu_mc, gpu_wmc, rCC, gpu_cw, startInd, startInd.Count(), builder.PathsNonVector.Count(), isCW);

                Gpu.Free(gpu_mc);
                result_cc = Gpu.CopyToHost(rCC);
                Gpu.Free(rCC);

                if (isCW)
                {
                    Gpu.Free(gpu_wmc);

                    result_cw = Gpu.CopyToHost(gpu_cw);
                    Gpu.Free(gpu_cw);
                }
            }

            if (isBW || isCW || isGW)
            {
                // Releases the weight buffers once no later launch needs them.
                Gpu.Free(dDevice);
                Gpu.Free(oDevice);
            }
            #endregion
        }

        /// <summary>
        /// CPU form of the unbounded measures. A pre-pass stores per-pair OD weights and gravity
        /// shares in node-by-node arrays. The main pass then walks each pair's route once and
        /// updates every requested measure, with a single lock guarding all writes to shared
        /// arrays.
        /// </summary>
        public override void ProcessResultAllParallel(Func<float, float, float, float> formula)
        {
            var oStarts = startInd.Length;
            var dFinishes = finishInd.Length;

            var locking = new Object();

            // Running cost totals per origin, so result_cc and result_cw can be rewritten as 1 /
            // total every time an origin gains a pair.
            float[] sumCC       = new float[builder.PathsNonVector.Count];
            float[] sumCW       = new float[builder.PathsNonVector.Count];

            // Node-by-node, indexed by vertex id, so the main pass can look a pair up by its start
            // and finish vertices.
            float[,] weights    = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];
            float[,] ddf        = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];

            ParallelOptions opt = new ParallelOptions { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

            if (isBW || isBN || isGW)
            {
                // Covers only the listed pairs, at the same indices the main pass uses.
                Parallel.For(0, dFinishes, opt, i =>
                {
                    var start   = startInd[i];
                    var finish  = finishInd[i];
                    var dist    = builder.Graph.CostDistanceMatrix[start, finish];
                    float result = 0;

                    // Same deterrence as the GPU path: exp(Beta · cost), or the formula result
                    // plus one.
                    if (formula == null)
                        result = (float)System.Math.Exp(builder.Parameters.Beta * dist);
                    else result = builder.IncludeMaA ? formula(dist, builder.Graph.MetricDistanceMatrix[start, finish], builder.Graph.AngleDistanceMatrix[start, finish]) + 1 : formula(dist, 0, 0) + 1;

                    // ddf is wd / deterrence, the amount a pair adds for GW, which equals what
                    // CalculateGravity adds on the GPU. weights is wo · wd / deterrence, used by
                    // BW and BN. Example: wd = 3, wo = 2 and deterrence 0.5 give ddf 6 and weight
                    // 12.
                    ddf[start, finish]      = (float)WeightsDestination[finish] / result;
                    weights[start, finish]  = (float)WeightsDestination[finish] * (float)WeightsOrigin[start] / result;
                });
            }

            Parallel.For(0, oStarts, opt, i =>
            {
                int start = startInd[i];

                float cc = 0;
                float cw = 0;
                double gw = 0;
                // A pair whose ends are the same vertex contributes to no measure.
                if (startInd[i] == finishInd[i])
                    return;

                {
                    int finish      = finishInd[i];
                    // The pair's shortest cost, used by CC and CW after the walk.
                    float current   = builder.Graph.CostDistanceMatrix[start, finish];
                    var distance    = builder.PathsNonVector[start];
                    // Route length for BN starts with the origin's own length; each vertex passed
                    // in the walk adds its length.
                    double path     = distance.Length;
                    List<int> path2 = null;

                    float bw2 = 0;
                    float gw2 = 0;
                    float bn2 = 0;
                    if (isBW || isGW || isBN)
                    {
                        if (isBW) bw2 = weights[start, finish];
                        if (isGW) gw2 = ddf[start, finish];
                        if (isBN)
                        {
                            bn2 = weights[start, finish];
                            path2 = new List<int>();
                        }
                    }

                    // Walks from the destination back to the origin: NextMatrix[start, finish]
                    // gives the vertex before finish on the route, and the loop ends when finish
                    // reaches start.
                    while (start != finish)
                    {
                        // An unreachable route returns from the whole iteration, so BN, CC, CW and
                        // GW get nothing from this pair. BC and BW increments already made for
                        // vertices passed before the break stay in place.
                        if (builder.Graph.NextMatrix[start, finish] == -1 || finish == builder.Graph.NextMatrix[start, finish])
                            return;

                        if (isBC)
                        {
                            lock (locking)
                            {
                                // The origin is never counted inside the loop; it gets its single
                                // increment after the walk.
                                result_bc[finish]++;
                            }
                        }
                        if (isBW)
                        {
                            lock (locking)
                            {
                                result_bw[finish] += bw2;
                            }
                        }
                        if (isBN)
                        {
                            path += builder.PathsNonVector[finish].Length;
                            // Collects every route vertex except the origin, so BN can pay out
                            // shares once the full route length is known.
                            path2.Add(finish);
                        }

                        finish = builder.Graph.NextMatrix[start, finish];
                    }
                    // After the loop finish equals start, so the origin is credited here once.
                    if (isBC)
                    {
                        lock (locking)
                        {
                            result_bc[start]++;
                        }
                    }
                    if (isBW)
                    {
                        lock (locking)
                        {
                            result_bw[start] += bw2;
                        }
                    }
                    if (isBN)
                    {
                        // Each route vertex gets the pair weight times its length over the route
                        // length. Example: lengths 2 (origin), 3 and 5 give path 10, so the three
                        // vertices receive 0.2, 0.3 and 0.5 of the weight, which together make the
                        // whole weight.
                        lock (locking)
                        {
                            distance = builder.PathsNonVector[start];
                            float inverseWeight = (float)(distance.Length / path);

                            result_bn[start] += bn2 * inverseWeight;
                            foreach (var p in path2)
                            {
                                distance = builder.PathsNonVector[p];
                                inverseWeight = (float)(distance.Length / path);
                                result_bn[p] += bn2 * inverseWeight;
                            }
                        }
                    }
                    if (isCC)
                    {
                        lock (locking)
                        {
                            // cc, cw and gw are locals of this iteration, so each holds a single
                            // pair's value, and the writes below add it to the total for the
                            // same start.
                            cc += current;
                        }
                    }
                    if (isCW)
                    {
                        lock (locking)
                        {
                            // finishInd[i] is read because the local finish was walked down to the
                            // origin.
                            cw += current * (float)WeightsDestination[finishInd[i]];
                        }
                    }
                    if (isGW)
                    {
                        lock (locking)
                        {
                            gw += gw2;
                        }
                    }

                    // One lock covers the read-modify-write of the shared per-origin totals.
                    // Example: pairs from origin 0 with costs 4 and 6 leave sumCC[0] = 10 and
                    // result_cc[0] = 0.1.
                    lock (locking)
                    {
                        // The total is updated first and then tested, so an origin whose pairs all
                        // cost 0 gets positive infinity instead of a division by zero.
                        if (isCC)
                            result_cc[start] = (sumCC[start] += cc) == 0 ? float.PositiveInfinity : 1 / sumCC[start];
                        if (isCW)
                            result_cw[start] = (sumCW[start] += cw) == 0 ? float.PositiveInfinity : 1 / sumCW[start];
                        if (isGW)
                            result_gw[start] += (float)gw;
                    }
                }
            });

            // Drops the node-by-node arrays before returning.
            weights = null;
            ddf     = null;
        }

        /// <summary>
        /// Radius form of the GPU path. CalculateRadiusPass first marks, in nextd, each
        /// start–finish combination whose route is longer than radius. Every later kernel skips
        /// marked pairs, and closeness also counts the accepted pairs per origin. nextd is freed
        /// only after all of these launches.
        /// </summary>
        [GpuManaged]
        public override void ProcessResultRadiusCUDA(double radius, Func<float, float, float, float> formula)
        {
            var gpu = Gpu.Default;
            var numSteps = builder.PathsNonVector.Count();

            var blockCount  = (System.Math.Max(numSteps, System.Math.Max(startInd.Count(), finishInd.Count())) - 1) / VirtualBlockSize + 1;
            var lp          = new LaunchParam(new dim3(blockCount, blockCount), new dim3(BlockSize, BlockSize));
            var lp1d        = new LaunchParam(new dim3(blockCount), new dim3(BlockSize));

            float[] od = new float[0];
            float[] dd = new float[0];

            #region StageCalculate
            // A zeroed device matrix: 0 means within the radius or not measured, and 1 means the
            // route is too long.
            short[,] nextM = new short[builder.PathsNonVector.Count, builder.PathsNonVector.Count];
            short[,] nextd = gpu.Allocate(nextM);
            nextM = null;

            float[] lengths = builder.PathsNonVector.Select(s => (float)s.Length).ToArray();
            // Uses the 2D launch, so every start is checked against every finish, and the marks
            // are written in both directions.
            gpu.Launch(CalculateRadiusPass, lp, builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, lengths, (float)radius, nextd, startInd, finishInd, startInd.Count(), finishInd.Count());

            if (isBW || isCW || isGW || isBN)
            {
                float[] wd = WeightsDestination.Select(s => (float)s).ToArray();
                float[] wo = WeightsOrigin.Select(s => (float)s).ToArray();
                dd = gpu.Allocate(wd);
                od = gpu.Allocate(wo);
            }

            if (isBC)
            {
                var result = gpu.Allocate(result_bc);
                var cost = builder.Graph.CostDistanceMatrix;
                var next = builder.Graph.NextMatrix;

                gpu.Launch(CalculateRadiusBC, lp1d, cost, next, nextd, result, startInd, finishInd, startInd.Count(), finishInd.Count());

                result_bc   = Gpu.CopyToHost(result);

                Gpu.Free(result);
            }

            if (isBN || isBW || isGW)
            {
                // Replaced by a device allocation once the deterrence matrix is ready.
                float[,] weights = new float[0, 0];
                float[,] formulaDist = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];

                ParallelOptions opt = new ParallelOptions { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

                // Same deterrence fill as the unbounded GPU path; the radius filter is applied
                // later, inside the kernels, not here.
                for (int i = 0; i < startInd.Count(); i++)
                {
                    int from = startInd[i];

                    Parallel.For(0, finishInd.Count(), opt, j =>
                    {
                        if (startInd[i] == finishInd[j])
                            return;

                        int to      = finishInd[j];
                        var dist    = builder.Graph.CostDistanceMatrix[from, to];

                        if (formula == null)
                            formulaDist[from, to] = (float)System.Math.Exp(builder.Parameters.Beta * dist);
                        else formulaDist[from, to] = builder.IncludeMaA ? formula(dist, builder.Graph.MetricDistanceMatrix[from, to], builder.Graph.AngleDistanceMatrix[from, to]) + 1 : formula(dist, 0, 0) + 1;
                    });
                }

                weights = gpu.Allocate(new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count]);

                gpu.Launch(CalculateODWeights, lp, weights, formulaDist, startInd, finishInd, startInd.Count(), finishInd.Count(), dd, od);

                if (isGW)
                {
                    var result = gpu.Allocate(result_gw);

                    // Gravity that skips marked pairs and otherwise adds wd[to] / deterrence to
                    // the origin.
                    gpu.Launch(CalculateRadiusGravity, lp1d, nextd, result, formulaDist, dd, startInd, finishInd, startInd.Count(), finishInd.Count(), (float)builder.PathsNonVector.Max(s => s.Length));

                    result_gw = Gpu.CopyToHost(result);
                    Gpu.Free(result);
                }
                formulaDist = null;

                if (isBW)
                {
                    var result  = gpu.Allocate(result_bw);
                    var next    = builder.Graph.NextMatrix;

                    // Route weight added to every vertex on routes within the radius.
                    gpu.Launch(CalculateRadiusBW, lp1d, weights, next, nextd, result, startInd, finishInd, startInd.Count(), finishInd.Count());

                    result_bw = Gpu.CopyToHost(result);
                    Gpu.Free(result);
                }
                if (isBN)
                {
                    var result  = gpu.Allocate(result_bn);
                    var dist    = builder.Graph.CostDistanceMatrix;
                    var next    = builder.Graph.NextMatrix;

                    // Length-proportional shares, limited to routes within the radius.
                    gpu.Launch(CalculateRadiusBN, lp1d, weights, lengths, dist, next, nextd, result, startInd, finishInd, startInd.Count(), finishInd.Count());

                    result_bn = Gpu.CopyToHost(result);
                    Gpu.Free(result);
                }

                Gpu.Free(weights);
            }

            if(isCC || isCW)
            {
                // Zeroed per-node sums, indexed by vertex id.
                var gpu_mc  = gpu.Allocate(builder.PathsNonVector.Select(s => 0.0f).ToArray());
                var gpu_wmc = new float[0];
                var gpu_cw  = new float[0];
                if (isCW)
                    gpu_wmc  = gpu.Allocate(builder.PathsNonVector.Select(s => 0.0f).ToArray());
                // Number of accepted pairs per origin; step 2 needs it for the count^2.5 scaling.
                var count   = gpu.Allocate(builder.PathsNonVector.Select(s => 0).ToArray());

                gpu.Launch(CalculateRadiusCCStep1, lp1d, builder.Graph.CostDistanceMatrix, builder.Graph.NextMatrix, nextd, count, gpu_mc, gpu_wmc, startInd, finishInd, startInd.Count(), finishInd.Count(), dd, isCW);

                var rCC     = gpu.Allocate(result_cc);
                if (isCW)
                    gpu_cw = gpu.Allocate(result_cw);
                // Runs after step 1 so the sums and counts are complete when it reads them.
                gpu.Launch(CalculateRadiusCCStep2, lp1d, gpu_mc, gpu_wmc, rCC, gpu_cw, count, startInd, startInd.Count(), builder.PathsNonVector.Count(), isCW);

                Gpu.Free(gpu_mc);
                result_cc = Gpu.CopyToHost(rCC);
                Gpu.Free(rCC);
                Gpu.Free(count);

                if (isCW)
                {
                    Gpu.Free(gpu_wmc);

                    result_cw = Gpu.CopyToHost(gpu_cw);
                    Gpu.Free(gpu_cw);
                }
            }

            if (isBW || isCW || isGW)
            {
                Gpu.Free(dd);
                Gpu.Free(od);
            }
            #endregion

            // Freed last, because every radius kernel reads it.
            Gpu.Free(nextd);

        }

        /// <summary>
        /// CPU form of the radius measures. One pass marks the pairs whose route length exceeds
        /// radius, and a second pass repeats the unbounded walk for the unmarked pairs. Closeness
        /// is scaled by pairCount^2.5 there.
        /// </summary>
        public override void ProcessResultRadiusParallel(double radius, Func<float, float, float, float> formula)
        {
            var oStarts = startInd.Length;
            var dFinishes = finishInd.Length;

            object locking = new object();

            float[,] weights    = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];
            float[,] ddf        = new float[builder.PathsNonVector.Count, builder.PathsNonVector.Count];

            ParallelOptions opt = new ParallelOptions { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

            if (isBW || isBN || isGW)
            {
                Parallel.For(0, dFinishes, opt, i =>
                {
                    var start   = startInd[i];
                    var finish  = finishInd[i];
                    var dist    = builder.Graph.CostDistanceMatrix[start, finish];
                    float result = 0;

                    if (formula == null)
                        result = (float)System.Math.Exp(builder.Parameters.Beta * dist);
                    else result = builder.IncludeMaA ? formula(dist, builder.Graph.MetricDistanceMatrix[start, finish], builder.Graph.AngleDistanceMatrix[start, finish]) + 1 : formula(dist, 0, 0) + 1;

                    ddf[start, finish]      = (float)WeightsDestination[finish] / result;
                    weights[start, finish]  = (float)WeightsDestination[finish] * (float)WeightsOrigin[start] / result;
                });
            }
            // Marks only the (start, destination) direction, unlike the GPU pass, which marks both
            // directions.
            bool[,] notPassedRadius = new bool[builder.PathsNonVector.Count, builder.PathsNonVector.Count];
            float[] sumCC       = new float[builder.PathsNonVector.Count];
            float[] sumCW       = new float[builder.PathsNonVector.Count];
            // Counts the pairs per origin that pass the radius and finish their walk, so
            // unreachable pairs are not counted.
            int[] pairCount     = new int[builder.PathsNonVector.Count];
            // Route length is the origin's length plus the length of each vertex walked. A pair is
            // marked as soon as the running sum exceeds radius. Unreachable routes are left
            // unmarked here and are dropped by the main pass's own walk.
            Parallel.For(0, dFinishes, opt, i =>
            {
                int start   = startInd[i];
                int finish  = finishInd[i];

                double length = 0;

                if (start == finish)
                    return;

                length += builder.PathsNonVector[start].Length;
                while (start != finish)
                {
                    if (builder.Graph.NextMatrix[start, finish] == -1 || finish == builder.Graph.NextMatrix[start, finish])
                        break;

                    length += builder.PathsNonVector[finish].Length;

                    // Checked after each addition, so the walk stops early. Example: origin 40,
                    // then 30 and 50 with radius 100 give 40, then 70, then 120, which is over the
                    // limit and marked.
                    if (length > radius)
                    {
                        // finishInd[i] is used because finish has been walked away from the
                        // destination.
                        notPassedRadius[start, finishInd[i]] = true;
                        break;
                    }
                    finish = builder.Graph.NextMatrix[start, finish];
                }
            });

            Parallel.For(0, oStarts, opt, i =>
            {
                int start = startInd[i];

                float   cc          = 0;
                float   cw          = 0;
                double  gw          = 0;

                int finish          = finishInd[i];

                if (start == finish)
                    return;

                // Pairs beyond the radius add nothing to any measure.
                if (notPassedRadius[start, finish])
                    return;

                {
                    float current   = builder.Graph.CostDistanceMatrix[start, finish];
                    var distance    = builder.PathsNonVector[start];
                    double path     = distance.Length;
                    List<int> path2 = null;

                    float bw2 = 0;
                    float gw2 = 0;
                    float bn2 = 0;
                    if (isBW || isGW || isBN)
                    {
                        if (isBW) bw2 = weights[start, finish];
                        if (isGW) gw2 = ddf[start, finish];
                        if (isBN)
                        {
                            bn2 = weights[start, finish];
                            path2 = new List<int>();
                        }
                    }

                    while (start != finish)
                    {
                        // As in the unbounded pass, hitting an unreachable step returns from the
                        // iteration, and BC and BW increments already made stay in place.
                        if (builder.Graph.NextMatrix[start, finish] == -1 || finish == builder.Graph.NextMatrix[start, finish])
                            return;

                        if (isBC)
                        {
                            lock (locking)
                            {
                                result_bc[finish]++;
                            }
                        }
                        if (isBW)
                        {
                            lock (locking)
                            {
                                result_bw[finish] += bw2;
                            }
                        }
                        if (isBN)
                        {
                            path += builder.PathsNonVector[finish].Length;
                            path2.Add(finish);
                        }

                        finish = builder.Graph.NextMatrix[start, finish];
                    }
                    if (isBC)
                    {
                        lock (locking)
                        {
                            result_bc[start]++;
                        }
                    }
                    if (isBW)
                    {
                        lock (locking)
                        {
                            result_bw[start] += bw2;
                        }
                    }
                    if (isBN)
                    {
                        lock (locking)
                        {
                            distance = builder.PathsNonVector[start];
                            float inverseWeight = (float)(distance.Length / path);

                            result_bn[start] += bn2 * inverseWeight;
                            foreach (var p in path2)
                            {
                                distance = builder.PathsNonVector[p];
                                inverseWeight = (float)(distance.Length / path);
                                result_bn[p] += bn2 * inverseWeight;
                            }
                        }
                    }
                    if (isCC)
                    {
                        lock (locking)
                        {
                            cc += current;
                        }
                    }
                    if (isCW)
                    {
                        lock (locking)
                        {
                            cw += current * (float)WeightsDestination[finishInd[i]];
                        }
                    }
                    if (isGW)
                    {
                        lock (locking)
                        {
                            gw += gw2;
                        }
                    }

                    // Both closeness forms raise the origin's pair count to 2.5, as the GPU step 2
                    // does.
                    lock (locking)
                    {
                        pairCount[start]++;
                        if (isCC)
                            result_cc[start] = (sumCC[start] += cc) == 0 ? float.PositiveInfinity : (float)System.Math.Pow(pairCount[start], 2.5) / sumCC[start];
                        if (isCW)
                            result_cw[start] = (sumCW[start] += cw) == 0 ? float.PositiveInfinity : (float)System.Math.Pow(pairCount[start], 2.5) / sumCW[start];
                        if (isGW)
                            result_gw[start] += (float)gw;
                    }
                }
            });

            weights = null;
            ddf     = null;
        }

        #region CudaKernels

        /// <summary>
        /// Each thread checks a 2×2 block of start index j and finish index i. The sum starts with
        /// the origin's length and adds each vertex walked back from the destination. Crossing the
        /// radius marks both [origin, destination] and [destination, origin]. A route that breaks
        /// off is left at 0.
        /// </summary>
        private static void CalculateRadiusPass(float[,] dist, short[,] next, float[] lengths, float radius, short[,] notPassedRadius, short[] s, short[] f, int ns, int nf)
        {
            int tx = threadIdx.x * 2;
            int ty = threadIdx.y * 2;

            int j = blockDim.y * blockIdx.y * 2 + ty;
            int i = blockDim.x * blockIdx.x * 2 + tx;

            float sum = 0;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (j + j1 >= ns)
                    continue;

                int from = s[j + j1];

                for (int i1 = 0; i1 < 2; i1++)
                {
                    if (i + i1 < nf)
                    {
                        int to = f[i + i1];
                        sum = lengths[from];

                        while (from != to)
                        {
                            if (next[from, to] == -1 || to == next[from, to])
                                break;

                            sum += lengths[to];
                            if (sum > radius)
                            {
                                // f[i + i1] gives the original destination, because to has already
                                // moved along the route.
                                notPassedRadius[from, f[i + i1]] = notPassedRadius[f[i + i1], from] = 1;
                                break;
                            }

                            to = next[from, to];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks each pair's route and atomically adds one to each vertex passed, then to the
        /// origin if the walk reached it. Same-vertex pairs are not skipped: the loop never runs,
        /// reached stays true, and that vertex gains one. If a walk breaks off, the vertices
        /// already passed keep their increment.
        /// </summary>
        private static void CalculateBC(float[,] dist, short[,] next, int[] bc, short[] s, short[] f, int ns, int nf)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from = s[i + j1];
                var to = f[i + j1];
                float costBetweenVertices = 0;
                bool reached = true;

                while (from != to)
                {
                    if (next[from, to] == -1 || to == next[from, to])
                    {
                        reached = false;
                        break;
                    }

                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bc[to]), 1);

                    to = next[from, to];
                }
                if (reached)
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bc[from]), 1);
            }
        }

        /// <summary>
        /// Adds each pair's shortest cost, and the cost times the destination weight when weighted,
        /// to its origin atomically. The sums are reset per pair so that the two pairs a thread
        /// handles do not mix.
        /// </summary>
        private static void CalculateCCStep1(float[,] dist, short[,] next, float[] mc, float[] wmc, short[] s, short[] f, int ns, int nf, float[] wd, bool isWeighted)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            float cost      = 0;
            float weight    = 0;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from = s[i + j1];
                var to   = f[i + j1];

                if (from == to)
                    continue;

                cost    = 0;
                weight  = 0;

                cost += dist[from, to];
                if (isWeighted)
                    weight += dist[from, to] * wd[to];

                DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref mc[from]), cost);
                if (isWeighted)
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref wmc[from]), weight);
            }
        }

        /// <summary>
        /// Turns each listed start's summed cost into 1 / sum, or positive infinity when the sum is
        /// 0. An origin listed more than once is written once per listing with the same value.
        /// Vertices never used as a start keep their earlier contents.
        /// </summary>
        private void CalculateCCStep2(float[] pathsLength, float[] weightedPathsLength, float[] cc, float[] cw, short[] s, int ns, int nodesCount, bool isWeighted)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;
                var step = s[i + j1];

                cc[step] = pathsLength[step] == 0 ? float.PositiveInfinity : 1 / pathsLength[step];
                if (isWeighted)
                    cw[step] = weightedPathsLength[step] == 0 ? float.PositiveInfinity : 1 / weightedPathsLength[step];
            }
        }

        /// <summary>
        /// Adds wd[to] / ddf[from, to] to the origin for each pair with distinct ends; ddf here is
        /// the deterrence matrix, not a weight.
        /// </summary>
        private void CalculateGravity(float[] g, float[,] ddf, float[] wd, short[] s, short[] f, int ns, int nf, float maxLength)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from = s[i + j1];
                var to = f[i + j1];

                if (from == to)
                    continue;

                float gres = 0;

                gres += wd[to] / ddf[from, to];

                DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref g[from]), gres);
            }
        }

        /// <summary>
        /// Walks each route twice. The first walk sums the route length and confirms the route is
        /// reachable. The second walk gives each vertex weight × its length / route length, which
        /// needs the full total first. Unreachable pairs add nothing.
        /// </summary>
        private static void CalculateBN(float[,] weights, float[] lengths, float[,] dist, short[,] next, float[] bn, short[] s, short[] f, int ns, int nf)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from = s[i + j1];
                var to = f[i + j1];
                if (from == to)
                    continue;

                var weight = weights[from, to];

                var path = lengths[from];
                int temp = to;
                bool reached = true;
                while (from != temp)
                {
                    if (next[from, temp] == -1 || temp == next[from, temp])
                    {
                        reached = false;
                        break;
                    }
                    path += lengths[temp];
                    temp = next[from, temp];
                }
                if (!reached)
                    continue;

                temp = to;
                while (from != temp)
                {
                    if (next[from, temp] == -1 || temp == next[from, temp])
                    {
                        reached = false;
                        break;
                    }

                    // Example: route lengths 2 (origin), 3 and 5 with weight 12 give shares 2.4,
                    // 3.6 and 6.
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bn[temp]), weight * (lengths[temp] / path));
                    temp = next[from, temp];
                }
                if (reached)
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bn[from]), weight * (lengths[from] / path));
            }
        }

        /// <summary>
        /// Adds the pair's OD weight to each vertex on the route, destination first, and to the
        /// origin last if the walk reached it. The output parameter is named bn but receives the BW
        /// result.
        /// </summary>
        private static void CalculateBW(float[,] weights, short[,] next, float[] bn, short[] s, short[] f, int ns, int nf)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from = s[i + j1];
                var to = f[i + j1];
                if (from == to)
                    continue;

                var weight = weights[from, to];
                bool reached = true;

                while (from != to)
                {
                    if (next[from, to] == -1 || to == next[from, to])
                    {
                        reached = false;
                        break;
                    }
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bn[to]), weight);

                    to = next[from, to];
                }
                if (reached)
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bn[from]), weight);
            }
        }

        /// <summary>
        /// Same two-walk length split as CalculateBN, after skipping same-vertex pairs and pairs
        /// marked beyond the radius.
        /// </summary>
        private static void CalculateRadiusBN(float[,] weights, float[] lengths, float[,] dist, short[,] next, short[,] notPassedRadius, float[] bn, short[] s, short[] f, int ns, int nf)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from = s[i + j1];
                var to = f[i + j1];
                if (from == to)
                    continue;
                if (notPassedRadius[from, to] == 1)
                    continue;

                var weight = weights[from, to];

                var path = lengths[from];
                int temp = to;
                bool reached = true;
                while (from != temp)
                {
                    if (next[from, temp] == -1 || temp == next[from, temp])
                    {
                        reached = false;
                        break;
                    }
                    path += lengths[temp];
                    temp = next[from, temp];
                }
                if (!reached)
                    continue;

                temp = to;
                while (from != temp)
                {
                    if (next[from, temp] == -1 || temp == next[from, temp])
                    {
                        reached = false;
                        break;
                    }

                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bn[temp]), weight * (lengths[temp] / path));
                    temp = next[from, temp];
                }
                if (reached)
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bn[from]), weight * (lengths[from] / path));
            }
        }

        /// <summary>
        /// Each accepted pair adds one to its origin's count and adds its cost, and its weighted
        /// cost when requested, to the origin's sums. Pairs with identical ends or marked beyond
        /// the radius add nothing.
        /// </summary>
        private static void CalculateRadiusCCStep1(float[,] dist, short[,] next, short[,] notPassedRadius, int[] count, float[] mc, float[] wmc, short[] s, short[] f, int ns, int nf, float[] wd, bool isWeighted)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            float cost      = 0;
            int counter     = 0;
            float weight    = 0;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from    = s[i + j1];
                var to      = f[i + j1];

                if (from == to)
                    continue;

                if (notPassedRadius[from, to] == 1)
                    continue;

                cost    = 0;
                counter = 0;
                weight  = 0;

                cost += dist[from, to];
                counter++;
                if (isWeighted)
                    weight += dist[from, to] * wd[to];

                if (counter > 0)
                {
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref count[from]), counter);
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref mc[from]), cost);
                    if (isWeighted)
                        DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref wmc[from]), weight);
                }
            }
        }

        /// <summary>
        /// Closeness per listed start: count^2.5 / summed cost. An origin with no accepted pairs,
        /// or with a zero sum, gets positive infinity. Example: 4 pairs with total cost 64 give 32
        /// / 64 = 0.5.
        /// </summary>
        private void CalculateRadiusCCStep2(float[] pathsLength, float[] weightedPathsLength, float[] cc, float[] cw, int[] count, short[] s, int ns, int nodesCount, bool isWeighted)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;
                var id = s[i + j1];

                if (count[id] > 0)
                    cc[id] = pathsLength[id] == 0 ? float.PositiveInfinity : (float)DeviceFunction.Pow((double)count[id], 2.5) / pathsLength[id];
                else cc[id] = float.PositiveInfinity;
                if (isWeighted && count[id] > 0)
                    cw[id] = weightedPathsLength[id] == 0 ? float.PositiveInfinity : (float)DeviceFunction.Pow((double)count[id], 2.5) / weightedPathsLength[id];
                else if (isWeighted && count[id] == 0)
                    cw[id] = float.PositiveInfinity;
            }
        }

        /// <summary>
        /// Gravity restricted to unmarked pairs with distinct ends: each adds wd[to] / deterrence
        /// to its origin.
        /// </summary>
        private void CalculateRadiusGravity(short[,] notPassedRadius, float[] g, float[,] ddf, float[] wd, short[] s, short[] f, int ns, int nf, float maxLength)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from = s[i + j1];
                var to = f[i + j1];

                if (from == to)
                    continue;

                if (notPassedRadius[from, to] == 1)
                    continue;

                float gres = 0;
                gres += wd[to] / ddf[from, to];

                DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref g[from]), gres);
            }
        }

        /// <summary>
        /// Like CalculateBC but restricted to unmarked pairs, and it skips same-vertex pairs, so
        /// those add nothing here.
        /// </summary>
        private static void CalculateRadiusBC(float[,] dist, short[,] next, short[,] notPassedRadius, int[] bc, short[] s, short[] f, int ns, int nf)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;
                var from = s[i + j1];
                var to = f[i + j1];

                if (from == to)
                    continue;

                if (notPassedRadius[from, to] == 1)
                    continue;

                bool reached = true;
                while (from != to)
                {
                    if (next[from, to] == -1 || to == next[from, to])
                    {
                        reached = false;
                        break;
                    }

                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bc[to]), 1);

                    to = next[from, to];
                }
                if (reached)
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bc[from]), 1);
            }
        }

        /// <summary>
        /// Like CalculateBW but restricted to pairs not marked beyond the radius.
        /// </summary>
        private static void CalculateRadiusBW(float[,] weights, short[,] next, short[,] notPassedRadius, float[] bn, short[] s, short[] f, int ns, int nf)
        {
            int tx = threadIdx.x * 2;

            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (i + j1 >= ns)
                    continue;

                var from = s[i + j1];
                var to = f[i + j1];
                if (from == to)
                    continue;
                if (notPassedRadius[from, to] == 1)
                    continue;

                var weight = weights[from, to];
                bool reached = true;

                while (from != to)
                {
                    if (next[from, to] == -1 || to == next[from, to])
                    {
                        reached = false;
                        break;
                    }
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bn[to]), weight);

                    to = next[from, to];
                }
                if (reached)
                    DeviceFunction.AtomicAdd(DeviceFunction.AddressOf(ref bn[from]), weight);
            }
        }

        /// <summary>
        /// Each thread fills a 2×2 block of start index against finish index with wo · wd /
        /// deterrence, indexed by vertex ids, so every start and finish combination gets an entry.
        /// </summary>
        private static void CalculateODWeights(float[,] weights, float[,] fdist, short[] s, short[] f, int ns, int nf, float[] wd, float[] wo)
        {
            int tx = threadIdx.x * 2;
            int ty = threadIdx.y * 2;

            int j = blockDim.y * blockIdx.y * 2 + ty;
            int i = blockDim.x * blockIdx.x * 2 + tx;

            for (int j1 = 0; j1 < 2; j1++)
            {
                if (j + j1 >= ns)
                    continue;

                for (int i1 = 0; i1 < 2; i1++)
                {
                    if (i + i1 < nf)
                    {
                        weights[s[j + j1], f[i + i1]] = wo[s[j + j1]] * wd[f[i + i1]] / fdist[s[j + j1], f[i + i1]];
                    }
                }
            }
        }
        #endregion

        #endregion

        #region GraphInformation
        /// <summary>
        /// Does the same work as CalculateGraphInformationCPU, using Parallel.For on CPU threads;
        /// no kernel is launched. Unreachable or same-vertex pairs are left out of PathTree
        /// entirely.
        /// </summary>
        public override void CalculateGraphInformationCUDA()
        {
            var oStarts = startInd.Length;
            var dFinishes = finishInd.Length;

            object locking = new object();

            ParallelOptions opt = new ParallelOptions { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

            if (isPath)
            {
                Parallel.For(0, dFinishes, opt, i =>
                {
                    int start = startInd[i];

                    if (startInd[i] == finishInd[i])
                        return;

                    {
                        var targetIndex = finishInd[i];
                        var values      = new List<object>();
                        double dist     = 0;
                        int finish      = finishInd[i];

                        // Collects vertex ids from the destination back toward the origin and sums
                        // their lengths; the origin is added after the loop.
                        while (start != finish)
                        {
                            if (builder.Graph.NextMatrix[start, finish] == -1 || finish == builder.Graph.NextMatrix[start, finish])
                                return;

                            values.Add((short)finish);

                            dist += builder.PathsNonVector[finish].Length;
                            finish = (int)builder.Graph.NextMatrix[start, finish];
                        }

                        // PathTree is shared by all iterations, so the three adds for a pair run
                        // under one lock.
                        lock (locking)
                        {
                            dist += builder.PathsNonVector[start].Length;
                            values.Add(start);
                            // Branch (start, target, 0) holds the route vertices from destination
                            // to origin, branch 1 holds the shortest cost, and branch 2 holds the
                            // summed length of all route vertices.
                            GH_Path thisPath = new GH_Path(start, targetIndex, 0);
                            PathTree.AddRange(values, thisPath);

                            thisPath = new GH_Path(start, targetIndex, 1);
                            PathTree.Add(builder.Graph.CostDistanceMatrix[start, targetIndex], thisPath);

                            thisPath = new GH_Path(start, targetIndex, 2);
                            PathTree.Add((float)dist, thisPath);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// For each listed pair with distinct, connected ends, walks the route and stores its
        /// vertex list, cost and summed vertex length in PathTree under branches ending in 0, 1 and
        /// 2. Nothing is stored unless isPath is set.
        /// </summary>
        public override void CalculateGraphInformationCPU()
        {
            var oStarts = startInd.Length;
            var dFinishes = finishInd.Length;

            object locking = new object();

            ParallelOptions opt = new ParallelOptions { MaxDegreeOfParallelism = System.Environment.ProcessorCount };

            if (isPath)
            {
                Parallel.For(0, dFinishes, opt, i =>
                {
                    int start = startInd[i];

                    if (startInd[i] == finishInd[i])
                        return;

                    {
                        var targetIndex     = finishInd[i];
                        var values          = new List<object>();
                        double dist         = 0;
                        int finish = finishInd[i];

                        while (start != finish)
                        {
                            // A -1 entry or a self-reference returns before anything is stored, so
                            // a broken route leaves no partial branch behind.
                            if (builder.Graph.NextMatrix[start, finish] == -1 || finish == builder.Graph.NextMatrix[start, finish])
                                return;

                            values.Add((short)finish);

                            dist += builder.PathsNonVector[finish].Length;
                            finish = builder.Graph.NextMatrix[start, finish];
                        }

                        // The origin's length and id are added here, after the walk, so the summed
                        // length and the list cover the whole route with the origin last.
                        lock (locking)
                        {
                            dist += builder.PathsNonVector[start].Length;
                            values.Add(start);
                            GH_Path thisPath = new GH_Path(start, targetIndex, 0);
                            PathTree.AddRange(values, thisPath);

                            thisPath = new GH_Path(start, targetIndex, 1);
                            PathTree.Add(builder.Graph.CostDistanceMatrix[start, targetIndex], thisPath);

                            thisPath = new GH_Path(start, targetIndex, 2);
                            PathTree.Add((float)dist, thisPath);
                        }
                    }
                });
            }
        }
        #endregion
    }
}
