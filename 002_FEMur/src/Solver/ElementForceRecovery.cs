/*
 * Recovers element stresses at one time step by splitting them into a part driven by the
 * displacements and one stored part per time-history load. The constructor resolves the source
 * loads of each TimeHistoryLoad and evaluates their element stresses once, at zero displacement.
 * Compute then evaluates stresses from the given displacements with no loads applied, and adds
 * each stored term scaled by that load's factor at the requested time. Both calls share the same
 * assembler and cache, and the stored lists are matched to the fresh list by index.
 */
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Results;

namespace FEMur.Solver
{
    /// <summary>
    /// 地震入力履歴 <see cref="TimeHistoryLoad"/> 項を分離した要素応力の再算出。
    /// 変位から求める要素力と、各加振項の要素力（ゼロ変位で原典荷重から算出）を分けて持ち、
    /// 時刻ごとの係数を掛けて足し合わせる。
    /// </summary>
    internal sealed class ElementForceRecovery
    {
        private readonly Model _model;
        private readonly LinearStaticSolver _assembler;
        private readonly LinearStaticSolver.ElementSolveCache _cache;
        /// <summary>
        /// Kept empty so that Compute's own evaluation carries no load contribution; loads enter
        /// only through the scaled terms.
        /// </summary>
        private readonly List<Load> _noLoads = new List<Load>();
        private readonly List<(TimeHistoryLoad Load, List<ElementStress> Stress)> _loadTerms
            = new List<(TimeHistoryLoad, List<ElementStress>)>();

        public ElementForceRecovery(Model model, LinearStaticSolver assembler, LinearStaticSolver.ElementSolveCache cache, IEnumerable<Load> caseLoads)
        {
            _model = model;
            _assembler = assembler;
            _cache = cache;

            // Zero displacements over six DOFs per node, so each stored term holds only what its
            // source loads contribute to the element forces.
            var zero = Vector<double>.Build.Dense(model.Nodes.Count * 6);
            foreach (var (txh, sources) in TimeHistoryLoadTerms.ResolveSourceLoads(model, caseLoads))
            {
                _loadTerms.Add((txh, _assembler.CalcElementStresses(_model, zero, sources, _cache)));
            }
        }

        /// <summary>変位から求めた要素力に、<paramref name="time"/> 時刻の各加振項の要素力を係数倍して合成して返す。</summary>
        public List<ElementStress> Compute(double[] legacyDisplacements, double time)
        {
            var stresses = _assembler.CalcElementStresses(
                _model,
                Vector<double>.Build.DenseOfArray(legacyDisplacements),
                _noLoads,
                _cache);

            foreach (var (txh, stress) in _loadTerms)
            {
                double factor = TimeHistoryLoadTerms.FactorAt(txh, time);
                // A zero factor adds nothing, so the loop over elements is skipped.
                if (factor == 0d) continue;
                for (int i = 0; i < stresses.Count; i++)
                {
                    // Adds in place into the list just built by Compute, so the stored terms are
                    // left unchanged for later time steps.
                    stresses[i].AddScaled(stress[i], factor);
                }
            }

            return stresses;
        }
    }
}
