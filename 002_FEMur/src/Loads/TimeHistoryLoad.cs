using System;

namespace FEMur.Loads
{
    /// <summary>
    /// Time-history excitation that scales the response of an existing source load case
    /// (<see cref="SourceCase"/>) by a sampled waveform.
    /// </summary>
    public sealed class TimeHistoryLoad : Load, ITimeHistoryExcitation
    {
        /// <summary>Creates a time-history scale request over an existing source load case.</summary>
        public TimeHistoryLoad(string sourceCase, TimeFunction function, double scale = 1d)
        {
            if (string.IsNullOrWhiteSpace(sourceCase))
                throw new ArgumentException("SourceCase must not be empty.", nameof(sourceCase));
            if (double.IsNaN(scale) || double.IsInfinity(scale))
                throw new ArgumentOutOfRangeException(nameof(scale), "Scale must be a finite number.");
            SourceCase = sourceCase;
            Function = function ?? throw new ArgumentNullException(nameof(function));
            Scale = scale;
            LoadCase = "TH";
        }

        private TimeHistoryLoad(TimeHistoryLoad other) : base(other)
        {
            SourceCase = other.SourceCase;
            Function = other.Function;
            Scale = other.Scale;
        }

        /// <summary>Name of the existing source load case.</summary>
        public string SourceCase { get; }

        /// <summary>Scalar waveform used to scale the referenced source result.</summary>
        public TimeFunction Function { get; }

        /// <summary>Scalar multiplier applied together with the waveform values.</summary>
        public double Scale { get; }

        internal override Load DeepCopyCore() { return new TimeHistoryLoad(this); }

        public override string ToString()
        {
            return $"TimeHistoryLoad[{LoadCase}] SourceCase={SourceCase}, Scale={Scale:G4}, Duration={Function.Duration:G4} s";
        }
    }
}
