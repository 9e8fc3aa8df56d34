/*
 * Turns street blocks, the plots inside them and optional buildable areas into building
 * footprints, as a Grasshopper component. For each area it also gives a floor count, building
 * height, resulting floor area ratio and gross floor area. SolveInstance hands control to
 * CreateBuildings, which groups plots under the block containing them, records each plot's edges
 * that lie on the block outline, and reshapes every per-area input tree to the resulting area tree
 * so items match by branch and index. Each area is then shaped by its integer type: 1 gives a row
 * strip, 2 a perimeter block carved along the street edges, and any other value one clipped
 * rectangle. CalculateNoOfFloors derives the figures from the footprints, and parameter labels
 * come from an XML metadata record read by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using SharedResources;
using System.Windows.Forms;
using Rhino;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using SharedResources.Properties;

namespace BuildingGeneration
{
    /// <summary>
    /// Grasshopper component class; its inputs, outputs and solve logic live here together with the
    /// geometry and tree-matching helpers they call, and Grasshopper identifies it by
    /// ComponentGuid.
    /// </summary>
    public class BuildingGenerationComponent : GH_Component
    {
        /// <summary>
        /// Metadata record from SharedUtils.getXML; its name, nickname, description, category and
        /// subCategory elements label the component, and its ordered input and output elements
        /// label the parameters. Each registration method reassigns it.
        /// </summary>
        public XElement meta;
        /// <summary>
        /// Passes empty labels to the base and overwrites them from meta afterwards; if any of the
        /// five elements is missing, Element returns null and reading .Value throws, so the
        /// component cannot be created.
        /// </summary>
        public BuildingGenerationComponent()
            : base("", "", "", "", "")
        {
            // Subscribes SharedUtils.resolve to AssemblyResolve, which .NET raises when it cannot
            // locate an assembly, before the metadata is read through SharedUtils.
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            this.meta = SharedUtils.getXML("UrbanSynthesis", "BuildingGeneration");
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value;
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Registers ten tree-access inputs labelled by the input elements in document order, so
        /// inputs[n] must describe parameter n. CreateBuildings reads them by the same indices: 0–2
        /// curves (buildable areas, blocks, plots), 3 depth and 4 length (defaults 15 and 25), 5
        /// integer type (default 0), 6 location points, 7 orientation in radians, 8 floor area
        /// ratio (default 0) and 9 floor height (default 3.2).
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // meta is loaded again rather than taken from the constructor, which keeps
            // registration independent of the constructor body; in C# that body runs only after
            // the base constructor has finished.
            meta = SharedUtils.getXML("UrbanSynthesis", "BuildingGeneration");
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();
            pManager.AddCurveParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddCurveParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddCurveParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.tree, 15);
            pManager.AddNumberParameter((string)inputs[4].Attribute("name"), (string)inputs[4].Attribute("nickname"), (string)inputs[4].Attribute("description"), GH_ParamAccess.tree, 25);
            pManager.AddIntegerParameter((string)inputs[5].Attribute("name"), (string)inputs[5].Attribute("nickname"), (string)inputs[5].Attribute("description"), GH_ParamAccess.tree, 0);
            pManager.AddPointParameter((string)inputs[6].Attribute("name"), (string)inputs[6].Attribute("nickname"), (string)inputs[6].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)inputs[7].Attribute("name"), (string)inputs[7].Attribute("nickname"), (string)inputs[7].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)inputs[8].Attribute("name"), (string)inputs[8].Attribute("nickname"), (string)inputs[8].Attribute("description"), GH_ParamAccess.tree, 0);
            pManager.AddNumberParameter((string)inputs[9].Attribute("name"), (string)inputs[9].Attribute("nickname"), (string)inputs[9].Attribute("description"), GH_ParamAccess.tree, 3.2);
            // Marking every input optional means Grasshopper requires none of them to be
            // connected; depth, length, type, floor area ratio and floor height then fall back to
            // the defaults above, while areas, blocks, plots, location and orientation have none.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
        }
        /// <summary>
        /// Five outputs, labelled by the output elements in document order: 0 footprint curves, 1
        /// floor counts, 2 building heights, 3 resulting floor area ratio, 4 gross floor area.
        /// CreateBuildings fills them with SetDataTree indices 0–4 in exactly this order, so the
        /// XML order and those indices must change together.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "BuildingGeneration");
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();
            pManager.AddCurveParameter((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddIntegerParameter((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)outputs[2].Attribute("name"), (string)outputs[2].Attribute("nickname"), (string)outputs[2].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)outputs[3].Attribute("name"), (string)outputs[3].Attribute("nickname"), (string)outputs[3].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)outputs[4].Attribute("name"), (string)outputs[4].Attribute("nickname"), (string)outputs[4].Attribute("description"), GH_ParamAccess.tree);
        }

        /// <summary>
        /// All work is delegated to CreateBuildings, which reads and writes through the same DA.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CreateBuildings(DA);
        }

        /// <summary>
        /// Reads all ten trees, builds the area tree and its street-edge indices, aligns every
        /// per-area input to that tree, and creates one footprint branch per area according to its
        /// type. It then computes floor figures and sets the five outputs. With the areas input
        /// empty the plots themselves are built on; otherwise each plot is replaced by the
        /// buildable area whose centre lies in it.
        /// </summary>
        private void CreateBuildings(IGH_DataAccess DA)
        {
            // Fallbacks for an empty floor-height or floor-area-ratio tree, equal to the
            // registered defaults 3.2 and 0.
            double floorHeight = 3.2;
            double defFar = 0;
            GH_Structure<GH_Curve> ghBlocks = new GH_Structure<GH_Curve>();
            List<int[]> indices = new List<int[]>();
            GH_Structure<GH_Integer> ghNoOfFloors = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Number> ghNFAR = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> ghGFA = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> ghBHeight = new GH_Structure<GH_Number>();
            GH_Structure<GH_Curve> areas = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> _blocks = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> plots = new GH_Structure<GH_Curve>();
            List<int[]> areaIndices = new List<int[]>();
            GH_Structure<GH_Number> _depth = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _length = new GH_Structure<GH_Number>();
            GH_Structure<GH_Integer> _type = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Point> _location = new GH_Structure<GH_Point>();
            GH_Structure<GH_Number> _orientation = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _far = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _fHeight = new GH_Structure<GH_Number>();
            List<Line> segments = new List<Line>();
            // Never reassigned, so every call below passes true: the orientation overloads then
            // treat orientation as an absolute rotation about world Z, not one added to the street
            // edge's angle.
            bool reference = true;
            // If any input tree cannot be read, the solve ends here with no outputs set.
            if (!DA.GetDataTree(0, out areas)) return;
            if (!DA.GetDataTree(1, out _blocks)) return;
            if (!DA.GetDataTree(2, out plots)) return;
            if (!DA.GetDataTree(3, out _depth)) return;
            if (!DA.GetDataTree(4, out _length)) return;
            if (!DA.GetDataTree(5, out _type)) return;
            if (!DA.GetDataTree(6, out _location)) return;
            if (!DA.GetDataTree(7, out _orientation)) return;
            if (!DA.GetDataTree(8, out _far)) return;
            if (!DA.GetDataTree(9, out _fHeight)) return;

            GH_Structure<GH_Curve> nBlocks = new GH_Structure<GH_Curve>();
            // The result groups plots by the block that contains them, and indices receives the
            // street-facing edge indices of each plot.
            nBlocks = BuildTreeStructure(_blocks.FlattenData(), plots.FlattenData(), out indices, out _);
            // With no buildable areas the grouped plots become the areas and keep their indices.
            // Otherwise ReBuildTreeStructure puts into each plot's slot the area whose centre lies
            // in that plot, or an empty curve, and CheckIndices maps each plot's street edges onto
            // that area's edges.
            if (areas.IsEmpty) { areas = nBlocks; areaIndices = indices; }
            else { areas = ReBuildTreeStructure(nBlocks, areas); areaIndices = CheckIndices(nBlocks, areas, indices); }

            GH_Structure<GH_Integer> nType = new GH_Structure<GH_Integer>();
            // Types are spread to one value per area by the rules in CheckIntegerTreeStructure;
            // for example a single type 1 reaches every area, and an empty type tree gives every
            // area type 0.
            CheckIntegerTreeStructure(areas, _type, out nType);

            GH_Structure<GH_Number> nDepth = new GH_Structure<GH_Number>();
            // Depth and length follow the same rule, so an unconnected input's registered default,
            // 15 or 25, reaches every area.
            CheckNumberTreeStructure(areas, _depth, out nDepth);

            GH_Structure<GH_Number> nLength = new GH_Structure<GH_Number>();
            CheckNumberTreeStructure(areas, _length, out nLength);

            GH_Structure<GH_Number> nOrientation = new GH_Structure<GH_Number>();
            // An empty orientation tree is kept empty rather than reshaped, so the PathCount
            // checks in the loop fail and the overloads without orientation are chosen.
            if (!_orientation.IsEmpty) { CheckNumberTreeStructure(areas, _orientation, out nOrientation); } else { nOrientation = _orientation; }

            GH_Structure<GH_Point> nLocation = new GH_Structure<GH_Point>();
            // Once any location is supplied, CheckPointTreeStructure gives every area a point: the
            // first supplied point inside it, or else the area polyline's centre, which then
            // replaces the street-edge midpoint as the placement point.
            if (!_location.IsEmpty) { CheckPointTreeStructure(areas, _location, out nLocation); } else { nLocation = _location; }

            GH_Structure<GH_Number> nFar = new GH_Structure<GH_Number>();
            // An empty floor-area-ratio tree becomes a one-item tree holding defFar, which the
            // cyclic rule spreads to every area.
            if (!_far.IsEmpty) { CheckNumberTreeStructure(areas, _far, out nFar); } else { GH_Structure<GH_Number> tempFar = new GH_Structure<GH_Number>(); GH_Number farValue = new GH_Number(defFar); tempFar.Append(farValue); CheckNumberTreeStructure(areas, tempFar, out nFar); }

            GH_Structure<GH_Number> nFloorHeight = new GH_Structure<GH_Number>();
            // Same fallback for floor height: one item holding floorHeight is spread to every
            // area.
            if (!_fHeight.IsEmpty) { CheckNumberTreeStructure(areas, _fHeight, out nFloorHeight); } else { GH_Structure<GH_Number> tempHeight = new GH_Structure<GH_Number>(); GH_Number heightValue = new GH_Number(floorHeight); tempHeight.Append(heightValue); CheckNumberTreeStructure(areas, tempHeight, out nFloorHeight); }

            // c counts areas across all branches: it indexes areaIndices and names the output
            // branch {c}, and each area appends at least one item there, so footprint branches
            // line up with areas in flattened order. Branch i is read through GH_Path(i), which
            // expects the area tree's paths to be {0}, {1}, … in order.
            int c = 0;
            for (int i = 0; i < areas.PathCount; i++)
            {
                GH_Path p0 = new GH_Path(i);
                for (int j = 0; j < areas.get_Branch(i).Count; j++)
                {
                    GH_Path p = new GH_Path(c);
                    // areaIndices must hold one entry per area in this flattened order; a null
                    // entry, as CheckIndices writes for invalid pairs, sends the area to the null
                    // footprint below.
                    int[] blIndex = areaIndices[c];

                    // An area gets a footprint only if it has a street-edge index array and a
                    // valid curve, and, unless it is a perimeter block (type 2), a street edge to
                    // set its direction. Otherwise a null is appended, so the output keeps one
                    // branch per area and stays aligned with the floor calculation.
                    if (blIndex != null && (blIndex.Length > 0 || nType.get_DataItem(p0, j).Value == 2) && areas.get_DataItem(p0, j) != null && areas.get_DataItem(p0, j).IsValid)
                    {
                        // pt is the midpoint of the longest street edge and is the placement point
                        // when no location applies. An empty index array, which only a type 2 area
                        // can reach here, yields Line.Unset, and the type 2 branch never reads
                        // seg.
                        Line seg = FindLongestSegment(areas.get_DataItem(p0, j), blIndex);
                        segments.Add(seg);
                        GH_Line segment = new GH_Line(seg);
                        GH_Point pt = new GH_Point(seg.PointAt(0.5));

                        // Shape selector: 1 row strip, 2 perimeter block, any other value,
                        // including the default 0, a single building.
                        int _bl = nType.get_DataItem(p0, j).Value;

                        // Row strips: orientation and a valid location choose among the overloads;
                        // without a location the strip is centred on the edge midpoint, which lies
                        // on the edge and so triggers the half-depth offset.
                        if (_bl == 1)
                        {

                            // Orientation applies only when its reshaped tree has branch i and
                            // item j; a location must additionally be valid.
                            if (nOrientation.PathCount > i && nOrientation.get_Branch(i).Count > j)
                            {
                                if (nLocation.PathCount > i && nLocation.get_Branch(i).Count > j && nLocation.get_DataItem(p0, j).IsValid)
                                {
                                    GH_Curve footPrint1 = CalculateRow(areas.get_DataItem(p0, j), nOrientation.get_DataItem(p0, j), nLocation.get_DataItem(p0, j), segment, nDepth.get_DataItem(p0, j), nLength.get_DataItem(p0, j), reference);
                                    ghBlocks.Append(footPrint1, p);
                                }
                                else
                                {
                                    GH_Curve footPrint = CalculateRow(areas.get_DataItem(p0, j), nOrientation.get_DataItem(p0, j), pt, segment, nDepth.get_DataItem(p0, j), nLength.get_DataItem(p0, j), reference);
                                    ghBlocks.Append(footPrint, p);
                                }
                            }
                            else if (nLocation.PathCount > i && nLocation.get_Branch(i).Count > j && nLocation.get_DataItem(p0, j).IsValid)
                            {
                                // Location without orientation: the strip keeps the street edge's
                                // direction.
                                GH_Curve footPrint = CalculateRow(areas.get_DataItem(p0, j), nLocation.get_DataItem(p0, j), segment, nDepth.get_DataItem(p0, j), nLength.get_DataItem(p0, j));
                                ghBlocks.Append(footPrint, p);
                            }
                            else
                            {
                                GH_Curve footPrint = CalculateRow(areas.get_DataItem(p0, j), pt, segment, nDepth.get_DataItem(p0, j), nLength.get_DataItem(p0, j));
                                ghBlocks.Append(footPrint, p);
                            }
                        }
                        else if (_bl == 2)
                        {
                            // CreateBlocks carves strips of the given depth along the street
                            // edges, and each strip is appended to this area's branch, so one area
                            // may own several footprints; when it yields no curve the whole area
                            // becomes the footprint.
                            List<GH_Curve> footPrint = CreateBlocks(areas.get_DataItem(p0, j), blIndex, nDepth.get_DataItem(p0, j));
                            if (footPrint.Count > 0)
                            {
                                for (int k = 0; k < footPrint.Count; k++)
                                {
                                    ghBlocks.Append(footPrint[k], p);
                                }
                            }
                            else ghBlocks.Append(areas.get_DataItem(p0, j), p);
                        }
                        else
                        {
                            // Single buildings follow the same overload choice as rows; their
                            // rectangle keeps its length instead of being stretched across the
                            // area.
                            if (nOrientation.PathCount > i && nOrientation.get_Branch(i).Count > j)
                            {
                                if (nLocation.PathCount > i && nLocation.get_Branch(i).Count > j && nLocation.get_DataItem(p0, j).IsValid)
                                {
                                    GH_Curve footPrint1 = CalculateDefaultBuilding(areas.get_DataItem(p0, j), nOrientation.get_DataItem(p0, j), nLocation.get_DataItem(p0, j), segment, nDepth.get_DataItem(p0, j), nLength.get_DataItem(p0, j), reference);
                                    ghBlocks.Append(footPrint1, p);

                                }
                                else
                                {
                                    GH_Curve footPrint = CalculateDefaultBuilding(areas.get_DataItem(p0, j), nOrientation.get_DataItem(p0, j), pt, segment, nDepth.get_DataItem(p0, j), nLength.get_DataItem(p0, j), reference);
                                    ghBlocks.Append(footPrint, p);
                                }
                            }
                            else if (nLocation.PathCount > i && nLocation.get_Branch(i).Count > j && nLocation.get_DataItem(p0, j).IsValid)
                            {
                                GH_Curve footPrint = CalculateDefaultBuilding(areas.get_DataItem(p0, j), nLocation.get_DataItem(p0, j), segment, nDepth.get_DataItem(p0, j), nLength.get_DataItem(p0, j), reference);
                                ghBlocks.Append(footPrint, p);
                            }
                            else
                            {
                                GH_Curve footPrint = CalculateDefaultBuilding(areas.get_DataItem(p0, j), pt, segment, nDepth.get_DataItem(p0, j), nLength.get_DataItem(p0, j), reference);
                                ghBlocks.Append(footPrint, p);
                            }
                        }
                    }
                    else
                    {
                        ghBlocks.Append(null, p);
                    }
                    c++;
                }
            }

            // Floors are computed against nBlocks, the plots grouped by block, not against the
            // possibly replaced areas, so the floor area ratio refers to plot area while footprint
            // areas come from ghBlocks.
            ghNoOfFloors = CalculateNoOfFloors(nBlocks, ghBlocks, nFar, nFloorHeight, out ghNFAR, out ghGFA, out ghBHeight);

            DA.SetDataTree(0, ghBlocks);
            DA.SetDataTree(1, ghNoOfFloors);
            DA.SetDataTree(2, ghBHeight);
            DA.SetDataTree(3, ghNFAR);
            DA.SetDataTree(4, ghGFA);
        }

        /// <summary>
        /// Places one length × depth rectangle at the location, parallel to the street edge, and
        /// clips it to the area. Example: edge (0,0)→(10,0), location (5,0), length 25, depth 15:
        /// the rectangle spans x −7.5..17.5 and y −7.5..7.5, and because the location is on the
        /// edge it moves 7.5 toward +Y, spanning y 0..15 before clipping.
        /// </summary>
        private GH_Curve CalculateDefaultBuilding(GH_Curve _area, GH_Point _location, GH_Line _segment, GH_Number _depth, GH_Number _length, bool reference)
        {
            Point3d[] rotatedPoints = new Point3d[5];
            Line seg = _segment.Value;
            Curve area = _area.Value;
            Point3d loc = _location.Value;
            double dep = Math.Abs(_depth.Value);
            double len = Math.Abs(_length.Value);

            // Angle of the To→From vector; turning a rectangle centred on its pivot by this angle
            // or by the From→To angle, π apart, gives the same shape, so either lays the length
            // along the edge.
            double angle = Math.Atan2(seg.From.Y - seg.To.Y, seg.From.X - seg.To.X);
            double offsetDist = 0.0;
            Vector3d up = new Vector3d(0, 0, 1);
            // ConstructNormal with world Z returns the edge tangent crossed with Z, a unit vector
            // to the right of From→To; it is negated below, so the footprint moves to the left.
            Vector3d normal = ConstructNormal(seg, up);

            // Corners run top-left, top-right, bottom-right, bottom-left and repeat the first, so
            // segments 0 and 2 are the two length-wide sides.
            rotatedPoints[0] = new Point3d(loc.X - len / 2, loc.Y + dep / 2, 0);
            rotatedPoints[1] = new Point3d(loc.X + len / 2, loc.Y + dep / 2, 0);
            rotatedPoints[2] = new Point3d(loc.X + len / 2, loc.Y - dep / 2, 0);
            rotatedPoints[3] = new Point3d(loc.X - len / 2, loc.Y - dep / 2, 0);
            rotatedPoints[4] = rotatedPoints[0];

            Polyline polyline = new Polyline(rotatedPoints);
            // CenterPoint of this rectangle is loc, so the turn keeps it centred on the location.
            polyline.Transform(Transform.Rotation(angle, polyline.CenterPoint()));

            // A location within 0.01 of the finite edge counts as on it; the footprint then moves
            // half its depth off the edge so one long side lies on the street line. Any other
            // location stays the centre.
            if (seg.DistanceTo(loc, true) <= 0.01)
            {
                offsetDist = dep / 2;
            }
            else offsetDist = 0;

            // Transform.Scale about a point multiplies a vector's length and ignores the centre,
            // so this gives the negated unit normal times offsetDist; with offsetDist 0 the
            // translation is zero.
            Vector3d offsetNormal = Vector3d.Multiply(normal, -1);
            offsetNormal.Transform(Transform.Scale(loc, offsetDist));
            polyline.Transform(Transform.Translation(offsetNormal));

            // The rectangle is rebuilt from its two long sides, segments 0 and 2, each read To
            // then From; the corners stay the same, in reverse order.
            Line[] segsP = polyline.GetSegments();
            Point3d[] pts = new Point3d[5];
            Line line_0 = segsP[0];
            Line line_1 = segsP[2];
            pts[0] = line_0.To;
            pts[1] = line_0.From;
            pts[2] = line_1.To;
            pts[3] = line_1.From;
            pts[4] = pts[0];
            PolylineCurve rotatedPlot = new PolylineCurve(pts);

            // Clipped to the area; only the first intersection piece is kept, and when there is
            // none the unclipped rectangle is returned.
            Curve[] blk = Curve.CreateBooleanIntersection(area, rotatedPlot);
            return new GH_Curve(blk.Length != 0 ? blk[0] : rotatedPlot);
        }
        /// <summary>
        /// Same placement as the overload above, but the rectangle is turned by the orientation and
        /// the on-edge offset is the rotated rectangle's half extent across the edge.
        /// </summary>
        private GH_Curve CalculateDefaultBuilding(GH_Curve _area, GH_Number _orientation, GH_Point _location, GH_Line _segment, GH_Number _depth, GH_Number _length, bool reference)
        {
            Point3d[] rotatedPoints = new Point3d[5];
            Line seg = _segment.Value;
            Curve area = _area.Value;
            double orientation = _orientation.Value;
            Point3d loc = _location.Value;
            double dep = Math.Abs(_depth.Value);
            double len = Math.Abs(_length.Value);

            // C# % keeps the sign of the dividend: 4 becomes about 0.858 and −4 about −0.858. A
            // rectangle turned by π is unchanged, so this only bounds the angle.
            orientation %= Math.PI;
            double angle = Math.Atan2(seg.From.Y - seg.To.Y, seg.From.X - seg.To.X);
            double offsetAngle = 0.0;
            // With reference false the orientation is added to the edge angle; the component
            // passes true, making it absolute.
            if (!reference) { offsetAngle = angle + orientation; }
            else { offsetAngle = orientation; }

            double offsetDist = 0.0;
            Vector3d up = new Vector3d(0, 0, 1);
            Vector3d normal = ConstructNormal(seg, up);

            rotatedPoints[0] = new Point3d(loc.X - len / 2, loc.Y + dep / 2, 0);
            rotatedPoints[1] = new Point3d(loc.X + len / 2, loc.Y + dep / 2, 0);
            rotatedPoints[2] = new Point3d(loc.X + len / 2, loc.Y - dep / 2, 0);
            rotatedPoints[3] = new Point3d(loc.X - len / 2, loc.Y - dep / 2, 0);
            rotatedPoints[4] = rotatedPoints[0];

            Polyline polyline = new Polyline(rotatedPoints);
            polyline.Transform(Transform.Rotation(offsetAngle, polyline.CenterPoint()));

            if (seg.DistanceTo(loc, true) <= 0.01)
            {
                // Half extent across the edge: |sin θ|·len/2 + |cos θ|·dep/2, θ being the angle
                // between rectangle and edge. With length 25 and depth 15, θ = 0 gives 7.5 and θ =
                // π/2 gives 12.5, so the rectangle's nearest side touches the street line at
                // either angle.
                if (!reference) { offsetDist = Math.Abs(Math.Sin(orientation) * len / 2) + Math.Abs(Math.Cos(orientation) * dep / 2); }
                else { double restAngle = angle - orientation; offsetDist = Math.Abs(Math.Sin(restAngle) * len / 2) + Math.Abs(Math.Cos(restAngle) * dep / 2); }

            }
            else offsetDist = 0;

            Vector3d offsetNormal = Vector3d.Multiply(normal, -1);
            offsetNormal.Transform(Transform.Scale(loc, offsetDist));
            polyline.Transform(Transform.Translation(offsetNormal));

            Line[] segsP = polyline.GetSegments();
            Point3d[] pts = new Point3d[5];
            Line line_0 = segsP[0];
            Line line_1 = segsP[2];
            pts[0] = line_0.To;
            pts[1] = line_0.From;
            pts[2] = line_1.To;
            pts[3] = line_1.From;
            pts[4] = pts[0];
            PolylineCurve rotatedPlot = new PolylineCurve(pts);

            Curve[] blk = Curve.CreateBooleanIntersection(area, rotatedPlot);
            return new GH_Curve(blk.Length != 0 ? blk[0] : rotatedPlot);
        }

        /// <summary>
        /// Makes a row strip, a depth-wide band parallel to the street edge that spans the area.
        /// The rectangle is aligned to the edge, its two edge-parallel sides are extended to the
        /// area's bounding box, and the band is clipped to the area; the length only sets those
        /// sides before extension. With edge (0,0)→(10,0), location (5,0) and depth 15, the band
        /// covers y 0..15 before its sides are extended along x.
        /// </summary>
        private GH_Curve CalculateRow(GH_Curve _area, GH_Point _location, GH_Line _segment, GH_Number _depth, GH_Number _length)
        {
            Point3d[] rotatedPoints = new Point3d[5];
            Line seg = _segment.Value;
            Curve area = _area.Value;
            Point3d loc = _location.Value;
            double L = Math.Abs(_depth.Value); // Length along the normal vector
            double W = Math.Abs(_length.Value); // Width along the tangent vector
            double offset = 0.0;

            // Offset if location is on segment
            if (seg.DistanceTo(loc, true) <= 0.01)
            {
                offset = L / 2;
                Vector3d up = new Vector3d(0, 0, 1);
                Vector3d normal = ConstructNormal(seg, up);
                normal.Transform(Transform.Scale(loc, -offset));
                loc.Transform(Transform.Translation(normal));
            }

            // Create the base points of the rectangle
            rotatedPoints[0] = new Point3d(loc.X - W / 2, loc.Y - L / 2, 0); // Bottom-left
            rotatedPoints[1] = new Point3d(loc.X + W / 2, loc.Y - L / 2, 0); // Bottom-right
            rotatedPoints[2] = new Point3d(loc.X + W / 2, loc.Y + L / 2, 0); // Top-right
            rotatedPoints[3] = new Point3d(loc.X - W / 2, loc.Y + L / 2, 0); // Top-left
            rotatedPoints[4] = rotatedPoints[0]; // Close the polygon

            // Create the rectangle
            Polyline unRotatedPlot = new Polyline(rotatedPoints);

            // Calculate the angle and rotate the rectangle to align with the segment
            Point3d pt1 = seg.From;
            Point3d pt2 = seg.To;
            double angle = Math.Atan2(pt1.Y - pt2.Y, pt1.X - pt2.X);
            unRotatedPlot.Transform(Transform.Rotation(angle, loc));

            // Get line segments for extension
            Line[] segsP = unRotatedPlot.GetSegments();
            // Segments 0 and 2 are the sides of width W, parallel to the edge after rotation; the
            // area's world-XY bounding box limits their extension.
            BoundingBox boundingBox = area.GetBoundingBox(Plane.WorldXY);  // Get Bounding Box of Area
            Point3d[] pts = new Point3d[5];
            Line line_0 = segsP[0];
            // ExtendThroughBox lengthens the line to where it meets the box; line_0 is a struct
            // copy, so segsP keeps the unextended side.
            line_0.ExtendThroughBox(boundingBox);
            Line line_1 = segsP[2];
            line_1.ExtendThroughBox(boundingBox);

            // Create Rectangle
            pts[0] = line_0.To;
            pts[1] = line_0.From;
            pts[2] = line_1.To;
            pts[3] = line_1.From;
            pts[4] = pts[0];
            PolylineCurve rotatedPlot = new PolylineCurve(pts.ToList());

            // Intersection Block and Area
            Curve[] blk = Curve.CreateBooleanIntersection(area, rotatedPlot);
            // Only the first clipped piece is kept; when the clip yields nothing the unclipped
            // band is used.
            Curve bl = blk.Length > 0 ? blk[0] : rotatedPlot;

            GH_Curve rot_geo = new GH_Curve(bl);
            // A result that is a straight line encloses no area, so an empty GH_Curve is returned
            // in its place.
            if (bl.IsLinear()) { rot_geo = new GH_Curve(); };
            return rot_geo;
        }
        /// <summary>
        /// Row strip turned by the orientation: built like the oriented single building, then its
        /// length-wide sides are extended through the area's bounding box and the band is clipped
        /// to the area, so it crosses the area at that angle.
        /// </summary>
        private GH_Curve CalculateRow(GH_Curve _area, GH_Number _orientation, GH_Point _location, GH_Line _segment, GH_Number _depth, GH_Number _length, bool _reference)
        {
            Point3d[] rotatedPoints = new Point3d[5];
            Line seg = _segment.Value;
            Curve area = _area.Value;
            double orientation = _orientation.Value;
            Point3d loc = _location.Value;
            double dep = Math.Abs(_depth.Value);
            double len = Math.Abs(_length.Value);
            orientation %= Math.PI;

            // Direction of Segment
            Point3d pt1 = seg.From;
            Point3d pt2 = seg.To;
            double angle = Math.Atan2(pt1.Y - pt2.Y, pt1.X - pt2.X);

            //reference on segment or on center
            double offsetAngle = 0.0;
            if (!_reference) { offsetAngle = angle + orientation; }
            else { offsetAngle = orientation; }

            double offsetDist = 0.0;
            Vector3d up = new Vector3d(0, 0, 1);
            Vector3d normal = ConstructNormal(seg, up);

            // Rectangle at offsetted location with default Angle and Position
            rotatedPoints[0] = new Point3d(loc.X - len / 2, loc.Y + dep / 2, 0);
            rotatedPoints[1] = new Point3d(loc.X + len / 2, loc.Y + dep / 2, 0);
            rotatedPoints[2] = new Point3d(loc.X + len / 2, loc.Y - dep / 2, 0);
            rotatedPoints[3] = new Point3d(loc.X - len / 2, loc.Y - dep / 2, 0);
            rotatedPoints[4] = rotatedPoints[0];

            Polyline polyline = new Polyline(rotatedPoints);
            polyline.Transform(Transform.Rotation(offsetAngle, polyline.CenterPoint()));

            // Offset if location is on segment
            if (seg.DistanceTo(loc, true) <= 0.01)
            {
                if (!_reference) { offsetDist = Math.Abs(Math.Sin(orientation) * len / 2) + Math.Abs(Math.Cos(orientation) * dep / 2); }
                else { double restAngle = angle - orientation; offsetDist = Math.Abs(Math.Sin(restAngle) * len / 2) + Math.Abs(Math.Cos(restAngle) * dep / 2); }
            }
            else offsetDist = 0;

            Vector3d offsetNormal = Vector3d.Multiply(normal, -1);
            offsetNormal.Transform(Transform.Scale(loc, offsetDist));
            polyline.Transform(Transform.Translation(offsetNormal));

            Line[] segsP = polyline.GetSegments();
            BoundingBox boundingBox = area.GetBoundingBox(Plane.WorldXY);  // Get Bounding Box of Area
            Point3d[] pts = new Point3d[5];
            Line line_0 = segsP[0];
            // Extending both length-wide sides stretches the rectangle into a band reaching the
            // bounding box on both ends before clipping.
            line_0.ExtendThroughBox(boundingBox);
            Line line_1 = segsP[2];
            line_1.ExtendThroughBox(boundingBox);

            pts[0] = line_0.To;
            pts[1] = line_0.From;
            pts[2] = line_1.To;
            pts[3] = line_1.From;
            pts[4] = pts[0];

            PolylineCurve offPoly = new PolylineCurve(pts);

            Curve[] blk = Curve.CreateBooleanIntersection(area, offPoly);
            Curve bl = blk.Length != 0 ? blk[0] : offPoly;
            GH_Curve rot_geo = new GH_Curve(bl);
            if (bl.IsLinear()) { rot_geo = new GH_Curve(); };
            return rot_geo;

        }

        /// <summary>
        /// Perimeter block: each street edge of the area is moved by the depth, the other edges
        /// stay, and the shifted outline is subtracted from the area, leaving strips along the
        /// street edges. For a 100 × 60 rectangle with opposite street edges 0 and 2 and depth 15,
        /// if the shifted edges move inward the difference leaves two 15-deep strips. The area must
        /// convert to a polyline.
        /// </summary>
        private List<GH_Curve> CreateBlocks(GH_Curve _area, int[] _indices, GH_Number _depth)
        {
            Polyline polyline;
            _area.Value.TryGetPolyline(out polyline);
            Line[] segments = polyline.GetSegments();
            List<double> dilateValues = new List<double>();
            int counter;
            for (counter = 0; counter < segments.Length; counter++)
            {
                // One value per segment, in segment order: the depth for street edges, 0 for the
                // rest; CustomOffset reads them in that same order.
                if (_indices.Contains(counter)) dilateValues.Add(_depth.Value);
                else dilateValues.Add(0);
            }
            // CustomOffset returns one shifted outline for the single input curve.
            List<Polyline> offsetValue = CustomOffset(new List<Curve> { _area.Value }, dilateValues);
            List<GH_Curve> blocks = new List<GH_Curve>();
            for (int i = 0; i < offsetValue.Count; i++)
            {
                // Every piece of the difference becomes its own footprint.
                Curve[] areas = Curve.CreateBooleanDifference(_area.Value, offsetValue[i].ToNurbsCurve());
                for (int j = 0; j < areas.Length; j++)
                {
                    blocks.Add(new GH_Curve(areas[j]));
                }
            }
            return blocks;
        }
        /// <summary>
        /// Perimeter-block variant built per street edge. When every edge is a street edge the
        /// whole outline is offset by the depth and returned with the area. Otherwise each street
        /// edge's shifted copy cuts the outline into a strip, and several strips are unioned.
        /// </summary>
        private List<GH_Curve> CalculateBlocks(GH_Curve _area, int[] _indices, GH_Number _depth)
            {
                Polyline areaCurve;
                _area.Value.TryGetPolyline(out areaCurve);

                // Get Segments of Curve
                Line[] segs = areaCurve.GetSegments();

                // Define Tolerance and Curve direction
                double eps = 0.1;

                CurveOrientation direction = _area.Value.ClosedCurveOrientation(Plane.WorldXY);
                bool clockwise = true;

                if (direction == CurveOrientation.Clockwise)
                    clockwise = true;
                else clockwise = false;


                Line[] offsetSegments = new Line[_indices.Length];
                List<Point3d[]> fltlst1 = new List<Point3d[]>();
                List<int[]> fltlst = new List<int[]>();
                PolylineCurve resPoly = new PolylineCurve();
                List<Curve> resSegs = new List<Curve>();
                List<GH_Curve> lst = new List<GH_Curve>();

                // All edges are streets: Curve.Offset with sharp corners and tolerance eps shifts
                // the whole outline by the depth at the first edge's midpoint; the area and the
                // first offset curve are returned, or nothing if offsetting yields no curve.
                if (segs.Length == _indices.Length)
                {

                    Line line = segs[0];
                    Point3d centerPoint = line.PointAt(0.5);
                    Vector3d up = new Vector3d(0, 0, 0);
                    Vector3d normal = ConstructNormal(line, up);
                    Curve[] offsetPrims = _area.Value.Offset(centerPoint, normal, _depth.Value, eps, CurveOffsetCornerStyle.Sharp);

                    if (offsetPrims.Length != 0)
                    {
                        lst.Add(_area);
                        lst.Add(new GH_Curve(offsetPrims[0]));
                    }
                    return lst;
                }
                // Parallel offset of the Line Segments
                for (int k = 0; k < _indices.Length; k++)
                {
                    List<Point3d> tempLst = new List<Point3d>();
                    List<Point3d> tempLst1 = new List<Point3d>();
                    List<int> tempList3 = new List<int>();
                    int count = 0;

                    // The street edge moved by the depth to its left, as ParallelOffsetLineXY
                    // does; the walk below cuts the outline with this line.
                    offsetSegments[k] = ParallelOffsetLineXY(segs[_indices[k]], _depth.Value);

                    // For every segment, take offsetted line and compute intersection
                    for (int j = 0; j < segs.Length; j++)
                    {
                        // Each segment is visited once, starting at the street edge and wrapping:
                        // with 6 segments and street edge 4, ind runs 4, 5, 0, 1, 2, 3.
                        int ind = _indices[k] + j;

                        if (ind >= segs.Length)
                            ind -= segs.Length;

                        double num0 = 0;
                        double num1 = 0;
                        // Both lines are taken as infinite, so num1 within [0,1] is what limits a
                        // hit to the actual outline segment. Below, the street edge gives both
                        // ends; later segments before any crossing give both ends; a crossing
                        // gives its point; segments between the first and second crossing give
                        // nothing, since count 1 matches no branch; after the second crossing both
                        // ends again.
                        bool intersectionSegmentOffset = Rhino.Geometry.Intersect.Intersection.LineLine(offsetSegments[k], segs[ind], out num0, out num1, 0.0, false);

                        // if it's first line, take both endpoints
                        if (j == 0)
                        {
                            tempLst1.Add(segs[ind].From);
                            tempLst1.Add(segs[ind].To);
                        }
                        // if it's an intersection between both lines, take the intersection as new point
                        else if (intersectionSegmentOffset && 0.0 <= num1 && 1.0 >= num1)
                        {
                            tempLst.Add(segs[ind].PointAt(num1));
                            tempList3.Add(ind);
                            tempLst1.Add(segs[ind].PointAt(num1));
                            count++;
                        }
                        // if there was already an intersection and it's not the last line, add new segment
                        else if (count > 1 && clockwise == false)
                        {
                            tempLst1.Add(segs[ind].From);
                            tempLst1.Add(segs[ind].To);
                        }
                        // if there was no intersection so far or it's the last line and there was no intersection -> add normal segment
                        else if (count < 1 || (count > 1 && clockwise == true))
                        {
                            tempLst1.Add(segs[ind].From);
                            tempLst1.Add(segs[ind].To);
                        }

                        fltlst1.Add(tempLst.ToArray());
                        fltlst.Add(tempList3.ToArray());
                    }

                    // Add Segments
                    if (tempLst1.Count != 0)
                        tempLst1.Add(tempLst1[0]);

                    // tempLst holds only the crossings: two or more close a strip, none means the
                    // shifted edge misses the outline and the whole area is kept, and exactly one
                    // adds nothing.
                    if (tempLst.Count >= 2)
                    {
                        resPoly = new PolylineCurve(tempLst1);
                        resSegs.Add(resPoly);
                    }
                    else if (tempLst.Count == 0)
                        resSegs.Add(_area.Value);
                }

                // One valid strip is returned as is. Several are unioned only when the first two
                // outline edges are not parallel in the same direction within π/4, since
                // IsParallelTo returns 1 just in that case; otherwise the list stays empty.
                if (resSegs.Count == 1 && resSegs[0].IsValid)
                    lst.Add(new GH_Curve(resSegs[0]));
                else if (resSegs.Count > 1)
                {
                    Vector3d line0 = segs[0].Direction;
                    line0.Unitize();

                    Vector3d line1 = segs[1].Direction;
                    line1.Unitize();

                    if (line0.IsParallelTo(line1, System.Math.PI / 4.0) != 1)
                    {
                        Curve[] blocks = Curve.CreateBooleanUnion(resSegs);
                        if (blocks.Length != 0)
                        {
                            for (int j = 0; j < blocks.Length; j++)
                            {
                                lst.Add(new GH_Curve(blocks[j]));
                            }
                        }
                    }
                }

                return lst;
            }

       /// <summary>
       /// Perimeter block built edge by edge with adjacent street edges joined. When the index list
       /// covers every outline edge the whole outline is offset. Otherwise each street edge's
       /// shifted copy is combined with the outline according to whether its neighbouring outline
       /// edges are also street edges, and the pieces are unioned. A copy of the area is returned
       /// when no piece is produced.
       /// </summary>
       private List<GH_Curve> CalculateBlock(GH_Curve _area, int[] _indices, GH_Number _depth)
            {
                Polyline areaCurve;
                _area.Value.TryGetPolyline(out areaCurve);

                // Get Segments of Curve
                Line[] segs = areaCurve.GetSegments();

                // Define Tolerance and Curve direction
                double eps = 0.1;

                CurveOrientation direction = _area.Value.ClosedCurveOrientation(Plane.WorldXY);
                bool clockwise = true;

                if (direction == CurveOrientation.Clockwise) { clockwise = true; } else { clockwise = false; }
                PolylineCurve resPoly = new PolylineCurve();
                List<Curve> resSegs = new List<Curve>();
                List<GH_Curve> lst = new List<GH_Curve>();

                // An index count of at least the edge count is treated as all edges: the result is
                // the area copy plus the first curve of a sharp-cornered offset by the depth, or
                // the area copy alone when offsetting yields nothing.
                if (_indices.Length >= segs.Length)
                {
                    Line line = segs[0];
                    Point3d centerPoint = line.PointAt(0.5);
                    Vector3d up = new Vector3d(0, 0, 0);
                    Vector3d normal = ConstructNormal(line, up);
                    Curve[] offsetPrims = _area.Value.Offset(centerPoint, normal, _depth.Value, eps, CurveOffsetCornerStyle.Sharp);

                    if (offsetPrims != null && offsetPrims.Length != 0)
                    {
                        lst.Add(_area.DuplicateCurve());
                        lst.Add(new GH_Curve(offsetPrims[0]));
                    }
                    else { lst.Add(_area.DuplicateCurve()); }
                }
                else
                {
                    List<Line> offsetSegments = new List<Line>();

                    List<Point3d> tempLst = new List<Point3d>();
                    List<Point3d> tempLst1 = new List<Point3d>();

                    // Parallel offset of the Line Segments
                    int k;
                    // Only indices inside the outline get a shifted edge; offsetSegs[i] is then
                    // read as the shifted copy of _indices[i].
                    for (k = 0; k < _indices.Length; k++)
                    {
                        if (segs.Length > _indices[k]) offsetSegments.Add(ParallelOffsetLineXY(segs[_indices[k]], _depth.Value));
                    }
                    Line[] offsetSegs = offsetSegments.ToArray();

                    // Run Main Operations for every Row
                    for (int i = 0; i < _indices.Length; i++)
                    {
                        // Arrange Indices
                        int topInd = i == 0 ? _indices[_indices.Length - 1] : _indices[i - 1];
                        // topInd and bottomInd are the previous and next list entries, wrapping at
                        // the ends; with indices {1, 2, 5} and i = 0 they are 5 and 2. An edge
                        // counts as joined to a neighbour only when the two indices differ by one.
                        int bottomInd = i == _indices.Length - 1 ? _indices[0] : _indices[i + 1];

                        // Construct Row
                        if (topInd != _indices[i] - 1 && bottomInd != _indices[i] + 1)
                        {
                            // An isolated street edge, with neither neighbour in the list: built
                            // by the same walk as in CalculateBlocks, except that tempLst here
                            // collects every point, crossings and segment ends alike.
                            tempLst = new List<Point3d>();
                            int count = 0;

                            // For every segment, take offsetted line and compute intersection
                            int j;
                            for (j = 0; j < segs.Length; j++)
                            {
                                int ind = _indices[i] + j;

                                if (ind >= segs.Length)
                                    ind -= segs.Length;

                                double num0 = 0;
                                double num1 = 0;
                                bool intersectionSegmentOffset = Rhino.Geometry.Intersect.Intersection.LineLine(offsetSegs[i], segs[ind], out num0, out num1, 0.0, false);

                                // if it's first line, take both endpoints
                                if (j == 0)
                                {
                                    tempLst.Add(segs[ind].From);
                                    tempLst.Add(segs[ind].To);
                                    continue;
                                }

                                // if it's an intersection between both lines, take the intersection as new point
                                else if (intersectionSegmentOffset && 0.0 <= num1 && 1.0 >= num1)
                                {
                                    tempLst.Add(segs[ind].PointAt(num1));
                                    count++;
                                    continue;
                                }

                                // if there was already an intersection and it's not the last line, add new segment
                                else if (count > 1 && clockwise == false)
                                {
                                    tempLst.Add(segs[ind].From);
                                    tempLst.Add(segs[ind].To);
                                    continue;
                                }

                                // if there was no intersection so far or it's the last line and there was no intersection -> add normal segment
                                else if (count < 1 || (count > 1 && clockwise == true))
                                {
                                    tempLst.Add(segs[ind].From);
                                    tempLst.Add(segs[ind].To);
                                    continue;
                                }
                            }

                            // Add Segments
                            if (tempLst.Count != 0)
                            {
                                tempLst.Add(tempLst[0]);
                            }


                            // tempLst ends with the closing point, so more than two points are
                            // needed to form a polygon.
                            if (tempLst.Count > 2)
                            {
                                resPoly = new PolylineCurve(tempLst);
                                resSegs.Add(resPoly);
                            }
                            else if (tempLst.Count == 0)
                                resSegs.Add(_area.Value);
                        }
                        else if (topInd != _indices[i] - 1)
                        {
                            tempLst = new List<Point3d>();
                            tempLst1 = new List<Point3d>();
                            List<Point3d> intersectionPoints = new List<Point3d>();
                            // For every segment, take offsetted line and compute intersection
                            for (int j = 0; j < segs.Length; j++)
                            {
                                int ind = _indices[i] + j;

                                if (ind >= segs.Length)
                                    ind -= segs.Length;

                                double num0 = 0;
                                double num1 = 0;
                                bool intersectionSegmentOffset = Rhino.Geometry.Intersect.Intersection.LineLine(offsetSegs[i], segs[ind], out num0, out num1, 0.0, false);

                                // if it's first line, take both endpoints
                                if (j == 0)
                                {
                                    tempLst.Add(segs[ind].From);
                                    tempLst.Add(segs[ind].To);
                                    continue;
                                }

                                // if it's an intersection between both lines, take the intersection as new point
                                else if (intersectionSegmentOffset && 0.0 <= num1 && 1.0 >= num1)
                                {
                                    intersectionPoints.Add(segs[ind].PointAt(num1));
                                    continue;
                                }
                            }

                            // Add second intersection connect the shape
                            if (intersectionPoints.Count != 0)
                            {
                                tempLst1.Add(intersectionPoints[intersectionPoints.Count - 1]);
                            }

                        }
                        else if (bottomInd != _indices[i] + 1)
                        {
                            // Add first intersection geo
                            List<Point3d> intersectionPoints = new List<Point3d>();
                            // The previous list entry is the adjacent outline edge and the next is
                            // not. The strip starts at the junction with the previous shifted
                            // edge: their crossing when Angle reports them not parallel, else both
                            // ends of the gap when those ends differ.
                            Line topLine;

                            // Detect Case and set Line to check intersection
                            if (i == 0)
                                topLine = offsetSegs[offsetSegs.Length - 1];
                            else
                                topLine = offsetSegs[i - 1];


                            // Define if Line is opposite -> only partial connection as intersection
                            double num0 = 0;
                            double num1 = 0;

                            if (Angle(topLine, offsetSegs[i]))
                            {
                                if (Rhino.Geometry.Intersect.Intersection.LineLine(offsetSegs[i], topLine, out num0, out num1, 0.0, false))
                                {
                                    tempLst1.Add(offsetSegs[i].PointAt(num0));
                                }
                            }
                            else if (topLine.To != offsetSegs[i].From)
                            {
                                tempLst1.Add(topLine.To);
                                tempLst1.Add(offsetSegs[i].From);
                            }

                            // For every segment, take offsetted line and compute intersection
                            for (int j = 0; j < segs.Length; j++)
                            {
                                int ind = _indices[i] + j;

                                if (ind >= segs.Length)
                                    ind = ind - segs.Length;

                                num0 = 0;
                                num1 = 0;
                                bool intersectionSegmentOffset = Rhino.Geometry.Intersect.Intersection.LineLine(offsetSegs[i], segs[ind], out num0, out num1, 0.0, false);

                                // if it's first line, take both endpoints
                                if (j == 0)
                                {
                                    // Only the street edge's To end is taken; the start of the
                                    // ring comes from the junction points in tempLst1.
                                    tempLst.Add(segs[ind].To);
                                    continue;
                                }

                                // if it's an intersection between both lines, take the intersection as new point
                                else if (intersectionSegmentOffset && 0.0 <= num1 && 1.0 >= num1)
                                {
                                    intersectionPoints.Add(segs[ind].PointAt(num1));
                                    continue;
                                }

                            }

                            // Add second intersection geo
                            if (intersectionPoints.Count != 0)
                            {
                                // The first crossing found on the walk is added after the junction
                                // points.
                                tempLst1.Add(intersectionPoints[0]);
                            }

                            // Create ReOrdered Polyline
                            List<Point3d> unifiedLst = tempLst;
                            if (tempLst1.Count > 0)
                            {
                                // Junction points and crossing are reversed and appended after the
                                // To end, then the ring closes on its first point: tempLst [To]
                                // and tempLst1 [junction, crossing] give To, crossing, junction,
                                // To.
                                tempLst1.Reverse();
                                unifiedLst.AddRange(tempLst1);
                                unifiedLst.Add(unifiedLst[0]);
                            }

                            // Add to Segment

                            if (unifiedLst.Count > 2)
                            {
                                resPoly = new PolylineCurve(unifiedLst);

                                // Check Self Intersection
                                CurveIntersections selfInter = Rhino.Geometry.Intersect.Intersection.CurveSelf(resPoly, eps);
                                if (selfInter.Count != 0)
                                {
                                    List<Point3d> intersects = new List<Point3d>();
                                    for (int t = 0; t < selfInter.Count; t++)
                                    {
                                        intersects.Add(selfInter[t].PointA);
                                    }
                                }

                                if (selfInter.Count == 0)
                                    resSegs.Add(resPoly);
                                else
                                {
                                    List<Point3d> nPoints = new List<Point3d>();

                                    for (int l = 0; l < unifiedLst.Count; l++)
                                    {
                                        if (resPoly.Contains(unifiedLst[l]) != PointContainment.Inside)
                                            nPoints.Add(unifiedLst[l]);

                                    }

                                    resSegs.Add(new PolylineCurve(nPoints));
                                    resPoly.Simplify(CurveSimplifyOptions.All, eps, eps);
                                }
                            }

                            else if (unifiedLst.Count <= 2)
                                resSegs.Add(_area.Value);
                        }
                        else
                        {
                            // Create Initial Line To connect
                            Line topLine;
                            if (i == 0) { topLine = offsetSegs[offsetSegs.Length - 1]; } else { topLine = offsetSegs[i - 1]; }
                            tempLst.Add(segs[_indices[i]].To);


                            // Define if Line is opposite -> only partial connection as intersection
                            double num0 = 0;
                            double num1 = 0;

                            if (Angle(topLine, offsetSegs[i]))
                            {
                                if (Rhino.Geometry.Intersect.Intersection.LineLine(offsetSegs[i], topLine, out num0, out num1, 0.0, false))
                                {
                                    Point3d pt = offsetSegs[i].PointAt(num0);
                                    tempLst1.Add(pt);
                                }

                            }
                            else if (topLine.To != offsetSegs[i].From)
                            {
                                tempLst1.Add(topLine.To);
                                tempLst1.Add(offsetSegs[i].From);
                            }
                        }
                    }

                    // One piece is returned as is, several are unioned (leaving the list empty if
                    // the union yields nothing), and no piece gives a copy of the area.
                    if (resSegs.Count == 1)
                    {
                        lst.Add(new GH_Curve(resSegs[0]));
                    }

                    else if (resSegs.Count > 1)
                    {
                        Curve[] blocks = Curve.CreateBooleanUnion(resSegs);
                        if (blocks.Length != 0)
                        {
                            for (int j = 0; j < blocks.Length; j++)
                            {
                                lst.Add(new GH_Curve(blocks[j]));
                            }
                        }
                    }
                    else
                    {
                        lst.Add(_area.DuplicateCurve());
                    }
                }

                return lst;
            }

        /// <summary>
        /// For each plot, sums its footprint areas and sets floors = plot area × FAR ÷ footprint
        /// area, truncated to an integer, then derives gross floor area, resulting FAR and height.
        /// Example: plot 1000, FAR 2.5, footprints 400 gives 6.25, so 6 floors, GFA 2400, FAR 2.4
        /// and, at floor height 3.2, height 6.25 × 3.2 = 20. Floors and height go to branch {c},
        /// GFA and FAR to the block branch {i}.
        /// </summary>
        private GH_Structure<GH_Integer> CalculateNoOfFloors(GH_Structure<GH_Curve> _area, GH_Structure<GH_Curve> _footprint, GH_Structure<GH_Number> _far, GH_Structure<GH_Number> _fHeight, out GH_Structure<GH_Number> newFar, out GH_Structure<GH_Number> GFA, out GH_Structure<GH_Number> _bHeight)
        {
            GH_Structure<GH_Integer> noOfFloors = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Number> outFar = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> gfa = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> bHeight = new GH_Structure<GH_Number>();

            int c = 0;

            for (int i = 0; i < _area.PathCount; i++)
            {
                GH_Path p0 = new GH_Path(i);
                for (int j = 0; j < _area.Branches[i].Count; j++)
                {
                    GH_Path p = new GH_Path(c);
                    GH_Curve area = _area.get_DataItem(p0, j);
                    // far and fHeight are read at the plot's own path and index, so their trees
                    // must share the plot tree's shape.
                    GH_Number far = _far.get_DataItem(p0, j);
                    GH_Number fHeight = _fHeight.get_DataItem(p0, j);

                    double fp = 0;
                    double nOfFloors = 0;

                    // footprintarea
                    try
                    {
                        // Footprints come from branch c of the footprint tree, matching the
                        // one-branch-per-area layout; any exception while summing is written to
                        // the console and the plot keeps the sum reached so far.
                        for (int k = 0; k < _footprint.Branches[c].Count; k++)
                        {
                            GH_Curve footprint = _footprint.get_DataItem(p, k);
                            if (footprint != null && footprint.Value.IsValid)
                                fp += AreaMassProperties.Compute(footprint.Value).Area;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    // getting nOfFloors
                    if (fp != 0)
                    {
                        nOfFloors = ((AreaMassProperties.Compute(area.Value).Area) * (far.Value) / fp);
                        // A zero result with FAR 0, the default, still gives one floor, so GFA
                        // equals the footprint area and height one floor height. A plot with no
                        // footprint area gets 0 floors, GFA 0, FAR 0 and height 0.
                        if (nOfFloors == 0)
                        {
                            if (far.Value == 0) nOfFloors = 1;
                        }
                    }
                    else nOfFloors = 0;


                    // The cast truncates toward zero: 6.9 floors become 6.
                    GH_Integer floor = new GH_Integer((int)nOfFloors);
                    noOfFloors.Append(floor, p);

                    //getting GFA
                    GH_Number gfaVal = new GH_Number(floor.Value * fp);
                    gfa.Append(gfaVal, p0);

                    GH_Number newFarVal = new GH_Number((floor.Value * fp) / AreaMassProperties.Compute(area.Value).Area);
                    outFar.Append(newFarVal, p0);

                    GH_Number bHeightVal = new GH_Number(nOfFloors * fHeight.Value);
                    bHeight.Append(bHeightVal, p);

                    c++;
                }
            }

            newFar = outFar;
            GFA = gfa;
            _bHeight = bHeight;
            return noOfFloors;
        }
        /// <summary>
        /// Stacks one copy of each footprint per floor: 3 floors at height 3.2 give copies raised
        /// by 0, 3.2 and 6.4. Items are visited through the floor-height tree, and counter advances
        /// once per item and names the footprint branch {counter} that is read and written. An item
        /// adds plates only when the floor-count tree contains the path {i, j}.
        /// </summary>
        private GH_Structure<GH_Curve> CreateFloorPlates(GH_Structure<GH_Curve> _footPrint, GH_Structure<GH_Number> _floorheight, GH_Structure<GH_Integer> _noOfFloors)
        {
            GH_Structure<GH_Curve> outFloorPlates = new GH_Structure<GH_Curve>();

            int counter = 0;
            for (int i = 0; i < _floorheight.PathCount; i++)
            {
                GH_Path pt0 = new GH_Path(i);
                for (int j = 0; j < _floorheight.Branches[i].Count; j++)
                {
                    GH_Path pt = new GH_Path(counter);
                    if (_noOfFloors.PathExists(new GH_Path(i, j)))
                    {
                        int nOfFloors = _noOfFloors.get_DataItem(pt0, j).Value;
                        double floorHeight = _floorheight.get_DataItem(pt0, j).Value;

                        // iterates through outer geometry
                        for (int k = 0; k < _footPrint.get_Branch(pt).Count; k++)
                        {
                            // Each copy is duplicated from a duplicate of the footprint, so the
                            // footprint tree itself is never moved.
                            var origPlot = _footPrint.get_DataItem(pt, k).Value.DuplicateCurve();
                            for (int l = 0; l < nOfFloors; l++)
                            {
                                var copyPlot = origPlot.DuplicateCurve();
                                copyPlot.Transform(Transform.Translation(0, 0, floorHeight * l));
                                outFloorPlates.Append(new GH_Curve(copyPlot), pt);
                            }
                        }
                        counter++;
                    }
                    else { counter++; continue; }
                }
            }

            return outFloorPlates;
        }
        /// <summary>
        /// Extrudes every polyline footprint of an item straight up by floors × floor height and
        /// caps it. With two or more solids the second is subtracted from the first, as for the
        /// area-plus-offset pairs CalculateBlock returns; if that difference yields nothing, all
        /// solids are added separately. Volumes are appended without a path.
        /// </summary>
        private GH_Structure<GH_Brep> CreateBuildingVolumes(GH_Structure<GH_Curve> _footPrint, GH_Structure<GH_Number> _floorheight, GH_Structure<GH_Integer> _noOfFloors, out GH_Structure<GH_Number> buildingHeight)
        {
            GH_Structure<GH_Brep> buildingVolume = new GH_Structure<GH_Brep>();
            GH_Structure<GH_Number> outBuildingHeight = new GH_Structure<GH_Number>();

            int counter = 0;
            for (int i = 0; i < _floorheight.PathCount; i++)
            {
                GH_Path pt0 = new GH_Path(i);

                for (int j = 0; j < _floorheight.Branches[i].Count; j++)
                {
                    GH_Path pt = new GH_Path(counter);

                    var nOfFloors = _noOfFloors.get_DataItem(pt0, j).Value;
                    var floorHeight = _floorheight.get_DataItem(pt0, j).Value;

                    List<Brep> breps = new List<Brep>();

                    // iterates through outside geometries
                    for (int k = 0; k < _footPrint.get_Branch(pt).Count; k++)
                    {
                        // extrude outside
                        Curve curver = _footPrint.get_DataItem(pt, k).Value;
                        curver.MakeClosed(0);
                        Polyline pl = new Polyline();

                        if (curver.TryGetPolyline(out pl))
                        {
                            Vector3d v = new Vector3d(0, 0, 1);
                            // A tapered extrusion with draft angle 0 is a straight prism; 3 floors
                            // at 3.2 give a height of 9.6.
                            var b = (Brep.CreateFromTaperedExtrude(curver, (floorHeight * nOfFloors), v, pl.CenterPoint(), 0.0, ExtrudeCornerType.Sharp));
                            if (b != null && b.Length > 0)
                            {
                                breps.Add(b[0].CapPlanarHoles(0.0));
                            }

                        }
                    }
                    if (breps.Count > 1)
                    {
                        Brep[] differece = Brep.CreateBooleanDifference(breps[0], breps[1], 0.1);

                        if (differece != null && differece.Length > 0)
                        {
                            buildingVolume.Append(new GH_Brep(differece[0]));
                        }
                        else
                        {
                            for (int k = 0; k < breps.Count; k++)
                            {
                                buildingVolume.Append(new GH_Brep(breps[k]));
                            }
                        }
                    }
                    else if (breps.Count == 1)
                    {
                        buildingVolume.Append(new GH_Brep(breps[0]));
                    }
                    counter++;
                }
            }

            buildingHeight = outBuildingHeight;
            return buildingVolume;
        }
        /// <summary>
        /// Extrudes each footprint's planar face vertically to the given height and subtracts the
        /// second solid from the first when there are two or more. Processing stops at the first
        /// footprint that is not a polyline.
        /// </summary>
        private GH_Brep BlockBuildingVolume(GH_Curve[] _footPrint, GH_Number _buildingHeight)
        {
            List<Brep> breps = new List<Brep>();

            for (int k = 0; k < _footPrint.Length; k++)
            {
                Polyline pl = new Polyline();

                if (!_footPrint[k].Value.IsPolyline())
                {
                    break;
                }
                _footPrint[k].Value.TryGetPolyline(out pl);


                // get Geometry Face
                var facePlane = Brep.CreatePlanarBreps(_footPrint[k].Value);

                foreach (var item in facePlane)
                {
                    var faces = item.Faces;

                    // The extrusion path runs from the polyline centre up to z equal to the
                    // building height, so the height is an elevation, not an amount added to the
                    // footprint's z.
                    Point3d[] pts = new Point3d[] { pl.CenterPoint(), new Point3d(pl.CenterPoint().X, pl.CenterPoint().Y, _buildingHeight.Value) };
                    PolylineCurve crvLn = new PolylineCurve(pts);

                    if (faces.Count > 0)
                    {
                        var x = faces[0].CreateExtrusion(crvLn, true);

                        breps.Add(x.CapPlanarHoles(0.1));
                    }
                }
            }

            Brep[] differece;
            if (breps.Count > 1)
            {
                differece = Brep.CreateBooleanDifference(breps[0], breps[1], 0.1);
                if (differece != null && differece.Length > 0)
                {
                    return new GH_Brep(differece[0]);
                }
                else
                {
                    return new GH_Brep(breps[0]);
                }
            }
            return new GH_Brep(breps[0]);
        }

        /// <summary>
        /// Moves a line by _offset to the left of its direction in plan: (0,0)→(10,0) with offset 5
        /// becomes (0,5)→(10,5). A negative offset moves it to the right.
        /// </summary>
        private Line ParallelOffsetLineXY(Line _line, double _offset)
        {
            Vector3d up = new Vector3d(0, 0, 1);
            Vector3d dir = ConstructNormal(_line, up);

            // offset the line
            dir.Transform(Transform.Scale(_line.PointAt(0.5), _offset));
            Line newLine = _line;
            newLine.Transform(Transform.Translation(Vector3d.Multiply(dir, -1)));

            return newLine;
        }
        /// <summary>
        /// Returns the normal of a plane at the line's end whose x-axis is the line tangent and
        /// whose y-axis is _v, that is tangent × _v as a unit vector; for a line along +X and _v =
        /// +Z it is −Y.
        /// </summary>
        private Vector3d ConstructNormal(Line _line, Vector3d _v)
        {
            Plane plane = new Plane(_line.To, _line.UnitTangent, _v);

            return plane.Normal;
        }
        /// <summary>
        /// Returns the longest indexed segment, keeping the first of equal lengths. The scan stops
        /// at the first index beyond the outline, so an empty list or a first index out of range
        /// yields Line.Unset. The curve must convert to a polyline.
        /// </summary>
        private Line FindLongestSegment(GH_Curve _curve, int[] _idx)
        {
            Polyline curve;
            _curve.Value.TryGetPolyline(out curve);

            // Get Segments of Curve
            Line[] segs = curve.GetSegments();
            Line longestSeg = Line.Unset;

            for (int i = 0; i < _idx.Length; i++)
            {
                if (segs.Length <= _idx[i]) { break; }

                if (longestSeg.IsValid)
                {
                    if (longestSeg.Length < segs[_idx[i]].Length)
                    {
                        longestSeg = segs[_idx[i]];
                    }
                }
                else
                    longestSeg = segs[_idx[i]];
            }
            return longestSeg;
        }

        // Offset Method
        List<Polyline> CustomOffset(List<Curve> polygons, List<double> values)
        {
            // Moves each segment of the given outlines by its own distance and rebuilds the
            // outline from the moved lines: consecutive non-parallel lines meet at their crossing,
            // near-parallel ones are joined by a short edge between their ends. Returns one closed
            // polyline per input curve, or null when either list is null or empty.
            List<Polyline> result = new List<Polyline>();
            int counter = 0;
            // Iterate trough every building gemetry
            if (polygons != null && values != null && polygons.Count != 0 && values.Count != 0)
            {
                foreach (Curve geo in polygons)
                {
                    List<Curve> geoSegments = new List<Curve>();
                    CurveSegments(geoSegments, geo, true);
                    List<Line> geoOffsetLine = new List<Line>();
                    for (int x = 0; x < geoSegments.Count(); x++)
                    {
                        // counter runs over values across all curves, so values holds one distance
                        // per segment in CurveSegments order, curve after curve. A zero keeps the
                        // segment unchanged.
                        if (values[counter] == 0.0)
                        {
                            // keep the ith line
                            geoOffsetLine.Add(new Line(geoSegments[x].PointAtStart, geoSegments[x].PointAtEnd));
                        }
                        else
                        {
                            // offset the ith line
                            var offset = geoSegments[x].Offset(new Plane(new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0)), values[counter] * -1.0, 0, CurveOffsetCornerStyle.Sharp)[0];
                            geoOffsetLine.Add(new Line(offset.PointAtStart, offset.PointAtEnd));
                        }
                        ++counter;
                    }
                    Polyline ResultBuildings = new Polyline();
                    for (int i = 0; i < geoOffsetLine.Count - 1; ++i)
                    {
                        // Angle true means the lines are not parallel; the crossing of the
                        // infinite lines, read on line i, becomes their shared corner.
                        if (Angle(geoOffsetLine[i], geoOffsetLine[i + 1]))
                        {
                            double num0 = 0.0;
                            double num1 = 0.0;
                            Rhino.Geometry.Intersect.Intersection.LineLine(geoOffsetLine[i], geoOffsetLine[i + 1], out num0, out num1);
                            ResultBuildings.Add(geoOffsetLine[i].PointAt(num0));
                        }
                        else
                        {
                            ResultBuildings.Add(geoOffsetLine[i].To);
                            ResultBuildings.Add(geoOffsetLine[i + 1].From);
                        }
                    }
                    // The corner between the last and first lines is added last, so vertices run
                    // corner(0,1), corner(1,2), …, corner(last,0).
                    if (Angle(geoOffsetLine[0], geoOffsetLine[geoOffsetLine.Count - 1]))
                    {
                        double num0 = 0.0;
                        double num1 = 0.0;
                        Rhino.Geometry.Intersect.Intersection.LineLine(geoOffsetLine[0], geoOffsetLine[geoOffsetLine.Count - 1], out num0, out num1);
                        ResultBuildings.Add(geoOffsetLine[0].PointAt(num0));
                    }
                    else
                    {
                        ResultBuildings.Add(geoOffsetLine[geoOffsetLine.Count - 1].To);
                        ResultBuildings.Add(geoOffsetLine[0].From);
                    }

                    //close the polygon
                    ResultBuildings.Add(ResultBuildings.PointAt(0));
                    result.Add(ResultBuildings);

                }
                return result;
            }
            return null;
        }
        /// <summary>
        /// Returns false when two lines point nearly the same way or opposite ways: the difference
        /// of their direction angles, truncated toward zero to two decimals, lies within ±0.1 or
        /// between 3.03 and 3.2, or equals −3.14. Any other difference returns true.
        /// </summary>
        public bool Angle(Line l, Line k)
        {
            double A1x = l.FromX;
            double A2x = l.ToX;
            double B1x = k.FromX;
            double B2x = k.ToX;
            double A1y = l.FromY;
            double A2y = l.ToY;
            double B1y = k.FromY;
            double B2y = k.ToY;

            double angle = Math.Atan2(A2y - A1y, A2x - A1x) - Math.Atan2(B2y - B1y, B2x - B1x);

            // Truncation example: a difference of −π gives −314.159…, then −314, then −3.14, which
            // matches the −3.14 test; +π gives 3.14, inside 3.03..3.2.
            angle = angle * 100;
            angle = (int)angle;
            angle = angle / 100;

            if (angle > -0.1
              && angle < 0.1
              || (angle > 3.03
              && angle < 3.2
              || angle == -3.14))
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
		/// Break down any curve to segments.
		/// </summary>
		/// <param name="L">Source list to add segments to.</param>
		/// <param name="crv">A curve to break down.</param>
		/// <param name="recursive">True to break down any polycurves, false to ignore them.</param>
		protected void CurveSegments(List<Curve> L, Curve crv, bool recursive)
        {
            // Cases are tried in order: polycurve, polyline curve, any curve convertible to a
            // polyline, line, arc, and otherwise a NURBS curve split at C1 discontinuities. With
            // recursive true a polyline yields one LineCurve per vertex pair, so a closed
            // four-sided outline gives four segments.
            PolyCurve pc = crv as PolyCurve;
            if (pc != null)
            {
                if (recursive) pc.RemoveNesting();
                Curve[] segs = pc.Explode();
                foreach (Curve c in segs)
                    L.Add(c.DuplicateShallow() as Curve);

                return;
            }
            PolylineCurve pl = crv as PolylineCurve;
            if (pl != null)
            {
                if (recursive)
                {
                    for (int i = 0; i < pl.PointCount - 1; i++)
                        L.Add(new LineCurve(pl.Point(i), pl.Point(i + 1)));
                }
                else
                {
                    L.Add(pl.DuplicateCurve());
                }
                return;
            }

            Polyline iPline;
            if (crv.TryGetPolyline(out iPline))
            {
                if (recursive)
                {
                    for (int i = 0; i < iPline.Count - 1; i++)
                        L.Add(new LineCurve(iPline[i], iPline[i + 1]));
                }
                else
                {
                    L.Add(new PolylineCurve(iPline));
                }
                return;
            }

            LineCurve line = crv as LineCurve;
            if (line != null)
            {
                L.Add(line.DuplicateCurve());
                return;
            }

            ArcCurve arc = crv as ArcCurve;
            if (arc != null)
            {
                L.Add(arc.DuplicateCurve());
                return;
            }

            NurbsCurve nc = crv.ToNurbsCurve();
            double t0 = nc.Domain.Min;
            double t1 = nc.Domain.Max;
            int count = L.Count;
            double t;
            // Each span up to the next C1 break is trimmed off and added if valid; spans shorter
            // than 1e-10 in parameter are skipped. If nothing was added the whole NURBS curve is
            // added.
            while (nc.GetNextDiscontinuity(Continuity.C1_continuous, t0, t1, out t))
            {
                Interval r = new Interval(t0, t);
                if (r.Length < 1E-10)
                {
                    t0 = t;
                    continue;
                }

                Curve c = nc.DuplicateCurve().Trim(r);
                if (c.IsValid)
                    L.Add(c);

                t0 = t;
            }
            if (L.Count == count)
                L.Add(nc);
        }

        /// <summary>
        /// Groups plots by block. Blocks that convert to a valid polyline with more than two
        /// segments each get a branch {j} in acceptance order. Each valid plot polyline with more
        /// than two segments goes to the first block containing its centre, and the indices of its
        /// edges lying on that block's outline are collected. _indices receives these arrays in
        /// plot input order, and a plot in no block gets neither a slot nor an array.
        /// </summary>
        private GH_Structure<GH_Curve> BuildTreeStructure(List<GH_Curve> _blocks, List<GH_Curve> _plots, out List<int[]> _indices, out GH_Structure<GH_Curve> _nBlocks)
        {
            GH_Structure<GH_Curve> outTree = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> nBlocks = new GH_Structure<GH_Curve>();
            List<Polyline> blines = new List<Polyline>();
            List<int[]> outIndices = new List<int[]>();
            double epsilon = 0.5;

            int c = 0;

            for (int i = 0; i < _blocks.Count; i++)
            {
                Polyline bl = new Polyline();
                // A block failing the test gets no branch, so the blocks after it take the next
                // free index.
                if (_blocks[i].Value.TryGetPolyline(out bl) && bl.IsValid && bl.SegmentCount > 2)
                {
                    nBlocks.Append(_blocks[i]);
                    blines.Add(bl);
                }
                else new Exception("Block at index " + i + " is either invalid or not a polyline.");
            }

            for (int i = 0; i < _plots.Count; i++)
            {
                if (_plots[i] != null && _plots[i].IsValid)
                {
                    Polyline plt = new Polyline();
                    if (_plots[i].Value.TryGetPolyline(out plt) && plt.IsValid && plt.SegmentCount > 2)
                    {
                        for (int j = 0; j < blines.Count; j++)
                        {
                            GH_Path p = new GH_Path(j);
                            Polyline block = blines[j];

                            // The plot's centre is tested with IsInside, so a centre lying on a
                            // block outline still counts as inside.
                            if (IsInside(plt.CenterPoint(), block))
                            {
                                Line[] segments = plt.GetSegments();
                                List<int> offsetIndices = new List<int>();

                                for (int k = 0; k < segments.Length; k++)
                                {
                                    Point3d clp1 = block.ClosestPoint(segments[k].From);
                                    Point3d clp2 = block.ClosestPoint(segments[k].To);
                                    Point3d clp3 = block.ClosestPoint(segments[k].PointAt(0.5));

                                    double d1 = clp1.DistanceTo(segments[k].From);
                                    double d2 = clp2.DistanceTo(segments[k].To);
                                    double d3 = clp3.DistanceTo(segments[k].PointAt(0.5));


                                    // An edge counts as a street edge when both ends and its
                                    // midpoint lie within 0.5 of the block outline: an edge 0.3
                                    // away qualifies, one 0.6 away does not.
                                    if (Math.Abs(d1) <= epsilon && Math.Abs(d2) <= epsilon && Math.Abs(d3) <= epsilon) { offsetIndices.Add(k); }

                                }
                                // The plot is wrapped in a new GH_Curve and the search stops at
                                // the first containing block, so a plot is placed at most once.
                                outTree.Append(new GH_Curve(_plots[i]), p);
                                outIndices.Add(offsetIndices.ToArray());
                                c++;
                                break;
                            }
                        }
                    }
                }
            }

            _indices = outIndices;
            _nBlocks = nBlocks;
            return outTree;
        }
        /// <summary>
        /// Replaces each plot with the buildable area whose centre lies inside it, keeping the plot
        /// tree's branches and positions; a plot with no such area gets an empty GH_Curve. If
        /// AreaEqualityComparer finds the two structures' sequences equal, the buildable tree is
        /// returned unchanged.
        /// </summary>
        private GH_Structure<GH_Curve> ReBuildTreeStructure(GH_Structure<GH_Curve> _plots, GH_Structure<GH_Curve> _buildable)
        {
            GH_Structure<GH_Curve> nTree = new GH_Structure<GH_Curve>();

            if (_plots.SequenceEqual(_buildable, new AreaEqualityComparer())) return _buildable;

            List<GH_Curve> flatList = _buildable.FlattenData();

            for (int k = 0; k < _plots.PathCount; k++)
            {
                for (int i = 0; i < _plots.Branches[k].Count; i++)
                {
                    GH_Path path = new GH_Path(k);
                    Polyline plt = new Polyline();
                    _plots.get_DataItem(path, i).Value.TryGetPolyline(out plt);
                    bool isInside = false;
                    for (int j = 0; j < flatList.Count; j++)
                    {
                        if (flatList[j].IsValid)
                        {
                            Polyline bl = new Polyline();
                            flatList[j].Value.TryGetPolyline(out bl);

                            // The first valid area in flattened order whose centre is inside wins,
                            // and one area may serve more than one plot.
                            if (IsInside(bl.CenterPoint(), plt))
                            {
                                nTree.Append(flatList[j], path);
                                isInside = true;
                                break;
                            }
                        }
                    }
                    if (isInside == false)
                        nTree.Append(new GH_Curve(), path);
                }
            }
            return nTree;
        }
        /// <summary>
        /// Maps each plot's street-edge indices onto the edges of the area paired with it. Equal
        /// edge counts reuse the indices; otherwise each plot street edge takes the area edge
        /// parallel to it in the same direction within 0.1 radians whose To point is closest to it,
        /// and no area edge is taken twice. A slot with an invalid plot or area gets null.
        /// </summary>
        private List<int[]> CheckIndices(GH_Structure<GH_Curve> _plots, GH_Structure<GH_Curve> _buildable, List<int[]> _indices)
        {
            List<int[]> lst = new List<int[]>();
            int c = 0;

            for (int k = 0; k < _buildable.PathCount; k++)
            {
                GH_Path p = new GH_Path(k);

                for (int j = 0; j < _buildable.Branches[k].Count; j++)
                {
                    if (_plots.get_DataItem(p, j).IsValid && _buildable.PathExists(p) && _buildable.get_DataItem(p, j).IsValid)
                    {
                        Polyline plot = new Polyline();
                        _plots.get_DataItem(p, j).Value.TryGetPolyline(out plot);

                        Polyline buildable = new Polyline();
                        _buildable.get_DataItem(p, j).Value.TryGetPolyline(out buildable);

                        Line[] plotSegments = plot.GetSegments();
                        Line[] buildableSegments = buildable.GetSegments();

                        if (plotSegments.Length == buildableSegments.Length) { lst.Add(_indices[c]); }
                        else
                        {
                            int[] values = _indices[c];
                            List<int> tempList = new List<int>();
                            // Compare the tangent direction of the plot segments and the buildable segments
                            for (int y = 0; y < values.Length; y++)
                            {
                                Vector3d plotSegTangent = plotSegments[values[y]].UnitTangent;
                                List<int> value = new List<int>();
                                for (int i = 0; i < buildableSegments.Length; i++)
                                {
                                    // Candidates are scanned from the same index backwards,
                                    // wrapping: with 4 area edges and plot edge 1, val runs 1, 0,
                                    // 3, 2. An index at or beyond the area's edge count is clamped
                                    // to its last edge.
                                    int val = values[y] - i;
                                    if (val >= buildableSegments.Length) { val = buildableSegments.Length - 1; }
                                    else if (val < 0) { val = val + buildableSegments.Length; }
                                    if (buildableSegments[val].UnitTangent.IsParallelTo(plotSegTangent, (double)1 / 10) == 1 && !tempList.Contains(val))
                                    {
                                        value.Add(val);
                                    }
                                }

                                if (value.Count > 0)
                                {
                                    // Get the closest segment
                                    List<double> dist = new List<double>();
                                    for (int i = 0; i < value.Count; i++)
                                    {
                                        Line line = buildableSegments[value[i]];
                                        double distance = plotSegments[values[y]].MinimumDistanceTo(line.To);
                                        dist.Add(distance);
                                    }
                                    // IndexOf of the minimum keeps the earliest candidate in scan
                                    // order when distances tie.
                                    int idx = dist.IndexOf(dist.Min());
                                    tempList.Add(value[idx]);
                                }
                            }
                            lst.Add(tempList.ToArray());
                        }
                    }
                    else { lst.Add(null); }

                    c++;
                }
            }
            return lst;
        }
        /// <summary>
        /// Gives every area one location point: the first supplied point in flattened order lying
        /// inside the area's polyline, else that polyline's centre. Points are appended under the
        /// area's path GH_Path(k), and one point may serve several areas. Returns true only when
        /// every area found a supplied point; exceptions from IsInside are written to the console.
        /// </summary>
        private bool CheckPointTreeStructure(GH_Structure<GH_Curve> _example, GH_Structure<GH_Point> _tree1, out GH_Structure<GH_Point> _nTree)
        {
            List<GH_Point> points = _tree1.FlattenData();
            bool val = true;
            _nTree = new GH_Structure<GH_Point>();

            // iterates trough outside curves
            for (int k = 0; k < _example.PathCount; k++)
            {
                GH_Path pt0 = new GH_Path(k);
                for (int j = 0; j < _example.get_Branch(pt0).Count; j++)
                {
                    bool isInside = false;
                    GH_Curve areaCurve = _example.get_DataItem(pt0, j);

                    Polyline areaPolyline = new Polyline();

                    if (areaCurve.Value.TryGetPolyline(out areaPolyline))
                    {
                        for (int i = 0; i < points.Count; i++)
                        {
                            try
                            {
                                if (IsInside(points[i].Value, areaPolyline))
                                {
                                    _nTree.Append(points[i], pt0);
                                    isInside = true;
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }
                        }
                    }
                    if (isInside == false)
                    {
                        GH_Point p = new GH_Point(areaPolyline.CenterPoint());
                        _nTree.Append(p, pt0);
                        val = false;
                    }
                }
            }
            return val;
        }
        /// <summary>
        /// For each curve of _example, picks the first curve of _tree1 whose polyline contains the
        /// example's polyline centre; an unmatched example curve is appended itself, without a
        /// path. Returns true only when every curve matched. The single &amp; evaluates
        /// TryGetPolyline even when exist is false.
        /// </summary>
        private bool CheckCurveTreeStructure(GH_Structure<GH_Curve> _example, GH_Structure<GH_Curve> _tree1, out GH_Structure<GH_Curve> _nTree)
        {
            bool val = true;
            _nTree = new GH_Structure<GH_Curve>();
            List<GH_Curve> plots = _tree1.FlattenData();

            // iterates trough outside curves
            for (int k = 0; k < _example.PathCount; k++)
            {
                GH_Path pt0 = new GH_Path(k);
                for (int j = 0; j < _example.Branches[k].Count; j++)
                {
                    bool isInside = false;
                    Polyline polTemp = new Polyline();
                    bool exist = _example.get_DataItem(pt0, j).Value.TryGetPolyline(out polTemp);

                    // iterates inside curves
                    for (int i = 0; i < plots.Count; i++)
                    {
                        Polyline polyline = new Polyline();
                        if (plots[i].Value.TryGetPolyline(out polyline) & exist && IsInside(polTemp.CenterPoint(), polyline))
                        {
                            _nTree.Append(plots[i], pt0);
                            isInside = true;
                            break;
                        }
                    }
                    if (isInside == false)
                    {
                        _nTree.Append(_example.get_DataItem(pt0, j));
                        val = false;
                    }
                }
            }
            return val;
        }
        /// <summary>
        /// Reshapes a number tree to one value per item of _example. Equal item counts with equal
        /// branch counts return the input unchanged and true; equal item counts with different
        /// branch counts refill the values in flattened order. One value per _example branch gives
        /// each item of branch i the value _tree1.get_DataItem(i). Anything else cycles the
        /// flattened values, so one value reaches every item, and an empty tree yields zeros. Only
        /// the first rule returns true.
        /// </summary>
        private bool CheckNumberTreeStructure(GH_Structure<GH_Curve> _example, GH_Structure<GH_Number> _tree1, out GH_Structure<GH_Number> _nTree)
        {
            GH_Structure<GH_Number> nTree = new GH_Structure<GH_Number>();

            // aBranches and pBranches hold item counts (DataCount), while aPaths and pPaths hold
            // branch counts.
            int aBranches = _example.DataCount;
            int aPaths = _example.PathCount;
            IList<GH_Path> aIndices = _example.Paths;

            int pBranches = _tree1.DataCount;
            int pPaths = _tree1.PathCount;
            IList<GH_Path> pIndices = _tree1.Paths;


            // The path comparison is only written to the console and does not decide anything.
            bool val = aIndices.SequenceEqual(pIndices);

            Console.Write("Trees match: " + val);

            if (aBranches == pBranches)
            {
                if (aPaths == pPaths)
                {
                    _nTree = _tree1;
                    return true;
                }
                List<GH_Number> xList = _tree1.FlattenData();
                int x = 0;
                for (int i = 0; i < _example.PathCount; i++)
                {
                    GH_Path pt = new GH_Path(i);
                    for (int k = 0; k < _example.get_Branch(pt).Count; k++)
                    {
                        // Item counts are equal here, so the modulo never wraps.
                        nTree.Append(xList[x % xList.Count], pt);
                        x++;
                    }
                }
                _nTree = nTree;
                return false;
            }

            else if (pBranches == aPaths)
            {
                // get flattened list
                for (int i = 0; i < _example.PathCount; i++)
                {
                    GH_Path pt = new GH_Path(i);
                    for (int k = 0; k < _example.get_Branch(pt).Count; k++)
                    {
                        nTree.Append(_tree1.get_DataItem(i), pt);
                    }
                }
                _nTree = nTree;
                return false;
            }

            // get flattened list
            List<GH_Number> yList = _tree1.FlattenData();
            int y = 0;
            for (int i = 0; i < _example.PathCount; i++)
            {
                GH_Path pt = new GH_Path(i);
                if (yList.Count != 0)
                {
                    for (int k = 0; k < _example.get_Branch(pt).Count; k++)
                    {
                        // Cycling example: 5 items and values [a, b] receive a, b, a, b, a across
                        // the branches in order.
                        nTree.Append(yList[y % yList.Count], pt);
                        y++;
                    }
                }
                else
                {
                    for (int k = 0; k < _example.get_Branch(pt).Count; k++)
                    {
                        GH_Number zero = new GH_Number(0);
                        nTree.Append(zero, pt);
                    }
                }
            }
            _nTree = nTree;
            return false;
        }
        /// <summary>
        /// Same three rules as CheckNumberTreeStructure, for integers; an empty tree yields type 0
        /// for every item.
        /// </summary>
        private bool CheckIntegerTreeStructure(GH_Structure<GH_Curve> _example, GH_Structure<GH_Integer> _tree1, out GH_Structure<GH_Integer> _nTree)
        {
            GH_Structure<GH_Integer> nTree = new GH_Structure<GH_Integer>();

            int aBranches = _example.DataCount;
            int aPaths = _example.PathCount;
            IList<GH_Path> aIndices = _example.Paths;

            int pBranches = _tree1.DataCount;
            int pPaths = _tree1.PathCount;
            IList<GH_Path> pIndices = _tree1.Paths;


            bool val = aIndices.SequenceEqual(pIndices);

            Console.Write("Trees match: " + val);

            if (aBranches == pBranches)
            {
                if (aPaths == pPaths)
                {
                    _nTree = _tree1;
                    return true;
                }
                List<GH_Integer> xList = _tree1.FlattenData();
                int x = 0;
                for (int i = 0; i < _example.PathCount; i++)
                {
                    GH_Path pt = new GH_Path(i);
                    for (int k = 0; k < _example.get_Branch(pt).Count; k++)
                    {
                        nTree.Append(xList[x % xList.Count], pt);
                        x++;
                    }
                }
                _nTree = nTree;
                return false;
            }

            else if (pBranches == aPaths)
            {
                // get flattened list
                for (int i = 0; i < _example.PathCount; i++)
                {
                    GH_Path pt = new GH_Path(i);
                    for (int k = 0; k < _example.get_Branch(pt).Count; k++)
                    {
                        nTree.Append(_tree1.get_DataItem(i), pt);
                    }
                }
                _nTree = nTree;
                return false;
            }

            // get flattened list
            List<GH_Integer> yList = _tree1.FlattenData();
            int y = 0;
            for (int i = 0; i < _example.PathCount; i++)
            {
                GH_Path pt = new GH_Path(i);
                if (yList.Count != 0)
                {
                    for (int k = 0; k < _example.get_Branch(pt).Count; k++)
                    {
                        nTree.Append(yList[y % yList.Count], pt);
                        y++;
                    }
                }
                else
                {
                    for (int k = 0; k < _example.get_Branch(pt).Count; k++)
                    {
                        GH_Integer zero = new GH_Integer(0);
                        nTree.Append(zero, pt);
                    }
                }
            }
            _nTree = nTree;
            return false;
        }

        /// <summary>
        /// Even-odd test in plan: counts the polyline edges crossing the horizontal line through
        /// the point on its −X side, and an odd count means inside; Z is ignored, and points within
        /// 1e-10 of an edge also count as inside. Example: unit square and (0.5, 0.5): the right
        /// edge is skipped as wholly to the right, the left edge crosses at x 0 &lt; 0.5, giving
        /// one crossing and inside.
        /// </summary>
        public static bool IsInside(Point3d _pt, Polyline _crv)
        {
            bool inside = false;

            // Iterate over edges of the polyline
            for (int i = 0; i < _crv.SegmentCount; i++)
            {
                Line seg = _crv.SegmentAt(i);
                Point3d p1 = seg.From;
                Point3d p2 = seg.To;

                // Check if the point crosses the edge
                if (p1[1] < _pt[1] && p2[1] >= _pt[1] || p2[1] < _pt[1] && p1[1] >= _pt[1])
                {
                    // An edge with both ends right of the point cannot cross on the −X side, so it
                    // is skipped.
                    if (p1[0] > _pt[0] && p2[0] > _pt[0])
                    {
                        continue;
                    }

                    // Calculate intersection point and toggle the 'inside' flag
                    inside ^= p2[0] + (_pt[1] - p2[1]) * (p1[0] - p2[0]) / (p1[1] - p2[1]) < _pt[0];
                }
            }

            // Fallback for tolerance issues (point precisely on the border)
            if (!inside)
            {
                // Fallback for points on the outline, which the crossing count may miss: the
                // smallest distance to any segment is found and a distance below 1e-10 counts as
                // inside.
                double minDistance = 1e10;

                for (int i = 0; i < _crv.SegmentCount; i++)
                {
                    Line seg = _crv.SegmentAt(i);
                    Point3d closestPt = seg.ClosestPoint(_pt, true);
                    minDistance = Math.Min(minDistance, closestPt.DistanceTo(_pt));
                }

                // If the point is extremely close (within a small epsilon) to the polyline, consider it inside
                if (minDistance < 1e-10)
                {
                    return true;
                }
            }

            return inside;
        }

        /// <summary>
        /// Toolbar icon taken from the shared resources assembly.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.buildings;
            }
        }
        /// <summary>
        /// Fixed identity that Grasshopper stores in saved definitions to find this component;
        /// changing it leaves existing placements of the component unrecognised.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("76a35721-adba-4ebc-a831-d9ad72b52f74"); }
        }
    }
}
