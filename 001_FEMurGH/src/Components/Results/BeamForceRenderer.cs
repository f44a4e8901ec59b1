/*
 * Builds Grasshopper preview data for beam section-force diagrams from a solved model. For each
 * element stress whose element and two end nodes resolve, it samples one chosen force or moment
 * component at evenly spaced points along the beam. BuildPreview works in two passes. The first
 * collects the samples and the global minimum and maximum into ElementDiagramData records. The
 * second offsets each sample perpendicular to the beam by value times scale and emits colored
 * strips and value labels. ResolveDivisions picks the sample count, GetForceValue picks the
 * component, and CreateFilledDiagram turns each pair of neighbouring samples into a strip colored
 * by GetColor, which needs the full range before any strip is built.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using D = System.Drawing;
using R = Rhino.Geometry;
using FEMur.Elements;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Has only static members and keeps no state between calls; every BuildPreview call fills a
    /// new preview object.
    /// </summary>
    internal static class BeamForceRenderer
    {
        /// <summary>
        /// Sample count used when no positive segment length is given; it is even, so the middle
        /// sample lands exactly at midspan.
        /// </summary>
        private const int FALLBACK_DIVISIONS = 16;

        /// <summary>
        /// component is called for label conversion and formatting whenever showNumbers is true, so
        /// it must be non-null then. overrideMin and overrideMax left as NaN fall back to the
        /// actual range, and each can be overridden on its own.
        /// </summary>
        public static BeamForcePreview BuildPreview(
            FEMur.Models.Model model, 
            FEMur.Results.Result result, 
            double scale,
            BeamForceView.SectionForceType forceType,
            bool showFilled,
            bool showNumbers,
            BeamForceView component,
            double contourSegmentLength,
            double overrideMin = double.NaN,
            double overrideMax = double.NaN)
        {
            var preview = new BeamForcePreview();
            // Any missing input, or the None force type, returns the shared empty preview instead
            // of the freshly created one.
            if (model == null || result == null || result.ElementStresses == null) return BeamForcePreview.Empty;
            if (forceType == BeamForceView.SectionForceType.None) return BeamForcePreview.Empty;

            // ElementId から ElementBase への辞書を構築。
            Dictionary<int, FEMur.Elements.ElementBase> elementById = new Dictionary<int, FEMur.Elements.ElementBase>(model.Elements.Count);
            foreach (var element in model.Elements)
            {
                // When ids repeat, the first element with that id is kept, and later ones are
                // ignored; nodes below follow the same rule.
                if (!elementById.ContainsKey(element.Id)) elementById[element.Id] = element;
            }

            // NodeId から Node への辞書を構築。
            Dictionary<int, FEMur.Nodes.Node> nodeById = new Dictionary<int, FEMur.Nodes.Node>(model.Nodes.Count);
            foreach (var node in model.Nodes)
            {
                if (!nodeById.ContainsKey(node.Id)) nodeById[node.Id] = node;
            }

            bool isMoment = forceType == BeamForceView.SectionForceType.Mx ||
                            forceType == BeamForceView.SectionForceType.My ||
                            forceType == BeamForceView.SectionForceType.Mz;

            // result.Loads が空でないならそれを使用、なければ model.Loads
            var loadsForCalc = (result.Loads != null && result.Loads.Count > 0) ? result.Loads : model.Loads;

            // 全要素の断面力を収集して描画範囲（MinForceValue/MaxForceValue）を確定する
            var elementDataList = new List<ElementDiagramData>(result.ElementStresses.Count);
            double globalMinForce = double.MaxValue;
            double globalMaxForce = double.MinValue;
            // Tracks whether any sample has been seen yet; if none is ever seen, the range is
            // reset to 0..0 after the loop.
            bool firstForce = true;

            foreach (var stress in result.ElementStresses)
            {
                // Stress entries whose element is unknown or has fewer than two node ids are
                // skipped without error, and only the first two node ids are used as the beam
                // ends.
                if (!elementById.TryGetValue(stress.ElementId, out var element) || element.NodeIds == null || element.NodeIds.Count < 2)
                    continue;
                if (!nodeById.TryGetValue(element.NodeIds[0], out var node_i) || !nodeById.TryGetValue(element.NodeIds[1], out var node_j))
                    continue;

                int divisions = ResolveDivisions(node_i, node_j, contourSegmentLength);
                // The loop below reads indices 0 through divisions, so the returned list is
                // expected to hold divisions + 1 samples.
                var sectionForces = FEMur.Results.ElementStressCalculator.CalcSectionForces(stress, element, loadsForCalc, model.Nodes, divisions);
                if (sectionForces == null || sectionForces.Count == 0) continue;

                for (int d = 0; d <= divisions; d++)
                {
                    double val = GetForceValue(sectionForces[d], forceType);
                    if (firstForce)
                    {
                        globalMinForce = val;
                        globalMaxForce = val;
                        firstForce = false;
                    }
                    else
                    {
                        globalMinForce = System.Math.Min(globalMinForce, val);
                        globalMaxForce = System.Math.Max(globalMaxForce, val);
                    }
                }

                elementDataList.Add(new ElementDiagramData
                {
                    Element = element,
                    NodeI = node_i,
                    NodeJ = node_j,
                    SectionForces = sectionForces,
                    Divisions = divisions
                });
            }

            // 実際の値域
            if (firstForce)
            {
                // With no usable element the range collapses to zero, and GetColor then returns
                // its flat green for any value.
                globalMinForce = 0.0;
                globalMaxForce = 0.0;
            }
            preview.ActualMinValue = globalMinForce;
            preview.ActualMaxValue = globalMaxForce;

            // 等高線図の描画範囲カラーマップ（上書き可能）
            double chromaticMin = double.IsNaN(overrideMin) ? globalMinForce : overrideMin;
            // Overrides affect only coloring; ActualMinValue and ActualMaxValue keep the true
            // extremes found in the first pass.
            double chromaticMax = double.IsNaN(overrideMax) ? globalMaxForce : overrideMax;
            preview.ColorMinValue = chromaticMin;
            preview.ColorMaxValue = chromaticMax;

            foreach (var data in elementDataList)
            {
                var element = data.Element;
                var node_i = data.NodeI;
                var node_j = data.NodeJ;
                var sectionForces = data.SectionForces;
                int divisions = data.Divisions;

                var p_i = new R.Point3d(node_i.Position.X, node_i.Position.Y, node_i.Position.Z);
                var p_j = new R.Point3d(node_j.Position.X, node_j.Position.Y, node_j.Position.Z);

                // Elements whose local axes cannot be resolved still count toward the range from
                // the first pass but produce no geometry or labels.
                if (element.TryGetLocalCoordinateSystem(out var ex, out var ey, out var ez))
                {
                    // 図をオフセットする方向
                    R.Vector3d normal = R.Vector3d.Zero;
                    bool flipDir = false;

                    // Axial force and torsion are drawn along local z like Fz, while Fy and any
                    // other type use local y.
                    switch (forceType)
                    {
                        case BeamForceView.SectionForceType.Fx: normal = new R.Vector3d(ez[0], ez[1], ez[2]); break;
                        case BeamForceView.SectionForceType.Fy: normal = new R.Vector3d(ey[0], ey[1], ey[2]); break;
                        case BeamForceView.SectionForceType.Fz: normal = new R.Vector3d(ez[0], ez[1], ez[2]); break;
                        case BeamForceView.SectionForceType.Mx: normal = new R.Vector3d(ez[0], ez[1], ez[2]); break;
                        case BeamForceView.SectionForceType.My: normal = new R.Vector3d(ez[0], ez[1], ez[2]); flipDir = true; break;
                        case BeamForceView.SectionForceType.Mz: normal = new R.Vector3d(ey[0], ey[1], ey[2]); flipDir = true; break;
                        default: normal = new R.Vector3d(ey[0], ey[1], ey[2]); break;
                    }

                    // My and Mz are offset against their axis, so a positive moment is drawn on
                    // the opposite side from a positive force on the same axis.
                    double dir = flipDir ? -1.0 : 1.0;

                    var geomPtsBase = new List<R.Point3d>();
                    var geomPtsOffset = new List<R.Point3d>();
                    var forceValues = new List<double>();

                    for (int d = 0; d <= divisions; d++)
                    {
                        // With 8 divisions, t takes the values 0, 0.125, …, 1, and each sample is
                        // placed at that fraction of the straight line between the nodes.
                        double t = (double)d / divisions;
                        var pt = p_i + (p_j - p_i) * t;
                        var force = sectionForces[d];
                        double val = GetForceValue(force, forceType);
                        // For example, val 20, scale 0.05 and dir −1 put the offset point 1.0 unit
                        // along the negative normal.
                        var offsetPt = pt + normal * (val * scale * dir);

                        geomPtsBase.Add(pt);
                        geomPtsOffset.Add(offsetPt);
                        forceValues.Add(val);
                    }

                    if (showFilled)
                    {
                        // One strip per segment, giving divisions strips for each element, each
                        // colored against the shared color range.
                        for (int d = 0; d < divisions; d++)
                        {
                            var filled = CreateFilledDiagram(geomPtsBase[d], geomPtsOffset[d], geomPtsOffset[d + 1], geomPtsBase[d + 1], forceValues[d], forceValues[d + 1], preview.ColorMinValue, preview.ColorMaxValue);
                            preview.FilledMeshes.Add(filled);
                        }
                    }

                    if (showNumbers)
                    {
                        // 端部および中心部
                        var elemVec = (p_j - p_i);
                        elemVec.Unitize();
                        // Labels are pulled 10% of the element length inward from the ends so they
                        // sit off the nodes; the 0.03 shift against the normal is a fixed amount
                        // in model units.
                        double offsetDist = p_i.DistanceTo(p_j) * 0.1;

                        // 始
                        double v0 = component.ConvertSectionForceValue(forceValues[0], isMoment);
                        var txtPt0 = geomPtsOffset[0] + elemVec * offsetDist - normal * 0.03;
                        preview.Labels.Add(new LabelDot { Location = txtPt0, Text = component.FormatDisplayValue(v0), TextColor = D.Color.Black, BgColor = D.Color.Transparent });

                        // 中央
                        int mid = divisions / 2;
                        double vm = component.ConvertSectionForceValue(forceValues[mid], isMoment);
                        // mid comes from integer division, and ResolveDivisions always returns an
                        // even count, so this is the sample exactly at midspan.
                        var txtPtM = geomPtsOffset[mid] - normal * 0.03;
                        preview.Labels.Add(new LabelDot { Location = txtPtM, Text = component.FormatDisplayValue(vm), TextColor = D.Color.Black, BgColor = D.Color.Transparent });

                        // 終
                        double v2 = component.ConvertSectionForceValue(forceValues[divisions], isMoment);
                        string label2 = component.FormatDisplayValue(v2);
                        double textScale = 6.0;
                        // For example, a four-character label gives 24, but on a beam of length 5
                        // offsetDist is 0.5, so textWidth is capped at 0.5. The end label then
                        // sits 1.0 back from the last sample, never more than 20% of the length.
                        double textWidth = System.Math.Min(label2.Length * textScale, offsetDist);
                        var txtPt2 = geomPtsOffset[divisions] - elemVec * (offsetDist + textWidth) - normal * 0.03;
                        preview.Labels.Add(new LabelDot { Location = txtPt2, Text = label2, TextColor = D.Color.Black, BgColor = D.Color.Transparent });
                    }
                }
            }

            return preview;
        }

        // 旧パスの要素分割数。ContourSegmentLength が未指定(<=0)の場合にフォールバックする。
        private static int ResolveDivisions(FEMur.Nodes.Node node_i, FEMur.Nodes.Node node_j, double segmentLength)
        {
            // A non-positive segment length means no length-based division was requested, so the
            // fixed fallback count is used.
            if (segmentLength <= 0) return FALLBACK_DIVISIONS;

            double dx = node_j.Position.X - node_i.Position.X;
            double dy = node_j.Position.Y - node_i.Position.Y;
            double dz = node_j.Position.Z - node_i.Position.Z;
            double length = System.Math.Sqrt(dx * dx + dy * dy + dz * dz);

            // Coincident nodes get the minimum even count, which also keeps the division below
            // from running on zero length.
            if (length <= 0) return 2;

            // 要素長さを指定長さで分割
            int divisions = (int)System.Math.Round(length / segmentLength);
            // For example, length 5 and segment 0.7 give 7.14, which rounds to 7 and is raised to
            // 8. Length 0.3 rounds to 0 and is raised to 2. The result is always even and at least
            // 2.
            if (divisions < 2) divisions = 2;
            if (divisions % 2 != 0) divisions += 1;
            return divisions;
        }

        private static double GetForceValue(FEMur.Results.SectionForceAtPoint sectionForce, BeamForceView.SectionForceType forceType)
        {
            // None or any unlisted type yields 0, which draws no offset.
            switch (forceType)
            {
                case BeamForceView.SectionForceType.Fx: return sectionForce.Fx;
                case BeamForceView.SectionForceType.Fy: return sectionForce.Fy;
                case BeamForceView.SectionForceType.Fz: return sectionForce.Fz;
                case BeamForceView.SectionForceType.Mx: return sectionForce.Mx;
                case BeamForceView.SectionForceType.My: return sectionForce.My;
                case BeamForceView.SectionForceType.Mz: return sectionForce.Mz;
                default: return 0;
            }
        }

        private static System.Drawing.Color GetColor(double value, double minValue, double maxValue)
        {
            // 呼び出し元で推定された値域 [minValue, maxValue] を用いて割り当てる
            double range = maxValue - minValue;
            
            // 絶対量に対する相対閾値
            double absMax = System.Math.Max(System.Math.Abs(minValue), System.Math.Abs(maxValue));
            // The tolerance scales with magnitude: for a range of −10..10, absMax is 10 and tol is
            // 0.1.
            double tol = absMax * 0.01; // 1%
            if (absMax < 1e-6) tol = 1e-6; // 全体が極端に小さい場合の下限

            // ほぼゼロの場合は固定色（緑）
            if (range < tol)
            {
                // A flat green is returned when the spread is below tol, which also happens when
                // an override makes min exceed max, since range is then negative.
                return System.Drawing.Color.FromArgb(255, 0, 255, 0);
            }

            // 0.0～1.0に正規化
            double t = (value - minValue) / range;
            // Clamping gives values outside an overridden range the end colors instead of
            // extrapolating.
            t = System.Math.Max(0.0, System.Math.Min(1.0, t));

            // 反転（圧縮/下側＝黄～赤、張力/上側＝緑～青）
            t = 1.0 - t;

            // 4つの区間に分割: blue → cyan → green → yellow → red
            double r = 0, g = 0, b = 0;
            // After the inversion, the maximum maps to blue and the minimum to red. For −10..10, a
            // value of 0 gives t 0.5 (green) and a value of 5 gives t 0.25 (cyan).
            if (t < 0.25) { r = 0; g = 4 * t; b = 1; }      // blue → cyan
            else if (t < 0.5) { r = 0; g = 1; b = 1 + 4 * (0.25 - t); }  // cyan → green
            else if (t < 0.75) { r = 4 * (t - 0.5); g = 1; b = 0; }      // green → yellow
            else { r = 1; g = 1 + 4 * (0.75 - t); b = 0; }                  // yellow → red

            return System.Drawing.Color.FromArgb(255,
                System.Math.Max(0, System.Math.Min(255, (int)(255 * r))),
                System.Math.Max(0, System.Math.Min(255, (int)(255 * g))),
                System.Math.Max(0, System.Math.Min(255, (int)(255 * b))));
        }

        /// <summary>
        /// The four points go around the strip: base at i, offset at i, offset at j, base at j.
        /// </summary>
        private static FilledDiagram CreateFilledDiagram(R.Point3d pi, R.Point3d pi_off, R.Point3d pj_off, R.Point3d pj, double value_i, double value_j, double minValue, double maxValue)
        {
            var mesh = new R.Mesh();
            
            // 交差判定（ゼロ点の計算）
            var line1 = new R.Line(pi, pj);
            var line2 = new R.Line(pi_off, pj_off);
            // a is the parameter on the base line and b the one on the offset line. When the two
            // samples have opposite signs, the offset line crosses the base at the zero point, so
            // a falls strictly between 0 and 1. Parallel lines, as with equal values, return false
            // and give a plain quad.
            bool hasIntersection = R.Intersect.Intersection.LineLine(line1, line2, out double a, out double b);

            var ptsA = new List<double> { 0.0, 1.0 };
            var ptsB = new List<double> { 0.0, 1.0 };

            if (hasIntersection)
            {
                ptsA.Add(a);
                ptsB.Add(b);
            }
            
            // Sorting puts an interior a between 0 and 1, so index 1 becomes the crossing, and
            // Distinct drops repeated parameters.
            ptsA.Sort();
            ptsB.Sort();
            
            ptsA = ptsA.Distinct().ToList();
            ptsB = ptsB.Distinct().ToList();

            R.Polyline outline = new R.Polyline();

            // 内分点で四角形を分割して頂点を追加し2三角形描画する (符号が0をまたぐとき)
            // 交点が内部（a ∈ (0,1)）にある場合のみ分割し、それ以外は pi/pi_off/pj_off/pj の四角形とする。
            if (hasIntersection && a > 0.0 && a < 1.0)
            {
                // pA1 is the zero crossing on the beam axis, and the offset line is used only at
                // its two end parameters.
                var pA0 = line1.PointAt(ptsA[0]);
                var pA1 = line1.PointAt(ptsA[1]);
                var pA2 = line1.PointAt(ptsA[2]);
                var pB0 = line2.PointAt(ptsB[0]);
                var pB2 = line2.PointAt(ptsB[2]);

                mesh.Vertices.Add(pA0);
                mesh.Vertices.Add(pA1);
                mesh.Vertices.Add(pA2);
                mesh.Vertices.Add(pB0);
                mesh.Vertices.Add(pB2);

                // The two triangles meet at the crossing vertex: one lies on the i side of zero
                // and the other on the j side.
                mesh.Faces.AddFace(0, 1, 3);
                mesh.Faces.AddFace(1, 4, 2);

                int alpha = 180;

                var colPi = System.Drawing.Color.FromArgb(alpha, GetColor(value_i, minValue, maxValue));
                var colZero = System.Drawing.Color.FromArgb(alpha, GetColor(0.0, minValue, maxValue));
                var colPj = System.Drawing.Color.FromArgb(alpha, GetColor(value_j, minValue, maxValue));

                // Colors are added in the same order as the vertices, and the crossing takes the
                // color of value 0, so each triangle's gradient ends at the zero color.
                mesh.VertexColors.Add(colPi);
                mesh.VertexColors.Add(colZero);
                mesh.VertexColors.Add(colPj);
                mesh.VertexColors.Add(colPi);
                mesh.VertexColors.Add(colPj);

                mesh.Normals.ComputeNormals();

                // アウトライン配列を作成
                var outPts = new List<R.Point3d>();
                // The outline follows the outer edges of both triangles and returns to pB0 to
                // close the loop.
                outPts.Add(pB0); outPts.Add(pA0); outPts.Add(pA1); outPts.Add(pA2); outPts.Add(pB2);
                outPts.Add(pB0);
                outline = new R.Polyline(outPts);
            }
            else
            {
                mesh.Vertices.Add(pi);
                mesh.Vertices.Add(pi_off);
                mesh.Vertices.Add(pj_off);
                mesh.Vertices.Add(pj);

                // Without an interior crossing, the quad is split along the pi to pj_off diagonal,
                // and the i-end color goes on both i vertices, so color changes only along the
                // beam.
                mesh.Faces.AddFace(0, 1, 2);
                mesh.Faces.AddFace(0, 2, 3);

                int alpha = 180;
                var c_i = System.Drawing.Color.FromArgb(alpha, GetColor(value_i, minValue, maxValue));
                var c_j = System.Drawing.Color.FromArgb(alpha, GetColor(value_j, minValue, maxValue));

                mesh.VertexColors.Add(c_i);
                mesh.VertexColors.Add(c_i);
                mesh.VertexColors.Add(c_j);
                mesh.VertexColors.Add(c_j);

                mesh.Normals.ComputeNormals();

                outline = new R.Polyline(new List<R.Point3d> { pi, pi_off, pj_off, pj, pi });
            }

            // The material is white with 0.7 transparency, while the vertex colors carry their own
            // alpha of 180.
            var mat = new DisplayMaterial(System.Drawing.Color.White);
            mat.Transparency = 0.7;

            return new FilledDiagram
            {
                Mesh = mesh,
                Material = mat,
                Outline = outline,
                OutlineColor = System.Drawing.Color.Gray,
                ValueAtI = value_i,
                ValueAtJ = value_j
            };
        }

        /// <summary>
        /// 要素単位で解析を実行した時の格納用データ構造。
        /// 最大値の走査と、実際にメッシュ描画の色を計算する際の二度手間を防ぐ。
        /// </summary>
        private sealed class ElementDiagramData
        {
            /// <summary>
            /// Divisions is the count SectionForces was computed with, so the list holds Divisions
            /// + 1 samples in order from NodeI to NodeJ.
            /// </summary>
            public FEMur.Elements.ElementBase Element;
            public FEMur.Nodes.Node NodeI;
            public FEMur.Nodes.Node NodeJ;
            public List<FEMur.Results.SectionForceAtPoint> SectionForces;
            public int Divisions;
        }
    }
}
