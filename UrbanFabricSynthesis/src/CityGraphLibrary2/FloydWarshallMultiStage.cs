/*
 * Computes all-pairs shortest paths on the GPU with a tiled Floyd-Warshall over the distance
 * matrix d and the path matrix p. Run cuts the n×n matrix into 32×32 tiles and launches three
 * kernels for each diagonal tile in turn. Phase one relaxes the diagonal tile alone. Phase two
 * relaxes the tiles in that tile's row and column against it, and phase three relaxes every other
 * tile from those row and column tiles. Each phase reads what the one before wrote, so the launch
 * order inside a pivot step must stay fixed. Cells past n are padded in shared memory and never
 * written back.
 */
using System;
using Alea;
using Alea.CSharp;

namespace CityGraphLibrary2
{
    public class FloydWarshallMultiStage
    {
        /// special value to tell the path does not go further
        private const int None = -1;
        /// used as infinity
        private const int Inf = 1061109567;
        /// <summary>
        /// Side of a thread block in phase three; phases one and two use VirtualBlockSize threads
        /// per side instead.
        /// </summary>
        private const int BlockSize = 16;
        /// <summary>
        /// Cells per side handled by one phase-three thread, so each such thread updates a 2×2
        /// patch.
        /// </summary>
        private const int ThreadSize = 2;
        /// assuming virtual block is 2x of actual block size
        private const int VirtualBlockSize = BlockSize * ThreadSize;
        public FloydWarshallMultiStage(int blockSize, int threadSize)
        {
        }
        /// Independent block update, update on (block, block).
        public void KernelPhaseOne(int block, int n, int pitch, double[,] d, int[,] p)
        {
            var next = 0;

            var bx = Alea.threadIdx.x;
            var by = Alea.threadIdx.y;

            var i = VirtualBlockSize * block + by;
            var j = VirtualBlockSize * block + bx;

            var sd = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sp = Alea.__shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);
            // Cells past n get Inf and None so a ragged last tile still runs as a full tile; with
            // n = 40 and block = 1, rows and columns 40..63 are padding.
            bool cond = i < n && j < n;
            if (cond)
            {
                sd[by, bx] = d[i, j];
                sp[by, bx] = p[i, j];
                // next starts as the cell's own entry, so a cell that never improves writes back
                // the value it loaded.
                next = sp[by, bx];
            }
            else
            {
                sd[by, bx] = Inf;
                sp[by, bx] = None;
            }
            Alea.DeviceFunction.SyncThreads();

            // k must run in increasing order: step k may use distances already shortened in
            // earlier steps, as in plain Floyd-Warshall.
            for (var k = 0; k < VirtualBlockSize; ++k)
            {
                // Both operands are read before the barrier so no thread sees a value that another
                // thread rewrites in this same step.
                var alt = sd[by, k] + sd[k, bx];
                Alea.DeviceFunction.SyncThreads();
                bool cond_alt = alt < sd[by, bx];
                if (cond_alt)
                {
                    sd[by, bx] = alt;
                    // On improvement the path entry becomes the one stored for (k, j), the tail of
                    // the new route i→k→j.
                    next = sp[k, bx];
                }
                // Other threads read sp[k, bx] above, so a cell's path entry is only overwritten
                // once every thread has finished step k.
                Alea.DeviceFunction.SyncThreads();
                sp[by, bx] = next;

            }
            // Only in-range cells are copied back; padding stays in shared memory.
            bool cond3 = i < n && j < n;
            if (cond3)
            {
                d[i, j] = sd[by, bx];
                p[i, j] = sp[by, bx];
            }
        }

        /// Partial-dependent block update, update on (block, i), where i!=block.
        /// The "i" block is like a "long cross".

        public void KernelPhaseTwo(int block, int n, int pitch, double[,] d, int[,] p)
        {
            // The pivot tile was finished by phase one, so that block does nothing.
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
            var sd1 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sd2 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);

