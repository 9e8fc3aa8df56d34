using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;

// Street synthesis, blocks and parcels run as the host runs a definition.
public class SynthesisTests
{
	static string Run(params string[] lines) => GrasshopperHost.Run(typeof(UrbanFabricSynthesis.C_Blocks).Assembly, string.Join("\n", lines));
	const string Streets = "S = line(0,0 200,0); line(0,100 200,100); line(0,0 0,100); line(60,0 60,100); line(200,0 200,100); line(0,20 60,20)";
	const string Site = "Region = polyline(0,0 200,0 200,100 0,100 0,0)";

	// The points of each polyline (or line) printed in a part of the output.
	static double[][][] Shapes(string o, string kind = "polyline") => Regex.Matches(o, kind + @"\(([^)]*)\)").Cast<Match>()
		.Select(m => m.Groups[1].Value.Split(' ').Select(p => p.Split(',').Take(2).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()).ToArray()).ToArray();
	static double Area(double[][] p) => Math.Abs(Enumerable.Range(0, p.Length - 1).Sum(i => p[i][0] * p[i + 1][1] - p[i + 1][0] * p[i][1]) / 2);
	static string Part(string o, string component) => o.Substring(o.IndexOf("== " + component));

	[Fact]
	public void TreeGrowsFromTheSegmentEndInsideTheSite()
	{
		string o = Run("component C_CustomizedParameters", "MaxL = 20", "MinL = 20", "D = 4", "component C_SynthesisTree", "P = <C_CustomizedParameters.P>",
			"Region = polyline(0,0 300,0 300,200 0,200 0,0)", "I = line(20,100 -20,100)");
		var lines = Shapes(Part(o, "C_SynthesisTree"), "line");
		Assert.True(lines.Length >= 4);
		Assert.Equal(new[] { 20.0, 100 }, lines[0][0]);
		for (int i = 1; i < lines.Length; i++)
			Assert.Contains(lines.Take(i), l => l[1][0] == lines[i][0][0] && l[1][1] == lines[i][0][1]);
		Assert.All(lines, l => Assert.InRange(Math.Sqrt(Math.Pow(l[1][0] - l[0][0], 2) + Math.Pow(l[1][1] - l[0][1], 2)), 20 - 1e-6, 40));
	}

	[Fact]
	public void ForestStreetsStayInTheSiteAndTheirBlocksTileIt()
	{
		string o = Run("component C_CustomizedParameters", "MaxL = 40", "MinL = 20", "D = 4", "MinB = 0",
			"component C_SynthesisForest", "P = <C_CustomizedParameters.P>", Site, "Roads = line(100,-20 100,30); line(-20,50 40,50)",
			"component C_Blocks", "P = <C_CustomizedParameters.P>", "S = <C_SynthesisForest.S>");
		var streets = Shapes(Part(o, "C_SynthesisForest").Split(new[] { "== C_Blocks" }, 0)[0], "line");
		Assert.True(streets.Length > 6);
		Assert.All(streets.SelectMany(l => l), p => { Assert.InRange(p[0], 0, 200); Assert.InRange(p[1], 0, 100); });
		var blocks = Shapes(Part(o, "C_Blocks"));
		Assert.True(blocks.Length >= 3);
		Assert.Equal(20000, blocks.Sum(Area), 6);
	}

	[Fact]
	public void ForestWithoutRoadsIsNotGrown()
	{
		string o = Run("component C_SynthesisForest", Site);
		Assert.Contains("Streets (S): empty", o);
		Assert.Contains("Warning: Input parameter Rd failed to collect data", o);
	}

	[Fact]
	public void StreetBlocksAreInsetLargestFirstWithoutSmallOnes()
	{
		string o = Run("component StreetBlocks", Streets + "; line(150,100 150,130)", "O = 5", "MinB = 800");
		Assert.Contains("{0}[0] polyline(195,5,0 65,5,0 65,95,0 195,95,0 195,5,0)\n  {0}[1] polyline(5,95,0 55,95,0 55,25,0 5,25,0 5,95,0)\n", o.Replace("\r", ""));
		Assert.Equal(2, Shapes(o).Length);
	}

	[Fact]
	public void BlocksAreInsetWithoutSmallOnesAndComeWithTheirEdgeStreetPairs()
	{
		// The street left open encloses no block; the 60x20 block, inset to 50x10, is under the smallest block.
		string o = Run("component C_CustomizedParameters", "MinB = 800", "BOff = 5", "component C_Blocks", "P = <C_CustomizedParameters.P>", Streets + "; line(150,100 150,130)");
		Assert.Equal(2, Shapes(o).Length);
		Assert.Contains("{0}[0] polyline(195,95,0 195,5,0 65,5,0 65,95,0 195,95,0)\n  {0}[1] polyline(5,25,0 5,95,0 55,95,0 55,25,0 5,25,0)", o.Replace("\r", ""));
		Assert.Contains("{0}[0] [(0, 4) (1, 0) (2, 3) (3, 1)]\n  {0}[1] [(0, 2) (1, 1) (2, 3) (3, 5)]", o.Replace("\r", ""));
		// An inset that leaves nothing of a block leaves the block out, whatever the smallest block.
		o = Run("component C_CustomizedParameters", "MinB = 0", "BOff = 10", "component C_Blocks", "P = <C_CustomizedParameters.P>", Streets);
		Assert.Equal(new[] { 9600.0, 2400 }, Shapes(o).Select(Area));
	}

	[Fact]
	public void SlicingTreeCutsATurnedSiteIntoParcels()
	{
		string o = Run("component C_CustomizedParameters", "PW = 10", "component C_RsTree", "P = <C_CustomizedParameters.P>", "R = polyline(0,0 80,60 44,108 -36,48 0,0)");
		var leaves = Shapes(o);
		Assert.Equal(16, leaves.Length);
		Assert.Equal(6000, leaves.Sum(Area), 6);
	}

	[Fact]
	public void ParcelsCutLargeBlocksAndKeepSmallOnesWhole()
	{
		string o = Run("component Parcels", "B = polyline(0,0 100,0 100,60 0,60 0,0); polyline(120,0 180,0 180,30 120,30 120,0)");
		var parcels = Shapes(o);
		Assert.Equal(21, parcels.Length);
		Assert.Equal(6000, parcels.Take(20).Sum(Area), 6);
		Assert.Contains("{0}[20] polyline(180,30,0 120,30,0 120,0,0 180,0,0 180,30,0)", o);
	}
}
