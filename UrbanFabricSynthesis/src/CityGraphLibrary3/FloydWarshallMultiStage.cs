/*
 * Runs blocked all-pairs shortest paths (Floyd–Warshall) on the GPU through Alea, updating the
 * distance matrix d and its path matrix p in place. The n×n matrix is cut into 32×32 tiles, and
 * Run walks the diagonal tiles one at a time, launching three kernels for each: phase one relaxes
 * the diagonal tile against itself, phase two relaxes the tiles in its tile row and tile column
 * through it, and phase three relaxes every other tile through those row and column tiles. Each
 * phase reads what the one before it wrote, so the launch order is required. When a route from i
 * through k to j is shorter, p[i,j] takes the value p[k,j].
 */
using System;
using System.Linq;
using Alea;
using Alea.CSharp;

 
namespace CityGraphLibrary3
{
    /// <summary>
    /// With shared memory optimization
    /// </summary>
    public class FloydWarshallMultiStage
    {
        /// <summary>
        /// Path value stored for padding cells past the edge of the matrix.
        /// </summary>
        private const int None   = -1;
        /// <summary>
        /// Distance placed into padding cells past the matrix edge, so any sum through them is at
        /// least this large.
        /// </summary>
        private const int Inf    = 1061109567;
        /// <summary>
        /// Phase three runs 16×16 threads per grid block, each covering ThreadSize × ThreadSize =
        /// 2×2 cells, so one grid block still handles a whole 32×32 tile; phases one and two
        /// instead launch 32×32 threads, one per cell.
        /// </summary>
        private const int BlockSize = 16;
        private const int ThreadSize = 2;
        private const int VirtualBlockSize = BlockSize*ThreadSize;

        

        /// <summary>
        /// Constructor
        ///   blockSize  : Alea.GPU.Configuration.blockSize
        ///   threadSize : work amount for a thread
        /// 
        /// Note : The size of virtual block (the (matrix) block size solved in a block) is blockSize x threadSize 
        /// </summary>
        /// <param name="blockSize"></param>
        /// <param name="threadSize"></param>
        public FloydWarshallMultiStage(int blockSize, int threadSize)
        {
            
        }

