/*
 * Holds named cross-section data. An abstract root carries the name and a deep-copy hook. A beam
 * base holds area, shear areas, torsion constant, second moments, radii of gyration, section
 * moduli and centroid offsets, and three sealed beam shapes derive from it. The channel and
 * lipped-channel constructors store their dimensions and derive every beam property at once, while
 * the custom section takes its properties directly. DeepCopy rebuilds each shape from its defining
 * inputs through that shape's constructor, so derived values are recomputed rather than copied.
 */
using System;
using System.Collections.Generic;

namespace FEMur.CrossSections
{
    /// <summary>
    /// Abstract base class for all cross-sections in the FEM model.
    /// </summary>
    public abstract class CrossSection
    {
        /// <summary>
        /// Gets or sets the name or identifier of the cross-section.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The constructors are private protected, so only derived types in this assembly can
        /// create sections.
        /// </summary>
        private protected CrossSection() { }

        private protected CrossSection(CrossSection other)
        {
            Name = other.Name;
        }

        private protected CrossSection(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Each sealed shape implements this; DeepCopy is the public entry point.
        /// </summary>
        internal abstract CrossSection DeepCopyCore();

        public CrossSection DeepCopy() => DeepCopyCore();

        public override string ToString()
        {
            return $"CrossSection: {Name}";
        }
    }

    /// <summary>
    /// Base class for all beam cross-sections, inheriting from CrossSection.
    /// </summary>
    public abstract class CrossSection_Beam : CrossSection
    {
        public double A { get; set; }
        public double Asy { get; set; }
        public double Asz { get; set; }
        public double J { get; set; }
        public double Iyy { get; set; }
        public double Izz { get; set; }
        public double Iy { get; set; }
        public double Iz { get; set; }
        public double Zy { get; set; }
        public double Zz { get; set; }
        public double Cy { get; set; }
        public double Cz { get; set; }

        private protected CrossSection_Beam() : base() { }

        private protected CrossSection_Beam(string name) : base(name) { }

        /// <summary>
        /// This constructor leaves Asy, Asz, Cy and Cz at 0.
        /// </summary>
        private protected CrossSection_Beam(string name, double a, double J, double Iyy, double Izz,
                              double iy, double iz,
                              double Zy, double Zz)
            : base(name)
        {
            A = a;
            this.J = J;
            this.Iyy = Iyy;
            this.Izz = Izz;
            Iy = iy;
            Iz = iz;
            this.Zy = Zy;
            this.Zz = Zz;
        }

        /// <summary>
        /// Radius of gyration is sqrt(I / A); Iyy = 8 with A = 2 gives Iy = 2. With A = 0 the
        /// division yields NaN or infinity instead of throwing, which is why the custom section
        /// only calls this for positive A.
        /// </summary>
        public void Calculate_iy_iz()
        {
            Iy = Math.Sqrt(Iyy / A);
            Iz = Math.Sqrt(Izz / A);
        }
    }

    /// <summary>
    /// Represents a C-channel cross-section shape.
    /// </summary>
    public sealed class CrossSection_C : CrossSection_Beam
    {
        public double H { get; set; }
        public double B { get; set; }
        public double t_w { get; set; }
        public double t_f { get; set; }

        /// <summary>
        /// Leaves all dimensions and properties at zero; setting H, B, t_w or t_f later recomputes
        /// nothing.
        /// </summary>
        public CrossSection_C() { }

        public CrossSection_C(string name, double h, double b, double t_w, double t_f)
            : base(name)
        {
            H = h;
            B = b;
            this.t_w = t_w;
            this.t_f = t_f;

            // Derived properties are set once here; later changes to the dimension properties are
            // not reflected in them.
            CalculateSectionProperties();
        }

