/*
 * Builds 9x9 stiffness matrices for a three-node triangle: a membrane part with node-major [u, v,
 * drilling rotation] DOFs, and a plate part with [w, thx, thy]. Both use constant Cartesian shape
 * derivatives from CartesianDerivatives, which requires a positive supplied area.
 * MembraneStiffness and the shear term of BendingStiffness sum three interior sample points, each
 * with weight area/3. The curvature term is constant, so it is integrated once over the area.
 * Shear strains come from covariant rows tied at edge and hypotenuse midpoints and recombined at
 * each sample point.
 */
using System;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements.Shell;

/// <summary>
/// 3-node triangle shell parts: membrane with drilling-rotation terms, and plate bending with
/// constant curvature plus assumed transverse shear strains tied at edge samples.
/// </summary>
internal static class MitcTri3
{
    /// <summary>
    /// Sample points (r, s) are (1/6,1/6), (2/3,1/6) and (1/6,2/3); the callers weight each by
    /// area/3.
    /// </summary>
    private static readonly double[] IntR = { 1.0 / 6.0, 2.0 / 3.0, 1.0 / 6.0 };
    private static readonly double[] IntS = { 1.0 / 6.0, 1.0 / 6.0, 2.0 / 3.0 };

    public static Matrix<double> MembraneStiffness(double[] x, double[] y, double area, Matrix<double> dm)
    {
        var kMembrane = Matrix<double>.Build.Dense(9, 9);
        for (int gp = 0; gp < 3; gp++)
        {
            Matrix<double> bmc = BuildMembraneStrainMatrix(x, y, area, IntR[gp], IntS[gp]);
            kMembrane += bmc.TransposeThisAndMultiply(dm * bmc) * (area / 3.0);
        }

        return kMembrane;
    }

    public static Matrix<double> BendingStiffness(double[] x, double[] y, double area, Matrix<double> db, Matrix<double> ds)
    {
        Matrix<double> bb = BuildCurvatureStrainMatrix(x, y, area);
        Matrix<double> kb = bb.TransposeThisAndMultiply(db * bb) * area;
        for (int gp = 0; gp < 3; gp++)
        {
            Matrix<double> bs = BuildShearStrainMatrix(x, y, area, IntR[gp], IntS[gp]);
            kb += bs.TransposeThisAndMultiply(ds * bs) * (area / 3.0);
        }

        return kb;
    }

    internal static Matrix<double> BuildMembraneStrainMatrix(double[] x, double[] y, double area, double r, double s)
    {
        CartesianDerivatives(x, y, area, out double[] dNdx, out double[] dNdy);

        var n = new[] { 1.0 - r - s, r, s };

        var bmc = Matrix<double>.Build.Dense(3, 9);
        for (int a = 0; a < 3; a++)
        {
            bmc[0, 3 * a] = dNdx[a];
            bmc[1, (3 * a) + 1] = dNdy[a];
            bmc[2, 3 * a] = dNdy[a];
            bmc[2, (3 * a) + 1] = dNdx[a];
        }

        // For each edge m→n, dr and ds2 are the x and y derivatives of the edge bubble 4·N_m·N_n.
        // Scaled by the edge's projections over 8, they feed the drilling DOF with + at node n and
        // − at node m, so equal rotations at both ends of an edge cancel.
        for (int m = 0; m < 3; m++)
        {
            int mLocal = m;
            int nLocal = (m + 1) % 3;
            double dr = 4.0 * ((n[mLocal] * dNdx[nLocal]) + (n[nLocal] * dNdx[mLocal]));
            double ds2 = 4.0 * ((n[mLocal] * dNdy[nLocal]) + (n[nLocal] * dNdy[mLocal]));
            double term = ((y[nLocal] - y[mLocal]) / 8.0) * dr;
            bmc[0, (3 * nLocal) + 2] += term;
            bmc[0, (3 * mLocal) + 2] -= term;

            term = ((x[mLocal] - x[nLocal]) / 8.0) * ds2;
            bmc[1, (3 * nLocal) + 2] += term;
            bmc[1, (3 * mLocal) + 2] -= term;

            term = (((y[nLocal] - y[mLocal]) / 8.0) * ds2) + (((x[mLocal] - x[nLocal]) / 8.0) * dr);
            bmc[2, (3 * nLocal) + 2] += term;
            bmc[2, (3 * mLocal) + 2] -= term;
        }

        return bmc;
    }

    internal static Matrix<double> BuildCurvatureStrainMatrix(double[] x, double[] y, double area)
    {
        CartesianDerivatives(x, y, area, out double[] dNdx, out double[] dNdy);

        var bb = Matrix<double>.Build.Dense(3, 9);
        for (int a = 0; a < 3; a++)
        {
            bb[0, (3 * a) + 2] = dNdx[a];
            bb[1, (3 * a) + 1] = -dNdy[a];
            bb[2, (3 * a) + 1] = -dNdx[a];
            bb[2, (3 * a) + 2] = dNdy[a];
        }

        return bb;
    }

