/*
 * Keeps running maxima and minima, each with the time it was first reached, for node displacement,
 * velocity and acceleration, for per-node support reactions, and for element end and midpoint
 * forces over a time history. Update runs once per step. The first call fixes the support-node and
 * element layout, so every later call must pass reactions and stresses in the same order and
 * count. Each quantity lives in a flat Accumulator, in blocks of six components. ToEnvelope slices
 * those blocks back into envelopes keyed by node, support or element id.
 */
using FEMur.Models;
using FEMur.Results;

namespace FEMur.Solver;

internal sealed class EnvelopeTracker
{
    private const int dof = 6;
    private readonly int[] _nodeIds;
    private readonly Accumulator _disp, _vel, _acc;
    /// <summary>
    /// _supportIds[slot] is the node id of each reaction slot, and _reactionSlots[i] maps the i-th
    /// reaction entry to its slot; both stay null until the first Update.
    /// </summary>
    private int[] _supportIds, _reactionSlots;
    private double[] _reactionSums;
    private Accumulator _reactions;
    private int[] _elementIds;
    private Accumulator _beams;

    public EnvelopeTracker(int[] nodeIds)
    {
        _nodeIds = nodeIds;
        _disp = new Accumulator(nodeIds.Length * dof);
        _vel = new Accumulator(nodeIds.Length * dof);
        _acc = new Accumulator(nodeIds.Length * dof);
    }

    public void Update(double time, double[] displacements, double[] velocities,
        double[] absoluteAccelerations, List<ReactionForce> reactions, List<ElementStress> stresses)
    {
        // Nodes: per-DOF streaming max/min over the whole time range.
        for (int i = 0; i < displacements.Length; i++)
        {
            // Only displacements.Length is iterated, so it must not exceed nodeIds.Length × 6, and
            // velocities and accelerations must be at least as long.
            _disp.Update(i, displacements[i], time);
            _vel.Update(i, velocities[i], time);
            _acc.Update(i, absoluteAccelerations[i], time);
        }

        // Supports: per-DOF *sum* over this step's reactions.
        // The support list is fixed for the whole analysis, so the node→slot map takes
        // shape on the first call and every later step only sums.
        if (_reactions == null)
        {
            // Several reaction entries can name the same node, and each distinct node takes the
            // next free slot in order of first appearance. Example: entries for nodes 7, 3, 7 get
            // slots 0, 1, 0, giving _supportIds = [7, 3].
            var slots = new Dictionary<int, int>();
            _reactionSlots = new int[reactions.Count];
            for (int i = 0; i < reactions.Count; i++)
            {
                if (!slots.TryGetValue(reactions[i].NodeId, out int slot))
                {
                    slot = slots.Count;
                    slots[reactions[i].NodeId] = slot;
                }
                _reactionSlots[i] = slot;
            }
            _supportIds = new int[slots.Count];
            foreach (KeyValuePair<int, int> kv in slots)
                _supportIds[kv.Value] = kv.Key;
            _reactionSums = new double[_supportIds.Length * dof];
            _reactions = new Accumulator(_supportIds.Length * dof);
        }
        // The sums are rebuilt from zero each step, so the envelope covers the per-node total
        // reaction, not individual entries.
        Array.Clear(_reactionSums, 0, _reactionSums.Length);
        for (int i = 0; i < reactions.Count; i++)
        {
            ReactionForce r = reactions[i];
            int o = _reactionSlots[i] * dof;
            _reactionSums[o + 0] += r.Fx;
            _reactionSums[o + 1] += r.Fy;
            _reactionSums[o + 2] += r.Fz;
            _reactionSums[o + 3] += r.Mx;
            _reactionSums[o + 4] += r.My;
            _reactionSums[o + 5] += r.Mz;
        }
        for (int i = 0; i < _reactionSums.Length; i++)
            _reactions.Update(i, _reactionSums[i], time);

        // Frames/beams: element forces are already resultants, so the per-DOF max/min
        // is the element force envelope.
        if (_beams == null)
        {
            // Element ids and count come from the first step's list; later stress lists are
            // matched only by position i.
            _elementIds = stresses.Select(s => s.ElementId).ToArray();
            _beams = new Accumulator(_elementIds.Length * 3 * dof);
        }
        for (int i = 0; i < stresses.Count; i++)
        {
            ElementStress s = stresses[i];
            // The layout is end i, midpoint, end j, six components each, so slot i·18 + k lines up
            // with the block ToEnvelope reads for position p.
            double[] row = { s.Fx_i, s.Fy_i, s.Fz_i, s.Mx_i, s.My_i, s.Mz_i,
                             s.Fx_mid, s.Fy_mid, s.Fz_mid, s.Mx_mid, s.My_mid, s.Mz_mid,
                             s.Fx_j, s.Fy_j, s.Fz_j, s.Mx_j, s.My_j, s.Mz_j };
            for (int k = 0; k < row.Length; k++)
                _beams.Update(i * 3 * dof + k, row[k], time);
        }
    }

