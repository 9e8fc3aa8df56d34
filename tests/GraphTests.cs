/*
 * Runs street-graph definitions through GrasshopperHost and reads the printed outputs back as
 * strings. Geometry goes from ProcessGeometryComponent's Builder into BuildSegmentGraphComponent,
 * whose Builder then feeds the Floyd–Warshall, path and Dijkstra components; CityGraphComponent
 * does the same in one step. Out finds the last section printed for an output, Values strips each
 * item's path prefix, and Clicks adds simulated clicks that tick a component's options or outputs.
 */
using System;
using System.Globalization;
using System.Linq;
using Host;
using Xunit;

public class GraphTests
{
	/// <summary>
	/// Seven segments of a two-cell grid: nodes at x 0, 10, 20 on y 0 and y 10, joined by four
	/// horizontal and three vertical streets.
	/// </summary>
	const string Streets = "Streets = line(0,0,0 10,0,0); line(10,0,0 20,0,0); line(0,10,0 10,10,0); line(10,10,0 20,10,0); line(0,0,0 0,10,0); line(10,0,0 10,10,0); line(20,0,0 20,10,0)\n";
	/// <summary>
	/// Builds the segment graph on Streets with length coefficient 1 and angle coefficient 0.5;
	/// later components link to it through &lt;BuildSegmentGraphComponent.Builder&gt;.
	/// </summary>
	const string Grid = "component ProcessGeometryComponent\n" + Streets + "component BuildSegmentGraphComponent\nBuilder = <ProcessGeometryComponent.Builder>\nLength Coefficient = 1\nAngle Coefficient = 0.5\n";
	const string OD = "Origins = pt(0,4,0)\nDestinations = pt(20,6,0); pt(15,10,0)\n";

	static string Run(string definition) => GrasshopperHost.Run(typeof(CityGraphLibrary2.CBuilder).Assembly, definition);

	// The items of the last printed output `name` ("  {path}[i] value" lines under "name (nick):").
	static string[] Out(string text, string name)
	{
		var lines = text.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
		// FindLastIndex lets a later component's section of the same name win over an earlier one,
		// so a test reads the final component's output.
		int at = lines.FindLastIndex(l => l.StartsWith(name + " ("));
		Assert.True(at >= 0, name + " missing in\n" + text);
		// Items are the lines indented by two spaces directly under the header; the first
		// unindented line ends the section.
		return lines.Skip(at + 1).TakeWhile(l => l.StartsWith("  ")).Select(l => l.Trim()).ToArray();
	}
	/// <summary>
	/// Cuts everything up to the first space, so "{0}[0]  L: 10.00" keeps a leading space, as the
	/// tag assertions expect.
	/// </summary>
	static string[] Values(string text, string name) => Out(text, name).Select(s => s.Substring(s.IndexOf(' ') + 1)).ToArray();
	static string Clicks(int x, params int[] ys) => string.Concat(ys.Select(y => $"click {x},{y}\n"));

	[Fact]
	public void ProcessGeometrySplitsStreetsIntoSegmentsBothWays()
	{
		var o = Run("component ProcessGeometryComponent\nStreets = line(0,0,0 10,0,0); line(10,0,0 10,10,0); line(10,0,0 25,0,0)\n");
		Assert.Equal(new[] { "line(0,0,0 10,0,0)", "line(10,0,0 10,10,0)", "line(10,0,0 25,0,0)" }, Values(o, "Paths"));
		// Each street yields two vector paths, one per direction, so three streets give six and
		// item 3 is the second street reversed.
		Assert.Equal(6, Values(o, "Vector Paths").Length);
		Assert.Equal("line(10,10,0 10,0,0)", Values(o, "Vector Paths")[3]);
		Assert.Equal(new[] { "0", "2", "4" }, Values(o, "Vector Ids"));
		// Visibility links join end points of different streets only.
		o = Run("component ProcessGeometryComponent\nStreets = line(0,0,0 5,0,0); line(7,0,0 12,0,0)\nVisibility Paths = true\nFilter Radius = 2.5\n");
		// The 2-unit gap between the two streets lies within Filter Radius 2.5, so a visibility
		// path (5,0)-(7,0) follows the two streets.
		Assert.Equal(new[] { "line(0,0,0 5,0,0)", "line(7,0,0 12,0,0)", "line(5,0,0 7,0,0)" }, Values(o, "Paths"));
	}

