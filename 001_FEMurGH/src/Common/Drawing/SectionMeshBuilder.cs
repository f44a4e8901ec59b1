/*
 * Sweeps one or more section outlines along a row of frame points and colours each cross-section
 * ring by a per-point value, giving a colour-graded tube mesh. Each curve is sampled and expressed
 * as 2D coordinates about profileOrigin in the ey/ez basis. Those coordinates are copied to every
 * frame point, and adjacent rings are joined with quads that wrap around. Each curve gets its own
 * vertex block, so a hollow section yields separate outer and inner skins. Null is returned when
 * no vertex could be made.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;



namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// 断面の中心折線 × 断面輪郭線から、断面カラー付きメッシュを構築する共通ビルダー
    /// 
    /// SectionDrawPreviewComponent と BeamAnalysis コンポーネントの双方から呼び出される。
    /// 本ビルダーは断面量に関する知識を一切持たず、色マッピングは呼び出し側のクロージャで受け取る。
    /// </summary>
    public static class SectionMeshBuilder
    {
        /// <summary>
        /// 中心折線と断面輪郭線から断面カラー付きメッシュを構築
        /// </summary>
        /// <param name="profileCurves">断面輪郭線（フェイスに登録する）</param>
        /// <param name="profileOrigin">輪郭線の重心（ローカル座標原点、変更しないこと）</param>
        /// <param name="framePoints">中心折線の各点</param>
        /// <param name="normValues">各位置の色用値（0.0-1.0、framePoints と同数）</param>
        /// <param name="ey">断面局所の y 軸方向ベクトル</param>
        /// <param name="ez">断面局所の z 軸方向ベクトル</param>
        /// <param name="colorMap">値→色のマッピング関数（正規化済みの値 0.0-1.0 を入力に受ける）</param>
        /// <param name="profileSamples">NurbsCurve を離散化する分割数</param>
        public static Mesh BuildContouredMesh(
            IReadOnlyList<Curve> profileCurves,
            Point3d profileOrigin,
            IReadOnlyList<Point3d> framePoints,
            IReadOnlyList<double> normValues,
            Vector3d ey,
            Vector3d ez,
            Func<double, Color> colorMap,
            int profileSamples)
        {
            // At least one profile curve and two frame points with values are needed; anything
            // less returns null rather than an empty mesh.
            if (profileCurves == null || profileCurves.Count == 0)
                return null;
            if (framePoints == null || normValues == null || framePoints.Count < 2)
                return null;

            // Only the shorter of the two lists is used; for example, 5 points with 4 values build
            // 4 rings.
            int contourCount = Math.Min(framePoints.Count, normValues.Count);
            if (contourCount < 2)
                return null;

            var mesh = new Mesh();

            foreach (var curve in profileCurves)
            {
                if (curve == null) continue;

                // 等パラメータ分割でサンプル点を取得（NurbsCurve を離散化）
                double[] divisionParams = curve.DivideByCount(profileSamples, true);
                // Fewer than three samples cannot enclose an area, so such curves are skipped
                // without affecting the others.
                if (divisionParams == null || divisionParams.Length < 3) continue;

                // 重複端点の除去（閉曲線で始点と終点が一致する場合を回避）
                int pointCount = divisionParams.Length;
                Point3d firstPt = curve.PointAt(divisionParams[0]);
                Point3d lastPt = curve.PointAt(divisionParams[^1]);
                // DivideByCount with ends included returns profileSamples + 1 parameters. On a
                // closed curve the last point repeats the first, so 32 divisions give 33
                // parameters and 32 distinct points.
                if (firstPt.DistanceTo(lastPt) < 1e-9)
                {
                    pointCount--;
                }
                // The same three-point minimum applies after the duplicate end is removed.
                if (pointCount < 3) continue;

                // 重心原点からの局所2D座標（y, z）を記録
                var local2D = new double[pointCount, 2];
                for (int j = 0; j < pointCount; j++)
                {
                    // The dot products below give true in-plane coordinates only when ey and ez
                    // are perpendicular unit vectors, and the same vectors rebuild each point
                    // later.
                    var diff = curve.PointAt(divisionParams[j]) - profileOrigin;
                    local2D[j, 0] = diff * ey;
                    local2D[j, 1] = diff * ez;
                }

                // 各位置での輪郭頂点を生成
                int baseIdx = mesh.Vertices.Count;
                // Ring i occupies vertices baseIdx + i*pointCount through baseIdx +
                // (i+1)*pointCount - 1; the face indices below depend on this layout.
                for (int i = 0; i < contourCount; i++)
                {
                    // One colour is computed per ring, so colour changes only along the frame, not
                    // around the outline.
                    var col = colorMap(normValues[i]);
                    for (int j = 0; j < pointCount; j++)
                    {
                        // Each ring is only translated to its frame point and keeps the ey/ez
                        // orientation; it is not turned to follow bends in the frame polyline.
                        Point3d pt = framePoints[i]
                            + local2D[j, 0] * ey
                            + local2D[j, 1] * ez;
                        mesh.Vertices.Add(pt);
                        mesh.VertexColors.Add(col);
                    }
                }

                // 輪郭を閉じた四角形面でステッチ
                for (int i = 0; i < contourCount - 1; i++)
                {
                    // Example: with pointCount 32 and baseIdx 0, the pair i = 1 joins ring a = 32
                    // to ring b = 64.
                    int a = baseIdx + i * pointCount;
                    int b = a + pointCount;
                    for (int j = 0; j < pointCount; j++)
                    {
                        // jNext wraps the last sample back to the first, closing the tube; with 32
                        // points, j = 31 gives jNext = 0.
                        int jNext = (j + 1) % pointCount;
                        mesh.Faces.AddFace(a + j, a + jNext, b + jNext, b + j);
                    }
                }
            }

            // Every curve was skipped, so there is nothing to return.
            if (mesh.Vertices.Count == 0)
                return null;

            mesh.Normals.ComputeNormals();
            // Normals are computed before Compact.
            mesh.Compact();

            return mesh;
        }
    }
}
