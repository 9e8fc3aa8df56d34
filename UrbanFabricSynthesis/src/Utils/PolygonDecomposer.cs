/*
 * Grasshopper component that splits one polygon, given as an ordered list of points, into convex
 * pieces. SolveInstance drops the final point as the closing copy of the first, converts the X and
 * Y of the remaining points to single-precision vertices, and passes them to the convex partition
 * routine. Each returned vertex set becomes a closed PolylineCurve at z = 0. Names and parameter
 * labels come from the shared metadata XML, as in CustomOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Xml.Linq;


namespace Utils
{
    public class PolygonDecomposer : GH_Component
    {
        public static string c_id = "PolygonDecomposer";

        public XElement meta;

        /// <summary>
        /// The empty base strings are replaced from the metadata entry keyed by c_id.
        /// </summary>
        public PolygonDecomposer() : base("","","","","")
        {
            // register assembly resolve
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);

            // component metadata
            meta = SharedResources.SharedUtils.getXML("Utilities", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value+"\nv."+1;
            Category =  meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Loaded again here rather than read from the field, since registration runs
            // separately from the constructor body.
            meta = SharedResources.SharedUtils.getXML("Utilities", c_id);
            List<XElement> M = meta.Element("inputs").Elements("input").ToList();

            pManager.AddPointParameter((string)M[0].Attribute("name"), (string)M[0].Attribute("nickname"), (string)M[0].Attribute("description"), GH_ParamAccess.list);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("Utilities", c_id);
            List<XElement> M = meta.Element("outputs").Elements("output").ToList();

            pManager.Register_GeometryParam((string)M[0].Attribute("name"), (string)M[0].Attribute("nickname"), (string)M[0].Attribute("description"), GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> inputRoom = new List<Point3d>();
            List<PolylineCurve> Pieces = new List<PolylineCurve>();

            List<Point3d> CPoints = new List<Point3d>();

            // With no points or a failed read, inputRoom stays empty.
            if (DA.GetDataList(0, CPoints) && CPoints.Count > 0)
            {
                inputRoom = CPoints;
            }


            FarseerPhysics.Common.Vertices InP = new FarseerPhysics.Common.Vertices();

            foreach (Point3d pt in inputRoom)
            {
                // Z is ignored, and X and Y are narrowed to float.
                InP.Add(new Microsoft.Xna.Framework.Vector2(Convert.ToSingle(pt.X), Convert.ToSingle(pt.Y)));
            }

            // The last vertex is removed unconditionally, so the input must repeat its first point
            // at the end: a square given as 5 points leaves 4 vertices. At least one point is
            // required here.
            InP.RemoveAt(InP.Count() - 1);

            // call decomp method
            if (InP.Count >= 3)
            {
                List<FarseerPhysics.Common.Vertices> loV = YogeshBayazitDecomposer.ConvexPartition(InP);

                // create polylines
                if (loV != null)
                {
                    foreach (var v in loV)
                    {
                        List<Point3d> pl = new List<Point3d>();

                        foreach (Microsoft.Xna.Framework.Vector2 p in v)
                        {
                            pl.Add(new Point3d(p.X, p.Y, 0));
                        }

                        // Repeating the first vertex closes each piece.
                        pl.Add(new Point3d(v[0].X, v[0].Y, 0));

                        PolylineCurve newPL = new PolylineCurve(pl);

                        Pieces.Add(newPL);
                    }
                }
            }

            // The output is set on every run that reaches this line and is empty when nothing was
            // decomposed.
            DA.SetDataList(0, Pieces);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.ConvexSpace;
            }
        }

        // custom guid!
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{54609ac8-c57d-4adc-9227-8fe77e0c8640}");
            }
        }
    }
    
}
