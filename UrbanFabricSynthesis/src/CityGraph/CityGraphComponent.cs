/*
 * Grasshopper component that builds a graph from input line segments and computes the network
 * measures selected by a 10-bit mask. The checkbox attributes edit the mask in MaskInputString,
 * Write and Read save and restore it, and each solve converts it to an integer. SolveInstance runs
 * a fixed pipeline on a CBuilder: convert and split the paths, number the segments, build the
 * adjacency matrix, compute shortest paths and merge edges, then map the origin and destination
 * inputs to ids and compute results either across all of them or pairwise. DefineFlags resets the
 * static Measures bit values before each solve so they agree with the checkbox flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino.Geometry;
using CityGraphLibrary2;

namespace CityGraph
{
    public class CityGraphComponent : GH_Component
    {
        /// <summary>
        /// Parsed component metadata; the names, descriptions and input and output labels are read
        /// from it by position.
        /// </summary>
        public XElement MetaTable;
        public List<CCheckBox> MeasureCheckBoxes;
        /// <summary>
        /// Order matters: each code's bit is 1 shifted left by its index in this list, so BC is 1,
        /// CC 2, G 4, and so on up to OG at 512.
        /// </summary>
        public List<string> Mask = new List<string> { "BC", "CC", "G", "BW", "CW", "DEG", "PTH", "TG", "TT", "OG" };
        public Dictionary<string, int> MaskFlags;
        /// <summary>
        /// One character per flag, with BC in the last character; this string is what gets saved in
        /// the document.
        /// </summary>
        public string MaskInputString = "0000000000";
        /// <summary>
        /// Integer form of the mask, refreshed from MaskInputString on Read and on every solve; it
        /// is 0 until then.
        /// </summary>
        int MaskInputBinary;


        public CityGraphComponent() : base("", "", "", "", "")
        {
            // The metadata has to load first because every display string comes from it, and
            // CUtils.Version is appended to the description.
            MetaTable = SharedResources.SharedUtils.getXML("CityGraph", "CityGraph");
            this.Name = MetaTable.Element("name").Value;
            this.NickName = MetaTable.Element("nickname").Value;
            this.Description = MetaTable.Element("description").Value + "\nv." + CUtils.Version;
            this.Category = MetaTable.Element("category").Value;
            this.SubCategory = MetaTable.Element("subCategory").Value;

            MaskFlags = new Dictionary<string, int>();
            MeasureCheckBoxes = new List<CCheckBox>();
            // Builds the code-to-bit map; MaskInputBinary is still 0 here, so the initial
            // checkboxes are created without any toggle.
            foreach (string flag_element in Mask)
            {
                MaskFlags.Add(flag_element, getMaskFlag(flag_element));
            }

            DefineCheckBoxes(MeasureCheckBoxes, MaskFlags, MaskInputBinary);
        }

        /// <summary>
        /// Creates one checkbox per flag and toggles those whose bit is set in mask_input; e.g.
        /// mask 5 (binary 101) toggles BC (1) and G (4) and leaves the others alone.
        /// </summary>
        private static void DefineCheckBoxes(List<CCheckBox> measureCheckBoxes, Dictionary<string, int> mask_flags, int mask_input)
        {
            foreach (KeyValuePair<string, int> entry in mask_flags)
            {
                CCheckBox Cb = new CCheckBox(entry.Value, entry.Key);
                if ((mask_input & entry.Value) == entry.Value)
                {
                    Cb.swith();
                }
                measureCheckBoxes.Add(Cb);
            }
        }

        private int getMaskFlag(string key)
        {
            // Only called with keys taken from Mask, so index runs from 0 to 9 and the result from
            // 1 to 512.
            int index = Mask.FindIndex(s => s == key);
            return (1 << index);
        }

        public override void CreateAttributes()
        {
            // Installs the attributes that draw the measure checkboxes and handle clicks on them.
            m_attributes = new Attributes_Custom(this);
        }
        #region IO
        public override bool Write(GH_IWriter writer)
        {
            // Only the mask string is stored; the checkbox objects are rebuilt from it on Read.
            try { writer.SetString("MaskInputString", MaskInputString); } catch (Exception e) { }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            try
            {
                // If the key is absent, the existing mask string is kept.
                reader.TryGetString("MaskInputString", ref MaskInputString);
                MaskInputBinary = CUtils.ConvertStringToBinaryInt(MaskInputString);

                // A fresh list replaces the one built in the constructor, so the restored mask
                // decides the checkbox states.
                MeasureCheckBoxes = new List<CCheckBox>();
                DefineCheckBoxes(MeasureCheckBoxes, MaskFlags, MaskInputBinary);

            }
            catch (Exception e) { }
            return base.Read(reader);
        }
        #endregion

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs are added in the order of the metadata's input elements, and SolveInstance
            // reads them by the same indices 0 to 9, so reordering either side breaks the mapping.
            MetaTable = SharedResources.SharedUtils.getXML("CityGraph", "CityGraph");
            List<XElement> inputs = MetaTable.Element("inputs").Elements("input").ToList();
            pManager.AddLineParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.item, 0);
            pManager.AddGenericParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.list);
            pManager.AddGenericParameter((string)inputs[4].Attribute("name"), (string)inputs[4].Attribute("nickname"), (string)inputs[4].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)inputs[5].Attribute("name"), (string)inputs[5].Attribute("nickname"), (string)inputs[5].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)inputs[6].Attribute("name"), (string)inputs[6].Attribute("nickname"), (string)inputs[6].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)inputs[7].Attribute("name"), (string)inputs[7].Attribute("nickname"), (string)inputs[7].Attribute("description"), GH_ParamAccess.item, 0.013);
            pManager.AddBooleanParameter((string)inputs[8].Attribute("name"), (string)inputs[8].Attribute("nickname"), (string)inputs[8].Attribute("description"), GH_ParamAccess.item, false);
            pManager.AddNumberParameter((string)inputs[9].Attribute("name"), (string)inputs[9].Attribute("nickname"), (string)inputs[9].Attribute("description"), GH_ParamAccess.item, 0.0);
            // Only input 0, the path lines, is required; the rest fall back to the defaults given
            // above, or to empty lists for list inputs.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;


        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // These output indices must match the SetDataList and SetDataTree calls at the end of
            // SolveInstance.
            MetaTable = SharedResources.SharedUtils.getXML("CityGraph", "CityGraph");
            List<XElement> outputs = MetaTable.Element("outputs").Elements("output").ToList();
            pManager.AddNumberParameter((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)outputs[2].Attribute("name"), (string)outputs[2].Attribute("nickname"), (string)outputs[2].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)outputs[3].Attribute("name"), (string)outputs[3].Attribute("nickname"), (string)outputs[3].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)outputs[4].Attribute("name"), (string)outputs[4].Attribute("nickname"), (string)outputs[4].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)outputs[5].Attribute("name"), (string)outputs[5].Attribute("nickname"), (string)outputs[5].Attribute("description"), GH_ParamAccess.list);
            pManager.AddGenericParameter((string)outputs[6].Attribute("name"), (string)outputs[6].Attribute("nickname"), (string)outputs[6].Attribute("description"), GH_ParamAccess.list);
            pManager.AddCurveParameter((string)outputs[7].Attribute("name"), (string)outputs[7].Attribute("nickname"), (string)outputs[7].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddTextParameter((string)outputs[8].Attribute("name"), (string)outputs[8].Attribute("nickname"), (string)outputs[8].Attribute("description"), GH_ParamAccess.list);
            pManager.AddCurveParameter((string)outputs[9].Attribute("name"), (string)outputs[9].Attribute("nickname"), (string)outputs[9].Attribute("description"), GH_ParamAccess.list);
        }


        protected override Bitmap Icon { get { return SharedResources.Properties.Resources.CG_All_01; } }
        public override Guid ComponentGuid { get { return new Guid("{f3111a4a-12a1-492d-a359-5bffa1c381ba}"); } }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Sets the shared static Measures flags before the builder runs, so every solve starts
            // with the same bit assignments.
            DefineFlags();
            List<Line> paths = new List<Line>();
            List<Line> obstacles = new List<Line>();
            // Without path lines the solve stops here and the outputs stay empty.
            if (!DA.GetDataList(0, paths)) return;
            double direction_coef = 1;
            double direction_angle = 1;
            double forbidden_angle = 0;

            DA.GetData(1, ref direction_coef);
            DA.GetData(2, ref direction_angle);

            // This component always passes the obstacle list empty.
            CBuilder builder = new CBuilder(paths, obstacles); 
            // The checkbox string is converted once and kept both on the builder and in
            // MaskInputBinary for the geometry-output test at the end.
            builder.Parameters.MaskInput = MaskInputBinary = CUtils.ConvertStringToBinaryInt(MaskInputString);


            builder.Init();
            // 0.1 * 100000 gives a division length of 10000 model units.
            double length = 0.1 * 100000;
            double tolerance = 0.01;
            int type = 0;

            // The builder steps run in a fixed order: split the paths, process them, mark the
            // builder as segment-based and assign ids, and only then build the adjacency matrix.
            builder.DividePathsByLength(length);
            if (type != 0) { builder.GenerateVisibilityPaths(tolerance); }
            builder.ProcessSimpleAllPaths();
            builder.Type = CUtils.BUILDER_TYPE.Segments;
            builder.AssignIds();

            List<double> adlist = new List<double>();
            CUtils.CreateADCostList(builder, adlist);

            // The direction coefficient and angle come from inputs 1 and 2, while the forbidden
            // angle stays fixed at 0.
            builder.BuildGraphAdjacencyMatrix(direction_coef, direction_angle, forbidden_angle);

            // The graph receives both path lists before the shortest-path computation and edge
            // merging that follow.
            builder.Graph._paths_non_vector = builder.PathsNonVector;
            builder.Graph._paths_vector = builder.PathsVector;
            builder.Graph.FloydWarshalParallel();
            builder.Graph.MergeGraphEdges();
            // INPUTS
            List<object> origins = new List<object>();
            List<object> destinations = new List<object>();

            int[] points_origin_ids = null;
            int[] points_destination_ids = null;


            // Origins, destinations, weights, beta, pairwise and radius are read after the graph
            // is built, straight into the builder's lists and parameters; optional inputs left
            // empty give their registered defaults or empty lists.
            DA.GetDataList(3, origins);
            DA.GetDataList(4, destinations);
            DA.GetDataList(5, builder.WeightsOrigin);
            DA.GetDataList(6, builder.WeightsDestination);
            DA.GetData(7, ref builder.Parameters.Beta);
            DA.GetData(8, ref builder.Parameters.Pairwise);
            DA.GetData(9, ref builder.Parameters.Radius);

            builder.Parameters.MaskInput = MaskInputBinary = CUtils.ConvertStringToBinaryInt(MaskInputString);
            builder.Parameters.UseGenerated = false;

            // Weighted measures need weight lists: isGW or isBW requires both origin and
            // destination weights and isCW requires destination weights, and the solve throws when
            // one is missing.
            if (builder.isGW || builder.isBW)
            {
                if (builder.WeightsOrigin.Count() == 0 || builder.WeightsDestination.Count() == 0) { throw new System.InvalidOperationException("Please specify destination and origin weight lists"); }
            }
            if (builder.isCW) { if (builder.WeightsDestination.Count() == 0) { throw new System.InvalidOperationException("Please specify destination weight lists"); } }

            List<Line> last_destination_paths = new List<Line>();

            // Origins and destinations are turned into id arrays against the built graph, and
            // these arrays drive both result modes below.
            builder.ConvertInputToIdArrays(origins, destinations, ref last_destination_paths, out points_origin_ids, out points_destination_ids);

            // Pairwise mode requires equal-length id arrays; e.g. 3 origins and 4 destinations
            // throw instead of computing.
            if (!builder.Parameters.Pairwise)
            {
                builder.ProcessResultAllParallel(points_origin_ids, points_destination_ids);
            }
            else
            {
                if (points_origin_ids.Count() != points_destination_ids.Count())
                {
                    throw new System.InvalidOperationException("Pairwise parameter is set to TRUE. Please make sure that origins and destinations lists have equal number of elements");
                }
                else
                {
                    builder.ProcessResultPairwiceParallel(points_origin_ids, points_destination_ids);
                }
            }

            // Outputs 0 to 8 are always set from whatever the builder produced for the selected
            // measures.
            DA.SetDataList(0, builder.result_bc);
            DA.SetDataList(1, builder.result_cco);
            DA.SetDataList(2, builder.result_gw);
            DA.SetDataList(3, builder.result_bw);
            DA.SetDataList(4, builder.result_cw);
            DA.SetDataList(5, builder.result_deg);
            DA.SetDataTree(6, builder.Tree);
            DA.SetDataTree(7, builder.TreeGraphGeometry);
            DA.SetDataTree(8, builder.TreeTags);

            // Output 9 is filled only when bit 512 is set, which is OG, the first character of the
            // mask string; the non-vector paths are copied with Z forced to 0.
            if ((Measures.output_geometry_flag_input & MaskInputBinary) == Measures.output_geometry_flag_input)
            {

                List<Line> non_vector_geometry = builder.PathsNonVector.Select(a => new Line(a.From.X, a.From.Y, 0, a.To.X, a.To.Y, 0)).ToList();
                DA.SetDataList(9, non_vector_geometry);

            }
        }

        /// <summary>
        /// These match the MaskFlags bits; CC and its origin variant both use bit 2, so one
        /// checkbox controls both.
        /// </summary>
        private static void DefineFlags()
        {
            Measures.bc_flag_input = 1;
            Measures.cc_o_flag_input = 2;
            Measures.cc_flag_input = 2;
            Measures.g_flag_input = 4;
            Measures.bw_flag_input = 8;
            Measures.cw_flag_input = 16;
            Measures.deg_flag_input = 32;
            Measures.pth_flag_input = 64;
            Measures.tree_graph_geometry_flag_input = 128;
            Measures.tree_tags_flag_input = 256;
            Measures.output_geometry_flag_input = 512;
        }
    }
}
