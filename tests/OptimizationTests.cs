/*
 * Runs the street-network and building optimisation components through GrasshopperHost and checks
 * street growth, chromosome handling, offspring and multi-objective selection. A street-network
 * chromosome comes from C_ChromosomeStreetNetwork, is copied by C_ChromosomeFactory, varied by
 * C_OffspringGenerator and ranked by C_Selection on fitness branches given per individual; Items
 * reads one output of the n-th printed component. ControlParameters.MaxSlope and the thread
 * culture are static state, so tests that change them put them back in finally. The last test
 * drives ChromosomeBuildingMulti directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Grasshopper.Kernel.Types;
using Host;
using OptimizationGH;
using OptimizationGH.Chromosomes;
using Rhino.Geometry;
using Xunit;

public class OptimizationTests
{
	/// <summary>
	/// A 400 × 300 rectangle from (100,100) to (500,400) with one seed street from (250,250) to
	/// (350,250), grown three levels deep.
	/// </summary>
	const string Border = "Boundary = polyline(100,100,0 500,100,0 500,400,0 100,400,0 100,100,0)\nStreets = polyline(250,250,0 350,250,0)\nTree Depth = 3\n";
	const string Chromosome = "component C_ChromosomeStreetNetwork\n" + Border;
	const string Factory = Chromosome + "component C_ChromosomeFactory\nChromosome = <C_ChromosomeStreetNetwork.Chromosome>\nReplicas = 4\n";

	static string Run(string definition) => GrasshopperHost.Run(typeof(UrbanFabricSynthesis.C_Selection).Assembly, definition);

	// The items of one output of the nth component printed (from 0), one string each.
	static List<string> Items(string text, int component, string output)
	{
		// Sections are split on "\n== " and the n-th piece is taken, so 0 is the first component
		// printed.
		string block = text.Split(new[] { "\n== " }, StringSplitOptions.None)[component] + "\n";
		var m = Regex.Match(block, "\n" + Regex.Escape(output) + @" \(.*?\):.*?\n((?:  .*\n)*)");
		// Each item keeps only the text after "] ", dropping its "{path}[i]" prefix.
		return m.Groups[1].Value.Split('\n').Where(l => l.Length > 0).Select(l => l.Substring(l.IndexOf(']') + 2)).ToList();
	}

	/// <summary>
	/// Takes the text between "fitness " and the next comma, such as "1 1".
	/// </summary>
	static List<string> Fitnesses(List<string> chromosomes) => chromosomes.Select(c => Regex.Match(c, "fitness ([^,]*),").Groups[1].Value).ToList();

	/// <summary>
	/// Every number in a line, in order; a line gives x0, y0, z0, x1, y1, z1.
	/// </summary>
	static IEnumerable<double[]> Coordinates(IEnumerable<string> lines) =>
		lines.Select(l => Regex.Matches(l, @"-?[\d.]+").Cast<Match>().Select(m => double.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray());

	// The grid's height at x (columns of 50 from x = 150 rising 25 each, as StreetPattern reads them) and a street's slope in degrees.
	static double Slope(double[] c)
	{
		// Column index from x, clamped to 0..5, then height 25 per step: x = 300 gives floor(175 /
		// 50) = 3, height 100, matching the topography point at x 300 (i = 4, z = 25 · 4).
		double Z(double x) => 25 * (Math.Min(5, Math.Max(0, Math.Floor((x - 125) / 50))) + 1);
		// Heights come from Z at both end x values, not from the line's own z, which is 0.
		return Math.Tanh(Math.Abs(Z(c[0]) - Z(c[3])) / Math.Sqrt(Math.Pow(c[3] - c[0], 2) + Math.Pow(c[4] - c[1], 2))) * 180 / Math.PI;
	}

	[Fact]
	public void StreetNetworkGrowsInsideTheBorderAndTheTopographyLimitsTheSlope()
	{
		string def = "component StreetNetworkSynthesisTree\n" + Border + "Seed = 5\n";
		// Nine branches, one per column x = 100 + 50i, each with seven points y = 100..400 at
		// height 25i, so the ground rises only along x.
		string topo = string.Concat(Enumerable.Range(0, 9).Select(i => $"Topography{{{i}}} = " + string.Join("; ", Enumerable.Range(0, 7).Select(j => $"pt({100 + 50 * i},{100 + 50 * j},{25 * i})")) + "\n"));
		var flat = Items(Run(def), 0, "Street Network");
		// The flat run's 36 streets include the seed reversed, and every end lies inside the
		// border.
		Assert.Equal(36, flat.Count);
		Assert.Contains("line(350,250,0 250,250,0)", flat);
		Assert.All(Coordinates(flat), c => Assert.True(c.Where((v, k) => k % 3 == 0).All(x => x >= 100 && x <= 500) && c.Where((v, k) => k % 3 == 1).All(y => y >= 100 && y <= 400)));
		// With MaxSlope left at int.MaxValue the topography changes nothing.
		Assert.Equal(flat, Items(Run(def + topo), 0, "Street Network"));
		// MaxSlope is static, so it is put back to int.MaxValue in finally for later tests.
		ControlParameters.MaxSlope = 20;
		try
		{
			// A north–south seed at x 300, so branches run east and west up the slope.
			def = def.Replace("250,250,0 350,250,0", "300,175,0 300,325,0");
			var along = Coordinates(Items(Run(def), 0, "Street Network")).ToList();
			var steep = Coordinates(Items(Run(def + topo), 0, "Street Network")).ToList();
			// Streets along the border's four sides count as on the border and are exempt from the
			// slope check.
			bool OnBorder(double[] c) => (c[1] == c[4] && (c[1] == 100 || c[1] == 400)) || (c[0] == c[3] && (c[0] == 100 || c[0] == 500));
			Assert.Contains(along, c => !OnBorder(c) && Slope(c) > 20);
			Assert.All(steep.Where(c => !OnBorder(c)), c => Assert.InRange(Slope(c), 0, 20));
			// Under the limit fewer than half as many streets grow, and the seed still survives,
			// reversed.
			Assert.Contains(new double[] { 300, 325, 0, 300, 175, 0 }, steep);
			Assert.True(steep.Count < along.Count / 2);
		}
		finally { ControlParameters.MaxSlope = int.MaxValue; }
	}

	[Fact]
	public void StreetNetworkTakesATopographyWhoseRowsTheBorderCutsShorter()
	{
		// The border's top falls from y 400 to 250, so the rows further right keep fewer points inside it than the first.
		string def = "component StreetNetworkSynthesisTree\nBoundary = polyline(100,100,0 500,100,0 500,250,0 100,400,0 100,100,0)\nStreets = polyline(250,250,0 350,250,0)\nTree Depth = 3\nSeed = 5\n";
		string topo = string.Concat(Enumerable.Range(0, 9).Select(i => $"Topography{{{i}}} = " + string.Join("; ", Enumerable.Range(0, 7).Select(j => $"pt({100 + 50 * i},{100 + 50 * j},{25 * i})")) + "\n"));
		string text = Run(def + topo);
		Assert.DoesNotContain("Error", text);
		// Topography rows cut short by the sloping top still give the flat result, as no slope
		// limit is set.
		Assert.Equal(Items(Run(def), 0, "Street Network"), Items(text, 0, "Street Network"));
	}

	[Fact]
	public void ChromosomeStreetNetworkGrowsFromTheSeedStreet()
	{
		string text = Run(Chromosome + "component C_ChromosomeMapper\nChromosome = <C_ChromosomeStreetNetwork.Chromosome>\n");
		Assert.StartsWith("ChromosomeNetworkMulti id", Items(text, 0, "Chromosome").Single());
		var streets = Items(text, 1, "Phenotype");
		// Each end of the seed street is a root that grows three streets besides the seed (the seed may be split
		// where a street branches off it).
		var lines = Coordinates(streets).ToList();
		Assert.All(new[] { 250.0, 350 }, x => Assert.Equal(4, lines.Count(c => (c[0] == x && c[1] == 250) || (c[3] == x && c[4] == 250))));
	}

	[Fact]
	public void FactoryMakesReplicasWithTheirOwnIds()
	{
		// An item's first comma-separated field is its id, so four distinct fields mean four ids.
		var replicas = Items(Run(Factory), 1, "Chromosomes");
		Assert.Equal(4, replicas.Count);
		Assert.Equal(4, replicas.Select(r => r.Split(',')[0]).Distinct().Count());
	}

	[Fact]
	public void InfoSetsAndReportsFitnessIdAndAge()
	{
		// The first Info sets two fitness values; the second has no Chromosome input and warns.
		string text = Run(Chromosome + "component C_ChromosomeInfo\nChromosome = <C_ChromosomeStreetNetwork.Chromosome>\nFitness = 3; 1\ncomponent C_ChromosomeInfo\nFitness = 1\n");
		string id = Regex.Match(Items(text, 0, "Chromosome")[0], @"id (\d+)").Groups[1].Value;
		Assert.Equal(new[] { "3", "1" }, Items(text, 1, "Fitness"));
		Assert.Equal(id, Items(text, 1, "ID").Single());
		Assert.True(int.Parse(Items(text, 1, "Last ID").Single()) > int.Parse(id));
		Assert.Equal("0", Items(text, 1, "Age").Single());
		Assert.Contains("Warning: Input parameter C failed to collect data", text);
	}

	[Fact]
	public void MapperReplaysTheSameStreets()
	{
		string map = "component C_ChromosomeMapper\nChromosome = <C_ChromosomeStreetNetwork.Chromosome>\n";
		// Two mappers on one chromosome must give identical streets.
		string text = Run(Chromosome + map + map);
		var first = Items(text, 1, "Phenotype");
		Assert.Equal(first, Items(text, 2, "Phenotype"));
		Assert.Contains(first, l => l.StartsWith("line(100,100,0") || l.EndsWith(" 100,100,0)"));
	}

	[Fact]
	public void OffspringGeneratorFillsLambda()
	{
		string text = Run(Factory + "component C_OffspringGenerator\nPopulation = <C_ChromosomeFactory.Chromosomes>\nLambda = 6\nCrossover = 0.5\nMutation = 0.25\nRandom = 0.25\n");
		var parents = Items(text, 1, "Chromosomes");
		var offspring = Items(text, 2, "Offspring");
		Assert.Equal(6, offspring.Count);
		// Compared as printed text, no offspring equals a parent, ids included.
		Assert.Empty(offspring.Intersect(parents));
	}

	[Fact]
	public void SelectionKeepsTheFirstFrontWithEqualFitnessContinuesStartsAnewAndRefusesAnotherDimension()
	{
		// (1,1) twice: both individuals go to the selector, so the first front is (1,1) (1,1) (3,0.5) (0.5,3) and (2,2) is left.
		string fitness = "Fitness{0} = 1; 1\nFitness{1} = 2; 2\nFitness{2} = 1; 1\nFitness{3} = 3; 0.5\nFitness{4} = 0.5; 3\nMu = 4\nLambda = 5\n";
		// Printed components: 0 street network, 1 factory of five, 2 first selection, 3 offspring,
		// 4 the first selection run again with Continue and the children's fitness, 5 a fresh
		// selection with Mu 2, 6 one whose fitness lines each gain a third value 1.
		string text = Run(Factory.Replace("Replicas = 4", "Replicas = 5") + "component C_Selection\nPopulation = <C_ChromosomeFactory.Chromosomes>\n" + fitness + "Selector = 5\n"
			+ "component C_OffspringGenerator\nPopulation = <C_Selection.Selected>\nLambda = 5\nCrossover = 0.5\nMutation = 0.25\nRandom = 0.25\n"
			+ "again C_Selection\nPopulation = <C_OffspringGenerator.Offspring>\nFitness{0} = 0.8; 0.8\nFitness{1} = 0.8; 0.8\nFitness{2} = 5; 5\nFitness{3} = 4; 0.4\nFitness{4} = 2; 2\nContinue = 1\n"
			+ "component C_Selection\nPopulation = <C_OffspringGenerator.Offspring>\nFitness{0} = 2; 3\nFitness{1} = 1; 1\nFitness{2} = 5; 5\nFitness{3} = 1; 2\nFitness{4} = 5; 5\nMu = 2\nLambda = 5\nSelector = 2\n"
			+ "component C_Selection\nPopulation = <C_ChromosomeFactory.Chromosomes>\n" + Regex.Replace(fitness, "(Fitness.*)", "$1; 1") + "Selector = 2\n");
		Assert.Equal(new[] { "3 0.5", "0.5 3", "1 1", "1 1" }, Fitnesses(Items(text, 2, "Selected")));
		Assert.Equal(new[] { "1 1", "1 1", "3 0.5", "0.5 3" }, Fitnesses(Items(text, 2, "Archive")));
		// With no size the non-dominated set is not thinned: both equal solutions stay.
		Assert.Equal(new[] { "1 1", "1 1", "3 0.5", "0.5 3" }, Fitnesses(Items(text, 2, "Non-dominated")));
		Assert.Equal(new[] { "3 0.5", "0.5 3" }, Fitnesses(Items(text, 2, "Extremes")));
		Assert.Equal(5, Items(text, 2, "All Chromosomes").Count);
		// Continued with the children: the archive keeps the first front's survivors and both equal children.
		Assert.Equal(new[] { "3 0.5", "0.5 3", "0.8 0.8", "0.8 0.8", "4 0.4" }, Fitnesses(Items(text, 4, "Archive")));
		// Ten chromosomes: the five first ones and the five children.
		Assert.Equal(10, Items(text, 4, "All Chromosomes").Count);
		// A selector started anew keeps nothing of the first archive.
		Assert.Equal(new[] { "1 1", "1 2" }, Fitnesses(Items(text, 5, "Selected")));
		Assert.Equal(new[] { "1 1" }, Fitnesses(Items(text, 5, "Archive")));
		// The refused selector never started: ending it on Dispose must not throw.
		Assert.Contains("Error: Solution exception:PISA does not allow variable dimension size between epochs", text);
	}

	[Fact]
	public void SelectionUnderACommaCultureKeepsTheFirstFront()
	{
		// (0.5,3) and (3,0.5) must reach the selector as such, not as (5,3) and (3,5), which (1,1) dominates.
		var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			// Fitness text is read under de-DE here; an archive of three shows (0.5,3) and (3,0.5)
			// stayed non-dominated beside (1,1).
			string text = Run(Factory + "component C_Selection\nPopulation = <C_ChromosomeFactory.Chromosomes>\nFitness{0} = 1; 1\nFitness{1} = 0.5; 3\nFitness{2} = 3; 0.5\nFitness{3} = 2; 2\nMu = 2\nLambda = 4\nSelector = 5\n");
			Assert.Equal(3, Items(text, 2, "Archive").Count);
		}
		finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
	}

	[Fact]
	public void BuildingChromosomeGeneratesMutatesCrossesAndMaps()
	{
		GH_Curve Rect(double x0, double x1) => new GH_Curve(new PolylineCurve(new[] { new Point3d(x0, 0, 0), new Point3d(x1, 0, 0), new Point3d(x1, 40, 0), new Point3d(x0, 40, 0), new Point3d(x0, 0, 0) }));
		var blocks = new List<GH_Curve> { Rect(0, 60) };
		var parcels = new List<GH_Curve> { Rect(0, 30), Rect(30, 60) };
		// Same block, parcels and parameters for every chromosome; only the seed differs.
		ChromosomeBuildingMulti Make(int seed) => new ChromosomeBuildingMulti(blocks, parcels, new List<GH_Curve>(), new GH_Number(3.2), new GH_Number(12), new GH_Number(8), new GH_Number(15), new GH_Number(10), new GH_Number(25), 2, seed);
		var a = Make(1);
		Assert.Equal(new[] { 2 }, a.NrOfParcels);
		// Genes of the second parcel sit in branch {0;1;0}; the first parcel's in {0;0;0}.
		var genes = a.DataTree.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0, 1, 0)).Cast<GH_Number>().Select(n => n.Value).ToList();
		Assert.Equal(5, genes.Count);
		Assert.InRange(genes[0], 0, 2);
		Assert.Equal(0.5, genes[1]);
		Assert.InRange(genes[4], 3.2, 12);
		// The parcels' buildings come out as two breps, which the phenotype casts to curves: null curves (the slip is left as it is).
		Assert.Equal(2, a.MapToPhenotype().DataCount);
		var b = Make(2);
		// Every gene value of both chromosomes' two parcels, sorted.
		List<double> All() => new[] { a, b }.SelectMany(c => Enumerable.Range(0, 2).SelectMany(j => c.DataTree.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0, j, 0)).Cast<GH_Number>().Select(n => n.Value))).OrderBy(v => v).ToList();
		var before = All();
		a.Crossover(b);
		// Crossover only swaps values between a and b, so the sorted pool of both is unchanged.
		Assert.Equal(before, All());
		// After Mutate(1) each parcel's genes stay in range: gene 0 one of 0, 1, 2, gene 2 within
		// 0..1, gene 4 within 0..12.
		a.Mutate(1);
		for (int j = 0; j < 2; j++)
		{
			var g = a.DataTree.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0, j, 0)).Cast<GH_Number>().Select(n => n.Value).ToList();
			Assert.Contains(g[0], new[] { 0.0, 1, 2 });
			Assert.InRange(g[2], 0, 1);
			Assert.InRange(g[4], 0, 12);
		}
		Assert.Equal(2, a.MapToPhenotype().DataCount);
	}
}
