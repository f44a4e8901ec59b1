/*
 * A rigid floor diaphragm in the global XY plane: an id and the ids of the nodes it ties. The
 * solver (RigidDiaphragmTransform) makes the first listed node that has UX, UY and RZ equations
 * the master and expresses the other nodes' UX, UY and RZ through it; UZ, RX and RY stay free.
 */
using System.Collections.Generic;

namespace FEMur.Constraints
{
    /// <summary>
    /// Rigid in-plane (XY) constraint among a set of nodes.
    /// </summary>
    public class RigidDiaphragm
    {
        /// <summary>Identifier used in warnings.</summary>
        public int Id { get; }

        /// <summary>Ids of the tied nodes, in order (the first usable one becomes the master).</summary>
        public IReadOnlyList<int> NodeIds { get; }

        /// <summary>Creates a diaphragm tying the nodes <paramref name="nodeIds"/>.</summary>
        public RigidDiaphragm(int id, IReadOnlyList<int> nodeIds)
        {
            Id = id;
            NodeIds = nodeIds;
        }
    }
}