    internal static Matrix<double> BuildShearStrainMatrix(double[] x, double[] y, double area, double r, double s)
    {
        // The mapping is linear, so j11..j22 are edge differences from node 0 and are constant
        // over the element.
        double j11 = x[1] - x[0];
        double j12 = y[1] - y[0];
        double j21 = x[2] - x[0];
        double j22 = y[2] - y[0];
        double detJ = (j11 * j22) - (j12 * j21);
        if (!(detJ > 0.0))
        {
            throw new InvalidOperationException("Shell face is inverted or excessively distorted (non-positive Jacobian).");
        }

        // Tying samples: the r-shear at edge midpoint (½,0), the s-shear at (0,½), and both shears
        // at the hypotenuse midpoint (½,½).
        double[] rowAtHalfR_0 = CovariantShearRow(x, y, 0.5, 0.0, isR: true);
        double[] rowAt0_HalfS = CovariantShearRow(x, y, 0.0, 0.5, isR: false);
        double[] rowAtHalfR_HalfS_r = CovariantShearRow(x, y, 0.5, 0.5, isR: true);
        double[] rowAtHalfR_HalfS_s = CovariantShearRow(x, y, 0.5, 0.5, isR: false);

        var drDs = new double[9];
        for (int dof = 0; dof < 9; dof++)
        {
            // drDs combines the four tied values into one constant c, giving cr = e_r(½,0) + c·s
            // and cs = e_s(0,½) − c·r. On s=0, cr equals its tied value; on r=0, cs equals its
            // tied value.
            drDs[dof] = rowAt0_HalfS[dof] - rowAtHalfR_0[dof] + rowAtHalfR_HalfS_r[dof] - rowAtHalfR_HalfS_s[dof];
        }

        var bs = Matrix<double>.Build.Dense(2, 9);
        for (int dof = 0; dof < 9; dof++)
        {
            double cr = rowAtHalfR_0[dof] + (drDs[dof] * s);
            double cs = rowAt0_HalfS[dof] - (drDs[dof] * r);
            bs[0, dof] = ((j22 * cr) - (j12 * cs)) / detJ;
            bs[1, dof] = ((-j21 * cr) + (j11 * cs)) / detJ;
        }

        return bs;
    }

    /// <summary>
    /// Covariant transverse-shear row at the (r, s) sample, in
    /// node-major DOF order [w0,tx0,ty0, w1,tx1,ty1, w2,tx2,ty2].
    /// </summary>
    private static double[] CovariantShearRow(double[] x, double[] y, double r, double s, bool isR)
    {
        // Shape values at the sample weight the rotations. The natural derivatives of the linear
        // shapes are constant: (−1,1,0) along r and (−1,0,1) along s.
        var bi = new[] { 1.0 - r - s, r, s };
        double[] dNdParam = isR ? new[] { -1.0, 1.0, 0.0 } : new[] { -1.0, 0.0, 1.0 };

        double xNaturalDiff = 0.0;
        double yNaturalDiff = 0.0;
        for (int node = 0; node < 3; node++)
        {
            xNaturalDiff += dNdParam[node] * x[node];
            yNaturalDiff += dNdParam[node] * y[node];
        }

        var f = new double[9];
        for (int node = 0; node < 3; node++)
        {
            f[3 * node] = dNdParam[node];
            f[(3 * node) + 1] = -yNaturalDiff * bi[node];
            f[(3 * node) + 2] = xNaturalDiff * bi[node];
        }

        return f;
    }

    private static void CartesianDerivatives(double[] x, double[] y, double area, out double[] dNdx, out double[] dNdy)
    {
        // The twice-area computed from coordinates and the supplied area must both be finite and
        // nonzero, and the supplied area must also be positive.
        double twiceArea = ((x[0] * y[1]) - (x[1] * y[0])) + ((x[1] * y[2]) - (x[2] * y[1])) + ((x[2] * y[0]) - (x[0] * y[2]));
        bool coordinatesDegenerate =
            double.IsNaN(twiceArea) || double.IsInfinity(twiceArea) || !(Math.Abs(twiceArea) > 0.0);
        bool invertedOrDegenerate =
            double.IsNaN(area) || double.IsInfinity(area) || area <= 0.0;
        if (coordinatesDegenerate || invertedOrDegenerate)
        {
            throw new InvalidOperationException("Shell face is degenerate or has non-finite coordinates (non-positive area).");
        }

        double area2 = 2.0 * area;
        dNdx = new double[3];
        dNdy = new double[3];
        for (int node = 0; node < 3; node++)
        {
            int i1 = (node + 1) % 3;
            int i2 = (node + 2) % 3;
            // Example: x={0,1,0}, y={0,0,1}, area=0.5 gives dNdx={−1,1,0} and dNdy={−1,0,1}. These
            // match the true derivatives when the corners run counter-clockwise, where twiceArea
            // equals 2·area.
            dNdx[node] = (y[i1] - y[i2]) / area2;
            dNdy[node] = (x[i2] - x[i1]) / area2;
        }
    }
}
