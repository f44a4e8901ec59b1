/*
 * Base of the library's materials: an identification (family and name), the density and the
 * three elastic constants E, G and Nu that the beam, truss and shell formulations read. Derived
 * types decide how those three follow from their own constants.
 */
namespace FEMur.Materials
{
    /// <summary>
    /// Abstract base class for linear elastic materials. Units: E and G in N/mm², density in kg/mm³.
    /// </summary>
    public abstract class Material
    {
        /// <summary>Free-text material family (e.g. "Isotropic", "Steel").</summary>
        public string Family { get; }

        /// <summary>Material name.</summary>
        public string Name { get; }

        /// <summary>Young's modulus used by the element formulations (N/mm²).</summary>
        public double E { get; }

        /// <summary>Shear modulus used by the element formulations (N/mm²).</summary>
        public double G { get; }

        /// <summary>Poisson's ratio used by the element formulations.</summary>
        public double Nu { get; }

        /// <summary>Mass density (kg/mm³).</summary>
        public double Density { get; }

        /// <summary>
        /// Stores the identification, the density and the elastic constants that elements read.
        /// </summary>
        protected Material(string family, string name, double density, double e, double g, double nu)
        {
            Family = family;
            Name = name;
            Density = density;
            E = e;
            G = g;
            Nu = nu;
        }
    }
}
