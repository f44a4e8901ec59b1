/*
 * Tee section: flange B × t_f on top of a web (stem) of thickness t_w, overall depth H, with a
 * root fillet of radius r on each side of the web-flange junction. The depth runs along local z.
 * Area, centroid and second moments include the fillets; the section is symmetric about the web,
 * so only the height of the centroid is off centre: Cy holds it, measured from the stem tip (the
 * height-direction offset, as the channel keeps its width-direction offset in Cz). Shear areas and
 * torsion follow the channel's thin-walled rules (Asz = H·t_w, Asy = 5/6·B·t_f,
 * J = (B·t_f³ + (H − t_f)·t_w³)/3).
 */
using System;

namespace FEMur.CrossSections
{
    /// <summary>
    /// Represents a T cross-section shape.
    /// </summary>
    public sealed class CrossSection_T : CrossSection_Beam
    {
        /// <summary>Overall depth (mm).</summary>
        public double H { get; }

        /// <summary>Flange width (mm).</summary>
        public double B { get; }

        /// <summary>Web thickness (mm).</summary>
        public double t_w { get; }

        /// <summary>Flange thickness (mm).</summary>
        public double t_f { get; }

        /// <summary>Root fillet radius (mm); 0 for none.</summary>
        public double r { get; }

        /// <summary>
        /// Stores the dimensions and derives every beam property from them. Note the argument order
        /// (H, B, t_w, t_f), which differs from <see cref="CrossSection_H"/>.
        /// </summary>
        public CrossSection_T(string name, double h, double b, double t_w, double t_f, double r)
            : base(name)
        {
            H = h;
            B = b;
            this.t_w = t_w;
            this.t_f = t_f;
            this.r = r;

            CalculateSectionProperties();
        }

        private void CalculateSectionProperties()
        {
            // z is measured up from the stem tip.
            double hWeb = H - t_f;

            var sums = new SectionSums();
            sums.AddRectangle(B, t_f, 0, H - t_f / 2.0);
            sums.AddRectangle(t_w, hWeb, 0, hWeb / 2.0);
            sums.AddSpandrel(r, t_w / 2.0, hWeb, 1, -1);
            sums.AddSpandrel(r, -t_w / 2.0, hWeb, -1, -1);

            A = sums.Area;
            Iyy = sums.Iyy;
            Izz = sums.Izz;
            Cy = sums.CentroidZ;
            Cz = 0;

            Calculate_iy_iz();

            // The farther fibre (stem tip or flange top) gives the smaller modulus.
            Zy = Iyy / Math.Max(Cy, H - Cy);
            Zz = Izz / (B / 2.0);

            Asy = (5.0 / 6.0) * (B * t_f);
            Asz = H * t_w;

            J = (1.0 / 3.0) * (B * Math.Pow(t_f, 3) + hWeb * Math.Pow(t_w, 3));
        }

        public override string ToString() => $"CrossSection_T(Name={Name})";

        /// <summary>
        /// Rebuilt from the dimensions, so all derived properties are recomputed in the copy.
        /// </summary>
        internal override CrossSection DeepCopyCore() => new CrossSection_T(Name, H, B, t_w, t_f, r);
    }
}
