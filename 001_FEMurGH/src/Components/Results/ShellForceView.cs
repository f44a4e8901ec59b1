/*
 * Shows shell stress resultants and stresses from an analyzed model as colored meshes in the Rhino
 * viewport, with optional value labels and a legend. SolveInstance checks its inputs, merges the
 * chosen load cases into one result through LoadCaseCombiner, and converts any legend overrides
 * from display units into result units. It then calls BuildPreview, which indexes the shells,
 * resolves one value per mesh corner and colors each corner over a shared min/max range. The draw
 * overrides and ClippingBox only read the cached _preview, _model and the settings, converting
 * values to display units as they draw. Write and Read store every setting under a fixed key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Results;
using FEMurGH.Common;
using FEMurGH.Common.Drawing;
using FEMurGH.Common.Settings;
using FEMurGH.Extensions;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Display;
using FEMur.Common.Units;
using FEMur.Elements;
using FEMur.Elements.Shell;
using Rhino.Geometry;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Grasshopper component for visualizing shell stress resultants and
    /// stresses from an analyzed <see cref="FEMur.Models.Model"/>. Each
    /// directional component is expressed in the element's local coordinate
    /// system.
    /// </summary>
    public class ShellForceView : GH_Component, IGH_PreviewObject
    {
        /// <summary>
        /// Force component to plot; ShellForceType.None makes BuildPreview return an empty preview.
        /// </summary>
        public ShellForceType SelectedForceType { get; set; }
        /// <summary>
        /// Chooses how ResolveCornerValues fills corner values: element centre, per-element nodal,
        /// or nodal values averaged across shared nodes.
        /// </summary>
        public ShellDisplayMode DisplayMode { get; set; } = ShellDisplayMode.NodalSmoothed;
        public bool ShowNumbers { get; set; }
        public bool ShowCrossSection { get; set; }
        public bool ShowLegend { get; set; } = true;

        /// <summary>
        /// True when the cross-section display is forced because the selected
        /// force type varies through the thickness (bending moments and
        /// stresses). In that case the user cannot disable it.
        /// </summary>
        public bool IsCrossSectionLocked => ShellForceComponents.VariesThroughThickness(SelectedForceType);

        /// <summary>
        /// True when shells are drawn as slabs spanning the thickness, either
        /// by request or because the force type requires it.
        /// </summary>
        public bool UseCrossSection => ShowCrossSection || IsCrossSectionLocked;

        /// <summary>
        /// Defaults for TextSize, DisplayDecimals and LegendSize.
        /// </summary>
        public const double DefaultTextSize = 12;
        public const int DefaultDisplayDecimals = 3;
        public const double DefaultLegendSize = 1;
        /// <summary>
        /// Raw text size; drawing uses the rounded TextHeight.
        /// </summary>
        public double TextSize { get; set; } = DefaultTextSize;
        public int DisplayDecimals { get; set; } = DefaultDisplayDecimals;
        public ForceUnit SelectedForceUnit { get; set; }
        public LengthUnit SelectedLengthUnit { get; set; }
        public bool IsComponentsTabExpanded { get; set; } = true;
        public bool IsDisplaySettingsTabExpanded { get; set; }
        /// <summary>
        /// Legend position as fractions of the free viewport space. DrawLegend clamps both to 0..1,
        /// so 0.95 puts the legend close to the right edge.
        /// </summary>
        public double LegendLocationX { get; set; } = 0.95;
        public double LegendLocationY { get; set; }
        public double LegendSize { get; set; } = DefaultLegendSize;
        public bool IsLegendSettingsTabExpanded { get; set; }
        /// <summary>
        /// NaN means no override. Otherwise the value is in display units and is converted back to
        /// result units in SolveInstance.
        /// </summary>
        public double LegendMaxOverride { get; set; } = double.NaN;
        public double LegendMinOverride { get; set; } = double.NaN;

        /// <summary>
        /// Per-parameter slider configurations persisted across sessions.
        /// </summary>
        public Dictionary<string, SliderConfig> SliderConfigs { get; } = new Dictionary<string, SliderConfig>();

        /// <summary>
        /// Rounded text height, never below 1: 12.4 gives 12, 0.3 gives 1.
        /// </summary>
        public int TextHeight => Math.Max(1, (int)Math.Round(TextSize));
        /// <summary>
        /// .NET fixed-point format string: 3 decimals gives "F3", and a negative count falls back
        /// to "F0".
        /// </summary>
        public string NumberFormat => "F" + Math.Max(0, DisplayDecimals);
        public override bool IsPreviewCapable => true;
        /// <summary>
        /// Rebuilt on every solve and read by the draw overrides and ClippingBox; the Empty
        /// instance stands for "nothing to draw".
        /// </summary>
        private ShellForcePreview _preview = ShellForcePreview.Empty;
        /// <summary>
        /// Cleared at the start of each solve; DrawViewportWires shows the legend only while it is
        /// set.
        /// </summary>
        private FEMur.Models.Model _model;
        /// <summary>
        /// Load cases merged into one result by LoadCaseCombiner; null when the solve stopped
        /// early.
        /// </summary>
        private FEMur.Results.Result _combinedResult;

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public ShellForceView()
            : base("ShellForceView (FEMur)", "ShellForceView",
                "Visualize shell stress resultants and stresses from an analyzed model. " +
                "Directional components (Nx, Ny, Nxy, Mx, My, Mxy, Qx, Qy, σx, σy, τxy) are " +
                "expressed in each element's local coordinate system.",
                "FEMur", "3.Result")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input 0 is the analyzed model and input 1 is the list of load case names.
            pManager.AddParameter(new Params.Param_Model(),
                "AnalyzedModel", "AnalyzedModel",
                "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCases", "LC",
                "Load case names to combine (leave empty for all cases)",
                GH_ParamAccess.list);
            // Marked optional so the component can run with no load case names supplied.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Passes the input model through so downstream components can chain on it.
            pManager.AddParameter(new Params.Param_Model(),
                "AnalyzedModel", "AnalyzedModel",
                "FEMur Model with computed results", GH_ParamAccess.item);
        }

        /// <summary>
        /// Every exit path assigns _preview, so the viewport never keeps drawing the result of an
        /// earlier, successful solve.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both fields are cleared first, so a failed solve also turns off the legend, which
            // checks _model.
            _model = null;
            _combinedResult = null;

            List<string> loadCases = new List<string>();
            // A missing or null model is an error. The preview is emptied and nothing is written
            // to the output.
            if (!DA.GetData(0, ref _model) || _model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                _preview = ShellForcePreview.Empty;
                return;
            }

            DA.GetDataList(1, loadCases);

            // An unsolved model or one without results is only a warning, and the model is still
            // passed through.
            if (!_model.IsSolved || _model.Results == null || _model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Model has not been solved yet.");
                _preview = ShellForcePreview.Empty;
                DA.SetData(0, _model);
                return;
            }

            List<string> warnings;

            // Combiner warnings are raised at Error level, but processing carries on with whatever
            // result it returned.
            _combinedResult = LoadCaseCombiner.Combine(_model, loadCases, out warnings);

            foreach (string warning in warnings)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, warning);
            }

            // GetWarning returns null when there is nothing to report.
            string superpositionWarning = Common.Utils.SuperpositionGuard.GetWarning(_model, loadCases);
            if (superpositionWarning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, superpositionWarning);
            }

            if (_combinedResult == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "No results available for the specified load cases.");
                _preview = ShellForcePreview.Empty;
                DA.SetData(0, _model);
                return;
            }

            // Overrides are turned into result units so they can be compared with the raw corner
            // values. With a display factor of 0.001, an override of 5 becomes 5000.
            double rawMinOverride = double.IsNaN(LegendMinOverride) ? double.NaN : ConvertDisplayToShellValue(LegendMinOverride, SelectedForceType);
            double rawMaxOverride = double.IsNaN(LegendMaxOverride) ? double.NaN : ConvertDisplayToShellValue(LegendMaxOverride, SelectedForceType);
            _preview = BuildPreview(_model, _combinedResult, SelectedForceType, rawMinOverride, rawMaxOverride);
            DA.SetData(0, _model);
        }

        private ShellForcePreview BuildPreview(FEMur.Models.Model model,
            FEMur.Results.Result result, ShellForceType type,
            double rawMinOverride, double rawMaxOverride)
        {
            ShellForcePreview preview = new ShellForcePreview();

            // No component selected or no shell stresses gives an empty preview with no meshes.
            if (type == ShellForceType.None || result?.ShellStresses == null)
            {
                return preview;
            }

            // Maps from element id to shell and to thickness. A shell whose cross section is not
            // CrossSection_Shell gets thickness 0, and a later element with the same id overwrites
            // an earlier one.
            Dictionary<int, ShellElement> shellById = new Dictionary<int, ShellElement>();
            Dictionary<int, double> thicknessById = new Dictionary<int, double>();
            foreach (ElementBase element in model.Elements)
            {
                ShellElement shell = element as ShellElement;

                if (shell != null)
                {
                    shellById[shell.Id] = shell;
                    thicknessById[shell.Id] = (shell.CrossSection as FEMur.CrossSections.CrossSection_Shell)
                        ?.Thickness ?? 0;
                }
            }

            ReportMissingThickness(result, thicknessById, type);

            // IsCrossSectionLocked forces UseCrossSection on whenever the type varies through the
            // thickness, so slabsVary turns out equal to VariesThroughThickness(type).
            bool throughThickness = UseCrossSection;
            bool slabsVary = throughThickness && ShellForceComponents.VariesThroughThickness(type);

            Dictionary<int, double> smoothedByNodeId = null;
            Dictionary<int, double> smoothedByNodeIdBottom = null;

            // The smoothing maps are built once per solve. With varying slabs, the top and bottom
            // faces get separate maps; otherwise both variables point to the same Governing map.
            if (DisplayMode == ShellDisplayMode.NodalSmoothed)
            {
                smoothedByNodeId = BuildSmoothedByNodeId(result, shellById, thicknessById, type,
                    slabsVary ? ShellThicknessPosition.Top : ShellThicknessPosition.Governing);
                smoothedByNodeIdBottom = slabsVary
                    ? BuildSmoothedByNodeId(result, shellById, thicknessById, type,
                        ShellThicknessPosition.Bottom)
                    : smoothedByNodeId;
            }

            List<Mesh> meshes = new List<Mesh>();
            List<double[]> values = new List<double[]>();

            // Seeded at the opposite extremes so the first corner value sets both bounds.
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;

            foreach (ShellStress stress in result.ShellStresses)
            {
                // Skips stress entries whose element is not a shell in this model or has no
                // points. Only triangles and quads can be meshed.
                if (!shellById.TryGetValue(stress.ElementId, out ShellElement shell) || shell.Points == null)
                {
                    continue;
                }

                if (shell.Points.Count != 3 && shell.Points.Count != 4)
                {
                    continue;
                }

                // A missing entry leaves thickness at 0.
                thicknessById.TryGetValue(stress.ElementId, out double thickness);

                Mesh mesh;
                double[] cornerValues;

                if (throughThickness)
                {
                    // A slab needs a positive thickness. ReportMissingThickness has already
                    // counted these elements and warned about them.
                    if (thickness <= 0)
                    {
                        continue;
                    }

                    // Passes slabsVary, not throughThickness, so slabs whose value does not vary
                    // use the Governing value on both faces.
                    if (!TryBuildSlabMesh(model, shell, stress, type, thickness, slabsVary,
                            smoothedByNodeId, smoothedByNodeIdBottom,
                            out mesh, out cornerValues))
                    {
                        continue;
                    }
                }
                else
                {
                    mesh = BuildFaceMesh(shell);
                    cornerValues = ResolveCornerValues(shell, stress, type, thickness,
                        ShellThicknessPosition.Governing, smoothedByNodeId);
                }

                // The auto range covers every corner value, including the top and bottom faces of
                // slabs.
                for (int i = 0; i < cornerValues.Length; i++)
                {
                    if (cornerValues[i] < minValue) minValue = cornerValues[i];
                    if (cornerValues[i] > maxValue) maxValue = cornerValues[i];
                }

                meshes.Add(mesh);
                values.Add(cornerValues);

                preview.Centres.Add(ShellFaceGeometry.Centroid(shell.Points).ToRhinoPoint3d());
                // Centre values are used only for the number labels. They call GetValue without a
                // thickness position.
                preview.CentreValues.Add(ShellForceComponents.GetValue(stress.Center, type, thickness));
            }

            // Without meshes the colour range stays at its default, and DrawViewportWires then
            // skips the legend.
            if (meshes.Count == 0)
            {
                return preview;
            }

            // An override replaces the automatic bound entirely.
            if (!double.IsNaN(rawMinOverride))
            {
                minValue = rawMinOverride;
            }

            if (!double.IsNaN(rawMaxOverride))
            {
                maxValue = rawMaxOverride;
            }

            preview.ColorMinValue = minValue;
            preview.ColorMaxValue = maxValue;

            // The range counts as flat when it is below 1% of the largest magnitude, with a floor
            // of 1e-6. For min 100 and max 100.5, eps is 1.005, so the range 0.5 is flat. An
            // override with max below min also gives a negative range and is treated as flat.
            double range = maxValue - minValue;
            double absMax = Math.Max(Math.Abs(minValue), Math.Abs(maxValue));
            double eps = absMax < 1e-6 ? 1e-6 : absMax * 0.01;
            bool isConstant = range < eps;

            for (int m = 0; m < meshes.Count; m++)
            {
                Mesh mesh = meshes[m];
                double[] cornerVals = values[m];

                for (int c = 0; c < cornerVals.Length; c++)
                {
                    // Linear map to 0..1: for min -10 and max 30, a value of 10 maps to 0.5. In
                    // the flat case every vertex is green.
                    double normalized = isConstant ? 0.5 : (cornerVals[c] - minValue) / range;
                    // Colours are added in the same order as the corner values, which matches the
                    // vertex order of both the face mesh and the slab mesh.
                    mesh.VertexColors.Add(isConstant
                        ? Color.FromArgb(0, 255, 0)
                        : ColorGradient.Map(normalized));
                }

                // Normals are computed after the mesh is complete so the false-colour shading is
                // lit correctly.
                mesh.Normals.ComputeNormals();
                preview.Meshes.Add(mesh);
            }

            return preview;
        }

        /// <summary>
        /// Raises a runtime warning when the requested visualization relies on
        /// thicknesses that are missing or non-positive while analyzing force
        /// components that actually need them.
        /// </summary>
        private void ReportMissingThickness(FEMur.Results.Result result,
            Dictionary<int, double> thicknessById, ShellForceType type)
        {
            // Nothing is reported when neither slabs nor thickness-dependent values are involved.
            bool throughThickness = UseCrossSection;

            if (!throughThickness && !ShellForceComponents.RequiresThickness(type))
            {
                return;
            }

            int missing = 0;

            // Counts stress entries, not distinct elements. Entries whose element is missing from
            // the map read as thickness 0 and are counted too.
            foreach (ShellStress stress in result.ShellStresses)
            {
                thicknessById.TryGetValue(stress.ElementId, out double thickness);
                if (thickness <= 0) missing++;
            }

            if (missing == 0)
            {
                return;
            }

            if (throughThickness)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Thickness is missing or non-positive for {missing} element(s). " +
                    $"Those are skipped in the cross-section view.");
            }
            else
            {
                // Only the wording of the warning changes between Von Mises and other stress
                // types.
                string vm = type == ShellForceType.VonMisesTop
                         || type == ShellForceType.VonMisesBottom
                    ? "Von Mises"
                    : "Stress";

                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Thickness is missing or non-positive for {missing} element(s). " +
                    $"{vm} is reported as zero for those.");
            }
        }

        /// <summary>
        /// Averages each node's value over every element that touches it. A node shared by two
        /// elements with values 4 and 6 gets 5. The entries of stress.Nodes are paired with
        /// shell.NodeIds by position.
        /// </summary>
        private static Dictionary<int, double> BuildSmoothedByNodeId(FEMur.Results.Result result,
            Dictionary<int, ShellElement> shellById, Dictionary<int, double> thicknessById,
            ShellForceType type, ShellThicknessPosition position)
        {
            Dictionary<int, double> sumByNodeId = new Dictionary<int, double>();
            Dictionary<int, int> countByNodeId = new Dictionary<int, int>();

            foreach (ShellStress stress in result.ShellStresses)
            {
                if (!shellById.TryGetValue(stress.ElementId, out ShellElement shell) || stress.Nodes == null || shell.NodeIds == null)
                {
                    continue;
                }

                thicknessById.TryGetValue(stress.ElementId, out double thickness);

                // Only the positions present in both lists are used, so a length mismatch drops
                // the extra entries instead of throwing.
                int nodeCount = Math.Min(stress.Nodes.Count, shell.NodeIds.Count);

                for (int i = 0; i < nodeCount; i++)
                {
                    int nodeId = shell.NodeIds[i];
                    double value = ShellForceComponents.GetValue(stress.Nodes[i], type, thickness, position);

                    sumByNodeId.TryGetValue(nodeId, out double accumulated);
                    countByNodeId.TryGetValue(nodeId, out int count);

                    sumByNodeId[nodeId] = accumulated + value;
                    countByNodeId[nodeId] = count + 1;
                }
            }

            // The divisor is never zero, because every key in sumByNodeId also got a count of at
            // least 1.
            Dictionary<int, double> averaged = new Dictionary<int, double>(sumByNodeId.Count);

            foreach (KeyValuePair<int, double> pair in sumByNodeId)
            {
                averaged[pair.Key] = pair.Value / countByNodeId[pair.Key];
            }

            return averaged;
        }

        /// <summary>
        /// Returns one value per shell point. Whenever a nodal value is not available, the element
        /// centre value is used instead. A DisplayMode outside the three cases leaves the value at
        /// 0.
        /// </summary>
        private double[] ResolveCornerValues(ShellElement shell, ShellStress stress, ShellForceType type,
            double thickness, ShellThicknessPosition position, Dictionary<int, double> smoothedByNodeId)
        {
            double elementValue = ShellForceComponents.GetValue(stress.Center, type, thickness, position);
            double[] values = new double[shell.Points.Count];

            for (int i = 0; i < values.Length; i++)
            {
                switch (DisplayMode)
                {
                    case ShellDisplayMode.Element:
                        values[i] = elementValue;
                        break;
                    case ShellDisplayMode.Nodal:
                        values[i] = stress.Nodes != null && i < stress.Nodes.Count
                            ? ShellForceComponents.GetValue(stress.Nodes[i], type, thickness, position)
                            : elementValue;
                        break;
                    case ShellDisplayMode.NodalSmoothed:
                        // Falls back to the centre value when a node has no averaged entry, for
                        // example when no smoothing map was built.
                        values[i] = shell.NodeIds != null && i < shell.NodeIds.Count
                            && smoothedByNodeId != null
                            && smoothedByNodeId.TryGetValue(shell.NodeIds[i], out double averaged)
                            ? averaged
                            : elementValue;
                        break;
                }
            }

            return values;
        }

        /// <summary>
        /// One vertex per shell point in point order, forming a single quad or triangle face. The
        /// caller has already limited shells to 3 or 4 points.
        /// </summary>
        private static Mesh BuildFaceMesh(ShellElement shell)
        {
            Mesh mesh = new Mesh();

            foreach (FEMur.Geometry.Point3 p in shell.Points)
            {
                mesh.Vertices.Add(p.ToRhinoPoint3d());
            }

            if (shell.Points.Count == 4)
            {
                mesh.Faces.AddFace(0, 1, 2, 3);
            }
            else
            {
                mesh.Faces.AddFace(0, 1, 2);
            }

            return mesh;
        }

        /// <summary>
        /// Builds a thickened solid slab for one shell element: an extruded
        /// prism spanning the thickness along the element's local z axis.
        /// Returns false when no valid local axis is available.
        /// </summary>
        private bool TryBuildSlabMesh(
            FEMur.Models.Model model,
            ShellElement shell, ShellStress stress, ShellForceType type, double thickness,
            bool throughThickness, Dictionary<int, double> smoothedTop,
            Dictionary<int, double> smoothedBottom, out Mesh mesh, out double[] values)
        {
            mesh = null;
            values = null;

            // Local axes may not be computed yet. CalcLocalAxis is run once from the model nodes
            // and the lookup is retried before the method gives up.
            if (!shell.TryGetLocalCoordinateSystem(out double[] xAxis, out double[] yAxis, out double[] zAxis))
            {
                shell.CalcLocalAxis(model.Nodes);

                if (!shell.TryGetLocalCoordinateSystem(out xAxis, out yAxis, out zAxis))
                {
                    return false;
                }
            }

            // The slab is extruded along the local z axis, so an invalid or near-zero axis rejects
            // the element.
            Vector3d normal = new Vector3d(zAxis[0], zAxis[1], zAxis[2]);

            if (!normal.IsValid || normal.Length < 1e-9)
            {
                return false;
            }

            int n = shell.Points.Count;
            Point3d[] corners = new Point3d[n];
            Point3d centroid = Point3d.Origin;

            for (int i = 0; i < n; i++)
            {
                corners[i] = shell.Points[i].ToRhinoPoint3d();
                centroid += corners[i];
            }

            // Corners are projected onto the plane through their average point, so a warped quad
            // still gives flat, parallel caps. Each face is then offset along the normal by half
            // the thickness times the normal vector.
            centroid /= n;
            Plane plane = new Plane(centroid, normal);

            Vector3d offset = normal * (thickness * 0.5);

            // Bottom values are read at the Bottom position only when the component varies through
            // the thickness. Otherwise the top face reuses the same array.
            double[] bottomValues = ResolveCornerValues(shell, stress, type, thickness,
                throughThickness ? ShellThicknessPosition.Bottom : ShellThicknessPosition.Governing,
                smoothedBottom);
            double[] topValues = throughThickness
                ? ResolveCornerValues(shell, stress, type, thickness, ShellThicknessPosition.Top, smoothedTop)
                : bottomValues;

            mesh = new Mesh();
            // Layout is n bottom values followed by n top values, matching the two vertex loops
            // below.
            values = new double[2 * n];

            for (int i = 0; i < n; i++)
            {
                mesh.Vertices.Add(plane.ClosestPoint(corners[i]) - offset);
                values[i] = bottomValues[i];
            }

            for (int i = 0; i < n; i++)
            {
                mesh.Vertices.Add(plane.ClosestPoint(corners[i]) + offset);
                values[n + i] = topValues[i];
            }

            // Bottom and top caps.
            if (n == 4)
            {
                // The top cap uses the corner order and the bottom cap the reversed order, so the
                // two caps face opposite ways.
                mesh.Faces.AddFace(n, n + 1, n + 2, n + 3);
                mesh.Faces.AddFace(3, 2, 1, 0);
            }
            else
            {
                mesh.Faces.AddFace(n, n + 1, n + 2);
                mesh.Faces.AddFace(2, 1, 0);
            }

            // Side faces.
            for (int i = 0; i < n; i++)
            {
                // The modulo closes the loop: for a quad, edge 3 joins corner 3 to corner 0, and
                // each side quad links those two bottom corners to their matching top corners.
                int j = (i + 1) % n;
                mesh.Faces.AddFace(i, j, n + j, n + i);
            }

            return true;
        }

        public override void CreateAttributes()
        {
            // Uses the component's own attributes class instead of the default one.
            m_attributes = new ShellForceViewAttributes(this);
        }

        /// <summary>
        /// Draws the centroid number labels and the legend. Stored values are in result units and
        /// are converted to the selected display units here.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_preview == null)
            {
                return;
            }

            DisplayPipeline display = args.Display;

            if (ShowNumbers)
            {
                // Uses the shorter list so labels and values can never go out of step.
                int count = Math.Min(_preview.Centres.Count, _preview.CentreValues.Count);

                for (int i = 0; i < count; i++)
                {
                    double displayValue = ConvertShellValue(_preview.CentreValues[i], SelectedForceType);
                    display.Draw2dText(displayValue.ToString(NumberFormat), Color.Black,
                        _preview.Centres[i], true, TextHeight);
                }
            }

            if (ShowLegend && SelectedForceType != ShellForceType.None && _model != null && _preview.Meshes.Count > 0)
            {
                DrawLegend(args);
            }
        }

        /// <summary>
        /// Draws each cached mesh using its per-vertex colours.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (_preview == null || _preview.Meshes.Count == 0)
            {
                return;
            }

            foreach (Mesh mesh in _preview.Meshes)
            {
                args.Display.DrawMeshFalseColors(mesh);
            }
        }

        /// <summary>
        /// Legend height is the viewport height minus 100, scaled by LegendSize. In an 800 px tall
        /// viewport at size 1 it is 700 px tall, and the top can move between 40 and max(40,
        /// 800-700-40)=60. In a 1000 px wide viewport, LegendLocationX 0.95 puts its left edge at
        /// 0.95*960 = 912.
        /// </summary>
        private void DrawLegend(IGH_PreviewArgs args)
        {
            DisplayPipeline display = args.Display;
            RhinoViewport viewport = args.Viewport;

            int viewportWidth = viewport.Size.Width;
            int viewportHeight = viewport.Size.Height;

            int legendWidth = 40;
            int topBarHeight = 40;

            int legendHeight = Math.Max(1, viewportHeight - 100);
            int finalHeight = Math.Max(1, (int)(legendHeight * Clamp01(LegendSize)));

            int maxLocX = Math.Max(0, viewportWidth - legendWidth);
            int minY = topBarHeight;
            int maxY = Math.Max(minY, viewportHeight - finalHeight - topBarHeight);

            int locationX = (int)(maxLocX * Clamp01(LegendLocationX));
            int locationY = minY + (int)((maxY - minY) * Clamp01(LegendLocationY));

            string label = ShellForceComponents.GetLabel(SelectedForceType);
            string unit = ShellForceComponents.GetUnit(SelectedForceType, SelectedForceUnit, SelectedLengthUnit);
            string local = ShellForceComponents.IsDirectional(SelectedForceType) ? " (element local)" : "";

            int textHeight = TextHeight;
            int smallTextHeight = Math.Max(6, TextHeight - 2);
            string numberFormat = NumberFormat;

            // The title sits 20 px above the bar and is tagged as element local for directional
            // components.
            display.Draw2dText($"{label} [{unit}]{local}", Color.Black,
                new Point2d(locationX, locationY - 20), false, textHeight);

            double visualMin = _preview.ColorMinValue;
            double visualMax = _preview.ColorMaxValue;
            // Uses the same flat-range test as BuildPreview, so the legend is solid green exactly
            // when the meshes were.
            double rangeScale = visualMax - visualMin;
            double absMaxScale = Math.Max(Math.Abs(visualMin), Math.Abs(visualMax));
            double epsScale = absMaxScale < 1e-6 ? 1e-6 : absMaxScale * 0.01;
            bool isConstant = rangeScale < epsScale;

            int segments = 50;

            if (isConstant)
            {
                Color green = Color.FromArgb(0, 255, 0);
                Rectangle rect = new Rectangle(locationX, locationY, legendWidth, finalHeight);
                display.Draw2dRectangle(rect, green, 0, green);
            }
            else
            {
                // Draws 50 bands from top to bottom, with normalized values running from 1 down to
                // 0.02, so the top shows the max colour.
                for (int i = 0; i < segments; i++)
                {
                    double normalized = 1.0 - ((double)i / segments);

                    Color color = ColorGradient.Map(normalized);

                    int yOffset = locationY + (int)(((double)i / segments) * finalHeight);

                    // Each band is one pixel taller than its step so rounding leaves no gaps. With
                    // a 700 px legend, each band is 15 px high on a 14 px step.
                    int segmentHeight = (int)Math.Ceiling((double)finalHeight / segments) + 1;

                    Rectangle segment = new Rectangle(
                        locationX,
                        yOffset,
                        legendWidth,
                        segmentHeight);

                    display.Draw2dRectangle(segment, color, 0, color);
                }
            }

            // Black 2 px border drawn over the colour bands.
            display.Draw2dRectangle(
                new Rectangle(locationX, locationY, legendWidth, finalHeight),
                Color.Black, 2, Color.Transparent);

            if (isConstant)
            {
                double mid = ConvertShellValue((visualMin + visualMax) / 2.0, SelectedForceType);
                display.Draw2dText(mid.ToString(numberFormat), Color.Black,
                    new Point2d(locationX + legendWidth + 5, locationY + (finalHeight / 2) - 5),
                    false, smallTextHeight);
            }
            else
            {
                double maxValue = ConvertShellValue(visualMax, SelectedForceType);
                double minValue = ConvertShellValue(visualMin, SelectedForceType);
                double midValue = ConvertShellValue((visualMin + visualMax) / 2.0, SelectedForceType);
                // Quartile labels are placed at 3/4 and 1/4 of the height from the top, because
                // the top of the bar is the max.
                double lowerQuartileValue = ConvertShellValue(visualMin + ((visualMax - visualMin) * 0.25), SelectedForceType);
                double upperQuartileValue = ConvertShellValue(visualMin + ((visualMax - visualMin) * 0.75), SelectedForceType);

                display.Draw2dText(maxValue.ToString(numberFormat), Color.Black,
                    new Point2d(locationX + legendWidth + 5, locationY),
                    false, smallTextHeight);
                display.Draw2dText(minValue.ToString(numberFormat), Color.Black,
                    new Point2d(locationX + legendWidth + 5, locationY + finalHeight - 10),
                    false, smallTextHeight);
                display.Draw2dText(midValue.ToString(numberFormat), Color.Black,
                    new Point2d(locationX + legendWidth + 5, locationY + (finalHeight / 2) - 5),
                    false, smallTextHeight);
                display.Draw2dText(lowerQuartileValue.ToString(numberFormat), Color.Black,
                    new Point2d(locationX + legendWidth + 5, locationY + (finalHeight * 3 / 4) - 5),
                    false, smallTextHeight);
                display.Draw2dText(upperQuartileValue.ToString(numberFormat), Color.Black,
                    new Point2d(locationX + legendWidth + 5, locationY + (finalHeight / 4) - 5),
                    false, smallTextHeight);
            }
        }

        /// <summary>
        /// Clamps legend fractions so bad stored settings can't push the legend off-screen.
        /// </summary>
        private static double Clamp01(double v)
            => Math.Max(0.0, Math.Min(1.0, v));

        public override BoundingBox ClippingBox
        {
            // Union of the bounding boxes of all valid cached meshes. It is empty when there is
            // nothing to draw, so the clipping planes are not affected.
            get
            {
                if (_preview == null)
                {
                    return BoundingBox.Empty;
                }

                BoundingBox box = BoundingBox.Empty;

                foreach (Mesh mesh in _preview.Meshes)
                {
                    if (mesh != null && mesh.IsValid)
                    {
                        box.Union(mesh.GetBoundingBox(false));
                    }
                }

                return box;
            }
        }

        protected override Bitmap Icon => Properties.Resources.ShellForceView;
        public override Guid ComponentGuid => new Guid("9C39BF65-E41A-48DE-A6E0-F726791A61DD");

        /// <summary>
        /// Every key written here is read back under the same name in Read.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("SelectedForceType", (int)SelectedForceType);
            writer.SetInt32("DisplayMode", (int)DisplayMode);
            writer.SetBoolean("ShowNumbers", ShowNumbers);
            writer.SetBoolean("ShowCrossSection", ShowCrossSection);
            writer.SetBoolean("ShowLegend", ShowLegend);
            writer.SetDouble("TextSize", TextSize);
            writer.SetInt32("DisplayDecimals", DisplayDecimals);
            writer.SetDouble("LegendLocationX", LegendLocationX);
            writer.SetDouble("LegendLocationY", LegendLocationY);
            writer.SetDouble("LegendSize", LegendSize);
            writer.SetDouble("LegendMinOverride", LegendMinOverride);
            writer.SetDouble("LegendMaxOverride", LegendMaxOverride);
            writer.SetBoolean("IsComponentsTabExpanded", IsComponentsTabExpanded);
            writer.SetBoolean("IsDisplaySettingsTabExpanded", IsDisplaySettingsTabExpanded);
            writer.SetBoolean("IsLegendSettingsTabExpanded", IsLegendSettingsTabExpanded);
            writer.SetInt32("SelectedForceUnit", (int)SelectedForceUnit);
            writer.SetInt32("SelectedLengthUnit", (int)SelectedLengthUnit);
            SliderConfigStore.Write(writer, SliderConfigs);
            return base.Write(writer);
        }

        /// <summary>
        /// Each key is read only if it exists, so a file without it keeps the current value.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("SelectedForceType"))
            {
                SelectedForceType = (ShellForceType)reader.GetInt32("SelectedForceType");
            }
            if (reader.ItemExists("DisplayMode"))
            {
                DisplayMode = (ShellDisplayMode)reader.GetInt32("DisplayMode");
            }
            if (reader.ItemExists("ShowNumbers"))
            {
                ShowNumbers = reader.GetBoolean("ShowNumbers");
            }
            if (reader.ItemExists("ShowCrossSection"))
            {
                ShowCrossSection = reader.GetBoolean("ShowCrossSection");
            }
            if (reader.ItemExists("ShowLegend"))
            {
                ShowLegend = reader.GetBoolean("ShowLegend");
            }
            if (reader.ItemExists("TextSize"))
            {
                TextSize = reader.GetDouble("TextSize");
            }
            if (reader.ItemExists("DisplayDecimals"))
            {
                DisplayDecimals = reader.GetInt32("DisplayDecimals");
            }
            if (reader.ItemExists("LegendLocationX"))
            {
                LegendLocationX = reader.GetDouble("LegendLocationX");
            }
            if (reader.ItemExists("LegendLocationY"))
            {
                LegendLocationY = reader.GetDouble("LegendLocationY");
            }
            if (reader.ItemExists("LegendSize"))
            {
                LegendSize = reader.GetDouble("LegendSize");
            }
            if (reader.ItemExists("LegendMinOverride"))
            {
                LegendMinOverride = reader.GetDouble("LegendMinOverride");
            }
            if (reader.ItemExists("LegendMaxOverride"))
            {
                LegendMaxOverride = reader.GetDouble("LegendMaxOverride");
            }
            if (reader.ItemExists("IsComponentsTabExpanded"))
            {
                IsComponentsTabExpanded = reader.GetBoolean("IsComponentsTabExpanded");
            }
            if (reader.ItemExists("IsDisplaySettingsTabExpanded"))
            {
                IsDisplaySettingsTabExpanded = reader.GetBoolean("IsDisplaySettingsTabExpanded");
            }
            if (reader.ItemExists("IsLegendSettingsTabExpanded"))
            {
                IsLegendSettingsTabExpanded = reader.GetBoolean("IsLegendSettingsTabExpanded");
            }
            if (reader.ItemExists("SelectedForceUnit"))
            {
                SelectedForceUnit = (ForceUnit)reader.GetInt32("SelectedForceUnit");
            }
            if (reader.ItemExists("SelectedLengthUnit"))
            {
                SelectedLengthUnit = (LengthUnit)reader.GetInt32("SelectedLengthUnit");
            }
            SliderConfigStore.Read(reader, SliderConfigs);
            return base.Read(reader);
        }

        /// <summary>
        /// Converts a value from result units to display units by multiplying by the conversion
        /// factor.
        /// </summary>
        public double ConvertShellValue(double value, ShellForceType type)
        {
            return value * ShellForceComponents.GetConversionFactor(type, SelectedForceUnit, SelectedLengthUnit);
        }

        /// <summary>
        /// Converts a value from the current display units back to the base units
        /// used internally by the results.
        /// </summary>
        public double ConvertDisplayToShellValue(double displayValue, ShellForceType type)
        {
            // Divides by the same factor ConvertShellValue multiplies by. A factor that is
            // effectively zero leaves the value unchanged instead of dividing by it.
            double factor = ShellForceComponents.GetConversionFactor(type, SelectedForceUnit, SelectedLengthUnit);
            return Math.Abs(factor) > 1e-30 ? displayValue / factor : displayValue;
        }
    }
}
