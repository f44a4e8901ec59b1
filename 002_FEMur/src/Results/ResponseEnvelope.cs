/*
 * Holds response envelopes in three dictionaries and returns them by structural ID. Nodal
 * envelopes are keyed by node ID and quantity, support reactions by node ID, and beam-end actions
 * by element ID and force position. Only internal code can build an instance, and the three ID
 * lists are passed in separately from the dictionaries. Each getter throws KeyNotFoundException
 * when its key is absent instead of returning null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FEMur.Results
{
    /// <summary>Envelope of nodal responses, member-end actions or support reactions for design checks.</summary>
    public sealed class ResponseEnvelope
    {
        /// <summary>
        /// The tuple key means one node can hold a separate envelope for each EnvelopeQuantity, and
        /// a missing pair throws even when the node has other quantities.
        /// </summary>
        private readonly Dictionary<(int NodeId, EnvelopeQuantity Quantity), ComponentEnvelope> _nodes;
        private readonly Dictionary<int, ComponentEnvelope> _reactions;
        private readonly Dictionary<(int ElementId, BeamForcePosition Position), ComponentEnvelope> _beams;

        /// <summary>
        /// The ID arrays are wrapped, not copied, so the read-only lists show whatever the caller's
        /// arrays hold, and nothing checks that they match the dictionary keys.
        /// </summary>
        internal ResponseEnvelope(Dictionary<(int NodeId, EnvelopeQuantity Quantity), ComponentEnvelope> nodes, Dictionary<int, ComponentEnvelope> reactions, Dictionary<(int ElementId, BeamForcePosition Position), ComponentEnvelope> beams, int[] nodeIds, int[] supportNodeIds, int[] elementIds) { _nodes = nodes; _reactions = reactions; _beams = beams; NodeIds = new ReadOnlyCollection<int>(nodeIds); SupportNodeIds = new ReadOnlyCollection<int>(supportNodeIds); ElementIds = new ReadOnlyCollection<int>(elementIds); }
        /// <summary>Structural node IDs with at least one stored envelope.</summary>
        public IReadOnlyList<int> NodeIds { get; }
        /// <summary>Structural node IDs with at least one stored support reaction envelope.</summary>
        public IReadOnlyList<int> SupportNodeIds { get; }
        /// <summary>Stored beam element IDs.</summary>
        public IReadOnlyList<int> ElementIds { get; }

        /// <summary>Gets a nodal displacement envelope by structural node Id. This is intentionally not an insertion-order index.</summary>
        public ComponentEnvelope GetNode(int nodeId, EnvelopeQuantity quantity)
            => _nodes.TryGetValue((nodeId, quantity), out ComponentEnvelope value) ? value
                : throw new System.Collections.Generic.KeyNotFoundException($"Node Id {nodeId} has no envelope. Pass a Node.Id, not a position in model.Nodes.");
        /// <summary>Gets support reaction envelope by structural node Id.</summary>
        public ComponentEnvelope GetReaction(int nodeId)
            => _reactions.TryGetValue(nodeId, out ComponentEnvelope value) ? value
                : throw new System.Collections.Generic.KeyNotFoundException($"Node Id {nodeId} has no support reaction envelope.");
        /// <summary>Gets a beam-end force envelope by structural element Id.</summary>
        public ComponentEnvelope GetBeamForce(int elementId, BeamForcePosition position)
            => _beams.TryGetValue((elementId, position), out ComponentEnvelope value) ? value
                : throw new System.Collections.Generic.KeyNotFoundException($"Element Id {elementId} has no section force envelope.");
        /// <summary>
        /// Shared instance with empty dictionaries and ID lists, so every getter on it throws
        /// KeyNotFoundException.
        /// </summary>
        internal static readonly ResponseEnvelope Empty = new ResponseEnvelope(new(), new(), new(), Array.Empty<int>(), Array.Empty<int>(), Array.Empty<int>());
    }
}
