/*
 * Builds a single FEMur LoadToMass object from a list of load case names and optional factors, and
 * draws an X/Y/Z strip of three clickable circles below the component body. The three direction
 * flags live as fields on the component. Clicking a circle calls a Toggle method, which flips the
 * flag and expires the solution, so SolveInstance rebuilds the output with the new flags. Layout
 * computes the circle rectangles that Render and RespondToMouseDown both read, so layout must run
 * before drawing or hit-testing. Write and Read save and restore the flags with the document.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using FEMur.Loads;

namespace FEMurGH.Components.Loads
{
    public class LoadToMass : GH_Component
    {
        /// <summary>
        /// The direction flags start on. SolveInstance passes them straight into the LoadToMass
        /// constructor, and Write and Read persist them under "ApplyX", "ApplyY" and "ApplyZ".
        /// </summary>
        private bool _applyX = true;
        private bool _applyY = true;
        private bool _applyZ = true;

        public LoadToMass() : base(
            "LoadToMass (FEMur)",
            "L→M",
            "Convert loads to mass for gravity analysis (like Midas *LOADTOMASS)",
            "FEMur",
            "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// These read-only views let the attributes class draw each circle filled or empty without
        /// reaching into the private fields.
        /// </summary>
        public bool ApplyX => _applyX;
        public bool ApplyY => _applyY;
        public bool ApplyZ => _applyZ;

        public override void CreateAttributes()
        {
            // Swapping in the custom attributes is what adds the toggle strip, and it is the only
            // on-canvas way to change the flags.
            m_attributes = new LoadToMassAttributes(this);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("LoadCases", "LC", "Load case names to convert to mass", GH_ParamAccess.list);
            pManager.AddNumberParameter("Factors", "F",
                "Conversion factors for each load case (1.0 = 100%). " +
                "Leave empty to use 1.0 for every case, supply a single value to apply it to every case, or supply one value per load case.",
                GH_ParamAccess.list);
            // Only Factors is optional; load case names are required.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Load(), "LoadToMass", "LTM", "LoadToMass setting (connect to AssembleModel Loads input)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var loadCaseNames = new List<string>();
            var factors = new List<double>();

            // Without load case names the solve ends with no output and posts no message of its
            // own.
            if (!DA.GetDataList(0, loadCaseNames)) return;
            // The result is not checked, so an unconnected Factors input reaches TryBuildEntries
            // as an empty list.
            DA.GetDataList(1, factors);

            // Build the load case entries from the names and factors.
            var succeeded = FEMur.Loads.LoadToMass.TryBuildEntries(loadCaseNames, factors,
                out var built, out var buildError, out var buildWarnings);

            // Warnings are posted before the success check, so they still appear when building
            // fails.
            foreach (var w in buildWarnings)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, w);

            if (!succeeded)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, buildError);
                return;
            }

            // The toggle flags are read at solve time, so a click takes effect on the re-solve
            // that the Toggle methods trigger. The remaining arguments are fixed values and are
            // not exposed as inputs.
            FEMur.Loads.LoadToMass ltmLoad = new FEMur.Loads.LoadToMass(
                    built,
                    _applyX,
                    _applyY,
                    _applyZ,
                    true,
                    true,
                    true,
                    true,
                    9.806);

            DA.SetData(0, ltmLoad);
        }

        /// <summary>
        /// Each toggle flips one flag and calls ExpireSolution(true), which re-runs SolveInstance
        /// and so refreshes both the output and the drawn circle state.
        /// </summary>
        public void ToggleX() { _applyX = !_applyX; ExpireSolution(true); }
        public void ToggleY() { _applyY = !_applyY; ExpireSolution(true); }
        public void ToggleZ() { _applyZ = !_applyZ; ExpireSolution(true); }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("ApplyX", _applyX);
            writer.SetBoolean("ApplyY", _applyY);
            writer.SetBoolean("ApplyZ", _applyZ);
            // The flags are written before the base component data, so they travel in the same
            // saved record.
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Each key is checked before it is read, so a document saved without these keys keeps
            // the default true.
            if (reader.ItemExists("ApplyX"))
                _applyX = reader.GetBoolean("ApplyX");
            if (reader.ItemExists("ApplyY"))
                _applyY = reader.GetBoolean("ApplyY");
            if (reader.ItemExists("ApplyZ"))
                _applyZ = reader.GetBoolean("ApplyZ");
            return base.Read(reader);
        }

        protected override Bitmap Icon => Properties.Resources.LoadToMass;

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("A3F7B2C1-5E84-4D9A-B6C3-8F1D2E4A7B50"); }
        }
    }

    public class LoadToMassAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// The constructor only accepts a LoadToMass owner, so this cast yields the component that
        /// holds the flags and Toggle methods.
        /// </summary>
        private LoadToMass Cmp => Owner as LoadToMass;

        // Layout constants
        private const float CHECKBOX_SIZE = 9f;
        private const float ITEM_WIDTH = 18f;
        private const float SPACING = 2f;
        /// <summary>
        /// UI_HEIGHT is 36, which is the extra height Layout adds below the standard component body
        /// for the toggle strip.
        /// </summary>
        private const float UI_HEIGHT = ITEM_WIDTH * 2f;
        private const float MARGIN_TOP = 3f;
        private const float MARGIN_HORIZONTAL = 5f; // Additional horizontal margin to make UI area larger

        // UI regions
        private RectangleF uiArea;
        private RectangleF checkX, checkY, checkZ;

        public LoadToMassAttributes(LoadToMass owner) : base(owner)
        {
        }

        /// <summary>
        /// Base layout sizes the normal component first, and then the bounds grow by 36 to make
        /// room for the strip. For a 100-wide body, uiArea starts 2 in from the left and is 96 wide
        /// and 31 tall (18 - 3 + 18 - 2). The three 18-wide slots with 2-wide gaps span 58, so they
        /// start (96 - 58) / 2 = 19 further in. Each 9-wide circle is offset 4.5 into its slot,
        /// which centres it there.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            // Expand bounds to accommodate UI
            var newBounds = (RectangleF)GH_Convert.ToRectangle(Bounds);
            newBounds.Height += UI_HEIGHT;
            Bounds = newBounds;

            // Calculate UI area with horizontal margins for larger size
            float btnY = newBounds.Bottom - UI_HEIGHT + MARGIN_TOP;
            uiArea = new RectangleF(
                newBounds.Left + MARGIN_HORIZONTAL - 3f,
                btnY,
                newBounds.Width - (MARGIN_HORIZONTAL - 3) * 2,
                ITEM_WIDTH - MARGIN_TOP + UI_HEIGHT / 2 - SPACING);

            // Calculate element positions using relative layout
            // Single line: [X] [Y] [Z]
            float elementWidth = ITEM_WIDTH + SPACING; // 20px per element
            float totalWidth = elementWidth * 3 - SPACING; // 58px

            // Center the elements horizontally
            float startX = uiArea.Left + (uiArea.Width - totalWidth) / 2;
            // The circles sit 18 below the strip top, which leaves room above them for the labels
            // at top + 7. The circle bottom at 18 + 9 = 27 stays inside the 31-high strip.
            float centerY = uiArea.Top + ITEM_WIDTH;

            // Calculate positions for each element in a line
            checkX = new RectangleF(startX + CHECKBOX_SIZE / 2, centerY, CHECKBOX_SIZE, CHECKBOX_SIZE);
            startX += elementWidth;
            checkY = new RectangleF(startX + CHECKBOX_SIZE / 2, centerY, CHECKBOX_SIZE, CHECKBOX_SIZE);
            startX += elementWidth;
            checkZ = new RectangleF(startX + CHECKBOX_SIZE / 2, centerY, CHECKBOX_SIZE, CHECKBOX_SIZE);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Drawing only on the Objects channel puts the strip over the component body once per
            // redraw rather than once for every channel pass.
            if (channel == GH_CanvasChannel.Objects)
            {
                RenderUI(graphics);
            }
        }

        private void RenderUI(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Draw UI area background
            var capsule = GH_Capsule.CreateCapsule(uiArea, GH_Palette.Blue, 2, 5);
            capsule.Render(graphics, Selected, Cmp.Locked, false);
            // The capsule is created anew on every draw, so it is disposed as soon as it has
            // rendered.
            capsule.Dispose();

            // Draw labels and checkboxes
            var smallFont = GH_FontServer.Small;
            using (var brush = new SolidBrush(Color.Black))
            {
                using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

                // Labels sit above the checkboxes, centred on each one
                float labelY = uiArea.Top + 7f;
                // Each label takes its x from the centre of its circle, so the letter sits
                // directly above the circle it names.
                float xCenter = checkX.X + CHECKBOX_SIZE / 2;
                float yCenter = checkY.X + CHECKBOX_SIZE / 2;
                float zCenter = checkZ.X + CHECKBOX_SIZE / 2;

                // Draw X label
                graphics.DrawString("X", smallFont, brush, xCenter, labelY, format);
                // Draw Y label
                graphics.DrawString("Y", smallFont, brush, yCenter, labelY, format);
                // Draw Z label
                graphics.DrawString("Z", smallFont, brush, zCenter, labelY, format);

                // Draw checkboxes for X, Y, Z directions
                DrawCheckBox(graphics, checkX, Cmp.ApplyX);
                DrawCheckBox(graphics, checkY, Cmp.ApplyY);
                DrawCheckBox(graphics, checkZ, Cmp.ApplyZ);
            }

            // Antialiasing is switched back to default so it does not carry over into canvas
            // drawing that runs after this method.
            graphics.SmoothingMode = SmoothingMode.Default;
        }

        private void DrawCheckBox(Graphics graphics, RectangleF rect, bool isChecked)
        {
            using (var pen = new Pen(Color.Black, 1))
            {
                graphics.DrawEllipse(pen, rect);
            }

            if (isChecked)
            {
                // The checked state is a dot inset 2 on every side, so a 9-wide outline holds a
                // 5-wide filled circle.
                var innerRect = new RectangleF(rect.X + 2, rect.Y + 2, rect.Width - 4, rect.Height - 4);
                using (var brush = new SolidBrush(Color.Black))
                {
                    graphics.FillEllipse(brush, innerRect);
                }
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only left clicks toggle. The hit test uses the circle's bounding rectangle, so a
            // click in a corner just outside the round outline still counts. Returning Handled
            // keeps the click from reaching the default handling.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // X direction toggle (applyX)
                if (checkX.Contains(e.CanvasLocation))
                {
                    Cmp.ToggleX();
                    return GH_ObjectResponse.Handled;
                }

                // Y direction toggle (applyY)
                if (checkY.Contains(e.CanvasLocation))
                {
                    Cmp.ToggleY();
                    return GH_ObjectResponse.Handled;
                }

                // Z direction toggle (applyZ)
                if (checkZ.Contains(e.CanvasLocation))
                {
                    Cmp.ToggleZ();
                    return GH_ObjectResponse.Handled;
                }
            }

            // Clicks outside the three circles, and all non-left clicks, go to the default
            // component handling.
            return base.RespondToMouseDown(sender, e);
        }
    }
}
