/*
 * The support reaction at one node in global axes: forces in N and moments in N·mm.
 * GetReactionAt reads a component by DOF index (0 = UX ... 5 = RZ).
 */
using System;

namespace FEMur.Results
{
    /// <summary>
    /// Reaction force and moment at a supported node, global axes.
    /// </summary>
    public sealed class ReactionForce
    {
        /// <summary>Creates a reaction at node <paramref name="nodeId"/>.</summary>
        public ReactionForce(int nodeId, double fx, double fy, double fz, double mx, double my, double mz)
        {
            NodeId = nodeId;
            Fx = fx;
            Fy = fy;
            Fz = fz;
            Mx = mx;
            My = my;
            Mz = mz;
        }

        /// <summary>Id of the supported node.</summary>
        public int NodeId { get; }

        /// <summary>Force components (N).</summary>
        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }

        /// <summary>Moment components (N·mm).</summary>
        public double Mx { get; set; }
        public double My { get; set; }
        public double Mz { get; set; }

        /// <summary>
        /// Component by DOF index: 0 = Fx, 1 = Fy, 2 = Fz, 3 = Mx, 4 = My, 5 = Mz.
        /// </summary>
        public double GetReactionAt(int component)
        {
            return component switch
            {
                0 => Fx,
                1 => Fy,
                2 => Fz,
                3 => Mx,
                4 => My,
                5 => Mz,
                _ => throw new ArgumentOutOfRangeException(nameof(component), "component must be 0 to 5."),
            };
        }
    }
}
