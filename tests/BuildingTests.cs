using Host;
using Xunit;

// Polygon, decomposer, grid, buildable-area and building components, run as the host runs a definition.
public class BuildingTests
{
	static string Run(params string[] lines) => GrasshopperHost.Run(typeof(Utils.PolygonComponent).Assembly, string.Join("\n", lines));
	static string Rect(int x0, int y0, int x1, int y1) => $"polyline({x0},{y0},0 {x1},{y0},0 {x1},{y1},0 {x0},{y1},0 {x0},{y0},0)";
	static readonly string Block = "Blocks = " + Rect(0, 0, 60, 40);
	static readonly string SixPlots = "Plots = " + string.Join("; ", Rect(0, 0, 20, 20), Rect(20, 0, 40, 20), Rect(40, 0, 60, 20), Rect(0, 20, 20, 40), Rect(20, 20, 40, 40), Rect(40, 20, 60, 40));

	[Fact]
	public void PolygonFacesCarryTheValuesOfTheirEdges()
	{
		string o = Run("component PolygonComponent",
			"Lines = line(0,0,0 10,0,0); line(10,0,0 20,0,0); line(20,0,0 20,10,0); line(20,10,0 10,10,0); line(10,10,0 0,10,0); line(0,10,0 0,0,0); line(10,0,0 10,10,0)",
			"Values = 1; 2; 3; 4; 5; 6; 7");
		Assert.Contains("{0}[0] polyline(0,0,0 10,0,0 10,10,0 0,10,0 0,0,0)", o);
		Assert.Contains("{0}[1] polyline(10,0,0 20,0,0 20,10,0 10,10,0 10,0,0)", o);
		Assert.Contains("{0}[0] 1\n  {0}[1] 7\n  {0}[2] 5\n  {0}[3] 6\n  {1}[0] 2\n  {1}[1] 3\n  {1}[2] 4\n  {1}[3] 7", o.Replace("\r", ""));
	}

	[Fact]
	public void DecomposerSplitsAnLShapeIntoTwoConvexPieces()
	{
		string o = Run("component PolygonDecomposer", "Points = pt(0,0,0); pt(20,0,0); pt(20,10,0); pt(10,10,0); pt(10,20,0); pt(0,20,0); pt(0,0,0)");
		Assert.Contains("{0}[0] polyline(0,0,0 20,0,0 20,10,0 10,10,0 0,0,0)", o);
		Assert.Contains("{0}[1] polyline(0,20,0 0,0,0 10,10,0 10,20,0 0,20,0)", o);
	}

	// Values follow the raw input order although the polyline is skipped, and lines split at crossings keep theirs.
	[Fact]
	public void PolygonValuesFollowTheInputOrderAndReachSplitLines()
	{
		string o = Run("component PolygonComponent",
			"Lines = polyline(0,0,0 1,0,0); line(0,0,0 10,0,0); line(10,0,0 10,10,0); line(10,10,0 0,10,0); line(0,10,0 0,0,0); line(5,0,0 5,10,0)",
			"Values = 9; 1; 2; 3; 4; 5");
		Assert.Contains("{0}[0] 1\n  {0}[1] 5\n  {0}[2] 3\n  {0}[3] 4\n  {1}[0] 1\n  {1}[1] 2\n  {1}[2] 3\n  {1}[3] 5\n", o.Replace("\r", ""));
	}

	[Fact]
	public void DecomposerKeepsATriangle()
	{
		string o = Run("component PolygonDecomposer", "Points = pt(0,0,0); pt(10,0,0); pt(0,10,0); pt(0,0,0)");
		Assert.Contains("{0}[0] polyline(0,0,0 10,0,0 0,10,0 0,0,0)", o);
	}

	[Fact]
	public void GridKeepsTheCellsTheStreetsTouchAndWantsStreets()
	{
		string o = Run("component AnalysisGridComponent", "Streets = line(0,0,0 30,0,0); line(0,0,0 0,30,0)", "Grid Size = 10", "Start Point = pt(5,5,0)",
			"component AnalysisGridComponent", "Start Point = pt(5,5,0)");
		Assert.Contains("{0}[0] pt(5,25,0)\n  {0}[1] pt(5,15,0)\n  {0}[2] pt(5,5,0)\n  {0}[3] pt(15,5,0)\n  {0}[4] pt(25,5,0)\n", o.Replace("\r", ""));
		Assert.Contains("{0}[4] Rectangle3d Rectangle 10 x 10 at 20,0,0", o);
		Assert.Contains("Warning: Input parameter S failed to collect data", o);
	}

