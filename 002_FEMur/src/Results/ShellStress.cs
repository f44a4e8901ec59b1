/*
 * Stores shell stress resultants for one element and turns them into stresses through the
 * thickness on demand. ShellStress holds a centre sample, one sample per element node and the
 * local axis vectors. Each ShellStressSample stores eight resultants and computes everything else
 * from them on every call. The stress methods use linear bending across the thickness, and all
 * principal values and angles come from one Mohr's circle helper.
 */
using System;
using System.Collections.Generic;

namespace FEMur.Results
{
    /// <summary>
    /// Stress resultants of a linear shell element, on the reference surface.
    /// One sample at the element centre and one per element node.
    /// </summary>
    /// <remarks>
    /// The samples carry membrane forces <see cref="ShellStressSample.Nx"/>, <see cref="ShellStressSample.Ny"/>, <see cref="ShellStressSample.Nxy"/> [N/mm]
    /// and element plate moments <see cref="ShellStressSample.Mx"/>, <see cref="ShellStressSample.My"/>, <see cref="ShellStressSample.Mxy"/> [N·mm/mm],
    /// plus shear forces <see cref="ShellStressSample.Qx"/>, <see cref="ShellStressSample.Qy"/> [N/mm].
    /// Stresses through the thickness follow from <c>σx = Nx/t + z·(12/t³)·Mx</c> and so on;
    /// the methods of <see cref="ShellStressSample"/> take the thickness and the height <c>z</c>.
    /// </remarks>
    public sealed class ShellStress
    {
        public int ElementId { get; set; }

        /// <summary>Local x-axis direction of the plate in global coordinates.</summary>
        internal double[]? LocalAxisXArray { get; set; }
        /// <summary>Local y-axis direction of the plate in global coordinates.</summary>
        internal double[]? LocalAxisYArray { get; set; }
        /// <summary>Plate normal (local z-axis) in global coordinates.</summary>
        internal double[]? LocalAxisZArray { get; set; }
        /// <summary>
        /// Read-only views of the internal arrays; they are null when no axis has been set.
        /// </summary>
        public IReadOnlyList<double>? LocalAxisX => LocalAxisXArray;
        public IReadOnlyList<double>? LocalAxisY => LocalAxisYArray;
        public IReadOnlyList<double>? LocalAxisZ => LocalAxisZArray;

        /// <summary>Stress resultants at the element centre.</summary>
        public ShellStressSample Center { get; set; }
        /// <summary>Stress resultants at each element node, in element-node order.</summary>
        internal ShellStressSample[] NodesArray { get; set; }
        /// <summary>
        /// Empty until the internal NodesArray is replaced, because both constructors start it as
        /// an empty array.
        /// </summary>
        public IReadOnlyList<ShellStressSample> Nodes => NodesArray;

        public ShellStress()
        {
            Center = new ShellStressSample();
            NodesArray = Array.Empty<ShellStressSample>();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, but it also sets ElementId; Combine uses it
        /// to create its accumulators.
        /// </summary>
        public ShellStress(int elementId)
        {
            ElementId = elementId;
            Center = new ShellStressSample();
            NodesArray = Array.Empty<ShellStressSample>();
        }

        public override string ToString()
        {
            // Center has a public setter and may be null, so a zeroed sample stands in for
            // display.
            var c = Center ?? new ShellStressSample();
            return $"ShellStress(Element {ElementId}): " +
                   $"Center[Nx={c.Nx:F2}, Ny={c.Ny:F2}, Nxy={c.Nxy:F2}, " +
                   $"Mx={c.Mx:F2}, My={c.My:F2}, Mxy={c.Mxy:F2}, Qx={c.Qx:F2}, Qy={c.Qy:F2}]";
        }
    }

    /// <summary>Membrane forces, plate moments, shear forces and stresses through the thickness</summary>
    public sealed class ShellStressSample
    {
        /// <summary>Membrane normal forces [N/mm]: tension positive, compression negative.</summary>
        public double Nx { get; set; }
        /// <summary>
        /// Same units and sign rule as Nx.
        /// </summary>
        public double Ny { get; set; }
        /// <summary>Membrane shear force [N/mm] — equal to the mean shear stress [N/mm²] multiplied by the thickness [mm].</summary>
        public double Nxy { get; set; }
        /// <summary>Plate bending moments [N·mm/mm].</summary>
        public double Mx { get; set; }
        /// <summary>
        /// Same units as Mx.
        /// </summary>
        public double My { get; set; }
        /// <summary>Plate torsional moment [N·mm/mm].</summary>
        public double Mxy { get; set; }
        /// <summary>Transverse shear forces [N/mm].</summary>
        public double Qx { get; set; }
        /// <summary>
        /// Same units as Qx.
        /// </summary>
        public double Qy { get; set; }

        /// <summary>Maximum principal force from the membrane forces Nx, Ny, Nxy [N/mm].</summary>
        public double N1 => Principal(Nx, Ny, Nxy, out _, true);
        /// <summary>Minimum principal force from the membrane forces Nx, Ny, Nxy [N/mm].</summary>
        public double N2 => Principal(Nx, Ny, Nxy, out _, false);
        /// <summary>Angle of N1 from the x-axis [deg].</summary>
        public double NAngle { get { Principal(Nx, Ny, Nxy, out double a, true); return a; } }

