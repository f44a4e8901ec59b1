/*
 * Section forces of one beam or truss element at end i, at midspan and at end j, in the
 * element's local axes (N, N·mm). ElementStressCalculator fills them; AddScaled adds a multiple
 * of another element's values in place, which is how load cases are superposed.
 */
namespace FEMur.Results
{
    /// <summary>
    /// Local section forces (Fx axial, Fy/Fz shear, Mx torsion, My/Mz bending) of a line element
    /// at its start (i), middle (mid) and end (j).
    /// </summary>
    public sealed class ElementStress
    {
        /// <summary>Creates a zeroed record for element <paramref name="elementId"/>.</summary>
        public ElementStress(int elementId)
        {
            ElementId = elementId;
        }

        /// <summary>Id of the element.</summary>
        public int ElementId { get; }

        public double Fx_i { get; set; }
        public double Fy_i { get; set; }
        public double Fz_i { get; set; }
        public double Mx_i { get; set; }
        public double My_i { get; set; }
        public double Mz_i { get; set; }

        public double Fx_mid { get; set; }
        public double Fy_mid { get; set; }
        public double Fz_mid { get; set; }
        public double Mx_mid { get; set; }
        public double My_mid { get; set; }
        public double Mz_mid { get; set; }

        public double Fx_j { get; set; }
        public double Fy_j { get; set; }
        public double Fz_j { get; set; }
        public double Mx_j { get; set; }
        public double My_j { get; set; }
        public double Mz_j { get; set; }

        /// <summary>
        /// Adds <paramref name="factor"/> times each of the 18 components of <paramref name="other"/>
        /// to this record.
        /// </summary>
        public void AddScaled(ElementStress other, double factor)
        {
            Fx_i += factor * other.Fx_i;
            Fy_i += factor * other.Fy_i;
            Fz_i += factor * other.Fz_i;
            Mx_i += factor * other.Mx_i;
            My_i += factor * other.My_i;
            Mz_i += factor * other.Mz_i;

            Fx_mid += factor * other.Fx_mid;
            Fy_mid += factor * other.Fy_mid;
            Fz_mid += factor * other.Fz_mid;
            Mx_mid += factor * other.Mx_mid;
            My_mid += factor * other.My_mid;
            Mz_mid += factor * other.Mz_mid;

            Fx_j += factor * other.Fx_j;
            Fy_j += factor * other.Fy_j;
            Fz_j += factor * other.Fz_j;
            Mx_j += factor * other.Mx_j;
            My_j += factor * other.My_j;
            Mz_j += factor * other.Mz_j;
        }
    }
}