        /// <summary>
        /// Phase One : Run Floyd-Warshall on the primary block (currently solving "block" block, (block, block) block in matrix block terms)
        /// </summary>
        /// <param name="block">Primary block number</param>
        /// <param name="n">Adjacency matrix size</param>
        /// <param name="pitch">Pitch of the upper left block in virtual block terms</param>
        /// <param name="d">Distance matrix</param>
        /// <param name="p">Pathway matrix</param>
        public void KernelPhaseOne(int block, int n, int pitch, double[,] d, int[,] p)
        {
            // Holds this thread's path value across iterations so it can be written to p_tile only
            // after every thread has read the old tile values.
            int Pathway = 0;

            int ltidX = Alea.threadIdx.x;
            int ltidY = Alea.threadIdx.y;
            // dimX is the matrix row and dimY the column of this thread's cell in diagonal tile
            // number block; block 2 with thread x = 5, y = 3 gives row 67, column 69.
            int dimX = VirtualBlockSize * block + ltidY;
            int dimY = VirtualBlockSize * block + ltidX;

            var d_tile = __shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var p_tile = __shared__.Array2D<int>(VirtualBlockSize, VirtualBlockSize);
            
            // Cells past n are padded with Inf and None so the 32-step loop below can run over the
            // full tile without bounds checks.
            if (dimX < n && dimY < n)
            {
                d_tile[ltidY, ltidX]  = d[dimX, dimY];
                p_tile[ltidY, ltidX]  = p[dimX, dimY];
                Pathway               = p_tile[ltidY, ltidX];
            }
            else
            {
                d_tile[ltidY, ltidX]  = Inf;
                p_tile[ltidY, ltidX]  = None;
            }

            // The whole tile must be loaded before any thread reads cells that other threads load.
            DeviceFunction.SyncThreads();

            // k runs over the 32 tile-local intermediate nodes in order, so routes through earlier
            // k are already folded in when later k are tried.
            for (int k = 0; k < VirtualBlockSize; k++)
            {
                double New = d_tile[ltidY, k] + d_tile[k, ltidX];

                // The first barrier lets all threads finish reading row k and column k for this
                // step before any thread overwrites its own cell, which may be one of those read.
                DeviceFunction.SyncThreads();

                if (New < d_tile[ltidY, ltidX])
                {
                    d_tile[ltidY, ltidX]  = New;
                    // The new route ends with the leg from k to the column, so the path value is
                    // the one already stored for k to the column.
                    Pathway               = p_tile[k, ltidX];
                }

                // The second barrier lets every read of p_tile[k, …] above finish before path
                // values are written back.
                DeviceFunction.SyncThreads();

                p_tile[ltidY, ltidX]  = Pathway;
            }

            // Only cells inside the matrix are written back; padding stays in shared memory.
            if (dimX < n && dimY < n)
            {
                d[dimX, dimY]  = d_tile[ltidY, ltidX];
                p[dimX, dimY]  = p_tile[ltidY, ltidX];
            }
        }

        
        /// <summary>
        /// Phase Two : Run Floyd-Warshall on the (partially) dependant blocks (the row and columm of the (primary) block at (block, block))
        /// </summary>
        /// <param name="block">Primary block number</param>
        /// <param name="n">Adjacency matrix size</param>
        /// <param name="pitch">Pitch of the upper left block in virtual block terms</param>
        /// <param name="d">Distance matrix</param>
        /// <param name="p">Pathway matrix</param>
        public void KernelPhaseTwo(int block, int n, int pitch, double[,] d, int[,] p)
        {
            // Grid column block would be the diagonal tile itself, which phase one has already
            // finished, so that grid block does nothing.
            if (blockIdx.x == block)
            {
                return;
            }
            
            var tileDistance   = 0.0;
            var path           = 0;

            int ltidX = threadIdx.x;
            int ltidY = threadIdx.y;
            int dimX = VirtualBlockSize * block + ltidY;
            int dimY = VirtualBlockSize * block + ltidX;

            // d_shared and p_shared hold the finished diagonal tile, d_tile and p_tile the row or
            // column tile that this grid block updates.
            var d_shared       = __shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var d_tile         = __shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var p_shared       = __shared__.Array2D<int>   (VirtualBlockSize, VirtualBlockSize);
            var p_tile         = __shared__.Array2D<int>   (VirtualBlockSize, VirtualBlockSize);


            // This load reuses the diagonal-tile coordinates computed above before they are
            // replaced with the target tile's.
            if (dimX < n && dimY < n)
            {
                d_shared [ltidY, ltidX]  = d[dimX, dimY];
                p_shared [ltidY, ltidX]  = p[dimX, dimY];
            }
            else
            {
                d_shared [ltidY, ltidX]  = Inf;
                p_shared [ltidY, ltidX]  = None;
            }

            // Grid y 0 picks the tile in the diagonal tile's tile row, grid y 1 the tile in its
            // tile column; with block 1 and blockIdx.x 3, y 0 covers rows 32–63 and columns
            // 96–127, y 1 rows 96–127 and columns 32–63.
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
                d_tile[ltidY, ltidX]  = d[dimX, dimY];
                p_tile[ltidY, ltidX]  = p[dimX, dimY];
                path                  = p_tile[ltidY, ltidX];
            }
            else
            {
                d_tile[ltidY, ltidX]  = Inf;
                p_tile[ltidY, ltidX]  = None;
            }

            // Both tiles must be fully in shared memory before the loops read across threads'
            // cells.
            DeviceFunction.SyncThreads();

            if (blockIdx.y == 0)
            {
                int i = 0;
                
                do
                {
                    // Row tile: the first leg runs inside the diagonal tile from the row to
                    // intermediate i, the second inside this tile from i to the column.
                    tileDistance = d_shared[ltidY, i] + d_tile[i, ltidX];

                    DeviceFunction.SyncThreads();

                    if (tileDistance < d_tile[ltidY, ltidX])
                    {
                        d_tile[ltidY, ltidX]  =  tileDistance;
                        // The last leg lies in this tile, so the path value comes from this tile's
                        // row i, which may have changed in earlier steps; that is why it is staged
                        // in path and written after the second barrier.
                        path                  =  p_tile[i, ltidX];
                    }

                    DeviceFunction.SyncThreads();

                    p_tile[ltidY, ltidX]  =  path;

                    i++;
                }
                while (i < VirtualBlockSize);
            }
            else
            {
                int i = 0;
                
                do
                {
                    // Column tile: the first leg runs inside this tile from the row to
                    // intermediate i, the second inside the diagonal tile from i to the column.
                    tileDistance = d_tile[ltidY, i] + d_shared[i, ltidX];

                    DeviceFunction.SyncThreads();

                    if (tileDistance < d_tile[ltidY, ltidX])
                    {
                        d_tile[ltidY, ltidX]  = tileDistance;
                        // Here the last leg lies in the diagonal tile, whose path values do not
                        // change in this kernel, and this branch never reads p_tile, so the path
                        // value can be written directly.
                        p_tile[ltidY, ltidX]  = p_shared[i, ltidX];
                    }

                    DeviceFunction.SyncThreads();

                    i++;
                }
                while (i < VirtualBlockSize);
            }

