/*
 * Turns a site outline into the leaf regions of an STreeExtended built with the supplied
 * CustomizedParameters, and returns each leaf as a closed outline curve. Control runs from
 * SolveInstance through RsTreeGeneration to Initialize. Initialize reads the parameters, converts
 * the site polyline to a Poly2D, builds the tree, and maps every leaf's vertices back to Rhino
 * polylines on the z = 0 plane. Labels come positionally from the "RevisedSlicingT" metadata
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

using UrbanFabricSynthesis.SynthesisTreeEssentials;
using SharedResources;

namespace UrbanFabricSynthesis
{
    public class C_RsTree : GH_Component
    {
        public XElement meta;

        public C_RsTree() : base("", "", "", "", "")
        {
            System.AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            meta = SharedUtils.getXML("UrbanSynthesis", "RevisedSlicingT");
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "RevisedSlicingT");
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();

            pManager.AddGenericParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddCurveParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "RevisedSlicingT");
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();

            pManager.Register_CurveParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RsTreeGeneration(DA);
        }

        private void RsTreeGeneration(IGH_DataAccess DA)
        {
            Initialize(DA);
        }

        private void Initialize(IGH_DataAccess DA)
        {
            // This default-constructed object stays in use if input 0 yields nothing.
            CustomizedParameters _param = new CustomizedParameters();
            DA.GetData(0, ref _param);
            Curve inputPoly = null;
            // An empty Poly2D is what the tree receives when the curve is missing or is not a
            // polyline.
            ZalmeVan.Geometry.Poly2D region = new ZalmeVan.Geometry.Poly2D();

            // The && short-circuit keeps TryGetPolyline from running on a null curve when GetData
            // fails.
            if (DA.GetData(1, ref inputPoly) && inputPoly.TryGetPolyline(out Polyline _polyline))
            {
                var polyline = new PolylineCurve(_polyline); // Extracting polyline
                List<OpenTK.Vector2d> pts = new List<OpenTK.Vector2d>();
                // Stops one short of PointCount so the closing point of a closed polyline, which
                // repeats the first, is not duplicated. A square stored as five points yields four
                // vertices.
                for (int i = 0; i < polyline.PointCount - 1; i++)
                {
                    Point3d pt = polyline.Point(i);
                    // Z is dropped, so the region is treated as planar in XY.
                    pts.Add(new OpenTK.Vector2d(pt.X, pt.Y));
                }

                region = new ZalmeVan.Geometry.Poly2D(pts.ToArray());
            }

            STreeExtended rsTree = new STreeExtended(region, _param);
            List<PolylineCurve> leafOutlines = new List<PolylineCurve>();
            // Each leaf becomes one output curve, in the order the tree lists its leaves.
            foreach (STreeNode leaf in rsTree.Leaves)
            {
                List<Point3d> corners = new List<Point3d>();
                for (int i = 0; i < leaf.Region.Vertices.Length; i++)
                {
                    OpenTK.Vector2d vertex = leaf.Region.Vertices[i];
                    corners.Add(new Point3d(vertex.X, vertex.Y, 0));
                }
                // Appending the first vertex again closes the outline. Because this reads
                // Vertices[0], every leaf region needs at least one vertex.
                OpenTK.Vector2d first = leaf.Region.Vertices[0];
                corners.Add(new Point3d(first.X, first.Y, 0));

                leafOutlines.Add(new PolylineCurve(corners));
            }

            DA.SetDataList(0, leafOutlines);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.C_RsTree;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("735e317c-d59a-4f92-9101-50d3fa690e90"); }
        }
    }
}
