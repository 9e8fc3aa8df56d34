/*
 * Computes all-pairs shortest distances and a path matrix on the GPU with a blocked Floyd-Warshall
 * over 32 by 32 tiles, plus one extra rule. Before each relaxation through pivot k, the adjacency
 * list adj is scanned, and the step is skipped for a cell when any row of adj equals the pair (x +
 * k, y + k) in either order. Run copies d, p and adj to the device. For each diagonal tile b it
 * then launches phase one (the diagonal tile), phase two (the rest of band b) and phase three (all
 * other tiles) in that order, each reading tiles the previous phase wrote. Results return through
 * the out parameters.
 */
using System;
using Alea;
using Alea.CSharp;
using Rhino.Geometry;

namespace CityGraphLibrary3
{
    public class FloydWarshallMultiStageExplicitUndirected
    {
        const int None = -1;
        const int Inf = 1061109567; // large number that doesn't overflow (tested)
        const int BlockSize = 16;
        const int ThreadSize = 2;
        /// <summary>
        /// Tile edge of 32: phases one and two use one thread per cell, while phase three uses 16
        /// by 16 threads on 2 by 2 patches.
        /// </summary>
        const int VirtualBlockSize = BlockSize * ThreadSize;

        public FloydWarshallMultiStageExplicitUndirected(int blockSize, int threadSize)
        {
        }

        /// <summary>
        /// Closes the diagonal tile {block, block} with a single 32 by 32 thread block, one thread
        /// per cell, relaxing through each pivot k of the tile unless adj vetoes that step.
        /// </summary>
        public void KernelPhaseOne(int block, int n, int pitch, float[,] d, short[,] p, int[,] adj)
        {
            // Holds the cell's path entry so the shared copy is rewritten only after the second
            // barrier.
            short HowDoYouGet = -1;
            // Loads the diagonal block {b,b}
            int tx = Alea.threadIdx.x;
            int ty = Alea.threadIdx.y;
            int y = VirtualBlockSize * block + ty;
            int x = VirtualBlockSize * block + tx;

            var d_shared = Alea.__shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var p_shared = Alea.__shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);

