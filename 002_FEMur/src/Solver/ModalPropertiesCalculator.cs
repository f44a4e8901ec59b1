/*
 * Scales each mode shape to unit modal mass and derives participation factors and effective masses
 * in X, Y and Z. Masses are lumped, with one value per node and DOF, so the modal mass is a plain
 * weighted sum of squares with no coupling terms. Restrained DOFs are excluded everywhere: from
 * the modal mass, from the participation sums and from the directional total mass. The normalized
 * shape of each mode feeds the participation factor Γ = Σ m·φ. Its square is the effective mass,
 * which is then divided by the directional total. Results are packed into a ModalProperties in the
 * input mode order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Geometry;

namespace FEMur.Solver
{
    /// <summary>
    /// Computes modal participation factors, direction-wise effective masses, and effective-mass ratios from mode shapes.
    /// </summary>
    internal static class ModalPropertiesCalculator
    {
        /// <summary>
        /// Extended 6-DOF per node layout (UX,UY,UZ,RX,RY,RZ) used for the mode shapes and nodal mass columns.
        /// </summary>
        private const int Dof = 6;

        /// <summary>
        /// Only UX, UY and UZ get participation factors; the rotational masses still enter the
        /// modal mass used for normalization.
        /// </summary>
        private const int TranslationDirections = 3;

        /// <param name="nodalMassKgByDof">Per-direction nodal mass [X][NodeIndex]; columns 0..5 = UX,UY,UZ,RX,RY,RZ.</param>
        /// <param name="unrestrained">Per-direction unrestrained flag [X][NodeIndex]. Effective masses are restricted to unrestrained DOFs.</param>
        /// <param name="modeShapes">Modes as UX,UY,UZ,RX,RY,RZ per node (length nodeCount*6).</param>
        internal static ModalProperties Compute(double[][] nodalMassKgByDof, bool[][] unrestrained, IReadOnlyList<IReadOnlyList<double>> modeShapes)
        {
            if (nodalMassKgByDof == null)
            {
                throw new ArgumentNullException(nameof(nodalMassKgByDof));
            }

            if (unrestrained == null)
            {
                throw new ArgumentNullException(nameof(unrestrained));
            }

            if (modeShapes == null)
            {
                throw new ArgumentNullException(nameof(modeShapes));
            }

            // The node count comes from the first mass column, and the other columns and flag
            // arrays are indexed with it. An empty outer array throws here.
            int nodeCount = nodalMassKgByDof[0].Length;

            // Total translational mass per direction over unrestrained DOFs (consistency reference).
            double[] directionMass = new double[TranslationDirections];
            // The directional total mass is the reference for the ratios. For example,
            // unrestrained X masses of 5 and 7 kg give 12 kg.
            for (int dof = 0; dof < TranslationDirections; dof++)
            {
                for (int i = 0; i < nodeCount; i++)
                {
                    if (unrestrained[dof][i])
                    {
                        directionMass[dof] += nodalMassKgByDof[dof][i];
                    }
                }
            }

            var normalizedModes = new List<IReadOnlyList<double>>(modeShapes.Count);
            var participation = new List<Vector3>(modeShapes.Count);
            var effectiveMass = new List<Vector3>(modeShapes.Count);
            var effectiveMassRatio = new List<Vector3>(modeShapes.Count);

            foreach (IReadOnlyList<double> rawPhi in modeShapes)
            {
                double modalMass = 0d;
                for (int node = 0; node < nodeCount; node++)
                {
                    for (int dof = 0; dof < Dof; dof++)
                    {
                        int index = node * Dof + dof;
                        // A shape shorter than nodeCount*6 stops here, so its missing entries
                        // contribute nothing, as if they were zero.
                        if (index >= rawPhi.Count)
                        {
                            break;
                        }

                        if (unrestrained[dof][node])
                        {
                            modalMass += nodalMassKgByDof[dof][node] * rawPhi[index] * rawPhi[index];
                        }
                    }
                }

                // Scales the shape to unit modal mass. For example, a modal mass of 4 gives a
                // scale of 0.5. A shape with no mass on unrestrained DOFs gets a scale of 0, so
                // its phi, participation and effective mass are all zero.
                double massScale = modalMass > 0d ? 1d / Math.Sqrt(modalMass) : 0d;
                double[] phi = new double[nodeCount * Dof];
                // Entries beyond nodeCount*6 are dropped, and missing ones stay zero, so every
                // normalized shape has exactly nodeCount*6 entries.
                int length = Math.Min(phi.Length, rawPhi.Count);
                for (int index = 0; index < length; index++)
                {
                    phi[index] = rawPhi[index] * massScale;
                }

                var participationVector = new double[TranslationDirections];
                for (int dof = 0; dof < TranslationDirections; dof++)
                {
                    for (int node = 0; node < nodeCount; node++)
                    {
                        if (unrestrained[dof][node])
                        {
                            // Uses the normalized phi, so Γ is in units of the square root of
                            // mass.
                            participationVector[dof] += nodalMassKgByDof[dof][node] * phi[node * Dof + dof];
                        }
                    }
                }

                var effectiveMasses = new double[TranslationDirections];
                var ratios = new double[TranslationDirections];
                for (int dof = 0; dof < TranslationDirections; dof++)
                {
                    // For example, Γx = 3 gives an effective mass of 9 kg, and with a 12 kg X
                    // total the ratio is 0.75.
                    effectiveMasses[dof] = participationVector[dof] * participationVector[dof];
                    ratios[dof] = directionMass[dof] > 0d ? effectiveMasses[dof] / directionMass[dof] : 0d;
                }

                normalizedModes.Add(phi);
                participation.Add(new Vector3(participationVector[0], participationVector[1], participationVector[2]));
                effectiveMass.Add(new Vector3(effectiveMasses[0], effectiveMasses[1], effectiveMasses[2]));
                effectiveMassRatio.Add(new Vector3(ratios[0], ratios[1], ratios[2]));
            }

            return new ModalProperties(
                normalizedModes,
                participation,
                effectiveMass,
                effectiveMassRatio,
                new Vector3(directionMass[0], directionMass[1], directionMass[2]));
        }
    }
}
