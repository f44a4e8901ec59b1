/*
 * Builds preview geometry for the deformed shape of a solved model. Build turns each node that has
 * a displacement into a NodeInfo holding its original position and its deformed position, which is
 * direction-filtered and scaled. One BuildContext then fills a DeformedShape: line elements get
 * straight curves, or cubic beam curves, sampled at 17 points; shells get original edge lines and
 * face or thickness meshes; and section profile meshes are added on request. Line and shell
 * contour values are divided by one shared maximum, so their colors are comparable. When an
 * undeformed reference is requested, base curves, per-vertex deltas and a mirrored bounding box
 * are recorded as well.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Models;
using FEMur.Nodes;
using FEMur.Results;
using FEMurGH.Common;
using FEMurGH.Components.Results.DeformationView;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// 변형 형상을 만들 때의 옵션(컨투어 색, 단면 표시, 방향 필터,
    /// 고정 컨투어 최대값, 원본 형상 포함 여부)을 묶는다.
    /// </summary>
    internal sealed class DeformedShapeOptions
    {
        /// <summary>형상 색을 컨투어 팔레트(true)로 칠할지, 기본색(false)으로 칠할지. 기본값: 컨투어</summary>
        public bool ShowContour { get; set; } = true;

        /// <summary>단면 프로파일 메쉬/쉘 두께 메쉬 표시 여부</summary>
        public bool ShowCrossSection { get; set; }

        /// <summary>방향 필터</summary>
        public DeformationDirection Direction { get; set; } = DeformationDirection.Dxyz;

        /// <summary>컨투어 최대값 고정. null이면 계산된 최대값, 양수이면 그 값으로 고정</summary>
        public double? FixedContourMax { get; set; }

        /// <summary>원본(변형 전) 형상과의 비교 자료를 함께 만들지 여부. 기본값 false</summary>
        public bool IncludeUndeformedReference { get; set; }
    }

    /// <summary>
    /// 변형 형상 기하 묶음(선형 요소 곡선과 컨투어 정점, 보 단면 프로파일 메쉬,
    /// 쉘 면/두께 메쉬).
    /// </summary>
    internal sealed class DeformedShape
    {
        /// <summary>
        /// Returns a new instance on every access, so filling one result never affects another.
        /// </summary>
        public static DeformedShape Empty { get { return new DeformedShape(); } }

        /// <summary>
        /// Holds one chord per accepted line element plus the original edge lines of each shell, so
        /// its count does not match DeformedCurves.
        /// </summary>
        public List<Line> OriginalLines { get; } = new List<Line>();
        /// <summary>
        /// DeformedCurves, ContourPoints, BasePoints, ContourValues and ElementHasMesh get one
        /// entry per accepted line element in the same order. ContourMeshes holds entries only for
        /// elements whose mesh was built.
        /// </summary>
        public List<Curve> DeformedCurves { get; } = new List<Curve>();
        /// <summary>
        /// Filled only when IncludeUndeformedReference is set. Each entry is the phase-0 curve,
        /// which lies on the original straight chord.
        /// </summary>
        public List<Curve> BaseCurves { get; } = new List<Curve>();
        /// <summary>선형 요소 컨투어: 17개 서브세그먼트 정점(변형 형상)</summary>
        public List<Point3d[]> ContourPoints { get; } = new List<Point3d[]>();
        /// <summary>선형 요소 컨투어: 원본 형상 위 같은 위치의 정점</summary>
        public List<Point3d[]> BasePoints { get; } = new List<Point3d[]>();
        /// <summary>17개 서브세그먼트 정점에 대응하는 정규화된 값(0-1)</summary>
        public List<double[]> ContourValues { get; } = new List<double[]>();

        /// <summary>보 단면 프로파일 메쉬(ShowCrossSection일 때만 생성)</summary>
        public List<Mesh> ContourMeshes { get; } = new List<Mesh>();
        /// <summary>단면 메쉬 정점별 변위(원본 형상을 포함할 때만 존재)</summary>
        public List<Vector3d[]> ContourMeshDeltas { get; } = new List<Vector3d[]>();
        /// <summary>요소별 단면 메쉬 생성 여부</summary>
        public List<bool> ElementHasMesh { get; } = new List<bool>();

        /// <summary>쉘 면 메쉬</summary>
        public List<Mesh> ShellFaceMeshes { get; } = new List<Mesh>();
        /// <summary>쉘 면 메쉬 정점별 변위</summary>
        public List<Vector3d[]> ShellFaceMeshDeltas { get; } = new List<Vector3d[]>();
        /// <summary>쉘 두께 메쉬</summary>
        public List<Mesh> ShellThicknessMeshes { get; } = new List<Mesh>();
        /// <summary>쉘 두께 메쉬 정점별 변위(원본 형상을 포함할 때만 존재)</summary>
        public List<Vector3d[]> ShellThicknessMeshDeltas { get; } = new List<Vector3d[]>();
        /// <summary>쉘 코너별 정규화된 값(0-1)</summary>
        public List<double[]> ShellContourValues { get; } = new List<double[]>();

        /// <summary>원본 형상을 포함할 때, 원본 위치를 기준으로 변위를 반대로 뒤집은 점들의 범위</summary>
        public BoundingBox MirroredExtent { get; internal set; } = BoundingBox.Empty;

        /// <summary>정규화에 쓰인 컨투어 최대값</summary>
        public double MaxContourValue { get; internal set; }

        /// <summary>컨투어 최소값은 항상 0이다.</summary>
        public double MinContourValue { get { return 0; } }

        /// <summary>선형 요소 또는 쉘 컨투어가 하나라도 있는지 여부</summary>
        public bool HasContent => ContourPoints.Count > 0 || ShellContourValues.Count > 0;
    }

    /// <summary>
    /// 풀이된 모델 + 변위 + 변형 배율로 DeformedShape를 만든다.
    /// </summary>
    internal static class DeformedShapeBuilder
    {
        /// <summary>선형 요소당 컨투어 서브세그먼트 수</summary>
        private const int SEGMENTS_PER_ELEMENT = 16;

        /// <summary>단면 프로파일 표본 수</summary>
        private const int PROFILE_SAMPLES = 24;

        // 컨투어를 끈 경우의 기본색.
        public static readonly Color PlainMeshColor = Color.FromArgb(150, 170, 200);
        public static readonly Color PlainCurveColor = Color.Blue;

        /// <summary>
        /// Per-node snapshot. Ux to Rz are the raw displacement values; DeformedPosition already
        /// has the direction filter and the scale applied by Build.
        /// </summary>
        private sealed class NodeInfo
        {
            public Point3d OriginalPosition;
            public Point3d DeformedPosition;
            public double Ux, Uy, Uz, Rx, Ry, Rz;
        }

        /// <summary>
        /// 빌드 한 번의 맥락(결과 형상, 옵션, 뒤집힌 범위 누적)을 담는다.
        /// </summary>
        private sealed class BuildContext
        {
            private readonly DeformedShape _shape;
            private readonly DeformedShapeOptions _options;
            /// <summary>
            /// Grows as points are accumulated and is copied to the shape only at the end of
            /// GenerateContourGeometry.
            /// </summary>
            private BoundingBox _mirroredExtent = BoundingBox.Empty;

            public BuildContext(DeformedShape shape, DeformedShapeOptions options)
            {
                _shape = shape;
                _options = options;
            }

            private bool IncludeReference => _options.IncludeUndeformedReference;

            private Vector3d Filter(double dx, double dy, double dz) =>
                DeformedShapeBuilder.ApplyDirectionFilter(_options.Direction, dx, dy, dz);

            /// <summary>
            /// 선형 요소의 원본/변형 곡선과 컨투어 정점, 쉘 메쉬, 그리고
            /// (옵션에 따라) 보 단면 프로파일 메쉬를 만든다.
            /// </summary>
            public void GenerateContourGeometry(
                Model model, Dictionary<int, NodeInfo> infos, double scale)
            {
                // Starting at 1e-12 rather than 0 means that when every displacement is zero, the
                // division below yields 0 instead of NaN.
                double realMax = 1e-12;
                var rawContourValues = new List<double[]>();
                // Kept in the same order as ContourPoints and ContourValues, so index e in
                // GenerateSectionMeshes reaches the matching samples.
                var contourMeshTargets = new List<ElementBase>();

                foreach (var element in model.Elements)
                {
                    // Shells add only their original edges here; their contour values and meshes
                    // are produced by the passes that follow this loop.
                    if (element is ShellElement shellElement)
                    {
                        AddShellOriginalBoundaryLines(shellElement, infos);
                        continue;
                    }

                    // Only the first two node ids are used. An element whose ends lack
                    // displacement data is skipped and adds nothing to any list.
                    if (element.NodeIds == null || element.NodeIds.Count < 2) continue;
                    if (!infos.TryGetValue(element.NodeIds[0], out var ni)) continue;
                    if (!infos.TryGetValue(element.NodeIds[1], out var nj)) continue;

                    _shape.OriginalLines.Add(new Line(ni.OriginalPosition, nj.OriginalPosition));

                    Curve deformed = BuildDeformedCurve(element, ni, nj, scale, 1.0);
                    _shape.DeformedCurves.Add(deformed);
                    if (IncludeReference)
                        _shape.BaseCurves.Add(BuildDeformedCurve(element, ni, nj, scale, 0.0));

                    var contourPts = new Point3d[SEGMENTS_PER_ELEMENT + 1];
                    var reference = new Point3d[SEGMENTS_PER_ELEMENT + 1];
                    var segValues = new double[SEGMENTS_PER_ELEMENT + 1];
                    // Resetting the domain to 0..1 lets g be used directly as a parameter. Samples
                    // are evenly spaced in parameter, not in arc length along a bent curve.
                    deformed.Domain = new Interval(0.0, 1.0);
                    for (int s = 0; s <= SEGMENTS_PER_ELEMENT; s++)
                    {
                        // With 16 segments, s = 4 gives g = 0.25.
                        double g = s / (double)SEGMENTS_PER_ELEMENT;
                        Point3d def = deformed.PointAt(g);
                        // The matching point on the original straight chord at the same fraction.
                        Point3d org = ni.OriginalPosition
                            + (nj.OriginalPosition - ni.OriginalPosition) * g;

                        contourPts[s] = def;
                        reference[s] = org;
                        // Dividing by scale turns the exaggerated offset back into displacement
                        // units. At scale 100, a sample 5 units from the chord gives 0.05.
                        segValues[s] = def.DistanceTo(org) / scale;
                        realMax = Math.Max(realMax, segValues[s]);
                        AccumulateMirroredExtent(org, def);
                    }
                    _shape.ContourPoints.Add(contourPts);
                    _shape.BasePoints.Add(reference);
                    rawContourValues.Add(segValues);
                    contourMeshTargets.Add(element);
                    _shape.ElementHasMesh.Add(false);
                }

                // 쉘 코너 값도 최대값에 포함한다.
                var shellRawValues = CollectShellRawContourValues(model, infos);
                // Shell corner magnitudes join the same maximum, so line and shell colors share
                // one scale.
                foreach (var shellCornerValues in shellRawValues)
                    foreach (var value in shellCornerValues)
                        realMax = Math.Max(realMax, value);

                // 고정 최대값이 유효하면 그 값을 쓴다.
                double? fixedMax = _options.FixedContourMax;
                // The fixed maximum replaces the computed one only when it is positive and finite;
                // NaN fails the > 0 test and is ignored. Values above it normalize past 1, and
                // ColorGradient.Map clamps those to red.
                if (fixedMax.HasValue && fixedMax.Value > 0 && !double.IsInfinity(fixedMax.Value))
                    realMax = fixedMax.Value;
                _shape.MaxContourValue = realMax;
                // Normalization waits until all raw values are collected, because realMax is final
                // only at this point.
                foreach (var raw in rawContourValues)
                {
                    var values = new double[raw.Length];
                    for (int s = 0; s < raw.Length; s++)
                        values[s] = raw[s] / realMax;
                    _shape.ContourValues.Add(values);
                }

                foreach (var raw in shellRawValues)
                {
                    var values = new double[raw.Length];
                    for (int s = 0; s < raw.Length; s++)
                        values[s] = raw[s] / realMax;
                    _shape.ShellContourValues.Add(values);
                }

                // Runs after ShellContourValues is filled, because the shell color maps read those
                // rows.
                GenerateShellMeshes(model, infos);

                // 단면 프로파일 메쉬. 만들지 못한 요소는 선형 경로로 남는다.
                if (_options.ShowCrossSection)
                    GenerateSectionMeshes(contourMeshTargets);

                _shape.MirroredExtent = _mirroredExtent;
            }

            private void GenerateSectionMeshes(List<ElementBase> meshTargets)
            {
                // e matches the ContourPoints index because meshTargets was built in the same
                // loop.
                for (int e = 0; e < meshTargets.Count; e++)
                {
                    if (!(meshTargets[e] is LineElement lineElement)) continue;
                    if (lineElement.CrossSection == null) continue;
                    if (!lineElement.TryGetLocalCoordinateSystem(out _, out var yAxis, out var zAxis)) continue;

                    var y = new Vector3d(yAxis[0], yAxis[1], yAxis[2]);
                    var z = new Vector3d(zAxis[0], zAxis[1], zAxis[2]);
                    // The profile plane sits at the element's first sample point and is spanned by
                    // the local y and z axes.
                    var profilePlane = new Plane(_shape.ContourPoints[e][0], y, z);
                    List<Curve>? profile = SectionProfileFactory.CreateProfileCurves(lineElement.CrossSection, profilePlane);
                    if (profile == null) continue;

                    // With contour off, every vertex gets the flat mesh color.
                    Func<double, Color> shade = _options.ShowContour
                        ? ColorGradient.Map
                        : (_ => PlainMeshColor);
                    Mesh? deformedMesh = SectionMeshBuilder.BuildContouredMesh(
                        profile, profilePlane.Origin, _shape.ContourPoints[e], _shape.ContourValues[e],
                        y, z, shade, PROFILE_SAMPLES);
                    Mesh? referenceMesh = IncludeReference
                        ? SectionMeshBuilder.BuildContouredMesh(
                            profile, profilePlane.Origin, _shape.BasePoints[e], _shape.ContourValues[e],
                            y, z, shade, PROFILE_SAMPLES)
                        : null;
                    // The profile curves are disposed only after both meshes are built, since both
                    // builds use them.
                    foreach (Curve curve in profile) curve.Dispose();
                    // When the deformed mesh fails, ElementHasMesh stays false and any reference
                    // mesh is discarded.
                    if (deformedMesh == null) continue;

                    _shape.ContourMeshes.Add(deformedMesh);
                    // Parallel to ContourMeshes; an entry is null when no reference is requested
                    // or when the two vertex counts differ.
                    _shape.ContourMeshDeltas.Add(IncludeReference ? ComputeVertexDeltas(referenceMesh, deformedMesh) : null);
                    _shape.ElementHasMesh[e] = true;
                }
            }

            private List<double[]> CollectShellRawContourValues(
                Model model, Dictionary<int, NodeInfo> infos)
            {
                var values = new List<double[]>();
                foreach (var element in model.Elements)
                {
                    if (!(element is ShellElement shellElement)) continue;
                    // A shell whose corners cannot all be resolved is skipped here.
                    // GenerateShellMeshes applies the same test, so its row order matches.
                    if (!ShellPreviewBuilder.TryGetCornerValues(shellElement, infos.TryGetValue,
                            out List<NodeInfo> corners)) continue;

                    var row = new double[corners.Count];
                    for (int i = 0; i < corners.Count; i++)
                    {
                        NodeInfo info = corners[i];
                        // Shell values are unscaled filtered translation lengths, in the same
                        // units as the line values after division by scale.
                        row[i] = Filter(info.Ux, info.Uy, info.Uz).Length;
                    }
                    values.Add(row);
                }

                return values;
            }

            /// <summary>
            /// 쉘 코너 인덱스 → 색. 컨투어를 끈 경우에는 기본색만.
            /// </summary>
            private Func<int, Color> MakeShellCornerColorMap(int shellIndex) =>
                ShellPreviewBuilder.MakeCornerColorMap(
                    _options.ShowContour && shellIndex >= 0 && shellIndex < _shape.ShellContourValues.Count
                        ? _shape.ShellContourValues[shellIndex] : null,
                    PlainMeshColor);

            private void GenerateShellMeshes(Model model, Dictionary<int, NodeInfo> infos)
            {
                // Starts at -1 and advances only for shells whose corners resolve, so it indexes
                // the matching ShellContourValues row.
                int shellIndex = -1;
                foreach (var element in model.Elements)
                {
                    if (!(element is ShellElement shellElement)) continue;
                    if (!ShellPreviewBuilder.TryGetCornerValues(shellElement, infos.TryGetValue,
                            out List<NodeInfo> corners)) continue;

                    shellIndex++;
                    var points = new List<Point3d>(corners.Count);
                    var originalPoints = new List<Point3d>(corners.Count);
                    foreach (NodeInfo info in corners)
                    {
                        points.Add(info.DeformedPosition);
                        originalPoints.Add(info.OriginalPosition);
                        AccumulateMirroredExtent(info.OriginalPosition, info.DeformedPosition);
                    }
                    Func<int, Color> colorAt = MakeShellCornerColorMap(shellIndex);

                    // A shell produces either a thickness mesh or a face mesh, never both.
                    if (_options.ShowCrossSection)
                    {
                        double thickness = ShellPreviewBuilder.GetThickness(shellElement);
                        Mesh? thicknessMesh = ShellPreviewBuilder.TryBuildThicknessMesh(points, thickness, colorAt);
                        // A shell whose mesh fails is skipped, so the mesh lists are not indexed
                        // by shellIndex.
                        if (thicknessMesh != null)
                        {
                            _shape.ShellThicknessMeshes.Add(thicknessMesh);
                            Vector3d[]? thicknessDeltas = null;
                            if (IncludeReference)
                            {
                                // Built from the original corners with the same thickness and
                                // color map, so it can match the deformed mesh vertex by vertex.
                                Mesh? baseMesh = ShellPreviewBuilder.TryBuildThicknessMesh(
                                    originalPoints, thickness, colorAt);
                                thicknessDeltas = ComputeVertexDeltas(baseMesh, thicknessMesh);
                            }
                            _shape.ShellThicknessMeshDeltas.Add(thicknessDeltas);
                        }
                    }
                    else
                    {
                        Mesh? faceMesh = ShellPreviewBuilder.BuildFaceMesh(points, colorAt);
                        if (faceMesh != null)
                        {
                            _shape.ShellFaceMeshes.Add(faceMesh);
                            Vector3d[]? faceDeltas = null;
                            if (IncludeReference)
                            {
                                Mesh? baseMesh = ShellPreviewBuilder.BuildFaceMesh(originalPoints, colorAt);
                                faceDeltas = ComputeVertexDeltas(baseMesh, faceMesh);
                            }
                            _shape.ShellFaceMeshDeltas.Add(faceDeltas);
                        }
                    }
                }
            }

            /// <summary>
            /// 쉘 요소의 원본 형상 가장자리 선을 추가한다.
            /// </summary>
            private void AddShellOriginalBoundaryLines(ShellElement shellElement, Dictionary<int, NodeInfo> infos)
            {
                // A shell whose corners are not all available adds no edge lines.
                if (!ShellPreviewBuilder.TryGetCornerValues(shellElement, infos.TryGetValue, out List<NodeInfo> corners))
                    return;

                var points = new List<Point3d>(corners.Count);
                foreach (NodeInfo info in corners)
                    points.Add(info.OriginalPosition);

                ShellPreviewBuilder.AppendBoundaryLines(points, _shape.OriginalLines);
            }

            /// <summary>
            /// 보가 아닌 요소는 양 끝점을 잇는 직선. 보는 끝점 회전으로 만든
            /// 접선을 써서 3차 제어점 곡선을 만든다:
            ///   n1 = L×(ri × e) + (uj - ui)·e,  n2 = L×(rj × e) + (uj - ui)·e  (e = 축 방향 단위벡터)
            ///   p1 = pi + (axial + scale × F(n1)) / 3,  p2 = pj - (axial + scale × F(n2)) / 3
            /// </summary>
            private Curve BuildDeformedCurve(ElementBase element,
                NodeInfo infoI, NodeInfo infoJ, double scale, double phase)
            {
                // Phase 1 uses the deformed end points and phase 0 the original ones.
                Point3d pi = PhasePoint(infoI.OriginalPosition, infoI.DeformedPosition, phase);
                Point3d pj = PhasePoint(infoJ.OriginalPosition, infoJ.DeformedPosition, phase);

                // Any element that is not a BeamElement is drawn as a straight segment between its
                // end points.
                if (!(element is BeamElement))
                    return new LineCurve(pi, pj);

                Vector3d axial = infoJ.OriginalPosition - infoI.OriginalPosition;
                double length = axial.Length;
                // A near-zero length would make the unit axis vector undefined, so such elements
                // stay straight.
                if (length <= 1e-9)
                    return new LineCurve(pi, pj);

                Vector3d e = axial / length;
                Vector3d ri = new Vector3d(infoI.Rx, infoI.Ry, infoI.Rz);
                Vector3d rj = new Vector3d(infoJ.Rx, infoJ.Ry, infoJ.Rz);
                Vector3d du = new Vector3d(
                    infoJ.Ux - infoI.Ux, infoJ.Uy - infoI.Uy, infoJ.Uz - infoI.Uz);
                // The dot product is the part of the relative end translation that lies along the
                // axis.
                double axialDisp = du.X * e.X + du.Y * e.Y + du.Z * e.Z;

                // phase = 변위 기여 배율
                double bendScale = phase == 1.0 ? scale : scale * phase;
                // With e = (1,0,0), length 2 and ri = (0,0,0.01), ri × e = (0,0.01,0), so n1 =
                // (0,0.02,0) plus the axial part.
                Vector3d n1 = length * Vector3d.CrossProduct(ri, e) + axialDisp * e;
                Vector3d n2 = length * Vector3d.CrossProduct(rj, e) + axialDisp * e;
                // The tangent offsets use the same direction filter as the node positions and are
                // multiplied by scale times phase, so at phase 0 they vanish.
                Vector3d bi = Filter(n1.X, n1.Y, n1.Z) * bendScale;
                Vector3d bj = Filter(n2.X, n2.Y, n2.Z) * bendScale;

                Vector3d tangentI = axial + bi;
                Vector3d tangentJ = axial + bj;

                // When both tangent offsets are zero, p1 and p2 lie at the thirds of the chord and
                // the cubic is straight.
                Point3d p1 = pi + tangentI / 3.0;
                Point3d p2 = pj - tangentJ / 3.0;

                // Four points at degree 3 give a single cubic span; a null result falls back to a
                // straight segment.
                Curve curve = Curve.CreateControlPointCurve(
                    new List<Point3d> { pi, p1, p2, pj }, 3);
                return curve ?? new LineCurve(pi, pj);
            }

            /// <summary>
            /// 원본 형상을 포함할 때, 원본 위치를 기준으로 변위를 뒤집은 점을 범위에 누적한다.
            /// </summary>
            private void AccumulateMirroredExtent(Point3d origin, Point3d deformed)
            {
                // Does nothing without a reference, so MirroredExtent stays BoundingBox.Empty.
                if (!IncludeReference) return;
                // Origin (0,0,0) with deformed (1,2,0) gives the mirrored point (-1,-2,0).
                Point3d mirrored = origin + (origin - deformed);
                // The first valid point seeds the box on its own; later points enlarge it.
                if (!_mirroredExtent.IsValid)
                    _mirroredExtent = new BoundingBox(mirrored, mirrored);
                else
                    _mirroredExtent.Union(mirrored);
            }

            private Vector3d[]? ComputeVertexDeltas(Mesh? baseMesh, Mesh? deformedMesh)
            {
                if (baseMesh == null || deformedMesh == null) return null;
                int count = deformedMesh.Vertices.Count;
                // Deltas pair vertices by index, so they are produced only when both meshes have
                // the same vertex count.
                if (baseMesh.Vertices.Count != count) return null;

                var deltas = new Vector3d[count];
                for (int i = 0; i < count; i++)
                {
                    Point3d basePt = new Point3d(baseMesh.Vertices[i]);
                    Point3d deformedPt = new Point3d(deformedMesh.Vertices[i]);
                    deltas[i] = deformedPt - basePt;
                    // Mesh vertices also enlarge the mirrored extent, covering section and
                    // thickness offsets.
                    AccumulateMirroredExtent(basePt, deformedPt);
                }
                return deltas;
            }
        }

        /// <summary>모델, 절점 변위, 변형 배율, 옵션으로 변형 형상을 만든다.</summary>
        public static DeformedShape Build(
            Model model,
            IReadOnlyDictionary<int, NodalDisplacement> displacements,
            double scale,
            DeformedShapeOptions options)
        {
            // A null options argument falls back to the defaults: contour on, Dxyz, no section, no
            // reference.
            options = options ?? new DeformedShapeOptions();
            var shape = new DeformedShape();

            // Missing model parts or displacements return an empty shape whose HasContent is
            // false.
            if (model?.Nodes == null || model.Elements == null || displacements == null)
                return shape;

            var infos = new Dictionary<int, NodeInfo>();
            foreach (var node in model.Nodes)
            {
                // Nodes without a displacement entry are left out of infos, so elements that use
                // them are skipped later.
                if (!displacements.TryGetValue(node.Id, out var d)) continue;

                var info = new NodeInfo
                {
                    OriginalPosition = new Point3d(node.Position.X, node.Position.Y, node.Position.Z),
                    Ux = d.Ux, Uy = d.Uy, Uz = d.Uz,
                    Rx = d.Rx, Ry = d.Ry, Rz = d.Rz
                };
                // The deformed position is the direction-filtered translation times scale, added
                // to the original position.
                info.DeformedPosition = info.OriginalPosition
                                        + ApplyDirectionFilter(options.Direction, info.Ux, info.Uy, info.Uz) * scale;
                infos[node.Id] = info;
            }

            var context = new BuildContext(shape, options);
            context.GenerateContourGeometry(model, infos, scale);
            return shape;
        }

        /// <summary>방향 필터를 적용한 절점 병진 변위 크기의 최대값.</summary>
        public static double MaxFilteredTranslation(
            IEnumerable<NodalDisplacement> displacements, DeformationDirection direction)
        {
            // A null or empty sequence yields 0.
            double max = 0;
            if (displacements == null) return max;
            foreach (var d in displacements)
                max = Math.Max(max, ApplyDirectionFilter(direction, d.Ux, d.Uy, d.Uz).Length);
            return max;
        }

        public static Vector3d ApplyDirectionFilter(
            DeformationDirection direction, double dx, double dy, double dz)
        {
            // Dxyz and any value not listed fall to the default and keep all three components.
            switch (direction)
            {
                case DeformationDirection.Dx:  return new Vector3d(dx, 0, 0);
                case DeformationDirection.Dy:  return new Vector3d(0, dy, 0);
                case DeformationDirection.Dz:  return new Vector3d(0, 0, dz);
                case DeformationDirection.Dxy: return new Vector3d(dx, dy, 0);
                case DeformationDirection.Dyz: return new Vector3d(0, dy, dz);
                case DeformationDirection.Dzx: return new Vector3d(dx, 0, dz);
                default:                       return new Vector3d(dx, dy, dz);
            }
        }

        /// <summary>모델 절점 경계 상자의 대각선 길이</summary>
        public static double ComputeModelDiagonal(Model model)
        {
            // No nodes returns 0; a single node also gives 0, since min equals max.
            if (model?.Nodes == null || model.Nodes.Count == 0) return 0;
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            foreach (var node in model.Nodes)
            {
                minX = Math.Min(minX, node.Position.X);
                minY = Math.Min(minY, node.Position.Y);
                minZ = Math.Min(minZ, node.Position.Z);
                maxX = Math.Max(maxX, node.Position.X);
                maxY = Math.Max(maxY, node.Position.Y);
                maxZ = Math.Max(maxZ, node.Position.Z);
            }
            double dx = maxX - minX, dy = maxY - minY, dz = maxZ - minZ;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>원본과 변형 위치 사이를 phase 비율로 보간한다(1이면 변형 위치, 0이면 원본).</summary>
        public static Point3d PhasePoint(Point3d origin, Point3d deformed, double phase)
        {
            // Returns the deformed point unchanged at phase 1, without rounding from the
            // interpolation.
            if (phase == 1.0) return deformed;
            return origin + (deformed - origin) * phase;
        }
    }
}
