using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FEMur.Loads
{
    /// <summary>
    /// Proportional damping model for time-history analysis, stored as an analysis-setting
    /// load under its own load case (<see cref="Rayleigh"/> with alpha=beta=0 reproduces an
    /// undamped analysis).
    /// </summary>
    public sealed class Damping : Load
    {
        /// <summary>Load case name under which the damping model is stored.</summary>
        public const string AnalysisSettingLoadCase = "_DAMPING";

        private Damping(
            DampingType type,
            double alpha,
            double beta,
            double frequency1,
            double ratio1,
            double[] modalRatios)
        {
            Type = type;
            Alpha = alpha;
            Beta = beta;
            Frequency1 = frequency1;
            Ratio1 = ratio1;
            ModalDampingRatios = new ReadOnlyCollection<double>(modalRatios);
            LoadCase = AnalysisSettingLoadCase;
        }

        private Damping(Damping other) : base(other)
        {
            Type = other.Type;
            Alpha = other.Alpha;
            Beta = other.Beta;
            Frequency1 = other.Frequency1;
            Ratio1 = other.Ratio1;
            ModalDampingRatios = other.ModalDampingRatios;
        }

        /// <summary>Always true; this instance is an analysis setting.</summary>
        public override bool IsAnalysisSetting => true;

        /// <summary>Which model is active.</summary>
        public DampingType Type { get; }

        /// <summary>Mass-proportional coefficient in 1/s.</summary>
        public double Alpha { get; }

        /// <summary>Stiffness-proportional coefficient in s.</summary>
        public double Beta { get; }

        /// <summary>Representative frequency in Hz of a StiffnessProportional request; 0 otherwise.</summary>
        public double Frequency1 { get; }

        /// <summary>Damping ratio at <see cref="Frequency1"/>; 0 for the other types.</summary>
        public double Ratio1 { get; }

        /// <summary>Per-mode damping ratios of a Modal request; empty otherwise.</summary>
        public IReadOnlyList<double> ModalDampingRatios { get; }

        /// <summary>Rayleigh damping C = alpha*M + beta*K with the given coefficients.</summary>
        public static Damping Rayleigh(double alpha, double beta)
        {
            CheckNonNegative(alpha, nameof(alpha));
            CheckNonNegative(beta, nameof(beta));
            return new Damping(DampingType.Rayleigh, alpha, beta, 0d, 0d, Array.Empty<double>());
        }

        /// <summary>
        /// Rayleigh damping satisfying the damping ratios <paramref name="h1"/> and
        /// <paramref name="h2"/> at frequencies <paramref name="f1"/> and <paramref name="f2"/>
        /// (Hz): alpha = 2*w1*w2*(h1*w2 - h2*w1)/(w2^2 - w1^2), beta = 2*(h2*w2 - h1*w1)/(w2^2 - w1^2).
        /// </summary>
        public static Damping RayleighFromFrequencies(double f1, double h1, double f2, double h2)
        {
            CheckPositive(f1, nameof(f1));
            CheckPositive(f2, nameof(f2));
            CheckNonNegative(h1, nameof(h1));
            CheckNonNegative(h2, nameof(h2));
            if (Math.Abs(f2 - f1) <= 1e-9 * Math.Max(f1, f2))
                throw new ArgumentException("f1 and f2 must be different.", nameof(f2));

            const double TwoPi = 2.0 * Math.PI;
            double w1 = TwoPi * f1;
            double w2 = TwoPi * f2;
            double d = w2 * w2 - w1 * w1;
            double alpha = 2.0 * w1 * w2 * (h1 * w2 - h2 * w1) / d;
            double beta = 2.0 * (h2 * w2 - h1 * w1) / d;
            if (alpha < 0d || beta < 0d)
                throw new ArgumentException(
                    $"The given pairs produce negative Rayleigh coefficients (alpha={alpha:G4}, beta={beta:G4}). Check f1, h1, f2 and h2.");
            return new Damping(DampingType.Rayleigh, alpha, beta, 0d, 0d, Array.Empty<double>());
        }

        /// <summary>Stiffness-proportional damping C = beta*K with beta = h1/(pi*f1).</summary>
        public static Damping StiffnessProportional(double f1, double h1)
        {
            CheckPositive(f1, nameof(f1));
            CheckNonNegative(h1, nameof(h1));
            return new Damping(DampingType.StiffnessProportional, 0d, h1 / (Math.PI * f1), f1, h1, Array.Empty<double>());
        }

        /// <summary>Modal damping given per-mode ratios (each in [0, 1)).</summary>
        public static Damping Modal(IEnumerable<double> ratios)
        {
            if (ratios == null) throw new ArgumentNullException(nameof(ratios));
            double[] values = ratios.ToArray();
            if (values.Length == 0)
                throw new ArgumentException("At least one modal damping ratio is required.", nameof(ratios));
            foreach (double ratio in values)
            {
                if (!(ratio >= 0d) || !(ratio < 1d))
                    throw new ArgumentOutOfRangeException(nameof(ratios), "Modal damping ratios must be in [0, 1).");
            }
            return new Damping(DampingType.Modal, 0d, 0d, 0d, 0d, values);
        }

        internal override Load DeepCopyCore() { return new Damping(this); }

        public override string ToString()
        {
            switch (Type)
            {
                case DampingType.StiffnessProportional:
                    return $"Damping StiffnessProportional h={Ratio1:G4} at f={Frequency1:G4} Hz (beta={Beta:G4} s)";
                case DampingType.Modal:
                    return $"Damping Modal ratios=[{string.Join(", ", ModalDampingRatios.Select(x => x.ToString("G4")))}]";
                default:
                    return $"Damping Rayleigh alpha={Alpha:G4} 1/s, beta={Beta:G4} s";
            }
        }

        private static void CheckNonNegative(double value, string name)
        {
            if (!(value >= 0d) || double.IsInfinity(value))
                throw new ArgumentOutOfRangeException(name, name + " must be a non-negative finite number.");
        }

        private static void CheckPositive(double value, string name)
        {
            if (!(value > 0d) || double.IsInfinity(value))
                throw new ArgumentOutOfRangeException(name, name + " must be a positive finite number.");
        }
    }
}