            // Writes back only real cells; dimX and dimY now point at the row or column tile, not
            // the diagonal.
            if (dimX < n && dimY < n)
            {
                d[dimX, dimY]  = d_tile[ltidY, ltidX];
                p[dimX, dimY]  = p_tile[ltidY, ltidX];
            }
        }

        
        /// <summary>
        /// Phase Three : Run Floyd-Warshall on rest of the other blocks (the other blocks independant from the (primary) block at (block, block))
        /// </summary>
        /// <param name="block">Primary block number</param>
        /// <param name="n">Adjacency matrix size</param>
        /// <param name="pitch">Pitch of the upper left block in virtual block terms</param>
        /// <param name="d">Distance matrix</param>
        /// <param name="p">Pathway matrix</param>
        public void KernelPhaseThree(int block, int n, int pitch, double[,] d, int[,] p)
        {
            // Tiles in the diagonal's tile row or column were finished in phase two and are
            // skipped.
            if (blockIdx.x == block || blockIdx.y == block)
                return;

            // threadIdxx and threadIdxy are the top-left offsets of this thread's 2×2 patch inside
            // the 32×32 tile.
            var threadIdxx  = threadIdx.x * ThreadSize;
            var threadIdxy  = threadIdx.y * ThreadSize;

            // Thread x = 3 in grid column 1 gets ltidX = 16·1·2 + 6 = 38 and covers columns 38 and 39.
            var ltidY       = blockDim.y * blockIdx.y * ThreadSize + threadIdxy;
            var ltidX       = blockDim.x * blockIdx.x * ThreadSize + threadIdxx;

            // m_ik receives the rows of the diagonal band at this tile's columns and m_kj this
            // tile's rows at the diagonal band's columns; p_ik keeps the path values of the first,
            // since every route ends with its leg from the band to the column.
            var m_ik = __shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var m_kj = __shared__.Array2D<double>(VirtualBlockSize, VirtualBlockSize);
            var p_ik = __shared__.Array2D<int>   (VirtualBlockSize, VirtualBlockSize);

            // tileIndexI and tileIndexJ are the global row and column inside the diagonal band
            // that line up with this thread's patch.
            var tileIndexI  = BlockSize * block * ThreadSize + threadIdxy;
            var tileIndexJ  = BlockSize * block * ThreadSize + threadIdxx;

            #region - -Load dependent blocks to tilde matrices-
            // Each thread loads its 2×2 patch of both tiles, padding cells past n with Inf and
            // None.
            for (var ci = 0; ci < ThreadSize; ++ci)
            {
                for (var cj = 0; cj < ThreadSize; ++cj)
                {
                    var j = threadIdxx + cj;
                    var i = threadIdxy + ci;

                    if (tileIndexI + ci < n && ltidX + cj < n)
                    {
                        m_ik[i, j] = d[tileIndexI + ci, ltidX + cj];
                        p_ik[i, j] = p[tileIndexI + ci, ltidX + cj];
                    }
                    else
                    {
                        m_ik[i, j] = Inf;
                        p_ik[i, j] = None;
                    }

                    if (ltidY + ci < n && tileIndexJ + cj < n)
                    {
                        m_kj[i, j] = d[ltidY + ci, tileIndexJ + cj];
                    }
                    else
                    { 
                        m_kj[i, j] = Inf; 
                    }
                }
            }
            #endregion

            // Both tiles must be complete before any thread reads cells loaded by others.
            DeviceFunction.SyncThreads();

            #region - -Do multiplication and load value that consist of min value and path-
            // ReSharper disable once InconsistentNaming
            for (var ci = 0; ci < ThreadSize; ++ci)
            {     
                // ReSharper disable once TooWideLocalVariableScope
                double t_dx, t_jk;
                // ReSharper disable once InconsistentNaming
                for (var cj = 0; cj < ThreadSize; ++cj)
                {
                    // Cells past n have no place in d or p and are skipped.
                    if (ltidY + ci >= n || ltidX + cj >= n)
                    {
                        continue;
                    }
                    // The current value is read straight from global memory; only this thread
                    // writes the cell, and the shared tiles are read-only from here on, so no
                    // further barrier is needed.
                    t_dx  = d[ltidY + ci, ltidX + cj];
                    var xIndex = p[ltidY + ci, ltidX + cj];

                    var cti = threadIdxy + ci;
                    var ctj = threadIdxx + cj;
                    // Tries all 32 intermediates of the diagonal band for this cell: row to
                    // intermediate from m_kj, intermediate to column from m_ik.
                    for (var tileCounter = 0; tileCounter < VirtualBlockSize; ++tileCounter)
                    {
                        t_jk = m_kj[cti, tileCounter] + m_ik[tileCounter, ctj];
                        // Only a strictly shorter route replaces the current one, so on ties the
                        // existing distance and path value are kept.
                        if (t_dx <= t_jk)
                        {
                            continue;
                        }

                        t_dx = t_jk;
                        xIndex = p_ik[tileCounter, ctj];
                    }
                            
                    // Each cell is written once, after all 32 intermediates.
                    d[ltidY + ci, ltidX + cj] = t_dx;
                    p[ltidY + ci, ltidX + cj] = xIndex;
                }
            }
            #endregion
        }

