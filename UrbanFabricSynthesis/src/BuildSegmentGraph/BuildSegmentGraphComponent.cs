/*
 * Grasshopper component that takes a CBuilder and builds a new CBuilder from it. It sets length,
 * angle and added-edge coefficients and a cost list on the new builder, builds its graph adjacency
 * matrix, and outputs it with optional geometry. Names and descriptions for the component and
 * every parameter come from an XML block looked up by c_id and read by position, so the XML order
 * must match the registration order. The inverse flag adds the inverse graph's segments as lines.
 * The path flag groups path segment ids by end point into a tree, with a point and a degree value
 * per group.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel.Types;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Rhino.Geometry;
using System.Xml.Linq;
using SharedResources;
using Grasshopper.Kernel.Data;
using CityGraphLibrary2;

namespace BuildSegmentGraph
{
    public class BuildSegmentGraphComponent : GH_Component
    {
        /// <summary>
        /// Key for this component's metadata in the CityGraph XML; the constructor and both
        /// registration methods read it.
        /// </summary>
        public static string c_id = "2. BuildGraph";
        public XElement meta;
        /// <summary>
        /// Initializes a new instance of the BuildSegmentGraphComponent class.
        /// </summary>
        public BuildSegmentGraphComponent()
          : base("", "", "", "", "")
        {
            // The base constructor gets empty strings, and the real texts are filled in here; the
            // description gets a newline and the version appended.
            meta = SharedUtils.getXML("CityGraph", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv." + CUtils.Version;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Inputs are read by index 0 to 6, so the XML block needs at least seven input
            // elements in registration order.
            meta = SharedUtils.getXML("CityGraph", c_id);
            List<XElement> inputsXML = meta.Element("inputs").Elements("input").ToList();

            pManager.AddGenericParameter(
                (string)inputsXML.ElementAt(0).Attribute("name"),
                (string)inputsXML.ElementAt(0).Attribute("nickname"),
                (string)inputsXML.ElementAt(0).Attribute("description"),
                GH_ParamAccess.item);

            pManager.AddNumberParameter(
                (string)inputsXML.ElementAt(1).Attribute("name"),
                (string)inputsXML.ElementAt(1).Attribute("nickname"),
                (string)inputsXML.ElementAt(1).Attribute("description"),
                GH_ParamAccess.item,
                0);
            pManager.AddNumberParameter(
                (string)inputsXML.ElementAt(2).Attribute("name"),
                (string)inputsXML.ElementAt(2).Attribute("nickname"),
                (string)inputsXML.ElementAt(2).Attribute("description"),
                GH_ParamAccess.item,
                1);
            pManager.AddNumberParameter(
                (string)inputsXML.ElementAt(3).Attribute("name"),
                (string)inputsXML.ElementAt(3).Attribute("nickname"),
                (string)inputsXML.ElementAt(3).Attribute("description"),
                GH_ParamAccess.item,
                0);
            pManager.AddNumberParameter(
                (string)inputsXML.ElementAt(4).Attribute("name"),
                (string)inputsXML.ElementAt(4).Attribute("nickname"),
                (string)inputsXML.ElementAt(4).Attribute("description"),
                GH_ParamAccess.list);
            pManager.AddBooleanParameter(
                (string)inputsXML.ElementAt(5).Attribute("name"),
                (string)inputsXML.ElementAt(5).Attribute("nickname"),
                (string)inputsXML.ElementAt(5).Attribute("description"),
                GH_ParamAccess.item,
                false);
            pManager.AddBooleanParameter(
                (string)inputsXML.ElementAt(6).Attribute("name"),
                (string)inputsXML.ElementAt(6).Attribute("nickname"),
                (string)inputsXML.ElementAt(6).Attribute("description"),
                GH_ParamAccess.item,
                false);
            // Only input 0 is required. A missing optional input keeps its registered default (0,
            // 1, 0, false, false), and input 4 gives an empty list.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("CityGraph", c_id);
            // Outputs are read by index 0 to 5, so at least six output elements are needed.
            List<XElement> outputsXML = meta.Element("outputs").Elements("output").ToList();

            pManager.AddGenericParameter(
                (string)outputsXML.ElementAt(0).Attribute("name"),
                (string)outputsXML.ElementAt(0).Attribute("nickname"),
                (string)outputsXML.ElementAt(0).Attribute("description"),
                GH_ParamAccess.item);

            pManager.AddLineParameter(
                (string)outputsXML.ElementAt(1).Attribute("name"),
                (string)outputsXML.ElementAt(1).Attribute("nickname"),
                (string)outputsXML.ElementAt(1).Attribute("description"),
                GH_ParamAccess.list);
            pManager.AddTextParameter(
                (string)outputsXML.ElementAt(2).Attribute("name"),
                (string)outputsXML.ElementAt(2).Attribute("nickname"),
                (string)outputsXML.ElementAt(2).Attribute("description"),
                GH_ParamAccess.list);
            pManager.AddPointParameter(
                (string)outputsXML.ElementAt(3).Attribute("name"),
                (string)outputsXML.ElementAt(3).Attribute("nickname"),
                (string)outputsXML.ElementAt(3).Attribute("description"),
                GH_ParamAccess.list);
            // Degree values, one per grouped end point, in the same order as output 3.
            pManager.AddIntegerParameter(
                (string)outputsXML.ElementAt(4).Attribute("name"),
                (string)outputsXML.ElementAt(4).Attribute("nickname"),
                (string)outputsXML.ElementAt(4).Attribute("description"),
                GH_ParamAccess.list);
            // Tree output: branch {i} holds the segment ids that end at point i of output 3.
            pManager.AddIntegerParameter(
                (string)outputsXML.ElementAt(5).Attribute("name"),
                (string)outputsXML.ElementAt(5).Attribute("nickname"),
                (string)outputsXML.ElementAt(5).Attribute("description"),
                GH_ParamAccess.tree);
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CBuilder cb = null;
            CBuilder cbb = null;
            // With no builder on input 0, the method returns before any output is set.
            if (!DA.GetData(0, ref cb)) return;
            // Later steps work on this new instance, so the coefficient fields below are set on
            // cbb and not on the incoming builder.
            cbb = new CBuilder(cb);
            // These initial values match the registered defaults, so they stand if GetData returns
            // false.
            double lngCf = 0;
            double angCf = 1;
            double adEdgCf = 0;
            DA.GetData(1, ref lngCf);
            DA.GetData(2, ref angCf);
            DA.GetData(3, ref adEdgCf);
            cbb.lngCf = lngCf;
            cbb.angCf = angCf;
            cbb.adEdgCf = adEdgCf;
            List<double> adCost = new List<double>();
            DA.GetDataList(4, adCost);
            Boolean inverse = false;
            DA.GetData(5, ref inverse);
            Boolean pathRack = false;
            DA.GetData(6, ref pathRack);

            // Runs before the matrix build, so anything it sets on cbb is already in place when
            // the build reads the builder.
            CUtils.CreateADCostList(cbb, adCost);

            // The coefficients go in both as fields set above and as arguments.
            cbb.BuildGraphAdjacencyMatrix(lngCf, angCf, adEdgCf, inverse);
            List<Line> lines = new List<Line>();
            // Without the inverse flag, output 1 stays an empty list; output 2 is still set from
            // InverseGraphTags.
            if (inverse)
            {
                foreach (CLine cL in cbb.InverseGraphGeometry)
                {
                    CPoint pt1 = cL.From;
                    CPoint pt2 = cL.To;
                    lines.Add(new Line(new Point3d(pt1.X, pt1.Y, pt1.Z), new Point3d(pt2.X, pt2.Y, pt1.Z)));
                }
            }

            List<CPoint> nodeH = new List<CPoint>();
            Dictionary<int, int> degree = new Dictionary<int, int>();
            DataTree<int> pRack = new DataTree<int>();
            int curAd = 0;
            // Example: segments s0 to A, s1 to B and s2 to A give nodeH [A, B], branch {0} with
            // the ids of s0 and s2, branch {1} with s1, and degrees taken from s0 and s1.
            if (pathRack)
            {
                foreach (CLine seg in cbb.PathsVector)
                {
                    // Counts the entries in this segment's adjacency row that are not positive
                    // infinity.
                    int deg = cbb.Graph.AdjacencyMatrix[seg.VectorId].Count(a => a != Double.PositiveInfinity);
                    GH_Path pth;
                    if (!nodeH.Contains(seg.To))
                    {
                        nodeH.Add(seg.To);
                        degree.Add(curAd, deg);
                        pth = new GH_Path(curAd);
                        // A flipped segment is recorded under its FlippedSegment's ObjectId.
                        pRack.Add(seg.IsFlipped ? seg.FlippedSegment.ObjectId : seg.ObjectId, pth);
                        curAd++;
                    }
                    else if (nodeH.IndexOf(seg.To) != -1)
                    {
                        // A segment ending at a point already seen joins that point's branch, and
                        // only the first segment to reach a point sets its degree.
                        pth = new GH_Path(nodeH.IndexOf(seg.To));
                        int segTag = seg.ObjectId;
                        if (seg.IsFlipped)
                        {
                            segTag = seg.FlippedSegment.ObjectId;
                        }
                        pRack.Add(segTag, pth);
                    }
                }
            }

            DA.SetData(0, cbb);
            DA.SetDataList(1, lines);
            DA.SetDataList(2, cbb.InverseGraphTags);
            DA.SetDataList(3, nodeH.Select(s => new Point3d(s.X, s.Y, s.Z)));
            // Keys run from 0 up in order, so degree i matches point i, and each reported value is
            // the count plus one.
            DA.SetDataList(4, degree.OrderBy(s => s.Key).Select(s => s.Value + 1));
            DA.SetDataTree(5, pRack);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.CG_3_build_graph;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{d5439506-47e3-402b-b477-9d650598d6ea}"); }
        }
    }
}
