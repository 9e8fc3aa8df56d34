/*
 * Builds a street-network chromosome for the optimisation tools from Grasshopper inputs. Each
 * solve creates a fresh ChromosomeNetworkMulti and fills its border, starting graph and growth
 * settings from eleven inputs read by fixed index. It then calls Generate and outputs that single
 * object. Parameter labels come from the "StreetNetworkSynthesisT" XML entry, so input index n in
 * RegisterInputParams, the n-th XML input and DA.GetData(n) must stay aligned. Curves are reduced
 * to 2D by keeping only X and Y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using OptimizationGH;
using ZalmeVan.Geometry;
using OpenTK;
using QuickGraph;
using System.Xml.Linq;
using SharedResources;

namespace UrbanFabricSynthesis
{
    public class C_ChromosomeStreetNetwork : GH_Component
    {
        public XElement meta = null;     // meta information of the component. Loaded from XML resource file

        /// <summary>
        /// Initializes a new instance of the C_ChromosomeStreetNetwork class.
        /// </summary>
        public C_ChromosomeStreetNetwork() : base("", "", "", "", "")
        {
            // Hooks SharedUtils.resolve into assembly loading before any resource lookup; each new
            // instance subscribes it once more.
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkSynthesisT");

            // Each of these elements must exist in the XML entry, or reading Value from a missing
            // element throws and the component cannot be created.
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }
        
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return SharedResources.Properties.Resources.StreetNetworkSynthesis_Ch; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{f0c81d67-7e17-4850-8cac-57db82303459}"); }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Reloaded here because Grasshopper's component base constructor registers parameters
            // before this constructor body has assigned meta.
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkSynthesisT");

            // Entries are used by position, so inputs[0] to inputs[10] must exist and be in the
            // same order as the parameters below.
            var inputs = meta.Element("inputs").Elements("input").ToList();

            //Barrier
            pManager.AddCurveParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item);
            // Every input is optional. Unconnected inputs that carry a default (indices 2 to 7, 9
            // and 10) still return that default from GetData, while 0, 1 and 8 report no data.
            pManager[0].Optional = true;

            //Network
            pManager.AddCurveParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.list);
            pManager[1].Optional = true;

            //Min length
            pManager.AddIntegerParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.item, 30);
            pManager[2].Optional = true;

            //Max length
            pManager.AddIntegerParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.item, 100);
            pManager[3].Optional = true;

            //Min Distance
            pManager.AddIntegerParameter((string)inputs[4].Attribute("name"), (string)inputs[4].Attribute("nickname"), (string)inputs[4].Attribute("description"), GH_ParamAccess.item, 20);
            pManager[4].Optional = true;

            //Angle Range
            pManager.AddIntegerParameter((string)inputs[5].Attribute("name"), (string)inputs[5].Attribute("nickname"), (string)inputs[5].Attribute("description"), GH_ParamAccess.item, 10);
            pManager[5].Optional = true;

            //Max Loose ends
            pManager.AddIntegerParameter((string)inputs[6].Attribute("name"), (string)inputs[6].Attribute("nickname"), (string)inputs[6].Attribute("description"), GH_ParamAccess.item, 4);
            pManager[6].Optional = true;

            //Max Depth
            pManager.AddIntegerParameter((string)inputs[7].Attribute("name"), (string)inputs[7].Attribute("nickname"), (string)inputs[7].Attribute("description"), GH_ParamAccess.item, 7);
            pManager[7].Optional = true;

            //New Borders
            pManager.AddCurveParameter((string)inputs[8].Attribute("name"), (string)inputs[8].Attribute("nickname"), (string)inputs[8].Attribute("description"), GH_ParamAccess.item);
            pManager[8].Optional = true;

            //Nr Arms Probability
            pManager.AddNumberParameter((string)inputs[9].Attribute("name"), (string)inputs[9].Attribute("nickname"), (string)inputs[9].Attribute("description"), GH_ParamAccess.item, 1);
            pManager[9].Optional = true;

            //Seed
            pManager.AddIntegerParameter((string)inputs[10].Attribute("name"), (string)inputs[10].Attribute("nickname"), (string)inputs[10].Attribute("description"), GH_ParamAccess.item, -1);
            pManager[10].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkSynthesisT");

            var outputs = meta.Element("outputs").Elements("output").ToList();

            // Only one output is registered, and it takes its labels from the second XML output
            // entry, outputs[1]; index 0 in SolveInstance refers to this parameter.
            pManager.Register_GenericParam((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"));
        }

        /// <summary>
        /// Replaced at the start of every solve, so nothing carries over between solves; Initialize
        /// fills it through this field.
        /// </summary>
        ChromosomeNetworkMulti _chromosome;

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _chromosome = new ChromosomeNetworkMulti();
            Initialize(DA);

            // The whole chromosome, already generated, is passed out as one generic item.
            DA.SetData(0, _chromosome);
        }

        /// <summary>
        /// Initializes the component
        /// </summary>
        private void Initialize(IGH_DataAccess DA)
        {
            //init values
            var xSize = 10;
            var ySize = 800;
            var zSize = 1000;

            // This border is used when input 0 is missing or is not a polyline; the rectangle
            // comes from the fixed numbers above.
            _chromosome.Border = new Rect2D(xSize, ySize, zSize, ySize).ToPoly2D();

            // Border
            Curve curve = null;
            if (DA.GetData(0, ref curve))
            {
                Polyline polyline;
                // Curves that cannot be read as a polyline leave the default border in place.
                if (curve.TryGetPolyline(out polyline))
                {
                    var c = new PolylineCurve(polyline);
                    var points = new List<Vector2d>();
                    // Stops one short of PointCount, dropping the last vertex, which on a closed
                    // polyline repeats the first.
                    for (int i = 0; i < c.PointCount - 1; i++)
                    {
                        var p = c.Point(i);
                        points.Add(new Vector2d(p.X, p.Y));
                    }
                    _chromosome.Border = new Poly2D(points.ToArray());
                } 
            }

            //Network
            _chromosome.InitalNetwork = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>();

            var temp = new List<Curve>();
            // When input 1 supplies curves, only their polylines form the start network; otherwise
            // a single default edge is placed near the border centroid.
            if (DA.GetDataList(1, temp))
            {
                foreach (var item in temp)
                {
                    if (item != null)
                    {
                        Polyline polyline = null;
                        var c = new List<Vector2d>();
                        // A curve that is not a polyline leaves c empty, so the edge loop below
                        // adds nothing for it.
                        if (item.TryGetPolyline(out polyline))
                        {
                            for (int i = 0; i < polyline.Count; i++)
                            {
                                var p = polyline[i];
                                c.Add(new Vector2d(p.X, p.Y));
                            }
                        }

                        // Each consecutive vertex pair becomes one undirected edge, so a 4-point
                        // polyline gives 3 edges. AddVerticesAndEdge adds missing endpoints, and
                        // endpoints with exactly equal coordinates on different curves become one
                        // shared vertex.
                        for (int i = 0; i < c.Count - 1; i++)
                        {
                            var edge = new UndirectedEdge<Vector2d>(c[i], c[i + 1]);
                            _chromosome.InitalNetwork.AddVerticesAndEdge(edge);
                        }
                    }
                }
            }
            else
            {
                //Middle
                var middle = GeoAlgorithms2D.Centroid(_chromosome.Border.PointsFirstLoop.ToList());

                var start = new Vector2d[2];
                // Places a horizontal edge 50 units long, 20 units above the centroid: for a
                // centroid at (100, 50) the edge runs from (80, 70) to (130, 70).
                start[0] = new Vector2d(-20 + middle.X, 20 + middle.Y);
                start[1] = new Vector2d(30 + middle.X, 20 + middle.Y);
                var edge = new UndirectedEdge<Vector2d>(start[0], start[1]);
                _chromosome.InitalNetwork.AddVerticesAndEdge(edge);
            }

            //Min length
            var lengthMin = 30;
            // The local value before each GetData is only a fallback. With the registered defaults
            // GetData normally succeeds and overwrites it, and a failed read leaves the
            // chromosome's own property unchanged.
            if (DA.GetData(2, ref lengthMin))
            {
                _chromosome.MinLength = lengthMin;
            }
            //Max length
            var lengthMax = 100;
            if (DA.GetData(3, ref lengthMax))
            {
                _chromosome.MaxLength = lengthMax;
            }
            //Min Distance
            var newBranchLengthThreshold = 20;
            if (DA.GetData(4, ref newBranchLengthThreshold))
            {
                _chromosome.MinDistance = newBranchLengthThreshold;
            }
            //Max angle range
            var maxAngleRange = 10;
            if (DA.GetData(5, ref maxAngleRange))
            {
                _chromosome.AngleRange = maxAngleRange;
            }
            //Max Loose ends
            var intNrBranchesMax = 4;
            if (DA.GetData(6, ref intNrBranchesMax))
            {
                _chromosome.MaxArms = intNrBranchesMax;
            }
            //Max Depth
            var depth = 7;
            if (DA.GetData(7, ref depth))
            {
                _chromosome.TreeDepth = depth;
            }

            //Read In new borders
            _chromosome.OuterBorder = null;
            Curve borderTry = null;
            if (DA.GetData(8, ref borderTry))
            {
                // Only an exact PolylineCurve is accepted here, while the border input also
                // converts other curves through TryGetPolyline; any other curve type leaves
                // OuterBorder null. The last vertex is dropped as for the border.
                if(borderTry.GetType() == typeof(PolylineCurve))
                {
                    var c = (PolylineCurve)borderTry;
                    var points = new List<Vector2d>();
                    for (int i = 0; i < c.PointCount - 1; i++)
                    {
                        var p = c.Point(i);
                        points.Add(new Vector2d(p.X, p.Y));
                    }
                    _chromosome.OuterBorder = new Poly2D(points.ToArray());
                }
                
            }

            //Nr Arms
            var NrArms = 1.0;
            if (DA.GetData(9, ref NrArms))
            {
                // Narrowed from double to float.
                _chromosome.NrArmsProbab = (float)NrArms;
            }

            //Seed
            var intSeed = -1;
            if (DA.GetData(10, ref intSeed))
            {
                _chromosome.Seed = intSeed;
            }

            //Generate
            _chromosome.Generate(-1); //Do not init
        }
    }
}
