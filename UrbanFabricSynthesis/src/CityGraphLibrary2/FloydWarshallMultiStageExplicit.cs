/*
 * Runs a tiled Floyd-Warshall on the GPU over a cost matrix d, a path matrix p and a second matrix
 * m. Routes are chosen only by d; whenever a cell's cost improves through k, its m value is
 * rebuilt from the m values of the same two halves. As a result m holds its own measure summed
 * along the cost-chosen route. Run copies the three host matrices to the device and launches
 * phases one, two and three for each diagonal tile in order. It then copies d, p and m back into
 * its out parameters and frees the device buffers.
 */
using System;
using Alea;
using Alea.CSharp;

namespace CityGraphLibrary2
{
    public class FloydWarshallMultiStageExplicit
    {
        /// special value to tell the path does not go further
        private const int None = -1;
        /// used as infinity
        private const int Inf = 1061109567;
        private const int BlockSize = 16;
        /// <summary>
        /// Each phase-three thread handles ThreadSize × ThreadSize cells, here 2×2.
        /// </summary>
        private const int ThreadSize = 2;
        /// assuming virtual block is 2x of actual block size
        private const int VirtualBlockSize = BlockSize * ThreadSize;
        public FloydWarshallMultiStageExplicit(int blockSize, int threadSize)
        {
        }
        /// Independent block update, update on (block, block).
        public void KernelPhaseOne(int block, int n, int pitch, double[,] d, int[,] p, double[,] m)
        {
            var next = 0;

            var bx = Alea.threadIdx.x;
            var by = Alea.threadIdx.y;

            var i = VirtualBlockSize * block + by;
            var j = VirtualBlockSize * block + bx;

            var sd = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sm = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);

            var sp = Alea.__shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);
            // Out-of-range cells are padded in all three shared arrays so the full 32×32 loop can
            // run on a ragged last tile.
            bool cond = i < n && j < n;
            if (cond)
            {
                sd[by, bx] = d[i, j];
                sm[by, bx] = m[i, j];
                sp[by, bx] = p[i, j];
                // next starts as the loaded entry, so an unimproved cell keeps its path entry.
                next = sp[by, bx];
            }
            else
            {
                sd[by, bx] = Inf;
                sm[by, bx] = Inf;
                sp[by, bx] = None;
            }
            Alea.DeviceFunction.SyncThreads();

