/*
 * Holds a concentrated force and moment, placed either at a point or at a node id, whose size
 * follows a shared TimeFunction waveform. Both constructors store the vectors, reject a null
 * waveform and file the load under the "TH" load case. The private copy constructor reuses the
 * same TimeFunction instance, which has no setters.
 */
using System;
using FEMur.Geometry;

namespace FEMur.Loads
{
    /// <summary>
    /// Concentrated load of constant direction whose magnitude follows a
    /// <see cref="TimeFunction"/>: force = <see cref="Force"/> * f(t),
    /// moment = <see cref="Moment"/> * f(t).
    /// </summary>
    public sealed class TimeHistoryPointLoad : PointAction, ITimeHistoryExcitation
    {
        /// <summary>Creates a geometry-targeted scalar-modulated point action.</summary>
        public TimeHistoryPointLoad(Point3 position, Vector3 force, Vector3 moment, TimeFunction function)
            : base(position)
        {
            Force = force;
            Moment = moment;
            // The null check runs before LoadCase is set, so a null waveform throws and no object
            // is built.
            Function = function ?? throw new ArgumentNullException(nameof(function));
            LoadCase = "TH";
        }

        /// <summary>Creates a node-id-targeted scalar-modulated point action.</summary>
        public TimeHistoryPointLoad(int nodeId, Vector3 force, Vector3 moment, TimeFunction function)
            : base(nodeId)
        {
            Force = force;
            Moment = moment;
            Function = function ?? throw new ArgumentNullException(nameof(function));
            LoadCase = "TH";
        }

        private TimeHistoryPointLoad(TimeHistoryPointLoad other) : base(other)
        {
            Force = other.Force;
            Moment = other.Moment;
            Function = other.Function;
        }

        public Vector3 Force { get; }
        public Vector3 Moment { get; }
        /// <summary>
        /// ValueAt on this waveform returns zero beyond its tagged time range, so Force and Moment
        /// then contribute nothing.
        /// </summary>
        public TimeFunction Function { get; }

        internal override Load DeepCopyCore() { return new TimeHistoryPointLoad(this); }

        public override string ToString()
        {
            // A null Position means the node-id constructor was used, so the node id is printed
            // instead.
            string target = Position == null
                ? $"NodeId={NodeId}"
                : $"Position=({Position.Value.X:F2}, {Position.Value.Y:F2}, {Position.Value.Z:F2})";

            return $"TimeHistoryPointLoad[{LoadCase}] at {target}, " +
                   $"Force=({Force.X:F2}, {Force.Y:F2}, {Force.Z:F2}), " +
                   $"Moment=({Moment.X:F2}, {Moment.Y:F2}, {Moment.Z:F2}), Duration={Function.Duration:G4} s";
        }
    }
}
