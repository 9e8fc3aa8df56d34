// Example program for the FW_GPU_NET library: nodes and edges over stand-in native memory (stubs/FW).
using System;
using System.Runtime.InteropServices;
using FW_GPU_NET;

unsafe class Program
{
	/// <summary>
	/// Only Id is set; AllocHGlobal does not clear memory, so the other fields of the block start
	/// with whatever bytes were there.
	/// </summary>
	static FW.Node* NativeNode(long id)
	{
		var p = (FW.Node*)Marshal.AllocHGlobal(sizeof(FW.Node));
		p->Id = id;
		return p;
	}

	static void Main()
	{
		using (var timer = new NetTimer("building the graph", true))
		{
			var nodes = new Node[3];
			for (int i = 0; i < nodes.Length; i++)
				nodes[i] = new Node(NativeNode(i + 1));
			var edges = new[]
			{
				new Edge((FW.Edge*)Marshal.AllocHGlobal(sizeof(FW.Edge)), nodes[0], nodes[1]) { UserData = "1-2" },
				new Edge((FW.Edge*)Marshal.AllocHGlobal(sizeof(FW.Edge)), nodes[1], nodes[2]) { UserData = "2-3" },
				new Edge((FW.Edge*)Marshal.AllocHGlobal(sizeof(FW.Edge)), nodes[0], nodes[2]) { UserData = "1-3" },
			};
			foreach (var n in nodes)
				Console.WriteLine("node " + n.ID + ": " + n.OutgoingEdges.Length + " outgoing, " + n.IncomingEdges.Length + " incoming");
			var next = nodes[0].FindNextEdge(nodes[2].GetBaseNode());
			Console.WriteLine("next edge from 1 towards 3: " + next.UserData);
			// Unlike the line above, this handles a null result from FindNextEdge by printing
			// "none".
			Console.WriteLine("next edge from 3 towards 1: " + (nodes[2].FindNextEdge(nodes[0].GetBaseNode())?.UserData ?? "none"));
			timer.End();
			// All edges are disposed first, then each node is disposed and its native block freed.
			foreach (var e in edges)
				e.Dispose();
			foreach (var n in nodes)
			{
				n.Dispose();
				Marshal.FreeHGlobal((IntPtr)n.GetBaseNode());
			}
			Console.WriteLine("edges disposed before nodes");
		}
	}
}