	[Fact]
	public void BuildGraphGivesInverseGraphCostsNodesAndDegrees()
	{
		var o = Run(Grid + "Inverse = true\nPath Rack = true\n");
		var graph = Values(o, "Inverse Graph");
		Assert.Equal(20, graph.Length);
		Assert.Equal("line(5,0,0 15,0,0)", graph[0]);
		Assert.Equal(" L: 10.00 A: 0.00° S: 0.00 C: 1.00", Values(o, "Tags")[0]);
		Assert.EndsWith("C: 1.25", Values(o, "Tags")[1]);
		Assert.Equal(6, Values(o, "Nodes").Length);
		// Two of the six nodes have degree 3, where three streets meet on x 10; the four corners
		// have degree 2.
		Assert.Equal(new[] { "3", "2", "2", "3", "2", "2" }, Values(o, "Degrees"));
		// Node 4, (0,10), lists the streets that meet there.
		Assert.Equal(new[] { "2", "4" }, Out(o, "Segments").Where(s => s.StartsWith("{4}")).Select(s => s.Substring(s.IndexOf(' ') + 1)));
		// A second graph from the same geometry takes its own additional costs.
		string costs = "component BuildSegmentGraphComponent\nBuilder = <ProcessGeometryComponent.Builder>\nLength Coefficient = 1\nAngle Coefficient = 0\nEdge Coefficient = 1\nInverse = true\nAdditional Costs = ";
		// Both graph components take one Builder; their Tags differ only in S and C, so each keeps
		// its own additional costs.
		o = Run("component ProcessGeometryComponent\nStreets = line(0,0,0 6,0,0); line(6,0,0 6,4,0)\n" + costs + "1;2;3;4\n" + costs + "10;20;30;40\n");
		Assert.Equal(new[] { " L: 5.00 A: 0.00° S: 40.00 C: 40.83", " L: 5.00 A: 0.00° S: 60.00 C: 60.83" }, Values(o, "Tags"));
	}

	[Fact]
	public void FloydWarshallGpuPathGivesTheCpuPathsMeasuresAndDistances()
	{
		string fwGet = "component FWGetPathsComponent\nBuilder = <ShortestFloydWarshalComponent.Builder>\nOrigin Weights = 1;2;1;1;3;1;1\nDestination Weights = 2;1;1;1;1;1;1\n";
		string measures = Clicks(72, 10, 30, 70, 90, 110, 130, 230);
		// The CPU run adds only the clicks at 40,30 and 50,250; everything else matches the GPU
		// run.
		var gpu = Run(Grid + "component ShortestFloydWarshalComponent\nBuilder = <BuildSegmentGraphComponent.Builder>\n" + fwGet + measures);
		var cpu = Run(Grid + "component ShortestFloydWarshalComponent\nBuilder = <BuildSegmentGraphComponent.Builder>\nclick 40,30\n" + fwGet + "click 50,250\n" + measures);
		// Float sums in another order differ in their last digits, so values agree to within 0.0001.
		foreach (var m in new[] { "BC", "CC", "CCO", "GW", "BW", "CW", "DEG", "Path Lengths" })
			Assert.Equal(Values(cpu, m).Select(v => double.Parse(v, CultureInfo.InvariantCulture)), Values(gpu, m).Select(v => double.Parse(v, CultureInfo.InvariantCulture)),
				(a, b) => Math.Abs(a - b) <= 0.0001);
		// Each origin's weight meets each destination's, in both directions of a pair.
		Assert.Equal(18.43747, double.Parse(Values(gpu, "BW")[6], CultureInfo.InvariantCulture), 0.0001);
		// 49 path lengths: one for each of the 7 × 7 ordered pairs of segments.
		Assert.Equal(49, Values(gpu, "Path Lengths").Length);
		Assert.Contains("{4;6}[0] 40", Out(gpu, "Path Lengths"));
		Assert.Equal(new[] { "3", "3", "3", "3", "2", "4", "2" }, Values(gpu, "DEG"));
	}

