using System.Drawing;
using Rhino.Geometry;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// 断面力極大位置に描く円弧矢印の記述子
    /// ドメイン非依存。SectionBendArrowPreviewComponent と BeamAnalysis 表示経路が
    /// 同じ記述子を共有する
    /// </summary>
    public class MomentArrowGeometry
    {
        /// <summary>円弧中心点</summary>
        public Point3d Center { get; set; }

        /// <summary>回転軸（My → 立面回転=鉛直 Y 軸 / Mz → 平面回転=水平 Z 軸）</summary>
        public Vector3d Axis { get; set; }

        /// <summary>円弧半径</summary>
        public double Radius { get; set; }

        /// <summary>モーメント値（N·mm、符号付き）</summary>
        public double Magnitude { get; set; }

        /// <summary>
        /// 軸反転等を反映した最終的な回転方向
        /// CW（軸正方向視で時計回り）/ CCW（反時計回り）
        /// </summary>
        public bool Clockwise { get; set; }

        /// <summary>正規化断面力値（0.0〜1.0）から導かれた色</summary>
        public Color Color { get; set; }

        /// <summary>
        /// テキストラベル（例: "max Mz 35899.91"）。
        /// 空文字列や null はラベルを描かないことを意味する
        /// </summary>
        public string Label { get; set; }
    }
}
