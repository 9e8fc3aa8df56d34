/*
 * Grasshopper component that forms blocks from line segments. Its name, category and parameter
 * texts are read from XML metadata through SharedUtils. SolveInstance keeps only the LineCurve
 * items of the curve input and flattens them to 2D by dropping Z. It passes them to CreateBlocks,
 * which is defined in another part of this partial class. The resulting polygons are ordered
 * largest area first. Each polygon's outer loop becomes a closed polyline at z = 0, and the
 * integer pair list that CreateBlocks returns for each polygon is emitted alongside it, in the
 * same order.
 */
using System.Collections.Generic;
using ZalmeVan.Geometry;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Xml.Linq;
using System.Linq;
using SharedResources;
using System.Drawing;
using Polygon = NetTopologySuite.Geometries.Polygon;
using clipper = ClipperLib.Clipper;
using ClipperLib;

namespace UrbanFabricSynthesis
{
        public partial class C_Blocks : GH_Component
    {

        public XElement meta;
        /// <summary>
        /// The base constructor gets empty strings, and the real texts are filled in from the
        /// "Blocks" metadata. The assembly resolve handler is registered before that metadata is
        /// read.
        /// </summary>
        public C_Blocks() : base("", "", "", "", "")
        {
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            meta = SharedUtils.getXML("Utilities", "Blocks");
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Registration order defines the parameter indices: 0 is a generic item and 1 is the curve
        /// list that SolveInstance reads. The XML inputs must follow the same order.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("Utilities", "Blocks");
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();
            pManager.AddGenericParameter((String)inputs[0].Attribute("name"), (String)inputs[0].Attribute("nickname"), (String)inputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddCurveParameter((String)inputs[1].Attribute("name"), (String)inputs[1].Attribute("nickname"), (String)inputs[1].Attribute("description"), GH_ParamAccess.list);
        }

        /// <summary>
        /// Output 0 carries the block polylines and output 1 the matching index lists.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("Utilities", "Blocks");
            var outputs = meta.Element("outputs").Elements("output").ToList();
            pManager.Register_CurveParam((String)outputs[0].Attribute("name"), (String)outputs[0].Attribute("nickname"), (String)outputs[0].Attribute("description"));
            pManager.Register_GenericParam((String)outputs[1].Attribute("name"), (String)outputs[1].Attribute("nickname"), (String)outputs[1].Attribute("description"));

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.polygon_3;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this fixed GUID in saved definitions.
            get { return new Guid("d20e1d55-2e84-4a29-9bb1-f0b67f511cef"); }
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Line2D> edges = new List<Line2D>();
            var edgesGH = new List<Curve>();

            // If the curve list cannot be read, no output is set.
            if (DA.GetDataList(1, edgesGH))
            {
                foreach (var item in edgesGH)
                {
                    // The exact type test accepts only LineCurve. Polylines and other curve types,
                    // even straight ones, are skipped.
                    if (item != null && item.GetType() == typeof(LineCurve))
                    {
                        var line = ((LineCurve)item).Line;
                        var l2d = new Line2D(line.FromX, line.FromY, line.ToX, line.ToY);
                            edges.Add(l2d);
                    }
                }

                var resultByArea = CreateBlocks(DA, edges).OrderByDescending(keyValue => keyValue.Key.Area).ToDictionary(pair => pair.Key, pair => pair.Value);

                var polyBlocks = resultByArea.Keys.ToList();

                List<PolylineCurve> polylines = new List<PolylineCurve>();
                List<List<Tuple<int, int>>> indices = new List<List<Tuple<int, int>>>();
                foreach (var poly2d in polyBlocks)
                {
                    List<Point3d> addPoly = new List<Point3d>();
                    // Only the first loop is converted. The first point is then appended again to
                    // close the curve, so a 4-corner block becomes a 5-vertex polyline.
                    for (int i = 0; i < poly2d.PointsFirstLoop.Length; i++)
                    {
                        OpenTK.Vector2d p = poly2d.PointsFirstLoop[i];
                        addPoly.Add(new Point3d(p.X, p.Y, 0));
                    }
                    OpenTK.Vector2d x = poly2d.PointsFirstLoop[0];
                    addPoly.Add(new Point3d(x.X, x.Y, 0));

                    var p1 = new PolylineCurve(addPoly);
                    polylines.Add(p1);
                    // The index list is looked up by the same polygon key, so entry n of indices
                    // belongs to polyline n.
                    indices.Add(resultByArea[poly2d]);
                }

                DA.SetDataList(0, polylines);
                DA.SetDataList(1, indices);
            }
        }
    }
}
