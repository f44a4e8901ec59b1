/*
 * Stand-in for the host (RhinoCommon): the "unset" sentinel shared by the geometry value types.
 * Internal: the plug-in names no member of it.
 */
using System;

namespace Rhino
{
    /// <summary>Numeric constants of the geometry stand-in.</summary>
    internal static class RhinoMath
    {
        /// <summary>The value that marks an unset coordinate.</summary>
        internal const double UnsetValue = -1.23432101234321e+308;

        /// <summary>True for a finite number that is not the unset sentinel.</summary>
        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}
