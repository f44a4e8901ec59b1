/*
 * DeformationView: the static deformed shape of an analysed model. The nodal displacements of the
 * static result (or of the named load cases added together) are magnified by Scale and handed to
 * DeformedShapeBuilder, the builder EigenModeView and TimeHistoryView share; the preview draws the
 * undeformed lines in grey, the deformed elements coloured by displacement magnitude, shell meshes
 * and a legend, and the outputs give the deformed curves and meshes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Results;
using FEMurGH.Common.Drawing;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Results.DeformationView
{
    /// <summary>
    /// Visualizes the deformed shape of a static analysis result with a color contour of the nodal
    /// translation magnitude.
    /// </summary>
    public class DeformationView : GH_Component
    {
        /// <summary>
        /// DefaultScale is both the Scale input's default value and the starting value of the local
        /// scale in SolveInstance. It multiplies the real nodal translations, so 10 draws each
        /// displacement at ten times its size.
        /// </summary>
        public const double DefaultScale = 10;
        /// <summary>
        /// DefaultTextSize is only used as the legend text height, cast to int (12) in
        /// DrawViewportWires. No input changes it.
        /// </summary>
        public const double DefaultTextSize = 12;
        /// <summary>
        /// DefaultDisplayDecimals builds the legend number format "F3", so a maximum of 0.12345 is
        /// shown as "0.123".
        /// </summary>
        public const int DefaultDisplayDecimals = 3;

        /// <summary>
        /// _shape holds everything the preview and ClippingBox draw between solves. Starting at
        /// DeformedShape.Empty means a redraw before the first solve has nothing to draw.
        /// </summary>
        private DeformedShape _shape = DeformedShape.Empty;
        /// <summary>
        /// _loadCase is the legend title, taken from the combined result's LoadCaseName. It stays
        /// null whenever SolveInstance returns before a shape is built.
        /// </summary>
        private string _loadCase;

        public DeformationView()
            : base("DeformationView (FEMur)", "DeformationView",
                "Visualize the deformed shape of a static analysis result with a color contour of the displacement.",
                "FEMur", "3.Result")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Properties.Resources.DeformationView;
        public override Guid ComponentGuid => new Guid("24744B19-878F-4ED4-8D72-68F20FB971DA");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input 0 is the only required input. If it is absent or null, SolveInstance stops
            // with an error before any output is set.
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM",
                "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCases", "LC",
                "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Scale", "S",
                "Displacement magnification factor applied to the actual displacement",
                GH_ParamAccess.item, DefaultScale);
            // Only LoadCases is optional. An unconnected input leaves the list empty, and that
            // empty list is passed to LoadCaseCombiner and SuperpositionGuard as it is.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM",
                "FEMur Model with computed results (pass-through)", GH_ParamAccess.item);
            pManager.AddCurveParameter("DeformedModel", "DM",
                "Deformed geometry of line elements (beams rendered as cubic curves). Shell elements are returned through DeformedMesh",
                GH_ParamAccess.list);
            pManager.AddMeshParameter("DeformedMesh", "DMesh",
                "Deformed shell surfaces", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both fields are reset before any check, so every early return below leaves an empty
            // preview rather than the shape of an earlier run.
            _shape = DeformedShape.Empty;
            _loadCase = null;

            FEMur.Models.Model model = null;
            var loadCases = new List<string>();
            double scale = DefaultScale;
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }
            DA.GetDataList(1, loadCases);
            DA.GetData(2, ref scale);
            // The model is passed through before the Scale and solved checks, so output 0 is still
            // set when those checks stop the solve.
            DA.SetData(0, model);

            // NaN, infinite, zero and negative factors are all rejected. For example, Scale = -1
            // stops here, so DM and DMesh get no data.
            if (double.IsNaN(scale) || double.IsInfinity(scale) || scale <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Scale must be a positive number.");
                return;
            }

            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                return;
            }

            // Combiner errors are reported but do not stop the solve. Only a null result or one
            // with no displacements stops it below.
            Result result = LoadCaseCombiner.Combine(model, loadCases, out List<string> errors);
            foreach (string error in errors)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
            }

            // The superposition warning is checked independently of the combiner errors, so both
            // kinds of message can appear together.
            string superpositionWarning = Common.Utils.SuperpositionGuard.GetWarning(model, loadCases);
            if (superpositionWarning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, superpositionWarning);
            }

            if (result == null || result.NodalDisplacements.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No displacements available for the specified load cases.");
                return;
            }

            // The dictionary is filled through the indexer, so a repeated NodeId overwrites the
            // earlier entry instead of throwing as Add would.
            var displacements = new Dictionary<int, NodalDisplacement>(result.NodalDisplacements.Count);
            foreach (NodalDisplacement d in result.NodalDisplacements)
            {
                displacements[d.NodeId] = d;
            }

            _loadCase = result.LoadCaseName;
            // Dxyz keeps all three translation components, unlike the filtered directions
            // available to the other viewers that use this builder.
            _shape = DeformedShapeBuilder.Build(model, displacements, scale, new DeformedShapeOptions
            {
                ShowContour = true,
                Direction = DeformationDirection.Dxyz,
                IncludeUndeformedReference = false,
            });

            // Outputs 1 and 2 are set only on this path, after a shape has been built.
            DA.SetDataList(1, _shape.DeformedCurves);
            DA.SetDataList(2, _shape.ShellFaceMeshes);
        }

        /// <summary>
        /// The box is the union of the undeformed lines, the deformed curves and the shell meshes.
        /// It stays BoundingBox.Empty while _shape is Empty.
        /// </summary>
        public override BoundingBox ClippingBox
        {
            get
            {
                BoundingBox box = BoundingBox.Empty;
                foreach (Line line in _shape.OriginalLines)
                {
                    box.Union(line.From);
                    box.Union(line.To);
                }
                // GetBoundingBox(false) asks for the fast, non-accurate box, which may be larger
                // than the geometry but still encloses it.
                foreach (Curve curve in _shape.DeformedCurves) box.Union(curve.GetBoundingBox(false));
                foreach (Mesh mesh in _shape.ShellFaceMeshes) box.Union(mesh.GetBoundingBox(false));
                return box;
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            var display = args.Display;

            // The undeformed lines are drawn semi-transparent (alpha 100) and 1 pixel wide, so the
            // coloured deformed shape stands out over them.
            foreach (Line line in _shape.OriginalLines)
            {
                display.DrawLine(line, Color.FromArgb(100, 150, 150, 150), 1);
            }

            // ContourPoints and ContourValues are parallel lists. Polyline i is coloured by value
            // list i and drawn 3 pixels wide.
            for (int i = 0; i < _shape.ContourPoints.Count; i++)
            {
                ContourCurveRenderer.DrawGradientPolyline(display, _shape.ContourPoints[i], _shape.ContourValues[i], 3);
            }

            // The legend appears only when the shape has content. Its title is the load case name
            // and its scale is the shape's MaxContourValue.
            if (_shape.HasContent)
            {
                string format = "F" + DefaultDisplayDecimals;
                ContourLegendRenderer.Draw(args, _loadCase, "Displacement [mm]", true, _shape.MaxContourValue,
                    (int)DefaultTextSize, format, 0.95, 0.0, 1.0);
            }
        }

        /// <summary>
        /// Shell meshes are drawn with DrawMeshFalseColors, which uses the vertex colours the
        /// meshes carry.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            foreach (Mesh mesh in _shape.ShellFaceMeshes)
            {
                args.Display.DrawMeshFalseColors(mesh);
            }
        }
    }
}
