/*
 * A linear elastic isotropic material given by E, Poisson's ratio and density. The shear modulus
 * is either given or derived as G = E / (2 (1 + nu)).
 */
namespace FEMur.Materials
{
    /// <summary>
    /// Isotropic linear elastic material.
    /// </summary>
    public class Material_Isotropic : Material
    {
        /// <summary>
        /// Creates an isotropic material whose shear modulus is derived as E / (2 (1 + nu)).
        /// </summary>
        /// <param name="family">Free-text family.</param>
        /// <param name="name">Material name.</param>
        /// <param name="e">Young's modulus (N/mm²).</param>
        /// <param name="nu">Poisson's ratio.</param>
        /// <param name="density">Density (kg/mm³).</param>
        public Material_Isotropic(string family, string name, double e, double nu, double density)
            : this(family, name, e, nu, density, e / (2.0 * (1.0 + nu)))
        {
        }

        /// <summary>
        /// Creates an isotropic material with an explicit shear modulus <paramref name="g"/> (N/mm²).
        /// </summary>
        public Material_Isotropic(string family, string name, double e, double nu, double density, double g)
            : base(family, name, density, e, g, nu)
        {
        }
    }
}
