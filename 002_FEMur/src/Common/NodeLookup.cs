/*
 * Maps node ids to nodes. Ids are user-visible identifiers, not list positions, and a list may
 * hold the same id twice; the first node with an id wins, as in the element classes' own lookups.
 */
using System.Collections.Generic;
using FEMur.Nodes;

namespace FEMur.Common
{
    /// <summary>
    /// Node lookups shared by the model and solver code.
    /// </summary>
    internal static class NodeLookup
    {
        /// <summary>
        /// Builds an Id → Node map; on duplicate ids the first node in the list wins.
        /// </summary>
        public static Dictionary<int, Node> BuildByIdFirstWins(List<Node> nodes)
        {
            var byId = new Dictionary<int, Node>(nodes?.Count ?? 0);
            if (nodes == null) return byId;
            foreach (var node in nodes)
            {
                if (node != null && !byId.ContainsKey(node.Id))
                    byId[node.Id] = node;
            }
            return byId;
        }
    }
}
