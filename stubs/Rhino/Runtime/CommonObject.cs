/*
 * Stand-in for the host (RhinoCommon): CommonObject, the disposable root of the geometry classes.
 * The stand-in holds no native memory, so Dispose releases nothing.
 */
using System;

namespace Rhino.Runtime
{
    /// <summary>Root of the host's geometry classes; disposable.</summary>
    public abstract class CommonObject : IDisposable
    {
        /// <summary>Releases the object (nothing to release in the stand-in).</summary>
        public void Dispose() { }
    }
}
