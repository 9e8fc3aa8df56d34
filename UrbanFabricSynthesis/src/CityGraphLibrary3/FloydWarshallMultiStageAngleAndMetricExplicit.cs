/*
 * Same three-phase blocked Floyd–Warshall on the GPU as the double version, but in float with
 * short path values, and with two extra matrices carried along each chosen route. Only d decides:
 * a route through an intermediate node is taken when its d sum is smaller, and m and ac are then
 * set to the sums of their own matrices along the same two legs, so all three matrices describe
 * one route. Run copies the four host arrays to device memory, launches the phases once per
 * diagonal tile, copies the results back into the ref parameters and frees the device buffers.
 * CalculateReduced compares, for every pair of rows of Paths, the d distances between their two
 * stored endpoints.
 */
using System.Linq;
using Alea;
using Alea.CSharp;

namespace CityGraphLibrary3
{
    /// <summary>
    /// Slightly changed floyd-warshall that separately records pahs for angle and metrict cost and edge weights
    /// </summary>
    public class FloydWarshallMultiStageAngleAndMetricExplicit
    {
        /// <summary>
        /// Path values are stored as short, so node indices in p must fit in 32767.
        /// </summary>
        private const int None = -1;
        private const int Inf = 1061109567;
        private const int BlockSize = 16;
        private const int ThreadSize = 2;
        private const int VirtualBlockSize = BlockSize * ThreadSize;
        
        

        /// <summary>
        /// Constructor
        ///   blockSize  : Alea.GPU.Configuration.blockSize
        ///   threadSize : work amount for a thread
        /// 
        /// Note : The size of virtual block (the (matrix) block size solved in a block) is blockSize x threadSize 
        /// </summary>
        /// <param name="blockSize"></param>
        /// <param name="threadSize"></param>
        public FloydWarshallMultiStageAngleAndMetricExplicit(int blockSize, int threadSize)
        {
            
        }

        /// <summary>
        /// Phase One : Run Floyd-Warshall on the primary block (currently solving "block" block, (block, block) block in matrix block terms)
        /// </summary>
        /// <param name="block">Primary block number</param>
        /// <param name="n">Adjacency matrix size</param>
        /// <param name="pitch">Pitch of the upper left block in virtual block terms</param>
        /// <param name="d">Angular distance matrix</param>
        /// <param name="p">Pathway matrix</param>
        public void KernelPhaseOne(int block, int n, int pitch, float[,] d, float[,] m, float[,] ac, short[,] p)
        {
            
            // Starts as None so padding threads keep None as their path value.
            short pathway = None;
            int ltidX = Alea.threadIdx.x;
            int ltidY = Alea.threadIdx.y;
            int dimX = VirtualBlockSize * block + ltidY;
            int dimY = VirtualBlockSize * block + ltidX;

            // Four shared tiles per grid block: three float tiles of 4096 bytes each and one short
            // tile of 2048 bytes.
            var d_tile = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var m_tile = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var a_tile = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var p_tile = __shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);
            

            if (dimX < n && dimY < n)
            {
                d_tile[ltidY, ltidX] = d[dimX, dimY];
                m_tile[ltidY, ltidX] = m[dimX, dimY];
                a_tile[ltidY, ltidX] = ac[dimX, dimY];
                p_tile[ltidY, ltidX] = p[dimX, dimY];
                pathway = p_tile[ltidY, ltidX];
            }
            else
            {
                d_tile[ltidY, ltidX] = Inf;
                m_tile[ltidY, ltidX] = Inf;
                a_tile[ltidY, ltidX] = Inf;
                p_tile[ltidY, ltidX] = None;
            }

            DeviceFunction.SyncThreads();

