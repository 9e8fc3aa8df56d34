/*
 * Computes all-pairs shortest distances and a path matrix on the GPU with a blocked Floyd-Warshall
 * over 32 by 32 tiles. Run copies the distance matrix d and the path matrix p to the device. For
 * each diagonal tile index b it launches three kernels in order: phase one closes the diagonal
 * tile {b,b}, phase two relaxes the other tiles of row band b and column band b through it, and
 * phase three relaxes every remaining tile through those updated band tiles. Each phase reads
 * tiles the previous phase wrote, so the order inside the loop matters. Cells past n are padded
 * with Inf and None so they never win a comparison.
 */
using Alea;
using Alea.CSharp;
using Rhino.Geometry;

namespace CityGraphLibrary3
{
    public class FloydWarshallMultiStageExplicit
    {
        /// <summary>
        /// Path value given to padding cells outside the n by n matrix.
        /// </summary>
        const int None = -1;
        /// <summary>
        /// Two Inf values sum to 2122219134, still under int.MaxValue 2147483647.
        /// </summary>
        const int Inf = 1061109567; // large number that doesn't overflow (tested)
        const int BlockSize = 16;
        const int ThreadSize = 2;
        /// <summary>
        /// Tile edge of 32: phases one and two run 32 by 32 threads, one per cell, while phase
        /// three runs 16 by 16 threads that each cover a 2 by 2 patch.
        /// </summary>
        const int VirtualBlockSize = BlockSize * ThreadSize;

        public FloydWarshallMultiStageExplicit(int blockSize, int threadSize)
        {
        }

        /// <summary>
        /// Closes the diagonal tile {block, block} inside a single 32 by 32 thread block. For each
        /// pivot k of the tile, every thread tries d[y,k] + d[k,x] for its own cell. Worked: block
        /// 2, tx 5 gives x = 32*2 + 5 = 69.
        /// </summary>
        public void KernelPhaseOne(int block, int n, int pitch, float[,] d, short[,] p)
        {
            // Holds this cell's path entry across the two barriers, so p_shared is rewritten only
            // after every thread has read row k of it.
            short HowDoYouGet = -1;
            // Loads the diagonal block {b,b}
            int tx = Alea.threadIdx.x;
            int ty = Alea.threadIdx.y;
            int y = VirtualBlockSize * block + ty;
            int x = VirtualBlockSize * block + tx;

            var d_shared = Alea.__shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var p_shared = Alea.__shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);

