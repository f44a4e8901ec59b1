/*
 * Base for loads applied at a single point, located either by a node id or by a free position.
 * Each constructor fills one locator: the position form sets NodeId to -1, and the node forms
 * leave Position null. The parameterless form leaves NodeId at 0 and Position null, and the copy
 * constructor copies both.
 */
using FEMur.Geometry;
using FEMur.Nodes;

namespace FEMur.Loads
{
    /// <summary>
    /// Abstract base class for point actions such as NodalLoad and NodalMass.
    /// Provides common properties and functionality for loads applied at specific points.
    /// </summary>
    public abstract class PointAction : Load
    {
        /// <summary>
        /// Gets or sets the node ID associated with this point action.
        /// </summary>
        public int NodeId { get; set; }

        /// <summary>
        /// Gets the position of this point action in 3D space.
        /// </summary>
        public Point3? Position { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointAction"/> class.
        /// </summary>
        private protected PointAction() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointAction"/> class.
        /// </summary>
        private protected PointAction(Point3 position) : base()
        {
            // -1 marks that no node is linked yet, so the position is what locates this action.
            NodeId = -1; // Temporary until node is assigned
            Position = position; // Set position
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointAction"/> class.
        /// </summary>
        private protected PointAction(int nodeId) : base()
        {
            // Position stays null, so the node id alone locates this action.
            NodeId = nodeId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointAction"/> class.
        /// </summary>
        private protected PointAction(Node node) : base()
        {
            // Only the id value is kept; later changes to the node object's Id do not reach this
            // action.
            NodeId = node.Id;
        }

        /// <summary>
        /// Copy constructor for derived types. Copies base properties (including <see cref="Load.LoadCase"/>).
        /// </summary>
        private protected PointAction(PointAction other) : base(other)
        {
            // Copies both locators, and the base constructor copies the case name.
            NodeId = other.NodeId;
            Position = other.Position;
        }
    }
}
