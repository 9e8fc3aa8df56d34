/*
 * Holds a native betweenness record pointer and exposes it through GetBaseNode. An explicit
 * Dispose deletes the record if the pointer is set. The class has no finalizer, so it deletes the
 * record only when Dispose is called.
 */
using System;

using FW;
using FW_GPU_NET;

namespace FW_GPU_NET
{
    [global::System.Serializable]
    public unsafe class NodeBetweenness : IDisposable
    {
        FW.NodeBetweenness* m_pNode;
        void privateDisposePhase2()
        {
            FW.NodeBetweenness* p = m_pNode;
            if (p != null)
                FW.Module1.delete(p);

        }
        public FW.NodeBetweenness* GetBaseNode()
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
    }
}
