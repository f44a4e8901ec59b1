/*
 * ReactionForceView: draws the support reactions of an analysed model in the viewport. Each shown
 * component of a node's reaction becomes an arrow along its global axis that points at the node in
 * the direction of the reaction (forces), or a 270° arc arrow around the axis (moments), labelled
 * with its value in the chosen units. The canvas face (ReactionForceViewAttributes) picks the
 * components, units, text and scale kept here.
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
using Rhino.Geometry;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Grasshopper component that visualizes reaction forces and moments at the supported nodes of an
    /// analysed <see cref="FEMur.Models.Model"/> as arrows.
    /// </summary>
    public class ReactionForceView : GH_Component
    {
        /// <summary>
        /// DefaultTextSize is the label height until TextSize is changed or read from a saved file.
        /// It reaches the renderer through TextHeight.
        /// </summary>
        public const double DefaultTextSize = 12;
        /// <summary>
        /// DefaultDisplayDecimals gives the label format "F3" through NumberFormat.
        /// </summary>
        public const int DefaultDisplayDecimals = 3;
        /// <summary>
        /// With AutoScale on, Scale multiplies the auto factor, so the default of 1.0 makes the
        /// largest force arrow exactly 0.1 of the model diagonal.
        /// </summary>
        public const double DefaultScale = 1.0;

        /// <summary>With AutoScale the largest force arrow is this fraction of the model diagonal long.</summary>
        private const double ForceAutoScaleRatio = 0.1;
        /// <summary>With AutoScale the largest moment arc has this fraction of the model diagonal as radius.</summary>
        private const double MomentAutoScaleRatio = 0.05;
        /// <summary>Components smaller than this fraction of the largest of their kind get no arrow.</summary>
        private const double RelativeZero = 1e-9;

        /// <summary>
        /// AxisColors is indexed by axis (0 = X, 1 = Y, 2 = Z) and is shared by force arrows and
        /// moment arcs.
        /// </summary>
        private static readonly Color[] AxisColors = { Color.Red, Color.Green, Color.Blue };

        /// <summary>
        /// The force components are shown by default and the moments are hidden. The flags are read
        /// only while SolveInstance builds the arrows.
        /// </summary>
        public bool ShowFx { get; set; } = true;
        public bool ShowFy { get; set; } = true;
        public bool ShowFz { get; set; } = true;
        public bool ShowMx { get; set; }
        public bool ShowMy { get; set; }
        public bool ShowMz { get; set; }

        /// <summary>Size the largest force arrow and moment arc relative to the model diagonal.</summary>
        public bool UseAutoScale { get; set; } = true;
        /// <summary>Arrow scale factor (applied on top of AutoScale; mm per N or N·mm without it).</summary>
        public double Scale { get; set; } = DefaultScale;
        public double TextSize { get; set; } = DefaultTextSize;
        public int DisplayDecimals { get; set; } = DefaultDisplayDecimals;
        /// <summary>
        /// The units affect only the label text in FormatValue, not the arrow geometry. An unset
        /// unit takes the enum's zero value.
        /// </summary>
        public ForceUnit SelectedForceUnit { get; set; }
        public LengthUnit SelectedLengthUnit { get; set; }
        /// <summary>
        /// IsReactionForceTabExpanded only records the canvas face's expanded state. It is saved
        /// and restored like the display settings.
        /// </summary>
        public bool IsReactionForceTabExpanded { get; set; } = true;
        public bool IsDisplaySettingsTabExpanded { get; set; }

        /// <summary>Per-slider ranges chosen in the slider settings dialog, saved with the component.</summary>
        public Dictionary<string, SliderConfig> SliderConfigs { get; } = new Dictionary<string, SliderConfig>();

        /// <summary>
        /// TextHeight rounds TextSize and keeps it at least 1. For example, 0.3 gives 1 and 12.6
        /// gives 13.
        /// </summary>
        public int TextHeight => Math.Max(1, (int)Math.Round(TextSize));
        /// <summary>
        /// A negative DisplayDecimals is clamped to 0, so -2 gives "F0".
        /// </summary>
        public string NumberFormat => "F" + Math.Max(0, DisplayDecimals);
        public override bool IsPreviewCapable => true;

        // Magnitude holds the signed reaction in N or N·mm; the label is formatted when drawn.
        private readonly List<ArrowGeometry> _forceArrows = new List<ArrowGeometry>();
        /// <summary>
        /// The moment arcs are rebuilt on every solve, and their Radius already includes
        /// momentScale.
        /// </summary>
        private readonly List<MomentArrowGeometry> _momentArrows = new List<MomentArrowGeometry>();

        public ReactionForceView()
            : base("ReactionForceView (FEMur)", "ReactionForceView",
                "Visualize reaction forces and moments at the supports of an analyzed model as arrows.",
                "FEMur", "3.Result")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Properties.Resources.ReactionForceView;
        public override Guid ComponentGuid => new Guid("594CE43C-34C7-4942-B5F6-368C00458261");

        public override void CreateAttributes()
        {
            // The custom attributes draw the canvas face that edits the Show flags, units, text
            // and scale settings.
            m_attributes = new ReactionForceViewAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM",
                "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCases", "LC",
                "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);
            // An unconnected LoadCases input leaves the list empty, and it goes to
            // LoadCaseCombiner and SuperpositionGuard as it is.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM",
                "FEMur Model with computed results (pass-through)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Clearing both lists first means every early return below draws no arrows.
            _forceArrows.Clear();
            _momentArrows.Clear();

            FEMur.Models.Model model = null;
            var loadCases = new List<string>();
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }
            DA.GetDataList(1, loadCases);
            // The model is passed through before the solved check, so output 0 is set even when no
            // arrows follow.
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

            // A null ReactionForces list is treated the same as an empty one.
            if (result == null || result.ReactionForces == null || result.ReactionForces.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No reaction forces available for the specified load cases.");
                return;
            }

            // Node positions are keyed by Id. A repeated Id keeps the last node's position.
            var positions = new Dictionary<int, Point3d>(model.Nodes.Count);
            foreach (var node in model.Nodes)
            {
                positions[node.Id] = new Point3d(node.Position.X, node.Position.Y, node.Position.Z);
            }

            // The maxima cover every component, whatever the Show flags say, so hiding the largest
            // component does not rescale the arrows that remain visible.
            double maxForce = 0, maxMoment = 0;
            foreach (FEMur.Results.ReactionForce rf in result.ReactionForces)
            {
                maxForce = Math.Max(maxForce, Math.Max(Math.Abs(rf.Fx), Math.Max(Math.Abs(rf.Fy), Math.Abs(rf.Fz))));
                maxMoment = Math.Max(maxMoment, Math.Max(Math.Abs(rf.Mx), Math.Max(Math.Abs(rf.My), Math.Abs(rf.Mz))));
            }

            double diagonal = DeformedShapeBuilder.ComputeModelDiagonal(model);
            // The auto factor applies only when AutoScale is on and both maxForce and diagonal are
            // above zero; otherwise it is 1, and Scale is length per N. For example, with diagonal
            // 10000, maxForce 500 and Scale 1, forceScale is 10000 × 0.1 / 500 = 2, so a 250 N
            // reaction draws 500 long.
            double forceScale = Scale * (UseAutoScale && maxForce > 0 && diagonal > 0 ? diagonal * ForceAutoScaleRatio / maxForce : 1.0);
            // The moment factor works the same way. For example, with diagonal 10000 and maxMoment
            // 2e6 N·mm, momentScale is 10000 × 0.05 / 2e6 = 2.5e-4, so the largest arc has radius
            // 500.
            double momentScale = Scale * (UseAutoScale && maxMoment > 0 && diagonal > 0 ? diagonal * MomentAutoScaleRatio / maxMoment : 1.0);

            // These three arrays are indexed by axis, so one loop handles X, Y and Z for both
            // forces and moments.
            bool[] showForce = { ShowFx, ShowFy, ShowFz };
            bool[] showMoment = { ShowMx, ShowMy, ShowMz };
            Vector3d[] axes = { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };

            foreach (FEMur.Results.ReactionForce rf in result.ReactionForces)
            {
                // A reaction whose NodeId has no node in model.Nodes is skipped.
                if (!positions.TryGetValue(rf.NodeId, out Point3d p)) continue;

                double[] forces = { rf.Fx, rf.Fy, rf.Fz };
                double[] moments = { rf.Mx, rf.My, rf.Mz };
                for (int axis = 0; axis < 3; axis++)
                {
                    double f = forces[axis];
                    // The threshold is relative to the largest force. With maxForce = 500,
                    // components of 5e-7 or less get no arrow. When maxForce is 0, no component
                    // passes, because |f| > 0 fails.
                    if (showForce[axis] && Math.Abs(f) > maxForce * RelativeZero)
                    {
                        // Start is placed behind the node, so the arrow ends at the node and
                        // points in the sense of the reaction. For example, Fz = -300 gives
                        // direction -Z and Start = p + Z·300·forceScale, so the arrow comes down
                        // onto the node.
                        Vector3d direction = axes[axis] * Math.Sign(f);
                        _forceArrows.Add(new ArrowGeometry
                        {
                            Start = p - direction * (Math.Abs(f) * forceScale),
                            End = p,
                            Direction = direction,
                            Magnitude = f,
                            Color = AxisColors[axis],
                        });
                    }

                    double m = moments[axis];
                    // Moments use the same relative threshold against maxMoment, and each arc's
                    // radius grows linearly with |m|.
                    if (showMoment[axis] && Math.Abs(m) > maxMoment * RelativeZero)
                    {
                        _momentArrows.Add(new MomentArrowGeometry
                        {
                            Center = p,
                            Axis = axes[axis],
                            Radius = Math.Abs(m) * momentScale,
                            Magnitude = m,
                            // ArrowRenderer turns a "clockwise" arc right-handed about the axis (clockwise
                            // when looking along it), which is the sense of a positive moment.
                            Clockwise = m > 0,
                            Color = AxisColors[axis],
                        });
                    }
                }
            }
        }

        /// <summary>Multiplier from N (forces) or N·mm (moments) to the selected display units.</summary>
        private double ConversionFactor(bool isMoment) => isMoment
            ? UnitConverter.GetMomentConversionFactor(SelectedForceUnit, SelectedLengthUnit)
            : UnitConverter.GetForceConversionFactor(SelectedForceUnit);

        /// <summary>Value text of a reaction component (N or N·mm) in the selected units, e.g. "12.500 kN".</summary>
        private string FormatValue(double value, bool isMoment)
        {
            // The force symbol is the ForceUnit member's name, while the moment symbol comes from
            // UnitConverter.
            string unit = isMoment
                ? UnitConverter.GetMomentUnitSymbol(SelectedForceUnit, SelectedLengthUnit)
                : SelectedForceUnit.ToString();
            // The sign is kept through the conversion, so a negative reaction shows a minus before
            // its converted value.
            return (value * ConversionFactor(isMoment)).ToString(NumberFormat) + " " + unit;
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Labels are formatted while drawing from the stored N or N·mm value, so changing
            // units or decimals only changes the text.
            foreach (ArrowGeometry arrow in _forceArrows)
            {
                ArrowRenderer.DrawForceArrow(args.Display, arrow, true, FormatValue(arrow.Magnitude, false), TextHeight);
            }

            foreach (MomentArrowGeometry moment in _momentArrows)
            {
                ArrowRenderer.DrawMomentArrow(args.Display, moment, true, FormatValue(moment.Magnitude, true), TextHeight);
            }
        }

        public override BoundingBox ClippingBox
        {
            get
            {
                BoundingBox box = BoundingBox.Empty;
                // Each force arrow lies between Start and End, so those two points enclose it.
                foreach (ArrowGeometry arrow in _forceArrows)
                {
                    box.Union(arrow.Start);
                    box.Union(arrow.End);
                }
                foreach (MomentArrowGeometry moment in _momentArrows)
                {
                    // A cube of half-side Radius around Center encloses the arc whichever global
                    // axis it turns about.
                    var r = new Vector3d(moment.Radius, moment.Radius, moment.Radius);
                    box.Union(moment.Center - r);
                    box.Union(moment.Center + r);
                }
                return box;
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            // Each setting is saved under its property name. Read looks up the same keys, so a
            // renamed key would no longer be restored.
            writer.SetBoolean("ShowFx", ShowFx);
            writer.SetBoolean("ShowFy", ShowFy);
            writer.SetBoolean("ShowFz", ShowFz);
            writer.SetBoolean("ShowMx", ShowMx);
            writer.SetBoolean("ShowMy", ShowMy);
            writer.SetBoolean("ShowMz", ShowMz);
            writer.SetBoolean("UseAutoScale", UseAutoScale);
            writer.SetDouble("Scale", Scale);
            writer.SetDouble("TextSize", TextSize);
            writer.SetInt32("DisplayDecimals", DisplayDecimals);
            // The units are saved as ints, so their enum member order must stay fixed for saved
            // files to read back the same unit.
            writer.SetInt32("SelectedForceUnit", (int)SelectedForceUnit);
            writer.SetInt32("SelectedLengthUnit", (int)SelectedLengthUnit);
            writer.SetBoolean("IsReactionForceTabExpanded", IsReactionForceTabExpanded);
            writer.SetBoolean("IsDisplaySettingsTabExpanded", IsDisplaySettingsTabExpanded);
            SliderConfigStore.Write(writer, SliderConfigs);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Each key is read only if it exists, so a file without it keeps the property's
            // initializer value.
            if (reader.ItemExists("ShowFx")) ShowFx = reader.GetBoolean("ShowFx");
            if (reader.ItemExists("ShowFy")) ShowFy = reader.GetBoolean("ShowFy");
            if (reader.ItemExists("ShowFz")) ShowFz = reader.GetBoolean("ShowFz");
            if (reader.ItemExists("ShowMx")) ShowMx = reader.GetBoolean("ShowMx");
            if (reader.ItemExists("ShowMy")) ShowMy = reader.GetBoolean("ShowMy");
            if (reader.ItemExists("ShowMz")) ShowMz = reader.GetBoolean("ShowMz");
            if (reader.ItemExists("UseAutoScale")) UseAutoScale = reader.GetBoolean("UseAutoScale");
            if (reader.ItemExists("Scale")) Scale = reader.GetDouble("Scale");
            if (reader.ItemExists("TextSize")) TextSize = reader.GetDouble("TextSize");
            if (reader.ItemExists("DisplayDecimals")) DisplayDecimals = reader.GetInt32("DisplayDecimals");
            if (reader.ItemExists("SelectedForceUnit")) SelectedForceUnit = (ForceUnit)reader.GetInt32("SelectedForceUnit");
            if (reader.ItemExists("SelectedLengthUnit")) SelectedLengthUnit = (LengthUnit)reader.GetInt32("SelectedLengthUnit");
            if (reader.ItemExists("IsReactionForceTabExpanded")) IsReactionForceTabExpanded = reader.GetBoolean("IsReactionForceTabExpanded");
            if (reader.ItemExists("IsDisplaySettingsTabExpanded")) IsDisplaySettingsTabExpanded = reader.GetBoolean("IsDisplaySettingsTabExpanded");
            // SliderConfigStore.Read fills the same SliderConfigs dictionary that Write saved.
            SliderConfigStore.Read(reader, SliderConfigs);
            // The component's own settings are read first, then base.Read restores the standard
            // component data.
            return base.Read(reader);
        }
    }
}
