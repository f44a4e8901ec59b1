using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FEMur.Loads
{
    /// <summary>
    /// Time-tagged scalar excitation holder used by <see cref="GroundMotion"/> and any other
    /// loads that drive time-history analysis with a sampled waveform.
    /// </summary>
    /// <remarks>
    /// Values are converted to the base unit and scaled (and optionally normalized) when the
    /// function is built. The class is immutable.
    ///
    /// Time tags are in seconds. Values are evaluated by linear interpolation between the
    /// first and last time tag and are zero outside that range.
    /// </remarks>
    public sealed class TimeFunction
    {
        /// <summary>Creation is restricted to the validated factory methods.</summary>
        private TimeFunction(double[] times, double[] values)
        {
            _times = times;
            _values = values;
            Times = new ReadOnlyCollection<double>(times);
            Values = new ReadOnlyCollection<double>(values);

            double minInterval = double.PositiveInfinity;
            for (int i = 1; i < times.Length; i++)
                minInterval = Math.Min(minInterval, times[i] - times[i - 1]);
            MinInterval = minInterval;
            PeakAbsValue = values.Max(value => Math.Abs(value));
        }

        /// <summary>Strictly increasing time tags in seconds. The first tag is non-negative.</summary>
        public IReadOnlyList<double> Times { get; }

        /// <summary>Sampled values, one per time tag, in the base unit.</summary>
        public IReadOnlyList<double> Values { get; }

        /// <summary>Last time tag in seconds.</summary>
        public double Duration => _times[_times.Length - 1];

        /// <summary>Smallest interval between adjacent time tags in seconds.</summary>
        public double MinInterval { get; }

        /// <summary>Maximum absolute value over all stored samples.</summary>
        public double PeakAbsValue { get; }

        /// <summary>
        /// Linear interpolation between the surrounding samples. Returns zero for times outside
        /// the tabulated range by more than a small relative tolerance and clamps to the end
        /// values inside that tolerance.
        /// </summary>
        public double ValueAt(double time)
        {
            int last = _times.Length - 1;
            double slack = 1e-9 * Math.Max(1d, Math.Abs(_times[last]));
            if (time < _times[0] - slack || time > _times[last] + slack)
                return 0d;
            if (time <= _times[0])
                return _values[0];
            if (time >= _times[last])
                return _values[last];

            int exact = Array.BinarySearch(_times, time);
            if (exact >= 0)
                return _values[exact];
            int upper = ~exact;
            int lower = upper - 1;
            double r = (time - _times[lower]) / (_times[upper] - _times[lower]);
            return _values[lower] + r * (_values[upper] - _values[lower]);
        }

        /// <summary>Builds a waveform from uniform sampling at interval <paramref name="dt"/> in seconds, beginning at t=0.</summary>
        public static TimeFunction FromInterval(
            double dt,
            IEnumerable<double> values,
            TimeFunctionUnit unit = TimeFunctionUnit.None,
            double scale = 1d,
            TimeFunctionNormalization normalization = TimeFunctionNormalization.None,
            double target = 0d)
        {
            if (!(dt > 0d) || double.IsInfinity(dt))
                throw new ArgumentOutOfRangeException(nameof(dt), "dt must be a positive finite number.");
            if (values == null) throw new ArgumentNullException(nameof(values));

            double[] valueArray = values.ToArray();
            var times = new double[valueArray.Length];
            for (int i = 0; i < valueArray.Length; i++)
                times[i] = i * dt;
            return Create(times, valueArray, unit, scale, normalization, target);
        }

        /// <summary>Builds a waveform from explicit sampling times in seconds.</summary>
        public static TimeFunction FromTimes(
            IEnumerable<double> times,
            IEnumerable<double> values,
            TimeFunctionUnit unit = TimeFunctionUnit.None,
            double scale = 1d,
            TimeFunctionNormalization normalization = TimeFunctionNormalization.None,
            double target = 0d)
        {
            if (times == null) throw new ArgumentNullException(nameof(times));
            if (values == null) throw new ArgumentNullException(nameof(values));
            return Create(times.ToArray(), values.ToArray(), unit, scale, normalization, target);
        }

        /// <summary>Multiplier from a stored unit to the base unit (mm/s² for accelerations).</summary>
        public static double GetUnitFactor(TimeFunctionUnit unit)
        {
            switch (unit)
            {
                case TimeFunctionUnit.None:
                case TimeFunctionUnit.MillimeterPerSecondSquared:
                    return 1d;
                case TimeFunctionUnit.Gal:
                    return 10d;
                case TimeFunctionUnit.MeterPerSecondSquared:
                    return 1000d;
                case TimeFunctionUnit.StandardGravity:
                    return 9806.65d;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), "Unknown TimeFunctionUnit.");
            }
        }

        /// <summary>Velocity by trapezoidal integration of the acceleration; returns the peak |v|.</summary>
        /// <remarks>
        /// velocity[0] = 0, velocity[n] = velocity[n-1] + 0.5 * (a[n-1] + a[n]) * (t[n] - t[n-1]).
        /// </remarks>
        internal static double PeakVelocity(double[] t, double[] a)
        {
            double velocity = 0d;
            double peak = 0d;
            for (int i = 1; i < t.Length; i++)
            {
                velocity += 0.5 * (a[i - 1] + a[i]) * (t[i] - t[i - 1]);
                peak = Math.Max(peak, Math.Abs(velocity));
            }
            return peak;
        }

        private static TimeFunction Create(
            double[] t,
            double[] v,
            TimeFunctionUnit unit,
            double scale,
            TimeFunctionNormalization normalization,
            double target)
        {
            if (v.Length == 0)
                throw new ArgumentException("Values must not be empty.", "values");
            if (t.Length != v.Length)
                throw new ArgumentException($"Times count ({t.Length}) and Values count ({v.Length}) must match.", "times");
            if (!(t[0] >= 0d) || double.IsInfinity(t[0]))
                throw new ArgumentException("The first time must be zero or a positive finite number.", "times");
            for (int i = 1; i < t.Length; i++)
            {
                if (!(t[i] > t[i - 1]) || double.IsInfinity(t[i]))
                    throw new ArgumentException("Times must be strictly increasing finite numbers.", "times");
            }
            foreach (double value in v)
            {
                if (double.IsNaN(value) || double.IsInfinity(value))
                    throw new ArgumentException("Values must be finite numbers.", "values");
            }
            if (double.IsNaN(scale) || double.IsInfinity(scale))
                throw new ArgumentOutOfRangeException(nameof(scale), "Scale must be a finite number.");

            double factor = GetUnitFactor(unit) * scale;
            var b = new double[v.Length];
            for (int i = 0; i < v.Length; i++)
                b[i] = v[i] * factor;

            if (normalization != TimeFunctionNormalization.None)
            {
                if (!(target > 0d) || double.IsInfinity(target))
                    throw new ArgumentOutOfRangeException(nameof(target), "Target must be a positive finite number when normalization is used.");
                if (normalization == TimeFunctionNormalization.PeakVelocity && unit == TimeFunctionUnit.None)
                    throw new ArgumentException("PeakVelocity normalization requires an acceleration unit.", nameof(unit));

                double peak = normalization == TimeFunctionNormalization.PeakAcceleration
                    ? b.Max(x => Math.Abs(x))
                    : PeakVelocity(t, b);
                if (!(peak > 0d))
                    throw new ArgumentException("Cannot normalize a waveform whose peak is zero.", "values");
                double rescale = target / peak;
                for (int i = 0; i < b.Length; i++)
                    b[i] *= rescale;
            }

            return new TimeFunction(t, b);
        }

        private readonly double[] _times;
        private readonly double[] _values;
    }
}
