/*
 * Checks the managed Node, Edge, NetTimer and ScopedHGlobal wrappers over native memory from
 * Marshal.AllocHGlobal. An Edge built from two Nodes appears in the first node's outgoing list and
 * the second's incoming list, and disposing the source node throws NotImplementedException while
 * it still holds that edge. NetTimer writes one line to Console.Out on End, and both NetTimer and
 * ScopedHGlobal may be disposed twice without throwing.
 */
using System;
using System.Runtime.InteropServices;
using FW_GPU_NET;
using Xunit;

public unsafe class FwGpuNetTests
{
	/// <summary>
	/// Only Id is written; every other field keeps whatever the fresh allocation held.
	/// </summary>
	static FW.Node* NativeNode(long id)
	{
		var p = (FW.Node*)Marshal.AllocHGlobal(sizeof(FW.Node));
		p->Id = id;
		return p;
	}

	[Fact]
	public void NodesAndEdgesLinkAndDisposeEdgesFirst()
	{
		var a = new Node(NativeNode(1));
		var b = new Node(NativeNode(2));
		var e = new Edge((FW.Edge*)Marshal.AllocHGlobal(sizeof(FW.Edge)), a, b);
		Assert.Equal(1u, a.ID);
		Assert.Same(e, a.OutgoingEdges[0]);
		Assert.Same(e, b.IncomingEdges[0]);
		Assert.Same(e, a.FindNextEdge(b.GetBaseNode()));
		Assert.Null(b.FindNextEdge(a.GetBaseNode()));
		Assert.Throws<NotImplementedException>(() => a.Dispose());
		e.Dispose();
		Assert.Empty(a.OutgoingEdges);
		a.Dispose();
		b.Dispose();
	}

	[Fact]
	public void TimerPrintsOnceOnEnd()
	{
		var output = new System.IO.StringWriter();
		var old = Console.Out;
		Console.SetOut(output);
		string beforeEnd;
		try
		{
			var t = new NetTimer("step", true);
			beforeEnd = output.ToString();
			t.End();
			t.Dispose();
		}
		finally { Console.SetOut(old); }
		Assert.Equal("", beforeEnd);
		Assert.Matches(@"^### TIMER ### step took \d+ milliseconds\r?\n\z", output.ToString());
	}

	[Fact]
	public void TimerAndHGlobalFreeOnceWhenDisposedTwice()
	{
		var t = new NetTimer("step", false);
		t.Dispose();
		t.Dispose();
		var h = new ScopedHGlobal(Marshal.StringToHGlobalAnsi("step"));
		h.Dispose();
		h.Dispose();
	}
}
