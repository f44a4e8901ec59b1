/*
 * Stand-in for the host (RhinoCommon): Interval, a numeric domain [T0, T1] (curve parameter domains).
 * Only the members that the plug-in, the example and the tests call.
 */
using System;

namespace Rhino.Geometry
{
    /// <summary>A numeric interval from <see cref="T0"/> to <see cref="T1"/> (may be decreasing).</summary>
    public struct Interval
    {
        /// <summary>Creates the interval [t0, t1].</summary>
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        /// <summary>Lower end (first value).</summary>
        public double T0 { get; set; }

        /// <summary>Upper end (second value).</summary>
        public double T1 { get; set; }

        /// <summary>Midpoint (T0 + T1) / 2.</summary>
        public double Mid => 0.5 * (T0 + T1);

        /// <summary>Signed length T1 - T0.</summary>
        internal double Length => T1 - T0;

        /// <summary>The value at normalised parameter <paramref name="normalizedParameter"/> (0 = T0, 1 = T1).</summary>
        internal double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);

        /// <summary>The normalised parameter of <paramref name="intervalParameter"/> (0 at T0, 1 at T1).</summary>
        internal double NormalizedParameterAt(double intervalParameter) =>
            T1 == T0 ? 0 : (intervalParameter - T0) / (T1 - T0);
    }
}