        /// <summary>
        /// Run algorithm
        /// </summary>
        /// <param name="gpu">GPU context</param>
        /// <param name="d">Distance matrix</param>
        /// <param name="p">Pathway matrix</param>
        /// <param name="verbose">Verbose flags</param>
        public void Run(
            Alea.Gpu gpu,
            double[,] d, int[,] p,
            bool verbose = false)
        {
            // The number of rows is used as n, so d and p are taken as square with the same size.
            var nv = d.GetLength(0);

            var phaseOneGridDim    = new dim3(1, 1, 1);
            // (nv - 1) / 32 + 1 is the tile count rounded up, e.g. nv = 100 gives 99 / 32 + 1 = 4;
            // phase two gets a 4×2 grid (x picks the tile, y row or column) and phase three a 4×4
            // grid of 16×16 threads.
            var phaseTwoGridDim    = new dim3((nv - 1) / VirtualBlockSize + 1, 2, 1);
            var phaseThreeGridDim  = new dim3((nv - 1) / VirtualBlockSize + 1, (nv - 1) / VirtualBlockSize + 1, 1);
            var phaseOneBlockDim   = new dim3(VirtualBlockSize, VirtualBlockSize, 1);
            var phaseTwoBlockDim   = new dim3(VirtualBlockSize, VirtualBlockSize, 1);
            var phaseThreeBlockDim = new dim3(BlockSize, BlockSize, 1);
            
            var numBlockInDim = (nv - 1) / VirtualBlockSize + 1;
            // pitch is passed to each kernel as the row length nv.
            var pitch         = nv;

            if (verbose)
            {
                Console.WriteLine(string.Format("|V| {0}", nv));
                Console.WriteLine(string.Format("Phase 1: grid dim {0} block dim {1}", phaseOneGridDim, phaseOneBlockDim));
                Console.WriteLine(string.Format("Phase 2: grid dim {0} block dim {1}", phaseTwoGridDim, phaseTwoBlockDim));
                Console.WriteLine(string.Format("Phase 3: grid dim {0} block dim {1}", phaseThreeGridDim, phaseThreeBlockDim));
            }
            
            // One pass per diagonal tile; within a pass the three launches must follow in this
            // order, and the next pass's phase one needs the results of this pass's phase three.
            for (int block = 0; block < numBlockInDim; block++)
            {
                gpu.Launch(KernelPhaseOne, new LaunchParam(phaseOneGridDim, phaseOneBlockDim), block, nv, pitch, d, p);
                gpu.Launch(KernelPhaseTwo, new LaunchParam(phaseTwoGridDim, phaseTwoBlockDim), block, nv, pitch, d, p);
                gpu.Launch(KernelPhaseThree, new LaunchParam(phaseThreeGridDim, phaseThreeBlockDim), block, nv, pitch, d, p);
            }
        }        
    }
}
