/*
 * Doubly symmetric I/H section: flange width B, overall depth H, flange thickness t_f, web
 * thickness t_w and root fillet radius r. The depth runs along local z, so Iyy is the strong
 * axis. Area and second moments include the four root fillets; the shear areas and the torsion
 * constant follow the thin-walled rules of the channel section (web H·t_w for Asz, 5/6 of both
 * flanges for Asy, J = Σ b·t³/3 over both flanges and the clear web). The centroid is the centre,
 * so Cy = Cz = 0.
 */
using System;

namespace FEMur.CrossSections
{
    /// <summary>
    /// Represents an H (I) cross-section shape.
    /// </summary>
    public sealed class CrossSection_H : CrossSection_Beam
    {
        /// <summary>Flange width (mm).</summary>
        public double B { get; }

        /// <summary>Overall depth (mm).</summary>
        public double H { get; }

        /// <summary>Flange thickness (mm).</summary>
        public double t_f { get; }

        /// <summary>Web thickness (mm).</summary>
        public double t_w { get; }

        /// <summary>Root fillet radius (mm); 0 for none.</summary>
        public double r { get; }

        /// <summary>
        /// Stores the dimensions and derives every beam property from them.
        /// </summary>
        public CrossSection_H(string name, double b, double h, double t_f, double t_w, double r)
            : base(name)
        {
            B = b;
            H = h;
            this.t_f = t_f;
            this.t_w = t_w;
            this.r = r;

            CalculateSectionProperties();
        }

        private void CalculateSectionProperties()
        {
            double hWeb = H - 2.0 * t_f;
            double zFlange = (H - t_f) / 2.0;
            double zInner = H / 2.0 - t_f;

            var sums = new SectionSums();
            sums.AddRectangle(B, t_f, 0, zFlange);
            sums.AddRectangle(B, t_f, 0, -zFlange);
            sums.AddRectangle(t_w, hWeb, 0, 0);
            // One fillet in each web-flange corner.
            for (int sy = -1; sy <= 1; sy += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    sums.AddSpandrel(r, sy * t_w / 2.0, sz * zInner, sy, -sz);

            A = sums.Area;
            Iyy = sums.Iyy;
            Izz = sums.Izz;
            Cy = 0;
            Cz = 0;

            Calculate_iy_iz();

            Zy = Iyy / (H / 2.0);
            Zz = Izz / (B / 2.0);

            Asy = (5.0 / 6.0) * (2.0 * B * t_f);
            Asz = H * t_w;

            J = (1.0 / 3.0) * (2.0 * B * Math.Pow(t_f, 3) + hWeb * Math.Pow(t_w, 3));
        }

        public override string ToString() => $"CrossSection_H(Name={Name})";

        /// <summary>
        /// Rebuilt from the dimensions, so all derived properties are recomputed in the copy.
        /// </summary>
        internal override CrossSection DeepCopyCore() => new CrossSection_H(Name, B, H, t_f, t_w, r);
    }
}
