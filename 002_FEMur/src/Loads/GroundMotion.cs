using System;

namespace FEMur.Loads
{
    /// <summary>
    /// Time-history ground acceleration input in the direction given by
    /// <see cref="Direction"/>. To drive several directions, use one <see cref="GroundMotion"/>
    /// per direction.
    /// </summary>
    public sealed class GroundMotion : Load, ITimeHistoryExcitation
    {
        /// <summary>Creates a ground-motion load for the requested direction.</summary>
        public GroundMotion(GroundMotionDirection direction, TimeFunction function, double scale = 1d)
        {
            if (!Enum.IsDefined(typeof(GroundMotionDirection), direction))
                throw new ArgumentOutOfRangeException(nameof(direction), "Unknown GroundMotionDirection.");
            if (double.IsNaN(scale) || double.IsInfinity(scale))
                throw new ArgumentOutOfRangeException(nameof(scale), "Scale must be a finite number.");
            Direction = direction;
            Function = function ?? throw new ArgumentNullException(nameof(function));
            Scale = scale;
            LoadCase = "TH";
        }

        private GroundMotion(GroundMotion other) : base(other)
        {
            Direction = other.Direction;
            Function = other.Function;
            Scale = other.Scale;
        }

        /// <summary>Direction driven by this ground motion.</summary>
        public GroundMotionDirection Direction { get; }

        /// <summary>Acceleration waveform in mm/s².</summary>
        public TimeFunction Function { get; }

        /// <summary>Multiplier applied to the waveform values.</summary>
        public double Scale { get; }

        internal override Load DeepCopyCore() { return new GroundMotion(this); }

        public override string ToString()
        {
            return $"GroundMotion[{LoadCase}] Direction={Direction}, Scale={Scale:G4}, Duration={Function.Duration:G4} s, Peak={Function.PeakAbsValue * Scale:G4} mm/s²";
        }
    }
}
