/*
 * Turns a FEMur node into a Rhino point by copying the X, Y and Z of its position.
 */
using Rhino.Geometry;

namespace FEMurGH.Extensions
{
    public static class NodeExtensions
    {
        public static Point3d ToRhinoPoint(this FEMur.Nodes.Node node)
        {
            return new Point3d(node.Position.X, node.Position.Y, node.Position.Z);
        }
    }
}
