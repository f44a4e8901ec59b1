/*
 * Shows one time history result of an analysed model as a deformed shape that can be animated in
 * the Rhino viewport. SolveInstance checks the inputs and picks a load case and scale, then caches
 * the model, the result, a fixed contour maximum and a worst-case bounding box, builds the shape
 * for the step nearest the current time and writes it to the outputs. The preview draw methods
 * look up the step from CurrentTime again on every redraw and rebuild the shape only when the step
 * changes, so the animation driver moves the preview just by changing SliderTime. Display settings
 * and the slider time are saved under keys beginning with "TH". Small data holder classes for beam
 * force diagrams follow the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Models;
using FEMur.Results;
using FEMur.Solver;
using FEMurGH.Common.Drawing;
using FEMurGH.Common.Settings;
using FEMurGH.Common.UI;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Results;

/// <summary>
/// Keeps its own state between solves: the cached result, the time slider and the display options.
/// Its draw overrides depend on that state, not on the data tree.
/// </summary>
public class TimeHistoryView : GH_Component
{
    public const double DefaultTextSize = 12;
    public const int DefaultDisplayDecimals = 3;

    public const double DefaultScale = 10;
    public const double DefaultLegendSize = 1.0;

    private FEMur.Models.Model? _model;
    private TimeHistoryResult? _result;
    private string? _loadCase;

    private double _scale = DefaultScale;
    private BoundingBox _animationExtent = BoundingBox.Empty;

    public double AnimationSpeed
    {
        get => _animationSpeed;
        // The stored speed is whatever AnimationDriver.ValidateSpeed returns for the current and
        // the requested value, so the setter may not keep the value it is given.
        set => _animationSpeed = AnimationDriver.ValidateSpeed(_animationSpeed, value);
    }

    public bool ShowCrossSection { get; set; } = false;

    private double _animationSpeed = 1.0;
    private double _inputTime = 0.0;
    public bool IsLegendSettingsTabExpanded { get; set; } = false;
    public double LegendLocationY { get; set; }
    public double SliderTime { get; set; } = 0.0;
    public Dictionary<string, SliderConfig> SliderConfigs { get; } = new();

    /// <summary>
    /// Rounds TextSize and keeps it at least 1. For example, 0.4 rounds to 0 and becomes 1, while
    /// 12.6 becomes 13.
    /// </summary>
    public int TextHeight => Math.Max(1, (int)Math.Round(TextSize));
    /// <summary>
    /// DisplayDecimals 3 gives "F3". A negative count is raised to 0 and gives "F0".
    /// </summary>
    public string NumberFormat => "F" + Math.Max(0, DisplayDecimals).ToString();

    public bool IsTimeDrivenByInput { get; private set; } = false;

    /// <summary>
    /// With no result or no stored times both ends are 0, so slider clamping and wrapping fall back
    /// to the range 0..0.
    /// </summary>
    public double StartTime =>
        _result is { Times.Count: > 0 } ? _result.Times[0] : 0.0;

    public double EndTime =>
        _result is { Times.Count: > 0 } ? _result.Times[^1] : 0.0;

    /// <summary>
    /// When the Time[s] input is connected it overrides the slider completely, and the slider value
    /// is kept for later.
    /// </summary>
    public double CurrentTime => IsTimeDrivenByInput ? _inputTime : SliderTime;

    /// <summary>
    /// Envelope peak of the direction-filtered translation. It is passed to the shape builder so
    /// the contour colour scale stays the same for every step instead of following each step's own
    /// peak.
    /// </summary>
    private double _fixedContourMax;

    private DeformedShape _shape = DeformedShape.Empty;
    /// <summary>
    /// -1 means no shape has been built, and EnsureShape will rebuild on its next call.
    /// </summary>
    private int _shapeStep = -1;

    /// <summary>
    /// These two fields memoise the last NearestStep lookup. The time starts as NaN, and NaN
    /// compares unequal to every value.
    /// </summary>
    private double _resolvedStepTime = double.NaN;
    private int _resolvedStep = -1;

    public TimeHistoryView()
        : base("Time History View (FEMur)(WIP)", "TH View(WIP)",
            "Animate the deformation of a time history analysis result in the Rhino viewport.(WIP)",
            "FEMur", "3.Result")
    {
        // The driver receives getters rather than values, so it reads the speed and the
        // settings-tab state live each time it needs them.
        _animation = new AnimationDriver(this,
            () => AnimationSpeed, AdvanceAnimation, () => IsDisplaySettingsTabExpanded);
    }

    public override void CreateAttributes()
    {
        m_attributes = new TimeHistoryViewAttributes(this);
    }

    protected override System.Drawing.Bitmap Icon =>
        FEMurGH.Properties.Resources.TimeHistoryView;

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    public override Guid ComponentGuid =>
        new Guid("3D7E9B21-6C4A-4F85-A2E1-9B0C7D5E4F36");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM",
            "FEMur Model with time history results", GH_ParamAccess.item);
        pManager.AddTextParameter("LoadCase", "LC",
            "Time history load case name (leave empty for the first case)",
            GH_ParamAccess.item);
        pManager.AddNumberParameter("Scale", "S",
            "Displacement magnification factor applied to the actual displacement",
            GH_ParamAccess.item, DefaultScale);
        pManager.AddNumberParameter("Time[s]", "T",
            "Time to display [s]. When connected, the animation is disabled and the "
            + "nearest stored output time is shown. When not connected, the time slider "
            + "and the play button on the component decide the time",
            GH_ParamAccess.item);

        // Only LoadCase and Time[s] are optional. Scale has a default value and AnalyzedModel
        // produces an error when missing.
        pManager[1].Optional = true;
        pManager[3].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddCurveParameter("DeformedModel", "DM",
            "Deformed geometry of line elements (beams rendered as cubic curves) at the displayed "
            + "time. Shell elements are returned through DeformedMesh. "
            + "While the animation plays or the time slider is dragged only the "
            + "preview moves; the outputs are updated when the animation is "
            + "stopped or the slider is released",
            GH_ParamAccess.list);
        pManager.AddMeshParameter("DeformedMesh", "DMesh",
            "Deformed meshes at the displayed time: beam cross-section sweeps (only when "
            + "ShowCrossSection is enabled) plus shell surfaces (flat when ShowCrossSection "
            + "is disabled, extruded to thickness when enabled)",
            GH_ParamAccess.list);
        pManager.AddNumberParameter("Time[s]", "T",
            "Displayed time, i.e. the stored output time nearest to the requested time [s]",
            GH_ParamAccess.item);
        pManager.AddIntegerParameter("Step", "S",
            "Output step index of the displayed time", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Clearing first means that every early return below leaves _result null. The draw methods
        // then return at once, so nothing from a previous solve is drawn or output.
        ClearCaches();

        FEMur.Models.Model? model = null;
        if (!DA.GetData(0, ref model) || model is null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
            return;
        }

        if (model.TimeHistoryResults.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                "Model has no time history results. Run Time History first.");
            return;
        }

        string? loadCase = null;
        DA.GetData(1, ref loadCase);

        TimeHistoryResult result;
        if (string.IsNullOrWhiteSpace(loadCase))
        {
            // An empty or whitespace name takes the first entry in the dictionary's enumeration
            // order.
            result = model.TimeHistoryResults.Values.First();
        }
        else if (!model.TimeHistoryResults.TryGetValue(loadCase!, out result!))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Load case '{loadCase}' has no time history result. Available: "
                + string.Join(", ", model.TimeHistoryResults.Keys));
            return;
        }

        if (result.Times.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                "The time history result has no output steps.");
            return;
        }

        double scale = DefaultScale;
        DA.GetData(2, ref scale);
        // Rejects NaN, infinities, zero and negative values before anything is cached, so no shape
        // is built with an unusable magnification.
        if (double.IsNaN(scale) || double.IsInfinity(scale) || scale <= 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Scale must be a positive number.");
            return;
        }

        double inputTime = 0.0;
        // GetData returns false when nothing is connected or no value arrives, and that result
        // alone chooses between input-driven and slider-driven time.
        bool timeConnected = DA.GetData(3, ref inputTime);

        _model = model;
        _result = result;
        _loadCase = result.LoadCaseName;
        _scale = scale;

        IsTimeDrivenByInput = timeConnected;
        _inputTime = inputTime;

        // A running animation would keep changing SliderTime, which input mode ignores, so it is
        // stopped.
        if (IsTimeDrivenByInput && IsAnimating) StopAnimation();

        // Keeps a saved or stale slider value inside the new result's range. With times 0..5, a
        // slider left at 7 becomes 5.
        SliderTime = Math.Max(StartTime, Math.Min(EndTime, SliderTime));

        // A maximum at or below 1e-12 is treated as no motion, and in that case EnsureShape passes
        // null instead of a fixed maximum.
        _fixedContourMax = ComputeEnvelopeMaxTranslation(result, SelectedDirection);
        if (_fixedContourMax <= 1e-12)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                "Selected direction has no displacement in this time history.");
        }

        // Computed once per solve so that ClippingBox can cover every frame of the animation
        // without going through the steps.
        _animationExtent = ComputeAnimationExtent(model, result, SelectedDirection, scale);

        int step = CurrentStep();
        // ClearCaches reset _shapeStep to -1, so this call always rebuilds and picks up a changed
        // scale, direction or display option.
        EnsureShape(step);

        DA.SetDataList(0, _shape.DeformedCurves);

        // Output 1 is one flat list in this order: beam sweeps, shell faces, shell thickness
        // meshes.
        var meshes = new List<Mesh>(
            _shape.ContourMeshes.Count
            + _shape.ShellFaceMeshes.Count
            + _shape.ShellThicknessMeshes.Count);
        meshes.AddRange(_shape.ContourMeshes);
        meshes.AddRange(_shape.ShellFaceMeshes);
        meshes.AddRange(_shape.ShellThicknessMeshes);
        DA.SetDataList(1, meshes);

        // Outputs the stored time of the chosen step, not the requested time. With outputs at 0.0,
        // 0.1, 0.2 and a request of 0.13, NearestStep chooses the step and its stored time is
        // written here.
        DA.SetData(2, result.Times[step]);
        DA.SetData(3, step);
    }

    /// <summary>
    /// Returns every cache to its empty state, including the step memo, so the next lookup and
    /// shape build start from scratch.
    /// </summary>
    private void ClearCaches()
    {
        _model = null;
        _result = null;
        _loadCase = null;
        _fixedContourMax = 0.0;
        _animationExtent = BoundingBox.Empty;
        _shape = DeformedShape.Empty;
        _shapeStep = -1;
        _resolvedStepTime = double.NaN;
        _resolvedStep = -1;
        IsTimeDrivenByInput = false;
    }

    /// <summary>
    /// Calls NearestStep again only when the time has changed or the memo was reset. Callers must
    /// make sure _result is set, as SolveInstance does after assignment and the draw methods do
    /// after their null check.
    /// </summary>
    private int CurrentStep()
    {
        double t = CurrentTime;
        if (_resolvedStep < 0 || t != _resolvedStepTime)
        {
            _resolvedStep = TimeHistorySnapshotBuilder.NearestStep(_result!, t);
            _resolvedStepTime = t;
        }
        return _resolvedStep;
    }

    /// <summary>
    /// Collects the displacement of each node listed in the result at this step, then hands them to
    /// DeformedShapeBuilder. Display options are read only here, so a change to them reaches the
    /// shape only when the step changes or a new solve clears the cache.
    /// </summary>
    private void EnsureShape(int step)
    {
        if (_result is null || _model is null) return;
        if (step == _shapeStep) return;

        var nodalDisplacements = new Dictionary<int, NodalDisplacement>(_result.NodeIds.Count);
        foreach (int nodeId in _result.NodeIds)
        {
            nodalDisplacements[nodeId] = _result.GetDisplacement(step, nodeId);
        }

        _shape = DeformedShapeBuilder.Build(
            _model!, nodalDisplacements, _scale,
            new DeformedShapeOptions
            {
                ShowContour = ShowContour,
                ShowCrossSection = ShowCrossSection,
                Direction = SelectedDirection,
                IncludeUndeformedReference = false,
                FixedContourMax = _fixedContourMax > 1e-12 ? _fixedContourMax : null,
            });
        _shapeStep = step;
    }

    /// <summary>
    /// For each enveloped node this takes the largest absolute value of components 0, 1 and 2,
    /// filters them by direction and uses the vector length, keeping the maximum over all nodes.
    /// With maxima (3, 4, 0) and a filter that keeps all three, the node gives 5. The component
    /// maxima may come from different times.
    /// </summary>
    private static double ComputeEnvelopeMaxTranslation(
        TimeHistoryResult result, DeformationView.DeformationDirection direction)
    {
        double max = 0.0;
        var envelope = result.Envelope;
        // With no envelope the result is 0, which raises the no-displacement warning and leaves
        // the contour scale unfixed.
        if (envelope is null) return max;

        foreach (int nodeId in envelope.NodeIds)
        {
            var comp = envelope.GetNode(nodeId, EnvelopeQuantity.Displacement);
            var worst = DeformedShapeBuilder.ApplyDirectionFilter(
                direction,
                comp.Get(0).MaxAbs, comp.Get(1).MaxAbs, comp.Get(2).MaxAbs);
            max = Math.Max(max, worst.Length);
        }
        return max;
    }

    /// <summary>
    /// Builds a box containing every node's undeformed position plus and minus its scaled
    /// worst-case displacement, so it bounds the preview at any step. Nodes missing from the
    /// envelope add only their undeformed position.
    /// </summary>
    private static BoundingBox ComputeAnimationExtent(
        FEMur.Models.Model model, TimeHistoryResult result,
        DeformationView.DeformationDirection direction, double scale)
    {
        var box = BoundingBox.Empty;
        var envelope = result.Envelope;
        var envelopedNodeIds = envelope is null
            ? new HashSet<int>()
            : new HashSet<int>(envelope.NodeIds);

        foreach (var node in model.Nodes)
        {
            var p = new Point3d(node.Position.X, node.Position.Y, node.Position.Z);
            box.Union(p);
            if (!envelopedNodeIds.Contains(node.Id)) continue;

            // The set is empty when the envelope is null, so reaching this line means the envelope
            // exists.
            var comp = envelope!.GetNode(node.Id, EnvelopeQuantity.Displacement);
            var worst = DeformedShapeBuilder.ApplyDirectionFilter(
                direction,
                comp.Get(0).MaxAbs, comp.Get(1).MaxAbs, comp.Get(2).MaxAbs) * scale;
            // MaxAbs has no sign, so both directions are added to the box.
            box.Union(p + worst);
            box.Union(p - worst);
        }
        return box;
    }

    #region Animation

    // Repeatedly replays the stored time history output times from start time to end time.
    private readonly AnimationDriver _animation;

    public bool IsAnimating => _animation.IsRunning;

    public void ToggleAnimation()
    {
        if (IsAnimating) StopAnimation();
        else StartAnimation();
    }

    public void StartAnimation()
    {
        // An analysis result driven by a Time[s] input cannot be animated.
        if (IsTimeDrivenByInput || _result is null) return;
        // Starting from the end, or from past it, rewinds to the first stored time so a new play
        // does not begin at the last frame.
        if (SliderTime >= EndTime) SliderTime = StartTime;
        _animation.Start();
    }

    public void StopAnimation() => _animation.Stop();

    // Time travels at the animation speed.
    private void AdvanceAnimation(double scaledElapsedSeconds)
    {
        // Ignores ticks that arrive after input mode starts or after a solve cleared the result,
        // so SliderTime only moves when the slider is in control.
        if (_result is null || IsTimeDrivenByInput) return;
        // The advanced time and the range go to WrapTime. With a range of 0..5, a slider at 4.9
        // and 0.2 scaled seconds elapsed, it receives 5.1.
        SliderTime = TimeHistorySnapshotBuilder.WrapTime(
            SliderTime + scaledElapsedSeconds, StartTime, EndTime);
    }

    public override void RemovedFromDocument(GH_Document document)
    {
        // Releases the driver's timer before the component leaves the document, so ticks stop
        // reaching a removed component.
        _animation.ReleaseTimer();
        base.RemovedFromDocument(document);
    }

    public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
    {
        _animation.HandleDocumentContextChanged(context);
        base.DocumentContextChanged(document, context);
    }

    public void RefreshPreviewOnly()
    {
        AnimationDriver.RefreshPreview(this, true);
    }
    #endregion

    public override BoundingBox ClippingBox
    {
        // Adds the precomputed animation extent to the current shape's bounds, so the viewport
        // does not clip the shape as it moves during playback.
        get
        {
            var box = base.ClippingBox;
            if (_animationExtent.IsValid) box.Union(_animationExtent);
            foreach (var curve in _shape.DeformedCurves) box.Union(curve.GetBoundingBox(false));
            foreach (var mesh in _shape.ContourMeshes) box.Union(mesh.GetBoundingBox(false));
            foreach (var mesh in _shape.ShellFaceMeshes) box.Union(mesh.GetBoundingBox(false));
            foreach (var mesh in _shape.ShellThicknessMeshes) box.Union(mesh.GetBoundingBox(false));
            return box;
        }
    }

    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
        if (_result is null) return;

        // Resolving the step during the draw lets animation ticks change the preview without a new
        // solve. Because of the memo, a redraw at an unchanged time costs only a comparison.
        EnsureShape(CurrentStep());

        var display = args.Display;

        foreach (var line in _shape.OriginalLines)
        {
            // Undeformed members are drawn as faint, partly transparent grey lines (alpha 100)
            // behind the deformed shape.
            display.DrawLine(line, System.Drawing.Color.FromArgb(100, 150, 150, 150), 1);
        }

        for (int i = 0; i < _shape.ContourPoints.Count; i++)
        {
            // With cross-sections shown, a line element that already has a swept mesh is not drawn
            // again as a line. An element with no flag in the list is still drawn.
            if (ShowCrossSection && i < _shape.ElementHasMesh.Count && _shape.ElementHasMesh[i])
                continue;

            if (ShowContour)
            {
                ContourCurveRenderer.DrawGradientPolyline(
                    display, _shape.ContourPoints[i], _shape.ContourValues[i], 3);
            }
            else if (i < _shape.DeformedCurves.Count)
            {
                // The bounds check covers the case where contour entries outnumber the deformed
                // curves.
                display.DrawCurve(_shape.DeformedCurves[i], DeformedShapeBuilder.PlainCurveColor, 2);
            }
        }

        // The legend is drawn only when the built shape has something to describe.
        if (ShowLegend && _shape.HasContent) DrawLegend(args);
    }

    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {
        if (_result is null) return;

        EnsureShape(CurrentStep());

        // Cross-section mode draws the beam sweeps and the extruded shells. Otherwise only the
        // flat shell faces are drawn, because beams are handled as curves in DrawViewportWires.
        if (ShowCrossSection)
        {
            foreach (var mesh in _shape.ContourMeshes) args.Display.DrawMeshFalseColors(mesh);
            foreach (var mesh in _shape.ShellThicknessMeshes) args.Display.DrawMeshFalseColors(mesh);
        }
        else
        {
            foreach (var mesh in _shape.ShellFaceMeshes) args.Display.DrawMeshFalseColors(mesh);
        }
    }

    private void DrawLegend(IGH_PreviewArgs args)
    {
        string fmt = NumberFormat;
        int step = _shapeStep;
        // Labels the legend with the time of the step that was actually built. It uses CurrentTime
        // only when no shape has been built yet.
        double time = step >= 0 && step < _result!.Times.Count ? _result.Times[step] : CurrentTime;
        string modeText = $"{_loadCase}   t = {time.ToString(fmt)} [s]   Step {step}";
        // A contour title is given only when the contour is shown, and otherwise the legend gets
        // null.
        string? legendTitle = ShowContour ? "Displacement [mm]" : null;

        ContourLegendRenderer.Draw(args, modeText, legendTitle, ShowContour,
            _shape.MaxContourValue, TextHeight, fmt,
            LegendLocationX, LegendLocationY, LegendSize);
    }

    public bool ShowContour { get; set; } = true;
    public bool ShowLegend { get; set; } = true;

    public DeformationView.DeformationDirection SelectedDirection { get; set; }
        = DeformationView.DeformationDirection.Dxyz;

    public bool IsDisplayTabExpanded { get; set; } = true;
    public bool IsDisplaySettingsTabExpanded { get; set; } = true;
    public double TextSize { get; set; } = DefaultTextSize;
    public int DisplayDecimals { get; set; } = DefaultDisplayDecimals;
    public double LegendLocationX { get; set; } = 0.95;
    public double LegendSize { get; set; } = DefaultLegendSize;

    /// <summary>
    /// Saves each setting under a key beginning with "TH", and stores the direction enum as its
    /// integer value.
    /// </summary>
    public override bool Write(GH_IWriter writer)
    {
        writer.SetBoolean("THShowContour", ShowContour);
        writer.SetBoolean("THShowCrossSection", ShowCrossSection);
        writer.SetBoolean("THShowLegend", ShowLegend);
        writer.SetInt32("THSelectedDirection", (int)SelectedDirection);
        writer.SetBoolean("THIsDisplayTabExpanded", IsDisplayTabExpanded);
        writer.SetBoolean("THIsDisplaySettingsTabExpanded", IsDisplaySettingsTabExpanded);
        writer.SetBoolean("THIsLegendSettingsTabExpanded", IsLegendSettingsTabExpanded);
        writer.SetDouble("THTextSize", TextSize);
        writer.SetInt32("THDisplayDecimals", DisplayDecimals);
        writer.SetDouble("THLegendLocationX", LegendLocationX);
        writer.SetDouble("THLegendLocationY", LegendLocationY);
        writer.SetDouble("THLegendSize", LegendSize);
        writer.SetDouble("THAnimationSpeed", AnimationSpeed);
        writer.SetDouble("THSliderTime", SliderTime);
        return base.Write(writer);
    }

    /// <summary>
    /// Each key is read only when present, so files that lack a key keep the current value. Speed
    /// goes through the validating setter, and SliderTime is not clamped until the next
    /// SolveInstance.
    /// </summary>
    public override bool Read(GH_IReader reader)
    {
        if (reader.ItemExists("THShowContour"))
            ShowContour = reader.GetBoolean("THShowContour");
        if (reader.ItemExists("THShowCrossSection"))
            ShowCrossSection = reader.GetBoolean("THShowCrossSection");
        if (reader.ItemExists("THShowLegend"))
            ShowLegend = reader.GetBoolean("THShowLegend");
        if (reader.ItemExists("THSelectedDirection"))
            SelectedDirection = (DeformationView.DeformationDirection)reader.GetInt32("THSelectedDirection");
        if (reader.ItemExists("THIsDisplayTabExpanded"))
            IsDisplayTabExpanded = reader.GetBoolean("THIsDisplayTabExpanded");
        if (reader.ItemExists("THIsDisplaySettingsTabExpanded"))
            IsDisplaySettingsTabExpanded = reader.GetBoolean("THIsDisplaySettingsTabExpanded");
        if (reader.ItemExists("THIsLegendSettingsTabExpanded"))
            IsLegendSettingsTabExpanded = reader.GetBoolean("THIsLegendSettingsTabExpanded");
        if (reader.ItemExists("THTextSize"))
            TextSize = reader.GetDouble("THTextSize");
        if (reader.ItemExists("THDisplayDecimals"))
            DisplayDecimals = reader.GetInt32("THDisplayDecimals");
        if (reader.ItemExists("THLegendLocationX"))
            LegendLocationX = reader.GetDouble("THLegendLocationX");
        if (reader.ItemExists("THLegendLocationY"))
            LegendLocationY = reader.GetDouble("THLegendLocationY");
        if (reader.ItemExists("THLegendSize"))
            LegendSize = reader.GetDouble("THLegendSize");
        if (reader.ItemExists("THAnimationSpeed"))
            AnimationSpeed = reader.GetDouble("THAnimationSpeed");
        if (reader.ItemExists("THSliderTime"))
            SliderTime = reader.GetDouble("THSliderTime");
        return base.Read(reader);
    }
}

/// <summary>
/// Holds the pieces of a beam force diagram preview: line diagrams, filled meshes and labels, plus
/// two value ranges. Empty creates a new instance on every access, so callers never share its
/// lists.
/// </summary>
public class BeamForcePreview
{
    public static BeamForcePreview Empty => new();

    public List<LineDiagram> Diagrams { get; set; } = new();
    public List<FilledDiagram> FilledMeshes { get; set; } = new();
    public List<LabelDot> Labels { get; set; } = new();

    public double ActualMinValue { get; set; }
    public double ActualMaxValue { get; set; }
    public double ColorMinValue { get; set; }
    public double ColorMaxValue { get; set; }
}

/// <summary>
/// One diagram polyline with its colour and a line thickness that defaults to 2.
/// </summary>
public class LineDiagram
{
    public Polyline? Polyline { get; set; }
    public System.Drawing.Color Color { get; set; }
    public int Thickness { get; set; } = 2;
}

/// <summary>
/// A filled diagram mesh with its display material and an optional outline that defaults to black,
/// plus the values at both ends.
/// </summary>
public class FilledDiagram
{
    public Mesh? Mesh { get; set; }
    public Rhino.Display.DisplayMaterial? Material { get; set; }
    public Polyline? Outline { get; set; }
    public System.Drawing.Color OutlineColor { get; set; } = System.Drawing.Color.Black;
    public double ValueAtI { get; set; }
    public double ValueAtJ { get; set; }
}

/// <summary>
/// A text label placed at a point, with its own text and background colours.
/// </summary>
public class LabelDot
{
    public Point3d Location { get; set; }
    public string? Text { get; set; }
    public System.Drawing.Color TextColor { get; set; }
    public System.Drawing.Color BgColor { get; set; }
}
