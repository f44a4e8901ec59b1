/*
 * Stand-in for the host (RhinoCommon): GeometryBase, the base of curves, surfaces, breps and meshes.
 * Only the members that the plug-in, the example and the tests call.
 */
using System;
using Rhino.Runtime;

namespace Rhino.Geometry
{
    /// <summary>Base class of all geometry objects.</summary>
    public abstract class GeometryBase : CommonObject
    {
        /// <summary>True when the object is usable geometry.</summary>
        public virtual bool IsValid => true;

        /// <summary>The axis-aligned box around the object (the stand-in always computes it from the
        /// object's own points; <paramref name="accurate"/> makes no difference).</summary>
        public abstract BoundingBox GetBoundingBox(bool accurate);

        /// <summary>A deep copy of the object.</summary>
        public abstract GeometryBase Duplicate();
    }
}
