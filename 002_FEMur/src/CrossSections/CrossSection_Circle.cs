/*
 * Circular section of outer diameter D: a pipe of wall t when 0 < t < D/2, otherwise a solid
 * round bar. Area, second moments (the same about both axes), polar torsion constant J = 2I and
 * moduli I/(D/2) are exact for both. Shear areas use the usual shape factors: 0.9·A for the
 * solid bar and 0.5·A for the pipe. The centroid is the centre.
 */
using System;

namespace FEMur.CrossSections
{
    /// <summary>
    /// Represents a circular pipe or solid round cross-section.
    /// </summary>
    public sealed class CrossSection_Circle : CrossSection_Beam
    {
        /// <summary>Outer diameter (mm).</summary>
        public double D { get; }

        /// <summary>Wall thickness (mm); solid unless 0 &lt; t &lt; D/2.</summary>
        public double t { get; }

        /// <summary>
        /// Stores the dimensions and derives every beam property from them.
        /// </summary>
        public CrossSection_Circle(string name, double d, double t)
            : base(name)
        {
            D = d;
            this.t = t;

            CalculateSectionProperties();
        }

        private void CalculateSectionProperties()
        {
            bool hollow = t > 0 && t < D / 2.0;
            double d = hollow ? D - 2.0 * t : 0.0;

            A = Math.PI * (D * D - d * d) / 4.0;
            Iyy = Math.PI * (Math.Pow(D, 4) - Math.Pow(d, 4)) / 64.0;
            Izz = Iyy;
            J = 2.0 * Iyy;
            Cy = 0;
            Cz = 0;

            Calculate_iy_iz();

            Zy = Iyy / (D / 2.0);
            Zz = Zy;

            double shearFactor = hollow ? 0.5 : 0.9;
            Asy = shearFactor * A;
            Asz = shearFactor * A;
        }

        public override string ToString() => $"CrossSection_Circle(Name={Name})";

        /// <summary>
        /// Rebuilt from the dimensions, so all derived properties are recomputed in the copy.
        /// </summary>
        internal override CrossSection DeepCopyCore() => new CrossSection_Circle(Name, D, t);
    }
}
