/*
 * Supplies the bilinear four-node quadrilateral toolkit used by the shell elements: 2x2 Gauss
 * points, shape functions with their natural derivatives, and the Jacobian. It also builds a 12x12
 * plate-bending stiffness with node-major [w, thx, thy] DOFs. BendingStiffness first builds four
 * covariant shear rows at the mid-edge tying points, which depend only on geometry. At each Gauss
 * point, BuildBendingStrainMatrices then combines curvature rows from Cartesian shape derivatives
 * with shear rows interpolated from those tying values. Shape and Jacobian write into caller-owned
 * arrays of length four, so one set of buffers can be reused across points.
 */
using System;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements.Shell;

internal static class MitcQuad4
{
    /// <summary>
    /// The two-point Gauss–Legendre abscissa, whose weight is 1, so integrands are scaled only by
    /// detJ.
    /// </summary>
    private const double GaussPoint = 0.5773502691896258;

    /// <summary>
    /// Points are listed (−,−), (+,−), (+,+), (−,+), the same counter-clockwise order as the corner
    /// nodes in Shape.
    /// </summary>
    public static readonly double[] GaussXi =
    {
        -GaussPoint,
        GaussPoint,
        GaussPoint,
        -GaussPoint,
    };

    public static readonly double[] GaussEta =
    {
        -GaussPoint,
        -GaussPoint,
        GaussPoint,
        GaussPoint,
    };

    /// <summary>
    /// Corner nodes sit at (−1,−1), (1,−1), (1,1), (−1,1), and at the centre every N is 0.25. The
    /// three arrays must hold at least four entries.
    /// </summary>
    public static void Shape(double xi, double eta, double[] n, double[] dNdXi, double[] dNdEta)
    {
        n[0] = 0.25 * (1.0 - xi) * (1.0 - eta);
        n[1] = 0.25 * (1.0 + xi) * (1.0 - eta);
        n[2] = 0.25 * (1.0 + xi) * (1.0 + eta);
        n[3] = 0.25 * (1.0 - xi) * (1.0 + eta);

        dNdXi[0] = -0.25 * (1.0 - eta);
        dNdXi[1] = 0.25 * (1.0 - eta);
        dNdXi[2] = 0.25 * (1.0 + eta);
        dNdXi[3] = -0.25 * (1.0 + eta);

        dNdEta[0] = -0.25 * (1.0 - xi);
        dNdEta[1] = -0.25 * (1.0 + xi);
        dNdEta[2] = 0.25 * (1.0 + xi);
        dNdEta[3] = 0.25 * (1.0 - xi);
    }

    /// <summary>
    /// j11 and j12 are ∂x/∂xi and ∂y/∂xi; j21 and j22 are ∂x/∂eta and ∂y/∂eta. detJ is not checked
    /// here, so each caller tests its sign.
    /// </summary>
    public static void Jacobian(double[] x, double[] y, double[] dNdXi, double[] dNdEta, out double j11, out double j12, out double j21, out double j22, out double detJ)
    {
        j11 = 0.0;
        j12 = 0.0;
        j21 = 0.0;
        j22 = 0.0;
        for (int node = 0; node < 4; node++)
        {
            j11 += dNdXi[node] * x[node];
            j12 += dNdXi[node] * y[node];
            j21 += dNdEta[node] * x[node];
            j22 += dNdEta[node] * y[node];
        }

        detJ = (j11 * j22) - (j12 * j21);
    }

    /// <summary>
    /// Bending stiffness (12x12, node-major [w, thx, thy] per node) for the 4-node MITC4
    /// tying scheme: Kb = sum_gp Bb^T*Db*Bb*|J| (bending) + Bs^T*Ds*Bs*|J| (transverse shear).
    /// </summary>
    public static Matrix<double> BendingStiffness(
        double[] x,
        double[] y,
        Matrix<double> db,
        Matrix<double> ds)
    {
        // Tying rows are built once per element and shared by all four Gauss points.
        double[][] tyingRows = BuildTyingRows(x, y);

        var kb = Matrix<double>.Build.Dense(12, 12);
        for (int gp = 0; gp < 4; gp++)
        {
            double xi = GaussXi[gp];
            double eta = GaussEta[gp];
            BuildBendingStrainMatrices(x, y, xi, eta, tyingRows, out Matrix<double> bb, out Matrix<double> bs, out double detJ);
            kb += (bb.TransposeThisAndMultiply(db * bb) + bs.TransposeThisAndMultiply(ds * bs)) * detJ;
        }

        return kb;
    }

