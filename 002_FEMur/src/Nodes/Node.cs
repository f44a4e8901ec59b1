/*
 * A model node: a user-visible id and a position. The id is an identifier, not the node's place
 * in Model.Nodes; code that indexes displacement vectors first maps the id to that place.
 */
using FEMur.Geometry;

namespace FEMur.Nodes
{
    /// <summary>
    /// A node of the finite-element model.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Identifier of the node (not its index in the model's node list).
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Position of the node in global coordinates (mm).
        /// </summary>
        public Point3 Position { get; }

        /// <summary>
        /// Creates a node with the given id at the given position.
        /// </summary>
        public Node(int id, Point3 position)
        {
            Id = id;
            Position = position;
        }

        /// <summary>
        /// Returns "Node {Id} {Position}".
        /// </summary>
        public override string ToString() => $"Node {Id} {Position}";
    }
}
