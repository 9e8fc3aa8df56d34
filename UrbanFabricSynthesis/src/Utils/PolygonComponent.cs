/*
 * Turns a network of line curves into the faces of a planar subdivision and can tag each face with
 * values from the lines that bound it. SolveInstance keeps only curves whose runtime type is
 * exactly LineCurve and flattens them to 2D Tektosyne LineD segments. It builds a Subdivision from
 * those segments. Each resulting polygon becomes a closed Rhino polyline at Z = 0 and is output as
 * a PolylineCurve. When values are supplied, the face's segments are compared with every kept
 * line, and the value of each matching line is added to that face's branch of the output tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

using Tektosyne.Geometry;

using System.Drawing.Drawing2D;
using Grasshopper.Kernel.Data;
using SharedResources;
using Rhino.DocObjects;

namespace Utils
{
    public class PolygonComponent : GH_Component
    {
        public static string c_id = "PolygonComponent";

        public PolygonComponent()
          : base("", "", "", "", "")
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);

            meta = SharedUtils.getXML("Utilities", c_id);

            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.1";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        public override GH_Exposure Exposure { get => GH_Exposure.primary; }

        public XElement meta;


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            // Metadata entries are read by position, so the XML must list at least two inputs in
            // this order: curves, then values.
            meta = SharedUtils.getXML("Utilities", c_id);

            var compInputs = meta.Element("inputs").Elements("input").ToList();


            pManager.AddCurveParameter((string)compInputs[0].Attribute("name"), (string)compInputs[0].Attribute("nickname"), (string)compInputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.Register_DoubleParam((string)compInputs[1].Attribute("name"), (string)compInputs[1].Attribute("nickname"), (string)compInputs[1].Attribute("description"), GH_ParamAccess.list);

            // The value input may stay unconnected; faces are still output, with an empty value
            // tree.
            pManager[1].Optional = true;


        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("Utilities", c_id);

            var compOutputs = meta.Element("outputs").Elements("output").ToList();

            pManager.Register_GeometryParam((string)compOutputs[0].Attribute("name"), (string)compOutputs[0].Attribute("nickname"), (string)compOutputs[0].Attribute("description"), GH_ParamAccess.list);

            // A tree output, so each face's values sit on a branch whose path is that face's
            // index.
            pManager.Register_DoubleParam((string)compOutputs[1].Attribute("name"), (string)compOutputs[1].Attribute("nickname"), (string)compOutputs[1].Attribute("description"), GH_ParamAccess.tree);
            pManager[1].Optional = true;



        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            List<double> attributes = new List<double>();
            // check is false when the optional value input has no data, and it gates all attribute
            // matching below.
            bool check = DA.GetDataList<double>(1, attributes);

            List<Curve> curves = new List<Curve>();
            List<Rhino.Geometry.Line> lines = new List<Rhino.Geometry.Line>();
            List<int> lineSource = new List<int>();
            List<Tektosyne.Geometry.LineD> Dlines = new List<LineD>();
            var interSectionLines = new Dictionary<PointD, LineD>();
            Dictionary<LineD, double> linesOrder = new Dictionary<LineD, double>();
            Dictionary<LineD, double> linesOrderExtend = new Dictionary<LineD, double>();
            List<Point3d> limitCheck = new List<Point3d>();

            DA.GetDataList(0, curves);

            foreach (var crv in curves)
            {
                if (crv != null)
                {
                    if (crv.IsValid)
                    {
                        if (crv.GetType() == typeof(LineCurve))
                        {
                            var lineCrv = (LineCurve)crv;
                            var l = lineCrv.Line;

                            var midPoint = (l.From + l.To) * 0.5;
                            limitCheck.Add(midPoint);
                        }
                    }
                }

            }


            int crvIndex = -1;
            foreach (var crv in curves)
            {
                // crvIndex counts every input item, including nulls, invalid curves and non-line
                // curves. This lets lineSource map each kept line to its position in the raw
                // input; for example, inputs [line, arc, line] keep positions 0 and 2, so the
                // second kept line reads attributes[2].
                crvIndex++;
                if (crv != null)
                {
                    if (crv.IsValid)
                    {
                        // The exact type check also drops other curve types that happen to be
                        // straight, such as a two-point PolylineCurve.
                        if (crv.GetType() == typeof(LineCurve))
                        {
                            var lineCrv = (LineCurve)crv;
                            lines.Add(lineCrv.Line);
                            lineSource.Add(crvIndex);

                            // Only X and Y go into LineD, so faces are computed on the network's
                            // projection onto the XY plane.
                            LineD Dline = new LineD(lineCrv.Line.FromX, lineCrv.Line.FromY, lineCrv.Line.ToX, lineCrv.Line.ToY);
                            Dlines.Add(Dline);
                        }
                    }
                }
            }




            Tektosyne.Geometry.Subdivision subDiv = new Tektosyne.Geometry.Subdivision();
            // ToPolygons below returns each polygon of this subdivision as an array of PointD
            // vertices.
            Tektosyne.Geometry.Subdivision sub = Subdivision.FromLines(Dlines.ToArray(), 0);

            PointD[][] poly = sub.ToPolygons();

            List<Polyline> Polylines = new List<Polyline>();
            List<PolylineCurve> PLylineCurves = new List<PolylineCurve>();
            List<double> outData = new List<double>();
            DataTree<double> outDataTree = new DataTree<double>();



            for (var i = 0; i < poly.Length; i++)
            {
                // Path i ties the values gathered for this polygon to the curve at the same index
                // in output 0.
                GH_Path pth = new GH_Path(i);

                Polyline PL = new Polyline();
                for (int J = 0; J < poly[i].Length; J++)
                {
                    // Z is set to 0, so every output face lies in the XY plane whatever the
                    // heights of the input lines.
                    Point3d Pt = new Point3d(poly[i][J].X, poly[i][J].Y, 0);
                    PL.Add(Pt);

                }
                // Repeating the first vertex closes the polyline, so each PolylineCurve is a
                // closed curve.
                PL.Add(PL.PointAt(0));
                if (check)
                {
                    for (int i1 = 0; i1 < PL.Count; i1++)
                    {
                        // Every vertex step is tested against every kept line, so the cost grows
                        // with vertex count times line count.
                        for (int i2 = 0; i2 < lines.Count; i2++)
                        {
                            var refSeg = lines[i2];
                            var crvSeg = PL.SegmentAt(i1);

                            // An edge matches a line, in either direction, when both its ends lie
                            // on the line's projection onto the XY plane, so pieces of a line
                            // split at crossings also match.
                            var flatSeg = new Rhino.Geometry.Line(refSeg.FromX, refSeg.FromY, 0, refSeg.ToX, refSeg.ToY, 0);
                            if (flatSeg.DistanceTo(crvSeg.From, true) <= Rhino.RhinoMath.SqrtEpsilon && flatSeg.DistanceTo(crvSeg.To, true) <= Rhino.RhinoMath.SqrtEpsilon)
                            {
                                // lineSource[i2] gives the line's position in the raw curve input.
                                // Every matching edge appends, so a face gets one value per
                                // matched edge.
                                outData.Add(attributes[lineSource[i2]]);
                                outDataTree.Add(attributes[lineSource[i2]], pth);
                            }

                        }


                    }

                }



                Polylines.Add(PL);

                // Converted to PolylineCurve because output 0 is a geometry parameter and receives
                // these curves.
                PolylineCurve PLcrv = new PolylineCurve(PL);
                PLylineCurves.Add(PLcrv);

            }

            DA.SetDataList(0, PLylineCurves);
            // Polygons without a matching line, or all polygons when check is false, get no branch
            // in the tree.
            DA.SetDataTree(1, outDataTree);


        }


        /// <summary>
        /// Icon shown for this component, taken from the shared resources assembly.
        /// </summary>
        protected override System.Drawing.Bitmap Internal_Icon_24x24 { get => SharedResources.Properties.Resources.polygon; }

        public override Guid ComponentGuid
        {
            get { return new Guid("{C77E2CB5-E8E9-4D4F-8D15-2E8886D9326D}"); }
        }






    }



}