            // Threads outside n pad with Inf and None and still run the loop, so every thread
            // reaches each barrier.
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
            Alea.DeviceFunction.SyncThreads();
            // update the shortest in the diagonal block
            int k = 0;
            while (k < VirtualBlockSize)
            {
                // The candidate is read before the barrier, so reads of step k finish before any
                // write of step k.
                var through = d_shared[ty, k] + d_shared[k, tx];
                Alea.DeviceFunction.SyncThreads();

                // SignOff becomes true when an adj row equals (x + k, y + k) or (y + k, x + k).
                // Here x and y are global indices and k is the tile-local pivot. Worked: x 69, y
                // 70, k 3 looks for rows {72, 73} or {73, 72}.
                bool SignOff = false;
                // The scan stops at the first match; otherwise it covers every row of adj for each
                // pivot. Each cell can therefore make up to 32 times adj.GetLength(0) row tests
                // per launch.
                for (int i = 0; i < adj.GetLength(0); ++i)
                {
                    if ((adj[i, 0] == x + k && adj[i, 1] == y + k) || (adj[i, 0] == y + k && adj[i, 1] == x + k))
                    {
                        SignOff = true;
                        break;
                    }
                }

                // A vetoed step leaves the distance and the held path entry unchanged, yet the
                // thread still reaches the next barrier.
                if (!SignOff)
                {
                    if (through < d_shared[ty, tx])
                    {
                        d_shared[ty, tx] = through;
                        HowDoYouGet = p_shared[k, tx];
                    }
                }
                Alea.DeviceFunction.SyncThreads();
                // Stored only after the second barrier, so every read of p_shared row k in this
                // step has already happened.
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
        /// Relaxes the tiles of row band and column band `block` through the diagonal tile from
        /// phase one, with the same adj veto. blockIdx.y 0 picks a row-band tile at column tile
        /// blockIdx.x, and blockIdx.y 1 picks a column-band tile at row tile blockIdx.x.
        /// </summary>
        public void KernelPhaseTwo(int block, int n, int pitch, float[,] d, short[,] p, int[,] adj)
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
                    // Row tile: y to pivot k through the diagonal tile, then k to x through this
                    // tile.
                    through = d_shared_diag[ty, k] + d_shared_self[k, tx];


                    Alea.DeviceFunction.SyncThreads();

                    // The same veto as phase one: a row of adj matching (x + k, y + k) in either
                    // order blocks this pivot for this cell.
                    bool SignOff = false;
                    for (int i = 0; i < adj.GetLength(0); ++i)
                    {
                        if ((adj[i, 0] == x + k && adj[i, 1] == y + k) || (adj[i, 0] == y + k && adj[i, 1] == x + k))
                        {
                            SignOff = true;
                            break;
                        }
                    } 

                    if (!SignOff)
                    {
                        if (through < d_shared_self[ty, tx])
                        {
                            d_shared_self[ty, tx] = through;
                            // p_shared_self[k, tx] may be rewritten by another thread this step,
                            // so the entry is held and stored after the barrier.
                            HowDoYouGet = p_shared_self[k, tx];
                        }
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
                    // Column tile: y to k through this tile, then k to x through the diagonal
                    // tile.
                    through = d_shared_self[ty, k] + d_shared_diag[k, tx];
                    Alea.DeviceFunction.SyncThreads();

                    // Like the row branch, the column branch checks the adjacency list.
                    bool SignOff = false;
                    for (int i = 0; i < adj.GetLength(0); ++i)
                    {
                        if ((adj[i, 0] == x + k && adj[i, 1] == y + k) || (adj[i, 0] == y + k && adj[i, 1] == x + k))
                        {
                            SignOff = true;
                            break;
                        }
                    }
                    if (!SignOff && through < d_shared_self[ty, tx])
                    {
                        d_shared_self[ty, tx] = through;
                        // p_shared_diag is only read here, so the entry is written directly.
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
        /// Relaxes every tile off the cross through the row-band and column-band tiles from phase
        /// two. Each of the 16 by 16 threads handles a 2 by 2 patch, and each cell checks adj at
        /// every pivot. Worked: blockIdx.x 1, threadIdx.x 3 give tx 6 and x = 16*1*2 + 6 = 38,
        /// covering columns 38 and 39.
        /// </summary>
        public void KernelPhaseThree(int block, int n, int pitch, float[,] d, short[,] p, int[,] adj)
        {
            // Cross tiles are not written in this launch, so the shared copies loaded below stay
            // valid throughout.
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
            // d_shared and p_shared2 take band-`block` rows at this tile's columns (k to x).
            // d_shared2 takes this tile's rows at band-`block` columns (y to k). Out-of-range
            // cells become Inf and None.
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

            // This is the only barrier. After it, shared memory is only read, and each thread
            // writes its own cells straight to global memory.
            Alea.DeviceFunction.SyncThreads();

            // run on the whole block
            for (int j = 0; j < ThreadSize; ++j)
            {
                for (int i = 0; i < ThreadSize; ++i)
                {
                    if (y + j < n && x + i < n)
                    {
                        var d_this = d[y + j, x + i];
                        var p_this = p[y + j, x + i];
                        var tx0 = tx + i;
                        var ty0 = ty + j;
                        var k = 0;


                        while (k < VirtualBlockSize)
                        {
                            // The veto key uses the cell's global column x + i and row y + j
                            // together with pivot k. Worked: x 38, i 1, y 70, j 0, k 2 looks for
                            // {41, 72} in either order.
                            bool SignOff = false;
                            for (int l = 0; l < adj.GetLength(0); ++l)
                            {
                                // This check uses the cell and the pivot k, as the other phases do.
                                if ((adj[l, 0] == x + i + k && adj[l, 1] == y + j + k) || (adj[l, 0] == y + j + k && adj[l, 1] == x + i + k))
                                {
                                    SignOff = true;
                                    break;
                                }
                            }

                            if (!SignOff)
                            {
                                // The candidate is formed only when the pivot is not vetoed. A tie
                                // keeps the existing entry because the comparison is strict.
                                var through = d_shared2[ty0, k] + d_shared[k, tx0];
                                if (d_this > through)
                                {
                                    d_this = through;
                                    p_this = p_shared2[k, tx0];
                                }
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
        /// Host driver: gpu.Allocate places dh, nexth and adjh on the device, and the caller's
        /// arrays are left untouched. Only dh's first dimension is read to get n. When verbose is
        /// set, the vertex count and the grid and block dimensions of each phase are printed before
        /// the launches.
        /// </summary>
        public void Run(Gpu gpu, float[,] dh, short[,] nexth, int[,] adjh, out float[,] costDistanceMatrix, out short[,] nextMatrix, out double[,] metricDistanceMatrix, bool verbose = false)
        {
            var d = gpu.Allocate<float>(dh);
            var next = gpu.Allocate<short>(nexth);
            var _adjacency_List = gpu.Allocate<int>(adjh);
            var n = dh.GetLength(0);


            var gridPhase1 = new dim3(1, 1, 1);
            // Worked: n = 100 gives 99/32 + 1 = 4 tiles per side, so phase two uses 4 by 2 thread
            // blocks and phase three 4 by 4.
            var gridPhase2 = new dim3((n - 1) / VirtualBlockSize + 1, 2, 1);
            var gridPhase3 = new dim3((n - 1) / VirtualBlockSize + 1, (n - 1) / VirtualBlockSize + 1, 1);
            var blockPhase1 = new dim3(VirtualBlockSize, VirtualBlockSize, 1);
            var blockPhase2 = new dim3(VirtualBlockSize, VirtualBlockSize, 1);
            var blockPhase3 = new dim3(BlockSize, BlockSize, 1);

            var numBlock = (n - 1) / VirtualBlockSize + 1;

            int pitch = n;
            if (verbose)
            {
                Console.WriteLine($"|V| {n}");
                Console.WriteLine($"Phase 1: grid dim {gridPhase1} block dim {blockPhase1}");
                Console.WriteLine($"Phase 2: grid dim {gridPhase2} block dim {blockPhase2}");
                Console.WriteLine($"Phase 3: grid dim {gridPhase3} block dim {blockPhase3}");
            }
            // Diagonal tile b+1 depends on phase three of step b, so each step's three launches go
            // to the same gpu before the next step begins.
            for (int b = 0; b < numBlock; ++b)
            {
                gpu.Launch(KernelPhaseOne, new LaunchParam(gridPhase1, blockPhase1), b, n, pitch, d, next, _adjacency_List);
                gpu.Launch(KernelPhaseTwo, new LaunchParam(gridPhase2, blockPhase2), b, n, pitch, d, next, _adjacency_List);
                gpu.Launch(KernelPhaseThree, new LaunchParam(gridPhase3, blockPhase3), b, n, pitch, d, next, _adjacency_List);
            }

            // Results are copied to the host before the device buffers, adj included, are freed.
            costDistanceMatrix = Gpu.CopyToHost(d);
            nextMatrix = Gpu.CopyToHost(next);
			metricDistanceMatrix = null;
			Gpu.Free(d);
			Gpu.Free(next);
			Gpu.Free(_adjacency_List);
        }
    }
}
