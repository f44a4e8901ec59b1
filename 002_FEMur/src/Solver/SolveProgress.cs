/*
 * Combines an optional progress sink with a cancellation token for the solver. Every report first
 * checks for cancellation, then forwards a fraction that is clamped to [0, 1] and never decreases.
 * ReportStage maps a stage-local fraction into start to start+span. ReportAsymptotic does the same
 * for iteration counts that have no known end. Complete reports 1.
 */
using System;
using System.Threading;

namespace FEMur.Solver
{
    /// <summary>
    /// 解析の進捗共有ヘルパー。<see cref="IProgress{T}"/> に通知し、途中で <see cref="CancellationToken"/> が
    /// キャンセル要求されていたら <see cref="OperationCanceledException"/> を投げる。
    /// </summary>
    internal sealed class SolveProgress
    {
        private readonly IProgress<double> _sink;
        private readonly CancellationToken _token;
        /// <summary>
        /// Highest fraction reported so far; later values below it are not stored.
        /// </summary>
        private double _last;

        public SolveProgress(IProgress<double> sink, CancellationToken token)
        {
            _sink = sink;
            _token = token;
            _last = 0d;
        }

        /// <summary>現在までの解析全体に対する進捗（0.0～1.0）。</summary>
        public double Current => _last;

        /// <summary>
        /// 進捗を報告し、キャンセル要求があれば <see cref="OperationCanceledException"/> を投げる。
        /// 単調増加（last より小さい値は無視、値は必ず有効範囲に正規化して飲み込む）。
        /// </summary>
        public void Report(double value)
        {
            // Checked before the NaN test, so even an ignored value can raise cancellation.
            _token.ThrowIfCancellationRequested();

            if (double.IsNaN(value)) return;

            // クランプ→単調増加→通知の順で1本化し、範囲外値を後続通知に波及させない。
            double clamped = value < 0d ? 0d : value > 1d ? 1d : value;
            // A lower value leaves _last unchanged, and the previous maximum is sent again.
            if (clamped > _last) _last = clamped;
            _sink?.Report(_last);
        }

        /// <summary>
        /// 段階内の進捗（0.0〜1.0）を、解析全体の進捗に写像して報告する。
        /// </summary>
        public void ReportStage(double start, double span, double fraction)
        {
            double local = fraction < 0d ? 0d : fraction > 1d ? 1d : fraction;
            Report(start + span * local);
        }

        /// <summary>
        /// 反復回数が未知の反復法の進捗報告。漸近線 1 - 2^(-k/3) で、どれだけ反復しても区間の終端には届かないようにする。
        /// </summary>
        public void ReportAsymptotic(double start, double span, int iteration)
        {
            if (iteration < 0) iteration = 0;
            // For example, iteration 3 gives 0.5 and iteration 6 gives 0.75; the value stays below
            // 1, so the stage end is not reported.
            double estimated = 1d - Math.Pow(2d, -iteration / 3d);
            Report(start + span * estimated);
        }

        /// <summary>キャンセル要求を確認し、進捗には触れない。</summary>
        public void ThrowIfCancelled() => _token.ThrowIfCancellationRequested();

        /// <summary>正常完了時に最終値（100%）を報告する。</summary>
        public void Complete() => Report(1d);
    }
}