            // Threads outside n still load padding and stay in the loop, because every thread must
            // reach each SyncThreads. For n = 100, block 3 spans 96..127, so 28 of each 32 columns
            // are padding.
            if (y < n && x < n)
            {
                d_shared[ty, tx] = d[y, x];
                p_shared[ty, tx] = p[y, x];
                HowDoYouGet = p_shared[ty, tx];
            }
            else
            {
                d_shared[ty, tx] = Inf;
                p_shared[ty, tx] = None;
            }
            // The whole tile must be loaded before any thread reads row k or column k.
            Alea.DeviceFunction.SyncThreads();
            // update the shortest in the diagonal block
            int k = 0;
            while (k < VirtualBlockSize)
            {
                // The candidate is read before the barrier and the cell is written after it, so
                // all reads of step k finish before any write of step k.
                var through = d_shared[ty, k] + d_shared[k, tx];
                Alea.DeviceFunction.SyncThreads();

                // Strict less-than keeps the existing entry on ties.
                if (through < d_shared[ty, tx])
                {
                    d_shared[ty, tx] = through;
                    // When the route through k is shorter, the entry for (y, x) takes the entry
                    // held for (k, x).
                    HowDoYouGet = p_shared[k, tx];
                }
                // Keeps the next step's reads from seeing this step's half-finished writes to
                // d_shared and p_shared.
                Alea.DeviceFunction.SyncThreads();
                p_shared[ty, tx] = HowDoYouGet;
                k += 1;
            }
            // write it back to global
            if (y < n && x < n)
            {
                d[y, x] = d_shared[ty, tx];
                p[y, x] = p_shared[ty, tx];
            }
        }
        /// <summary>
        /// Relaxes the tiles of row band and column band `block` through the diagonal tile that
        /// phase one closed. The grid is numBlock by 2. blockIdx.y 0 selects the tile in row band
        /// `block` at column tile blockIdx.x, and blockIdx.y 1 selects the tile in column band
        /// `block` at row tile blockIdx.x. Worked: block 1, blockIdx.x 2, row case gives y = 32 +
        /// ty and x = 64 + tx.
        /// </summary>
        public void KernelPhaseTwo(int block, int n, int pitch, float[,] d, short[,] p)
        {
            // The whole thread block returns together, so no thread is left waiting at a barrier.
            if (Alea.blockIdx.x == block) // skip the diagonal
                return;

            float through = 0;
            short HowDoYouGet = None;
            // Loads the diagonal block {b,b}
            int tx = Alea.threadIdx.x;
            int ty = Alea.threadIdx.y;
            int y = VirtualBlockSize * block + ty;
            int x = VirtualBlockSize * block + tx;


            var d_shared_self = Alea.__shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var d_shared_diag = Alea.__shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var p_shared_self = Alea.__shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);
            var p_shared_diag = Alea.__shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);

            // Out-of-range cells are padded with Inf and None, as in phase one.
            if (y < n && x < n)
            {
                d_shared_diag[ty, tx] = d[y, x];
                p_shared_diag[ty, tx] = p[y, x];
            }
            else
            {
                d_shared_diag[ty, tx] = Inf;
                p_shared_diag[ty, tx] = None;
            }
            // update the row / column
            if (Alea.blockIdx.y == 0) // row
            {
                y = VirtualBlockSize * block + ty;
                x = VirtualBlockSize * Alea.blockIdx.x + tx;
            }
            else // column
            {
                y = VirtualBlockSize * Alea.blockIdx.x + ty;
                x = VirtualBlockSize * block + tx;
            }
            if (y < n && x < n)
            {
                d_shared_self[ty, tx] = d[y, x];
                p_shared_self[ty, tx] = p[y, x];
                // Starts from the cell's own entry, so an unchanged cell writes its old value
                // back.
                HowDoYouGet = p_shared_self[ty, tx];
            }
            else
            {
                d_shared_self[ty, tx] = Inf;
                p_shared_self[ty, tx] = None;
            }
            Alea.DeviceFunction.SyncThreads();

            if (Alea.blockIdx.y == 0) //row
            {
                int k = 0;
                while (k < VirtualBlockSize)
                {
                    // Row tile: the route runs from y to pivot k inside the diagonal tile, then
                    // from k to x inside this tile.
                    through = d_shared_diag[ty, k] + d_shared_self[k, tx];


                    Alea.DeviceFunction.SyncThreads();

                    if (through < d_shared_self[ty, tx])
                    {
                        d_shared_self[ty, tx] = through;
                        // Another thread may rewrite p_shared_self[k, tx] during this step. The
                        // entry is therefore held in HowDoYouGet and stored only after the second
                        // barrier.
                        HowDoYouGet = p_shared_self[k, tx];
                    }
                    Alea.DeviceFunction.SyncThreads();
                    p_shared_self[ty, tx] = HowDoYouGet;
                    k += 1;
                }
            }
            else // column
            {
                int k = 0;
                while (k < VirtualBlockSize)
                {
                    // Column tile: the route runs from y to k inside this tile, then from k to x
                    // inside the diagonal tile.
                    through = d_shared_self[ty, k] + d_shared_diag[k, tx];
                    Alea.DeviceFunction.SyncThreads();

                    if (through < d_shared_self[ty, tx])
                    {
                        d_shared_self[ty, tx] = through;
                        // This kernel only reads p_shared_diag, so the entry can be written at
                        // once.
                        p_shared_self[ty, tx] = p_shared_diag[k, tx];
                    }
                    Alea.DeviceFunction.SyncThreads();
                    k += 1;
                }

            }

            // write it back to global
            if (y < n && x < n)
            {
                d[y, x] = d_shared_self[ty, tx];
                p[y, x] = p_shared_self[ty, tx];
            }
        }
        /// <summary>
        /// Relaxes every tile off the cross through the row-band and column-band tiles that phase
        /// two updated. Each of the 16 by 16 threads covers a 2 by 2 patch. Worked: blockIdx.y 1
        /// and threadIdx.y 3 give ty 6 and y = 16*1*2 + 6 = 38, so the thread covers rows 38 and
        /// 39.
        /// </summary>
        public void KernelPhaseThree(int block, int n, int pitch, float[,] d, short[,] p)
        {
            // This kernel never writes cross tiles, so the shared copies taken below stay valid
            // for the whole launch.
            if (Alea.blockIdx.x == block || Alea.blockIdx.y == block) // skip the cross
                return;

            var tx = Alea.threadIdx.x * ThreadSize;
            var ty = Alea.threadIdx.y * ThreadSize;
            var y = Alea.blockDim.y * Alea.blockIdx.y * ThreadSize + ty;
            var x = Alea.blockDim.x * Alea.blockIdx.x * ThreadSize + tx;
            var d_shared = Alea.__shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var d_shared2 = Alea.__shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var p_shared2 = Alea.__shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);

            // load the corss into shared memory, no bank conflict because d_shared not used vertically.
            var yBlock = BlockSize * block * ThreadSize + ty;
            var xBlock = BlockSize * block * ThreadSize + tx;
            for (int j = 0; j < ThreadSize; ++j)
            {
                for (int i = 0; i < ThreadSize; ++i)
                {
                    var tx0 = tx + i;
                    var ty0 = ty + j;
                    if (yBlock + j < n && x + i < n)
                    {
                        d_shared[ty0, tx0] = d[yBlock + j, x + i];
                        p_shared2[ty0, tx0] = p[yBlock + j, x + i];
                    }
                    else
                    {
                        d_shared[ty0, tx0] = Inf;
                        p_shared2[ty0, tx0] = None;
                    }
                    if (y + j < n && xBlock + i < n)
                        d_shared2[ty0, tx0] = d[y + j, xBlock + i];
                    else
                        d_shared2[ty0, tx0] = Inf;
                }
            }

            // This is the only barrier needed. After the load, shared memory is only read, and
            // each thread writes its own four cells straight to global memory.
            Alea.DeviceFunction.SyncThreads();

            // run on the whole block
            for (int j = 0; j < ThreadSize; ++j)
            {
                for (int i = 0; i < ThreadSize; ++i)
                {
                    if (y + j < n && x + i < n)
                    {
                        // The running best is kept in locals and written back once after all 32
                        // pivots.
                        var d_this = d[y + j, x + i];
                        var p_this = p[y + j, x + i];
                        var tx0 = tx + i;
                        var ty0 = ty + j;
                        var k = 0;
                        while (k < VirtualBlockSize)
                        {
                            var through = d_shared2[ty0, k] + d_shared[k, tx0];
                            // Strict comparison, so a tie keeps the existing distance and path
                            // entry.
                            if (d_this > through)
                            {
                                d_this = through;
                                p_this = p_shared2[k, tx0];
                            }
                            k += 1;
                        }
                        d[y + j, x + i] = d_this;
                        p[y + j, x + i] = p_this;
                    }
                }
            }
        }
        /// <summary>
        /// Host driver. gpu.Allocate places dh and nexth on the device, and the caller's references
        /// are nulled until new host arrays copied from the device replace them at the end. Only
        /// dh's first dimension is read, and it sizes every grid for an n by n matrix.
        /// </summary>
        public void Run(Gpu gpu, ref float[,] dh, ref short[,] nexth)
        {
            float[,] dGpu;
            short[,] nextGpu;
            var n = dh.GetLength(0);

            dGpu = gpu.Allocate(dh);
            nextGpu = gpu.Allocate(nexth);
            nexth = null;
            dh = null;

            var gridPhase1 = new dim3(1, 1, 1);
            // Worked: n = 100 gives 99/32 + 1 = 4 tiles per side, so phase two runs 4 by 2 thread
            // blocks and phase three runs 4 by 4.
            var gridPhase2 = new dim3((n - 1) / VirtualBlockSize + 1, 2, 1);
            var gridPhase3 = new dim3((n - 1) / VirtualBlockSize + 1, (n - 1) / VirtualBlockSize + 1, 1);
            var blockPhase1 = new dim3(VirtualBlockSize, VirtualBlockSize, 1);
            var blockPhase2 = new dim3(VirtualBlockSize, VirtualBlockSize, 1);
            // 16 by 16 threads doing 2 by 2 cells each cover one 32 by 32 tile.
            var blockPhase3 = new dim3(BlockSize, BlockSize, 1);

            var numBlock = (n - 1) / VirtualBlockSize + 1;

            int pitch = n;

            // Diagonal tile b+1 depends on phase three of step b. The three launches of each step
            // are therefore issued on the same gpu before the next step begins.
            for (int b = 0; b < numBlock; ++b)
            {
                gpu.Launch(KernelPhaseOne, new LaunchParam(gridPhase1, blockPhase1), b, n, pitch, dGpu, nextGpu);
                gpu.Launch(KernelPhaseTwo, new LaunchParam(gridPhase2, blockPhase2), b, n, pitch, dGpu, nextGpu);
                gpu.Launch(KernelPhaseThree, new LaunchParam(gridPhase3, blockPhase3), b, n, pitch, dGpu, nextGpu);
            }

            // Both results are copied to the host before the device buffers are freed.
            nexth = Gpu.CopyToHost(nextGpu);
            dh = Gpu.CopyToHost(dGpu);
            Gpu.Free(nextGpu);
            Gpu.Free(dGpu);
        }

        /// <summary>
        /// Each thread handles two rows r of Paths, x and x+1. For every row k it takes the
        /// smallest of four distances from nodes Paths[r,0] and Paths[r,1] to nodes Paths[k,0] and
        /// Paths[k,1]. The distance goes to reduced[r,k] and the chosen pair of nodes to
        /// StFnReduced[r][k]. The candidates are tested in order (StFn to Paths[k,0], St to
        /// Paths[k,0], StFn to Paths[k,1], St to Paths[k,1]) with strict less-than, so ties keep
        /// the earlier one.
        /// </summary>
        static void CalculateReduced(float[,] d, int n, float[,] reduced, short[][][] StFnReduced, short[,] Paths)
        {
            var tx = Alea.threadIdx.x * ThreadSize;
            // Worked: blockDim 16, blockIdx 2, threadIdx 3 give tx 6 and x = 16*2*2 + 6 = 70, so
            // this thread covers rows 70 and 71.
            var x = Alea.blockDim.x * Alea.blockIdx.x * ThreadSize + tx;

            for (int i = 0; i < 2; i++)
            {
                if (x + i < n)
                {
                    var StFn = Paths[x + i, 0];
                    var St = Paths[x + i, 1];
                    for (int k = 0; k < n; k++)
                    {
                        var StFnK = d[StFn, Paths[k, 1]];
                        var StK = d[St, Paths[k, 1]];

                        var SmallStFn = d[StFn, Paths[k, 0]];
                        var SmallSt = d[St, Paths[k, 0]];
                        var SmallStFnSm = SmallStFn;
                        var SmallStFnSmSt = StFn;
                        var SmallStFnSmStSm = Paths[k, 0];

                        if (SmallSt < SmallStFnSm)
                        {
                            SmallStFnSm = SmallSt;
                            SmallStFnSmSt = St;
                            SmallStFnSmStSm = Paths[k, 0];
                        }
                        if (StFnK < SmallStFnSm)
                        {
                            SmallStFnSm = StFnK;
                            SmallStFnSmSt = StFn;
                            SmallStFnSmStSm = Paths[k, 1];
                        }
                        if (StK < SmallStFnSm)
                        {
                            SmallStFnSm = StK;
                            SmallStFnSmSt = St;
                            SmallStFnSmStSm = Paths[k, 1];
                        }

                        reduced[x + i, k] = SmallStFnSm;
                        StFnReduced[x + i][k][0] = SmallStFnSmSt;
                        StFnReduced[x + i][k][1] = SmallStFnSmStSm;
                    }
                }
            }
        }
    }
}