            for (var k = 0; k < VirtualBlockSize; k++)
            {
                // All three sums are taken before the barrier so that no thread reads a cell after
                // another thread has overwritten it in this step.
                var new_dh = d_tile[ltidY, k] + d_tile[k, ltidX];
                var new_m = m_tile[ltidY, k] + m_tile[k, ltidX];
                var new_ac = a_tile[ltidY, k] + a_tile[k, ltidX];
                DeviceFunction.SyncThreads();

                // Only d is compared; m and ac are replaced together with it so they stay on the
                // route d chose, even when that route is longer in metres or cost.
                if (new_dh < d_tile[ltidY, ltidX])
                {
                    d_tile[ltidY, ltidX] = new_dh;
                    m_tile[ltidY, ltidX] = new_m;
                    a_tile[ltidY, ltidX] = new_ac;
                    pathway = p_tile[k, ltidX];
                }

                DeviceFunction.SyncThreads();
                // As in the single-matrix version, the path value is written only after the second
                // barrier so that reads of p_tile[k, …] above see the values of the previous step.
                p_tile[ltidY, ltidX] = pathway;
            }
            if (dimX < n && dimY < n)
            {
                d[dimX, dimY] = d_tile[ltidY, ltidX];
                m[dimX, dimY] = m_tile[ltidY, ltidX];
                ac[dimX, dimY] = a_tile[ltidY, ltidX];
                p[dimX, dimY] = p_tile[ltidY, ltidX];
            }
        }

        
        /// <summary>
        /// Phase Two : Run Floyd-Warshall on the (partially) dependant blocks (the row and columm of the (primary) block at (block, block))
        /// </summary>
        /// <param name="block">Primary block number</param>
        /// <param name="n">Adjacency matrix size</param>
        /// <param name="pitch">Pitch of the upper left block in virtual block terms</param>
        /// <param name="d">Angular distance matrix</param>
        /// <param name="p">Pathway matrix</param>
        public void KernelPhaseTwo(int block, int n, int pitch, float[,] d, float[,] m, float[,] ac, short[,] p)
        {
            // Grid column block is the diagonal tile finished in phase one.
            if (blockIdx.x == block)
                return;

            var tileDistance_alpha = 0.0f;
            short path = None;

            int ltidX = Alea.threadIdx.x;
            int ltidY = Alea.threadIdx.y;
            int dimX = VirtualBlockSize * block + ltidY;
            int dimY = VirtualBlockSize * block + ltidX;

            // The *_shared tiles hold the finished diagonal tile of all four matrices, the *_tile
            // ones the row or column tile being updated; eight tiles in all.
            var d_shared = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var ml_shared = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var ac_shared = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);

