/*
 * Splits a shell face's area among its corner nodes. CalcShapeFunctionWeights gives each node a
 * fraction, and the fractions sum to 1. CalcTributaryAreas multiplies those fractions by the
 * frame's true area, so the node areas add up to the possibly warped face area rather than the
 * projected one.
 */
using System;

namespace FEMur.Elements.Shell
{
    /// <summary>
    /// Computes per-node tributary areas for shell face elements.
    /// Uses isoparametric shape-function integration — the standard FEA approach:
    /// each Gauss point carries the shape-function values; integrating |J| * N_i
    /// gives the tributary area for node i. Exact for flat elements.
    /// </summary>
    internal static class ShellTributaryArea
    {
        internal static double[] CalcShapeFunctionWeights(ShellLocalFrame frame)
        {
            if (frame == null) throw new ArgumentNullException(nameof(frame));

            int n = frame.NodeCount;
            double[] weights = new double[n];

            if (n == 3)
            {
                // A flat linear triangle integrates each shape function to a third of its area, so
                // no quadrature is needed.
                for (int i = 0; i < n; i++) weights[i] = 1.0 / 3.0;
                return weights;
            }

            double[] nShape = new double[4], dNdXi = new double[4], dNdEta = new double[4];
            // Each of the four 2×2 Gauss points has weight 1, so no weight factor appears in the
            // sum.
            for (int gp = 0; gp < 4; gp++)
            {
                MitcQuad4.Shape(MitcQuad4.GaussXi[gp], MitcQuad4.GaussEta[gp], nShape, dNdXi, dNdEta);
                MitcQuad4.Jacobian(
                    frame.LocalX, frame.LocalY,
                    dNdXi, dNdEta,
                    out double j11, out double j12, out double j21, out double j22,
                    out double det);

                // The negated comparison also rejects a NaN determinant.
                if (!(det > 0)) throw new InvalidOperationException("Shell face is inverted or excessively distorted (non-positive Jacobian).");

                for (int i = 0; i < 4; i++)
                    weights[i] += nShape[i] * det;
            }

            double total = 0.0;
            for (int i = 0; i < 4; i++) total += weights[i];
            if (!(total > 0)) throw new InvalidOperationException("Shell face has non-positive area.");

            // Dividing by the total makes the fractions sum to 1; for a parallelogram the
            // determinant is constant and each node gets 0.25.
            for (int i = 0; i < 4; i++) weights[i] /= total;
            return weights;
        }

        /// <summary>
        /// Computes tributary areas by scaling shape-function weights by the
        /// true (non-planar) face area.
        /// </summary>
        internal static double[] CalcTributaryAreas(ShellLocalFrame frame)
        {
            if (frame == null) throw new ArgumentNullException(nameof(frame));

            double[] sfWeights = CalcShapeFunctionWeights(frame);
            double trueArea = frame.TrueArea;

            double[] areas = new double[sfWeights.Length];
            for (int i = 0; i < sfWeights.Length; i++)
                areas[i] = sfWeights[i] * trueArea;
            return areas;
        }

    }
}
