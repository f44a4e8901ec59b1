/*
 * A prescribed nodal displacement (mm) and rotation (rad) in global axes, located by node id or
 * by position (PointAction's rules). Only non-zero components are prescribed; zero components
 * leave their DOF free. It is a physical load grouped under its LoadCase ("DL" by default).
 */
using FEMur.Geometry;

namespace FEMur.Loads
{
    /// <summary>
    /// Prescribed displacement and rotation at a node, in global axes.
    /// </summary>
    public sealed class PointDisplacement : PointAction
    {
        /// <summary>Creates a prescribed displacement located by position (NodeId = -1 until resolved).</summary>
        public PointDisplacement(Point3 position, Vector3 displacement, Vector3 rotation)
            : base(position)
        {
            Displacement = displacement;
            Rotation = rotation;
        }

        /// <summary>Creates a prescribed displacement at the node with id <paramref name="nodeId"/>.</summary>
        public PointDisplacement(int nodeId, Vector3 displacement, Vector3 rotation)
            : base(nodeId)
        {
            Displacement = displacement;
            Rotation = rotation;
        }

        private PointDisplacement(PointDisplacement other) : base(other)
        {
            Displacement = other.Displacement;
            Rotation = other.Rotation;
        }

        /// <summary>Prescribed translations UX, UY, UZ (mm); zero components are not prescribed.</summary>
        public Vector3 Displacement { get; }

        /// <summary>Prescribed rotations RX, RY, RZ (rad); zero components are not prescribed.</summary>
        public Vector3 Rotation { get; }

        internal override Load DeepCopyCore() { return new PointDisplacement(this); }

        public override string ToString()
        {
            string target = Position == null
                ? $"NodeId={NodeId}"
                : $"Position=({Position.Value.X:F2}, {Position.Value.Y:F2}, {Position.Value.Z:F2})";

            return $"PointDisplacement[{LoadCase}] at {target}, " +
                   $"Displacement=({Displacement.X:G4}, {Displacement.Y:G4}, {Displacement.Z:G4}), " +
                   $"Rotation=({Rotation.X:G4}, {Rotation.Y:G4}, {Rotation.Z:G4})";
        }
    }
}
