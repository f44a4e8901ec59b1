/*
 * A nodal support: one condition (Free, Fixed or Spring) and one spring stiffness for each of
 * the six node DOFs in UX, UY, UZ, RX, RY, RZ order. It is located either by a node id or by a
 * position that model assembly resolves to a node; the position form sets NodeId to -1, as
 * PointAction does. The arrays passed to the factories are kept, not copied. SpringStiffness
 * returns the stored springs; Stiffness returns the effective stiffness per DOF: the spring for
 * Spring, a penalty value for Fixed and 0 for Free.
 */
using System.Collections.Generic;
using FEMur.Geometry;

namespace FEMur.Supports
{
    /// <summary>
    /// Support of a single node. Spring stiffness in N/mm (translations) and N·mm/rad (rotations).
    /// </summary>
    public class Support : SupportBase
    {
        /// <summary>
        /// Stiffness that <see cref="Stiffness"/> reports for a Fixed DOF (N/mm or N·mm/rad).
        /// </summary>
        internal const double PenaltyStiffness = 1e12;

        private readonly double[] _springStiffness;

        /// <summary>Id of the supported node; -1 while a position-located support is unresolved.</summary>
        public int NodeId { get; internal set; }

        /// <summary>Position that locates the support, or null when it is given by node id.</summary>
        public Point3? Position { get; }

        /// <summary>Condition of each DOF (UX, UY, UZ, RX, RY, RZ).</summary>
        public SupportCondition[] Types { get; }

        /// <summary>Spring stiffness of each DOF as given (used where the condition is Spring).</summary>
        public IReadOnlyList<double> SpringStiffness => _springStiffness;

        /// <summary>
        /// Effective stiffness of each DOF: the spring stiffness for Spring, the penalty stiffness for
        /// Fixed and 0 for Free.
        /// </summary>
        public IReadOnlyList<double> Stiffness
        {
            get
            {
                var k = new double[Types.Length];
                for (int i = 0; i < k.Length; i++)
                {
                    k[i] = Types[i] switch
                    {
                        SupportCondition.Fixed => PenaltyStiffness,
                        SupportCondition.Spring => _springStiffness[i],
                        _ => 0.0,
                    };
                }
                return k;
            }
        }

        private Support(int nodeId, Point3? position, SupportCondition[] types, double[] stiffness)
        {
            NodeId = nodeId;
            Position = position;
            Types = types;
            _springStiffness = stiffness;
        }

        /// <summary>Creates a support located by a position (NodeId = -1 until resolved).</summary>
        public static Support AtPoint(Point3 position, SupportCondition[] types, double[] stiffness)
            => new Support(-1, position, types, stiffness);

        /// <summary>Creates a support at the node with id <paramref name="nodeId"/>.</summary>
        public static Support AtNode(int nodeId, SupportCondition[] types, double[] stiffness)
            => new Support(nodeId, null, types, stiffness);

        internal override SupportBase DeepCopyCore()
            => new Support(NodeId, Position, (SupportCondition[])Types.Clone(), (double[])_springStiffness.Clone());

        /// <inheritdoc />
        public override string ToString()
        {
            string anchor = Position is { } p ? $"Position={p}" : $"NodeId={NodeId}";
            return $"Support({anchor}, {string.Join(",", Types)})";
        }
    }
}
