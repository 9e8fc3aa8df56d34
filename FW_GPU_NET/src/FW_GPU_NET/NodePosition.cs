/*
 * Holds a native position record pointer and exposes it through GetBaseNode. Calling Dispose
 * deletes the record when the pointer is set. There is no finalizer, so the record is only
 * released by an explicit Dispose.
 */
using System;

using FW;
using FW_GPU_NET;

namespace FW_GPU_NET
{
    [global::System.Serializable]
    public unsafe class NodePosition : IDisposable
    {
        FW.NodePosition* m_pNode;
        void privateDisposePhase2()
        {
            FW.NodePosition* p = m_pNode;
            if (p != null)
                FW.Module1.delete(p);
        }
        public FW.NodePosition* GetBaseNode()
        {
            return m_pNode;
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)

                privateDisposePhase2();
        }
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
    };
}