            for (var k = 0; k < VirtualBlockSize; ++k)
            {
                // Read before the barrier so all threads compare against step k's starting
                // distances.
                var alt = sd[by, k] + sd[k, bx];
                Alea.DeviceFunction.SyncThreads();
                bool cond_alt = alt < sd[by, bx];
                if (cond_alt)
                {
                    sd[by, bx] = alt;
                    // m is combined through the same k that lowered d, so a cost of 5 via k with
                    // metric halves 2 and 4 stores m = 6 even if another k had a smaller m.
                    sm[by, bx] = sm[by, k] + sm[k, bx];
                    next = sp[k, bx];
                }
                // Second barrier lets every thread finish reading sp[k, bx] before any path entry
                // is replaced.
                Alea.DeviceFunction.SyncThreads();
                sp[by, bx] = next;

            }
            // Writes back only real cells; m is stored alongside d and p so the three stay in
            // step.
            bool cond3 = i < n && j < n;
            if (cond3)
            {
                d[i, j] = sd[by, bx];
                m[i, j] = sm[by, bx];
                p[i, j] = sp[by, bx];
            }
        }

        /// Partial-dependent block update, update on (block, i), where i!=block.
        /// The "i" block is like a "long cross".

        public void KernelPhaseTwo(int block, int n, int pitch, double[,] d, int[,] p, double[,] m)
        {
            if (Alea.blockIdx.x == block)
            {
                return;
            }

            var alt = 0.0;
            var next = 0;

            var bx = Alea.threadIdx.x;
            var by = Alea.threadIdx.y;

            var i = VirtualBlockSize * block + by;
            var j = VirtualBlockSize * block + bx;
            // Index 1 arrays hold the pivot tile, index 2 arrays the row or column tile being
            // updated.
            var sd1 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sm1 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sd2 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sm2 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);

            var sp1 = Alea.__shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);
            var sp2 = Alea.__shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);
            bool cond = i < n && j < n;
            if (cond)
            {
                sd1[by, bx] = d[i, j];
                sm1[by, bx] = m[i, j];
                sp1[by, bx] = p[i, j];
            }
            else
            {
                sd1[by, bx] = Inf;
                sm1[by, bx] = Inf;
                sp1[by, bx] = None;
            }
            // i and j are redirected to the updated tile and keep that meaning for the write-back.
            if (Alea.blockIdx.y == 0)
            {
                i = VirtualBlockSize * block + by;
                j = VirtualBlockSize * Alea.blockIdx.x + bx;
            }
            else
            {
                i = VirtualBlockSize * Alea.blockIdx.x + by;
                j = VirtualBlockSize * block + bx;
            }
            bool cond2 = i < n && j < n;
            if (cond2)
            {

                sd2[by, bx] = d[i, j];
                sm2[by, bx] = m[i, j];
                sp2[by, bx] = p[i, j];
                next = sp2[by, bx];
            }
            else
            {
                sd2[by, bx] = Inf;
                sm2[by, bx] = Inf;
                sp2[by, bx] = None;
            }
            Alea.DeviceFunction.SyncThreads();
            if (Alea.blockIdx.y == 0)
            {

                // Row tile: cost and metric go i→k through the pivot tile, then k→j through the
                // row tile; the path entry is deferred through next because other threads read
                // sp2[k, bx].
                for (var k = 0; k < VirtualBlockSize; ++k)
                {
                    alt = sd1[by, k] + sd2[k, bx];
                    Alea.DeviceFunction.SyncThreads();
                    bool cond_alt = alt < sd2[by, bx];
                    if (cond_alt)
                    {
                        sd2[by, bx] = alt;
                        // Metric sum uses the same halves as the cost sum two lines above.
                        sm2[by, bx] = sm1[by, k] + sm2[k, bx];
                        next = sp2[k, bx];
                    }
                    Alea.DeviceFunction.SyncThreads();
                    sp2[by, bx] = next;
                }
            }
            else
            {

                // Column tile: i→k through the column tile, then k→j through the pivot tile; the
                // path entry comes from the read-only pivot tile and is stored directly.
                for (var k = 0; k < VirtualBlockSize; ++k)
                {
                    alt = sd2[by, k] + sd1[k, bx];
                    Alea.DeviceFunction.SyncThreads();
                    bool cond_alt = alt < sd2[by, bx];
                    if (cond_alt)
                    {
                        sd2[by, bx] = alt;
                        // Metric follows the same split: column-tile half to k, pivot-tile half
                        // from k.
                        sm2[by, bx] = sm2[by,k]+ sm1[k, bx];
                        sp2[by, bx] = sp1[k, bx];

                    }
                    Alea.DeviceFunction.SyncThreads();
                }
            }
            // Reassigned i and j target the row or column tile, never the pivot tile.
            bool cond3 = i < n && j < n;
            if (cond3)
            {
                d[i, j] = sd2[by, bx];
                m[i, j] = sm2[by, bx];
                p[i, j] = sp2[by, bx];
            }
        }

        /// Partial-independent block update, update on (i, j) where i!=block && j!=block.
        /// The block can be placed in a grid of sqrt(|V| / BlockSize) x sqrt(|V| / BlockSize) blocks.
        /// Here, each thread deal with 2x2 distances at once, thus VirtualBlockSize = 2 * BlockSize.
        public void KernelPhaseThree(int block, int n, int pitch, double[,] d, int[,] p, double[,] m)
        {
            if (Alea.blockIdx.x == block || Alea.blockIdx.y == block)
            {
                return;
            }

            var tx = Alea.threadIdx.x * ThreadSize;     // tx, ty is shared array index
            var ty = Alea.threadIdx.y * ThreadSize;
            // Example: blockDim 16, blockIdx.x = 2 and threadIdx.x = 5 give tx = 10 and x = 16·2·2
            // + 10 = 74, covering columns 74 and 75.
            var y = Alea.blockDim.y * Alea.blockIdx.y * ThreadSize + ty;    // x, y is distances array index
            var x = Alea.blockDim.x * Alea.blockIdx.x * ThreadSize + tx;

            var sd1 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sm1 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sd2 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sm2 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sp1 = Alea.__shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);

            // bvx indexes rows of the pivot row tile and bvy columns of the pivot column tile at
            // this thread's patch offset.
            var bvx = BlockSize * block * ThreadSize + ty;    // virtual block x, virtual block y
            var bvy = BlockSize * block * ThreadSize + tx;
            // d1, direct block
            for (var v = 0; v < ThreadSize; ++v)
            {
                for (var u = 0; u < ThreadSize; ++u)
                {
                    var tax = tx + u;
                    var tay = ty + v;

                    // Index 1 arrays take (k, j) cost, metric and path entry from the pivot row
                    // tile.
                    if (bvx + v < n && x + u < n)
                    {
                        sd1[tay, tax] = d[bvx + v, x + u];
                        sm1[tay, tax] = m[bvx + v, x + u];
                        sp1[tay, tax] = p[bvx + v, x + u];
                    }
                    else
                    {
                        sd1[tay, tax] = Inf;
                        sm1[tay, tax] = Inf;
                        sp1[tay, tax] = None;
                    }
                    // d2, intermediate blocks
                    if (y + v < n && bvy + u < n)
                    {
                        sd2[tay, tax] = d[y + v, bvy + u];
                        sm2[tay, tax] = m[y + v, bvy + u];
                    }
                    else
                    {
                        sd2[tay, tax] = Inf;
                        sm2[tay, tax] = Inf;
                    }
                }
            }
            // A single barrier is enough, since shared arrays are only read after loading and each
            // thread writes only its own cells.
            Alea.DeviceFunction.SyncThreads();

            for (var v = 0; v < ThreadSize; ++v)
            {
                for (var u = 0; u < ThreadSize; ++u)
                {
                    if (y + v < n && x + u < n)
                    {
                        var d_min = d[y + v, x + u];
                        // m_min and p_min change only together with d_min, so a cell with no
                        // cheaper route keeps all three values.
                        var m_min = m[y + v, x + u];
                        var p_min = p[y + v, x + u];
                        var tay = ty + v;
                        var tax = tx + u;
                        for (var k = 0; k < VirtualBlockSize; ++k)
                        {
                            var alt = sd2[tay, k] + sd1[k, tax];
                            if (d_min > alt)
                            {
                                d_min = alt;
                                // Metric is the sum of the two halves through the k that currently
                                // gives the lowest cost.
                                m_min = sm2[tay, k] + sm1[k, tax];
                                p_min = sp1[k, tax];
                            }
                        }
                        d[y + v, x + u] = d_min;
                        m[y + v, x + u] = m_min;
                        p[y + v, x + u] = p_min;

                    }
                }
            }
        }

        /// <summary>
        /// Copies the host matrices to the device, runs all pivot steps, then returns the results
        /// through the out parameters; the host inputs are passed only to Allocate.
        /// </summary>
        public void Run(Gpu gpu, double[,] dh, int[,] ph, double[,] mh, out double[,] costDistanceMatrix, out int[,] nextMatrix, out double[,] metricDistanceMatrix, bool verbose = false)
        {
            var d = gpu.Allocate(dh);
            var p = gpu.Allocate(ph);
            var m = gpu.Allocate(mh);

            var n = dh.GetLength(0);
            var dim_phase_one = new dim3(1);
            // Tiles rounded up: n = 70 gives 69 / 32 + 1 = 3, so phase two uses a 3×2 grid and
            // phase three 3×3.
            var dim_phase_two = new dim3((n - 1) / VirtualBlockSize + 1, 2);
            var dim_phase_three = new dim3((n - 1) / VirtualBlockSize + 1, (n - 1) / VirtualBlockSize + 1);
            var block_dim_phase_one = new dim3(VirtualBlockSize, VirtualBlockSize);
            var block_dim_phase_two = new dim3(VirtualBlockSize, VirtualBlockSize);
            var block_dim_phase_three = new dim3(BlockSize, BlockSize);
            var blocks = (n - 1) / VirtualBlockSize + 1;
            var pitch = n;

            if (verbose)
            {
                Console.WriteLine($"|V| {n}");
                Console.WriteLine($"Phase 1: grid dim {dim_phase_one} block dim {block_dim_phase_one}");
                Console.WriteLine($"Phase 2: grid dim {dim_phase_two} block dim {block_dim_phase_two}");
                Console.WriteLine($"Phase 3: grid dim {dim_phase_three} block dim {block_dim_phase_three}");
            }

            // Pivot steps are sequential; within each, phase two needs phase one's pivot tile and
            // phase three needs phase two's row and column tiles.
            for (var i = 0; i < blocks; ++i)
            {
                gpu.Launch(
                    KernelPhaseOne,
                    new LaunchParam(dim_phase_one, block_dim_phase_one),
                    i, n, pitch, d, p, m);
                gpu.Launch(
                    KernelPhaseTwo,
                    new LaunchParam(dim_phase_two, block_dim_phase_two),
                    i, n, pitch, d, p, m);
                gpu.Launch(
                    KernelPhaseThree,
                    new LaunchParam(dim_phase_three, block_dim_phase_three),
                    i, n, pitch, d, p, m);
            }
            // Results are copied back only after every pivot step has been launched.
            costDistanceMatrix = Gpu.CopyToHost(d);
            nextMatrix = Gpu.CopyToHost(p);
            metricDistanceMatrix = Gpu.CopyToHost(m);
            // Device buffers are freed after copying; an exception earlier in Run skips these
            // calls.
            Gpu.Free(d);
            Gpu.Free(p);
            Gpu.Free(m);
        }
    }

}
