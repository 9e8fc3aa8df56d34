/*
 * Runs the hydraulic network components in a fresh temporary folder per test, with the sample
 * network copied in as net.inp. WriteHydroNetComponent turns pipes, consumers, tanks and
 * reservoirs into an .inp file beside the definition, ReadHydroNetComponent turns an .inp back
 * into lines, nodes and solids, and AnalyseHydroNetComponent solves one and writes a .rpt report.
 * Assertions check file text and solved values against hand-computed numbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;

public class HydroTests
{
	static readonly System.Reflection.Assembly Plugin = typeof(WriteHydroNet.WriteHydroNetComponent).Assembly;

	// A fresh folder holding the definition's file; hydro-net.inp (the hand-drawn example) copied into it.
	static string Folder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "hydro-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		var repo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
		while (!File.Exists(Path.Combine(repo.FullName, "host/examples/hydro-net.inp"))) repo = repo.Parent;
		File.Copy(Path.Combine(repo.FullName, "host/examples/hydro-net.inp"), Path.Combine(dir, "net.inp"));
		return dir;
	}

	/// <summary>
	/// DIR in a definition becomes the folder, and the definition itself is placed at def.txt
	/// there, which is where written files land.
	/// </summary>
	static string Run(string dir, string definition) => GrasshopperHost.Run(Plugin, definition.Replace("DIR", dir), Path.Combine(dir, "def.txt"));

	// The values of one branch of an output, from the section of the n-th component printed with that output.
	static double[] Values(string text, string output, int branch, int n = 0)
	{
		// Matches a header "output (nick):" and the run of two-space-indented lines under it; n
		// picks which component's section when several print the same output.
		var block = Regex.Matches(text, Regex.Escape(output) + @" \(\w+\):\n((?:  .*\n)*)")[n].Groups[1].Value;
		// Only items of {branch} count, and each value is parsed with the invariant culture so a
		// dotted decimal reads the same under any thread culture.
		return Regex.Matches(block, @"\{" + branch + @"\}\[\d+\] (\S+)").Cast<Match>().Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
	}

	/// <summary>
	/// Four pipes around a 50 × 50 square; the consumers at (49,49,12) and (51,51,12) both lie just
	/// off the corner (50,50,12).
	/// </summary>
	const string Write = @"component WriteHydroNetComponent
Pipes = line(0,0,30 50,0,10); line(50,0,10 50,50,12); line(50,50,12 0,50,10); line(0,50,10 0,0,30)
Diameters = 0.15; 0.15; 0.1; 0.1
Consumers = pt(50,0,10); pt(49,49,12); pt(51,51,12)
Demands = 1; 1.5; 2.5
Tanks = pt(0,50,10)
Tank Heights = 4
Reservoirs = pt(0,0,30)
";

	[Fact]
	public void WriteBuildsTheInpBesideTheDefinition()
	{
		string dir = Folder(), text = Run(dir, Write), inp = File.ReadAllText(Path.Combine(dir, "hydroanalysis1.inp"));
		Assert.Contains("{0}[0] " + Path.Combine(dir, "hydroanalysis1.inp"), text);
		Assert.Equal(new double[] { 1, 2, 2 }, Values(text, "Consumer Ids", 0));
		Assert.Equal(new double[] { 3 }, Values(text, "Tank Ids", 0));
		Assert.Matches(@"\n2\s+12\s+4\s", inp); // both consumers near (50,50) on node 2: 1.5 + 2.5
		Assert.Matches(@"\n3\s+10\s+4\s+2\s+4\s+5\.6418958", inp); // V 100 in 4 m: d = sqrt(100 / pi), min level 4 * 50 / 100
		// Pipe 0 from (0,0,30) to (50,0,10): length sqrt(50² + 20²) = 53.85164, diameter 0.15 m
		// written as 150.
		Assert.Matches(@"\n0\s+0\s+1\s+53\.85164\d*\s+150\s+140\s", inp);
		// The reservoir at (0,0,30) is node 0 with head 30.
		Assert.Matches(@"\n0\s+30\s", inp.Substring(inp.IndexOf("[RESERVOIRS]")));
	}

	[Fact]
	public void WriteKeepsDecimalPointsUnderACommaCulture()
	{
		var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		// de-DE writes decimals with a comma; the file must still hold 5.6418958 and 53.85164.
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			string dir = Folder();
			Run(dir, Write);
			string inp = File.ReadAllText(Path.Combine(dir, "hydroanalysis1.inp"));
			Assert.Matches(@"\n3\s+10\s+4\s+2\s+4\s+5\.6418958", inp);
			Assert.Matches(@"\n0\s+0\s+1\s+53\.85164\d*\s+150\s+140\s", inp);
		}
		finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
	}

	[Fact]
	public void ReadGivesLinesNodesAndSolids()
	{
		string text = Run(Folder(), "component ReadHydroNetComponent\nFile = \"DIR/net.inp\"");
		Assert.Contains("{0}[0] line(0,0,60 100,0,20)", text);
		Assert.Contains("{0}[4] line(200,100,25 300,100,60)", text);
		Assert.Contains("{0}[4] pt(300,100,60)", text);
		Assert.Equal(new double[] { 0, 0, 0, 1, 2 }, Values(text, "Node Types", 0));
		Assert.Equal(4, Regex.Matches(text, @"Brep \(Pipe\)").Count);
		Assert.Single(Regex.Matches(text, @"Brep \(Cone\)"));
		Assert.Single(Regex.Matches(text, @"Brep \(Cylinder\)"));
		Assert.Single(Regex.Matches(text, @"Brep \(Shell\)"));
	}

	[Fact]
	public void AnalyseSolvesTheLastStepAndWritesTheReport()
	{
		string dir = Folder(), text = Run(dir, "component AnalyseHydroNetComponent\nFile = \"DIR/net.inp\"\nSteps = 3");
		double[] p1 = Values(text, "Link Values", 0), pump = Values(text, "Link Values", 4);
		// Pump curve through 15 l/s at 25 m: gain = 100/3 - 25/3 (Q/15)^2.
		Assert.Equal(15 * Math.Sqrt((100.0 / 3 + pump[2]) * 3 / 25), pump[0], 2);
		// Head loss of pipe 1 by Hazen–Williams over 1000 m: flow p1[0] in l/s divided by 1000 to
		// m³/s, roughness 120, diameter 0.25 m.
		Assert.Equal(10.67 * 1000 * Math.Pow(p1[0] / 1000, 1.852) / (Math.Pow(120, 1.852) * Math.Pow(0.25, 4.871)), p1[2], 2);
		Assert.Equal(-(4 + 3 + pump[0]), Values(text, "Node Values", 3)[0], 3);
		double level = Values(text, "Node Values", 4)[2]; // tank: 2 m at 0:00, filled for 2 h at about 24 l/s
		// Tank of diameter 8 (area π·16) filled for 7200 s: its level lies between 2 m plus the
		// volume at the pump's flow and 2 m plus the volume at 26 l/s.
		Assert.InRange(level, 2 + pump[0] / 1000 * 7200 / (Math.PI * 16), 2 + 26.0 / 1000 * 7200 / (Math.PI * 16));
		Assert.Contains("{0}[4] T1", text);
		Assert.Contains("Total Duration .................... 2.00 hrs", File.ReadAllText(Path.Combine(dir, "net.rpt")));
	}

	[Fact]
	public void ChainWritesReadsAndAnalyses()
	{
		// The written network feeds the reader and one analyser through the Path output; the
		// second analyser gets def.txt, which is no .inp, and fails.
		string text = Run(Folder(), @"component WriteHydroNetComponent
File Name = ""chain""
Pipes = line(0,0,0 20,0,0); line(20,0,0 120,0,10); line(120,0,10 220,0,10); line(120,0,10 120,100,12); line(120,100,12 220,100,30)
Diameters = 0.3; 0.3; 0.2; 0.2; 0.15
Pumps = 0
Pump Heads = 5
Consumers = pt(220,0,10); pt(121,99,12)
Demands = 2; 3
Tanks = pt(220,100,30)
Reservoirs = pt(0,0,0)
component ReadHydroNetComponent
File = <WriteHydroNetComponent.Path>
component AnalyseHydroNetComponent
File = <WriteHydroNetComponent.Path>
component AnalyseHydroNetComponent
File = ""DIR/def.txt""
");
		Assert.Contains("{0}[3] line(120,100,12 220,100,30)", text);
		// Read back, the network keeps six nodes and five links, the last link of another type.
		Assert.Equal(new double[] { 0, 0, 0, 0, 1, 2 }, Values(text, "Node Types", 0));
		Assert.Equal(new double[] { 0, 0, 0, 0, 1 }, Values(text, "Link Types", 0));
		Assert.Equal(5, Values(text, "Link Values", 4)[0], 3); // the pump carries both demands
		Assert.Equal(0, Values(text, "Link Values", 3)[3]); // the pipe into the full tank is closed
		double[] consumer = Values(text, "Node Values", 3);
		Assert.Equal(3, consumer[0]);
		Assert.Equal(consumer[1] - 12, consumer[2], 4);
		Assert.EndsWith("Node Ids (Id): empty\nError: Please insert a valid path refering to an .inp File.\n", text);
	}
}
