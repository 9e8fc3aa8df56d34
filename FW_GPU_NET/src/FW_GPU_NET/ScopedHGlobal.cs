/*
 * Owns an unmanaged HGlobal block, such as the ANSI string NetTimer passes in, and exposes it as a
 * C string pointer. Dispose frees the block with Marshal.FreeHGlobal, and the disposed flag stops
 * repeated Dispose calls from freeing it twice. SuppressFinalize then keeps the finalizer from
 * freeing it again.
 */
using System;

namespace FW_GPU_NET
{
	public unsafe class ScopedHGlobal : IDisposable
	{
		private IntPtr ptr;
		private bool disposed;

		public ScopedHGlobal(IntPtr p)
		{
			ptr = p;
			disposed = false;
		}

		~ScopedHGlobal()
		{
			Dispose(false);
		}

		public sbyte* c_str()
		{
			return (sbyte*) ptr;
		}

		void privateDispose()
		{
			if (disposed)
				return;
			System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
			disposed = true;
		}
		void privateDisposePhase2()
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing == true)
				privateDispose();
			else
			{
				privateDisposePhase2();
			}

		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
