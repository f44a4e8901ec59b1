/*
 * Value types for per-node results: a six-component displacement record, a min/max envelope with
 * the times of its extremes, and a per-node or per-mode set of six such envelopes. FromFlat splits
 * a solver vector laid out as six values per node into displacement records. IndexByNodeId builds
 * the Id-to-position map that lets callers find a node's record in that list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FEMur.Geometry;

namespace FEMur.Results
{
    /// <summary>
    /// Displacement and rotation at a single node in global coordinates (m / rad).
    /// </summary>
    public readonly struct NodalDisplacement
    {
        /// <summary>Degrees of freedom per node (UX, UY, UZ, RX, RY, RZ).</summary>
        internal const int DofPerNode = 6;

        internal NodalDisplacement(int nodeId, double ux, double uy, double uz, double rx, double ry, double rz)
        {
            NodeId = nodeId;
            Ux = ux;
            Uy = uy;
            Uz = uz;
            Rx = rx;
            Ry = ry;
            Rz = rz;
        }

        public int NodeId { get; }
        public double Ux { get; }
        public double Uy { get; }
        public double Uz { get; }
        public double Rx { get; }
        public double Ry { get; }
        public double Rz { get; }

        /// <summary>
        /// Groups the first three and the last three components into vectors, building a new one on
        /// each access.
        /// </summary>
        public Vector3 Translation => new(Ux, Uy, Uz);
        public Vector3 Rotation => new(Rx, Ry, Rz);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture,
                "Node {0}: U=({1:G6}, {2:G6}, {3:G6}), R=({4:G6}, {5:G6}, {6:G6})",
                NodeId, Ux, Uy, Uz, Rx, Ry, Rz);

        /// <summary>
        /// Values are read in blocks of six in node order: for nodeIds {7, 9} and 12 values, node 9
        /// gets values[6] to values[11]. A length mismatch throws before anything is built, and an
        /// empty Id list accepts only an empty value list.
        /// </summary>
        internal static IReadOnlyList<NodalDisplacement> FromFlat(
            IReadOnlyList<double> values, IReadOnlyList<int> nodeIds)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (nodeIds == null) throw new ArgumentNullException(nameof(nodeIds));
            if (values.Count != nodeIds.Count * DofPerNode)
                throw new ArgumentException(
                    $"Expected {nodeIds.Count * DofPerNode} values ({DofPerNode} per node for {nodeIds.Count} nodes) but got {values.Count}.",
                    nameof(values));

            var result = new NodalDisplacement[nodeIds.Count];
            for (int n = 0; n < result.Length; n++)
            {
                int o = n * DofPerNode;
                result[n] = new NodalDisplacement(
                    nodeIds[n],
                    values[o], values[o + 1], values[o + 2],
                    values[o + 3], values[o + 4], values[o + 5]);
            }
            // Returns a read-only wrapper over the new array, so callers cannot replace entries.
            return Array.AsReadOnly(result);
        }

        internal static Dictionary<int, int> IndexByNodeId(IReadOnlyList<int> nodeIds)
        {
            if (nodeIds == null) throw new ArgumentNullException(nameof(nodeIds));
            var map = new Dictionary<int, int>(nodeIds.Count);
            for (int i = 0; i < nodeIds.Count; i++)
            {
                // A repeated Id throws instead of overwriting, since a second position for the
                // same Id would make lookups ambiguous.
                if (map.ContainsKey(nodeIds[i]))
                    throw new ArgumentException($"Node Id {nodeIds[i]} appears more than once.", nameof(nodeIds));
                map.Add(nodeIds[i], i);
            }
            return map;
        }
    }

    /// <summary>
    /// A time history reduced to its extrema, together with the time at which each extremum occurs.
    /// </summary>
    public readonly struct EnvelopeValue
    {
        internal EnvelopeValue(double max, double timeAtMax, double min, double timeAtMin)
        {
            Max = max;
            TimeAtMax = timeAtMax;
            Min = min;
            TimeAtMin = timeAtMin;
        }

        public double Max { get; }
        public double TimeAtMax { get; }
        public double Min { get; }
        public double TimeAtMin { get; }

        /// <summary>
        /// Max = 3 and Min = −5 give MaxAbs 5 with TimeAtMaxAbs taken from TimeAtMin; when |Max|
        /// equals |Min| the time of Max is reported.
        /// </summary>
        public double MaxAbs => Math.Max(Math.Abs(Max), Math.Abs(Min));
        public double TimeAtMaxAbs => Math.Abs(Max) >= Math.Abs(Min) ? TimeAtMax : TimeAtMin;
    }

    /// <summary>One node's or mode's per-component extrema — the six component names follow
    /// the same order as <see cref="NodalDisplacement"/> (Ux, Uy, Uz, Rx, Ry, Rz).</summary>
    public sealed class ComponentEnvelope
    {
        private readonly EnvelopeValue[] _values;

        internal ComponentEnvelope(int id, EnvelopeValue[] values)
        {
            Id = id;
            // The array is kept by reference, not copied.
            _values = values;
        }

        /// <summary>The node Id (<see cref="FEMur.Nodes.Node.Id"/>) or mode index this
        /// envelope belongs to.</summary>
        public int Id { get; }

        public EnvelopeValue Get(int component)
        {
            // Only indices 0 to 5 are accepted, one per displacement component.
            if (component < 0 || component > 5) throw new ArgumentOutOfRangeException(nameof(component), "component must be 0..5.");
            return _values[component];
        }
    }
}
