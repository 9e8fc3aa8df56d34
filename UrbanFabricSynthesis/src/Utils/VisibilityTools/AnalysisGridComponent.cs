using Grasshopper.Kernel;
using OpenTK;
using Rhino.Geometry;
using SharedResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using ZalmeVan.Geometry;
using Vector3d = Rhino.Geometry.Vector3d;
using Rhino;

namespace Utils.VisibilityTools
{
    
    /// <summary>
    /// Grasshopper component that covers the extent of a set of street lines with a square grid and
    /// outputs cell centres and matching square cells.
    /// </summary>
    public class AnalysisGridComponent : GH_Component
    {
        public static String c_id = "AnalysisGrid";
        public XElement meta;

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public AnalysisGridComponent()
          : base("", "", "", "", "")
        {
            //tell assembly resolver which to use
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            // Name, labels and tab placement all come from the "Utilities" XML metadata under
            // c_id, so the resolver must be registered first.
            meta = SharedUtils.getXML("Utilities", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.1";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;




        }

       
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("Utilities", c_id);
            // Inputs are read by position: 0 street lines, 1 grid size, 2 grid start point.
            // Reordering the XML entries changes which parameter each one becomes.
            List<XElement> elements = meta.Element("inputs").Elements("input").ToList();
            pManager.AddLineParameter((string)elements[0].Attribute("name"), (string)elements[0].Attribute("nickname"), (string)elements[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)elements[1].Attribute("name"), (string)elements[1].Attribute("nickname"), (string)elements[1].Attribute("description"), GH_ParamAccess.item);
            pManager.AddPointParameter((string)elements[2].Attribute("name"), (string)elements[2].Attribute("nickname"), (string)elements[2].Attribute("description"), GH_ParamAccess.item);

            // Only the grid size may be left unset; SolveInstance then derives it from the extent
            // of the streets.
            pManager[1].Optional = true;
        }


        
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("Utilities", c_id);
            // Output 0 holds cell centres and output 1 the cell squares, index for index.
            List<XElement> elements = meta.Element("outputs").Elements("output").ToList();
            pManager.AddPointParameter((string)elements[0].Attribute("name"), (string)elements[0].Attribute("nickname"), (string)elements[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddRectangleParameter((string)elements[1].Attribute("name"), (string)elements[1].Attribute("nickname"), (string)elements[1].Attribute("description"), GH_ParamAccess.list);
        }


        
        /// <summary>
        /// The start point is not checked with a return value, so if it is unset the grid starts
        /// from the origin.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d startPoint = new Point3d();
            Rectangle3d encRect = new Rectangle3d();
            List<Line> streets = new List<Line>();
            double gridsize = 0;
            DA.GetDataList(0, streets);
            DA.GetData(2, ref startPoint);

            List<Point3d> startpoints = new List<Point3d>();
            foreach (var line in streets)
            {
                // Both ends of every street line go into the extent, so the grid covers the whole
                // network.
                startpoints.Add(line.From);
                startpoints.Add(line.To);
            }

            var bbox = new BoundingBox(startpoints);
            // The rectangle lies in the world XY plane, so any Z on the street ends is ignored.
            encRect = new Rectangle3d(new Plane(new Point3d(0,0,0), new Vector3d(0,0,1)), bbox.Min, bbox.Max);

            if (!DA.GetData(1, ref gridsize))//user can set gridsize
            {
                // The default size divides the longer side into 30 cells. A 600 x 300 extent gives
                // 20, a 20 x 20 grid of 30 x 15 cells.
                if (encRect.Width > encRect.Height)
                {
                    gridsize = encRect.Width / 30;
                }
                else
                {
                    gridsize = encRect.Height / 30;
                }
            }

            // raster für hotspots erstellen, die weiter analysiert werden
            if (encRect.Width / gridsize * (encRect.Height / gridsize) > 60000)
            {
                    // Caps the grid at about 60000 cells. A 3000 x 2000 extent at size 1 would
                    // need 6,000,000 cells, so the size becomes sqrt(6,000,000 / 60000) = 10.
                    gridsize = Math.Sqrt(encRect.Height * encRect.Width / 60000);
                }

                var gridStart = new Vector2d(startPoint.X, startPoint.Y);

                // Built from the X start and Y end of the rectangle's intervals, with full width
                // and height.
                var gridBbox = new ZalmeVan.Geometry.Rect2D(encRect.X.T0, encRect.Y.T1, encRect.Width, encRect.Height);

                List<ZalmeVan.Geometry.Line2D> myNet = new List<ZalmeVan.Geometry.Line2D>();
                foreach (var myline in streets)
                {
                    myNet.Add(new ZalmeVan.Geometry.Line2D(myline.FromX, myline.FromY, myline.ToX, myline.ToY));
                }

                var gridpoints = GeoAlgorithms2D.GetGridPoints(gridStart, gridBbox, myNet, gridsize);
                List<Point3d> gridCenters = new List<Point3d>();
                foreach (var p in gridpoints)
                {
                    gridCenters.Add(new Point3d(p.X, p.Y, 0));
                }

                List<Rectangle3d> gridRects = new List<Rectangle3d>();
                foreach (Point3d p in gridCenters)
                {
                    // The plane origin is moved half a cell down and left, so each square is
                    // centred on its grid point.
                    gridRects.Add(new Rectangle3d(new Plane(new Point3d(p.X - gridsize/2, p.Y - gridsize / 2, 0), new Vector3d(0, 0, 1)), gridsize, gridsize));
                }

                DA.SetDataList(0, gridCenters);
                DA.SetDataList(1, gridRects);
        



            
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.grid_01_01;
            }
        }


        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{58648e2f-c37d-4300-b9d1-cbb43eeb52f5}"); }
        }
    }
}
