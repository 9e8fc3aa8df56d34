/*
 * Wraps a native node pointer as a managed graph vertex that holds outgoing and incoming Edge
 * lists, user data, and parent and child links. Edges add and remove themselves through AddEdge
 * and RemoveEdge. FindNextEdge follows an outgoing edge by matching the native pointer of its end
 * node. An explicit Dispose throws if any edge is still listed.
 */
using System;
using System.Collections.Generic;

using FW;
using FW_GPU_NET;

namespace FW_GPU_NET
{
	[global::System.Serializable]
	public unsafe class Node : IDisposable
	{
		private FW.Node* m_pNode;
		private List<Edge> m_vOutgoingEdges;
		private List<Edge> m_vIncomingEdges;
		private object m_pUserData;
		private Node m_pParent;
		private List<Node> m_vChilds;
		private bool disposed;
		public Node(FW.Node* pNode)
		{
			m_pNode = pNode;
			m_pUserData = null;
			disposed = false;
			m_vOutgoingEdges = new List<Edge>();
			m_vIncomingEdges = new List<Edge>();
			m_vChilds = new List<Node>();

			// The lists are created before this check, but a null native pointer still rejects the
			// node. ID dereferences m_pNode, and FindNextEdge compares against it.
			if (pNode == null)
				throw new NotImplementedException();

		}

		~Node()
		{
			Dispose(false);
		}

		void privateDispose()
		{
			privateDisposePhase2();
			disposed = true;
		}

		void privateDisposePhase2()
		{
			if (m_vOutgoingEdges.Count > 0)
				throw new NotImplementedException();
			if (m_vIncomingEdges.Count > 0)
				throw new NotImplementedException();
		}


		public uint ID
		{
			get
			{
				// Reads the first eight bytes of the native node as a long and keeps only the low
				// 32 bits.
				return (uint)(*(long*)m_pNode);
			}
		}

		public Edge[] OutgoingEdges
		{
			get
			{
				int i = 0;
				// Returns a fresh array copy, so callers cannot change the node's own list through
				// it.
				var m = new Edge[m_vOutgoingEdges.Count];
				foreach (Edge it in m_vOutgoingEdges)
				{
					m[i++] = it;
				}

				return m;
			}
		}

		public Edge[] IncomingEdges
		{
			get
			{

				int i = 0;
				var m = new Edge[m_vIncomingEdges.Count];
				foreach (Edge it in m_vIncomingEdges)
				{
					m[i++] = it;
				}

				return m;
			}
		}

		public Node Parent
		{
			get
			{
				return m_pParent;
			}
		}

		public Node[] Childs
		{
			get
			{
				int i = 0;
				var p = new Node[m_vChilds.Count];
				foreach (Node it in m_vChilds)
				{
					p[i++] = it;
				}

				return p;
			}
		}

		public void AddEdge(Edge pEdge, bool outgoing)
		{
			if (outgoing)
				m_vOutgoingEdges.Add(pEdge);
			else
				m_vIncomingEdges.Add(pEdge);
		}

		public void RemoveEdge(Edge pEdge, bool outgoing)
		{
			if (outgoing)
				m_vOutgoingEdges.Remove(pEdge);
			else
				m_vIncomingEdges.Remove(pEdge);
		}

		public FW.Node* GetBaseNode()
		{
			return m_pNode;
		}
		public Edge FindNextEdge(FW.Node* pBaseNextNode)
		{
			// Scans in list order and returns the first outgoing edge whose end node wraps
			// pBaseNextNode, or null when none does.
			foreach (Edge it in m_vOutgoingEdges)
			{
				if (it.End.m_pNode == pBaseNextNode)
					return it;
			}
			return null;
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
				// From the finalizer the edge lists are left alone: the edges may be finalized
				// after their nodes.
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	};

}
