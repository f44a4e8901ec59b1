/*
 * Turns a SurfaceSpring into a 3×3 translational stiffness block for one shell node, and measures
 * a node's displacement along the shell normal. The block is zero for nodes the spring has
 * switched off, which is how compression-only springs drop out of assembly. The normal
 * displacement gives the sign used to tell tension from compression.
 */
using System;
using FEMur.Elements;
using FEMur.Elements.Shell;

namespace FEMur.Supports
{
    /// <summary>
    /// Per-element surface-spring helper. Tributary areas come from ShellTributaryArea; the
    /// nodal 3×3 block is <c>k·A_trib</c> on the diagonal, rotated when the spring is expressed
    /// in the element local frame.
    /// </summary>
    internal static class SurfaceSpringCalculator
    {
        /// <summary>
        /// Convenience overload that takes a pre-computed local frame.
        /// </summary>
        internal static double[] CalcTributaryAreas(ShellLocalFrame frame)
            => ShellTributaryArea.CalcTributaryAreas(frame);

        /// <summary>
        /// Build the 3×3 nodal spring block (normal stiffness plus optional X/Y friction).
        /// Local springs are rotated by the element local frame before being added to the
        /// caller's 6×6 nodal block.
        /// </summary>
        internal static double[,] CalcNodalBlock(
            SurfaceSpring spring, ShellLocalFrame frame, int nodeIndex, double tributaryArea)
        {
            if (spring == null) throw new ArgumentNullException(nameof(spring));
            if (frame == null) throw new ArgumentNullException(nameof(frame));

            var block = new double[3, 3];
            // An inactive node gets an all-zero block, so it adds no stiffness.
            if (!spring.IsNodeActive(nodeIndex)) return block;

            double kx = spring.Stiffness.X;
            double ky = spring.Stiffness.Y;
            double kz = spring.Stiffness.Z;

            // Global springs put each component straight on the diagonal, with no coupling between
            // axes.
            if (!spring.Local)
            {
                block[0, 0] = kx * tributaryArea;
                block[1, 1] = ky * tributaryArea;
                block[2, 2] = kz * tributaryArea;
                return block;
            }

            // Local → global rotation: C = Rᵀ · k_local · R with R rows = (Ex, Ey, Ez).
            double[] ex = frame.Ex, ey = frame.Ey, ez = frame.Ez;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Each term is k_a·A·e_a·e_aᵀ; for example, with Ex=(1,0,0), Ey=(0,1,0),
                    // Ez=(0,0,1), kz=0.1 and A=2500, only the diagonal survives and
                    // block[2,2]=250, matching the global branch.
                    block[i, j] = tributaryArea
                        * (kx * ex[i] * ex[j]
                         + ky * ey[i] * ey[j]
                         + kz * ez[i] * ez[j]);
                }
            }
            return block;
        }

        /// <summary>
        /// Signed normal displacement at a node: positive = outward, negative = compression.
        /// Uses the element-local Ez (a shell's "normal" regardless of 3-node vs 4-node).
        /// </summary>
        internal static double CalcNormalDisplacement(
            ShellLocalFrame frame, double ux, double uy, double uz)
        {
            if (frame == null) throw new ArgumentNullException(nameof(frame));
            var ez = frame.Ez;
            // For Ez=(0,0,1) and u=(1,2,-0.3) the result is -0.3; in-plane motion has no effect.
            return ez[0] * ux + ez[1] * uy + ez[2] * uz;
        }
    }
}