            var d_tile = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var m_tile = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var ac_tile = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);

            var p_shared = __shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);
            var p_tile = __shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);
            

            if (dimX < n && dimY < n)
            {
                d_shared[ltidY, ltidX]  = d[dimX, dimY];
                ml_shared[ltidY, ltidX] = m[dimX, dimY];
                ac_shared[ltidY, ltidX] = ac[dimX, dimY];
                p_shared[ltidY, ltidX]  = p[dimX, dimY];
            }
            else
            {
                d_shared[ltidY, ltidX]  = Inf;
                ml_shared[ltidY, ltidX] = Inf;
                ac_shared[ltidY, ltidX] = Inf;
                p_shared[ltidY, ltidX]  = None;
            }

            // Grid y 0 selects the tile in the diagonal's tile row, grid y 1 the one in its tile
            // column, as in the double version.
            if (blockIdx.y == 0)
            {
                dimX = VirtualBlockSize * block + ltidY;
                dimY = VirtualBlockSize * blockIdx.x + ltidX;
            }
            else
            {
                dimX = VirtualBlockSize * blockIdx.x + ltidY;
                dimY = VirtualBlockSize * block + ltidX;
            }

            if (dimX < n && dimY < n)
            {
                d_tile[ltidY, ltidX]    = d[dimX, dimY];
                m_tile[ltidY, ltidX]    = m[dimX, dimY];
                ac_tile[ltidY, ltidX]   = ac[dimX, dimY];
                p_tile[ltidY, ltidX]    = p[dimX, dimY];
                path                    = p_tile[ltidY, ltidX];
            }
            else
            {
                d_tile[ltidY, ltidX]    = Inf;
                m_tile[ltidY, ltidX]    = Inf;
                ac_tile[ltidY, ltidX]   = Inf;
                p_tile[ltidY, ltidX]    = None;
            }

            DeviceFunction.SyncThreads();

            if (blockIdx.y == 0)
            {
                int i = 0;
                do
                {
                    // Row tile: the first leg is inside the diagonal tile, the second inside this
                    // tile.
                    tileDistance_alpha = d_shared[ltidY, i] + d_tile[i, ltidX];

                    DeviceFunction.SyncThreads();

                    if (tileDistance_alpha < d_tile[ltidY, ltidX])
                    {
                        d_tile[ltidY, ltidX]    = tileDistance_alpha;
                        // m and ac are rebuilt from the same two legs as the d sum that just won.
                        m_tile[ltidY, ltidX]    = ml_shared[ltidY, i] + m_tile[i, ltidX];
                        ac_tile[ltidY, ltidX]   = ac_shared[ltidY, i] + ac_tile[i, ltidX];
                        path                    = p_tile[i, ltidX];
                    }

                    DeviceFunction.SyncThreads();

                    // The last leg lies in this tile, whose path values may change during the
                    // loop, so the path value is staged and written after the barrier.
                    p_tile[ltidY, ltidX] = path;

                    i++;
                }
                while (i < VirtualBlockSize);
            }
            else
            {
                int i = 0;
                do
                {
                    // Column tile: the first leg is inside this tile, the second inside the
                    // diagonal tile.
                    tileDistance_alpha = d_tile[ltidY, i] + d_shared[i, ltidX];

                    DeviceFunction.SyncThreads();

                    if (tileDistance_alpha < d_tile[ltidY, ltidX])
                    {
                        d_tile[ltidY, ltidX]    = tileDistance_alpha;
                        m_tile[ltidY, ltidX]    = m_tile[ltidY, i] + ml_shared[i, ltidX];
                        ac_tile[ltidY, ltidX]   = ac_tile[ltidY, i] + ac_shared[i, ltidX];
                        // The last leg lies in the diagonal tile, which this kernel does not
                        // change, so its path value can be written directly.
                        p_tile[ltidY, ltidX]    = p_shared[i, ltidX];
                    }

                    DeviceFunction.SyncThreads();

                    i++;
                }
                while (i < VirtualBlockSize);
            }

            // Only real cells of the row or column tile are written back.
            if (dimX < n && dimY < n)
            {
                d[dimX, dimY]   = d_tile[ltidY, ltidX];
                m[dimX, dimY]   = m_tile[ltidY, ltidX];
                ac[dimX, dimY]  = ac_tile[ltidY, ltidX];
                p[dimX, dimY]   = p_tile[ltidY, ltidX];
            }
        }

        
        /// <summary>
        /// Phase Three : Run Floyd-Warshall on rest of the other blocks (the other blocks independant from the (primary) block at (block, block))
        /// </summary>
        /// <param name="block">Primary block number</param>
        /// <param name="n">Adjacency matrix size</param>
        /// <param name="pitch">Pitch of the upper left block in virtual block terms</param>
        /// <param name="d">Angular distance matrix</param>
        /// <param name="p">Pathway matrix</param>
        public void KernelPhaseThree(int block, int n, int pitch, float[,] d, float[,] m, float[,] ac, short[,] p)
        {
            // Tiles in the diagonal's tile row or column are finished in phase two.
            if (blockIdx.x == block || blockIdx.y == block)
                return;

            var threadIdxx = threadIdx.x * ThreadSize;
            var threadIdxy = threadIdx.y * ThreadSize;
            // Each of the 16×16 threads covers a 2×2 patch of a 32×32 tile.
            var ltidY = blockDim.y * blockIdx.y * ThreadSize + threadIdxy;
            var ltidX = blockDim.x * blockIdx.x * ThreadSize + threadIdxx;

            // ik, mik, aik and pik hold the diagonal band's rows at this tile's columns, kj, mkj
            // and akj this tile's rows at the band's columns; six float tiles and one short tile
            // come to 26624 bytes of shared memory per grid block.
            var ik = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var mik = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var aik = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var kj = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var mkj = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var akj = __shared__.Array2D<float>(VirtualBlockSize, VirtualBlockSize);
            var pik = __shared__.Array2D<short>(VirtualBlockSize, VirtualBlockSize);

            var tileIndexI = BlockSize * block * ThreadSize + threadIdxy;
            var tileIndexJ = BlockSize * block * ThreadSize + threadIdxx;

            // Each thread loads its 2×2 patch of every tile, padding past n with Inf and None.
            for (var ci = 0; ci < ThreadSize; ++ci)
            {
                for (var cj = 0; cj < ThreadSize; ++cj)
                {
                    var j = threadIdxx + cj;
                    var i = threadIdxy + ci;
                    if (tileIndexI + ci < n && ltidX + cj < n)
                    {
                        ik[i, j] = d[tileIndexI + ci, ltidX + cj];
                        mik[i, j] = m[tileIndexI + ci, ltidX + cj];
                        aik[i, j] = ac[tileIndexI + ci, ltidX + cj];
                        pik[i, j] = p[tileIndexI + ci, ltidX + cj];
                    }
                    else
                    {
                        ik[i, j] = Inf;
                        mik[i, j] = Inf;
                        aik[i, j] = Inf;
                        pik[i, j] = None;
                    }

                    if (ltidY + ci < n && tileIndexJ + cj < n)
                    {
                        kj[i, j] = d[ltidY + ci, tileIndexJ + cj];
                        mkj[i, j] = m[ltidY + ci, tileIndexJ + cj];
                        akj[i, j] = ac[ltidY + ci, tileIndexJ + cj];
                    }
                    else
                    {
                        kj[i, j] = Inf;
                        mkj[i, j] = Inf;
                        akj[i, j] = Inf;
                    }
                }
            }

            // All tiles must be loaded before threads read each other's cells.
            DeviceFunction.SyncThreads();

            // ReSharper disable once InconsistentNaming
            for (var ci = 0; ci < ThreadSize; ++ci)
            {
                // ReSharper disable once TooWideLocalVariableScope
                float t_dx, jk, new_m, new_a;
                // ReSharper disable once InconsistentNaming
                for (var cj = 0; cj < ThreadSize; ++cj)
                {
                    if (ltidY + ci >= n || ltidX + cj >= n) continue;
                    // Current d, m, ac and path value come straight from global memory; only this
                    // thread writes these cells.
                    t_dx = d[ltidY + ci, ltidX + cj];
                    new_m = m[ltidY + ci, ltidX + cj];
                    new_a = ac[ltidY + ci, ltidX + cj];

                    short xIndex = p[ltidY + ci, ltidX + cj];
                    var cti = threadIdxy + ci;
                    var ctj = threadIdxx + cj;
                    for (var tileCounter = 0; tileCounter < VirtualBlockSize; ++tileCounter)
                    {
                        jk = kj[cti, tileCounter] + ik[tileCounter, ctj];
                        // Only a strictly smaller d replaces the route, so ties keep the current
                        // d, m, ac and path value.
                        if (t_dx <= jk) continue;
                        t_dx = jk;

                        // m and ac are summed over the same intermediate that gave the new d.
                        new_m = mkj[cti, tileCounter] + mik[tileCounter, ctj];
                        new_a = akj[cti, tileCounter] + aik[tileCounter, ctj];
                        xIndex = pik[tileCounter, ctj];
                    }
                    // All four matrices are written once per cell after the 32 intermediates.
                    d[ltidY + ci, ltidX + cj] = t_dx;
                    m[ltidY + ci, ltidX + cj] = new_m;
                    ac[ltidY + ci, ltidX + cj] = new_a;
                    p[ltidY + ci, ltidX + cj] = xIndex;
                }
            }
        }

        /// <summary>
        /// Run algorithm
        /// </summary>
        /// <param name="gpu">GPU context</param>
        /// <param name="dh">Angular distance matrix</param>
        /// <param name="mh">Metric distance matrix</param>
        /// <param name="ah">Accumulated cost matrix</param>
        /// <param name="nexth">Pathway matrix</param>
        public void Run(
            Alea.Gpu gpu,
            ref float[,] dh, ref float[,] mh, ref float[,] ah, ref short[,] nexth)
        {
            // The row count of dh is used as n for all four matrices.
            var nv = dh.GetLength(0);
            // Device copies of the four host arrays; the kernels work only on these.
            var d = gpu.Allocate(dh);
            var m = gpu.Allocate(mh);
            var a = gpu.Allocate(ah);
            var p = gpu.Allocate(nexth);
            // The caller's nexth and dh stay null until the copy back below, so if a launch throws
            // they are left null, while mh and ah keep their old arrays.
            nexth = null;
            dh = null;
            var phaseOneGridDim = new dim3(1, 1, 1);
            // Same grid sizes as the double version: nv = 100 gives 4 tiles per side, a 4×2 grid
            // for phase two and a 4×4 grid for phase three.
            var phaseTwoGridDim = new dim3((nv - 1) / VirtualBlockSize + 1, 2, 1);
            var phaseThreeGridDim = new dim3((nv - 1) / VirtualBlockSize + 1, (nv - 1) / VirtualBlockSize + 1, 1);
            
            var phaseOneBlockDim = new dim3(VirtualBlockSize, VirtualBlockSize, 1);            
            var phaseTwoBlockDim = new dim3(VirtualBlockSize, VirtualBlockSize, 1);
            var phaseThreeBlockDim = new dim3(BlockSize, BlockSize, 1);

            var numBlockInDim = (nv - 1) / VirtualBlockSize + 1;
            var pitch = nv;

            // One pass per diagonal tile, the three phases in this fixed order.
            for (var block = 0; block < numBlockInDim; block++)
            {
                gpu.Launch(KernelPhaseOne, new LaunchParam(phaseOneGridDim, phaseOneBlockDim), block, nv, pitch, d, m, a, p);
                gpu.Launch(KernelPhaseTwo, new LaunchParam(phaseTwoGridDim, phaseTwoBlockDim), block, nv, pitch, d, m, a, p);
                gpu.Launch(KernelPhaseThree, new LaunchParam(phaseThreeGridDim, phaseThreeBlockDim), block, nv, pitch, d, m, a, p);
            }

            // Results come back as new host arrays in the ref parameters, and the device buffers
            // are freed only after all four copies.
            nexth = Gpu.CopyToHost(p);
            dh = Gpu.CopyToHost(d);
            mh = Gpu.CopyToHost(m);
            ah = Gpu.CopyToHost(a);
            Gpu.Free(p);
            Gpu.Free(d);
            Gpu.Free(m);
            Gpu.Free(a);
        }

        /// <summary>
        /// Complement the result 'd' with shortest link 'reduced'
        /// </summary>
        /// <param name="d">Distance matrix</param>
        /// <param name="n">Adjacenc matrix size</param>
        /// <param name="reduced">Shortest link between a graph pair</param>
        /// <param name="StFnReduced">First pathway (start and end amf node) that gave the shortest length (on the reverse one, it should be the last pathway)</param>
        /// <param name="Paths">Pathway matrix</param>
        private static void CalculateReduced(float[,] d, int n, float[,] reduced, short[][][] StFnReduced, short[,] Paths)
        {
            // Each thread handles two consecutive rows i, starting at idx0 = blockDim.x ·
            // blockIdx.x · 2 + threadIdx.x · 2.
            var threadIdxx = threadIdx.x * 2;
            var idx0 = blockDim.x * blockIdx.x * 2 + threadIdxx;

            for (var c = 0; c < 2; ++c)
            {
                if (idx0 + c < n)
                {
                    var i = idx0 + c;

                    // Columns 0 and 1 of row i in Paths are read as two node indices a and b into
                    // d.
                    var a = Paths[i, 0];
                    var b = Paths[i, 1];

                    for (var j = 0; j < n; j++)
                    {
                        var c1 = Paths[j, 0];
                        var c2 = Paths[j, 1];
                        // For every row j, with nodes c1 and c2, the four distances between a or b
                        // and c1 or c2 are compared.
                        var ac1 = d[a, c1];
                        var bc1 = d[b, c1];
                        var ac2 = d[a, c2];
                        var bc2 = d[b, c2];

                        var best = ac1;
                        var best0 = a;
                        var best1 = c1;

                        // Strict comparisons in the fixed order ac1, bc1, ac2, bc2 let the earlier
                        // pair win ties: ac1 = 5, bc1 = 3, ac2 = 3, bc2 = 4 gives best 3 from b to
                        // c1.
                        if (bc1 < best)
                        {
                            best = bc1;
                            best0 = b;
                            best1 = c1;
                        }

                        if (ac2 < best)
                        {
                            best = ac2;
                            best0 = a;
                            best1 = c2;
                        }

                        if (bc2 < best)
                        {
                            best = bc2;
                            best0 = b;
                            best1 = c2;
                        }

                        // StFnReduced[i][j] must already hold at least two entries, for the start
                        // and end nodes of the chosen pair.
                        reduced[i, j] = best;
                        StFnReduced[i][j][0] = best0;
                        StFnReduced[i][j][1] = best1;
                    }
                }
            }
        }
    }
}
