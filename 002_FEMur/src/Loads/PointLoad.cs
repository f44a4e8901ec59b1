/*
 * A static nodal load: a force and a moment in global axes, located by node id or by position
 * (PointAction's rules). It is a physical load grouped under its LoadCase ("DL" by default).
 */
using FEMur.Geometry;

namespace FEMur.Loads
{
    /// <summary>
    /// Concentrated force (N) and moment (N·mm) at a node, in global axes.
    /// </summary>
    public sealed class PointLoad : PointAction
    {
        /// <summary>Creates a point load located by position (NodeId = -1 until resolved).</summary>
        public PointLoad(Point3 position, Vector3 force, Vector3 moment)
            : base(position)
        {
            Force = force;
            Moment = moment;
        }

        /// <summary>Creates a point load at the node with id <paramref name="nodeId"/>.</summary>
        public PointLoad(int nodeId, Vector3 force, Vector3 moment)
            : base(nodeId)
        {
            Force = force;
            Moment = moment;
        }

        private PointLoad(PointLoad other) : base(other)
        {
            Force = other.Force;
            Moment = other.Moment;
        }

        /// <summary>Force in global axes (N).</summary>
        public Vector3 Force { get; }

        /// <summary>Moment in global axes (N·mm).</summary>
        public Vector3 Moment { get; }

        internal override Load DeepCopyCore() { return new PointLoad(this); }

        public override string ToString()
        {
            string target = Position == null
                ? $"NodeId={NodeId}"
                : $"Position=({Position.Value.X:F2}, {Position.Value.Y:F2}, {Position.Value.Z:F2})";

            return $"PointLoad[{LoadCase}] at {target}, " +
                   $"Force=({Force.X:F2}, {Force.Y:F2}, {Force.Z:F2}), " +
                   $"Moment=({Moment.X:F2}, {Moment.Y:F2}, {Moment.Z:F2})";
        }
    }
}
