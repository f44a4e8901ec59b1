/*
 * Immutable per-mode results of ModalPropertiesCalculator.Compute, with each list indexed by mode
 * in the order the shapes were given. The constructor stores the references it receives.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using FEMur.Geometry;

namespace FEMur.Solver
{
    /// <summary>
    /// Modal participation / effective mass derived from the solved modes.
    /// </summary>
    internal sealed class ModalProperties
    {
        public IReadOnlyList<IReadOnlyList<double>> MassNormalizedModeShapes { get; }
        public IReadOnlyList<Vector3> ParticipationFactors { get; }
        public IReadOnlyList<Vector3> EffectiveMasses { get; }
        public IReadOnlyList<Vector3> EffectiveMassRatios { get; }
        /// <summary>
        /// Total unrestrained translational mass per direction, used as the denominator of
        /// EffectiveMassRatios; a zero component gives zero ratios in that direction.
        /// </summary>
        public Vector3 UnrestrainedTotalMass { get; }

        public ModalProperties(
            IReadOnlyList<IReadOnlyList<double>> massNormalizedModeShapes,
            IReadOnlyList<Vector3> participationFactors,
            IReadOnlyList<Vector3> effectiveMasses,
            IReadOnlyList<Vector3> effectiveMassRatios,
            Vector3 unrestrainedTotalMass)
        {
            MassNormalizedModeShapes = massNormalizedModeShapes;
            ParticipationFactors = participationFactors;
            EffectiveMasses = effectiveMasses;
            EffectiveMassRatios = effectiveMassRatios;
            UnrestrainedTotalMass = unrestrainedTotalMass;
        }
    }
}
