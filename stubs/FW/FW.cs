// Stand-in for the native FW library (Floyd-Warshall graph, nodes, edges and timer) that FW_GPU_NET wraps.
// The native library is a device library that can't be had here: this holds only the structs and the
// functions FW_GPU_NET calls, over memory from the process heap and a Stopwatch for the timer.
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FW
{
	public struct Node { public long Id; }
	public struct Edge { }
	public struct NodeBetweenness { }
	public struct NodePosition { }
	internal struct Timer { public long Start; }

	internal static unsafe class Module1
	{
		internal static void* @new(ulong size) => (void*)Marshal.AllocHGlobal((int)size);
		internal static void delete(void* p) { if (p != null) Marshal.FreeHGlobal((System.IntPtr)p); }
		internal static sbyte* _strdup(sbyte* s)
		{
			int n = 0;
			while (s[n] != 0) n++;
			var d = (sbyte*)@new((ulong)n + 1);
			for (int i = 0; i <= n; i++) d[i] = s[i];
			return d;
		}
	}
}

namespace FW_GPU_NET
{
	internal static unsafe class Module1
	{
		internal static FW.Timer* ConstructTimer(FW.Timer* t, sbyte* name, bool print)
		{
			t->Start = Stopwatch.GetTimestamp();
			return t;
		}
		internal static uint read(FW.Timer* t) => (uint)((Stopwatch.GetTimestamp() - t->Start) * 1000 / Stopwatch.Frequency);
		internal static void finish(FW.Timer* t) { }
		internal static void delete(void* p) => FW.Module1.delete(p);
		internal static void free(void* p) => FW.Module1.delete(p);
	}
}
