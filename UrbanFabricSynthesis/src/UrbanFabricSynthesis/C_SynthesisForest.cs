/*
 * Builds a synthesis forest from the parameter object, a site outline and a set of road curves,
 * and outputs the forest's geometry edges as Rhino lines. Initialize converts the site polyline to
 * a Poly2D the same way C_RsTree does, and reduces every road polyline to the straight segment
 * between its end points. It then passes parameters, region and road segments to SynthesisForest.
 * The edges of the resulting SynthesisForestGeometry graph are flattened into lines on the z = 0
 * plane. Labels come positionally from the "C_SynthesisF" metadata entry, which must list at least
 * three inputs and two outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Grasshopper.Kernel;
using UrbanFabricSynthesis.SynthesisTreeEssentials;
using Optimization;
using OptimizationGH;
using QuickGraph;
using Rhino.Geometry;
using ZalmeVan.Isovist2D;
using OpenTK;
using ZalmeVan.Geometry;
using ZalmeVan.Optimization;
using Rhino;
using Rhino.DocObjects;
using Rhino.NodeInCode;
using NetTopologySuite.Geometries;
using SharedResources;

namespace UrbanFabricSynthesis
{
    public class C_SynthesisForest : GH_Component
    {
        public XElement meta;

        public C_SynthesisForest() : base("", "", "", "", "")
        {
            System.AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            meta = SharedUtils.getXML("UrbanSynthesis", "C_SynthesisF");
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.C_SynthesisForest;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{E3D15BF6-FFEC-42FD-AF5D-FE5B99626CEA}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "C_SynthesisF");
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();

            pManager.AddGenericParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddCurveParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item);            
            // Roads arrive as a list read with GetDataList, while the parameters and site are
            // single items.
            pManager.AddCurveParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "C_SynthesisF");
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();

            pManager.Register_GeometryParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.Register_GenericParam((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            UrbanFabricsGeneration(DA);
        }

        private void UrbanFabricsGeneration(IGH_DataAccess DA)
        {
            Initialize(DA);
        }

        private void Initialize(IGH_DataAccess DA)
        {
            CustomizedParameters _param = new CustomizedParameters();
            // The default-constructed parameters remain in use if input 0 yields nothing.
            DA.GetData(0, ref _param);
            Curve inputPoly = null;
            ZalmeVan.Geometry.Poly2D region = new ZalmeVan.Geometry.Poly2D();

            // The switch on true with a when guard acts as a plain if. The case body runs only
            // when the curve is collected and converts to a polyline; otherwise region stays
            // empty.
            switch (true)
            {
                case true when DA.GetData(1, ref inputPoly) && inputPoly.TryGetPolyline(out Polyline _polyline):
                    {
                        var polyline = new PolylineCurve(_polyline); // Extracting polyline
                        List<OpenTK.Vector2d> pts = new List<OpenTK.Vector2d>();
                        // Skips the closing point, as in C_RsTree, so the five stored points of a
                        // closed square give four vertices.
                        for (int i = 0; i < polyline.PointCount - 1; i++)
                        {
                            Point3d pt = polyline.Point(i);
                            pts.Add(new OpenTK.Vector2d(pt.X, pt.Y));
                        }

                        region = new ZalmeVan.Geometry.Poly2D(pts.ToArray());
                        break;
                    }
            }


            List<Curve> roads = new List<Curve>();
            List<Line2D> roadsLine = new List<Line2D>();
            // If the road list cannot be collected, no forest is built and no output is set.
            if (DA.GetDataList(2, roads))
            {
                Polyline poly = null;
                foreach (Curve road in roads)
                {
                    // Curves that are not polylines are skipped without notice. If none convert,
                    // the forest is still built, with an empty road list.
                    if (road.TryGetPolyline(out poly))
                    {
                        // Only the end points count: a road through (0,0), (5,5) and (10,0)
                        // becomes the segment from (0,0) to (10,0).
                        Line2D line = new Line2D(poly.First.X, poly.First.Y, poly.Last.X, poly.Last.Y);
                        Random rand = new Random();
                        var targetLenRatio = line.Length;
                        targetLenRatio = rand.NextDouble() * targetLenRatio;
                        var targetAngle = line.Angle;
                        targetAngle = rand.NextDouble() * targetAngle;
                        int nChildren = _param._nChildren;
                        if (nChildren > 0)
                        {
                            nChildren = rand.Next(0, nChildren);
                        }

                        roadsLine.Add(line);
                    }
                }

                // The forest is built once per solve, after every road has been processed.
                SynthesisTreeEssentials.SynthesisForest synthesisForest = new SynthesisTreeEssentials.SynthesisForest(_param, region, roadsLine);

                {
                    List<Rhino.Geometry.Line> lines = new List<Rhino.Geometry.Line>();
                    // ToList takes a snapshot of the edge set before the loop. Each edge's source
                    // and target become the end points of one line at z = 0.
                    foreach (TaggedUndirectedEdge<OpenTK.Vector2d, double> edge in synthesisForest.SynthesisForestGeometry.Edges.ToList())
                    {
                        lines.Add(new Rhino.Geometry.Line(edge.Source.X, edge.Source.Y, 0, edge.Target.X, edge.Target.Y, 0));
                    }

                    // Lines are output in the order the graph enumerates its edges.
                    DA.SetDataList(0, lines);
                }
            }
        }
    }
}
