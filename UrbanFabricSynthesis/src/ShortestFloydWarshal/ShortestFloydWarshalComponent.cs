/*
 * Wraps a graph step as a canvas component with a CPU/GPU switch drawn on the component itself.
 * SolveInstance takes a builder object, copies its two path collections onto the builder's graph,
 * calls FloydWarshalParallelCUDA or FloydWarshalParallel depending on the public UseGPU field,
 * then calls MergeGraphEdges and outputs the same builder. Attributes_Custom enlarges the
 * component box, draws a capsule labelled "GPU" or "CPU" in the extra space, and on a left click
 * inside it flips UseGPU and schedules a new solution. The component name, labels and parameter
 * texts all come from an XML table looked up by ComponentId.
 */
namespace ShortestFloydWarshal
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Xml.Linq;
    using CityGraphLibrary2;
    using Grasshopper.GUI;
    using Grasshopper.GUI.Canvas;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Attributes;
    using Grasshopper.Kernel.Data;
    using Grasshopper.Kernel.Types;
    using Rhino.Geometry;
    using SharedResources;
    using Color = System.Drawing.Color;

    public class ShortestFloydWarshalComponent : GH_Component
    {
        /// <summary>
        ///     Component ID
        /// </summary>
        private static string ComponentId = "3. ShortestFloydWarshal";

        /// <summary>
        ///     Meta data of a component
        /// </summary>
        XElement MetaTable;

        /// <summary>
        /// Shared switch. SolveInstance reads it to pick the run, Render reads it to label the
        /// capsule, and RespondToMouseDown inverts it; it starts true, so a new instance takes the
        /// CUDA call.
        /// </summary>
        public bool UseGPU = true;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ShortestFloydWarshalComponent" /> class.
        /// </summary>
        public ShortestFloydWarshalComponent() : base("", "", "", "", "")
        {
            // The base constructor gets empty strings, and the real texts are filled in from the
            // table here. XElement.Element returns null for a missing element, so a missing entry
            // throws NullReferenceException on .Value.
            MetaTable = SharedUtils.getXML("CityGraph", ComponentId);

            Name = MetaTable.Element("name").Value;
            NickName = MetaTable.Element("nickname").Value;
            // The version is appended on a new line, giving "…description\nv.<version>".
            Description = MetaTable.Element("description").Value + "\nv." + CUtils.Version;
            Category = MetaTable.Element("category").Value;
            SubCategory = MetaTable.Element("subCategory").Value;
        }

        public override void CreateAttributes()
        {
            // Replacing the default attributes is what adds the CPU/GPU capsule and its click
            // handling.
            m_attributes = new Attributes_Custom(this);
        }

        /// <summary>
        ///     Register all component input parameters here.
        /// </summary>
        /// <param name="pManager">Component parameter manager</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The table is reloaded here instead of read from the field, so registration does not
            // depend on the constructor body having already run.
            MetaTable = SharedUtils.getXML("CityGraph", ComponentId);

            // Only the first input entry is used; an empty inputs list throws
            // ArgumentOutOfRangeException on inputs[0].
            List<XElement> inputs = MetaTable.Element("inputs").Elements("input").ToList();

            pManager.AddGenericParameter(
                (string)inputs[0].Attribute("name"),
                (string)inputs[0].Attribute("nickname"),
                (string)inputs[0].Attribute("description"),
                GH_ParamAccess.item);
        }

        /// <summary>
        ///     Register all component output parameters here.
        /// </summary>
        /// <param name="pManager">Component parameter manager</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            MetaTable = SharedUtils.getXML("CityGraph", ComponentId);

            List<XElement> outputs = MetaTable.Element("outputs").Elements("output").ToList();

            pManager.AddGenericParameter(
                (string)outputs[0].Attribute("name"),
                (string)outputs[0].Attribute("nickname"),
                (string)outputs[0].Attribute("description"),
                GH_ParamAccess.item);
        }

        /// <summary>
        ///     This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CBuilder builder = null;
            // With no builder on the input, the component returns before touching any graph and
            // sets no output.
            if (!DA.GetData(0, ref builder)) return;

            // The builder's graph takes these path collections from the builder before either run,
            // so it works on the builder's current lists.
            builder.Graph._paths_non_vector = builder.PathsNonVector;
            builder.Graph._paths_vector = builder.PathsVector;

            // The switch is read at solve time only; toggling it has effect because the click
            // handler expires the solution, which runs this method again.
            if (UseGPU)
            {
                builder.Graph.FloydWarshalParallelCUDA();
            }
            else
            {
                builder.Graph.FloydWarshalParallel();
            }

            // Runs after either branch, so the edge merge happens on both the CPU and GPU paths.
            builder.Graph.MergeGraphEdges();

            // The output is the input builder itself, changed in place, not a copy.
            DA.SetData(0, builder);
        }

        /// <summary>
        ///     Provides an Icon for every component that will be visible in the User Interface.
        ///     Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon
        {
            get { return SharedResources.Properties.Resources.CG_4_FW; }
        }

        /// <summary>
        ///     Each component must have a unique Guid to identify it.
        ///     It is vital this Guid doesn't change otherwise old ghx files
        ///     that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{78b01fc4-2931-4f2d-93ac-d5c839ba0716}"); }
        }
    }

    public class Attributes_Custom : GH_ComponentAttributes
    {
        private RectangleF GPUCheckBox = new RectangleF();
        private int CheckBoxOffset = 2;

        public Attributes_Custom(GH_Component owner) : base(owner)
        { }

        /// <summary>
        /// Makes room for the capsule. The box grows 20 px taller and 17 px wider, e.g. 100×60
        /// becomes 117×80. Outputs move 17 px right to stay on the widened edge, and input bounds
        /// are only rounded to whole pixels and written back.
        /// </summary>
        private void recomputeBounds()
        {
            Rectangle rect = GH_Convert.ToRectangle(Bounds);
            rect.Height += 20;
            rect.Width += 17;

            Bounds = rect; // apply the new bounds
            foreach (var output in Owner.Params.Output)
            {
                Rectangle r2 = GH_Convert.ToRectangle(output.Attributes.Bounds);
                r2.X += 17;
                output.Attributes.Bounds = r2;
            }

            foreach (var input in Owner.Params.Input)
            {
                Rectangle r2 = GH_Convert.ToRectangle(input.Attributes.Bounds);
                input.Attributes.Bounds = r2;
            }
        }

        protected override void Layout()
        {
            // base.Layout must run first, because recomputeBounds enlarges the bounds it computes;
            // reversing the order would have the growth overwritten.
            base.Layout();
            recomputeBounds();
        }
        protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // The capsule is drawn only on the Objects channel, on top of the standard body drawn
            // by base.Render.
            if (channel == GH_CanvasChannel.Objects)
            {
                ShortestFloydWarshalComponent comp = base.Owner as ShortestFloydWarshalComponent;
                string text = "CPU";
                if (comp.UseGPU)
                {
                    text = "GPU";
                }
                // Rebuilt on every render so the clickable area follows the component when moved.
                // It starts 1 px below the inner bounds, spans the full width and is 21 px high,
                // filling the strip added in recomputeBounds.
                GPUCheckBox = new System.Drawing.RectangleF(Bounds.Left, m_innerBounds.Bottom + 1, Bounds.Width, 21);
                GH_Capsule gh_Capsule = GH_Capsule.CreateTextCapsule(GPUCheckBox, GPUCheckBox, GH_Palette.Blue, text, 3, 0);
                gh_Capsule.Render(graphics, base.Selected, base.Owner.Locked, false);
                // The capsule is disposed straight after drawing, since a new one is made each
                // render.
                gh_Capsule.Dispose();
            }

        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only left clicks count, and only once Render has set the rectangle; before the first
            // render it is empty and clicks are ignored.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && GPUCheckBox!=RectangleF.Empty)
            {
                if (GPUCheckBox.Contains(e.CanvasLocation))
                {
                    ShortestFloydWarshalComponent comp = base.Owner as ShortestFloydWarshalComponent;
                    comp.UseGPU = !comp.UseGPU;
                    // The recompute is posted to the canvas with BeginInvoke, so it runs after
                    // this mouse event has been handled rather than inside it.
                    Grasshopper.Instances.ActiveCanvas.BeginInvoke((Action)delegate ()
                    {
                        comp.ExpireSolution(true);
                    });


                }
            }
            // The event always goes on to the base handler, even after a toggle, so normal
            // selection and dragging still work.
            return base.RespondToMouseDown(sender, e);
        }

    }
}
