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
	// From point p to the segment l.
	static double Distance(double[] p, double[][] l)
	{
		double dx = l[1][0] - l[0][0], dy = l[1][1] - l[0][1], t = Math.Max(0, Math.Min(1, ((p[0] - l[0][0]) * dx + (p[1] - l[0][1]) * dy) / (dx * dx + dy * dy)));
		return Math.Sqrt(Math.Pow(p[0] - l[0][0] - t * dx, 2) + Math.Pow(p[1] - l[0][1] - t * dy, 2));
	}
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

	// On a pentagon and an L-shaped site, with roads crossing their borders, one road through another's end and one
	// along another: the forest's streets (its site's border among them) are joined at their ends only, none has the
	// same start and end, and their blocks tile the site.
	[Fact]
	public void ForestStreetsMeetAtTheirEndsAndTheirBlocksTileTheSite()
	{
		foreach (var (site, roads, area) in new[] {
			("polyline(0,0 220,0 260,110 130,190 0,140 0,0)", "line(110,-30 110,50); line(-30,70 60,70); line(240,160 200,120); line(60,40 60,100)", 38750.0),
			("polyline(0,0 200,0 200,80 90,80 90,180 0,180 0,0)", "line(100,-30 100,40); line(-30,120 50,120); line(45,210 45,150); line(20,120 70,120)", 25000) })
		{
			string o = Run("component C_CustomizedParameters", "MaxL = 30", "MinL = 20", "Ang = 60", "Ch = 3", "D = 5", "MinA = 15", "MinD = 3", "MinB = 0", "PW = 8",
				"component C_SynthesisForest", "P = <C_CustomizedParameters.P>", "Region = " + site, "Roads = " + roads,
				"component C_Blocks", "P = <C_CustomizedParameters.P>", "S = <C_SynthesisForest.S>");
			var streets = Shapes(Part(o, "C_SynthesisForest").Split(new[] { "== C_Blocks" }, 0)[0], "line");
			Assert.True(streets.Length > 10);
			Assert.All(streets, l => Assert.NotEqual(l[0], l[1]));
			Assert.All(streets.SelectMany(l => l), p => Assert.All(streets.Where(l => !l.Any(q => q.SequenceEqual(p))), l => Assert.True(Distance(p, l) > 1e-3)));
			Assert.Equal(area, Shapes(Part(o, "C_Blocks")).Sum(Area), 3);
		}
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
	public void SlicingTreeCutsATurnedSiteAsTheSquareOneAndLeavesNoPieceOut()
	{
		string o = Run("component C_CustomizedParameters", "PW = 10", "component C_RsTree", "P = <C_CustomizedParameters.P>", "R = polyline(0,0 80,60 44,108 -36,48 0,0)",
			"component C_RsTree", "P = <C_CustomizedParameters.P>", "R = polyline(0,0 100,0 100,60 0,60 0,0)");
		var turned = Shapes(o.Split(new[] { "== C_RsTree" }, 0)[1]);
		var square = Shapes(o.Split(new[] { "== C_RsTree" }, 0)[2]);
		Assert.Equal(20, square.Length);
		Assert.Equal(6000, turned.Sum(Area), 6);
		// The site is the 100x60 one turned by the angle whose cosine is 0.8: turned back, its leaves are the square one's.
		Func<double[][], string> corners = p => string.Join(" ", p.Skip(1).Select(q => $"{Math.Round(q[0], 3) + 0.0},{Math.Round(q[1], 3) + 0.0}").OrderBy(c => c));
		Assert.Equal(square.Select(corners).OrderBy(c => c), turned.Select(p => corners(p.Select(q => new[] { 0.8 * q[0] + 0.6 * q[1], 0.8 * q[1] - 0.6 * q[0] }).ToArray())).OrderBy(c => c));
		// A forest block, one of whose cuts passes within a millionth of a corner: no piece is left out.
		o = Run("component C_CustomizedParameters", "PW = 8", "component C_RsTree", "P = <C_CustomizedParameters.P>", "R = polyline(173.875,163 216.666667,136.666667 202,136 158,136 158,163 173.875,163)");
		Assert.Equal(1015.6875, Shapes(o).Sum(Area), 4);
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
