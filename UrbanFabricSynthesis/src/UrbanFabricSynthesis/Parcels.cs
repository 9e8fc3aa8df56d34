/*
 * Divides city blocks into parcels. Block outlines from input 0 and no-street lines from input 4
 * become 2D geometry scaled up by 10 on both axes. The blocks become a subdivision, and
 * CreateSubdivision builds a plot tree from it using the rotation and area values from inputs 1 to
 * 3. The tree's leaf cells, plus any block smaller than the minimum parcel area, are scaled back
 * down and written to the single output as closed polylines. Building footprints and per-building
 * grouping data are also collected from the tree's leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using SharedResources;
using OpenTK;

using ZalmeVan.Geometry;
using ZalmeVan.Geometry.PlotGeneration;
using ZalmeVan.VisualObjects;

using Rhino.Geometry;
using Rhino.Collections;
using Rhino.DocObjects;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Linq;
using Rhino;

namespace UrbanFabricSynthesis
{
    /// <summary>
    /// Grasshopper component whose name, nickname, description, category and parameter labels all
    /// come from the Parcels entry of the shared XML metadata, not from the base constructor
    /// arguments.
    /// </summary>
    public class Parcels : GH_Component
    {
        /// <summary>
        /// Loaded in the constructor and loaded again in each Register method, so it always holds
        /// the Parcels metadata element.
        /// </summary>
        public XElement meta;

        /// <summary>
        /// Replaced with the tree's building blocks on every run of CreateSubdivision.
        /// </summary>
        private ZalmeVan.Geometry.PlotGeneration.Polygon[] Frontage;

        /// <summary>
        /// Initializes a new instance of the Parcels class.
        /// </summary>
        public Parcels()
          : base("", "", "", "", "")
        {
            // Hooks the shared resolver into assembly loading so referenced assemblies can be
            // found when default probing fails.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);

            //load the component metadata from the xml file
            meta = SharedUtils.getXML("UrbanSynthesis", "Parcels");
            //set names/descriptions etc from the xml
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.Plots;
            }
        }


        public override Guid ComponentGuid
        {
            get { return new Guid("{89156bd4-73fa-4447-947b-cb08700338c4}"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            //load the component metadata from the xml file
            meta = SharedUtils.getXML("UrbanSynthesis", "Parcels");

            //convert the inputs elements to objects we can work with
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();

            // Parameter order is fixed and read by index later: 0 block curves, 1 rotation
            // (default 1), 2 rotation delta (default 0), 3 maximum block area (default 50), 4
            // no-street curves.
            pManager.AddCurveParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager[0].Optional = true;

            pManager.AddNumberParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item, 1);
            pManager[1].Optional = true;

            pManager.AddNumberParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.item, 0);
            pManager[2].Optional = true;

            pManager.AddNumberParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.item, 50);
            pManager[3].Optional = true;

            pManager.AddCurveParameter((string)inputs[4].Attribute("name"), (string)inputs[4].Attribute("nickname"), (string)inputs[4].Attribute("description"), GH_ParamAccess.list);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            //load the component metadata from the xml file
            meta = SharedUtils.getXML("UrbanSynthesis", "Parcels");
            //convert the outputs elements to objects we can work with
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();


            // This one output receives the parcel outlines from CreateSubdivision.
            pManager.Register_CurveParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"));
        }




        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SolveParcels(DA);
        }

        /// <summary>
        /// Reads and converts the block and no-street inputs, scales them, then hands a subdivision
        /// to CreateSubdivision, which computes and sets the output.
        /// </summary>
        private void SolveParcels(IGH_DataAccess DA)
        {
            // scale transform
            Vector2d scaleFactorMrTransformer = new Vector2d(100, 100);
            // Coordinates are multiplied by this factor before subdivision and divided by it on
            // output, e.g. (3.5, 2) becomes (35, 20) and then back again.
            scaleFactorMrTransformer = new Vector2d(10, 10);


            // CREATE NO STREET DATA
            List<Rhino.Geometry.Curve> rNoStreets = new List<Rhino.Geometry.Curve>();
            List<ZalmeVan.Geometry.Line2D> noStreets = new List<Line2D>();
            // If input 4 is empty, noStreets stays empty and is still passed on to the parameters.
            if (DA.GetDataList(4, rNoStreets))
            {
                foreach (Curve e in rNoStreets)
                {
                    if (e != null)
                    {

                        // A rhino curve can have multiple branches 
                        // we are asuming one segment, which is a typical case
                        Rhino.Geometry.Polyline poly = null;
                        List<Vector2d> pts = new List<Vector2d>();

                        // A curve that is not a polyline adds no points, so it produces no
                        // segments.
                        if (e.TryGetPolyline(out poly))
                        {
                            for (int j = 0; j < poly.Count; j++)
                            {
                                Point3d pt = poly[j];
                                pts.Add(new Vector2d(pt.X, pt.Y) * scaleFactorMrTransformer);
                            }
                        }

                        // convert to line2d 
                        for (int j = 0; j < pts.Count - 1; j++)
                        {
                            Line2D line = new Line2D(pts[j], pts[j + 1]);
                            noStreets.Add(line);
                        }
                    }
                }
            }


            ////////////////////////////////////////////////////////////
            // CREATE POLYGON DATA

            List<Grasshopper.Kernel.Types.GH_Curve> rPolygons = new List<GH_Curve>();
            // Without block curves no subdivision is made and the output is not set.
            if (DA.GetDataList(0, rPolygons))
            {
                List<ZalmeVan.Geometry.Poly2D> regions = new List<Poly2D>();

                foreach (GH_Curve e in rPolygons)
                {
                    if (e != null)
                    {
                        // CONVERT TO RHINO GEOMETRY
                        Rhino.Geometry.Curve boundary;
                        e.CastTo(out boundary);

                        // Each block outline is read as a polyline, whatever kind of curve holds it.
                        boundary.TryGetPolyline(out Rhino.Geometry.Polyline blockPolyline);
                        var blockCurve = new PolylineCurve(blockPolyline);
                        var localNodePoints = new List<Vector2d>();

                        // CONVERT TO V2D
                        for (var i = 0; i < (blockCurve.PointCount - 1); i++) // last point is the same as the first
                        {
                            var point = blockCurve.Point(i);
                            localNodePoints.Add(new Vector2d(point.X, point.Y));
                        }


                        // The vertex ring is stored open, e.g. a closed square with 5 polyline
                        // points gives 4 vertices.
                        ZalmeVan.Geometry.Poly2D poly2D = new ZalmeVan.Geometry.Poly2D(localNodePoints.ToArray());
                        regions.Add(poly2D);

                    }
                }

                // CONVERT REGIONS TO SUBDIVISION
                IList<OpenTK.Vector2d[]> poly_graph = GeometryConverter.ToListofVector2dArray(regions);


                // Scaling writes straight back into the arrays held by poly_graph, so the
                // subdivision receives the scaled coordinates.
                for (int j = 0; j < poly_graph.Count; j++)
                {
                    Vector2d[] curve = poly_graph[j];
                    for (int i = 0; i < curve.Length; i++)
                    {

                        Vector2d temp =curve[i];

                        poly_graph[j][i] = temp * scaleFactorMrTransformer;

                    }
                }



                    {
                        Subdivision subgrah = Subdivision.FromPolygons(poly_graph, 0);

                    CreateSubdivision(subgrah, DA, noStreets, scaleFactorMrTransformer);
                }

            }


        }

        /// <summary>
        /// Builds the plot parameters, solves an STree over the subdivision, gathers parcels and
        /// building footprints, then sets output 0 to the parcel outlines in input units.
        /// </summary>
        public void CreateSubdivision(Subdivision subGraph, IGH_DataAccess DA, List<Line2D> noStreets, Vector2d _scaleFact)
        {

            List<Vector2d> vList = new List<Vector2d>();
            List<List<Vector2d>> parcels = new List<List<Vector2d>>();
            List<Vector2d[]> buildings = new List<Vector2d[]>();

            // PLOT GENERATION PARAMETERS
            var minparcelsize = 2000.0;         // this is the minimum area usefull for housing
            double rot = 1;
            // GetData leaves the default in place when input 1 supplies no value; inputs 2 and 3
            // work the same way.
            DA.GetData(1, ref rot);

            double deltaRot = 0;
            DA.GetData(2, ref deltaRot);

            double gapSize = 0.3;
            int bWidth = 10;                    // subdivision step
            int streetWidth = 15;               // roadsize
            //Considerations for Street Width: Main Streets: 24 - 26 feet	Thoroughfares: 20 - 24 feet	Neighborhood streets: 16 - 18 feet (30 - 36 feet road to road)	Alleys: 11 to 20 feet

            double externalOffset = 0;
            double internalOffset = 0;
            int randomLevel = 0;

            double maxBlockArea = 50.0;
            DA.GetData(3, ref maxBlockArea);

            double maxPlotArea = 80;

            //scale the parameters that do not scale automtomatically
            double scaleFactor = _scaleFact.X;
            // Lengths are multiplied once by the scale factor, and the minimum parcel area by its
            // square, e.g. 2000 × 10 × 10 = 200000. Max block and plot areas are multiplied once,
            // e.g. 50 becomes 500.
            Parameter para = new Parameter(rot * scaleFactor, minparcelsize * scaleFactor * scaleFactor, deltaRot * scaleFactor,
                    externalOffset * scaleFactor, internalOffset * scaleFactor, gapSize * scaleFactor, bWidth * scaleFactor, streetWidth * scaleFactor, maxBlockArea * scaleFactor, maxPlotArea * scaleFactor, scaleFactor, noStreets);




            // SOLVE GRID
            Vector2d[][] regions = subGraph.ToPolygons();

            // All later results are read from this tree: cell polygons, leaf nodes, regions and
            // building blocks.
            STree GRIDS = new STree(subGraph, para);




            // OUTPUTS
            Vector2d[][] gridcells = GRIDS.ToPolygons();
            List<Node> nodes = GRIDS.Leaves;
            List<Polygon> regionIDs = GRIDS.Regions.ToList();
            Frontage = GRIDS.BuildingBlocks;


            // PARCELS
            for (int i = 0; i < gridcells.GetLength(0); i++)
            {
                vList = gridcells[i].ToList();
                parcels.Add(vList);
            }

            // DEAD SPACE
            for (int i = 0; i < regions.GetLength(0); i++)
            {
                Polygon newPoly = new Polygon(regions[i]);
                double areaPoly = newPoly.GetArea();

                // Blocks below the scaled minimum are kept whole as parcels, e.g. a 40×40 input
                // block scales to 400×400 = 160000 < 200000 and is added unchanged.
                if (areaPoly < minparcelsize * scaleFactor * scaleFactor)
                {
                    vList = regions[i].ToList();
                    parcels.Add(vList);
                }
            }

            // BUILDINGS
            List<GH_ObjectWrapper> obj_wrappers = new List<GH_ObjectWrapper>();
            int cc = 1;
            foreach (Node nd in nodes)
            {
                if (nd.Building != null)
                {
                    // randomLevel 0 takes the first building variant of each node; nodes with no
                    // building, or with an empty footprint, are skipped.
                    if (nd.Building[randomLevel] != null)
                        if (nd.Building[randomLevel].Vertices.Length != 0)
                        {
                            Vector2d[] array = nd.Building[randomLevel].Vertices;
                            buildings.Add(array);

                            Polygon root = nd.RootRegion;
                            // The group tag is the index of the node's root region in the tree's
                            // region list, or -1 if that region is not found.
                            int i = regionIDs.IndexOf(root);

                            Dictionary<string, object> data = new Dictionary<string, object>
                        {
                    { "layer:", "buildings" },
                    { "static:", false },
                    { "group:",i.ToString() }
                        };
                            obj_wrappers.Add(new GH_ObjectWrapper(data));
                            cc++;
                        }
                }
            }

            

            // OUTPUT TREES
            
            // PARCELS
            Vector2d _scaleFactmrT = new Vector2d(1 / _scaleFact.X, 1 / _scaleFact.Y);


            List<Rhino.Geometry.PolylineCurve> lines = new List<Rhino.Geometry.PolylineCurve>();

            foreach (List<Vector2d> item in parcels)
            {
                List<Point3d> tempList = new List<Point3d>();

                for (int i = 0; i < item.Count; i++)
                {
                    // Multiplying by the reciprocal factor (0.1 for a factor of 10) returns points
                    // to input units.
                    Vector2d tempPoint = item[i] * _scaleFactmrT;
                    tempList.Add(new Point3d(tempPoint.X, tempPoint.Y, 0));

                }
                // Repeating the first point closes the polyline, so each parcel must have at least
                // one vertex.
                Vector2d p = item[0] * _scaleFactmrT;
                tempList.Add(new Point3d(p.X, p.Y, 0));
                var pLine = new PolylineCurve(tempList);
                lines.Add(pLine);

            }

            // BUILDINGS
            List<Rhino.Geometry.PolylineCurve> lines2 = new List<Rhino.Geometry.PolylineCurve>();

            foreach (Vector2d[] item in buildings)
            {
                List<Point3d> tempList = new List<Point3d>();

                for (int i = 0; i < item.Length; i++)
                {
                    Vector2d tempPoint = item[i] * _scaleFactmrT;
                    tempList.Add(new Point3d(tempPoint.X, tempPoint.Y, 0));

                }
                Vector2d p = item[0] * _scaleFactmrT;
                tempList.Add(new Point3d(p.X, p.Y, 0));
                var pLine = new PolylineCurve(tempList);
                lines2.Add(pLine);

            }
            DA.SetDataList(0, lines);
        }





    }
}
