/*
 * Angle section with sharp corners: leg A_leg along local z (vertical), leg B_leg along local y
 * (horizontal), both of thickness t, meeting at the heel. Area, centroid and second moments come
 * from the two legs (the corner square counted once). Iyy and Izz are taken about centroidal
 * axes parallel to the legs (the product of inertia is not used). Cy and Cz hold the centroid's
 * distance from the heel along the height (A_leg) and the width (B_leg). Each leg is a rectangle
 * sheared in its own plane, so Asz = 5/6·A_leg·t and Asy = 5/6·B_leg·t; the open thin-walled
 * torsion constant uses the leg centre lines, J = (A_leg + B_leg − t)·t³/3.
 */
using System;

namespace FEMur.CrossSections
{
    /// <summary>
    /// Represents an L (angle) cross-section shape.
    /// </summary>
    public sealed class CrossSection_L : CrossSection_Beam
    {
        /// <summary>Vertical leg length (mm).</summary>
        public double A_leg { get; }

        /// <summary>Horizontal leg length (mm).</summary>
        public double B_leg { get; }

        /// <summary>Leg thickness (mm).</summary>
        public double t { get; }

        /// <summary>
        /// Stores the dimensions and derives every beam property from them.
        /// </summary>
        public CrossSection_L(string name, double a_leg, double b_leg, double t)
            : base(name)
        {
            A_leg = a_leg;
            B_leg = b_leg;
            this.t = t;

            CalculateSectionProperties();
        }

        private void CalculateSectionProperties()
        {
            // Heel at the origin; the vertical leg takes the corner square, the horizontal leg the rest.
            var sums = new SectionSums();
            sums.AddRectangle(t, A_leg, t / 2.0, A_leg / 2.0);
            sums.AddRectangle(B_leg - t, t, t + (B_leg - t) / 2.0, t / 2.0);

            A = sums.Area;
            Iyy = sums.Iyy;
            Izz = sums.Izz;
            Cy = sums.CentroidZ;
            Cz = sums.CentroidY;

            Calculate_iy_iz();

            Zy = Iyy / Math.Max(Cy, A_leg - Cy);
            Zz = Izz / Math.Max(Cz, B_leg - Cz);

            Asy = (5.0 / 6.0) * (B_leg * t);
            Asz = (5.0 / 6.0) * (A_leg * t);

            J = (1.0 / 3.0) * (A_leg + B_leg - t) * Math.Pow(t, 3);
        }

        public override string ToString() => $"CrossSection_L(Name={Name})";

        /// <summary>
        /// Rebuilt from the dimensions, so all derived properties are recomputed in the copy.
        /// </summary>
        internal override CrossSection DeepCopyCore() => new CrossSection_L(Name, A_leg, B_leg, t);
    }
}
