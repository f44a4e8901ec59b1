/*
 * Builds the 8x8 plane-stress membrane stiffness of a four-node quadrilateral, node-major [u, v]
 * per corner, from corner coordinates x, y and a 3x3 constitutive matrix dm. Assemble integrates
 * three blocks over the 2x2 Gauss points of MitcQuad4: kuu for the corner DOFs, kaa for four
 * internal bubble-mode DOFs, and kua coupling the two. BuildStrainMatrices supplies the strain
 * rows at each point, and BuildCenterJacobian supplies the fixed Jacobian used to map the bubble
 * modes. Stiffness eliminates the internal DOFs, while StiffnessWithoutIncompatibleModes and
 * BuildBlocks return the uncondensed pieces. A non-positive Jacobian at the centre or at any Gauss
 * point throws InvalidOperationException.
 */
using System;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements.Shell;

/// <summary>
/// Q4 membrane (plane-stress) stiffness augmented with four incompatible modes per element,
/// which are statically condensed out.
/// </summary>
internal static class MembraneQm6
{
    /// <summary>
    /// Returns the Schur complement kuu − kua·kaa⁻¹·kuaᵀ. Solving the internal rows with no load on
    /// them and substituting back leaves an 8x8 matrix that acts only on corner displacements.
    /// </summary>
    public static Matrix<double> Stiffness(double[] x, double[] y, Matrix<double> dm)
    {
        Assemble(x, y, dm, out Matrix<double> kuu, out Matrix<double> kua, out Matrix<double> kaa);
        return kuu - (kua * kaa.Inverse() * kua.Transpose());
    }

    /// <summary>Plain Q4 stiffness (8x8 corner block) without the incompatible modes.</summary>
    public static Matrix<double> StiffnessWithoutIncompatibleModes(double[] x, double[] y, Matrix<double> dm)
    {
        Assemble(x, y, dm, out Matrix<double> kuu, out _, out _);
        return kuu;
    }

    private static void Assemble(
        double[] x,
        double[] y,
        Matrix<double> dm,
        out Matrix<double> kuu,
        out Matrix<double> kua,
        out Matrix<double> kaa)
    {
        // Computed once per element, before the loop, so every Gauss point maps the bubble modes
        // with the same centre Jacobian.
        BuildCenterJacobian(x, y, out double j11c, out double j12c, out double j21c, out double j22c);

        kuu = Matrix<double>.Build.Dense(8, 8);
        kua = Matrix<double>.Build.Dense(8, 4);
        kaa = Matrix<double>.Build.Dense(4, 4);

        // The Gauss points carry unit weight, so each contribution is scaled by detJ alone.
        for (int gp = 0; gp < 4; gp++)
        {
            BuildStrainMatrices(
                x,
                y,
                MitcQuad4.GaussXi[gp],
                MitcQuad4.GaussEta[gp],
                j11c,
                j12c,
                j21c,
                j22c,
                out Matrix<double> bu,
                out Matrix<double> ba,
                out double detJ);
            Matrix<double> dbu = dm * bu;
            Matrix<double> dba = dm * ba;
            kuu += bu.TransposeThisAndMultiply(dbu) * detJ;
            kua += bu.TransposeThisAndMultiply(dba) * detJ;
            kaa += ba.TransposeThisAndMultiply(dba) * detJ;
        }
    }

    /// <summary>
    /// Build the 3x8 bilinear B-matrix and 3x4 incompatible-mode B-matrix at one Gauss point.
    /// The incompatible modes are mapped with the center Jacobian.
    /// </summary>
    internal static void BuildStrainMatrices(
        double[] x,
        double[] y,
        double xi,
        double eta,
        double j11c,
        double j12c,
        double j21c,
        double j22c,
        out Matrix<double> bm,
        out Matrix<double> ba,
        out double detJ)
    {
        var n = new double[4];
        var dNdXi = new double[4];
        var dNdEta = new double[4];
        MitcQuad4.Shape(xi, eta, n, dNdXi, dNdEta);

        MitcQuad4.Jacobian(x, y, dNdXi, dNdEta, out double j11, out double j12, out double j21, out double j22, out detJ);
        if (!(detJ > 0.0))
        {
            throw new InvalidOperationException("Shell face is inverted or excessively distorted (non-positive Jacobian).");
        }

        bm = Matrix<double>.Build.Dense(3, 8);
        for (int node = 0; node < 4; node++)
        {
            // ex and ey are ∂N/∂x and ∂N/∂y, obtained through the inverse Jacobian. For the unit
            // square x={0,1,1,0}, y={0,0,1,1}: j11=j22=0.5, j12=j21=0 and detJ=0.25, so ex =
            // 2·dNdXi.
            double ex = (j22 * dNdXi[node] - j12 * dNdEta[node]) / detJ;
            double ey = (-j21 * dNdXi[node] + j11 * dNdEta[node]) / detJ;
            bm[0, 2 * node] = ex;
            bm[1, (2 * node) + 1] = ey;
            bm[2, 2 * node] = ey;
            bm[2, (2 * node) + 1] = ex;
        }

        // Modes 1 - xi^2 and 1 - eta^2, differentiated with the center Jacobian and scaled by the local detJ.
        double xiR0 = j22c * (-2.0 * xi) / detJ;
        // xiR0 and etR0 are the x and y derivatives of 1−xi², whose only natural derivative is
        // −2xi. xiR2 and etR2 are the same derivatives for 1−eta², using −2eta.
        double etR0 = -j21c * (-2.0 * xi) / detJ;
        double xiR2 = -j12c * (-2.0 * eta) / detJ;
        double etR2 = j11c * (-2.0 * eta) / detJ;

        // Columns 0 and 1 are the x-displacement modes 1−xi² and 1−eta²; columns 2 and 3 are the
        // same two modes for y-displacement. Rows follow bm: εx = ∂u/∂x, εy = ∂v/∂y, γxy = ∂u/∂y +
        // ∂v/∂x.
        ba = Matrix<double>.Build.Dense(3, 4);
        ba[0, 0] = xiR0;
        ba[2, 0] = etR0;
        ba[0, 1] = xiR2;
        ba[2, 1] = etR2;
        ba[1, 2] = etR0;
        ba[2, 2] = xiR0;
        ba[1, 3] = etR2;
        ba[2, 3] = xiR2;
    }

    /// <summary>Center Jacobian used for the incompatible modes.</summary>
    internal static void BuildCenterJacobian(
        double[] x,
        double[] y,
        out double j11c,
        out double j12c,
        out double j21c,
        out double j22c)
    {
        var n = new double[4];
        var dNdXi = new double[4];
        var dNdEta = new double[4];
        MitcQuad4.Shape(0.0, 0.0, n, dNdXi, dNdEta);
        MitcQuad4.Jacobian(x, y, dNdXi, dNdEta, out j11c, out j12c, out j21c, out j22c, out double detJ);
        if (!(detJ > 0.0))
        {
            throw new InvalidOperationException("Shell face is inverted or excessively distorted (non-positive Jacobian).");
        }
    }

    /// <summary>The assembled (kuu, kua, kaa) blocks before static condensation.</summary>
    internal static void BuildBlocks(double[] x, double[] y, Matrix<double> dm, out Matrix<double> kuu, out Matrix<double> kua, out Matrix<double> kaa) =>
        Assemble(x, y, dm, out kuu, out kua, out kaa);
}