        private void CalculateSectionProperties()
        {
            // The web height excludes both flange thicknesses, so the corner overlaps are counted
            // once, in the flanges.
            double h_web = H - 2.0 * t_f;
            double a_web = t_w * h_web;
            double z_web = t_w / 2.0;

            double a_flanges = 2.0 * (B * t_f);
            double z_flanges = B / 2.0;

            A = a_web + a_flanges;

            // Cz is the area-weighted average of the web at t_w/2 and the flanges at B/2. With H =
            // 200, B = 80, t_w = 6 and t_f = 10, a_web = 1080, a_flanges = 1600, A = 2680 and Cz ≈
            // 25.09.
            double z_cg = (a_web * z_web + a_flanges * z_flanges) / A;
            Cz = z_cg;
            Cy = 0;

            Asy = (5.0 / 6.0) * (2.0 * B * t_f);
            Asz = H * t_w;

            // Each flange sits y_p from mid-depth, so its parallel-axis term is taken about
            // mid-depth with no centroid shift.
            double y_p = (H - t_f) / 2.0;
            double Iyy_web = t_w * Math.Pow(h_web, 3) / 12.0;
            double Iyy_flanges = 2.0 * (B * Math.Pow(t_f, 3) / 12.0 + B * t_f * y_p * y_p);
            Iyy = Iyy_web + Iyy_flanges;

            // Izz moves the web and flange terms to the computed centroid z_cg.
            double Izz_web = h_web * Math.Pow(t_w, 3) / 12.0 + a_web * Math.Pow(z_web - z_cg, 2);
            double Izz_flanges = 2.0 * (t_f * Math.Pow(B, 3) / 12.0 + B * t_f * Math.Pow(z_flanges - z_cg, 2));
            Izz = Izz_web + Izz_flanges;

            // This must run after A, Iyy and Izz are set.
            Calculate_iy_iz();

            Zy = Iyy / (H / 2.0);
            // Using the larger distance from the centroid to either edge (0 or B) gives the
            // smaller of the two moduli.
            double c_max = Math.Max(z_cg, B - z_cg);
            Zz = Izz / c_max;

            // Open thin-walled torsion: one third of the sum of length times thickness cubed over
            // both flanges and the web.
            J = (1.0 / 3.0) * (2.0 * B * Math.Pow(t_f, 3) + h_web * Math.Pow(t_w, 3));
        }

        public override string ToString() => $"CrossSection_C(Name={Name})";

        internal override CrossSection DeepCopyCore() => new CrossSection_C(Name, H, B, t_w, t_f);
    }

    /// <summary>
    /// Represents a lipped C-channel cross-section shape.
    /// </summary>
    public sealed class CrossSection_CLipped : CrossSection_Beam
    {
        public double H { get; set; }
        public double A_flange { get; set; }
        public double B_lip { get; set; }
        public double t { get; set; }

        public CrossSection_CLipped() { }

        public CrossSection_CLipped(string name, double h, double a, double b, double t)
            : base(name)
        {
            H = h;
            A_flange = a;
            B_lip = b;
            this.t = t;

            CalculateSectionProperties();
        }

