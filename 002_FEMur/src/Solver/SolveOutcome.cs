using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Results;

namespace FEMur.Solver
{
    /// <summary>
    /// Immutable analysis result: one <see cref="Result"/> per solved case plus non-fatal solver warnings.
    /// </summary>
    public sealed class SolveOutcome
    {
        private Result _combined;

        /// <summary>Solution results for each solved case (key = caseName).</summary>
        public IReadOnlyDictionary<string, Result> Results { get; }

        /// <summary>Non-fatal warnings observed during the solution.</summary>
        public IReadOnlyList<string> Warnings { get; }

        /// <summary>
        /// Representative result for visualization. If there is exactly one case, that result itself; otherwise the single
        /// non-combination result, or the superposition of all non-combination results.
        /// If no such case exists, the first solved result.
        /// Computed lazily and cached after the first call.
        /// </summary>
        /// <exception cref="InvalidOperationException">There is no solved result ( <see cref="Results"/> is empty).</exception>
        public Result Combined
        {
            get
            {
                if (_combined != null)
                {
                    return _combined;
                }

                if (this.Results.Count == 0)
                {
                    throw new InvalidOperationException("解析結果が空のため重ね合わせできません。");
                }

                if (this.Results.Count == 1)
                {
                    _combined = this.Results.Values.First();
                    return _combined;
                }

                List<Result> nonCombinations = this.Results.Values
                    .Where(r => !r.IsCombinationCase)
                    .ToList();

                if (nonCombinations.Count == 1)
                {
                    _combined = nonCombinations[0];
                }
                else if (nonCombinations.Count == 0)
                {
                    _combined = this.Results.Values.First();
                }
                else
                {
                    _combined = Result.Combine(nonCombinations);
                }

                return _combined;
            }
        }

        internal SolveOutcome(IReadOnlyDictionary<string, Result> results, IReadOnlyList<string> warnings)
        {
            this.Results = results ?? throw new ArgumentNullException(nameof(results));
            Warnings = warnings ?? Array.Empty<string>();
        }
    }
}
