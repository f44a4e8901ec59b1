/*
 * Plate section for shell elements: only the full thickness t (mm). Shell elements evaluate the
 * membrane, bending and shear laws with t and sample stresses at ±t/2. It is not a beam section.
 */
namespace FEMur.CrossSections
{
    /// <summary>
    /// Represents a shell (plate) cross-section given by its thickness.
    /// </summary>
    public sealed class CrossSection_Shell : CrossSection
    {
        /// <summary>Full plate thickness (mm).</summary>
        public double Thickness { get; }

        /// <summary>
        /// Creates a shell section of the given thickness; the name is set separately.
        /// </summary>
        public CrossSection_Shell(double thickness)
        {
            Thickness = thickness;
        }

        public override string ToString() => $"CrossSection_Shell(Name={Name}, t={Thickness})";

        internal override CrossSection DeepCopyCore() => new CrossSection_Shell(Thickness) { Name = Name };
    }
}
