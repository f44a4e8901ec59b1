/*
 * Builds cross-section outlines as curves in a given plane for box, circular, H, T, C, L and
 * lipped-C sections, with plane x and y as the section's local axes. CreateProfileCurves switches
 * on the runtime section type. Box and circular sections add an inner outline when the wall
 * thickness allows it. The other shapes each return one closed polyline, shifted so that a
 * centroid computed from rectangular parts sits at the plane origin. Unsupported types, or cases
 * where no curve is produced, return null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using FEMur.CrossSections;
using Rhino.Geometry;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// 断面クラス → Rhino Curve（輪郭線）の生成ファクトリ
    /// 
    /// SectionDrawPreviewComponent から使用される。
    /// 断面の局所平面（中心を原点とする）上に輪郭線を構築する。
    /// </summary>
    public static class SectionProfileFactory
    {
        /// <summary>
        /// 断面クラスから輪郭線（局所平面上の Curve）を生成
        /// </summary>
        /// <param name="crossSection">FEMur 断面クラス</param>
        /// <param name="plane">輪郭線を配置する局所平面（原点 = 断面中心）</param>
        /// <returns>輪郭線リスト（サポートされていない断面の場合は null）</returns>
        public static List<Curve> CreateProfileCurves(CrossSection crossSection, Plane plane)
        {
            // Curves are added outer first, then inner, which callers see as list order.
            var results = new List<Curve>();

            switch (crossSection)
            {
                case CrossSection_Box box:
                    {
                        double h = box.H;   // 高さ
                        double b = box.B;   // 幅
                        double t = box.t;   // フランジ厚
                        double r = box.r;   // 角半径

                        // 外側輪郭
                        var outer = CreateRoundedRectangle(plane, b, h, r);
                        if (outer != null) results.Add(outer);

                        // 内側輪郭（フランジ厚と角半径を反映）
                        if (t > 0 && t < Math.Min(b, h) / 2)
                        {
                            // The inner outline exists only when 0 < t < min(B, H)/2, and its
                            // corner radius is reduced by t and clamped at zero. Example: B = 200,
                            // H = 300, t = 12, r = 30 gives an inner 176 × 276 with radius 18.
                            var inner = CreateRoundedRectangle(plane, b - 2 * t, h - 2 * t, Math.Max(0.0, r - t));
                            if (inner != null) results.Add(inner);
                        }
                    }
                    break;

                case CrossSection_Circle circle:
                    {
                        double d = circle.D;       // 外径
                        double t = circle.t;       // 管厚

                        results.Add(new Circle(plane, d / 2).ToNurbsCurve());

                        // Example: D = 100, t = 5 gives an outer radius of 50 and an inner radius
                        // of 45; t = 0 or t ≥ 50 leaves a solid disc.
                        if (t > 0 && t < d / 2)
                        {
                            results.Add(new Circle(plane, (d - 2 * t) / 2).ToNurbsCurve());
                        }
                    }
                    break;

                case CrossSection_H hSection:
                    // Each open shape yields one closed polyline; a null curve is not added, which
                    // can leave the list empty.
                    AddIfNotNull(results, CreateHSectionCurve(hSection, plane));
                    break;

                case CrossSection_T tSection:
                    AddIfNotNull(results, CreateTSectionCurve(tSection, plane));
                    break;

                case CrossSection_C cSection:
                    AddIfNotNull(results, CreateCSectionCurve(cSection, plane));
                    break;

                case CrossSection_L lSection:
                    AddIfNotNull(results, CreateLSectionCurve(lSection, plane));
                    break;

                case CrossSection_CLipped clippedSection:
                    AddIfNotNull(results, CreateCLippedSectionCurve(clippedSection, plane));
                    break;
            }

            // Types not matched above fall through to here with an empty list and return null.
            return results.Count > 0 ? results : null;
        }

        private static void AddIfNotNull(List<Curve> results, Curve curve)
        {
            if (curve != null) results.Add(curve);
        }

        // ========== 各断面タイプの輪郭線生成メソッド ==========

        /// <summary>H形鋼の輪郭線を生成（重心ベース、局所平面原点）</summary>
        private static Curve CreateHSectionCurve(CrossSection_H hSection, Plane plane)
        {
            // The H outline is doubly symmetric, so its centre is already the centroid and no
            // shift is applied.
            double H = hSection.H;
            double B = hSection.B;
            double tw = hSection.t_w;
            double tf = hSection.t_f;

            // I形断面と同じ形状（中心軸周り対称のため重心 = 中心 = 原点）
            var pts = new List<Point3d>
            {
                plane.PointAt(-B / 2,  H / 2),
                plane.PointAt( B / 2,  H / 2),
                plane.PointAt( B / 2,  H / 2 - tf),
                plane.PointAt( tw / 2, H / 2 - tf),
                plane.PointAt( tw / 2, -H / 2 + tf),
                plane.PointAt( B / 2,  -H / 2 + tf),
                plane.PointAt( B / 2,  -H / 2),
                plane.PointAt(-B / 2,  -H / 2),
                plane.PointAt(-B / 2,  -H / 2 + tf),
                plane.PointAt(-tw / 2, -H / 2 + tf),
                plane.PointAt(-tw / 2,  H / 2 - tf),
                plane.PointAt(-B / 2,  H / 2 - tf),
                plane.PointAt(-B / 2,  H / 2)
            };

            // The last point repeats the first, so the polyline is closed.
            var polyline = new Polyline(pts);
            return polyline.ToNurbsCurve();
        }

        /// <summary>T形鋼の輪郭線を生成（重心ベース、局所平面原点）</summary>
        private static Curve CreateTSectionCurve(CrossSection_T tSection, Plane plane)
        {
            double H = tSection.H;
            double B = tSection.B;
            double tw = tSection.t_w;
            double tf = tSection.t_f;

            // 重心y_c
            double webHeight = H - tf;
            double flangeArea = B * tf;
            double flangeCenterY = H - tf / 2;
            double webArea = tw * webHeight;
            double webCenterY = webHeight / 2;
            // The centroid height is measured from the web bottom, with the flange centred at H -
            // tf/2 and the web at webHeight/2. Example: H = 200, B = 150, tw = 8, tf = 12 gives
            // (1800·194 + 1504·94) / 3304 ≈ 148.5.
            double centerOfGravityTopY = (flangeArea * flangeCenterY + webArea * webCenterY) / (flangeArea + webArea);

            // The outline is symmetric in plane x, so only y is shifted, by the centroid height;
            // the web bottom lands at -centerOfGravityTopY.
            var pts = new List<Point3d>
            {
                plane.PointAt(-B / 2,  H - centerOfGravityTopY),
                plane.PointAt( B / 2,  H - centerOfGravityTopY),
                plane.PointAt( B / 2,  webHeight - centerOfGravityTopY),
                plane.PointAt( tw / 2, webHeight - centerOfGravityTopY),
                plane.PointAt( tw / 2, 0.0 - centerOfGravityTopY),
                plane.PointAt(-tw / 2, 0.0 - centerOfGravityTopY),
                plane.PointAt(-tw / 2, webHeight - centerOfGravityTopY),
                plane.PointAt(-B / 2,  webHeight - centerOfGravityTopY),
                plane.PointAt(-B / 2,  H - centerOfGravityTopY)
            };

            var polyline = new Polyline(pts);
            return polyline.ToNurbsCurve();
        }

        /// <summary>C形鋼の輪郭線を生成（重心ベース、局所平面原点）</summary>
        private static Curve CreateCSectionCurve(CrossSection_C cSection, Plane plane)
        {
            double H = cSection.H;
            double B = cSection.B;
            double tw = cSection.t_w;
            double tf = cSection.t_f;

            double webHeight = H - 2 * tf;
            double webArea = tw * webHeight;
            double flangeArea = B * tf;
            // Centroid x is measured from the web's outer face. The web spans H - 2tf at x = tw/2,
            // and each flange is taken at full width B at B/2. Example: H = 200, B = 80, tw = 6,
            // tf = 10 gives (1080·3 + 2·800·40) / 2680 ≈ 25.1.
            double centerOfGravityX = (webArea * (tw / 2) + 2 * flangeArea * (B / 2)) / (webArea + 2 * flangeArea);
            double innerHalfHeight = H / 2 - tf;

            // The C outline is symmetric about plane x, so only x is shifted; the web's outer face
            // sits at -centerOfGravityX.
            var pts = new List<Point3d>
            {
                plane.PointAt(0.0 - centerOfGravityX, H / 2),
                plane.PointAt(B  - centerOfGravityX,  H / 2),
                plane.PointAt(B  - centerOfGravityX,  innerHalfHeight),
                plane.PointAt(tw - centerOfGravityX,  innerHalfHeight),
                plane.PointAt(tw - centerOfGravityX,  -innerHalfHeight),
                plane.PointAt(B  - centerOfGravityX,  -innerHalfHeight),
                plane.PointAt(B  - centerOfGravityX,  -H / 2),
                plane.PointAt(0.0 - centerOfGravityX, -H / 2),
                plane.PointAt(0.0 - centerOfGravityX, H / 2)
            };

            var polyline = new Polyline(pts);
            return polyline.ToNurbsCurve();
        }

        /// <summary>L形鋼の輪郭線を生成（重心ベース、局所平面原点）</summary>
        private static Curve CreateLSectionCurve(CrossSection_L lSection, Plane plane)
        {
            double A = lSection.A_leg;
            double B = lSection.B_leg;
            double t = lSection.t;

            double hArea = A * t;
            double hX = t / 2;
            double hY = A / 2;
            double vArea = B * t;
            double vX = B / 2;
            double vY = t / 2;
            double overlapArea = t * t;
            double overlapX = t / 2;
            double overlapY = t / 2;

            double combinedArea = hArea + vArea - overlapArea;
            // The two legs overlap in a t × t square, which is subtracted once so it is not
            // counted twice. Example: A = B = 100, t = 10 gives combinedArea 1900 and centroid
            // (54500/1900, 54500/1900) ≈ (28.7, 28.7).
            double centerOfGravityX = (hArea * hX + vArea * vX - overlapArea * overlapX) / combinedArea;
            double centerOfGravityY = (hArea * hY + vArea * vY - overlapArea * overlapY) / combinedArea;

            // The outline starts at the outer heel corner, runs along leg B in plane x, up leg A
            // in plane y, and returns to the start.
            var pts = new List<Point3d>
            {
                plane.PointAt(0.0 - centerOfGravityX, 0.0 - centerOfGravityY),
                plane.PointAt(B   - centerOfGravityX, 0.0 - centerOfGravityY),
                plane.PointAt(B   - centerOfGravityX, t   - centerOfGravityY),
                plane.PointAt(t   - centerOfGravityX, t   - centerOfGravityY),
                plane.PointAt(t   - centerOfGravityX, A   - centerOfGravityY),
                plane.PointAt(0.0 - centerOfGravityX, A   - centerOfGravityY),
                plane.PointAt(0.0 - centerOfGravityX, 0.0 - centerOfGravityY)
            };

            var polyline = new Polyline(pts);
            return polyline.ToNurbsCurve();
        }

        /// <summary>リップ溝形鋼の輪郭線を生成（重心ベース、局所平面原点）</summary>
        private static Curve CreateCLippedSectionCurve(CrossSection_CLipped clippedSection, Plane plane)
        {
            double H = clippedSection.H;
            double A = clippedSection.A_flange;
            double B = clippedSection.B_lip;
            double t = clippedSection.t;

            // 重心x_c
            double webArea = t * H;
            double webX = t / 2;
            double flangeArea = (A - t) * t;
            double flangeX = (t + A) / 2;
            double lipArea = t * (B - t);
            double lipX = A - t / 2;
            double totalArea = webArea + 2 * flangeArea + 2 * lipArea;
            // The web runs the full height H at x = t/2, each flange spans t to A, and each lip is
            // t wide and B - t long at x = A - t/2. Example: H = 100, A = 50, B = 20, t = 2 gives
            // 8720 / 464 ≈ 18.8.
            double centerOfGravityX = (webArea * webX + 2 * flangeArea * flangeX + 2 * lipArea * lipX) / totalArea;

            // Lips hang from y = ±H/2 down to ±(H/2 - B) at the flange tips; the outline is
            // symmetric about plane x, so only x is shifted.
            var pts = new List<Point3d>
            {
                plane.PointAt(0.0 - centerOfGravityX, H / 2),
                plane.PointAt(A   - centerOfGravityX, H / 2),
                plane.PointAt(A   - centerOfGravityX, H / 2 - B),
                plane.PointAt(A - t - centerOfGravityX, H / 2 - B),
                plane.PointAt(A - t - centerOfGravityX, H / 2 - t),
                plane.PointAt(t   - centerOfGravityX, H / 2 - t),
                plane.PointAt(t   - centerOfGravityX, -(H / 2 - t)),
                plane.PointAt(A - t - centerOfGravityX, -(H / 2 - t)),
                plane.PointAt(A - t - centerOfGravityX, -(H / 2 - B)),
                plane.PointAt(A   - centerOfGravityX, -(H / 2 - B)),
                plane.PointAt(A   - centerOfGravityX, -H / 2),
                plane.PointAt(0.0 - centerOfGravityX, -H / 2),
                plane.PointAt(0.0 - centerOfGravityX, H / 2)
            };

            var polyline = new Polyline(pts);
            return polyline.ToNurbsCurve();
        }

        /// <summary>
        /// 角半径付き矩形の Curve を生成
        /// </summary>
        private static Curve CreateRoundedRectangle(Plane plane, double width, double height, double radius)
        {
            // With no active Rhino document, a fixed join tolerance of 0.01 is used.
            double tolerance = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;

            // A non-positive radius, or one larger than half the shorter side, falls back to a
            // sharp rectangle. Example: width 100, height 60 and radius 40 gives 80 > 60, so the
            // corners stay square.
            if (radius <= 0 || radius * 2 > Math.Min(width, height))
            {
                var rect = new Rectangle3d(plane, new Interval(-width / 2, width / 2), new Interval(-height / 2, height / 2));
                return rect.ToNurbsCurve();
            }

            // The eight pieces are built in order around the outline, each starting where the
            // previous one ended, so JoinCurves can chain them into one closed curve.
            var curves = new List<Curve>();
            double halfWidth = width / 2;
            double halfHeight = height / 2;

            Point3d pt1, pt2, pt3, center;
            Vector3d startDir;
            Arc arc;

            // 上辺（右から左）
            pt1 = plane.PointAt(halfWidth - radius, halfHeight);
            pt2 = plane.PointAt(-halfWidth + radius, halfHeight);
            curves.Add(new Line(pt1, pt2).ToNurbsCurve());

            // 左上角の円弧
            pt1 = plane.PointAt(-halfWidth + radius, halfHeight);
            center = plane.PointAt(-halfWidth, halfHeight);
            pt3 = plane.PointAt(-halfWidth, halfHeight - radius);
            startDir = center - pt1;
            // Here center is the rectangle corner, used only to give the start tangent along the
            // edge. The arc through pt1 and pt3 with that tangent is the quarter circle of radius
            // r.
            arc = new Arc(pt1, startDir, pt3);
            curves.Add(arc.ToNurbsCurve());

            // 左辺（上から下）
            pt1 = plane.PointAt(-halfWidth, halfHeight - radius);
            pt2 = plane.PointAt(-halfWidth, -halfHeight + radius);
            curves.Add(new Line(pt1, pt2).ToNurbsCurve());

            // 左下角の円弧
            pt1 = plane.PointAt(-halfWidth, -halfHeight + radius);
            center = plane.PointAt(-halfWidth, -halfHeight);
            pt3 = plane.PointAt(-halfWidth + radius, -halfHeight);
            startDir = center - pt1;
            arc = new Arc(pt1, startDir, pt3);
            curves.Add(arc.ToNurbsCurve());

            // 下辺（左から右）
            pt1 = plane.PointAt(-halfWidth + radius, -halfHeight);
            pt2 = plane.PointAt(halfWidth - radius, -halfHeight);
            curves.Add(new Line(pt1, pt2).ToNurbsCurve());

            // 右下角の円弧
            pt1 = plane.PointAt(halfWidth - radius, -halfHeight);
            center = plane.PointAt(halfWidth, -halfHeight);
            pt3 = plane.PointAt(halfWidth, -halfHeight + radius);
            startDir = center - pt1;
            arc = new Arc(pt1, startDir, pt3);
            curves.Add(arc.ToNurbsCurve());

            // 右辺（下から上）
            pt1 = plane.PointAt(halfWidth, -halfHeight + radius);
            pt2 = plane.PointAt(halfWidth, halfHeight - radius);
            curves.Add(new Line(pt1, pt2).ToNurbsCurve());

            // 右上角の円弧
            pt1 = plane.PointAt(halfWidth, halfHeight - radius);
            center = plane.PointAt(halfWidth, halfHeight);
            pt3 = plane.PointAt(halfWidth - radius, halfHeight);
            startDir = center - pt1;
            arc = new Arc(pt1, startDir, pt3);
            curves.Add(arc.ToNurbsCurve());

            // カーブを結合
            Curve[] joinedCurves = Curve.JoinCurves(curves, tolerance);

            // メモリリークを防ぐためにDisposeを呼び出す
            foreach (var curve in curves)
            {
                // Only the joined result is returned, so the separate pieces are disposed once
                // joining has run.
                curve.Dispose();
            }

            // If joining yields several curves, only the first is returned; if none, null is
            // returned and the box case adds nothing.
            if (joinedCurves != null && joinedCurves.Length > 0)
                return joinedCurves[0];

            return null;
        }
    }
}