    public ResponseEnvelope ToEnvelope()
    {
        var nodes = new Dictionary<(int, EnvelopeQuantity), ComponentEnvelope>();
        for (int i = 0; i < _nodeIds.Length; i++)
        {
            int p = _nodeIds[i];
            nodes[(p, EnvelopeQuantity.Displacement)] = new ComponentEnvelope(p, _disp.Slice(i * dof));
            nodes[(p, EnvelopeQuantity.Velocity)] = new ComponentEnvelope(p, _vel.Slice(i * dof));
            nodes[(p, EnvelopeQuantity.AbsoluteAcceleration)] = new ComponentEnvelope(p, _acc.Slice(i * dof));
        }
        var supports = new Dictionary<int, ComponentEnvelope>();
        // If Update was never called, the support and element arrays become empty. Node envelopes
        // are then still reported, with max −∞ and min +∞ at time 0.
        int[] supportIds = _supportIds ?? Array.Empty<int>();
        for (int i = 0; i < supportIds.Length; i++)
            supports[supportIds[i]] = new ComponentEnvelope(supportIds[i], _reactions.Slice(i * dof));
        var beams = new Dictionary<(int, BeamForcePosition), ComponentEnvelope>();
        int[] elementIds = _elementIds ?? Array.Empty<int>();
        for (int i = 0; i < elementIds.Length; i++)
            for (int p = 0; p < 3; p++)
                beams[(elementIds[i], (BeamForcePosition)p)] =
                    new ComponentEnvelope(elementIds[i], _beams.Slice((i * 3 + p) * dof));
        return new ResponseEnvelope(nodes, supports, beams, _nodeIds, supportIds, elementIds);
    }

    /// <summary>max/min with first-occurrence timing: strict comparison keeps the earliest extreme.</summary>
    private sealed class Accumulator
    {
        private readonly double[] _max, _min, _tMax, _tMin;

        public Accumulator(int count)
        {
            _max = Enumerable.Repeat(double.NegativeInfinity, count).ToArray();
            _min = Enumerable.Repeat(double.PositiveInfinity, count).ToArray();
            _tMax = new double[count];
            _tMin = new double[count];
        }

        public void Update(int index, double value, double time)
        {
            // Strict comparison leaves an equal later value untouched: values 4, 5, 5 at t = 0, 1,
            // 2 give a max of 5 at t = 1. NaN fails both tests and is never recorded.
            if (value > _max[index]) { _max[index] = value; _tMax[index] = time; }
            if (value < _min[index]) { _min[index] = value; _tMin[index] = time; }
        }

        public EnvelopeValue[] Slice(int offset)
        {
            var v = new EnvelopeValue[dof];
            for (int d = 0; d < dof; d++)
                v[d] = new EnvelopeValue(
                    _max[offset + d], _tMax[offset + d],
                    _min[offset + d], _tMin[offset + d]);
            return v;
        }
    }
}
