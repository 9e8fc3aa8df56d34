/*
 * A Grasshopper component that takes a CBuilder, turns origin and destination inputs into id
 * arrays, runs the builder's all-pairs or pairwise routines on either CUDA or parallel CPU code,
 * and outputs the builder's result lists, lines and trees. Which measures are requested is an
 * 11-bit mask in which each code in Mask gets the flag 1 << its index. Attributes_Custom draws one
 * check box per flag, and a click rebuilds MaskInputString and re-runs the solution. SolveInstance
 * converts that string to an integer on every run, so the string is the state shared by the canvas
 * UI, the solve and saved files. Write and Read persist the string and the CPU/GPU choice, and
 * Read rebuilds the check boxes from them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Linq;

using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino.Geometry;
using CityGraphLibrary2;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace FWGetPaths
{
    public class FWGetPathsComponent : GH_Component
    {
        /// <summary>
        /// The flag of a code is 1 shifted by its position in Mask: "BC" at index 0 gives 1, "CC"
        /// at index 1 gives 2, and "LN" at index 10 gives 1024.
        /// </summary>
        private int getMaskFlag(String key){ return 1 << Mask.FindIndex(s => s == key); }

        private static string ComponentId = "4. FWGetPaths";

        /// <summary>
        /// True selects the CUDA routines in SolveInstance and false the parallel CPU ones. The
        /// capsule under the component flips it, and it is saved with the file.
        /// </summary>
        private bool UseGPU = true;
        /// <summary>
        /// Holds one character per check box other than CCO, which makes 11 characters. It is
        /// converted to MaskInputBinary at the start of every solve and after a file is read.
        /// </summary>
        private String MaskInputString = "00000000000";

        /// <summary>
        /// The component's XML entry. The registration methods index its input and output elements
        /// by position, so it must list at least 9 inputs and 12 outputs in the order they are
        /// registered.
        /// </summary>
        private XElement MetaTable;
        /// <summary>
        /// Holds one box per MaskFlags entry, in the order that dictionary enumerates. Render lays
        /// them out top to bottom, and RespondToMouseDown hit-tests their rectangles.
        /// </summary>
        private List<CCheckBox> MeasureCheckBoxes;
        /// <summary>
        /// Maps each of the 11 Mask codes to its flag, plus "CCO", which shares CC's flag 2. That
        /// gives 12 entries and therefore 12 check boxes.
        /// </summary>
        private Dictionary<String, int> MaskFlags;
        /// <summary>
        /// Stays 0 until a file is read or the first solve runs, so the boxes built in the
        /// constructor start with no flag matched.
        /// </summary>
        private int MaskInputBinary;

        /// <summary>
        /// The position of each code fixes its bit, so this list must stay in step with the fixed
        /// values assigned in DefineFlags.
        /// </summary>
        private List<String> Mask = new List<String>() { "BC", "CC", "G", "BW", "CW", "DEG", "AG", "PTH", "TG", "TT", "LN" }; //11     

        public FWGetPathsComponent()
            : base("", "", "", "", "")
        {
            // The base constructor gets empty strings. The real name, nickname, category and
            // description come from the XML, and the library version is appended to the
            // description.
            this.MetaTable = SharedResources.SharedUtils.getXML("CityGraph", ComponentId);

            this.Name = this.MetaTable.Element("name").Value;
            this.NickName = this.MetaTable.Element("nickname").Value;
            this.Description = this.MetaTable.Element("description").Value + "\nv." + CityGraphLibrary2.CUtils.Version;
            this.Category = this.MetaTable.Element("category").Value;
            this.SubCategory = this.MetaTable.Element("subCategory").Value;
            this.MaskFlags = new Dictionary<String, int>();
            this.MeasureCheckBoxes = new List<CCheckBox>();

            foreach (String m in this.Mask)
            {
                // CCO is added right after CC with the same flag so that its box follows CC's.
                // RespondToMouseDown looks it up at CC's Mask index plus one and toggles the two
                // together.
                this.MaskFlags.Add(m, this.getMaskFlag(m));
                if (m == "CC") this.MaskFlags.Add("CCO", this.getMaskFlag(m));
            }
            // MaskInputBinary is still 0 here, so no box is switched on.
            DefineCheckBoxes(this.MeasureCheckBoxes, this.MaskFlags, this.MaskInputBinary);
        }

        public override void CreateAttributes() { this.m_attributes = new Attributes_Custom(this); }


        #region Serialization
        /// <summary>
        /// Stores the mask string and the GPU choice under fixed keys. Any exception from the
        /// writer is swallowed, and base.Write still runs.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            try
            {
                writer.SetString("MaskInputString", this.MaskInputString);
                writer.SetBoolean("UseGPU", this.UseGPU);
            }
            catch (Exception)
            {
                // Catch exceptions while writing the file.
            }
            return base.Write(writer);
        }
        public override bool Read(GH_IReader reader)
        {
            try
            {
                // TryGet leaves a field unchanged when its key is absent, so such files keep the
                // defaults: eleven zeros and GPU mode.
                reader.TryGetString("MaskInputString", ref this.MaskInputString); 
                reader.TryGetBoolean("UseGPU", ref this.UseGPU);
                // The constructor has already filled MaskFlags, so a fresh box list can be built
                // at once with the loaded bits switched on; it replaces the constructor's list.
                this.MaskInputBinary = CUtils.ConvertStringToBinaryInt(this.MaskInputString);
                this.MeasureCheckBoxes = new List<CCheckBox>();
                DefineCheckBoxes(this.MeasureCheckBoxes, this.MaskFlags, this.MaskInputBinary);
                
            }
            catch (Exception)
            {
                // Catch exceptions while reading the file.
            }

            return base.Read(reader);
        }
        #endregion
        #region GUI Stuff
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // MetaTable is loaded again here in case registration runs before the constructor body
            // has assigned the field.
            this.MetaTable = SharedResources.SharedUtils.getXML("CityGraph", ComponentId);

            List<XElement> inputs = this.MetaTable.Element("inputs").Elements("input").ToList();

            pManager.AddGenericParameter(inputs[0].Attribute("name").Value, inputs[0].Attribute("nickname").Value, inputs[0].Attribute("description").Value, GH_ParamAccess.item);
            pManager.AddGenericParameter(inputs[1].Attribute("name").Value, inputs[1].Attribute("nickname").Value, inputs[1].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddGenericParameter(inputs[2].Attribute("name").Value, inputs[2].Attribute("nickname").Value, inputs[2].Attribute("description").Value, GH_ParamAccess.list);

            pManager.AddNumberParameter(inputs[3].Attribute("name").Value, inputs[3].Attribute("nickname").Value, inputs[3].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(inputs[4].Attribute("name").Value, inputs[4].Attribute("nickname").Value, inputs[4].Attribute("description").Value, GH_ParamAccess.list);

            // Inputs 5 to 8 carry defaults (0.013, false, false and 0.0), which GetData returns
            // when nothing is connected.
            pManager.AddNumberParameter(inputs[5].Attribute("name").Value, inputs[5].Attribute("nickname").Value,inputs[5].Attribute("description").Value, GH_ParamAccess.item, 0.013);
            pManager.AddBooleanParameter(inputs[6].Attribute("name").Value, inputs[6].Attribute("nickname").Value, inputs[6].Attribute("description").Value, GH_ParamAccess.item, false);
            pManager.AddBooleanParameter(inputs[7].Attribute("name").Value, inputs[7].Attribute("nickname").Value, inputs[7].Attribute("description").Value, GH_ParamAccess.item, false);
            pManager.AddNumberParameter(inputs[8].Attribute("name").Value, inputs[8].Attribute("nickname").Value, inputs[8].Attribute("description").Value, GH_ParamAccess.item, 0.0);
            
            // Only input 0, the builder, is required; without it SolveInstance returns before
            // setting any output.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            this.MetaTable = SharedResources.SharedUtils.getXML("CityGraph", ComponentId);

            List<XElement> outputs = this.MetaTable.Element("outputs").Elements("output").ToList();

            // The order and types here must match the indices used in SolveInstance: outputs 0 to
            // 6 are number lists, 7 is lines, and 8 to 11 are trees.
            pManager.AddNumberParameter(outputs[0].Attribute("name").Value, outputs[0].Attribute("nickname").Value, outputs[0].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(outputs[1].Attribute("name").Value, outputs[1].Attribute("nickname").Value, outputs[1].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(outputs[2].Attribute("name").Value, outputs[2].Attribute("nickname").Value, outputs[2].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(outputs[3].Attribute("name").Value, outputs[3].Attribute("nickname").Value, outputs[3].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(outputs[4].Attribute("name").Value, outputs[4].Attribute("nickname").Value, outputs[4].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(outputs[5].Attribute("name").Value, outputs[5].Attribute("nickname").Value, outputs[5].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(outputs[6].Attribute("name").Value, outputs[6].Attribute("nickname").Value, outputs[6].Attribute("description").Value, GH_ParamAccess.list);

            pManager.AddLineParameter(outputs[7].Attribute("name").Value, outputs[7].Attribute("nickname").Value, outputs[7].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddGenericParameter(outputs[8].Attribute("name").Value, outputs[8].Attribute("nickname").Value, outputs[8].Attribute("description").Value, GH_ParamAccess.tree);
            pManager.AddCurveParameter(outputs[9].Attribute("name").Value, outputs[9].Attribute("nickname").Value, outputs[9].Attribute("description").Value, GH_ParamAccess.tree);
            pManager.AddTextParameter(outputs[10].Attribute("name").Value, outputs[10].Attribute("nickname").Value, outputs[10].Attribute("description").Value, GH_ParamAccess.tree);
            pManager.AddNumberParameter(outputs[11].Attribute("name").Value, outputs[11].Attribute("nickname").Value, outputs[11].Attribute("description").Value, GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Before every solve, the static Measures flags are reset to the same powers of two
            // that MaskFlags uses.
            DefineFlags();

            CBuilder cb = null;
            CBuilder cbNew = null;

            if (!DA.GetData(0, ref cb)) { return; }

            //clone builder nad check mask
            cbNew = new CBuilder(cb);

            // The mask is parsed from MaskInputString on every solve and stored both on the new
            // builder and in MaskInputBinary. This happens before Init is called on that builder.
            cbNew.Parameters.MaskInput = this.MaskInputBinary = CUtils.ConvertStringToBinaryInt(this.MaskInputString);

            cbNew.Init();

            //Setting Inputs
            List<Object> Origins_input = new List<object>();
            List<Object> Destinations_input = new List<object>();
            DA.GetDataList(1, Origins_input);
            DA.GetDataList(2, Destinations_input);
            // The weights go straight into the builder's own lists; an unconnected input leaves
            // those lists as they are.
            DA.GetDataList(3, cbNew.WeightsOrigin); //Weights for origins - 3
            DA.GetDataList(4, cbNew.WeightsDestination); //Weights for destinations - 4
            DA.GetData(5, ref cbNew.Parameters.Beta); //Beta parameter for gravity - 5
            DA.GetData(6, ref cbNew.Parameters.UseGenerated); //BN graph 
            DA.GetData(7, ref cbNew.Parameters.Pairwise); //Pairwise - 7
            DA.GetData(8, ref cbNew.Parameters.Radius); //Radius 

            //Checking if we have enough weight
            if (cbNew.isGW || cbNew.isBW)
            {
                // G and BW need both weight lists, and CW needs the destination list. An empty
                // required list aborts the solve with InvalidOperationException before any
                // processing starts.
                if (cbNew.WeightsOrigin.Count() == 0 || cbNew.WeightsDestination.Count() == 0) throw new System.InvalidOperationException("Please specify destination and origin weight lists");
            }
            if (cbNew.isCW)
            {
                if (cbNew.WeightsDestination.Count() == 0) throw new System.InvalidOperationException("Please specify destination weight lists");
            }

            //Convertong input Origin/Destination into arrays
            List<Line> destLine = new List<Line>();
            int[] origin; int[] destination;

            // Converts origins and destinations to id arrays and fills destLine for output 7. The
            // pairwise checks below compare these arrays, not the raw input counts.
            cbNew.ConvertInputToIdArrays(Origins_input, Destinations_input, ref destLine, out origin, out destination);

            // There are four routes: UseGPU picks CUDA or CPU, and Pairwise picks the all-pairs or
            // the pairwise routine.
            if (this.UseGPU)
            {
                if (!cbNew.Parameters.Pairwise)
                {
                    cbNew.ProcessResultAllCUDA(origin, destination);
                }
                else
                {
                    // Pairwise mode needs arrays of equal length; for example, 3 origins against 4
                    // destinations throws here before any processing.
                    if (origin.Count() != destination.Count()) throw new System.InvalidOperationException("Pairwise parameter is set to TRUE. Please make sure that origins and destinations lists have equal number of elements");

                    cbNew.ProcessResultPairwiceCUDA(origin, destination);
                }      
            }
            else
            {
                if (!cbNew.Parameters.Pairwise)
                {
                    cbNew.ProcessResultAllParallel(origin, destination);
                }
                else
                {
                    if (origin.Count() != destination.Count()) throw new System.InvalidOperationException("Pairwise parameter is set to TRUE. Please make sure that origins and destinations lists have equal number of elements");

                    cbNew.ProcessResultPairwiceParallel(origin, destination);
                }
            }        

            //path lengths
            if (cbNew.isLN)
            {
                // Path lengths (LN) are computed only after the main processing, by the matrix
                // routine that matches the Pairwise setting.
                if (cbNew.Parameters.Pairwise == false)
                {
                    cbNew.CalculateMetricMatrix(origin, destination);
                }
                else
                {
                    cbNew.CalculateMetricMatrixPairwise(origin, destination);
                }
            }


            //asign results
            DA.SetDataList(0, cbNew.result_bc);
            // Every output is set on each completed solve, including the lists of measures that
            // were not selected, whatever those lists hold.
            DA.SetDataList(1, cbNew.result_cc);
            DA.SetDataList(2, cbNew.result_cco);
            DA.SetDataList(3, cbNew.result_gw);
            DA.SetDataList(4, cbNew.result_bw);
            DA.SetDataList(5, cbNew.result_cw);
            DA.SetDataList(6, cbNew.result_deg);
            DA.SetDataList(7, destLine);
            DA.SetDataTree(8, cbNew.Tree);
            DA.SetDataTree(9, cbNew.TreeGraphGeometry);
            DA.SetDataTree(10, cbNew.TreeTags);
            DA.SetDataTree(11, cbNew.TreePathLengths);
        }

        #endregion

        #region Auxillary
        /// <summary>
        /// Appends one box per flag entry and switches on each box whose whole flag is set in
        /// maskInput. For example, maskInput 6 (2 + 4) switches on CC, CCO and G, while 0 switches
        /// on none.
        /// </summary>
        static private void DefineCheckBoxes(List<CCheckBox> measureCheckBoxes, Dictionary<String, int> maskFlags, int maskInput)
        {
            foreach (var f in maskFlags)
            {
                CCheckBox chb = new CCheckBox(f.Value, f.Key);

                if ((maskInput & f.Value) == f.Value) chb.swith();

                measureCheckBoxes.Add(chb);
            }
        }

        /// <summary>
        /// These values mirror MaskFlags: cc and cc_o share 2, and output_geometry_length takes
        /// 1024, which is LN's flag.
        /// </summary>
        static private void DefineFlags()
        {
            Measures.bc_flag_input = 1; //2^0
            Measures.cc_o_flag_input = 2;
            Measures.cc_flag_input = 2;
            Measures.g_flag_input = 4;
            Measures.bw_flag_input = 8;
            Measures.cw_flag_input = 16;
            Measures.deg_flag_input = 32;
            Measures.additional_geometry_flag_input = 64;
            Measures.pth_flag_input = 128;//2^7
            Measures.tree_graph_geometry_flag_input = 256;
            Measures.tree_tags_flag_input = 512;
            Measures.output_geometry_length = 1024; //2^10
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return (SharedResources.Properties.Resources.CG_5_FW_get); }
        }

        /// <summary>
        /// Grasshopper identifies the component in saved documents by this Guid, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{183fb2c5-c337-480d-aa01-ae0dfe472f4d}"); }
        }
        #endregion

        #region GUI elements
        /// <summary>
        /// Widens the component for a column of measure check boxes to the right of its body and
        /// adds a strip along the bottom for the CPU/GPU toggle.
        /// </summary>
        public class Attributes_Custom : GH_ComponentAttributes
        {
            
            public Attributes_Custom(GH_Component owner) : base(owner) { }

            RectangleF GPUCheckBox;

            private void recomputeBounds()
            {

                var bounds = GH_Convert.ToRectangle(this.Bounds);
                // Adds 20 pixels of height for the toggle strip and 17 of width for the box
                // column. ToRectangle rounds the bounds to whole pixels.
                bounds.Height += 20;
                bounds.Width += 17;
                this.Bounds = bounds;


                // The output grips shift right by the same 17 pixels so they sit beyond the check
                // box column.
                foreach (var output in this.Owner.Params.Output)
                {
                    var boutput = GH_Convert.ToRectangle(output.Attributes.Bounds);
                    boutput.X += 17;
                    output.Attributes.Bounds = boutput;
                }

                // The input grips are only rounded to whole pixels; their position does not
                // change.
                foreach (var input in this.Owner.Params.Input)
                {
                    var binput = GH_Convert.ToRectangle(input.Attributes.Bounds);
                    input.Attributes.Bounds = binput;
                }
            }

            /// <summary>
            /// base.Layout sets fresh bounds before the extra space is added, so the growth happens
            /// once per layout rather than piling up.
            /// </summary>
            protected override void Layout()
            {
                base.Layout();

                this.recomputeBounds();
            }

            /// <summary>
            /// Each box is a 10 by 10 square. The offset is the 2-pixel black border left around
            /// the white interior of an unchecked box.
            /// </summary>
            private int CheckBoxWidth = 10;
            private int CheckBoxHeight = 10;
            private int CheckBoxOffset = 2;

            protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
            {
                base.Render(canvas, graphics, channel);

                // Drawing happens only on the Objects channel, on top of the standard component
                // body.
                if (channel == GH_CanvasChannel.Objects)
                {
                    var corner = new PointF(Bounds.Left + CheckBoxOffset, Bounds.Bottom - 32);
                    var cornerTop = new PointF(m_innerBounds.Right + 5, m_innerBounds.Top);

                    float x = corner.X;
                    // The first box sits 5 pixels below and 5 pixels right of the inner body's
                    // top-right corner, and each next box is 20 pixels lower. With 12 boxes, the
                    // top of the last one is 220 pixels below the first.
                    float y = cornerTop.Y + 5;

                    var component = (Owner as FWGetPathsComponent);

                    foreach (var chb in component.MeasureCheckBoxes)
                    {
                        if (component.UseGPU)
                        {
                            // In GPU mode, AG, PTH, TG and TT are not drawn and their rectangles
                            // are not updated. Their 20-pixel slots are still skipped, so the
                            // other boxes keep their positions.
                            if (chb.title == "AG" || chb.title == "PTH" || chb.title == "TG" || chb.title == "TT") { y += 20; continue; }
                        }

                        chb.rect = new RectangleF(cornerTop.X, y, CheckBoxWidth, CheckBoxHeight);

                        // A checked box is a solid black square. An unchecked one draws the same
                        // square with a 6 by 6 white interior on top (10 minus twice the 2-pixel
                        // offset).
                        if (chb.isChecked)
                        {
                            graphics.FillRectangle(Brushes.Black, chb.rect);
                        }
                        else
                        {
                            graphics.FillRectangle(Brushes.Black, chb.rect);
                            graphics.FillRectangle(Brushes.White, chb.rect.X + CheckBoxOffset, chb.rect.Y + CheckBoxOffset, CheckBoxWidth - CheckBoxOffset * 2, CheckBoxHeight - CheckBoxOffset * 2);
                        }

                        y += 20;
                    }


                    //CPU/GPU component

                    var t = "CPU";
                    if (component.UseGPU) t = "GPU";

                    // The toggle spans the full component width, starting one pixel below the
                    // inner body. GPUCheckBox keeps the rectangle for the click test in
                    // RespondToMouseDown.
                    GPUCheckBox = new RectangleF(Bounds.Left, m_innerBounds.Bottom + 1, Bounds.Width, 21);

                    var capsule = GH_Capsule.CreateTextCapsule(GPUCheckBox, GPUCheckBox, GH_Palette.Black, t, 3, 0);

                    capsule.Render(graphics, Selected, Owner.Locked, false);
                    // A new capsule is created on every render, so each one is disposed straight
                    // after drawing.
                    capsule.Dispose();



                }
            }


            /// <summary>
            /// A left click on a check box toggles it and re-runs the solution with the new mask; a
            /// left click on the bottom strip flips between GPU and CPU.
            /// </summary>
            public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                if (e.Button == MouseButtons.Left)
                {
                    var component = (Owner as FWGetPathsComponent);

                    Boolean mouseHoversAny = false;
                    String maskString = "";

                    //with side-effect compute maskOutputNumber
                    foreach (var chb in component.MeasureCheckBoxes)
                    {
                        // CCO never adds a character and is never toggled on its own; it is
                        // switched together with CC.
                        if (chb.title == "CCO") continue;
                        
                        if (chb.title == "CC")
                        {
                            // CC's Mask index is 1, so its partner is box 2. That box is CCO only
                            // while the box list follows the dictionary's insertion order.
                            var ind = component.Mask.FindIndex(s => s == chb.title);
                            var chbPlus1 = component.MeasureCheckBoxes[ind + 1];

                            // A click on either CC or CCO switches both, which keeps their states
                            // equal.
                            if (chb.rect.Contains(e.CanvasLocation) || chbPlus1.rect.Contains(e.CanvasLocation))
                            {
                                chb.swith();
                                chbPlus1.swith();
                                mouseHoversAny = true;
                            }
                        }
                        else
                        {
                            if (chb.rect.Contains(e.CanvasLocation))
                            {
                                chb.swith();
                                mouseHoversAny = true;
                            }
                        }

                        // The states of all 11 non-CCO boxes are gathered, clicked or not, so the
                        // string covers every flag.
                        maskString += chb.getState();
                    }

                    if (mouseHoversAny)
                    {
                        // Reversing puts BC's state last and LN's first, so the string reads like
                        // a binary number with the lowest flag on the right.
                        component.MaskInputString = string.Join("", maskString.Reverse());
                        // Expiring through BeginInvoke runs the new solution after the mouse event
                        // has finished rather than inside the handler.
                        Instances.ActiveCanvas.BeginInvoke((Action)(() => { component.ExpireSolution(true); }));
                    }
                }

                if (e.Button == MouseButtons.Left && GPUCheckBox.Contains(e.CanvasLocation))
                {
                    var component = (Owner as FWGetPathsComponent);
                    // Flipping UseGPU also changes which boxes Render shows on the next redraw.
                    component.UseGPU = !component.UseGPU;
                    
                    Instances.ActiveCanvas.BeginInvoke((Action)(() => { component.ExpireSolution(true); }));
                }

                // The base response is returned in every case, including after a toggle.
                return base.RespondToMouseDown(sender, e);
            }
        }
        #endregion
    }
}
