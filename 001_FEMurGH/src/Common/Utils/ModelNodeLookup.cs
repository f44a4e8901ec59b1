/*
 * Returns the id of the first node in model.Nodes that lies within model.NodeTolerance of the
 * point, or null if none does. When several nodes are in range, node order decides.
 */
using FEMur.Geometry;
using FEMur.Models;

namespace FEMurGH.Common.Utils
{
    /// <summary>
    /// Resolves a Point3 to the id of the first model node that lies within the model's
    /// NodeTolerance of it.
    /// </summary>
    internal static class ModelNodeLookup
    {
        public static int? FindNodeId(Model model, Point3 point)
        {
            double tolerance = model.NodeTolerance;

            foreach (var node in model.Nodes)
            {
                double dx = node.Position.X - point.X;
                double dy = node.Position.Y - point.Y;
                double dz = node.Position.Z - point.Z;
                // Compares squared distances, so no square root is taken. Example: a tolerance of
                // 0.01 gives a bound of 0.0001.
                if (dx * dx + dy * dy + dz * dz <= tolerance * tolerance)
                {
                    return node.Id;
                }
            }

            return null;
        }
    }
}
