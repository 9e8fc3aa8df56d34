/*
 * Exposes a street-tree generator as a Grasshopper component. It reads its labels and parameter
 * descriptions from shared XML metadata. When solved, it reads a parameter set, a boundary
 * polyline and a starting segment. It turns the boundary into a Poly2D and builds a randomised
 * root node on the segment. The resulting SynthesisTree's segments are written to output 0 as flat
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

using Grasshopper.Kernel;
using OpenTK;
using Rhino.Geometry;
using System.Xml.Linq;
using UrbanFabricSynthesis.SynthesisTreeEssentials;
using System.Windows.Forms;


namespace UrbanFabricSynthesis
{
    /// <summary>
    /// This Class Generate Urban Street Tree within a Certain Boundary
    /// </summary>

    public class C_SynthesisTree : GH_Component
    {
        #region Constructor
        public System.Xml.Linq.XElement meta;
        /// <summary>
        /// Initializes a new instance of the C_SynthesisTree Class
        /// </summary>
        public C_SynthesisTree()
          : base("", "", "", "", "")
        {
            // Subscribes the shared resolver to assembly loading for the whole app domain before
            // any shared resource or metadata is touched.
            AppDomain.CurrentDomain.AssemblyResolve += new System.ResolveEventHandler(SharedResources.SharedUtils.resolve);

            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "C_SynthesisT");

            // Each label comes from a child element of the metadata; a missing element would make
            // Element return null and Value throw.
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value + "\nv.";
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;

        }
        #endregion

        #region Properties
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.C_SynthesisTree;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{7FE65896-306C-4F0A-86A9-136FB0A3160C}"); }
        } 
        #endregion

        #region Protected Methods
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Metadata is loaded again here because the base GH_Component constructor registers
            // parameters before this class's constructor body assigns meta.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "C_SynthesisT");
            List<System.Xml.Linq.XElement> inputs = meta.Element("inputs").Elements("input").ToList();
            // Input order matters: 0 is the parameter set, 1 the boundary curve and 2 the initial
            // segment, and Initialize reads them by these indices.
            pManager.AddGenericParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddCurveParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item);
            pManager.AddCurveParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "C_SynthesisT");
            List<System.Xml.Linq.XElement> outputs = meta.Element("outputs").Elements("output").ToList();
            // Output 0 receives the tree lines through SetDataList; output 1 is registered but not
            // written in this class.
            pManager.Register_GeometryParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.Register_GenericParam((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            UrbanFabricsGeneration(DA);
        }
        #endregion


        #region Private Method
        
        /// <summary>
        /// All in one function
        /// </summary>
        private void UrbanFabricsGeneration(IGH_DataAccess DA)
        {
            Initialize(DA);
        }

        /// <summary>
        /// The whole solve happens here, reading inputs 0, 1 and 2 in order and writing output 0
        /// only when input 2 yields a polyline.
        /// </summary>
        private void Initialize(IGH_DataAccess DA)
        {
            // Define the Parameters Container
            CustomizedParameters parameters = new CustomizedParameters();

            // Grab the Inputs values from the Component Reference

            DA.GetData(0, ref parameters);

            // Polygon Bounding Box
            Curve crv1 = null;
            // Stays an empty polygon when input 1 is missing or is not a polyline.
            ZalmeVan.Geometry.Poly2D boundingPoly = new ZalmeVan.Geometry.Poly2D();

            // Change the Polyline into Poly2D
            if (DA.GetData(1, ref crv1))
            {
                Polyline polyline;
                if (crv1.TryGetPolyline(out polyline))
                {
                    var polyLine = new PolylineCurve(polyline);
                    var pts = new List<Vector2d>();
                    // The loop stops one point short because a closed polyline repeats its first
                    // point at the end; a square with five stored points gives four vertices.
                    for (var i = 0; i < polyLine.PointCount - 1; i++)
                    {
                        var pt = polyLine.Point(i);
                        pts.Add(new Vector2d(pt.X, pt.Y));
                    }

                    // Z coordinates are dropped, so the boundary is treated as lying in the XY
                    // plane.
                    boundingPoly = new ZalmeVan.Geometry.Poly2D(pts.ToArray());
                }
            }

            // Initialize the Input Street Synthesis Tree
            // Initial Segment for the Synthesis Tree
            Curve crv2 = null;
            // If input 2 is missing or not a polyline, this stays null and no output is set.
            SynthesisTreeNode firstNode = null;

            if (DA.GetData(2, ref crv2))
            {
                Polyline polyline = null;

                if (crv2.TryGetPolyline(out polyline))
                {
                    // Only the polyline's first and last points are kept, so intermediate vertices
                    // of the start curve are ignored.
                    ZalmeVan.Geometry.Line2D iniSegment = new ZalmeVan.Geometry.Line2D(
                        polyline.First.X,
                        polyline.First.Y,
                        polyline.Last.X,
                        polyline.Last.Y
                        );

                    // Randomly Initialize the Root Node Parameters
                    var rnd = new AForge.ThreadSafeRandom();

                    // Parameters for the Initial Node
                    double rootLength = rnd.Next(parameters._maxLength) + parameters._minLength;
                    // With _angleRange 90, Next(90) yields 0 to 89 and the integer half is 45,
                    // giving a root angle from -45 to 44.
                    double rootAngle = rnd.Next(parameters._angleRange) - parameters._angleRange / 2;
                    // With _nChildren 3 this is Next(2)+1, so the root gets 1 or 2 children.
                    int nChildren = rnd.Next(parameters._nChildren - 1) + 1;

                    // The root has index 0 and no parent.
                    firstNode = new SynthesisTreeNode(0, rootLength, rootAngle, nChildren, null);

                    // Push the Rigth Direction of the Input Street Segement
                    firstNode.StreetSegment = iniSegment;
                    firstNode.Closed = false;

                    // When the segment's End lies outside the boundary, Start and End are swapped,
                    // so End becomes the former Start point.
                    if (!ZalmeVan.Geometry.GeoAlgorithms2D.PointInPolygon(firstNode.StreetSegment.End, boundingPoly))
                    {
                        // The old Start is held first because it is overwritten on the next line.
                        var tempStart = firstNode.StreetSegment.Start;
                        firstNode.StreetSegment.Start = firstNode.StreetSegment.End;
                        firstNode.StreetSegment.End = tempStart;
                    }

                    // Initialize the Syhthesis Tree Object
                    SynthesisTree synTree = new SynthesisTree(parameters, boundingPoly, firstNode);
                    // Organize the Output
                    List<Line> lines = new List<Line>();
                    // Each 2D segment of the tree becomes a Rhino line at z = 0.
                    for (int i = 0; i < synTree.SynthesisTreeGeometry.Count; i++)
                    {
                        var curLine = synTree.SynthesisTreeGeometry[i];
                        lines.Add(new Line(curLine.Start.X, curLine.Start.Y, 0, curLine.End.X, curLine.End.Y, 0));
                    }
                    DA.SetDataList(0, lines);
                }

            }

        }

        #endregion
    }
}
