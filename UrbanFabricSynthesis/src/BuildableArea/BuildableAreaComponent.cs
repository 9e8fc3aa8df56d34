/*
 * Computes buildable areas for plots inside urban blocks as a Grasshopper component. Each plot
 * outline is shrunk by a road buffer along edges lying on its block boundary, a back setback along
 * edges facing away from them, and a side setback everywhere else. Plots and distances arrive as
 * trees and are flattened, then BuildTreeStructure regroups each plot under the branch of the
 * first block containing it, with one set of three distances per plot. CalculateBuildableArea
 * labels every plot edge by comparing its normal with the normals of the block-facing edges,
 * offsets each edge sideways, and rejoins the offset lines into a closed outline through
 * PolyCurveFromLines. The helpers Angle, IsInside, ParallelOffsetLineXY, CurveSegments and
 * CustomOffset all work in the world XY plane on outlines made of straight segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects.Tables;
using Rhino.UI;
using Rhino.DocObjects;

namespace BuildableArea
{
    /// <summary>
    /// The base constructor receives empty names, and the constructor body below fills them in from
    /// XML metadata.
    /// </summary>
    public class BuildableAreaComponent : GH_Component
    {
        /// <summary>
        /// Metadata element for this component, holding name, nickname, description, category,
        /// subCategory and the inputs and outputs lists that the registration methods read by
        /// position.
        /// </summary>
        public System.Xml.Linq.XElement meta;

        /// <summary>
        /// Initializes a new instance of the BuildableAreaComponent class.
        /// </summary>
        public BuildableAreaComponent()
          : base("", "", "", "", "")
        {
            // Adds SharedUtils.resolve as a fallback for assemblies the runtime cannot locate; the
            // handler is added again each time a component instance is constructed.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            // Replaces the empty names given to the base constructor; a missing element makes
            // Element return null, and reading .Value then throws.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "BuildableArea");
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value;
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Grasshopper's base constructor calls this registration before the constructor body
            // above has assigned meta, so the XML is read again here.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "BuildableArea");
            // Inputs are read by position: entries 0 and 1 label the curve trees, 2 to 4 the
            // distance trees and 5 the angle, so the XML order must match the indices read in
            // CreateBuildableArea.
            var inputs = meta.Element("inputs").Elements("input").ToList();
            // Index 0 carries the plot outlines and index 1 the block outlines, both as trees, so
            // any nesting is accepted before it is flattened.
            pManager.AddCurveParameter(inputs[0].Attribute("name").Value, inputs[0].Attribute("nickname").Value, inputs[0].Attribute("description").Value, GH_ParamAccess.tree);
            pManager.AddCurveParameter(inputs[1].Attribute("name").Value, inputs[1].Attribute("nickname").Value, inputs[1].Attribute("description").Value, GH_ParamAccess.tree);
            // Road buffer, side setback and back setback distances, with default values of 5, 3
            // and 3 model units.
            pManager.AddNumberParameter(inputs[2].Attribute("name").Value, inputs[2].Attribute("nickname").Value, inputs[2].Attribute("description").Value, GH_ParamAccess.tree, 5);
            pManager.AddNumberParameter(inputs[3].Attribute("name").Value, inputs[3].Attribute("nickname").Value, inputs[3].Attribute("description").Value, GH_ParamAccess.tree, 3);
            pManager.AddNumberParameter(inputs[4].Attribute("name").Value, inputs[4].Attribute("nickname").Value, inputs[4].Attribute("description").Value, GH_ParamAccess.tree, 3);
            // Angle tolerance in radians, read as a single value per solve and defaulting to π/4;
            // it sets the half-width of the windows used to label edges as back, left or right.
            pManager.AddNumberParameter(inputs[5].Attribute("name").Value, inputs[5].Attribute("nickname").Value, inputs[5].Attribute("description").Value, GH_ParamAccess.item, 0.7853981633974483);
            // Every input is optional, so the component still solves when some of them are left
            // unconnected.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Read again for the same reason as in RegisterInputParams; only the first output
            // entry is used.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "BuildableArea");
            var outputs = meta.Element("outputs").Elements("output").ToList();
            // Single tree output holding one buildable-area curve per processed plot, grouped by
            // containing block.
            pManager.AddCurveParameter(outputs[0].Attribute("name").Value, outputs[0].Attribute("nickname").Value, outputs[0].Attribute("description").Value, GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // All work is delegated; apart from meta, the component keeps no state between solves.
            CreateBuildableArea(DA);
        }

        /// <summary>
        /// Reads the six inputs, regroups the plots under their blocks, computes the outlines and
        /// writes them to output 0. Any failed read ends the solve before the output is set.
        /// </summary>
        private void CreateBuildableArea(IGH_DataAccess DA)
        {
            GH_Structure<GH_Curve> _plots = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> _blocks = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Number> _roadB = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _sideS = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _backS = new GH_Structure<GH_Number>();
            // Fallback tolerance of π/8. It is overwritten by input 5, whose own default is π/4.
            double _tol = Math.PI / 8.0;
            GH_Structure<GH_Curve> _res = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> _nPlots = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> _nBlocks = new GH_Structure<GH_Curve>();
            // Receivers for the extra results of CalculateBuildableArea; only _res reaches the
            // output.
            GH_Structure<GH_Integer> _indecies = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Number> _roadBuffer = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _sideSetback = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _backSetback = new GH_Structure<GH_Number>();
            GH_Structure<GH_Curve> _resultPlots = new GH_Structure<GH_Curve>();

            if (!DA.GetDataTree<GH_Curve>(0, out _plots))
                return;

            if (!DA.GetDataTree<GH_Curve>(1, out _blocks))
                return;

            if (!DA.GetDataTree<GH_Number>(2, out _roadB))
                return;

            if (!DA.GetDataTree<GH_Number>(3, out _sideS))
                return;

            if (!DA.GetDataTree<GH_Number>(4, out _backS))
                return;

            // One angle applies to every plot in the solve.
            if (!DA.GetData<double>(5, ref _tol))
                return;

            // A zero tolerance would make every angle window empty, since an open interval such as
            // (π − 0, π + 0) contains nothing, so zero falls back to π/8.
            if (_tol == 0)
                _tol = Math.PI / 8.0;

            // Work proceeds when either curve tree has data. When both are empty, _res stays an
            // empty tree and that empty tree is output.
            if (!_blocks.IsEmpty || !_plots.IsEmpty)
            {
                // Flattening discards the incoming branch structure. BuildTreeStructure rebuilds
                // it as one branch per containing block and returns distance trees with the same
                // paths, plus the list of accepted blocks.
                _nPlots = BuildTreeStructure(_blocks.FlattenData(), _plots.FlattenData(), _roadB.FlattenData(), _sideS.FlattenData(), _backS.FlattenData(), out _roadBuffer, out _sideSetback, out _backSetback, out _nBlocks);
                // The plot tree and the three distance trees share paths, which
                // CalculateBuildableArea relies on when it looks up a plot's distances by path and
                // item index.
                _res = CalculateBuildableArea(_nBlocks, _nPlots, _roadBuffer, _sideSetback, _backSetback, _tol, out _indecies, out _resultPlots);
            }

            DA.SetDataTree(0, _res);
        }


        /// <summary>
        /// Uses the same edge labelling as CalculateBuildableArea, with four differences. Branches
        /// are addressed as {i}, the block is taken by flat position i, each edge's distance is
        /// recorded in segment order in setBackValues, and the outline is rebuilt by CustomOffset
        /// from the culled plot curve instead of by joining the offset lines.
        /// </summary>
        private GH_Structure<GH_Curve> CalculateBuildableAreas(GH_Structure<GH_Curve> _blocks, GH_Structure<GH_Curve> _plots, GH_Structure<GH_Number> _roadBuffer, GH_Structure<GH_Number> _sideSetback, GH_Structure<GH_Number> _backSetback, double _tolerance, out GH_Structure<GH_Integer> _indices, out GH_Structure<GH_Curve> _nPlots)
        {
            GH_Structure<GH_Curve> _result = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> _newPlots = new GH_Structure<GH_Curve>();
            GH_Structure<GH_String> _lineTypes = new GH_Structure<GH_String>();
            GH_Structure<GH_Integer> _indexResults = new GH_Structure<GH_Integer>();
            // Greatest distance, in model units, from the block outline at which a plot edge's
            // start, middle and end still count as frontage.
            double _threshold = 0.5;
            // Numbers the processed plots consecutively across all blocks, so each plot gets its
            // own branch in the index and type trees.
            int tempPathCount = 0;

            for (int i = 0; i < _plots.PathCount; i++)
            {
                Polyline polyBlock = new Polyline();
                // The block outline is needed as a polyline for the closest-point tests below.
                _blocks.get_DataItem(i).Value.TryGetPolyline(out polyBlock);

                for (int j = 0; j < _plots.get_Branch(i).Count; j++)
                {
                    GH_Path path = new GH_Path(i);
                    GH_Path indexPath = new GH_Path(tempPathCount);

                    // Each distance falls back to 5, 3 or 3 when its branch is missing, matching
                    // the input defaults.
                    double road = _roadBuffer.PathExists(path) && _roadBuffer.get_Branch(path).Count >= j ? _roadBuffer.get_DataItem(path, j).Value : 5;
                    double side = _sideSetback.PathExists(path) && _sideSetback.get_Branch(path).Count >= j ? _sideSetback.get_DataItem(path, j).Value : 3;
                    double back = _backSetback.PathExists(path) && _backSetback.get_Branch(path).Count >= j ? _backSetback.get_DataItem(path, j).Value : 3;

                    // The largest of the three distances becomes the segment length below which
                    // plot segments are removed. Example: road 5, side 3 and back 3 give 5, so a
                    // 4-unit edge is dropped before any edge is labelled.
                    double addtionalCullingBuffer = new List<double>() { road, side, back }.Max();

                    Curve nPlot = _plots.get_DataItem(path, j).Value;
                    nPlot.RemoveShortSegments(addtionalCullingBuffer);

                    Polyline nPolyPlot = new Polyline();

                    // Only plots that are still polylines after culling are processed; other plots
                    // add nothing to any result, not even an empty placeholder.
                    if (nPlot.TryGetPolyline(out nPolyPlot))
                    {
                        List<bool[]> booleansBack = new List<bool[]>();
                        List<bool[]> booleansLeft = new List<bool[]>();
                        List<bool[]> booleansRight = new List<bool[]>();

                        // All per-edge arrays are indexed by segment number k, so normals[k],
                        // typeArray[k] and newSetBackSegmented[k] describe the same edge.
                        Line[] segmentedPlot = nPolyPlot.GetSegments();
                        Line[] newSetBackSegmented = new Line[segmentedPlot.Length];
                        string[] typeArray = new string[segmentedPlot.Length];
                        List<int> indexes = new List<int>();
                        Vector3d[] normals = new Vector3d[segmentedPlot.Length];
                        Vector3d zAxis = new Vector3d(0, 0, 1);
                        for (int k = 0; k < segmentedPlot.Length; k++)
                        {
                            // Each normal is the edge's unit tangent crossed with +Z, so it lies
                            // in the XY plane and points to the right of the edge's direction.
                            normals[k] = ConstructNormal(segmentedPlot[k], zAxis);
                        }

                        // Each window is an open interval of width twice the tolerance, centred on
                        // π for back, π/2 for left and 3π/2 for right. The Max names hold the
                        // lower bounds and the Min names the upper bounds. With π/4 the back
                        // window is (3π/4, 5π/4).
                        double backAngleMax = Math.PI - _tolerance;
                        double backAngleMin = Math.PI + _tolerance;
                        double leftAngleMax = (Math.PI / 2) - _tolerance;
                        double leftAngleMin = (Math.PI / 2) + _tolerance;
                        double rightAngleMax = ((3.0 / 2.0) * Math.PI) - _tolerance;
                        double rightAngleMin = ((3.0 / 2.0) * Math.PI) + _tolerance;

                        for (int k = 0; k < segmentedPlot.Length; k++)
                        {
                            // An edge counts as frontage only if its start, end and midpoint all
                            // lie within _threshold of the block outline, so an edge that touches
                            // the block at a single corner is excluded.
                            Point3d start = polyBlock.ClosestPoint(segmentedPlot[k].From);
                            Point3d end = polyBlock.ClosestPoint(segmentedPlot[k].To);
                            Point3d middle = polyBlock.ClosestPoint(segmentedPlot[k].PointAt(0.5));

                            double diffStart = start.DistanceTo(segmentedPlot[k].From);
                            double diffEnd = end.DistanceTo(segmentedPlot[k].To);
                            double diffMiddle = middle.DistanceTo(segmentedPlot[k].PointAt(0.5));

                            if (Math.Abs(diffStart) <= _threshold &&
                                Math.Abs(diffEnd) <= _threshold &&
                                Math.Abs(diffMiddle) <= _threshold)
                            {
                                indexes.Add(k);
                            }
                        }

                        GH_Integer[] indexesArray = new GH_Integer[indexes.Count];

                        // For each frontage edge f, every plot edge k gets one boolean in each of
                        // three arrays, so booleansBack[f][k] records whether edge k faces away
                        // from f.
                        for (int k = 0; k < indexes.Count; k++)
                        {
                            double[] angles = new double[normals.Length];
                            List<bool> angleBack = new List<bool>();
                            List<bool> angleLeft = new List<bool>();
                            List<bool> angleRight = new List<bool>();

                            indexesArray[k] = new GH_Integer(indexes[k]);
                            _indexResults.Append(indexesArray[k], indexPath);

                            for (int l = 0; l < normals.Length; l++)
                            {
                                // The frontage edge itself is recorded as false in all three
                                // arrays.
                                if (l != indexes[k])
                                {
                                    // VectorAngle measured in WorldXY gives the counterclockwise
                                    // angle from the frontage normal to edge l's normal, which is
                                    // what separates left (near π/2) from right (near 3π/2). The
                                    // windows are tested in order back, left, right.
                                    angles[l] = Vector3d.VectorAngle(normals[indexes[k]], normals[l], Plane.WorldXY);
                                    if (angles[l] > backAngleMax && angles[l] < backAngleMin)
                                    {
                                        angleBack.Add(true);
                                        angleLeft.Add(false);
                                        angleRight.Add(false);
                                    }
                                    else if (angles[l] > leftAngleMax && angles[l] < leftAngleMin)
                                    {
                                        angleBack.Add(false);
                                        angleLeft.Add(true);
                                        angleRight.Add(false);
                                    }
                                    else if (angles[l] > rightAngleMax && angles[l] < rightAngleMin)
                                    {
                                        angleBack.Add(false);
                                        angleLeft.Add(false);
                                        angleRight.Add(true);
                                    }
                                    else
                                    {
                                        angleBack.Add(false);
                                        angleLeft.Add(false);
                                        angleRight.Add(false);
                                    }
                                }
                                else
                                {
                                    angleBack.Add(false);
                                    angleLeft.Add(false);
                                    angleRight.Add(false);
                                }
                            }

                            booleansBack.Add(angleBack.ToArray());
                            booleansLeft.Add(angleLeft.ToArray());
                            booleansRight.Add(angleRight.ToArray());
                        }

                        GH_Line[] roadLineArray = new GH_Line[segmentedPlot.Length];
                        List<double> setBackValues = new List<double>();

                        for (int k = 0; k < segmentedPlot.Length; k++)
                        {
                            int count = 0;
                            int countLeft = 0;
                            int countRight = 0;

                            // Frontage edges take the road buffer; every other edge is labelled
                            // from the votes of all frontage edges.
                            if (indexes.Contains(k))
                            {
                                typeArray[k] = "f";
                                double dist = _roadBuffer.get_DataItem(path, j).Value;
                                // Every branch below adds exactly one value per edge, which keeps
                                // setBackValues aligned with segment order for CustomOffset.
                                setBackValues.Add(dist);
                                // A zero distance keeps the original edge unchanged.
                                if (dist != 0)
                                {
                                    Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                    try
                                    {
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("The following exception was thrown: " + ex);
                                    }
                                }
                                else
                                {
                                    newSetBackSegmented[k] = segmentedPlot[k];
                                }
                            }
                            else
                            {
                                // Counts how many frontage edges placed edge k in each of the
                                // three windows.
                                for (int l = 0; l < booleansBack.Count; l++)
                                {
                                    bool[] compareArrayBack = booleansBack[l];
                                    bool[] compareArrayLeft = booleansLeft[l];
                                    bool[] compareArrayRight = booleansRight[l];
                                    if (compareArrayBack[k])
                                    {
                                        count = count + 1;
                                    }
                                    if (compareArrayLeft[k])
                                    {
                                        countLeft = countLeft + 1;
                                    }
                                    if (compareArrayRight[k])
                                    {
                                        countRight = countRight + 1;
                                    }
                                }

                                // With no frontage edges at all, every edge is labelled back and
                                // takes the back setback.
                                if (indexes.Count == 0 || ((count / indexes.Count) >= 1 / indexes.Count) && ((countLeft / indexes.Count) < (1 / indexes.Count)) && ((countRight / indexes.Count) < (1 / indexes.Count)))
                                {
                                    double dist = _backSetback.get_DataItem(path, j).Value;
                                    if (dist != 0)
                                    {
                                        Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    else
                                    {
                                        newSetBackSegmented[k] = segmentedPlot[k];
                                    }
                                    setBackValues.Add(dist);
                                    typeArray[k] = "b";
                                }
                                else if ((countLeft / indexes.Count) >= (1 / indexes.Count))
                                {
                                    double dist = _sideSetback.get_DataItem(path, j).Value;
                                    if (dist != 0)
                                    {
                                        Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    else
                                    {
                                        newSetBackSegmented[k] = segmentedPlot[k];
                                    }
                                    setBackValues.Add(dist);
                                    typeArray[k] = "l";
                                }
                                else if ((countRight / indexes.Count) >= (1 / indexes.Count))
                                {
                                    double dist = _sideSetback.get_DataItem(path, j).Value;
                                    if (dist != 0)
                                    {
                                        Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    else
                                    {
                                        newSetBackSegmented[k] = segmentedPlot[k];
                                    }
                                    setBackValues.Add(dist);
                                    typeArray[k] = "r";
                                }
                                else
                                {
                                    // An edge with no left or right vote that did not qualify as
                                    // back is labelled o and still takes the side setback.
                                    double dist = _sideSetback.get_DataItem(path, j).Value;
                                    if (dist != 0)
                                    {
                                        Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    else
                                    {
                                        newSetBackSegmented[k] = segmentedPlot[k];
                                    }
                                    setBackValues.Add(dist);
                                    typeArray[k] = "o";
                                }
                            }

                            // Labels f, b, l, r and o are appended in segment order under the
                            // plot's own indexPath.
                            roadLineArray[k] = new GH_Line(newSetBackSegmented[k]);
                            GH_String stringType = new GH_String(typeArray[k]);
                            _lineTypes.Append(stringType, indexPath);
                        }

                        //The short segments have been removed from the plot,
                        //so the setback values are applied through the CustomOffset, which constructs the boundary differently

                        List<Polyline> newPlot = CustomOffset(new List<Curve>() { nPlot }, setBackValues);

                        GH_Curve res = new GH_Curve();

                        if (newPlot.Count > 0)
                            res = new GH_Curve(newPlot[0].ToNurbsCurve());

                        //Check to see if the plot has been reduced to a linear curve.
                        if (!res.Value.IsLinear())
                        {
                            // A usable outline goes into the plot's block branch, and the source
                            // plot is kept in _newPlots under the same path.
                            _result.Append(res, path);
                            _newPlots.Append(_plots.get_DataItem(path, j), path);
                        }
                        else
                        {
                            // An outline that collapsed to a straight line is replaced by an empty
                            // curve, appended without a path argument, and the source plot is left
                            // out of _newPlots.
                            _result.Append(new GH_Curve());
                        }
                        // Advances only for plots that passed the polyline test above.
                        tempPathCount = tempPathCount + 1;
                    }
                }
            }

            // The out parameters return the plots whose outlines survived and the frontage edge
            // indices, with one branch per processed plot.
            _nPlots = _newPlots;
            _indices = _indexResults;

            return _result;
        }


        /// <summary>
        /// Builds a plane at the line's end point with the unit tangent as X and _v as Y, and
        /// returns its normal, which is tangent × _v. Example: a line along +X with _v = +Z gives
        /// (0, −1, 0).
        /// </summary>
        private Rhino.Geometry.Vector3d ConstructNormal(Line _line, Vector3d _v)
        {
            Plane offPlane = new Plane(_line.To, _line.UnitTangent, _v);
            return offPlane.Normal;
        }

        /// <summary>
        /// Main per-plot routine. Plots are read branch by branch on the paths BuildTreeStructure
        /// produced, each edge is labelled and offset by its distance, and PolyCurveFromLines joins
        /// the offset lines into the buildable outline. Outlines are returned under each plot's
        /// block path; the out parameters carry the surviving source plots and the frontage indices
        /// per plot.
        /// </summary>
        private GH_Structure<GH_Curve> CalculateBuildableArea(GH_Structure<GH_Curve> _blocks, GH_Structure<GH_Curve> _plots, GH_Structure<GH_Number> _roadBuffer, GH_Structure<GH_Number> _sideSetback, GH_Structure<GH_Number> _backSetback, double _tolerance, out GH_Structure<GH_Integer> _indices, out GH_Structure<GH_Curve> _nPlots)
        {
            GH_Structure<GH_Curve> _result = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> _newPlots = new GH_Structure<GH_Curve>();
            GH_Structure<GH_String> _lineTypes = new GH_Structure<GH_String>();
            GH_Structure<GH_Integer> _indexResults = new GH_Structure<GH_Integer>();
            double _threshold = 0.5;
            int tempPathCount = 0;

            // Each branch of _plots holds the plots of one block.
            for (int i = 0; i < _plots.PathCount; i++)
            {
                Polyline polyBlock = new Polyline();
                // The first element of a plot's path is the block's position in the accepted block
                // list that BuildTreeStructure built, so that index selects the matching block
                // outline.
                _blocks.get_DataItem(_plots.Paths[i][0]).Value.TryGetPolyline(out polyBlock);

                for (int j = 0; j < _plots.get_Branch(i).Count; j++)
                {
                    // Reusing the existing path keeps plots, distances and results aligned with
                    // the block branches.
                    GH_Path path = _plots.Paths[i];
                    GH_Path indexPath = new GH_Path(tempPathCount);

                    // Same defaults as the inputs. These three values only size the culling
                    // buffer; the offsets below read the stored per-plot distances directly from
                    // the trees.
                    double road = _roadBuffer.PathExists(path) && _roadBuffer.get_Branch(path).Count >= j ? _roadBuffer.get_DataItem(path, j).Value : 5;
                    double side = _sideSetback.PathExists(path) && _sideSetback.get_Branch(path).Count >= j ? _sideSetback.get_DataItem(path, j).Value : 3;
                    double back = _backSetback.PathExists(path) && _backSetback.get_Branch(path).Count >= j ? _backSetback.get_DataItem(path, j).Value : 3;

                    double addtionalCullingBuffer = new List<double>() { road, side, back }.Max();

                    Curve nPlot = _plots.get_DataItem(path, j).Value;
                    // Segments shorter than the largest distance are removed before the outline is
                    // split into edges. Example: road 5, side 3 and back 3 remove segments shorter
                    // than 5 units.
                    nPlot.RemoveShortSegments(addtionalCullingBuffer);

                    Polyline nPolyPlot = new Polyline();

                    // Plots that are not polylines after culling are skipped and produce no result
                    // entry.
                    if (nPlot.TryGetPolyline(out nPolyPlot))
                    {
                        List<bool[]> booleansBack = new List<bool[]>();
                        List<bool[]> booleansLeft = new List<bool[]>();
                        List<bool[]> booleansRight = new List<bool[]>();

                        // segmentedPlot, normals, typeArray and newSetBackSegmented are all
                        // indexed by edge number k.
                        Line[] segmentedPlot = nPolyPlot.GetSegments();
                        Line[] newSetBackSegmented = new Line[segmentedPlot.Length];
                        string[] typeArray = new string[segmentedPlot.Length];
                        List<int> indexes = new List<int>();
                        Vector3d[] normals = new Vector3d[segmentedPlot.Length];
                        Vector3d zAxis = new Vector3d(0, 0, 1);
                        for (int k = 0; k < segmentedPlot.Length; k++)
                        {
                            // Each normal is tangent × +Z and points to the right of the edge in
                            // plan.
                            normals[k] = ConstructNormal(segmentedPlot[k], zAxis);
                        }

                        // Open windows around π, π/2 and 3π/2, each of half-width _tolerance. With
                        // the default π/4, left is (π/4, 3π/4), back is (3π/4, 5π/4) and right is
                        // (5π/4, 7π/4).
                        double backAngleMax = Math.PI - _tolerance;
                        double backAngleMin = Math.PI + _tolerance;
                        double leftAngleMax = (Math.PI / 2) - _tolerance;
                        double leftAngleMin = (Math.PI / 2) + _tolerance;
                        double rightAngleMax = ((3.0 / 2.0) * Math.PI) - _tolerance;
                        double rightAngleMin = ((3.0 / 2.0) * Math.PI) + _tolerance;

                        for (int k = 0; k < segmentedPlot.Length; k++)
                        {
                            // Projects the edge's start, end and midpoint onto the block outline;
                            // all three must lie within _threshold for the edge to count as
                            // frontage.
                            Point3d start = polyBlock.ClosestPoint(segmentedPlot[k].From);
                            Point3d end = polyBlock.ClosestPoint(segmentedPlot[k].To);
                            Point3d middle = polyBlock.ClosestPoint(segmentedPlot[k].PointAt(0.5));

                            double diffStart = start.DistanceTo(segmentedPlot[k].From);
                            double diffEnd = end.DistanceTo(segmentedPlot[k].To);
                            double diffMiddle = middle.DistanceTo(segmentedPlot[k].PointAt(0.5));

                            if (Math.Abs(diffStart) <= _threshold &&
                                Math.Abs(diffEnd) <= _threshold &&
                                Math.Abs(diffMiddle) <= _threshold)
                            {
                                indexes.Add(k);
                            }
                        }

                        GH_Integer[] indexesArray = new GH_Integer[indexes.Count];

                        // Builds one row of three boolean arrays per frontage edge, each as long
                        // as the number of plot edges.
                        for (int k = 0; k < indexes.Count; k++)
                        {
                            double[] angles = new double[normals.Length];
                            List<bool> angleBack = new List<bool>();
                            List<bool> angleLeft = new List<bool>();
                            List<bool> angleRight = new List<bool>();

                            indexesArray[k] = new GH_Integer(indexes[k]);
                            _indexResults.Append(indexesArray[k], indexPath);

                            for (int l = 0; l < normals.Length; l++)
                            {
                                if (l != indexes[k])
                                {
                                    // Counterclockwise angle in the XY plane from the frontage
                                    // normal to edge l's normal. Example: normals (0, −1, 0) and
                                    // (1, 0, 0) are π/2 apart, so with tolerance π/4 edge l is
                                    // voted left.
                                    angles[l] = Vector3d.VectorAngle(normals[indexes[k]], normals[l], Plane.WorldXY);
                                    if (angles[l] > backAngleMax && angles[l] < backAngleMin)
                                    {
                                        angleBack.Add(true);
                                        angleLeft.Add(false);
                                        angleRight.Add(false);
                                    }
                                    else if (angles[l] > leftAngleMax && angles[l] < leftAngleMin)
                                    {
                                        angleBack.Add(false);
                                        angleLeft.Add(true);
                                        angleRight.Add(false);
                                    }
                                    else if (angles[l] > rightAngleMax && angles[l] < rightAngleMin)
                                    {
                                        angleBack.Add(false);
                                        angleLeft.Add(false);
                                        angleRight.Add(true);
                                    }
                                    else
                                    {
                                        angleBack.Add(false);
                                        angleLeft.Add(false);
                                        angleRight.Add(false);
                                    }
                                }
                                else
                                {
                                    angleBack.Add(false);
                                    angleLeft.Add(false);
                                    angleRight.Add(false);
                                }
                            }

                            booleansBack.Add(angleBack.ToArray());
                            booleansLeft.Add(angleLeft.ToArray());
                            booleansRight.Add(angleRight.ToArray());
                        }

                        GH_Line[] roadLineArray = new GH_Line[segmentedPlot.Length];
                        for (int k = 0; k < segmentedPlot.Length; k++)
                        {
                            int count = 0;
                            int countLeft = 0;
                            int countRight = 0;

                            // A frontage edge is offset by the plot's road buffer, read from the
                            // stored tree at the plot's path and index.
                            if (indexes.Contains(k))
                            {
                                typeArray[k] = "f";
                                double dist = _roadBuffer.get_DataItem(path, j).Value;
                                // A zero distance keeps the edge where it is.
                                if (dist != 0)
                                {
                                    Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                    try
                                    {
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("The following exception was thrown: " + ex);
                                    }
                                }
                                else
                                {
                                    newSetBackSegmented[k] = segmentedPlot[k];
                                }
                            }
                            else
                            {
                                // Tallies the back, left and right votes that each frontage edge
                                // cast for edge k.
                                for (int l = 0; l < booleansBack.Count; l++)
                                {
                                    bool[] compareArrayBack = booleansBack[l];
                                    bool[] compareArrayLeft = booleansLeft[l];
                                    bool[] compareArrayRight = booleansRight[l];
                                    if (compareArrayBack[k])
                                    {
                                        count = count + 1;
                                    }
                                    if (compareArrayLeft[k])
                                    {
                                        countLeft = countLeft + 1;
                                    }
                                    if (compareArrayRight[k])
                                    {
                                        countRight = countRight + 1;
                                    }
                                }

                                // After the casts, count / n ≥ 1 / n holds exactly when count ≥ 1.
                                // An edge is back when there is no frontage edge, or when at least
                                // one frontage edge sees it opposite and none sees it to the left
                                // or right. Example: with two frontage edges, votes 1, 0, 0 give
                                // 0.5 ≥ 0.5 and the label b.
                                if (indexes.Count == 0 || (((double)count / indexes.Count) >= 1.0 / indexes.Count) && (((double)countLeft / indexes.Count) < (1.0 / indexes.Count)) && (((double)countRight / indexes.Count) < (1.0 / indexes.Count)))
                                {
                                    double dist = _backSetback.get_DataItem(path, j).Value;
                                    if (dist != 0)
                                    {
                                        Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    else
                                    {
                                        newSetBackSegmented[k] = segmentedPlot[k];
                                    }
                                    typeArray[k] = "b";
                                }
                                else if (((double)countLeft / indexes.Count) >= (1.0 / indexes.Count))
                                {
                                    // Otherwise any left vote gives l. Left is tested before
                                    // right, so an edge with both kinds of vote ends up l; side
                                    // edges use the side setback.
                                    double dist = _sideSetback.get_DataItem(path, j).Value;
                                    if (dist != 0)
                                    {
                                        Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    else
                                    {
                                        newSetBackSegmented[k] = segmentedPlot[k];
                                    }
                                    typeArray[k] = "l";
                                }
                                else if (((double)countRight / indexes.Count) >= (1.0 / indexes.Count))
                                {
                                    // Right votes alone give r, offset by the side setback.
                                    double dist = _sideSetback.get_DataItem(path, j).Value;
                                    if (dist != 0)
                                    {
                                        Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    else
                                    {
                                        newSetBackSegmented[k] = segmentedPlot[k];
                                    }
                                    typeArray[k] = "r";
                                }
                                else
                                {
                                    // An edge with no votes in any window is labelled o and still
                                    // offset by the side setback.
                                    double dist = _sideSetback.get_DataItem(path, j).Value;
                                    if (dist != 0)
                                    {
                                        Line offsetLine = ParallelOffsetLineXY(segmentedPlot[k], dist);
                                        newSetBackSegmented[k] = offsetLine;
                                    }
                                    else
                                    {
                                        newSetBackSegmented[k] = segmentedPlot[k];
                                    }
                                    typeArray[k] = "o";
                                }
                            }

                            // Each edge's final line, offset or not, is stored in segment order;
                            // PolyCurveFromLines treats that order as a closed loop.
                            roadLineArray[k] = new GH_Line(newSetBackSegmented[k]);
                            GH_String stringType = new GH_String(typeArray[k]);
                            _lineTypes.Append(stringType, indexPath);
                        }

                        // Joins consecutive offset lines at their intersections. nPolyPlot, the
                        // culled plot polyline, is the region each corner is checked against.
                        GH_Curve result = PolyCurveFromLines(roadLineArray, nPolyPlot);

                        Rhino.Geometry.Intersect.Intersection.CurveSelf(result.Value, 0.1);

                        //Check to see if the plot has been reduced to a linear curve.
                        if (!result.Value.IsLinear())
                        {
                            // The outline goes under the plot's block path, and the unmodified
                            // plot item is kept under the same path.
                            _result.Append(result, path);
                            _newPlots.Append(_plots.get_DataItem(path, j), path);
                        }
                        else
                        {
                            // A collapsed outline gives an empty curve appended without a path
                            // argument.
                            _result.Append(new GH_Curve());
                        }
                        // One index branch per processed plot, counted across all blocks.
                        tempPathCount = tempPathCount + 1;
                    }
                }
            }

            // Only outlines that are not linear have their source plot returned through _nPlots.
            _nPlots = _newPlots;
            _indices = _indexResults;

            return _result;
        }


        /// <summary>
        /// Regroups flat plot and distance lists into trees keyed by containing block. Blocks are
        /// kept only if they are valid polylines with more than two segments, and their position in
        /// that filtered list becomes the branch index. Each plot that is a valid polyline with
        /// more than two segments goes under the first block containing its centre point; plots
        /// inside no block are left out of every tree.
        /// </summary>
        GH_Structure<GH_Curve> BuildTreeStructure(List<GH_Curve> _blocks, List<GH_Curve> _plots, List<GH_Number> _roadBuffer, List<GH_Number> _sideSetback, List<GH_Number> _backSetback, out GH_Structure<GH_Number> _roadB, out GH_Structure<GH_Number> _sideS, out GH_Structure<GH_Number> _backS, out GH_Structure<GH_Curve> _nBlocks)
        {
            GH_Structure<GH_Curve> _result = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> _res = new GH_Structure<GH_Curve>();
            List<Polyline> _polyBlocks = new List<Polyline>();
            GH_Structure<GH_Number> roadB = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> sideS = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> backS = new GH_Structure<GH_Number>();

            for (int i = 0; i < _blocks.Count; i++)
            {
                Polyline p = new Polyline();
                if (!_blocks[i].Value.TryGetPolyline(out p) || !p.IsValid || p.SegmentCount <= 2)
                {
                    new Exception("Block at index " + i + " is either invalid or not a polyline.");
                }
                else
                {
                    // Accepted blocks are stored twice: as curves for _nBlocks, and as polylines
                    // in _polyBlocks, whose index j becomes the branch number.
                    _res.Append(_blocks[i]);
                    _polyBlocks.Add(p);
                }
            }

            for (int i = 0; i < _plots.Count; i++)
            {
                if (_plots[i] != null && _plots[i].IsValid)
                {
                    Polyline x = new Polyline();
                    // Plots must themselves be valid polylines with more than two segments to be
                    // placed.
                    if (_plots[i].Value.TryGetPolyline(out x) && x.IsValid && x.SegmentCount > 2)
                    {
                        for (int j = 0; j < _polyBlocks.Count; j++)
                        {
                            Polyline block = _polyBlocks[j];
                            // Containment is judged on a single representative point of the plot,
                            // and blocks are tried in order, so a plot straddling two blocks goes
                            // to the first block that contains that point.
                            if (IsInside(x.CenterPoint(), block))
                            {
                                // Branch {j} collects every plot of block j, and the three
                                // distance trees use the same path, so item indices line up.
                                GH_Path p = new GH_Path(j);

                                _result.Append(new GH_Curve(_plots[i]), p);
                                // Distance lists are matched in priority order: one value per
                                // plot, then one per block, then a single value for all plots, and
                                // otherwise values are cycled by plot index. Example: with 7
                                // plots, 4 blocks and 3 road values, plot 5 gets the value at 5 %
                                // 3 = 2.
                                if (_roadBuffer.Count == _plots.Count)
                                {
                                    roadB.Append(new GH_Number(_roadBuffer[i]), p);
                                }
                                else if (_roadBuffer.Count == _blocks.Count)
                                {
                                    roadB.Append(new GH_Number(_roadBuffer[j]), p);
                                }
                                else if (_roadBuffer.Count == 1)
                                {
                                    roadB.Append(new GH_Number(_roadBuffer[0]), p);
                                }
                                else
                                {
                                    int n = _roadBuffer.Count;
                                    // An empty distance list yields 0 for every plot.
                                    roadB.Append((n > 0) ? new GH_Number(_roadBuffer[i % n]) : new GH_Number(0), p);
                                }

                                // Side setbacks follow the same matching order as the road buffer.
                                if (_sideSetback.Count == _plots.Count)
                                {
                                    sideS.Append(new GH_Number(_sideSetback[i]), p);
                                }
                                else if (_sideSetback.Count == _blocks.Count)
                                {
                                    sideS.Append(new GH_Number(_sideSetback[j]), p);
                                }
                                else if (_sideSetback.Count == 1)
                                {
                                    sideS.Append(new GH_Number(_sideSetback[0]), p);
                                }
                                else
                                {
                                    int n = _sideSetback.Count;
                                    sideS.Append((n > 0) ? new GH_Number(_sideSetback[i % n]) : new GH_Number(0), p);
                                }

                                // Back setbacks follow the same matching order.
                                if (_backSetback.Count == _plots.Count)
                                {
                                    backS.Append(new GH_Number(_backSetback[i]), p);
                                }
                                else if (_backSetback.Count == _blocks.Count)
                                {
                                    backS.Append(new GH_Number(_backSetback[j]), p);
                                }
                                else if (_backSetback.Count == 1)
                                {
                                    backS.Append(new GH_Number(_backSetback[0]), p);
                                }
                                else
                                {
                                    int n = _backSetback.Count;
                                    backS.Append((n > 0) ? new GH_Number(_backSetback[i % n]) : new GH_Number(0), p);
                                }
                                // Stops at the first containing block, so each plot appears in
                                // exactly one branch.
                                break;
                            }
                        }
                    }
                }
            }

            // The three distance trees share paths and item order with the returned plot tree.
            _sideS = sideS;
            _roadB = roadB;
            _backS = backS;
            _nBlocks = _res;

            return _result;
        }


        /// <summary>
        /// Rebuilds a closed outline from offset edge lines taken in order, treating the last line
        /// as the predecessor of the first. A non-parallel pair meets where their extensions
        /// intersect; a parallel pair is bridged by the previous line's end and the current line's
        /// start. The first collected point is repeated at the end to close the polyline.
        /// </summary>
        private GH_Curve PolyCurveFromLines(GH_Line[] _setBacks, Polyline _plot)
        {
            List<Point3d> pts = new List<Point3d>();
            Line[] linesSetBack = new Line[_setBacks.Length];
            for (int i = 0; i < _setBacks.Length; i++)
            {
                linesSetBack[i] = _setBacks[i].Value;
            }

            Point3d prev = new Point3d();
            for (int i = 0; i < linesSetBack.Length; i++)
            {
                Line l = linesSetBack[i];
                Line prevLine = i == 0 ? linesSetBack[linesSetBack.Length - 1] : linesSetBack[i - 1];

                // Angle returns false for lines in the same or opposite direction, which have no
                // single intersection point.
                if (Angle(prevLine, linesSetBack[i]))
                {
                    double a, b;
                    // This overload works on the infinite lines, so offset edges that no longer
                    // touch still meet at their extended corner; a and b are the parameters of the
                    // closest points on each line.
                    Rhino.Geometry.Intersect.Intersection.LineLine(prevLine, l, out a, out b);
                    Point3d intersect = l.PointAt(b);
                    // Only a real crossing, with closest points within 0.001, yields a corner;
                    // otherwise no point is added for this pair.
                    if (prevLine.PointAt(a).DistanceTo(l.PointAt(b)) <= 0.001)
                    {
                        // A corner outside the culled plot means the two offset lines meet beyond
                        // the plot. In that case the line two positions back is intersected with
                        // the current one, passing over the previous line. Example: for i = 1 that
                        // is the last line, and for i = 0 the second-to-last.
                        if (IsInside(intersect, _plot))
                        {
                            pts.Add(intersect);
                            prev = intersect;
                        }
                        else
                        {
                            double c, d;
                            Rhino.Geometry.Intersect.Intersection.LineLine(i - 1 > 0 ? linesSetBack[i - 2] : linesSetBack[linesSetBack.Length - 1 + (i - 1)], l, out c, out d);
                            Point3d intersect2 = l.PointAt(d);
                            pts.Add(intersect2);
                            prev = intersect;
                        }
                    }
                }
                else
                {
                    // Parallel neighbours contribute two points, the previous line's end and this
                    // line's start, joined by a short connecting segment.
                    pts.Add(prevLine.To);
                    pts.Add(linesSetBack[i].From);
                }

                // On the last line the first point is copied to close the loop, which needs at
                // least one point to have been collected.
                if (i == linesSetBack.Length - 1)
                    pts.Add(pts[0]);
            }
            return new GH_Curve(new PolylineCurve(pts));
        }

        /// <summary>
        /// Variant for a tree whose branches {i, j} each hold the offset lines of one outline. Each
        /// corner is where the previous line meets the current one, consecutive corners are joined
        /// by line segments into a PolyCurve, and the last corner joins back to the first. Outlines
        /// are appended under {i}.
        /// </summary>
        private GH_Structure<GH_Curve> PolyCurveFromLines(GH_Structure<GH_Line> _setBacks)
        {
            GH_Structure<GH_Curve> curves = new GH_Structure<GH_Curve>();
            for (int i = 0; i < _setBacks.PathCount; i++)
            {
                GH_Path path = new GH_Path(i);
                // The number of items in branch {i} sets how many outline branches {i, j} are
                // read.
                for (int j = 0; j < _setBacks.get_Branch(path).Count; j++)
                {
                    GH_Path indexPath = new GH_Path(i, j);
                    // EnsurePath creates {i, j} in the input tree when it is missing, and an empty
                    // branch then gives an empty PolyCurve.
                    _setBacks.EnsurePath(indexPath);
                    Point3d[] pts = new Point3d[_setBacks.get_Branch(indexPath).Count];
                    PolyCurve crv = new PolyCurve();
                    Line[] linesSetBack = new Line[_setBacks.get_Branch(indexPath).Count];
                    for (int k = 0; k < _setBacks.get_Branch(indexPath).Count; k++)
                    {
                        linesSetBack[k] = _setBacks.get_DataItem(indexPath, k).Value;
                    }

                    Point3d prev = new Point3d();
                    Point3d curr = new Point3d();
                    for (int k = 0; k < linesSetBack.Length; k++)
                    {
                        Line l = linesSetBack[k];
                        Line prevLine = k == 0 ? linesSetBack[linesSetBack.Length - 1] : linesSetBack[k - 1];
                        double a, b;
                        Rhino.Geometry.Intersect.Intersection.LineLine(prevLine, l, out a, out b);
                        // When the two lines do not actually cross, curr keeps the previous corner
                        // and pts[k] stays at the origin.
                        if (prevLine.PointAt(a).DistanceTo(l.PointAt(b)) <= 0.001)
                        {
                            Point3d intersect = l.PointAt(b);
                            pts[k] = intersect;
                            curr = intersect;
                        }
                        // Segments start from the second corner, each joining the previous corner
                        // to the current one.
                        if (k != 0)
                        {
                            Line block = new Line(prev, curr);
                            crv.Append(block);
                        }

                        // The final segment joins the last corner to the first one, closing the
                        // curve.
                        if (k == linesSetBack.Length - 1)
                        {
                            Line block = new Line(curr, pts[0]);
                            crv.Append(block);
                        }
                        prev = curr;
                    }
                    GH_Curve curve = new GH_Curve(crv);
                    curves.Append(curve, path);
                }
            }
            return curves;
        }

        /// <summary>
        /// Moves a line sideways in the XY plane by _offset. The right-pointing normal is scaled by
        /// _offset and negated, so a positive offset shifts the line to the left of its direction.
        /// Example: (0,0,0)→(10,0,0) with offset 3 becomes (0,3,0)→(10,3,0).
        /// </summary>
        private Line ParallelOffsetLineXY(Line _line, double _offset)
        {
            Line _ret = new Line();
            Vector3d YAXIS = new Vector3d(0, 0, 1);
            Vector3d normal_ = ConstructNormal(_line, YAXIS);
            // Vectors ignore the translation part of a transform, so scaling about the midpoint
            // only multiplies the unit normal's length by _offset.
            normal_.Transform(Transform.Scale(_line.PointAt(0.5), _offset));
            // Line is a struct, so _ret is an independent copy and the caller's line is left
            // unchanged.
            _ret = _line;
            _ret.Transform(Transform.Translation(Vector3d.Multiply(normal_, -1)));
            return _ret;
        }

        /// <summary>
        /// Offsets each straight piece of each polygon by its own distance and rejoins neighbouring
        /// pieces into closed polylines. values is consumed with one running index across all
        /// polygons, so it needs one entry per piece, in the order CurveSegments yields them.
        /// Returns null when either list is null or empty.
        /// </summary>
        private List<Polyline> CustomOffset(List<Curve> polygons, List<double> values)
        {
            List<Polyline> result = new List<Polyline>();
            int x = 0;
            if (polygons != null && values != null && polygons.Count != 0 && values.Count != 0)
            {
                foreach (Curve c in polygons)
                {
                    List<Curve> L = new List<Curve>();
                    // Splits the curve into individual segments so that each one can take its own
                    // distance.
                    CurveSegments(L, c, true);
                    List<Line> sides = new List<Line>();
                    for (int i = 0; i < L.Count(); i++)
                    {
                        // A zero value keeps the piece as a straight side between its own end
                        // points.
                        if (values[x] != 0)
                        {
                            // The plane through (1,0,0), (0,1,0) and (0,0,0) has normal +Z, so
                            // each piece is offset in plan by the negated value. Only the first
                            // result's end points are kept, as a straight side.
                            Curve[] off = L[i].Offset(
                                new Plane(
                                    new Point3d(1, 0, 0),
                                    new Point3d(0, 1, 0),
                                    new Point3d(0, 0, 0)
                                    ),
                                    values[x] * -1, 0, CurveOffsetCornerStyle.Sharp);

                            sides.Add(new Line(off[0].PointAtStart, off[0].PointAtEnd));
                        }
                        else
                        {
                            sides.Add(new Line(L[i].PointAtStart, L[i].PointAtEnd));
                        }
                        x = x + 1;
                    }

                    Polyline newBoundary = new Polyline();
                    // Consecutive non-parallel sides meet at their extended intersection, taken as
                    // a parameter on the earlier side; parallel or opposite sides are bridged by
                    // one side's end and the next side's start.
                    for (int i = 0; i < sides.Count - 1; i++)
                    {
                        if (Angle(sides[i], sides[i + 1]))
                        {
                            double a, b;
                            Rhino.Geometry.Intersect.Intersection.LineLine(sides[i], sides[i + 1], out a, out b);
                            newBoundary.Add(sides[i].PointAt(a));
                        }
                        else
                        {
                            newBoundary.Add(sides[i].To);
                            newBoundary.Add(sides[i + 1].From);
                        }
                    }

                    // The corner between the last and first sides is appended after all the
                    // others.
                    if (Angle(sides[0], sides[sides.Count - 1]))
                    {
                        double a, b;
                        Rhino.Geometry.Intersect.Intersection.LineLine(sides[0], sides[sides.Count - 1], out a, out b);
                        newBoundary.Add(sides[0].PointAt(a));
                    }
                    else
                    {
                        newBoundary.Add(sides[sides.Count - 1].To);
                        newBoundary.Add(sides[0].From);
                    }
                    // Repeating the first vertex closes the polyline.
                    newBoundary.Add(newBoundary.PointAt(0.0));
                    result.Add(newBoundary);
                }
                return result;
            }

            return null;
        }


        /// <summary>
        /// Returns false when two lines run in nearly the same or nearly opposite directions in
        /// plan, and true otherwise. The difference of their Atan2 headings is cut to two decimals
        /// before being compared. Example: headings 0 and π/2 give −1.5708, cut to −1.57, so the
        /// result is true; headings π/2 and −π/2 give 3.14159, cut to 3.14, which lies in (3.03,
        /// 3.2), so the result is false.
        /// </summary>
        public bool Angle(Line l, Line k)
        {
            double l1X = l.FromX;
            double l2X = l.ToX;
            double k1X = k.FromX;
            double k2X = k.ToX;
            double l1Y = l.FromY;
            double l2Y = l.ToY;
            double k1Y = k.FromY;
            double k2Y = k.ToY;
            double angle = Math.Atan2(l2Y - l1Y, l2X - l1X) - Math.Atan2(k2Y - k1Y, k2X - k1X); //calculate angle in rads counterclockwise

            // Multiplying by 100, casting to int and dividing by 100 keeps two decimals,
            // truncating toward zero; −3.14159 becomes −3.14, which the exact comparison below
            // matches.
            angle *= 100;
            angle = (int)angle;
            angle /= 100;
            if ((angle > -0.1 && angle < 0.1) || (angle > 3.03 && angle < 3.2) || (angle == -3.14))
            { return false; }
            else
            { return true; }
        }

        /// <summary>
        /// Appends the pieces of crv to L. Polycurves are exploded, after their nesting is removed
        /// when recursive. Polyline curves and polyline-shaped curves become one LineCurve per
        /// segment when recursive and stay whole otherwise. Lines and arcs are copied, and any
        /// other curve is converted to NURBS and cut at its C1 discontinuities.
        /// </summary>
        protected void CurveSegments(List<Curve> L, Curve crv, bool recursive)
        {
            // 'crv' could be a polycurve, so let's try explode
            PolyCurve plc = crv as PolyCurve;
            if (plc != null)
            {
                if (recursive)
                {
                    plc.RemoveNesting();
                }

                Curve[] segs = plc.Explode();
                foreach (Curve c in segs)
                {
                    L.Add(c.DuplicateShallow() as Curve);
                }
                return;
            }

            // 'crv' could be a polyline curve, so let's try explode
            PolylineCurve plyc = crv as PolylineCurve;
            if (plyc != null)
            {
                if (recursive)
                {
                    // A polyline curve with n points gives n − 1 line pieces; when it is closed
                    // its last point repeats the first, so the closing edge is included.
                    for (int iPt = 0; iPt < plyc.PointCount - 1; iPt++)
                    {
                        L.Add(new LineCurve(plyc.Point(iPt), plyc.Point(iPt + 1)));
                    }
                }
                else
                {
                    L.Add(plyc.DuplicateCurve());
                }
                return;
            }

            Polyline pl;
            // Catches curves that have polyline shape without being a PolylineCurve and splits
            // them the same way.
            if (crv.TryGetPolyline(out pl))
            {
                if (recursive)
                {
                    for (int iPt = 0; iPt < pl.Count - 1; iPt++)
                    {
                        L.Add(new LineCurve(pl[iPt], pl[iPt + 1]));
                    }
                }
                else
                {
                    L.Add(new PolylineCurve(pl));
                }
                return;
            }

            // 'crv' could be line curve, so let's add it
            LineCurve lc = crv as LineCurve;
            if (lc != null)
            {
                L.Add(lc.DuplicateCurve());
                return;
            }

            // 'crv' could be arc curve, so let's add it
            ArcCurve ac = crv as ArcCurve;
            if (ac != null)
            {
                L.Add(ac.DuplicateCurve());
                return;
            }

            NurbsCurve nc = crv.ToNurbsCurve();
            {
                Interval dom = nc.Domain;

                double t0 = dom.Min;
                double t1 = dom.Max;

                int Lcnt = L.Count;

                double tx;
                // Walks the domain from t0, cutting at each point where the tangent direction
                // changes, so each piece runs from the previous break to the next one.
                while (nc.GetNextDiscontinuity(Continuity.C1_locus_continuous, t0, t1, out tx))
                {
                    Interval test = new Interval(t0, tx);
                    // Intervals shorter than 1e-10 in parameter are skipped, so repeated breaks do
                    // not produce empty pieces.
                    if (test.Length < 1.0e-10)
                    {
                        t0 = tx;
                        continue;
                    }

                    Curve cx = nc.DuplicateCurve().Trim(test);
                    if (cx.IsValid)
                    {
                        L.Add(cx);
                    }

                    t0 = tx;
                }

                // When no piece was added, the whole NURBS curve is added as a single piece.
                if (L.Count == Lcnt)
                {
                    L.Add(nc);
                }
                return;
            }
        }

        /// <summary>
        /// Tests whether _pt lies inside or on a polyline using ray crossing on X and Y only. The
        /// closing edge is tested only if the polyline has it as a segment, so a closed polyline is
        /// expected.
        /// </summary>
        private bool IsInside(Point3d _pt, Polyline _crv)
        {
            bool c = false;

            for (int i = 0; i < _crv.SegmentCount; i++)
            {
                Point3d j = _crv.SegmentAt(i).From;
                Point3d k = _crv.SegmentAt(i).To;

                // An edge is used only if it straddles the horizontal line through the point,
                // which also guarantees that j[1] and k[1] differ for the division below.
                if ((j[1] < _pt[1] && k[1] >= _pt[1]) || (k[1] < _pt[1] && j[1] >= _pt[1]))
                {
                    if (j[0] <= _pt[0] || k[0] <= _pt[0])
                    {
                        // Finds the x where the edge crosses that horizontal line and flips c when
                        // the crossing lies left of the point; an odd number of flips means
                        // inside. Example: for the square (0,0)-(10,10) and the point (5,5), only
                        // the left edge crosses, at x = 0, so c ends true.
                        c ^= (k[0] + (_pt[1] - k[1]) * (j[0] - k[0]) / (j[1] - k[1]) < _pt[0]);
                    }
                }
            }

            // A point lying exactly on the outline may fail the crossing test, so the smallest
            // distance to any segment is checked, starting from 1e10; a distance within 1e-10
            // counts as inside.
            if (!c)
            {
                double d = 1.0e+10;
                for (int i = 0; i < _crv.SegmentCount; i++)
                {
                    Point3d e = _crv.SegmentAt(i).ClosestPoint(_pt, true);
                    d = Math.Min(d, e.DistanceTo(_pt));
                }

                if (d < 1.0e-10)
                {
                    return true;
                }
            }

            if (c)
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// The component Guid.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this Guid in saved definitions, so the value
            // must stay unchanged.
            get { return new Guid("aea0f9c2-6217-4ca2-a5e5-e374c29d6a14"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            // Icon bitmap taken from the shared resources assembly.
            get { return SharedResources.Properties.Resources.buildable_area; }
        }
    }
}
