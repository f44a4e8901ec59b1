/*
 * Holds the stored output steps of one time-history run, with each step's data in flat arrays.
 * Displacement, velocity and acceleration rows hold six values per node in NodeIds order, and a
 * node-ID map turns an ID into that offset. The getters check the step index against Times, then
 * read one node's six values into a NodalDisplacement. Ground accelerations and reactions are kept
 * per step alongside, and an envelope built elsewhere is passed in at construction.
 */
using FEMur.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FEMur.Results
{
    /// <summary>
    /// Full time history that comes from one time-history response analysis.
    /// </summary>
    public sealed class TimeHistoryResult
    {
        /// <summary>
        /// One row per stored step; each row holds six entries per node in NodeIds order.
        /// </summary>
        private readonly double[][] _displacements;
        private readonly double[][] _velocities;
        private readonly double[][] _accelerations;
        private readonly Vector3[] _groundAccelerations;
        /// <summary>
        /// One read-only reaction list per stored step.
        /// </summary>
        private readonly IReadOnlyList<ReactionForce>[] _reactions;
        /// <summary>
        /// Maps a node ID to its position in NodeIds, which is then multiplied by six to give the
        /// row offset.
        /// </summary>
        private readonly Dictionary<int, int> _indexByNodeId;

        /// <summary>
        /// The step lists are expected to match Times in length, because CheckStep tests only
        /// against Times.Count before indexing the other arrays.
        /// </summary>
        internal TimeHistoryResult(string loadCaseName, double timeStep, int outputInterval, bool isRelativeToGround,
            IReadOnlyList<int> nodeIds, List<double> times, List<double[]> displacements, List<double[]> velocities,
            List<double[]> accelerations, List<Vector3> groundAccelerations, List<List<ReactionForce>> reactions,
            ResponseEnvelope envelope)
        {
            Envelope = envelope;
            LoadCaseName = loadCaseName;
            TimeStep = timeStep;
            OutputInterval = outputInterval;
            IsRelativeToGround = isRelativeToGround;
            // Copied to arrays so that later changes to the caller's lists do not move the stored
            // steps or the node order.
            NodeIds = new System.Collections.ObjectModel.ReadOnlyCollection<int>(nodeIds.ToArray());
            Times = new System.Collections.ObjectModel.ReadOnlyCollection<double>(times.ToArray());
            _displacements = displacements.ToArray();
            _velocities = velocities.ToArray();
            _accelerations = accelerations.ToArray();
            _groundAccelerations = groundAccelerations.ToArray();
            // Each step's list is wrapped, not copied, in a read-only view.
            _reactions = reactions.Select(r => (IReadOnlyList<ReactionForce>)new System.Collections.ObjectModel.ReadOnlyCollection<ReactionForce>(r)).ToArray();
            _indexByNodeId = NodalDisplacement.IndexByNodeId(nodeIds);
        }

        public string LoadCaseName { get; }
        /// <summary>Time step in seconds.</summary>
        public double TimeStep { get; }
        /// <summary>Output written after every N integration steps.</summary>
        public int OutputInterval { get; }
        /// <summary>True for relative-motion integration against a prescribed ground motion.</summary>
        public bool IsRelativeToGround { get; }
        public IReadOnlyList<double> Times { get; }
        public IReadOnlyList<int> NodeIds { get; }
        public ResponseEnvelope Envelope { get; }

        public NodalDisplacement GetDisplacement(int step, int nodeId) => Read(_displacements, step, nodeId);
        /// <summary>Velocity at a stored step.</summary>
        public NodalDisplacement GetVelocity(int step, int nodeId) => Read(_velocities, step, nodeId);
        /// <summary>Stored acceleration at that step.</summary>
        public NodalDisplacement GetAcceleration(int step, int nodeId) => Read(_accelerations, step, nodeId);
        /// <summary>Stored acceleration plus the recorded ground acceleration.</summary>
        public NodalDisplacement GetAbsoluteAcceleration(int step, int nodeId)
        {
            var relative = Read(_accelerations, step, nodeId);
            // Read has already checked the step, so indexing here is within Times.Count.
            Vector3 ground = _groundAccelerations[step];
            // Only the translations get the ground acceleration added; the rotational values pass
            // through unchanged.
            return new NodalDisplacement(relative.NodeId, relative.Ux + ground.X, relative.Uy + ground.Y,
                relative.Uz + ground.Z, relative.Rx, relative.Ry, relative.Rz);
        }
        public Vector3 GetGroundAcceleration(int step) { CheckStep(step); return _groundAccelerations[step]; }
        /// <summary>The support reactions recorded for a stored step.</summary>
        public IReadOnlyList<ReactionForce> GetReactions(int step) { CheckStep(step); return _reactions[step]; }

        /// <summary>
        /// Returns a clone so callers cannot change the stored row.
        /// </summary>
        internal double[] GetRawDisplacements(int step) { CheckStep(step); return (double[])_displacements[step].Clone(); }

        private NodalDisplacement Read(double[][] data, int step, int nodeId)
        {
            CheckStep(step);
            if (!_indexByNodeId.TryGetValue(nodeId, out int index))
                throw new KeyNotFoundException($"Node Id {nodeId} has no result in this time history. Pass a Node.Id, not a position in model.Nodes.");
            // For example, node index 2 reads entries 12 to 17 of the row.
            double[] row = data[step]; int o = index * 6;
            return new NodalDisplacement(nodeId, row[o], row[o + 1], row[o + 2], row[o + 3], row[o + 4], row[o + 5]);
        }

        private void CheckStep(int step)
        {
            // Valid steps run from 0 to Times.Count − 1; when there are no stored steps, every
            // step is rejected.
            if (step < 0 || step >= Times.Count) throw new ArgumentOutOfRangeException(nameof(step), $"step must be in [0, {Times.Count - 1}].");
        }
    }
}
