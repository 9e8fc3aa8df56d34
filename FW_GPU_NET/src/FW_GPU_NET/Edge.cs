/*
 * Wraps a native edge pointer and links it into a managed graph of Node objects. Constructing an
 * edge registers it as outgoing on its start node and incoming on its end node, and disposing
 * removes it from both lists.
 */
using System;

using FW;
using FW_GPU_NET;

namespace FW_GPU_NET
{
	[global::System.Serializable]
	public unsafe class Edge : IDisposable
	{
		private FW.Edge* m_pEdge;
		private Node m_pStart;
		private Node m_pEnd;
		private object m_pUserData;
		private bool disposed;
		public Edge(FW.Edge* pEdge, Node pStart, Node pEnd)
		{
			m_pEdge = pEdge;
			m_pStart = pStart;
			m_pEnd = pEnd;
			m_pUserData = null;
			disposed = false;
			// Every live Edge is listed by both of its nodes, so these edges must be disposed
			// before either node is explicitly disposed, or that node's Dispose throws.
			m_pStart.AddEdge(this, true);
			m_pEnd.AddEdge(this, false);
		}
		~Edge()
		{
			Dispose(true);
		}
		void privateDispose()
		{
			privateDisposePhase2();
			disposed = true;
		}
		void privateDisposePhase2()
		{
			m_pStart.RemoveEdge(this, true);
			m_pEnd.RemoveEdge(this, false);
		}

		public Node Start
		{
			get
			{
				return m_pStart;
			}
		}

		public Node End
		{
			get
			{
				return m_pEnd;
			}
		}

		public object UserData
		{
			get
			{
				return m_pUserData;
			}
			set
			{
				m_pUserData = value;
			}
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing == true)
			{

				privateDisposePhase2();
				disposed = true;
			}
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
	};

}
