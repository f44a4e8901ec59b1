using FEMur.Common.Units;
using Grasshopper.Kernel;
using FEMur.Results;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Shared helpers for the per-metric shell result components: value
    /// selection, labels and unit conversion.
    ///
    /// Each <see cref="ShellForceType"/> resolves to the scalar that drives its
    /// colour mapping. Force/moment resultants and their principals are
    /// taken straight from the sample; von Mises and direct stress vary
    /// through the thickness, so for those the caller must also supply a
    /// thickness > 0 and a contour position (top, bottom or governing).
    /// </summary>
    public static class ShellForceComponents
    {
        /// <summary>
        /// Governing-value convenience: through-thickness stress metrics
        /// resolve at their envelope (governing) fibre.
        /// </summary>
        public static double GetValue(ShellStressSample sample,
            ShellForceType type, double thickness)
            => GetValue(sample, type, thickness, ShellThicknessPosition.Governing);

        /// <summary>
        /// Returns the value the component should colour by for one facet
        /// sample. Zero when the metric is undefined for the sample (e.g.
        /// vonMises without a thickness, or no sample).
        ///
        /// Through-thickness stress metrics honour <paramref name="position"/>:
        /// Top/Bottom give the value at that surface; Governing returns the
        /// envelope across both surfaces — the algebraic max / min for σ1 / σ2,
        /// otherwise the surface value with the larger magnitude.
        /// </summary>
        public static double GetValue(ShellStressSample sample,
            ShellForceType type, double thickness,
            ShellThicknessPosition position)
        {
            if (sample == null)
                return 0.0;

            switch (type)
            {
                case ShellForceType.Nx:
                    return sample.Nx;
                case ShellForceType.Ny:
                    return sample.Ny;
                case ShellForceType.Nxy:
                    return sample.Nxy;
                case ShellForceType.Mx:
                    return sample.Mx;
                case ShellForceType.My:
                    return sample.My;
                case ShellForceType.Mxy:
                    return sample.Mxy;
                case ShellForceType.Qx:
                    return sample.Qx;
                case ShellForceType.Qy:
                    return sample.Qy;
                case ShellForceType.N1:
                    return sample.N1;
                case ShellForceType.N2:
                    return sample.N2;
                case ShellForceType.M1:
                    return sample.M1;
                case ShellForceType.M2:
                    return sample.M2;
                case ShellForceType.VonMisesTop:
                    return thickness > 0.0 ? sample.VonMisesTop(thickness) : 0.0;
                case ShellForceType.VonMisesBottom:
                    return thickness > 0.0 ? sample.VonMisesBottom(thickness) : 0.0;
                case ShellForceType.SigmaX:
                case ShellForceType.SigmaY:
                case ShellForceType.TauXY:
                case ShellForceType.SigmaVonMises:
                case ShellForceType.Sigma1:
                case ShellForceType.Sigma2:
                case ShellForceType.SigmaMean:
                case ShellForceType.TauMax:
                    return EvaluateStress(sample, type, thickness, position);
                default:
                    return 0.0;
            }
        }

        // Resolve a through-thickness stress scalar at the requested
        // position. Top/Bottom evaluate that single surface; Governing
        // returns the envelope — the algebraic max / min for σ1 / σ2,
        // otherwise the larger of the two surface values by magnitude.
        private static double EvaluateStress(ShellStressSample sample,
            ShellForceType type, double thickness, ShellThicknessPosition position)
        {
            if (thickness <= 0.0)
                return 0.0;

            double z = 0.5 * thickness;
            switch (position)
            {
                case ShellThicknessPosition.Top:
                    return StressAt(sample, type, thickness, z);
                case ShellThicknessPosition.Bottom:
                    return StressAt(sample, type, thickness, -z);
                default:
                {
                    double top = StressAt(sample, type, thickness, z);
                    double bottom = StressAt(sample, type, thickness, -z);
                    // For σ1 / σ2 the governing value is the algebraic
                    // max / min rather than the larger magnitude.
                    double envelopeSpecific;
                    if (GoverningPrincipal(type, top, bottom, out envelopeSpecific))
                        return envelopeSpecific;

                    // All other stress metrics govern by max-magnitude.
                    return Math.Abs(top) >= Math.Abs(bottom) ? top : bottom;
                }
            }
        }

        /// <summary>
        /// True for the principal-stress metrics (σ1, σ2) whose governing
        /// envelope is the plain algebraic max / min over fibres — not
        /// the entry with the larger absolute value.
        /// </summary>
        private static bool GoverningPrincipal(ShellForceType type,
            double top, double bottom, out double value)
        {
            switch (type)
            {
                case ShellForceType.Sigma1:
                    value = System.Math.Max(top, bottom);
                    return true;
                case ShellForceType.Sigma2:
                    value = System.Math.Min(top, bottom);
                    return true;
                default:
                    value = 0.0;
                    return false;
            }
        }

        // Plane-stress scalar at one through-thickness fibre, shared by
        // EvaluateStress (single surface) and the governing envelope.
        private static double StressAt(ShellStressSample sample,
            ShellForceType type, double thickness, double z)
        {
            switch (type)
            {
                case ShellForceType.SigmaX:
                    return sample.SigmaX(thickness, z);
                case ShellForceType.SigmaY:
                    return sample.SigmaY(thickness, z);
                case ShellForceType.TauXY:
                    return sample.TauXY(thickness, z);
                case ShellForceType.SigmaVonMises:
                    return sample.VonMises(thickness, z);
                case ShellForceType.Sigma1:
                    return sample.Sigma1(thickness, z);
                case ShellForceType.Sigma2:
                    return sample.Sigma2(thickness, z);
                case ShellForceType.SigmaMean:
                    return sample.SigmaMean(thickness, z);
                case ShellForceType.TauMax:
                    return sample.TauMax(thickness, z);
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// True when the metric varies through the plate thickness and
        /// therefore requires a thickness plus a contour position.
        /// </summary>
        public static bool VariesThroughThickness(ShellForceType type)
        {
            switch (type)
            {
                case ShellForceType.SigmaX:
                case ShellForceType.SigmaY:
                case ShellForceType.TauXY:
                case ShellForceType.SigmaVonMises:
                case ShellForceType.Sigma1:
                case ShellForceType.Sigma2:
                case ShellForceType.SigmaMean:
                case ShellForceType.TauMax:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the metric requires a thickness (stress metrics,
        /// including the top/bottom von Mises values).
        /// </summary>
        public static bool RequiresThickness(ShellForceType type)
            => VariesThroughThickness(type)
               || type == ShellForceType.VonMisesTop
               || type == ShellForceType.VonMisesBottom;

        /// <summary>Human-readable label for a shell result metric.</summary>
        public static string GetLabel(ShellForceType type)
        {
            switch (type)
            {
                case ShellForceType.VonMisesTop: return "σvM (top)";
                case ShellForceType.VonMisesBottom: return "σvM (bottom)";
                // Direct Cauchy stress.
                case ShellForceType.SigmaX: return "σx";
                case ShellForceType.SigmaY: return "σy";
                case ShellForceType.TauXY: return "τxy";
                case ShellForceType.SigmaVonMises: return "σvM (von Mises)";
                case ShellForceType.Sigma1: return "σ1 (max principal)";
                case ShellForceType.Sigma2: return "σ2 (min principal)";
                case ShellForceType.SigmaMean: return "σmean (mean principal)";
                case ShellForceType.TauMax: return "τmax (max in-plane shear)";
                default: return type.ToString();
            }
        }

        /// <summary>
        /// Compact label for a shell result metric; falls back to
        /// <see cref="GetLabel"/> for metrics without a shorter form.
        /// </summary>
        public static string GetShortLabel(ShellForceType type)
        {
            switch (type)
            {
                case ShellForceType.VonMisesTop: return "σvM(top)";
                case ShellForceType.VonMisesBottom: return "σvM(bot)";
                case ShellForceType.SigmaX: return "σx";
                case ShellForceType.SigmaY: return "σy";
                case ShellForceType.TauXY: return "τxy";
                case ShellForceType.SigmaVonMises: return "σvM";
                case ShellForceType.Sigma1: return "σ1";
                case ShellForceType.Sigma2: return "σ2";
                case ShellForceType.SigmaMean: return "σmean";
                case ShellForceType.TauMax: return "τmax";
                default: return GetLabel(type);
            }
        }

        private enum ShellForceDimension
        {
            DistributedLoad,
            LineMoment,
            Pressure
        }

        private static ShellForceDimension GetDimension(ShellForceType type)
        {
            switch (type)
            {
                case ShellForceType.Mx:
                case ShellForceType.My:
                case ShellForceType.Mxy:
                case ShellForceType.M1:
                case ShellForceType.M2:
                    return ShellForceDimension.LineMoment;

                case ShellForceType.VonMisesTop:
                case ShellForceType.VonMisesBottom:
                // Direct stress components share the pressure
                // unit conversion with von Mises.
                case ShellForceType.SigmaX:
                case ShellForceType.SigmaY:
                case ShellForceType.TauXY:
                case ShellForceType.SigmaVonMises:
                case ShellForceType.Sigma1:
                case ShellForceType.Sigma2:
                case ShellForceType.SigmaMean:
                case ShellForceType.TauMax:
                    return ShellForceDimension.Pressure;

                default:
                    return ShellForceDimension.DistributedLoad;
            }
        }

        /// <summary>
        /// Multiplier converting a shell result from internal base units to
        /// the currently selected force/length units.
        /// </summary>
        public static double GetConversionFactor(ShellForceType type,
            ForceUnit forceUnit, LengthUnit lengthUnit)
        {
            switch (GetDimension(type))
            {
                case ShellForceDimension.LineMoment:
                    return UnitConverter.GetForceConversionFactor(forceUnit);
                case ShellForceDimension.Pressure:
                    return UnitConverter.GetPressureConversionFactor(forceUnit, lengthUnit);
                default:
                    return UnitConverter.GetDistributedLoadConversionFactor(forceUnit, lengthUnit);
            }
        }

        /// <summary>
        /// Display unit string for a shell result type, reflecting the
        /// currently selected force/length units (e.g. kN/m, kN*m/m, MPa).
        /// </summary>
        public static string GetUnit(ShellForceType type, ForceUnit forceUnit,
            LengthUnit lengthUnit)
        {
            switch (GetDimension(type))
            {
                case ShellForceDimension.LineMoment:
                    return UnitConverter.GetMomentUnitSymbol(forceUnit, lengthUnit)
                        + "/" + UnitConverter.GetLengthUnitSymbol(lengthUnit);
                case ShellForceDimension.Pressure:
                    return UnitConverter.GetPressureUnitSymbol(forceUnit, lengthUnit);
                default:
                    return UnitConverter.GetDistributedLoadUnitSymbol(forceUnit, lengthUnit);
            }
        }

        /// <summary>
        /// True for the directional shell metrics (resultants N/M/Q and the
        /// direct stress components σx/σy/τxy). Principal and scalar
        /// metrics are not directional.
        /// </summary>
        public static bool IsDirectional(ShellForceType type)
        {
            switch (type)
            {
                case ShellForceType.Nx:
                case ShellForceType.Ny:
                case ShellForceType.Nxy:
                case ShellForceType.Mx:
                case ShellForceType.My:
                case ShellForceType.Mxy:
                case ShellForceType.Qx:
                case ShellForceType.Qy:
                case ShellForceType.SigmaX:
                case ShellForceType.SigmaY:
                case ShellForceType.TauXY:
                    return true;
                default:
                    return false;
            }
        }

    }

    /// <summary>
    /// Shell output vectors for one facet: N / M / Q carry resultant
    /// components in their (x, y, z) slots; the principal outputs carry the
    /// two principals with the angle in z. Stress vectors are evaluated at
    /// the top and bottom surfaces; VonMises, MeanPrincipal and MaxShear
    /// hold (top, bottom, 0). Stress outputs stay zero without a thickness.
    /// </summary>
    public sealed class ShellForceOutputs
    {
        public Vector3d N { get; private set; }
        public Vector3d M { get; private set; }
        public Vector3d Q { get; private set; }

        public Vector3d PrincipalN { get; private set; }
        public Vector3d PrincipalM { get; private set; }

        public Vector3d StressTop { get; private set; }
        public Vector3d StressBottom { get; private set; }
        public Vector3d PrincipalStressTop { get; private set; }
        public Vector3d PrincipalStressBottom { get; private set; }
        public Vector3d VonMises { get; private set; }
        public Vector3d MeanPrincipal { get; private set; }
        public Vector3d MaxShear { get; private set; }

        private ShellForceOutputs()
        {
        }

        public static ShellForceOutputs Zero
            => new ShellForceOutputs();

        public static ShellForceOutputs FromSample(ShellStressSample sample,
            double thickness)
        {
            if (sample == null)
                return Zero;

            var outputs = new ShellForceOutputs
            {
                N = new Vector3d(sample.Nx, sample.Ny, sample.Nxy),
                M = new Vector3d(sample.Mx, sample.My, sample.Mxy),
                Q = new Vector3d(sample.Qx, sample.Qy, 0.0),
                PrincipalN = new Vector3d(sample.N1, sample.N2, sample.NAngle),
                PrincipalM = new Vector3d(sample.M1, sample.M2, sample.MAngle)
            };

            if (thickness <= 0.0)
                return outputs;

            double zTop = 0.5 * thickness;
            double zBottom = -0.5 * thickness;
            outputs.StressTop = new Vector3d(
                sample.SigmaX(thickness, zTop),
                sample.SigmaY(thickness, zTop),
                sample.TauXY(thickness, zTop));
            outputs.StressBottom = new Vector3d(
                sample.SigmaX(thickness, zBottom),
                sample.SigmaY(thickness, zBottom),
                sample.TauXY(thickness, zBottom));
            outputs.PrincipalStressTop = new Vector3d(
                sample.Sigma1(thickness, zTop),
                sample.Sigma2(thickness, zTop),
                sample.SigmaAngle(thickness, zTop));
            outputs.PrincipalStressBottom = new Vector3d(
                sample.Sigma1(thickness, zBottom),
                sample.Sigma2(thickness, zBottom),
                sample.SigmaAngle(thickness, zBottom));
            outputs.VonMises = new Vector3d(
                sample.VonMisesTop(thickness),
                sample.VonMisesBottom(thickness),
                0.0);
            outputs.MeanPrincipal = new Vector3d(
                sample.SigmaMean(thickness, zTop),
                sample.SigmaMean(thickness, zBottom),
                0.0);
            outputs.MaxShear = new Vector3d(
                sample.TauMax(thickness, zTop),
                sample.TauMax(thickness, zBottom),
                0.0);

            return outputs;
        }
    }

    /// <summary>
    /// Shell meshes plus a representative value per centre (for the legend)
    /// and a min/max range (for the gradient base).
    /// </summary>
    public class ShellForcePreview
    {
        public List<Rhino.Geometry.Mesh> Meshes { get; set; }
            = new List<Rhino.Geometry.Mesh>();
        public List<Point3d> Centres { get; set; }
            = new List<Point3d>();
        public List<double> CentreValues { get; set; }
            = new List<double>();

        public double ColorMinValue { get; set; }
        public double ColorMaxValue { get; set; }

        public static ShellForcePreview Empty
            => new ShellForcePreview();
    }

}
