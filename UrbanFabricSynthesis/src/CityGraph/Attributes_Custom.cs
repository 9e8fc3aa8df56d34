/*
 * Custom canvas attributes for the city graph component that add a column of measure checkboxes to
 * the right of the component body and turn clicks on them into a new mask. Layout widens the body
 * and shifts the output grips to make room. Render draws each checkbox and stores its rectangle on
 * the checkbox object. The mouse handler hit-tests those stored rectangles, toggles the clicked
 * box, rebuilds the owner's mask string and schedules a recompute, so clicks only register against
 * positions from the last render.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using CityGraphLibrary2;

namespace CityGraph
{
    public class Attributes_Custom : GH_ComponentAttributes
    {
        /// <summary>
        /// Checkbox size and inner border in pixels: an unchecked box shows a 2-pixel black frame
        /// around a 6 by 6 white square, since 10 - 2 * 2 = 6.
        /// </summary>
        int CheckBoxWidth = 10;
        int CheckBoxHeight = 10;
        int CheckBoxOffset = 2;

        RectangleF GPUCheckBox;

        public Attributes_Custom(GH_Component owner) : base(owner) { }

        private void recomputeBounds()
        {
            Rectangle rec0 = GH_Convert.ToRectangle(Bounds);
            // The 17 extra pixels hold the checkbox column, and the outputs move by the same
            // amount so their grips stay on the right edge.
            rec0.Width += 17;
            Bounds = rec0;

            foreach (IGH_Param output in Owner.Params.Output)
            {
                Rectangle output_rec = GH_Convert.ToRectangle(output.Attributes.Bounds);
                output_rec.X += 17;
                output.Attributes.Bounds = output_rec;
            }
            foreach (IGH_Param input in Owner.Params.Input)
            {
                Rectangle input_rec = GH_Convert.ToRectangle(input.Attributes.Bounds);
                input.Attributes.Bounds = input_rec;
            }
        }
        protected override void Layout()
        {
            base.Layout();
            recomputeBounds();
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                PointF ptBase = new PointF(Bounds.Left + CheckBoxOffset, Bounds.Bottom - 32);
                PointF testPoint = new PointF(m_innerBounds.Right + 5, m_innerBounds.Top);
                PointF meas_box = new PointF(testPoint.X, testPoint.Y + 5);

                float x = ptBase.X;
                float y = meas_box.Y;

                List<CCheckBox> mcb = (Owner as CityGraphComponent).MeasureCheckBoxes;

                // Boxes stack 20 pixels apart, starting 5 pixels below the inner body's top, so
                // with ten measure flags the last box starts 180 pixels below the first.
                foreach(CCheckBox cb in mcb)
                {
                    // The rectangle is stored on the checkbox so RespondToMouseDown can hit-test
                    // it in canvas coordinates.
                    cb.rect = new RectangleF(testPoint.X, y, CheckBoxWidth, CheckBoxHeight);
                    if (cb.isChecked)
                    {
                        graphics.FillRectangle(Brushes.Black, cb.rect);
                    }
                    else
                    {
                        graphics.FillRectangle(Brushes.Black, cb.rect);
                        graphics.FillRectangle(
                            Brushes.White,
                            cb.rect.X + CheckBoxOffset,
                            cb.rect.Y + CheckBoxOffset,
                            CheckBoxWidth - 2 * CheckBoxOffset,
                            CheckBoxHeight - 2 * CheckBoxOffset
                            );
                    }
                    y += 20;
                }
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                CityGraphComponent owner = (Owner as CityGraphComponent);

                bool wasInput = false;
                string inputstr = "";

                foreach (CCheckBox cb in owner.MeasureCheckBoxes)
                {
                    if (cb.rect.Contains(e.CanvasLocation))
                    {
                        cb.swith();
                        wasInput = true;
                    }

                    // Every box's state is appended, not only the clicked one's, so inputstr
                    // describes the whole mask after the toggle.
                    inputstr += cb.getState();
                }

                if (wasInput)
                {
                    // Reversing puts the first box's state, the BC flag worth 1, into the last
                    // character, the lowest position of the mask string.
                    owner.MaskInputString = String.Join("", inputstr.Reverse());
                    // BeginInvoke queues ExpireSolution on the canvas, so the recompute runs after
                    // this mouse event has been handled rather than inside it.
                    Instances.ActiveCanvas.BeginInvoke(new Action(() =>
                    {
                        owner.ExpireSolution(true);
                    }));
                }
            }

            // The base handler still runs, so ordinary component mouse handling applies to every
            // click.
            return base.RespondToMouseDown(sender, e);
        }
    }
}
