/*
 * Adds a rank-one penalty per integration point to a local stiffness with six DOFs per node,
 * coupling the in-plane displacements (indices 0 and 1) with the drilling rotation (index 5).
 * AddQuad4 samples the 2x2 Gauss points of MitcQuad4. AddTri3 uses a single centroid point after
 * checking the supplied area against the coordinates. Both route through Accumulate, which adds
 * into kLocal in place, and an alpha of zero or below leaves kLocal unchanged.
 */
using System;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements.Shell;

/// <summary>
/// Drilling stabilisation for 6-DOF/node shell faces: a penalty K_drill = α·G·t·Σ|J|(d·dᵀ)
/// where d ties the drilling rotation to the in-plane rotation ½(∂u/∂y − ∂v/∂x) of the
/// membrane displacement field.
/// </summary>
internal static class ShellDrilling
{
    public static void AddQuad4(Matrix<double> kLocal, double[] x, double[] y, double gt, double alpha)
    {
        if (alpha <= 0.0)
        {
            return;
        }

        var n = new double[4];
        var dNdXi = new double[4];
        var dNdEta = new double[4];
        for (int gp = 0; gp < 4; gp++)
        {
            MitcQuad4.Shape(MitcQuad4.GaussXi[gp], MitcQuad4.GaussEta[gp], n, dNdXi, dNdEta);
            MitcQuad4.Jacobian(x, y, dNdXi, dNdEta, out double j11, out double j12, out double j21, out double j22, out double detJ);
            if (!(detJ > 0.0))
            {
                throw new InvalidOperationException("Shell face is inverted or excessively distorted (non-positive Jacobian).");
            }

            // v·q evaluates θz + ½(∂u/∂y − ∂v/∂x) at the point, so weight·v·vᵀ penalises its
            // square. kLocal must be at least 24x24.
            var v = new double[24];
            for (int a = 0; a < 4; a++)
            {
                double bx = ((j22 * dNdXi[a]) - (j12 * dNdEta[a])) / detJ;
                double by = ((-j21 * dNdXi[a]) + (j11 * dNdEta[a])) / detJ;
                v[(6 * a) + 0] = 0.5 * by;
                v[(6 * a) + 1] = -0.5 * bx;
                v[(6 * a) + 5] = n[a];
            }

            Accumulate(kLocal, v, alpha * gt * detJ);
        }
    }

    public static void AddTri3(Matrix<double> kLocal, double[] x, double[] y, double area, double gt, double alpha)
    {
        if (alpha <= 0.0)
        {
            return;
        }

        double twiceArea = ((x[0] * y[1]) - (x[1] * y[0])) + (x[1] * y[2] - x[2] * y[1]) + (x[2] * y[0] - x[0] * y[2]);
        double computedArea = 0.5 * twiceArea;
        bool invertedOrDegenerate =
            double.IsNaN(computedArea) ||
            double.IsInfinity(computedArea) ||
            Math.Abs(computedArea) <= 0.0;
        if (invertedOrDegenerate)
        {
            throw new InvalidOperationException("ShellDrilling.AddTri3: triangle is degenerate or has non-finite coordinates (non-positive area).");
        }

        // The tolerance is relative: for area 0.5 it is 5e-10. A clockwise triangle with
        // computedArea −0.5 still passes, because magnitudes are compared.
        double relativeMismatch = 1e-9 * Math.Max(Math.Abs(area), Math.Abs(computedArea));
        if (!(Math.Abs(Math.Abs(computedArea) - area) <= relativeMismatch))
        {
            throw new InvalidOperationException(
                "ShellDrilling.AddTri3: supplied area does not match the signed area computed from x/y (mismatched triangle).");
        }

        var bx = new double[3];
        var by = new double[3];
        for (int i = 0; i < 3; i++)
        {
            int i1 = (i + 1) % 3;
            int i2 = (i + 2) % 3;
            // Dividing by the signed twiceArea keeps these derivatives correct for either corner
            // order.
            bx[i] = (y[i1] - y[i2]) / twiceArea;
            by[i] = (x[i2] - x[i1]) / twiceArea;
        }

        var v = new double[18];
        for (int a = 0; a < 3; a++)
        {
            v[6 * a] = 0.5 * by[a];
            v[(6 * a) + 1] = -0.5 * bx[a];
            // All three linear shape functions equal 1/3 at the centroid.
            v[(6 * a) + 5] = 1.0 / 3.0;
        }

        Accumulate(kLocal, v, alpha * gt * area);
    }

    private static void Accumulate(Matrix<double> k, double[] b, double weight)
    {
        int n = b.Length;
        for (int i = 0; i < n; i++)
        {
            // Zero entries are skipped, so only the rows and columns touched by b change.
            if (b[i] == 0.0)
            {
                continue;
            }

            for (int j = 0; j < n; j++)
            {
                if (b[j] == 0.0)
                {
                    continue;
                }

                k[i, j] += weight * b[i] * b[j];
            }
        }
    }
}
