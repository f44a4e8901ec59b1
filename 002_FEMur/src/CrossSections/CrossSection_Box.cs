/*
 * Rectangular section of width B (local y) and height H (local z) with outer corner radius r:
 * a hollow tube of wall t when 0 < t < min(B, H)/2, otherwise (t = 0 in particular) a solid
 * rectangle. The tube's inner corners have radius max(0, r − t), as the section drawing shows.
 * Area and second moments subtract the rounded-off corners. A tube gets the closed thin-walled
 * torsion constant J = 4·Am²·t / s over its wall centre line (corner radius r − t/2 when
 * positive) and its walls as shear areas (Asz = 2·H·t, Asy = 2·B·t); a solid rectangle gets
 * J = a·b³·(1/3 − 0.21·(b/a)·(1 − b⁴/(12·a⁴))) (a ≥ b) and shear areas 5/6·A.
 */
using System;

namespace FEMur.CrossSections
{
    /// <summary>
    /// Represents a rectangular tube (box) or, with no wall thickness, a solid rectangle.
    /// </summary>
    public sealed class CrossSection_Box : CrossSection_Beam
    {
        /// <summary>Width (mm).</summary>
        public double B { get; }

        /// <summary>Height (mm).</summary>
        public double H { get; }

        /// <summary>Wall thickness (mm); 0 for a solid rectangle.</summary>
        public double t { get; }

        /// <summary>Outer corner radius (mm).</summary>
        public double r { get; }

        /// <summary>
        /// Stores the dimensions and derives every beam property from them.
        /// </summary>
        public CrossSection_Box(string name, double b, double h, double t, double r)
            : base(name)
        {
            B = b;
            H = h;
            this.t = t;
            this.r = r;

            CalculateSectionProperties();
        }

        /// <summary>True when the wall leaves an opening, i.e. 0 &lt; t &lt; min(B, H)/2.</summary>
        private bool IsHollow => t > 0 && t < Math.Min(B, H) / 2.0;

        private void CalculateSectionProperties()
        {
            var sums = new SectionSums();
            AddRoundedRectangle(sums, B, H, r, 1.0);
            if (IsHollow)
                AddRoundedRectangle(sums, B - 2.0 * t, H - 2.0 * t, Math.Max(0.0, r - t), -1.0);

            A = sums.Area;
            Iyy = sums.Iyy;
            Izz = sums.Izz;
            Cy = 0;
            Cz = 0;

            Calculate_iy_iz();

            Zy = Iyy / (H / 2.0);
            Zz = Izz / (B / 2.0);

            if (IsHollow)
            {
                double rm = Math.Max(0.0, r - t / 2.0);
                double bm = B - t;
                double hm = H - t;
                double areaMid = bm * hm - (4.0 - Math.PI) * rm * rm;
                double perimeterMid = 2.0 * (bm + hm) - (8.0 - 2.0 * Math.PI) * rm;
                J = 4.0 * areaMid * areaMid * t / perimeterMid;

                Asy = 2.0 * B * t;
                Asz = 2.0 * H * t;
            }
            else
            {
                double a = Math.Max(B, H);
                double b = Math.Min(B, H);
                J = a * b * b * b * (1.0 / 3.0 - 0.21 * (b / a) * (1.0 - Math.Pow(b / a, 4) / 12.0));

                Asy = (5.0 / 6.0) * A;
                Asz = (5.0 / 6.0) * A;
            }
        }

        /// <summary>Adds or removes a centred rectangle whose four corners are rounded with radius <paramref name="radius"/>.</summary>
        private static void AddRoundedRectangle(SectionSums sums, double width, double height, double radius, double sign)
        {
            sums.AddRectangle(width, height, 0, 0, sign);
            for (int sy = -1; sy <= 1; sy += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    sums.AddSpandrel(radius, sy * width / 2.0, sz * height / 2.0, -sy, -sz, -sign);
        }

        public override string ToString() => $"CrossSection_Box(Name={Name})";

        /// <summary>
        /// Rebuilt from the dimensions, so all derived properties are recomputed in the copy.
        /// </summary>
        internal override CrossSection DeepCopyCore() => new CrossSection_Box(Name, B, H, t, r);
    }
}
