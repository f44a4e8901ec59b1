/*
 * A linear elastic orthotropic material with nine constants: three Young's moduli, three shear
 * moduli and three Poisson's ratios. The element formulations read only the base E, G and Nu,
 * which are taken in the x-y plane: E = Ex, G = Gxy, Nu = Nuxy.
 */
namespace FEMur.Materials
{
    /// <summary>
    /// Orthotropic linear elastic material. Moduli in N/mm², density in kg/mm³.
    /// </summary>
    public class Material_Orthotropic : Material
    {
        /// <summary>Young's modulus in x (N/mm²).</summary>
        public double Ex { get; }
        /// <summary>Young's modulus in y (N/mm²).</summary>
        public double Ey { get; }
        /// <summary>Young's modulus in z (N/mm²).</summary>
        public double Ez { get; }
        /// <summary>Shear modulus in the x-y plane (N/mm²).</summary>
        public double Gxy { get; }
        /// <summary>Shear modulus in the y-z plane (N/mm²).</summary>
        public double Gyz { get; }
        /// <summary>Shear modulus in the z-x plane (N/mm²).</summary>
        public double Gzx { get; }
        /// <summary>Poisson's ratio xy.</summary>
        public double Nuxy { get; }
        /// <summary>Poisson's ratio yz.</summary>
        public double Nuyz { get; }
        /// <summary>Poisson's ratio zx.</summary>
        public double Nuzx { get; }

        /// <summary>
        /// Creates an orthotropic material. Note that the density comes third, before the moduli.
        /// </summary>
        public Material_Orthotropic(string family, string name, double density,
            double ex, double ey, double ez,
            double gxy, double gyz, double gzx,
            double nuxy, double nuyz, double nuzx)
            : base(family, name, density, ex, gxy, nuxy)
        {
            Ex = ex;
            Ey = ey;
            Ez = ez;
            Gxy = gxy;
            Gyz = gyz;
            Gzx = gzx;
            Nuxy = nuxy;
            Nuyz = nuyz;
            Nuzx = nuzx;
        }
    }
}
