/*
 * Draws one mode shape of a modal analysis in the Grasshopper viewport and outputs the same
 * geometry as curves and meshes. SolveInstance reads the chosen mode from the model's eigen
 * result, splits its mode vector into per-node six-component displacements, picks a drawing scale
 * and has DeformedShapeBuilder build the deformed shape. When AnimationPhase is not 1, the
 * deformed geometry is blended toward its base into reusable display copies. EnsureDisplayGeometry
 * rebuilds these only when the phase changes. An AnimationDriver drives the phase along a sine on
 * each tick. Display and animation settings persist through Write and Read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Geometry;
using FEMur.Models;
using FEMur.Nodes;
using FEMur.Results;
using FEMurGH.Common.UI;
using FEMurGH.Common.Drawing;
using FEMurGH.Common.Settings;
using FEMurGH.Properties;
using FEMurGH.Params;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Visualizes one mode shape from a modal analysis with vertex colors showing modal displacement
    /// magnitude. Built on the shared <see cref="DeformedShapeBuilder"/> pipeline.
    /// </summary>
    public class EigenModeView : GH_Component
    {
        /// <summary>
        /// Public defaults, which the attributes and the property initialisers below can share; the
        /// speed bounds frame the animation speed range.
        /// </summary>
        public const double DefaultTextSize = 12.0;
        public const int DefaultDisplayDecimals = 3;
        public const double DefaultScale = 1.0;
        public const double DefaultLegendSize = 1.0;
        public const double DefaultAnimationPhase = 1.0;
        public const double DefaultAnimationSpeed = 1.0;
        public const double MinAnimationSpeed = 0.1;
        public const double MaxAnimationSpeed = 10.0;
        /// <summary>
        /// Each node takes six consecutive entries of the mode vector, read in the order X, Y, Z
        /// translation and then three rotations.
        /// </summary>
        private const int DOF_PER_NODE = 6;

        /// <summary>With AutoScale the peak modal translation is drawn this fraction of the model diagonal.</summary>
        private const double AutoScaleRatio = 0.1;
        /// <summary>
        /// Period, frequency and effective mass ratios of the mode last solved, cached so
        /// DrawLegend can print them without the model.
        /// </summary>
        private double _modeT = 0;
        private double _modeF = 0;
        private double _modeMeffX;
        private double _modeMeffY;
        private double _modeMeffZ;
        /// <summary>
        /// True only when the eigen result holds an effective mass ratio entry for the current
        /// mode; otherwise the legend omits the Meff line.
        /// </summary>
        private bool _hasModeMeff;
        /// <summary>
        /// Together with _displayPhase, this keys the phased display cache; ClearCaches resets it
        /// so a new solution always rebuilds the copies.
        /// </summary>
        private bool _displayValid;

        /// <summary>
        /// One full sine cycle per second of speed-scaled time, used by AdvanceAnimation.
        /// </summary>
        private const double BaseAnimationPeriodSeconds = 1.0;

        // Shared animation driver: toggle, angle-based one-period cycle, display-timer lifecycle.
        private readonly AnimationDriver _animation;
        /// <summary>
        /// The sine argument whose sine becomes AnimationPhase; kept separately so the animation
        /// can run smoothly past the peaks where the sine turns back.
        /// </summary>
        private double _animationAngle;

        public bool ShowContour { get; set; } = true;
        public bool ShowCrossSection { get; set; } = false;
        public bool ShowLegend { get; set; } = true;

        public bool IsAnimating => _animation.IsRunning;

        public DeformationView.DeformationDirection SelectedDirection { get; set; } = DeformationView.DeformationDirection.Dxyz;

        public bool IsDisplayTabExpanded { get; set; } = true;
        public bool IsDisplaySettingsTabExpanded { get; set; } = false;
        public bool IsLegendSettingsTabExpanded { get; set; } = false;

        public double TextSize { get; set; } = DefaultTextSize;
        public int DisplayDecimals { get; set; } = DefaultDisplayDecimals;
        public bool UseAutoScale { get; set; } = true;
        public double Scale { get; set; } = DefaultScale;

        public Dictionary<string, SliderConfig> SliderConfigs { get; } = [];
        public double AnimationPhase { get; set; } = DefaultAnimationPhase;
        private double _animationSpeed = DefaultAnimationSpeed;
        /// <summary>
        /// The setter passes the previous and requested values to AnimationDriver.ValidateSpeed and
        /// stores whatever it returns.
        /// </summary>
        public double AnimationSpeed
        {
            get => _animationSpeed;
            set => _animationSpeed = AnimationDriver.ValidateSpeed(_animationSpeed, value);
        }
        public double LegendLocationX { get; set; } = 0.95;
        public double LegendLocationY { get; set; }
        public double LegendSize { get; set; } = DefaultLegendSize;
        /// <summary>
        /// Rounds the text size and keeps it at least 1, so 0.4 becomes 1 and 12.6 becomes 13.
        /// </summary>
        public int TextHeight => Math.Max(1, (int)Math.Round(TextSize));
        /// <summary>
        /// Standard fixed-point format string; negative decimals are clamped, so -2 yields "F0" and
        /// 3 yields "F3".
        /// </summary>
        public string NumberFormat => "F" + Math.Max(0, DisplayDecimals);

        /// <summary>
        /// At exactly phase 1 the built shape is drawn and output directly, and no phased copies
        /// are made or read.
        /// </summary>
        private bool UsePhasedGeometry => AnimationPhase != 1.0;

        /// <summary>
        /// One-based mode number shown in the legend title.
        /// </summary>
        private int _modeNumber = 1;
        private DeformedShape _shape = DeformedShape.Empty;
        /// <summary>
        /// Phased buffers indexed like the matching lists in _shape; a null slot means that entry
        /// could not be phased and the unphased shape geometry is used.
        /// </summary>
        private readonly List<Point3d[]?> _displayPoints = new();
        private readonly List<Curve?> _displayCurves = new();
        private readonly List<Mesh> _displayContourMeshes = new();
        private readonly List<Mesh> _displayShellFaceMeshes = new();
        private readonly List<Mesh> _displayShellThicknessMeshes = new();
        /// <summary>
        /// The phase the display buffers were last built for.
        /// </summary>
        private double _displayPhase = DefaultAnimationPhase;

        public EigenModeView()
            : base("Eigen Mode View (FEMur)", "EigenModeView",
                   "Visualize mode shapes from eigenvalue analysis with a color contour of modal displacement.",
                   "FEMur", "3.Result")
        {
            // The driver gets a live speed getter, the tick callback that moves the phase, and a
            // predicate so the canvas is also refreshed on ticks only while the display settings
            // tab is expanded.
            _animation = new AnimationDriver(
                this,
                getSpeed: () => AnimationSpeed,
                onTick: AdvanceAnimation,
                refreshCanvasOnTick: () => IsDisplaySettingsTabExpanded);
        }

        public override void CreateAttributes()
        {
            m_attributes = new EigenModeViewAttributes(this);
        }

        protected override Bitmap Icon => Resources.EigenModeView;
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new("5B8C4E2F-9D16-4A38-8F72-C30A9615D4B7");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with eigenvalue results", GH_ParamAccess.item);
            pManager.AddIntegerParameter("ModeIndex", "Mode", "Mode number to display (1-based)", GH_ParamAccess.item, 1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with eigenvalue results (pass-through)", GH_ParamAccess.item);
            pManager.AddCurveParameter("DeformedModel", "DM", "Mode shape geometry of line elements (beams rendered as cubic curves). Shell elements are not included here: they are returned as meshes through DeformedMesh. Captured at the Animation phase of the last solution, so it matches the viewport preview; playing the animation or dragging the phase slider refreshes the preview only", GH_ParamAccess.list);
            pManager.AddMeshParameter("DeformedMesh", "DMesh", "Mode shape meshes: beam cross-section sweeps (only when ShowCrossSection is enabled) plus shell surfaces (flat when ShowCrossSection is disabled, extruded to thickness when enabled). Captured at the Animation phase of the last solution, so it matches the viewport preview; playing the animation or dragging the phase slider refreshes the preview only", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Old shape and phased buffers are dropped first, so an early return below leaves
            // nothing stale to draw or bound.
            ClearCaches();

            Model? model = null;
            int modeIndex = 1;
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }
            DA.GetData(1, ref modeIndex);

            // The model is passed through as soon as it is read, so it reaches output 0 even when
            // the later checks stop the solve.
            DA.SetData(0, model);

            var eigen = model.EigenResult;
            if (eigen == null || eigen.NumModes == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has no eigenvalue results. Connect the output of RunModalAnalysis.");
                return;
            }

            // ModeIndex is one-based; with 5 modes only 1 through 5 pass, and index 1 reads
            // element 0 of the result lists.
            if (modeIndex < 1 || modeIndex > eigen.NumModes)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"ModeIndex {modeIndex} is out of range (1..{eigen.NumModes}).");
                return;
            }

            _modeNumber = modeIndex;
            _modeT = eigen.Periods[modeIndex - 1];
            _modeF = eigen.Frequencies[modeIndex - 1];
            // The ratio list may be shorter than the mode count; for mode 4 at least four entries
            // are needed.
            _hasModeMeff = eigen.EffectiveMassRatios.Count >= modeIndex;
            if (_hasModeMeff)
            {
                FEMur.Geometry.Vector3 meff = eigen.EffectiveMassRatios[modeIndex - 1];
                _modeMeffX = meff.X;
                _modeMeffY = meff.Y;
                _modeMeffZ = meff.Z;
            }

            var modeVector = eigen.ModeShapeVectors[modeIndex - 1];

            // Build displacement dictionary directly from the mode shape vector
            int nodeCount = model.Nodes.Count;
            var displacements = new Dictionary<int, NodalDisplacement>();
            // Nodes are taken in the model's list order and keyed by node Id. The loop stops at
            // the first node whose six entries would run past the vector: with 3 nodes and a
            // 14-entry vector, nodes 0 and 1 use entries 0 to 11 and node 2 would need entries 12
            // to 17, so it is left out.
            for (int n = 0; n < nodeCount; n++)
            {
                int dofIdx = n * DOF_PER_NODE;
                if (dofIdx + DOF_PER_NODE > modeVector.Count) { break; }
                var node = model.Nodes[n];
                displacements[node.Id] = new NodalDisplacement(node.Id,
                    modeVector[dofIdx + 0], modeVector[dofIdx + 1], modeVector[dofIdx + 2],
                    modeVector[dofIdx + 3], modeVector[dofIdx + 4], modeVector[dofIdx + 5]);
            }

            // Peak translation in the selected direction; a value at or below 1e-12 counts as no
            // motion and ends the solve with no curve or mesh output.
            double maxMode = DeformedShapeBuilder.MaxFilteredTranslation(displacements.Values, SelectedDirection);
            if (maxMode <= 1e-12)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Selected direction has no modal displacement.");
                return;
            }

            // AutoScale makes the peak modal translation reach 10% of the model diagonal.
            double modelDiagonal = DeformedShapeBuilder.ComputeModelDiagonal(model);
            // AutoScale factor: a 20-unit diagonal and a 0.5 peak give 20 × 0.1 / 0.5 = 4, so the
            // peak is drawn as 2 units, 10% of the diagonal. A zero diagonal falls back to 1, and
            // the user Scale multiplies either way.
            double targetRatio = modelDiagonal > 0 ? modelDiagonal * AutoScaleRatio / maxMode : 1.0;
            double effectiveScale = (UseAutoScale ? targetRatio : 1.0) * Scale;

            // The undeformed reference is requested here; the phased display reads the shape's
            // base points, base curves and mesh delta lists.
            _shape = DeformedShapeBuilder.Build(model, displacements, effectiveScale, new DeformedShapeOptions
            {
                ShowContour = ShowContour,
                ShowCrossSection = ShowCrossSection,
                Direction = SelectedDirection,
                IncludeUndeformedReference = true,
            });
            // Phased copies are built before the outputs are collected, so the outputs match the
            // current AnimationPhase.
            EnsureDisplayGeometry();

            // Outputs are taken at the phase of this solve; later animation ticks only redraw the
            // preview and do not re-solve.
            DA.SetDataList(1, CollectDeformedCurvesForOutput());
            DA.SetDataList(2, CollectDeformedMeshesForOutput());
        }

        private List<Curve> CollectDeformedCurvesForOutput()
        {
            // Each entry is the phased curve when one exists, otherwise the shape's own deformed
            // curve, so the list stays index-aligned with the shape.
            var outputCurves = new List<Curve>(_shape.DeformedCurves.Count);
            for (int i = 0; i < _shape.DeformedCurves.Count; i++)
            {
                outputCurves.Add(CurveToDraw(i)!);
            }

            return outputCurves;
        }

        private List<Mesh> CollectDeformedMeshesForOutput()
        {
            // Outputs contour, shell face and shell thickness meshes in that order.
            var outputMeshes = new List<Mesh>(_shape.ContourMeshes.Count + _shape.ShellFaceMeshes.Count + _shape.ShellThicknessMeshes.Count);
            AppendMeshesForOutput(outputMeshes, _shape.ContourMeshes, _displayContourMeshes);
            AppendMeshesForOutput(outputMeshes, _shape.ShellFaceMeshes, _displayShellFaceMeshes);
            AppendMeshesForOutput(outputMeshes, _shape.ShellThicknessMeshes, _displayShellThicknessMeshes);
            return outputMeshes;
        }

        /// <summary>
        /// Phased meshes are display buffers that BuildDisplayMeshes edits in place on later phase
        /// changes, so they are duplicated before being output. Unphased meshes already belong to
        /// _shape and are added as they are.
        /// </summary>
        private void AppendMeshesForOutput(List<Mesh> target, List<Mesh> meshes, List<Mesh> display)
        {
            for (int i = 0; i < meshes.Count; i++)
            {
                Mesh outputMesh = MeshToDraw(meshes, display, i);
                target.Add(ReferenceEquals(outputMesh, meshes[i]) ? outputMesh : outputMesh.DuplicateMesh());
            }
        }

        private void ClearCaches()
        {
            // The shape list lengths drive every draw loop, so resetting to the empty shape makes
            // the next redraw draw nothing until a solve succeeds.
            _shape = DeformedShape.Empty;
            _displayPoints.Clear();
            _displayCurves.Clear();
            _displayContourMeshes.Clear();
            _displayShellFaceMeshes.Clear();
            _displayShellThicknessMeshes.Clear();
            _displayValid = false;
        }

        /// <summary>
        /// Called from both the solve and the draw methods; rebuilding is skipped at phase 1 and
        /// whenever the cache already matches the current phase.
        /// </summary>
        private void EnsureDisplayGeometry()
        {
            if (!UsePhasedGeometry)
            {
                return;
            }

            // The phase is compared for exact equality, so any change, however small, triggers a
            // full rebuild of points, curves and meshes.
            if (_displayValid && _displayPhase == AnimationPhase)
            {
                return;
            }

            double phase = AnimationPhase;
            BuildDisplayPoints(phase);
            BuildDisplayCurves(phase);
            BuildDisplayMeshes(_shape.ContourMeshes, _shape.ContourMeshDeltas, _displayContourMeshes, phase);
            BuildDisplayMeshes(_shape.ShellFaceMeshes, _shape.ShellFaceMeshDeltas, _displayShellFaceMeshes, phase);
            BuildDisplayMeshes(_shape.ShellThicknessMeshes, _shape.ShellThicknessMeshDeltas, _displayShellThicknessMeshes, phase);
            _displayPhase = phase;
            _displayValid = true;
        }

        /// <summary>
        /// Blends each element's base and deformed contour points with
        /// DeformedShapeBuilder.PhasePoint, reusing the existing array when its length still
        /// matches.
        /// </summary>
        private void BuildDisplayPoints(double phase)
        {
            var contourPoints = _shape.ContourPoints;
            var basePoints = _shape.BasePoints;
            EnsureSlots(_displayPoints, contourPoints.Count);
            for (int e = 0; e < contourPoints.Count; e++)
            {
                var deformed = contourPoints[e];
                var baseline = e < basePoints.Count ? basePoints[e] : null;
                // Without a base array of the same length there is nothing to pair with, so the
                // slot is set to null and PointsToDraw falls back to the unphased points.
                if (baseline == null || baseline.Length != deformed.Length)
                {
                    _displayPoints[e] = null;
                    continue;
                }

                var points = _displayPoints[e];
                if (points == null || points.Length != deformed.Length)
                {
                    points = new Point3d[deformed.Length];
                    _displayPoints[e] = points;
                }

                for (int i = 0; i < deformed.Length; i++)
                {
                    points[i] = DeformedShapeBuilder.PhasePoint(baseline[i], deformed[i], phase);
                }
            }
        }

        /// <summary>
        /// Slots where LerpCurve returns null make CurveToDraw fall back to the shape's deformed
        /// curve.
        /// </summary>
        private void BuildDisplayCurves(double phase)
        {
            var deformedCurves = _shape.DeformedCurves;
            var baseCurves = _shape.BaseCurves;
            EnsureSlots(_displayCurves, deformedCurves.Count);
            for (int e = 0; e < deformedCurves.Count; e++)
            {
                Curve? baseCurve = e < baseCurves.Count ? baseCurves[e] : null;
                _displayCurves[e] = LerpCurve(baseCurve, deformedCurves[e], phase);
            }
        }

        // Interpolates between matching base and deformed curves; returns null when they are not compatible.
        private static Curve? LerpCurve(Curve? baseCurve, Curve? deformedCurve, double phase)
        {
            // Returns null when either curve is missing or the pair cannot be matched point for
            // point.
            if (baseCurve == null || deformedCurve == null)
            {
                return null;
            }

            // Straight elements are blended through their two end points alone.
            if (baseCurve is LineCurve baseLine && deformedCurve is LineCurve deformedLine)
            {
                var lerpedLine = new LineCurve(
                    DeformedShapeBuilder.PhasePoint(baseLine.PointAtStart, deformedLine.PointAtStart, phase),
                    DeformedShapeBuilder.PhasePoint(baseLine.PointAtEnd, deformedLine.PointAtEnd, phase));
                // The domain is set to 0 to 1, the same as for the NURBS branch below.
                lerpedLine.Domain = new Interval(0.0, 1.0);
                return lerpedLine;
            }

            // Control points are paired by index, so both curves must share degree and control
            // point count; otherwise null is returned.
            if (baseCurve is not NurbsCurve baseNurbs
                || deformedCurve is not NurbsCurve deformedNurbs
                || baseNurbs.Degree != deformedNurbs.Degree
                || baseNurbs.Points.Count != deformedNurbs.Points.Count)
            {
                return null;
            }

            // Only control point locations are blended.
            var controlPoints = new List<Point3d>(deformedNurbs.Points.Count);
            for (int i = 0; i < deformedNurbs.Points.Count; i++)
            {
                controlPoints.Add(DeformedShapeBuilder.PhasePoint(
                    baseNurbs.Points[i].Location, deformedNurbs.Points[i].Location, phase));
            }

            // The blended curve is rebuilt from its control points at the deformed curve's degree.
            // A null result is passed on unchanged and later falls back to the unphased curve.
            var lerped = Curve.CreateControlPointCurve(controlPoints, deformedNurbs.Degree);
            if (lerped != null)
            {
                lerped.Domain = new Interval(0.0, 1.0);
            }

            return lerped;
        }

        /// <summary>
        /// Moves every vertex of each source mesh by its delta vector times (phase − 1) into a
        /// reused display copy.
        /// </summary>
        private static void BuildDisplayMeshes(List<Mesh> source, List<Vector3d[]?> deltas, List<Mesh> display, double phase)
        {
            EnsureSlots(display, source.Count);
            // Phase 1 gives factor 0, so vertices stay where the source mesh has them. Phase 0
            // subtracts each full delta, and phase −1 subtracts it twice, so a delta of (0, 0, 2)
            // moves a vertex by −2 at phase 0 and −4 at phase −1.
            double factor = phase - 1.0;
            for (int m = 0; m < source.Count; m++)
            {
                var base_ = source[m];
                var meshDeltas = m < deltas.Count ? deltas[m] : null;
                // The deltas must match the vertex count one to one; otherwise the slot is nulled
                // and MeshToDraw uses the source mesh.
                if (base_ == null || meshDeltas == null || meshDeltas.Length != base_.Vertices.Count)
                {
                    display[m] = null!;
                    continue;
                }

                var mesh = display[m];
                // A copy is duplicated once and reused while the vertex count matches, which saves
                // allocating a mesh on every animation tick.
                if (mesh == null || mesh.Vertices.Count != base_.Vertices.Count)
                {
                    mesh = base_.DuplicateMesh();
                    display[m] = mesh;
                }

                for (int v = 0; v < meshDeltas.Length; v++)
                {
                    // The source vertex is always the starting point, so repeated rebuilds do not
                    // build up offsets in the reused copy.
                    var moved = new Point3d(base_.Vertices[v]) + meshDeltas[v] * factor;
                    mesh.Vertices.SetVertex(v, moved.X, moved.Y, moved.Z);
                }
                // Vertices have moved, so normals are recomputed for correct shading.
                mesh.Normals.ComputeNormals();
            }
        }

        /// <summary>
        /// Pads the list with nulls or trims it from the end until its length equals count, keeping
        /// buffers index-aligned with the shape lists.
        /// </summary>
        private static void EnsureSlots<T>(List<T> list, int count) where T : class?
        {
            while (list.Count < count) { list.Add(default!); }
            while (list.Count > count) { list.RemoveAt(list.Count - 1); }
        }

        public void ToggleAnimation()
        {
            if (IsAnimating)
            {
                StopAnimation();
                return;
            }

            StartAnimation();
        }

        /// <summary>
        /// The start angle is the arcsine of the current phase, clamped to −1 to 1, so the first
        /// sine value equals the phase on screen: phase 1 gives π/2 and phase 0.5 gives π/6.
        /// </summary>
        public void StartAnimation()
        {
            _animationAngle = Math.Asin(Math.Max(-1.0, Math.Min(1.0, AnimationPhase)));
            _animation.Start();
        }

        public void StopAnimation()
        {
            _animation.Stop();
        }

        /// <summary>
        /// Called by the driver with elapsed time already scaled by the speed.
        /// </summary>
        private void AdvanceAnimation(double scaledElapsedSeconds)
        {
            // At one second per period, 0.25 scaled seconds adds π/2 to the angle.
            _animationAngle += (2.0 * Math.PI) * scaledElapsedSeconds / BaseAnimationPeriodSeconds;
            // The remainder keeps the angle within one turn either way without changing its sine,
            // so it cannot grow without bound.
            if (_animationAngle > 2.0 * Math.PI || _animationAngle < -2.0 * Math.PI)
            {
                _animationAngle %= 2.0 * Math.PI;
            }

            // Writing the phase is what makes the next EnsureDisplayGeometry call rebuild the
            // phased copies.
            AnimationPhase = Math.Sin(_animationAngle);
        }

        /// <summary>
        /// The animation timer is released before the base class handles removal.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            _animation.ReleaseTimer();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// The driver gets every context change before the base class does.
        /// </summary>
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            _animation.HandleDocumentContextChanged(context);
            base.DocumentContextChanged(document, context);
        }

        /// <summary>
        /// Redraws with the current phase without re-solving, which is how phase changes reach the
        /// viewport.
        /// </summary>
        public void RefreshPreviewOnly() => AnimationDriver.RefreshPreview(this, refreshCanvas: true);

        /// <summary>
        /// Bounds the built deformed shape, the original lines and the shape's mirrored extent, if
        /// valid, so the viewport clips around the geometry from the solve.
        /// </summary>
        public override BoundingBox ClippingBox
        {
            get
            {
                var bbox = base.ClippingBox;
                foreach (var c in _shape.DeformedCurves)
                {
                    bbox.Union(c.GetBoundingBox(false));
                }

                foreach (var mesh in _shape.ContourMeshes)
                {
                    bbox.Union(mesh.GetBoundingBox(false));
                }

                foreach (var mesh in _shape.ShellFaceMeshes)
                {
                    bbox.Union(mesh.GetBoundingBox(false));
                }

                foreach (var mesh in _shape.ShellThicknessMeshes)
                {
                    bbox.Union(mesh.GetBoundingBox(false));
                }

                foreach (var l in _shape.OriginalLines)
                {
                    bbox.Union(l.From);
                    bbox.Union(l.To);
                }

                if (_shape.MirroredExtent.IsValid)
                {
                    bbox.Union(_shape.MirroredExtent);
                }
                return bbox;
            }
        }

        /// <summary>
        /// Draws the translucent grey original lines, then each element as a contour polyline or a
        /// plain curve, and then the legend.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            var display = args.Display;
            // The phased copies must be current before PointsToDraw and CurveToDraw are read.
            EnsureDisplayGeometry();

            // Original undeformed geometry
            var originalColor = System.Drawing.Color.FromArgb(100, 150, 150, 150);
            // Undeformed reference lines use width 1, set against widths 3 and 2 for the deformed
            // contour and curves.
            int originalThickness = 1;
            foreach (var l in _shape.OriginalLines)
            {
                display.DrawLine(l, originalColor, originalThickness);
            }

            // Elements are walked by contour point index; ContourValues and ElementHasMesh are
            // read at the same index.
            for (int e = 0; e < _shape.ContourPoints.Count; e++)
            {
                // Elements drawn as meshes in cross-section mode skip their wire curves.
                if (ShowCrossSection && e < _shape.ElementHasMesh.Count && _shape.ElementHasMesh[e])
                {
                    continue;
                }

                // Contour mode colours the polyline by contour values at width 3; otherwise the
                // curve at the same index is drawn in plain colour at width 2.
                if (ShowContour)
                {
                    ContourCurveRenderer.DrawGradientPolyline(display, PointsToDraw(e), _shape.ContourValues[e], 3);
                }
                else if (e < _shape.DeformedCurves.Count)
                {
                    display.DrawCurve(CurveToDraw(e), DeformedShapeBuilder.PlainCurveColor, 2);
                }
            }

            // The legend is skipped when the shape has no content, which covers the empty shape
            // after a failed solve.
            if (ShowLegend && _shape.HasContent)
            {
                DrawLegend(args);
            }
        }

        /// <summary>
        /// Draws meshes with vertex false colours, using the phased copies where they exist.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            EnsureDisplayGeometry();
            // Cross-section mode draws beam sweeps and thickened shells; otherwise only the flat
            // shell faces are drawn, matching the DeformedMesh output description.
            if (ShowCrossSection)
            {
                DrawMeshes(args, _shape.ContourMeshes, _displayContourMeshes);
                DrawMeshes(args, _shape.ShellThicknessMeshes, _displayShellThicknessMeshes);
                return;
            }

            DrawMeshes(args, _shape.ShellFaceMeshes, _displayShellFaceMeshes);
        }

        /// <summary>
        /// Returns the phased points for the element when phasing is active and its slot is filled,
        /// otherwise the shape's deformed points.
        /// </summary>
        private Point3d[] PointsToDraw(int index)
        {
            if (UsePhasedGeometry && index < _displayPoints.Count && _displayPoints[index] != null)
            {
                return _displayPoints[index]!;
            }

            return _shape.ContourPoints[index];
        }

        /// <summary>
        /// Same choice as PointsToDraw, for the curve at the given index.
        /// </summary>
        private Curve? CurveToDraw(int index)
        {
            if (UsePhasedGeometry && index < _displayCurves.Count && _displayCurves[index] != null)
            {
                return _displayCurves[index];
            }

            return _shape.DeformedCurves[index];
        }

        /// <summary>
        /// Falls back to the shape mesh when phasing is off, the buffer is shorter or the slot was
        /// nulled.
        /// </summary>
        private Mesh MeshToDraw(List<Mesh> meshes, List<Mesh> display, int index)
        {
            if (!UsePhasedGeometry || index >= display.Count || display[index] == null!)
            {
                return meshes[index];
            }

            return display[index];
        }

        private void DrawMeshes(IGH_PreviewArgs args, List<Mesh> meshes, List<Mesh> display)
        {
            for (int i = 0; i < meshes.Count; i++)
            {
                args.Display.DrawMeshFalseColors(MeshToDraw(meshes, display, i));
            }
        }

        /// <summary>
        /// Builds the legend text from the cached mode data and passes the location, size and text
        /// height to ContourLegendRenderer.
        /// </summary>
        private void DrawLegend(IGH_PreviewArgs args)
        {
            string fmt = NumberFormat;
            // Period and frequency use the user decimals; with 3 decimals a 0.51234 s period
            // prints as "0.512".
            var title = $"Mode {_modeNumber}   T = {_modeT.ToString(fmt)} [s]   f = {_modeF.ToString(fmt)} [Hz]";
            // Effective mass ratios are shown as percentages with one decimal: 0.4567 prints as
            // "45.7 %".
            string? meff = _hasModeMeff
                ? $"Meff  X = {(_modeMeffX * 100).ToString("F1")} %   " +
                  $"Y = {(_modeMeffY * 100).ToString("F1")} %   " +
                  $"Z = {(_modeMeffZ * 100).ToString("F1")} %"
                : null;
            ContourLegendRenderer.Draw(args, title, meff, ShowContour, _shape.MaxContourValue,
                TextHeight, fmt, LegendLocationX, LegendLocationY, LegendSize);
        }

        /// <summary>
        /// Saves display, legend and animation settings, including the current phase, under fixed
        /// keys before the base data.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("ShowContour", ShowContour);
            writer.SetBoolean("ShowCrossSection", ShowCrossSection);
            writer.SetBoolean("ShowLegend", ShowLegend);
            writer.SetInt32("SelectedDirection", (int)SelectedDirection);
            writer.SetBoolean("IsDisplayTabExpanded", IsDisplayTabExpanded);
            writer.SetBoolean("IsDisplaySettingsTabExpanded", IsDisplaySettingsTabExpanded);
            writer.SetBoolean("IsLegendSettingsTabExpanded", IsLegendSettingsTabExpanded);
            writer.SetDouble("TextSize", TextSize);
            writer.SetInt32("DisplayDecimals", DisplayDecimals);
            writer.SetBoolean("UseAutoScale", UseAutoScale);
            writer.SetDouble("Scale", Scale);
            writer.SetDouble("LegendLocationX", LegendLocationX);
            writer.SetDouble("LegendLocationY", LegendLocationY);
            writer.SetDouble("LegendSize", LegendSize);
            writer.SetDouble("AnimationPhase", AnimationPhase);
            writer.SetDouble("AnimationSpeed", AnimationSpeed);

            return base.Write(writer);
        }

        /// <summary>
        /// Each key is read only if present, so a file without a key keeps that property's default.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("ShowContour")) ShowContour = reader.GetBoolean("ShowContour");
            if (reader.ItemExists("ShowCrossSection")) ShowCrossSection = reader.GetBoolean("ShowCrossSection");
            if (reader.ItemExists("ShowLegend")) ShowLegend = reader.GetBoolean("ShowLegend");
            if (reader.ItemExists("SelectedDirection")) SelectedDirection = (DeformationView.DeformationDirection)reader.GetInt32("SelectedDirection");
            if (reader.ItemExists("IsDisplayTabExpanded")) IsDisplayTabExpanded = reader.GetBoolean("IsDisplayTabExpanded");
            if (reader.ItemExists("IsDisplaySettingsTabExpanded")) IsDisplaySettingsTabExpanded = reader.GetBoolean("IsDisplaySettingsTabExpanded");
            if (reader.ItemExists("IsLegendSettingsTabExpanded")) IsLegendSettingsTabExpanded = reader.GetBoolean("IsLegendSettingsTabExpanded");
            if (reader.ItemExists("TextSize")) TextSize = reader.GetDouble("TextSize");
            if (reader.ItemExists("DisplayDecimals")) DisplayDecimals = reader.GetInt32("DisplayDecimals");
            if (reader.ItemExists("UseAutoScale")) UseAutoScale = reader.GetBoolean("UseAutoScale");
            if (reader.ItemExists("Scale")) Scale = reader.GetDouble("Scale");
            if (reader.ItemExists("LegendLocationX")) LegendLocationX = reader.GetDouble("LegendLocationX");
            if (reader.ItemExists("LegendLocationY")) LegendLocationY = reader.GetDouble("LegendLocationY");
            if (reader.ItemExists("LegendSize")) LegendSize = reader.GetDouble("LegendSize");
            if (reader.ItemExists("AnimationPhase")) AnimationPhase = reader.GetDouble("AnimationPhase");
            // The stored speed goes through the AnimationSpeed setter and its validation instead
            // of straight into the field.
            if (reader.ItemExists("AnimationSpeed")) AnimationSpeed = reader.GetDouble("AnimationSpeed");

            return base.Read(reader);
        }
    }
}