        /// <summary>Maximum principal bending moment [N·mm/mm].</summary>
        public double M1 => Principal(Mx, My, Mxy, out _, true);
        /// <summary>Minimum principal bending moment [N·mm/mm].</summary>
        public double M2 => Principal(Mx, My, Mxy, out _, false);
        /// <summary>Angle of M1 from the x-axis [deg].</summary>
        public double MAngle { get { Principal(Mx, My, Mxy, out double a, true); return a; } }

        /// <summary>Von Mises stress at the top face, z = +t/2.</summary>
        public double VonMisesTop(double thickness) => VonMises(thickness, thickness / 2);
        /// <summary>Von Mises stress at the bottom face, z = -t/2.</summary>
        public double VonMisesBottom(double thickness) => VonMises(thickness, -thickness / 2);

        /// <summary>Normal stress in x at height <paramref name="z"/> from the middle plane: Nx/t + 12·z/t³·Mx.</summary>
        public double SigmaX(double thickness, double z) => Nx / thickness + BendingFactor(thickness, z) * Mx;
        /// <summary>
        /// Same linear membrane-plus-bending rule as SigmaX, using Ny and My.
        /// </summary>
        public double SigmaY(double thickness, double z) => Ny / thickness + BendingFactor(thickness, z) * My;
        /// <summary>
        /// Membrane shear plus the torsional moment scaled by the same bending factor.
        /// </summary>
        public double TauXY(double thickness, double z) => Nxy / thickness + BendingFactor(thickness, z) * Mxy;

        /// <summary>Maximum principal stress from SigmaX, SigmaY and TauXY.</summary>
        public double Sigma1(double thickness, double z) => Principal(SigmaX(thickness, z), SigmaY(thickness, z), TauXY(thickness, z), out _, true);
        /// <summary>Minimum principal stress from SigmaX, SigmaY and TauXY.</summary>
        public double Sigma2(double thickness, double z) => Principal(SigmaX(thickness, z), SigmaY(thickness, z), TauXY(thickness, z), out _, false);
        /// <summary>Angle of the maximum principal stress from the x-axis [deg].</summary>
        public double SigmaAngle(double thickness, double z) { Principal(SigmaX(thickness, z), SigmaY(thickness, z), TauXY(thickness, z), out double a, true); return a; }
        /// <summary>Mean normal stress, (SigmaX + SigmaY) / 2.</summary>
        public double SigmaMean(double thickness, double z) { MohrCircle(SigmaX(thickness, z), SigmaY(thickness, z), TauXY(thickness, z), out double mean, out _, out _); return mean; }
        /// <summary>Maximum in-plane shear stress.</summary>
        public double TauMax(double thickness, double z) { MohrCircle(SigmaX(thickness, z), SigmaY(thickness, z), TauXY(thickness, z), out _, out double max, out _); return max; }
        /// <summary>Von Mises stress from SigmaX, SigmaY and TauXY.</summary>
        public double VonMises(double thickness, double z)
        {
            // Each stress is computed once here and reused in the formula.
            double sx = SigmaX(thickness, z), sy = SigmaY(thickness, z), txy = TauXY(thickness, z);
            // Plane-stress von Mises: sqrt(sx² − sx·sy + sy² + 3·txy²). For example, sx = 100 with
            // sy = txy = 0 gives 100.
            return Math.Sqrt(sx * sx - sx * sy + sy * sy + 3 * txy * txy);
        }

        /// <summary>
        /// Returns 12·z/t³, the stress per unit moment at height z. For t = 10 and z = 5 it is
        /// 2·5/10·6/100 = 0.06, so Nx = 50 and Mx = 1000 give σx = 50/10 + 0.06·1000 = 65.
        /// </summary>
        private static double BendingFactor(double thickness, double z)
        {
            // Every stress method calls this, so a zero or negative thickness throws here rather
            // than returning infinity or a sign-flipped value.
            if (thickness <= 0) throw new ArgumentOutOfRangeException(nameof(thickness), "Thickness must be positive.");
            return 2 * z / thickness * 6 / (thickness * thickness);
        }

        private static void MohrCircle(double a, double b, double ab, out double mean, out double radius, out double angleDeg)
        {
            // Centre and radius of Mohr's circle, so the principal values are mean ± radius.
            mean = 0.5 * (a + b);
            double d = 0.5 * (a - b);
            radius = Math.Sqrt(d * d + ab * ab);
            // Atan2 gives an angle in (−180°, 180°], which halves to (−90°, 90°]. For example, a =
            // 0, b = 100, ab = 0 gives 90°, while a = 100, b = 0 gives 0°.
            angleDeg = 0.5 * Math.Atan2(2 * ab, a - b) * 180.0 / Math.PI;
        }

        private static double Principal(double a, double b, double ab, out double angleDeg, bool plus)
        {
            MohrCircle(a, b, ab, out double mean, out double radius, out angleDeg);
            // For example, a = 100, b = 0, ab = 0 gives mean 50 and radius 50, so the maximum is
            // 100 and the minimum is 0.
            return plus ? mean + radius : mean - radius;
        }
    }
}