            var sp1 = Alea.__shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);
            var sp2 = Alea.__shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);
            bool cond = i < n && j < n;
            if (cond)
            {
                // sd1 and sp1 hold the pivot tile, which this kernel only reads.
                sd1[by, bx] = d[i, j];
                sp1[by, bx] = p[i, j];
            }
            else
            {
                sd1[by, bx] = Inf;
                sp1[by, bx] = None;
            }
            // i and j now point at the cell of the row or column tile this block updates, and keep
            // that meaning for the write-back.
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
                sp2[by, bx] = p[i, j];
                next = sp2[by, bx];
            }
            else
            {
                sd2[by, bx] = Inf;
                sp2[by, bx] = None;
            }
            Alea.DeviceFunction.SyncThreads();
            if (Alea.blockIdx.y == 0)
            {

                // Row tile: route i→k inside the pivot tile, then k→j inside the row tile. The new
                // path entry comes from the row tile's own (k, j) cell, which other threads may be
                // changing, so it is written later through next.
                for (var k = 0; k < VirtualBlockSize; ++k)
                {
                    alt = sd1[by, k] + sd2[k, bx];
                    Alea.DeviceFunction.SyncThreads();
                    bool cond_alt = alt < sd2[by, bx];
                    if (cond_alt)
                    {
                        sd2[by, bx] = alt;
                        next = sp2[k, bx];
                    }
                    Alea.DeviceFunction.SyncThreads();
                    sp2[by, bx] = next;
                }
            }
            else
            {

                // Column tile: route i→k inside the column tile, then k→j inside the pivot tile.
                // The path entry comes from the read-only pivot tile, so it is stored at once
                // without next.
                for (var k = 0; k < VirtualBlockSize; ++k)
                {
                    alt = sd2[by, k] + sd1[k, bx];
                    Alea.DeviceFunction.SyncThreads();
                    bool cond_alt = alt < sd2[by, bx];
                    if (cond_alt)
                    {
                        sd2[by, bx] = alt;
                        sp2[by, bx] = sp1[k, bx];

                    }
                    Alea.DeviceFunction.SyncThreads();
                }
            }
            // Uses the reassigned i and j, so results land in the row or column tile, never in the
            // pivot tile.
            bool cond3 = i < n && j < n;
            if (cond3)
            {
                d[i, j] = sd2[by, bx];
                p[i, j] = sp2[by, bx];
            }
        }

        /// Partial-independent block update, update on (i, j) where i!=block && j!=block.
        /// The block can be placed in a grid of sqrt(|V| / BlockSize) x sqrt(|V| / BlockSize) blocks.
        /// Here, each thread deal with 2x2 distances at once, thus VirtualBlockSize = 2 * BlockSize.
        public void KernelPhaseThree(int block, int n, int pitch, double[,] d, int[,] p)
        {
            if (Alea.blockIdx.x == block || Alea.blockIdx.y == block)
            {
                return;
            }

            var tx = Alea.threadIdx.x * ThreadSize;     // tx, ty is shared array index
            var ty = Alea.threadIdx.y * ThreadSize;
            // Example: blockDim 16, blockIdx.y = 1 and threadIdx.y = 3 give ty = 6 and y = 16·1·2
            // + 6 = 38, so the thread covers rows 38 and 39.
            var y = Alea.blockDim.y * Alea.blockIdx.y * ThreadSize + ty;    // x, y is distances array index
            var x = Alea.blockDim.x * Alea.blockIdx.x * ThreadSize + tx;

            var sd1 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sd2 = Alea.__shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var sp1 = Alea.__shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);

            // bvx is a row of the pivot row tile and bvy a column of the pivot column tile, both
            // offset by this thread's patch.
            var bvx = BlockSize * block * ThreadSize + ty;    // virtual block x, virtual block y
            var bvy = BlockSize * block * ThreadSize + tx;
            // d1, direct block
            for (var v = 0; v < ThreadSize; ++v)
            {
                for (var u = 0; u < ThreadSize; ++u)
                {
                    var tax = tx + u;
                    var tay = ty + v;

                    // sd1 and sp1 receive d[k, j] and p[k, j] from the pivot row tile in this
                    // tile's columns.
                    if (bvx + v < n && x + u < n)
                    {
                        sd1[tay, tax] = d[bvx + v, x + u];
                        sp1[tay, tax] = p[bvx + v, x + u];
                    }
                    else
                    {
                        sd1[tay, tax] = Inf;
                        sp1[tay, tax] = None;
                    }
                    // d2, intermediate blocks
                    if (y + v < n && bvy + u < n)
                    {
                        sd2[tay, tax] = d[y + v, bvy + u];
                    }
                    else
                    {
                        sd2[tay, tax] = Inf;
                    }
                }
            }
            // One barrier suffices: after loading, the shared arrays are only read, and each
            // thread writes only its own global cells.
            Alea.DeviceFunction.SyncThreads();

            for (var v = 0; v < ThreadSize; ++v)
            {
                for (var u = 0; u < ThreadSize; ++u)
                {
                    if (y + v < n && x + u < n)
                    {
                        // d_min starts from the current global value, so a cell changes only if
                        // some k gives a strictly shorter route.
                        var d_min = d[y + v, x + u];
                        var p_min = p[y + v, x + u];
                        var tay = ty + v;
                        var tax = tx + u;
                        for (var k = 0; k < VirtualBlockSize; ++k)
                        {
                            var alt = sd2[tay, k] + sd1[k, tax];
                            if (d_min > alt)
                            {
                                d_min = alt;
                                p_min = sp1[k, tax];
                            }
                        }
                        d[y + v, x + u] = d_min;
                        p[y + v, x + u] = p_min;
                    }
                }
            }
        }

        /// <summary>
        /// Pivot steps run one after another over the diagonal tiles; each step launches phases
        /// one, two and three in that order.
        /// </summary>
        public void Run(Gpu gpu, double[,] d, int[,] p, bool verbose = false)
        {
            var n = d.GetLength(0);
            var dim_phase_one = new dim3(1);
            // Tile count rounded up: n = 100 gives 99 / 32 + 1 = 4, so phase two uses a 4×2 grid
            // and phase three a 4×4 grid.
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

            for (var i = 0; i < blocks; ++i)
            {
                gpu.Launch(
                    KernelPhaseOne,
                    new LaunchParam(dim_phase_one, block_dim_phase_one),
                    i, n, pitch, d, p);
                gpu.Launch(
                    KernelPhaseTwo,
                    new LaunchParam(dim_phase_two, block_dim_phase_two),
                    i, n, pitch, d, p);
                gpu.Launch(
                    KernelPhaseThree,
                    new LaunchParam(dim_phase_three, block_dim_phase_three),
                    i, n, pitch, d, p);
            }
        }
    }

}