	// Corner plots front two streets: road setback on both, side setback on the others. Middle plots front one
	// street: the opposite edge takes the back setback. The buildings on these areas reach the FAR.
	[Fact]
	public void BuildableAreasSetEdgesApartAndBuildingsOnThemReachTheFar()
	{
		string o = Run("component BuildableAreaComponent", Block, SixPlots, "Road Setback = 5", "Side Setback = 2", "Back Setback = 4",
			"component BuildingGenerationComponent", "Areas = <BuildableAreaComponent.Buildable Area>", Block, SixPlots, "Depth = 8", "Length = 12", "FAR = 1.2");
		Assert.Contains("{0}[0] polyline(5,5,0 18,5,0 18,18,0 5,18,0 5,5,0)", o);
		Assert.Contains("{0}[1] polyline(22,5,0 38,5,0 38,16,0 22,16,0 22,5,0)", o);
		Assert.Contains("{0}[4] polyline(22,24,0 38,24,0 38,35,0 22,35,0 22,24,0)", o);
		Assert.Contains("{1}[0] polyline(36,13,0 24,13,0 24,5,0 36,5,0 36,13,0)", o);
		Assert.Contains("{5}[0] polyline(55,34.5,0 47,34.5,0 47,22.5,0 55,22.5,0 55,34.5,0)", o);
		Assert.Contains("Floors (N):\n  {0}[0] 5", o.Replace("\r", ""));
		Assert.Contains("Height (H):\n  {0}[0] 16", o.Replace("\r", ""));
		Assert.Contains("FAR (FAR):\n  {0}[0] 1.2", o.Replace("\r", ""));
		Assert.Contains("{0}[5] 480", o);
	}

	// A plot only in the second block, its street edge in two pieces: it pairs with that block, and the edge
	// opposite its street takes the back setback.
	[Fact]
	public void BuildableAreaOfAPlotInTheSecondBlockTakesTheBackSetbackOppositeItsStreet()
	{
		string o = Run("component BuildableAreaComponent", "Blocks = " + Rect(0, 0, 60, 40) + "; " + Rect(100, 0, 160, 40),
			"Plots = polyline(120,0,0 130,0,0 140,0,0 140,20,0 120,20,0 120,0,0)", "Road Setback = 5", "Side Setback = 2", "Back Setback = 4");
		Assert.Contains("{1}[0] polyline(122,5,0 130,5,0 130,5,0 138,5,0 138,16,0 122,16,0 122,5,0)", o);
	}

	// Type 0 a default building on the longest street edge, 1 a row across the plot, 2 a perimeter block.
	[Theory]
	[InlineData(0, "polyline(8,26,0 0,26,0 0,14,0 8,14,0 8,26,0)", 16, 1536)]
	[InlineData(1, "polyline(40,0,0 40,8,0 20,8,0 20,0,0 40,0,0)", 10, 1600)]
	[InlineData(2, "polyline(60,40,0 40,40,0 40,32,0 52,32,0 52,8,0 40,8,0 40,0,0 60,0,0 60,40,0)", 3, 1536)]
	public void EachBuildingKind(int type, string footprint, int floors, int gfa)
	{
		string o = Run("component BuildingGenerationComponent", Block, "Plots = " + string.Join("; ", Rect(0, 0, 20, 40), Rect(20, 0, 40, 40), Rect(40, 0, 60, 40)),
			"Type = " + type, "Depth = 8", "Length = 12", "FAR = 2").Replace("\r", "");
		Assert.Contains($"{{{type}}}[0] {footprint}", o);
		Assert.Contains($"{{{type}}}[0] {floors}\n", o);
		Assert.Contains($"{{0}}[{type}] {gfa}\n", o);
	}

	// The middle plot of a 3 x 3 block has no street edge: a perimeter block falls back to the whole plot in the
	// plot's own branch, and a single building, which needs a street edge for its direction, is left out.
	[Fact]
	public void AnInteriorPlotKeepsItsBranch()
	{
		string definition = string.Join("\n", "component BuildingGenerationComponent", "Blocks = " + Rect(0, 0, 60, 60),
			"Plots = " + string.Join("; ", Rect(0, 0, 20, 20), Rect(20, 20, 40, 40), Rect(40, 40, 60, 60)), "Depth = 8", "Length = 12", "FAR = 2", "Type = ");
		string o = Run(definition + "2").Replace("\r", "");
		Assert.Contains("{1}[0] polyline(20,20,0 40,20,0 40,40,0 20,40,0 20,20,0)", o);
		Assert.Contains("Floors (N):\n  {0}[0] 3\n  {1}[0] 2\n", o);
		Assert.Contains("{1}[0] null", Run(definition + "0"));
	}

	// The area of the first plot has one edge along each of three of its street edges; the second plot has no area.
	[Fact]
	public void AreasPairWithTheirPlotsAndKeepSingleMatchingStreetEdges()
	{
		string o = Run("component BuildingGenerationComponent", "Blocks = " + Rect(0, 0, 20, 40) + "; " + Rect(100, 0, 120, 40),
			"Plots = " + Rect(0, 0, 20, 40) + "; " + Rect(100, 0, 120, 40), "Areas = polyline(2,5,0 18,5,0 18,30,0 10,35,0 2,30,0 2,5,0)",
			"Depth = 8", "Length = 12", "FAR = 1");
		Assert.Contains("{0}[0] polyline(18,23.5,0 10,23.5,0 10,11.5,0 18,11.5,0 18,23.5,0)", o);
		Assert.Contains("{1}[0] null", o);
	}
}
