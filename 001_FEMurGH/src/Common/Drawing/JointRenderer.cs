/*
 * Turns joint definitions on line elements into display records, one per joint, and draws them in
 * a Rhino display pipeline. GenerateJointVisuals looks up elements and nodes by Id and places two
 * symbol points just inside the element ends. It picks the three rotation axes and lets
 * AnalyzeJointEnd mark each released rotation at each end as a pin or a spring, using the joint's
 * fixity flags and rotational stiffness. Only records with at least one symbol are returned.
 * DrawJointVisuals later reads those flags and draws a circle for each pin and a spiral polyline
 * for each spring, sized by the caller's scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Elements;
using FEMur.Joints;
using FEMur.Nodes;
using Rhino.Display;
using Rhino.Geometry;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// 接続条件を描画するためのユーティリティクラス
    /// 接続条件の視覚化に必要な要素位置と記号情報を提供
    /// </summary>
    public class JointRenderer
    {
        // 接続条件記号の描画用定数
        private static readonly Color PinColor = Color.Black;
        /// <summary>
        /// Pin and spring symbols share one colour; the draw calls below pass it with a line width
        /// of 5.
        /// </summary>
        private static readonly Color SpringColor = Color.Black;
        /// <summary>
        /// These base sizes are multiplied by the scale argument of DrawJointVisuals, so with scale
        /// 1.0 a pin circle has radius 8.0 and a spring symbol is sized 16.0.
        /// </summary>
        private const double DefaultPinRadius = 8.0;
        private const double DefaultSpringSize = 16.0;
        /// <summary>
        /// Example: for an element 2000 long the symbol points sit 100 in from each end node.
        /// </summary>
        private const double DefaultOffsetRatio = 0.05; // 接続条件点の位置オフセット（要素長さの5%）

        /// <summary>
        /// 接続条件情報を視覚化用に構造化する
        /// FEMur.Joints.Jointクラスの直接利用
        /// 接続条件位置の座標のみ計算（記号タイプはFEMur.Joints.Jointから直接取得）
        /// </summary>
        public static List<JointVisual> GenerateJointVisuals(
            List<Joint> joints,
            List<ElementBase> elements,
            List<Node> nodes)
        {
            // The returned list is never null; it is empty when there are no joints or no joint
            // needs a symbol.
            var result = new List<JointVisual>();

            // elements and nodes are enumerated below without a null check, so callers must pass
            // both lists even when they are empty.
            if (joints == null || joints.Count == 0) return result;

            // ノードとエレメントの辞書作成（効率化のため）
            var elementDict = new Dictionary<int, ElementBase>();
            foreach (var element in elements)
            {
                // If two elements share an Id, the later one overwrites the earlier, so the last
                // element in the list wins.
                elementDict[element.Id] = element;
            }

            // Node lookup follows the same rule: a duplicated Id keeps the last node.
            var nodeDict = new Dictionary<int, Node>();
            foreach (var node in nodes)
            {
                nodeDict[node.Id] = node;
            }

            // 各接続条件に対して
            foreach (var joint in joints)
            {
                // A null joint, a negative ElementId or an Id with no matching element skips the
                // joint silently. A joint on a non-line element, or on one with fewer than two
                // node Ids or an unknown node, is skipped by the checks that follow.
                if (joint == null || joint.ElementId < 0 || !elementDict.TryGetValue(joint.ElementId, out var element))
                    continue;

                // LineElementのみ受け付ける
                if (!(element is LineElement lineElement) || lineElement.NodeIds == null || lineElement.NodeIds.Count < 2)
                    continue;

                // 要素の両端ノードを取得
                if (!nodeDict.TryGetValue(lineElement.NodeIds[0], out Node startNode) ||
                    !nodeDict.TryGetValue(lineElement.NodeIds[1], out Node endNode))
                    continue;

                // 要素の始点と終点を取得（部材軸=LocalAxisX方向）
                Point3d startPoint = new Point3d(startNode.Position.X, startNode.Position.Y, startNode.Position.Z);
                // Only the first two node Ids are used, so a line element with more nodes is drawn
                // between its first two.
                Point3d endPoint = new Point3d(endNode.Position.X, endNode.Position.Y, endNode.Position.Z);

                // 要素の方向ベクトル（正規化）- LocalAxisXが部材軸
                Vector3d elementAxis = endPoint - startPoint;
                // The length is read before Unitize, which normalises the vector in place; the
                // length drives the inset distance.
                double elementLength = elementAxis.Length;
                // When both nodes coincide the length is zero, so the inset is zero and both
                // symbol points fall on the node.
                elementAxis.Unitize();

                // 要素長さに基づいてオフセットを設定（記号があまり長くならないように）
                double offsetDistance = elementLength * DefaultOffsetRatio;

                // 要素端部から内側にオフセットした接続条件位置を計算
                Point3d jointStartPos = startPoint + elementAxis * offsetDistance;
                // Example: start (0,0,0), end (1000,0,0) gives length 1000, inset 50, and symbol
                // points (50,0,0) and (950,0,0).
                Point3d jointEndPos = endPoint - elementAxis * offsetDistance;

                // RX軸: 部材軸方向（LocalAxisX）
                var axisX = GetLocalAxis(lineElement.LocalAxisX) ?? elementAxis;
                // RY軸: 鉛直軸方向（LocalAxisY）
                var axisY = GetLocalAxis(lineElement.LocalAxisY) ?? Vector3d.YAxis;
                // RZ軸: 橋軸直交方向（LocalAxisZ）
                var axisZ = GetLocalAxis(lineElement.LocalAxisZ) ?? Vector3d.ZAxis;

                // Both ends get the same three axes. An axis whose list is null or holds fewer
                // than three values falls back: X to the node-to-node direction, Y to world Y, Z
                // to world Z.
                var visual = new JointVisual
                {
                    ElementId = joint.ElementId,
                    StartPosition = jointStartPos,
                    EndPosition = jointEndPos,
                    StartSpringAxisRX = axisX,
                    StartSpringAxisRY = axisY,
                    StartSpringAxisRZ = axisZ,
                    EndSpringAxisRX = axisX,
                    EndSpringAxisRY = axisY,
                    EndSpringAxisRZ = axisZ
                };

                // 始点側の接続条件を解析（FEMur.Joints.Jointから直接判定）
                AnalyzeJointEnd(joint, true, visual);
                // 終点側の接続条件を解析（FEMur.Joints.Jointから直接判定）
                AnalyzeJointEnd(joint, false, visual);

                // 記号が必要かチェック
                bool hasAnySymbol = visual.StartHasPinRX || visual.StartHasPinRY || visual.StartHasPinRZ ||
                                  visual.StartHasSpringRX || visual.StartHasSpringRY || visual.StartHasSpringRZ ||
                                  visual.EndHasPinRX || visual.EndHasPinRY || visual.EndHasPinRZ ||
                                  visual.EndHasSpringRX || visual.EndHasSpringRY || visual.EndHasSpringRZ;

                // A joint whose six rotational DOFs are all fixed sets no flag and is dropped
                // here, so the result can be shorter than the joint list.
                if (hasAnySymbol)
                {
                    result.Add(visual);
                }
            }

            // Record order follows the joint list order of the surviving joints.
            return result;
        }

        /// <summary>
        /// ローカル軸リストから Vector3d を生成（不正な場合は null）
        /// </summary>
        private static Vector3d? GetLocalAxis(IReadOnlyList<double> axis)
        {
            // A list longer than three values contributes only its first three components.
            if (axis == null || axis.Count < 3) return null;
            return new Vector3d(axis[0], axis[1], axis[2]);
        }

        /// <summary>
        /// 接続条件の片端を解析する（FEMur.Joints.Jointから直接判定）
        /// </summary>
        private static void AnalyzeJointEnd(Joint joint, bool isStart, JointVisual visual)
        {
            // IsFixed is read as twelve DOFs, six per end, with rotations at positions 3 to 5 of
            // each block. For example, the end-side Ry uses index 6 + 4 = 10.
            int offset = isStart ? 0 : 6; // 終点は6-11が回転DOF

            // 回転DOFのインデックス：
            // Start: 3=Rx, 4=Ry, 5=Rz
            // End: 9=Rx, 10=Ry, 11=Rz
            bool rxFixed = joint.IsFixed[offset + 3]; // Rx
            bool ryFixed = joint.IsFixed[offset + 4]; // Ry
            bool rzFixed = joint.IsFixed[offset + 5]; // Rz

            // 剛性値を取得
            double rxStiffness = isStart ? joint.StartRotationalStiffness[0] : joint.EndRotationalStiffness[0];
            // Stiffness arrays hold three values per end, indexed 0, 1 and 2 for Rx, Ry and Rz.
            double ryStiffness = isStart ? joint.StartRotationalStiffness[1] : joint.EndRotationalStiffness[1];
            double rzStiffness = isStart ? joint.StartRotationalStiffness[2] : joint.EndRotationalStiffness[2];

            // 始点側の場合
            if (isStart)
            {
                // A released rotation shows as a spring only when its stiffness is strictly
                // positive; zero or negative stiffness shows as a pin. So for each axis exactly
                // one of the two flags is set when the axis is released, and neither when it is
                // fixed.
                if (!rxFixed) // 固定でない = 接続条件がある
                {
                    if (rxStiffness > 0) visual.StartHasSpringRX = true;
                    else visual.StartHasPinRX = true;
                }
                if (!ryFixed) // 固定でない = 接続条件がある
                {
                    if (ryStiffness > 0) visual.StartHasSpringRY = true;
                    else visual.StartHasPinRY = true;
                }
                if (!rzFixed) // 固定でない = 接続条件がある
                {
                    if (rzStiffness > 0) visual.StartHasSpringRZ = true;
                    else visual.StartHasPinRZ = true;
                }
            }
            else
            {
                // 終点側の場合
                if (!rxFixed) // 固定でない = 接続条件がある
                {
                    // The end side follows the same spring-or-pin rule, writing to the End flags.
                    // Flags are only ever set to true here and never cleared.
                    if (rxStiffness > 0) visual.EndHasSpringRX = true;
                    else visual.EndHasPinRX = true;
                }
                if (!ryFixed) // 固定でない = 接続条件がある
                {
                    if (ryStiffness > 0) visual.EndHasSpringRY = true;
                    else visual.EndHasPinRY = true;
                }
                if (!rzFixed) // 固定でない = 接続条件がある
                {
                    if (rzStiffness > 0) visual.EndHasSpringRZ = true;
                    else visual.EndHasPinRZ = true;
                }
            }
        }

        /// <summary>
        /// 接続条件視覚化情報
        /// </summary>
        public class JointVisual
        {
            /// <summary>
            /// Several joints on the same element each produce their own record with the same
            /// ElementId.
            /// </summary>
            public int ElementId { get; set; }
            /// <summary>
            /// StartPosition and EndPosition are the inset symbol points, not the node positions.
            /// </summary>
            public Point3d StartPosition { get; set; }

            /// <summary>RX軸方向（部材軸=LocalAxisX）</summary>
            public Vector3d StartSpringAxisRX { get; set; }
            /// <summary>RY軸方向（鉛直軸=LocalAxisY）</summary>
            public Vector3d StartSpringAxisRY { get; set; }
            /// <summary>RZ軸方向（橋軸直交=LocalAxisZ）</summary>
            public Vector3d StartSpringAxisRZ { get; set; }

            // 始点回転DOF別記号情報
            public bool StartHasPinRX { get; set; }
            /// <summary>
            /// After AnalyzeJointEnd, the pin and spring flags for one axis are never both true.
            /// </summary>
            public bool StartHasPinRY { get; set; }
            public bool StartHasPinRZ { get; set; }
            public bool StartHasSpringRX { get; set; }
            public bool StartHasSpringRY { get; set; }
            public bool StartHasSpringRZ { get; set; }

            public Point3d EndPosition { get; set; }

            /// <summary>RX軸方向</summary>
            public Vector3d EndSpringAxisRX { get; set; }
            /// <summary>RY軸方向</summary>
            public Vector3d EndSpringAxisRY { get; set; }
            /// <summary>RZ軸方向</summary>
            public Vector3d EndSpringAxisRZ { get; set; }

            // 終点回転DOF別記号情報
            public bool EndHasPinRX { get; set; }
            public bool EndHasPinRY { get; set; }
            public bool EndHasPinRZ { get; set; }
            public bool EndHasSpringRX { get; set; }
            public bool EndHasSpringRY { get; set; }
            public bool EndHasSpringRZ { get; set; }
        }

        /// <summary>
        /// 接続条件を描画する（各軸方向独立）
        /// </summary>
        public static void DrawJointVisuals(DisplayPipeline display, List<JointVisual> visuals, double scale = 1.0, bool showPin = true, bool showSpring = true)
        {
            // A null or empty list draws nothing.
            if (visuals == null || visuals.Count == 0)
                return;

            // Example: scale 2.0 gives a pin radius of 16 and a spring size of 32.
            double currentPinRadius = DefaultPinRadius * scale;
            double currentSpringSize = DefaultSpringSize * scale;

            // Every flag is checked on its own, so one point can carry up to three symbols, one
            // per axis. showPin and showSpring switch whole kinds of symbol off.
            foreach (var visual in visuals)
            {
                // Start側の各軸記号描画
                if (showPin && visual.StartHasPinRX)
                    DrawPinSymbol(display, visual.StartPosition, visual.StartSpringAxisRX, currentPinRadius);
                if (showPin && visual.StartHasPinRY)
                    DrawPinSymbol(display, visual.StartPosition, visual.StartSpringAxisRY, currentPinRadius);
                if (showPin && visual.StartHasPinRZ)
                    DrawPinSymbol(display, visual.StartPosition, visual.StartSpringAxisRZ, currentPinRadius);

                if (showSpring && visual.StartHasSpringRX)
                    DrawSpringSymbol(display, visual.StartPosition, visual.StartSpringAxisRX, currentSpringSize);
                if (showSpring && visual.StartHasSpringRY)
                    DrawSpringSymbol(display, visual.StartPosition, visual.StartSpringAxisRY, currentSpringSize);
                if (showSpring && visual.StartHasSpringRZ)
                    DrawSpringSymbol(display, visual.StartPosition, visual.StartSpringAxisRZ, currentSpringSize);

                // End側の各軸記号描画
                if (showPin && visual.EndHasPinRX)
                    DrawPinSymbol(display, visual.EndPosition, visual.EndSpringAxisRX, currentPinRadius);
                if (showPin && visual.EndHasPinRY)
                    DrawPinSymbol(display, visual.EndPosition, visual.EndSpringAxisRY, currentPinRadius);
                if (showPin && visual.EndHasPinRZ)
                    DrawPinSymbol(display, visual.EndPosition, visual.EndSpringAxisRZ, currentPinRadius);

                if (showSpring && visual.EndHasSpringRX)
                    DrawSpringSymbol(display, visual.EndPosition, visual.EndSpringAxisRX, currentSpringSize);
                if (showSpring && visual.EndHasSpringRY)
                    DrawSpringSymbol(display, visual.EndPosition, visual.EndSpringAxisRY, currentSpringSize);
                if (showSpring && visual.EndHasSpringRZ)
                    DrawSpringSymbol(display, visual.EndPosition, visual.EndSpringAxisRZ, currentSpringSize);
            }
        }

        /// <summary>
        /// ピン結合記号（円形）を描画
        /// </summary>
        private static void DrawPinSymbol(DisplayPipeline display, Point3d position, Vector3d normal, double radius)
        {
            // The axis becomes the plane normal, so the circle lies perpendicular to it; a pin
            // about RX rings the member axis.
            Plane plane = new Plane(position, normal);
            Circle circle = new Circle(plane, radius);

            // 円を描画（線幅5）
            display.DrawCircle(circle, PinColor, 5);
        }

        /// <summary>
        /// バネ条件記号（回転バネ記号）を描画
        /// </summary>
        private static void DrawSpringSymbol(DisplayPipeline display, Point3d position, Vector3d axis, double size)
        {
            // 回転バネ専用の記号を生成
            Polyline spiral = SpiralGeometry.CreateRotationalSpringSymbol(position, axis, size);

            // ポリラインを描画（線幅5）
            display.DrawPolyline(spiral, SpringColor, 5);
        }
    }
}
