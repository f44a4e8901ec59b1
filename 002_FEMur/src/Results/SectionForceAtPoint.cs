/*
 * Section forces of a line element at one station, given as the fraction of the length from
 * node i (0 at i, 1 at j), with the same local axes and signs as ElementStress.
 */
namespace FEMur.Results
{
    /// <summary>
    /// Local section forces (N, N·mm) at relative position <see cref="Position"/> along an element.
    /// </summary>
    public sealed class SectionForceAtPoint
    {
        /// <summary>Fraction of the element length from node i (0..1).</summary>
        public double Position { get; set; }

        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }
        public double Mx { get; set; }
        public double My { get; set; }
        public double Mz { get; set; }
    }
}
