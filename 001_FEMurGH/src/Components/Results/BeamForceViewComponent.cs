/*
 * BeamForceView: draws the section-force diagram of the beam elements of an analysed model in the
 * viewport. The chosen component (Fx ... Mz) is sampled along each element by BeamForceRenderer and
 * drawn as translucent filled quads (blue to red), with value labels at both ends and the middle and
 * an optional colour legend. The canvas face (BeamForceViewAttributes) sets the options kept here;
 * values are shown in the chosen force and length units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Common.Units;
using FEMurGH.Common.Drawing;
using FEMurGH.Common.Settings;
using FEMurGH.Params;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Grasshopper component that visualizes beam section forces (axial, shear, torsion, bending)
    /// of an analysed <see cref="FEMur.Models.Model"/> as diagrams along the elements, offset along
    /// the element's local y or z axis.
    /// </summary>
    public class BeamForceView : GH_Component
    {
        /// <summary>The section-force component shown; saved as an int, so the order must not change.</summary>
        public enum SectionForceType
        {
            /// <summary>Nothing shown.</summary>
            None,
            /// <summary>Axial force.</summary>
            Fx,
            /// <summary>Shear force along local y.</summary>
            Fy,
            /// <summary>Shear force along local z.</summary>
            Fz,
            /// <summary>Torsional moment.</summary>
            Mx,
            /// <summary>Bending moment about local y.</summary>
            My,
            /// <summary>Bending moment about local z.</summary>
            Mz
        }

        public const double DefaultTextSize = 12;
        public const int DefaultDisplayDecimals = 3;
        public const double DefaultScale = 1.0;
        public const double DefaultContourSegmentLength = 500.0;
        public const double DefaultLegendSize = 1.0;

        /// <summary>With AutoScale the largest value is drawn this fraction of the model diagonal away from its beam.</summary>
        private const double AutoScaleRatio = 0.1;

        /// <summary>The section-force component drawn.</summary>
        public SectionForceType SelectedForceType { get; set; } = SectionForceType.None;
        /// <summary>Draw the filled diagram.</summary>
        public bool ShowFilled { get; set; } = true;
        /// <summary>Label the values at the element ends and middle.</summary>
        public bool ShowNumbers { get; set; } = true;
        /// <summary>Draw the colour legend.</summary>
        public bool ShowLegend { get; set; } = true;
        /// <summary>Scale the diagram so that its largest value reaches a tenth of the model diagonal.</summary>
        public bool UseAutoScale { get; set; } = true;
        /// <summary>Diagram scale factor (applied on top of AutoScale; mm per N or N·mm without it).</summary>
        public double Scale { get; set; } = DefaultScale;
        /// <summary>Text height of the labels and the legend.</summary>
        public double TextSize { get; set; } = DefaultTextSize;
        /// <summary>Decimals of the displayed values.</summary>
        public int DisplayDecimals { get; set; } = DefaultDisplayDecimals;
        /// <summary>Sampling length along the elements [mm]; 0 or less samples each element 16 times.</summary>
        public double ContourSegmentLength { get; set; } = DefaultContourSegmentLength;
        /// <summary>Horizontal legend position, 0 (left) to 1 (right) of the viewport.</summary>
        public double LegendLocationX { get; set; } = 0.95;
        /// <summary>Vertical legend position, 0 (top) to 1 (bottom) of the viewport.</summary>
        public double LegendLocationY { get; set; }
        /// <summary>Legend height as a fraction of the available viewport height.</summary>
        public double LegendSize { get; set; } = DefaultLegendSize;
        /// <summary>Upper end of the colour range in display units; NaN takes the largest value.</summary>
        public double LegendMaxOverride { get; set; } = double.NaN;
        /// <summary>Lower end of the colour range in display units; NaN takes the smallest value.</summary>
        public double LegendMinOverride { get; set; } = double.NaN;
        /// <summary>Force unit of the displayed values.</summary>
        public ForceUnit SelectedForceUnit { get; set; }
        /// <summary>Length unit of the displayed moments.</summary>
        public LengthUnit SelectedLengthUnit { get; set; }
        public bool IsSectionForcesTabExpanded { get; set; } = true;
        public bool IsDisplaySettingsTabExpanded { get; set; }
        public bool IsLegendSettingsTabExpanded { get; set; }

        /// <summary>Per-slider ranges chosen in the slider settings dialog, saved with the component.</summary>
        public Dictionary<string, SliderConfig> SliderConfigs { get; } = new Dictionary<string, SliderConfig>();

        public int TextHeight => Math.Max(1, (int)Math.Round(TextSize));
        public string NumberFormat => "F" + Math.Max(0, DisplayDecimals);
        public override bool IsPreviewCapable => true;

        private BeamForcePreview _preview = BeamForcePreview.Empty;

        public BeamForceView()
            : base("BeamForceView (FEMur)", "BeamForceView",
                "Visualize beam section forces (Fx, Fy, Fz, Mx, My, Mz) of an analyzed model as diagrams " +
                "along the elements, drawn in the element's local y or z direction.",
                "FEMur", "3.Result")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Properties.Resources.SectionForceView;
        public override Guid ComponentGuid => new Guid("106B9F0D-913C-45FA-9F7E-7BEBD4A582E0");

        public override void CreateAttributes()
        {
            m_attributes = new BeamForceViewAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM",
                "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCases", "LC",
                "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM",
                "FEMur Model with computed results (pass-through)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _preview = BeamForcePreview.Empty;

            FEMur.Models.Model model = null;
            var loadCases = new List<string>();
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }
            DA.GetDataList(1, loadCases);
            DA.SetData(0, model);

            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                return;
            }

            FEMur.Results.Result result = LoadCaseCombiner.Combine(model, loadCases, out List<string> errors);
            foreach (string error in errors)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
            }

            string superpositionWarning = Common.Utils.SuperpositionGuard.GetWarning(model, loadCases);
            if (superpositionWarning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, superpositionWarning);
            }

            if (result == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No results available for the specified load cases.");
                return;
            }

            if (SelectedForceType == SectionForceType.None)
            {
                return;
            }

            bool isMoment = IsMoment(SelectedForceType);
            double rawMin = ConvertDisplayToSectionForceValue(LegendMinOverride, isMoment);
            double rawMax = ConvertDisplayToSectionForceValue(LegendMaxOverride, isMoment);

            double scale = Scale;
            if (UseAutoScale)
            {
                // The range pass draws nothing; it finds the largest value that AutoScale fits to the model.
                BeamForcePreview range = BeamForceRenderer.BuildPreview(model, result, 1.0, SelectedForceType,
                    false, false, this, ContourSegmentLength);
                double maxAbs = Math.Max(Math.Abs(range.ActualMinValue), Math.Abs(range.ActualMaxValue));
                double diagonal = DeformedShapeBuilder.ComputeModelDiagonal(model);
                if (maxAbs > 1e-12 && diagonal > 0)
                {
                    scale *= diagonal * AutoScaleRatio / maxAbs;
                }
            }

            _preview = BeamForceRenderer.BuildPreview(model, result, scale, SelectedForceType,
                ShowFilled, ShowNumbers, this, ContourSegmentLength, rawMin, rawMax);
        }

        private static bool IsMoment(SectionForceType type) =>
            type == SectionForceType.Mx || type == SectionForceType.My || type == SectionForceType.Mz;

        /// <summary>Multiplier from N (forces) or N·mm (moments) to the selected display units.</summary>
        private double ConversionFactor(bool isMoment) => isMoment
            ? UnitConverter.GetMomentConversionFactor(SelectedForceUnit, SelectedLengthUnit)
            : UnitConverter.GetForceConversionFactor(SelectedForceUnit);

        /// <summary>Converts a section force (N) or moment (N·mm) to the selected display units.</summary>
        public double ConvertSectionForceValue(double value, bool isMoment) => value * ConversionFactor(isMoment);

        /// <summary>Converts a value in display units back to N or N·mm (NaN stays NaN).</summary>
        private double ConvertDisplayToSectionForceValue(double displayValue, bool isMoment) =>
            displayValue / ConversionFactor(isMoment);

        /// <summary>Formats a display value with <see cref="DisplayDecimals"/> decimals.</summary>
        public string FormatDisplayValue(double value) => value.ToString(NumberFormat);

        private string UnitSymbol(bool isMoment) => isMoment
            ? UnitConverter.GetMomentUnitSymbol(SelectedForceUnit, SelectedLengthUnit)
            : SelectedForceUnit.ToString();

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            foreach (FilledDiagram filled in _preview.FilledMeshes)
            {
                if (filled.Mesh != null) args.Display.DrawMeshShaded(filled.Mesh, filled.Material);
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            DisplayPipeline display = args.Display;

            foreach (LineDiagram diagram in _preview.Diagrams)
            {
                if (diagram.Polyline != null) display.DrawPolyline(diagram.Polyline, diagram.Color, diagram.Thickness);
            }

            foreach (FilledDiagram filled in _preview.FilledMeshes)
            {
                if (filled.Outline != null) display.DrawPolyline(filled.Outline, filled.OutlineColor, 1);
            }

            foreach (LabelDot label in _preview.Labels)
            {
                display.Draw2dText(label.Text, label.TextColor, label.Location, true, TextHeight);
            }

            if (ShowLegend && SelectedForceType != SectionForceType.None && _preview.FilledMeshes.Count > 0)
            {
                DrawLegend(args);
            }
        }

        /// <summary>
        /// Colour bar of the diagram's range with five values. The colours follow BeamForceRenderer:
        /// the largest value blue, the smallest red, and one green bar when the range is nearly zero.
        /// </summary>
        private void DrawLegend(IGH_PreviewArgs args)
        {
            DisplayPipeline display = args.Display;
            Size viewportSize = args.Viewport.Size;

            int legendWidth = 40;
            int topBarHeight = 40;
            int legendHeight = Math.Max(1, viewportSize.Height - 100);
            int finalHeight = Math.Max(1, (int)(legendHeight * Clamp01(LegendSize)));

            int maxLocX = Math.Max(0, viewportSize.Width - legendWidth);
            int maxY = Math.Max(topBarHeight, viewportSize.Height - finalHeight - topBarHeight);
            int locationX = (int)(maxLocX * Clamp01(LegendLocationX));
            int locationY = topBarHeight + (int)((maxY - topBarHeight) * Clamp01(LegendLocationY));

            bool isMoment = IsMoment(SelectedForceType);
            int smallTextHeight = Math.Max(6, TextHeight - 2);
            display.Draw2dText($"{SelectedForceType} [{UnitSymbol(isMoment)}]", Color.Black,
                new Point2d(locationX, locationY - 20), false, TextHeight);

            double min = _preview.ColorMinValue;
            double max = _preview.ColorMaxValue;
            double absMax = Math.Max(Math.Abs(min), Math.Abs(max));
            bool isConstant = max - min < (absMax < 1e-6 ? 1e-6 : absMax * 0.01);

            if (isConstant)
            {
                Color green = Color.FromArgb(0, 255, 0);
                display.Draw2dRectangle(new Rectangle(locationX, locationY, legendWidth, finalHeight), green, 0, green);
            }
            else
            {
                const int segments = 50;
                int segmentHeight = (int)Math.Ceiling((double)finalHeight / segments) + 1;
                for (int i = 0; i < segments; i++)
                {
                    // Top of the bar is the largest value, which BeamForceRenderer colours blue.
                    Color color = ColorGradient.Map((double)i / segments);
                    int y = locationY + (int)((double)i / segments * finalHeight);
                    display.Draw2dRectangle(new Rectangle(locationX, y, legendWidth, segmentHeight), color, 0, color);
                }
            }

            display.Draw2dRectangle(new Rectangle(locationX, locationY, legendWidth, finalHeight),
                Color.Black, 2, Color.Transparent);

            int textX = locationX + legendWidth + 5;
            if (isConstant)
            {
                DrawLegendValue(display, (min + max) / 2.0, isMoment, textX, locationY + finalHeight / 2 - 5, smallTextHeight);
                return;
            }

            for (int q = 0; q <= 4; q++)
            {
                double value = max - (max - min) * q / 4.0;
                int y = q == 4 ? locationY + finalHeight - 10 : locationY + finalHeight * q / 4 - (q == 0 ? 0 : 5);
                DrawLegendValue(display, value, isMoment, textX, y, smallTextHeight);
            }
        }

        private void DrawLegendValue(DisplayPipeline display, double rawValue, bool isMoment, int x, int y, int height)
        {
            display.Draw2dText(FormatDisplayValue(ConvertSectionForceValue(rawValue, isMoment)), Color.Black,
                new Point2d(x, y), false, height);
        }

        private static double Clamp01(double v) => Math.Max(0.0, Math.Min(1.0, v));

        public override BoundingBox ClippingBox
        {
            get
            {
                BoundingBox box = BoundingBox.Empty;
                foreach (FilledDiagram filled in _preview.FilledMeshes)
                {
                    if (filled.Mesh != null) box.Union(filled.Mesh.GetBoundingBox(false));
                }
                foreach (LabelDot label in _preview.Labels)
                {
                    box.Union(label.Location);
                }
                return box;
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("SelectedForceType", (int)SelectedForceType);
            writer.SetBoolean("ShowFilled", ShowFilled);
            writer.SetBoolean("ShowNumbers", ShowNumbers);
            writer.SetBoolean("ShowLegend", ShowLegend);
            writer.SetBoolean("UseAutoScale", UseAutoScale);
            writer.SetDouble("Scale", Scale);
            writer.SetDouble("TextSize", TextSize);
            writer.SetInt32("DisplayDecimals", DisplayDecimals);
            writer.SetDouble("ContourSegmentLength", ContourSegmentLength);
            writer.SetDouble("LegendLocationX", LegendLocationX);
            writer.SetDouble("LegendLocationY", LegendLocationY);
            writer.SetDouble("LegendSize", LegendSize);
            writer.SetDouble("LegendMinOverride", LegendMinOverride);
            writer.SetDouble("LegendMaxOverride", LegendMaxOverride);
            writer.SetInt32("SelectedForceUnit", (int)SelectedForceUnit);
            writer.SetInt32("SelectedLengthUnit", (int)SelectedLengthUnit);
            writer.SetBoolean("IsSectionForcesTabExpanded", IsSectionForcesTabExpanded);
            writer.SetBoolean("IsDisplaySettingsTabExpanded", IsDisplaySettingsTabExpanded);
            writer.SetBoolean("IsLegendSettingsTabExpanded", IsLegendSettingsTabExpanded);
            SliderConfigStore.Write(writer, SliderConfigs);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("SelectedForceType")) SelectedForceType = (SectionForceType)reader.GetInt32("SelectedForceType");
            if (reader.ItemExists("ShowFilled")) ShowFilled = reader.GetBoolean("ShowFilled");
            if (reader.ItemExists("ShowNumbers")) ShowNumbers = reader.GetBoolean("ShowNumbers");
            if (reader.ItemExists("ShowLegend")) ShowLegend = reader.GetBoolean("ShowLegend");
            if (reader.ItemExists("UseAutoScale")) UseAutoScale = reader.GetBoolean("UseAutoScale");
            if (reader.ItemExists("Scale")) Scale = reader.GetDouble("Scale");
            if (reader.ItemExists("TextSize")) TextSize = reader.GetDouble("TextSize");
            if (reader.ItemExists("DisplayDecimals")) DisplayDecimals = reader.GetInt32("DisplayDecimals");
            if (reader.ItemExists("ContourSegmentLength")) ContourSegmentLength = reader.GetDouble("ContourSegmentLength");
            if (reader.ItemExists("LegendLocationX")) LegendLocationX = reader.GetDouble("LegendLocationX");
            if (reader.ItemExists("LegendLocationY")) LegendLocationY = reader.GetDouble("LegendLocationY");
            if (reader.ItemExists("LegendSize")) LegendSize = reader.GetDouble("LegendSize");
            if (reader.ItemExists("LegendMinOverride")) LegendMinOverride = reader.GetDouble("LegendMinOverride");
            if (reader.ItemExists("LegendMaxOverride")) LegendMaxOverride = reader.GetDouble("LegendMaxOverride");
            if (reader.ItemExists("SelectedForceUnit")) SelectedForceUnit = (ForceUnit)reader.GetInt32("SelectedForceUnit");
            if (reader.ItemExists("SelectedLengthUnit")) SelectedLengthUnit = (LengthUnit)reader.GetInt32("SelectedLengthUnit");
            if (reader.ItemExists("IsSectionForcesTabExpanded")) IsSectionForcesTabExpanded = reader.GetBoolean("IsSectionForcesTabExpanded");
            if (reader.ItemExists("IsDisplaySettingsTabExpanded")) IsDisplaySettingsTabExpanded = reader.GetBoolean("IsDisplaySettingsTabExpanded");
            if (reader.ItemExists("IsLegendSettingsTabExpanded")) IsLegendSettingsTabExpanded = reader.GetBoolean("IsLegendSettingsTabExpanded");
            SliderConfigStore.Read(reader, SliderConfigs);
            return base.Read(reader);
        }
    }
}