	[Fact]
	public void GetPathsCapsuleClickSwitchesToCpuAndItsPathTrees()
	{
		// Two option clicks, then the click at 50,250 between them and two more, so the output
		// printed before that click can be told from the output after it.
		var o = Run(Grid + "component ShortestFloydWarshalComponent\nBuilder = <BuildSegmentGraphComponent.Builder>\ncomponent FWGetPathsComponent\nBuilder = <ShortestFloydWarshalComponent.Builder>\n" + OD
			+ Clicks(72, 10, 170) + "click 50,250\n" + Clicks(72, 170, 210));
		int cpu = o.LastIndexOf("click 50,250");
		Assert.Contains("Paths (P): empty", o.Substring(0, cpu));
		Assert.Equal(new[] { "0", "0", "2", "2", "2", "0", "1" }, Values(o, "BC"));
		Assert.Equal(new[] { "line(0,0,0 0,10,0)", "line(0,10,0 10,10,0)", "line(10,10,0 20,10,0)", "line(20,10,0 20,0,0)" },
			Out(o, "Paths").Where(s => s.StartsWith("{4;6}")).Select(s => s.Substring(s.IndexOf(' ') + 1)));
		Assert.Contains("{4;3;0}[1]  L: 10.00 A: 45.00° S: 0.00 C: 2.25", Out(o, "Tags"));
	}

	// Paired routes on the CPU with only the path and tag outputs ticked, and no weights, as none of them needs any.
	[Fact]
	public void PairedCpuRoutesGivePathsAndTagsAlone()
	{
		// Pairwise routes each origin to the destination at the same index: (0,4) to (20,6) and
		// (20,3) to (15,10).
		var o = Run(Grid + "component ShortestFloydWarshalComponent\nBuilder = <BuildSegmentGraphComponent.Builder>\nclick 40,30\ncomponent FWGetPathsComponent\nBuilder = <ShortestFloydWarshalComponent.Builder>\n"
			+ "Origins = pt(0,4,0); pt(20,3,0)\nDestinations = pt(20,6,0); pt(15,10,0)\nPairwise = true\nclick 50,250\n" + Clicks(72, 170, 210));
		Assert.Equal(new[] { "{4;6}[0] line(0,0,0 0,10,0)", "{4;6}[1] line(0,10,0 10,10,0)", "{4;6}[2] line(10,10,0 20,10,0)", "{4;6}[3] line(20,10,0 20,0,0)",
			"{6;3}[0] line(10,10,0 20,10,0)", "{6;3}[1] line(20,10,0 20,0,0)" }, Out(o, "Paths"));
		Assert.Contains("{6;3;0}[0]  L: 10.00 A: 45.00° S: 0.00 C: 1.25", Out(o, "Tags"));
	}

	[Fact]
	public void GetPathsWithoutWeightsSaysWhatIsMissing()
	{
		// The path component takes its Builder straight from the graph and gets no weights, so it
		// prints the message instead of results.
		var o = Run(Grid + "component FWGetPathsComponent\nBuilder = <BuildSegmentGraphComponent.Builder>\nclick 72,90\n");
		Assert.Contains("Please specify destination and origin weight lists", o);
	}

	[Fact]
	public void DijkstraRoutesFromNearestStreets()
	{
		// pt(0,4,0) lies nearest street 4 and pt(15,10,0) nearest street 3, so branch {4;3} routes
		// between them and lists street 3 first.
		var o = Run(Grid + "component ShortestDijkstraComponent\nBuilder = <BuildSegmentGraphComponent.Builder>\nFrom = pt(0,4,0); pt(20,3,0)\nTo = pt(20,6,0); pt(15,10,0)\n");
		Assert.Equal(new[] { "{4;3}[0] line(10,10,0 20,10,0)", "{4;3}[1] line(0,10,0 10,10,0)", "{4;3}[2] line(0,0,0 0,10,0)" }, Out(o, "Routes").Take(3));
		// From and To on the same street (6) give no route of their own; the other pairs keep theirs.
		Assert.Equal(new[] { "{6;3}[0] line(20,10,0 10,10,0)", "{6;3}[1] line(20,0,0 20,10,0)" }, Out(o, "Routes").Skip(7));
	}

	[Fact]
	public void CityGraphMeasuresFromItsCheckBoxes()
	{
		// Builds, routes and measures in one component from raw Streets; one origin weight meets
		// two destination weights, with five option clicks.
		var o = Run("component CityGraphComponent\n" + Streets + "Length Coefficient = 1\nAngle Coefficient = 0.5\n" + OD + "Origin Weights = 1\nDestination Weights = 2; 1\n" + Clicks(96, 10, 30, 50, 70, 130));
		Assert.Equal(new[] { "0", "0", "2", "2", "2", "0", "1" }, Values(o, "BC"));
		Assert.Equal("0.347826", Values(o, "CCO")[4]);
		Assert.Equal("2.125165", Values(o, "GW")[4]);
		Assert.Equal("2.882213", Values(o, "BW")[2]);
		Assert.Equal("1.911039", Values(o, "BW")[6]);
		Assert.Equal(7, Values(o, "Paths").Length);
	}
}
