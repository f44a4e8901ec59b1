/*
 * Holds one surface spring's definition, anchored either to a host shell element id or to a
 * centroid still awaiting attachment, plus per-node active flags used in compression-only
 * analysis. The flags start empty, so every node counts as active until ResetActiveState sizes
 * them to the element's node count. An outer loop can then switch nodes off with SetNodeActive,
 * and take and restore snapshots of the flags. Copies clone the flag array, so a copied spring
 * never shares node state with its source.
 */
using System;
using FEMur.Elements.Shell;
using FEMur.Geometry;

namespace FEMur.Supports
{
    /// <summary>
    /// Pressure-stiffness foundation attached to a shell element. The nodal spring block is the
    /// 3×3 normal stiffness <c>k·A_trib</c>; the X/Y components of <see cref="Stiffness"/> model
    /// soil-structure friction on the same tributary basis.
    /// </summary>
    /// <param name="elementId">Id of the host shell element.</param>
    /// <param name="stiffness">Defining stiffness vector (N/mm³ × length = force/stroke convention).</param>
    /// <param name="local">True if the vector lives in the element's local frame.</param>
    /// <param name="compressionOnly">True activates the SurfaceSpringNonlinear tension-loss loop.</param>
    public sealed class SurfaceSpring : SupportBase
    {
        /// <summary>
        /// Host shell element id. -1 when the spring was created via the geometry-only ctor and
        /// has not yet been auto-attached to an element.
        /// </summary>
        public int ElementId { get; set; } = -1;

        /// <summary>
        /// Geometry-based centroid used to auto-attach the spring to a shell. Set only when the
        /// spring was created via the <see cref="Point3"/> ctor; null after auto-attach resolves
        /// it into <see cref="ElementId"/>.
        /// </summary>
        public Point3? Centroid { get; set; }

        /// <summary>
        /// Defining stiffness vector. Units: F/L³ (e.g. N/mm³). X/Y are typically a fraction of Z.
        /// </summary>
        public Vector3 Stiffness { get; set; }

        /// <summary>
        /// True (default) if <see cref="Stiffness"/> lives in the host element's local frame;
        /// false for global. The nodal block is rotated accordingly at JacobianModel assembly.
        /// </summary>
        public bool Local { get; set; } = true;

        /// <summary>
        /// True activates per-node tension-loss iteration in <c>SurfaceSpringNonlinearSolver</c>.
        /// Linear solvers ignore this flag and treat the spring as bilateral.
        /// </summary>
        public bool CompressionOnly { get; set; }

        /// <summary>
        /// Per-node active flags indexed by element-local node; empty until ResetActiveState runs,
        /// and only read when CompressionOnly is true.
        /// </summary>
        private bool[] _activeByNode = Array.Empty<bool>();

        /// <summary>Default ctor for serializers and clone paths.</summary>
        public SurfaceSpring() { }

        /// <summary>
        /// Element-bound spring. The host shell element must already be in <c>Model.Elements</c>,
        /// because tributary areas are computed at solve time from the bound element's normal.
        /// </summary>
        public SurfaceSpring(int elementId, Vector3 stiffness, bool local = true, bool compressionOnly = false)
        {
            ElementId = elementId;
            Stiffness = stiffness;
            Local = local;
            CompressionOnly = compressionOnly;
        }

        /// <summary>
        /// Geometry-based spring. <c>Model.AddSurfaceSpring</c> resolves the centroid to the
        /// nearest <c>ShellElement</c> and assigns its <see cref="ElementId"/> automatically.
        /// </summary>
        public SurfaceSpring(Point3 centroid, Vector3 stiffness, bool local = true, bool compressionOnly = false)
        {
            Centroid = centroid;
            Stiffness = stiffness;
            Local = local;
            CompressionOnly = compressionOnly;
        }

        /// <inheritdoc />
        public SurfaceSpring(SurfaceSpring other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            ElementId = other.ElementId;
            Centroid = other.Centroid;
            Stiffness = other.Stiffness;
            Local = other.Local;
            CompressionOnly = other.CompressionOnly;
            // Cloned rather than shared, so later SetNodeActive calls on either spring leave the
            // other's node states untouched.
            _activeByNode = (bool[])other._activeByNode.Clone();
        }

        /// <summary>Clones stiffness, geometry, and per-node active state.</summary>
        public SurfaceSpring DeepCopy()
        {
            return new SurfaceSpring(this);
        }

        /// <summary>
        /// Lets code holding a SupportBase reference get a full copy of this spring, including its
        /// node states.
        /// </summary>
        internal override SupportBase DeepCopyCore()
        {
            return DeepCopy();
        }

        /// <summary>Reset all node states to active. Called at the start of the outer loop.</summary>
        internal void ResetActiveState(int nodeCount)
        {
            // The array is reallocated only when the node count changes; otherwise it is reused
            // and every entry is overwritten with true.
            if (_activeByNode.Length != nodeCount) _activeByNode = new bool[nodeCount];
            for (int i = 0; i < nodeCount; i++) _activeByNode[i] = true;
        }

        /// <summary>True when the spring contributes for the given element-local node index.</summary>
        internal bool IsNodeActive(int nodeIndex)
        {
            // A bilateral spring always contributes, whatever its stored flags say.
            if (!CompressionOnly) return true;
            // Indices outside the sized array count as active, and that includes every index
            // before ResetActiveState has run.
            if (nodeIndex < 0 || nodeIndex >= _activeByNode.Length) return true;
            return _activeByNode[nodeIndex];
        }

        /// <summary>
        /// Update node state. Returns true when the state actually changed (i.e. an outer-loop
        /// iteration is needed).
        /// </summary>
        internal bool SetNodeActive(int nodeIndex, bool active)
        {
            // Out-of-range indices are ignored and report no change, so they can never deactivate
            // a node.
            if (nodeIndex < 0 || nodeIndex >= _activeByNode.Length) return false;
            // Writing the state a node already has reports false, which lets the caller stop
            // iterating once no node flips.
            if (_activeByNode[nodeIndex] == active) return false;
            _activeByNode[nodeIndex] = active;
            return true;
        }

        /// <summary>Snapshot of the per-node state vector — used by outer-loop oscillation detection.</summary>
        internal bool[] SnapshotActiveState()
        {
            // The copy keeps later SetNodeActive calls from altering a stored snapshot.
            return (bool[])_activeByNode.Clone();
        }

        /// <summary>Restore a previously-snapshotted per-node state vector.</summary>
        internal void RestoreActiveState(bool[] snapshot)
        {
            // A null snapshot empties the flags, which makes every node active again; a non-null
            // one is copied so the caller may keep reusing its own array.
            _activeByNode = snapshot == null ? Array.Empty<bool>() : (bool[])snapshot.Clone();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Element id takes precedence over the centroid; a spring with neither shows as
            // unresolved.
            string anchor = ElementId >= 0
                ? $"ElementId={ElementId}"
                : Centroid is { } c ? $"Centroid={c}" : "unresolved";
            string frame = Local ? "local" : "global";
            string comp = CompressionOnly ? ", compression-only" : "";
            // Stiffness components print in three-decimal exponent form, for example 1.000E-001
            // for 0.1.
            return $"SurfaceSpring({anchor}, k=({Stiffness.X:E3}, {Stiffness.Y:E3}, {Stiffness.Z:E3}) N/mm³ [{frame}]{comp})";
        }
    }
}