    /// <summary>
    /// Assumed transverse shears tied to the 4 mid-edge values.
    /// Entry order: (0,-1) gamma_xi, (0,+1) gamma_xi, (-1,0) gamma_eta, (+1,0) gamma_eta.
    /// </summary>
    internal static double[][] BuildTyingRows(double[] x, double[] y) =>
        new[]
        {
            CovariantShearRow(x, y, 0.0, -1.0, isXi: true),
            CovariantShearRow(x, y, 0.0, 1.0, isXi: true),
            CovariantShearRow(x, y, -1.0, 0.0, isXi: false),
            CovariantShearRow(x, y, 1.0, 0.0, isXi: false),
        };

    internal static void BuildBendingStrainMatrices(
        double[] x,
        double[] y,
        double xi,
        double eta,
        double[][] tyingRows,
        out Matrix<double> bb,
        out Matrix<double> bs,
        out double detJ)
    {
        double[] rRow0M = tyingRows[0];
        double[] rRow0P = tyingRows[1];
        double[] sRowM0 = tyingRows[2];
        double[] sRowP0 = tyingRows[3];

        var nP = new double[4];
        var dNdXiP = new double[4];
        var dNdEtaP = new double[4];
        MitcQuad4.Shape(xi, eta, nP, dNdXiP, dNdEtaP);

        MitcQuad4.Jacobian(x, y, dNdXiP, dNdEtaP, out double j11, out double j12, out double j21, out double j22, out detJ);
        if (!(detJ > 0.0))
        {
            throw new InvalidOperationException("Shell face is inverted or excessively distorted (non-positive Jacobian).");
        }

        var cartXi = new double[4];
        var cartEta = new double[4];
        for (int i = 0; i < 4; i++)
        {
            cartXi[i] = ((j22 * dNdXiP[i]) - (j12 * dNdEtaP[i])) / detJ;
            cartEta[i] = ((-j21 * dNdXiP[i]) + (j11 * dNdEtaP[i])) / detJ;
        }

        bb = Matrix<double>.Build.Dense(3, 12);
        for (int node = 0; node < 4; node++)
        {
            int thxIdx = (3 * node) + 1;
            int thyIdx = (3 * node) + 2;
            // Curvatures: κx = ∂thy/∂x, κy = −∂thx/∂y, κxy = ∂thy/∂y − ∂thx/∂x.
            bb[0, thyIdx] = cartXi[node];
            bb[1, thxIdx] = -cartEta[node];
            bb[2, thxIdx] = -cartXi[node];
            bb[2, thyIdx] = cartEta[node];
        }

        bs = Matrix<double>.Build.Dense(2, 12);
        for (int dof = 0; dof < 12; dof++)
        {
            // Covariant shear along xi is linearly interpolated in eta between the edge samples at
            // eta=−1 and eta=+1; at eta=−0.577 the weights are 0.789 and 0.211. Shear along eta is
            // interpolated the same way in xi, and the pair is then mapped to x, y with the
            // inverse Jacobian.
            double cxiContra = (0.5 * (1.0 - eta) * rRow0M[dof]) + (0.5 * (1.0 + eta) * rRow0P[dof]);
            double cetaContra = (0.5 * (1.0 - xi) * sRowM0[dof]) + (0.5 * (1.0 + xi) * sRowP0[dof]);
            bs[0, dof] = ((j22 * cxiContra) - (j12 * cetaContra)) / detJ;
            bs[1, dof] = ((-j21 * cxiContra) + (j11 * cetaContra)) / detJ;
        }
    }

    /// <summary>
    /// Covariant transverse-shear row at edge sample ((xi, eta) chosen as
    /// (0, -1), (0, 1), (-1, 0) or (1, 0)), in
    /// node-major DOF order [w0, thx0, thy0, w1, thx1, thy1, w2, thx2, thy2, w3, thx3, thy3].
    /// </summary>
    private static double[] CovariantShearRow(double[] x, double[] y, double xi, double eta, bool isXi)
    {
        var n = new double[4];
        var dNdXi = new double[4];
        var dNdEta = new double[4];
        MitcQuad4.Shape(xi, eta, n, dNdXi, dNdEta);

        double[] d = isXi ? dNdXi : dNdEta;

        double xNaturalDiff = 0.0;
        double yNaturalDiff = 0.0;
        for (int node = 0; node < 4; node++)
        {
            xNaturalDiff += d[node] * x[node];
            yNaturalDiff += d[node] * y[node];
        }

        // Each row evaluates dw/dξ + (∂x/∂ξ)·thy − (∂y/∂ξ)·thx at the sample, with ξ the chosen
        // natural direction. The rotations enter through the shape values n at that sample.
        var f = new double[12];
        for (int node = 0; node < 4; node++)
        {
            f[3 * node] = d[node];
            f[(3 * node) + 1] = -yNaturalDiff * n[node];
            f[(3 * node) + 2] = xNaturalDiff * n[node];
        }

        return f;
    }
}
