using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements.Shell;

internal static class ShellConstitutive
{
    public const double ShearCorrectionFactor = 5.0 / 6.0;

    /// <summary>
    /// Isotropic plane-stress membrane stiffness, in-plane stiffness Et/(1-nu^2).
    /// </summary>
    public static Matrix<double> Membrane(double e, double nu, double t)
    {
        return BuildPlaneStress((e * t) / (1.0 - (nu * nu)), nu);
    }

    /// <summary>Plane-stress Db = E t^3/(12(1-nu^2)).</summary>
    public static Matrix<double> Bending(double e, double nu, double t)
    {
        return BuildPlaneStress((e * t * t * t) / (12.0 * (1.0 - (nu * nu))), nu);
    }

    /// <summary>Isotropic shear Ds: κ G t (κ=5/6) on the diagonal, decoupled.</summary>
    public static Matrix<double> Shear(double e, double nu, double t)
    {
        double g = e / (2 * (1 + nu));
        double factor = ShearCorrectionFactor * g * t;
        var ds = Matrix<double>.Build.Dense(2, 2);
        ds[0, 0] = factor;
        ds[1, 1] = factor;
        return ds;
    }

    /// <summary>
    /// Shear Ds (κ G t) scaled along each principal in-plane direction of the face by a factor
    /// depending on thickness and the face's span in that direction; plain diagonal Ds when the
    /// spans cannot be determined.
    /// </summary>
    public static Matrix<double> ShearWithResidualBending(double e, double nu, double t, double[] localX, double[] localY)
    {
        double g = e / (2 * (1 + nu));
        double baseShear = ShearCorrectionFactor * g * t;

        if (!ShellFaceGeometry.TryPrincipalSpans(localX, localY, out double[] dir1, out double span1, out double[] dir2, out double span2))
        {
            var plain = Matrix<double>.Build.Dense(2, 2);
            plain[0, 0] = baseShear;
            plain[1, 1] = baseShear;
            return plain;
        }

        double addedBending1 = baseShear * ResidualBendingFactor(nu, t, span1);
        double addedBending2 = baseShear * ResidualBendingFactor(nu, t, span2);

        var d = Matrix<double>.Build.Dense(2, 2);
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                d[i, j] = (addedBending1 * dir1[i] * dir1[j]) + (addedBending2 * dir2[i] * dir2[j]);
            }
        }

        return d;
    }

    private static double ResidualBendingFactor(double nu, double t, double span)
    {
        double shearRigidity = ShearCorrectionFactor * (1.0 - nu) * span * span;
        if (double.IsNaN(shearRigidity) || double.IsInfinity(shearRigidity) || shearRigidity <= 0.0)
        {
            return 1.0;
        }

        double t2 = t * t;
        double bendTerm = (2.0 * t2) / shearRigidity;
        if (double.IsNaN(bendTerm) || double.IsInfinity(bendTerm))
        {
            return 1.0;
        }

        return bendTerm / (1.0 + bendTerm);
    }

    // Isotropic plane-stress constitutive matrix scaled by the given factor.
    private static Matrix<double> BuildPlaneStress(double factor, double nu)
    {
        var d = Matrix<double>.Build.Dense(3, 3);
        d[0, 0] = factor;
        d[0, 1] = factor * nu;
        d[1, 0] = factor * nu;
        d[1, 1] = factor;
        d[2, 2] = (factor * (1.0 - nu)) / 2.0;
        return d;
    }
}