        private void CalculateSectionProperties()
        {
            // Each length is reduced by the thickness and clamped at zero, so a part shorter than
            // the thickness adds no negative area.
            double h_web = Math.Max(H - t, 0);
            double a_flange = Math.Max(A_flange - t, 0);
            double b_lip = Math.Max(B_lip - t / 2.0, 0);

            double y_flange = H / 2.0 - t / 2.0;
            double z_web = t / 2.0;
            double z_flange2 = A_flange - t / 2.0;
            double y_lip = y_flange - b_lip / 2.0;

            var parts = new List<Part>();
            // The web part sits at Z = t/2 and Y = 0, spanning h_web.
            parts.Add(new Part
            {
                Area = h_web * t,
                Z = z_web,
                Y = 0,
                Iyy0 = t * h_web * h_web * h_web / 12.0,
                Izz0 = h_web * t * t * t / 12.0
            });

            // sign takes −1 and then +1, adding the two mirrored flanges at Y = ±y_flange and Z =
            // A_flange/2.
            for (int sign = -1; sign <= 1; sign += 2)
            {
                parts.Add(new Part
                {
                    Area = a_flange * t,
                    Z = A_flange / 2.0,
                    Y = sign * y_flange,
                    Iyy0 = a_flange * t * t * t / 12.0,
                    Izz0 = t * a_flange * a_flange * a_flange / 12.0
                });
            }

            // The lips are added the same way, at Y = ±y_lip and Z = A_flange − t/2.
            for (int sign = -1; sign <= 1; sign += 2)
            {
                parts.Add(new Part
                {
                    Area = b_lip * t,
                    Z = z_flange2,
                    Y = sign * y_lip,
                    Iyy0 = t * b_lip * b_lip * b_lip / 12.0,
                    Izz0 = b_lip * t * t * t / 12.0
                });
            }

            double areaTotal = 0;
            double first = 0;
            foreach (var p in parts)
            {
                areaTotal += p.Area;
                first += p.Area * p.Z;
            }
            A = areaTotal;

            // zCenter is the area-weighted mean of the part Z positions. Cy is 0 because the parts
            // come in mirrored pairs about Y = 0 with the web on it.
            double zCenter = first / areaTotal;
            Cz = zCenter;
            Cy = 0;

            double iyy = 0;
            double izz = 0;
            foreach (var p in parts)
            {
                // Iyy is taken about Y = 0 and Izz about zCenter, each adding the part's own
                // second moment to its parallel-axis term.
                iyy += p.Iyy0 + p.Area * p.Y * p.Y;
                izz += p.Izz0 + p.Area * (p.Z - zCenter) * (p.Z - zCenter);
            }
            Iyy = iyy;
            Izz = izz;

            Calculate_iy_iz();

            Zy = Iyy / (H / 2.0);
            // As for the plain channel, the larger of the two edge distances (0 or A_flange) is
            // used.
            Zz = Izz / Math.Max(zCenter, A_flange - zCenter);

            Asy = (5.0 / 6.0) * (2.0 * A_flange * t);
            Asz = H * t;

            // t_total_area holds the summed reduced lengths of web, flanges and lips; J is t³/3
            // times that sum.
            double t_total_area = h_web + 2.0 * a_flange + 2.0 * b_lip;
            J = (1.0 / 3.0) * Math.Pow(t, 3) * t_total_area;
        }

        public override string ToString() => $"CrossSection_CLipped(Name={Name})";

        /// <summary>
        /// Rebuilt from the dimensions, so all derived properties are recomputed in the copy.
        /// </summary>
        internal override CrossSection DeepCopyCore() => new CrossSection_CLipped(Name, H, A_flange, B_lip, t);

        /// <summary>
        /// One rectangular piece of the section; Iyy0 and Izz0 are its second moments about its own
        /// centroid.
        /// </summary>
        private struct Part
        {
            public double Area;
            public double Z;
            public double Y;
            public double Iyy0;
            public double Izz0;
        }
    }

    /// <summary>
    /// Represents a custom (arbitrary) cross-section.
    /// </summary>
    public sealed class CrossSection_Custom : CrossSection_Beam
    {
        public CrossSection_Custom() { }

        public CrossSection_Custom(string name, double a, double iyy, double izz, double j,
                                   double asy = 0.0, double asz = 0.0)
            : base(name)
        {
            A = a;
            Iyy = iyy;
            Izz = izz;
            J = j;
            Asy = asy;
            Asz = asz;

            // Without positive area, Iy and Iz stay 0. Cy, Cz, Zy and Zz are never set by this
            // type.
            if (A > 0.0)
            {
                Calculate_iy_iz();
            }
        }

        public override string ToString() => $"CrossSection_Custom(Name={Name})";

        /// <summary>
        /// A, Iyy, Izz, J, Asy and Asz are passed to the constructor and Zy, Zz, Cy and Cz are
        /// copied across, so values set directly on Iy or Iz are not carried to the copy.
        /// </summary>
        internal override CrossSection DeepCopyCore() => new CrossSection_Custom(Name, A, Iyy, Izz, J, Asy, Asz)
        {
            Zy = this.Zy,
            Zz = this.Zz,
            Cy = this.Cy,
            Cz = this.Cz
        };
    }
}
