/*
 * Holds a distributed force and moment along a beam element, each varying linearly from a start
 * value to an end value and optionally shortened by offsets measured in from each end. The element
 * is named either by ID or, when the ID is negative, by its two end points so it can be matched
 * later. Every constructor funnels into one of the two full ones. Those pass the vectors to
 * AssignVectors, which fills either the local or the global set according to the flag and zeroes
 * the other. The transform methods then fill the other set from the element's local axes. The copy
 * constructor carries every field, so DeepCopyCore and the splitter can clone a load.
 */
using System;
using System.Collections.Generic;
using FEMur.Geometry;
using FEMur.Nodes;
using FEMur.Elements;

namespace FEMur.Loads
{
    /// <summary>
    /// Represents an element load that is applied to a specific element.
    /// 1. Targeted element loads: When <see cref="ElementId"/> >= 0, the load refers to a specific element ID
    /// 2. Untargeted element loads: When <see cref="ElementId"/> &lt; 0, the load has no element ID yet
    /// 3. When <see cref="StartPoint"/> and <see cref="EndPoint"/> are defined, they hold the end points of the
    ///    target element so that it can be resolved when integrating into the assembly
    /// </summary>
    public sealed class ElementLoad : Load
    {
        /// <summary>
        /// Gets or sets the identifier of the element to which the load is applied.
        /// </summary>
        public int ElementId { get; set; }

        /// <summary>
        /// Gets or sets the start point of the target element (used to resolve it during model assembly).
        /// </summary>
        public Point3? StartPoint { get; set; }

        /// <summary>
        /// Gets or sets the end point of the target element (used to resolve it during model assembly).
        /// </summary>
        public Point3? EndPoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the load is applied in local coordinates.
        /// </summary>
        public bool Local { get; set; } = true;

        /// <summary>
        /// Gets or sets the distributed load at the start, in local coordinates.
        /// </summary>
        public Vector3 QLocalStart { get; set; }

        /// <summary>
        /// Gets or sets the distributed load at the end, in local coordinates.
        /// </summary>
        public Vector3 QLocalEnd { get; set; }

        /// <summary>
        /// Gets or sets the distributed moment at the start, in local coordinates.
        /// </summary>
        public Vector3 MLocalStart { get; set; }

        /// <summary>
        /// Gets or sets the distributed moment at the end, in local coordinates.
        /// </summary>
        public Vector3 MLocalEnd { get; set; }

        /// <summary>
        /// Gets or sets the distributed load at the start, in global coordinates.
        /// </summary>
        public Vector3 QGlobalStart { get; set; }

        /// <summary>
        /// Gets or sets the distributed load at the end, in global coordinates.
        /// </summary>
        public Vector3 QGlobalEnd { get; set; }

        /// <summary>
        /// Gets or sets the distributed moment at the start, in global coordinates.
        /// </summary>
        public Vector3 MGlobalStart { get; set; }

        /// <summary>
        /// Gets or sets the distributed moment at the end, in global coordinates.
        /// </summary>
        public Vector3 MGlobalEnd { get; set; }

        /// <summary>
        /// Distance from the start of the element to where the load begins.
        /// </summary>
        public double OffsetStart { get; set; }

        /// <summary>
        /// Distance from the element end to where the load ends.
        /// </summary>
        public double OffsetEnd { get; set; }

        /// <summary>
        /// Initializes a new instance of the ElementLoad class with default values.
        /// </summary>
        public ElementLoad() { }

        /// <summary>
        /// Initializes a new instance of the ElementLoad class with the specified parameters.
        /// </summary>
        /// <param name="elementId">The identifier of the element.</param>
        /// <param name="qLocal">The local loads.</param>
        public ElementLoad(int elementId, Vector3 qLocal)
            : this(elementId, qLocal, qLocal, new Vector3(0, 0, 0), new Vector3(0, 0, 0), 0, 0, true) { }

        /// <summary>
        /// Initializes a new instance of the ElementLoad class with the specified parameters.
        /// </summary>
        /// <param name="elementId">The identifier of the element.</param>
        /// <param name="q">The loads.</param>
        /// <param name="m">The moments.</param>
        /// <param name="local">Whether the load is applied in local coordinates.</param>
        public ElementLoad(int elementId, Vector3 q, Vector3 m, bool local = true)
            : this(elementId, q, q, m, m, 0, 0, local) { }

        /// <summary>
        /// Initializes a new instance of the ElementLoad class with the specified parameters.
        /// </summary>
        /// <param name="element">The element instance.</param>
        /// <param name="qLocal">The local loads.</param>
        public ElementLoad(ElementBase element, Vector3 qLocal)
            : this(element, qLocal, qLocal, new Vector3(0, 0, 0), new Vector3(0, 0, 0), 0, 0, true) { }

        /// <summary>
        /// Initializes a new instance of the ElementLoad class with the specified parameters.
        /// </summary>
        /// <param name="element">The element instance.</param>
        /// <param name="q">The loads.</param>
        /// <param name="m">The moments.</param>
        /// <param name="local">Whether the load is applied in local coordinates.</param>
        public ElementLoad(ElementBase element, Vector3 q, Vector3 m, bool local = true)
            : this(element, q, q, m, m, 0, 0, local) { }

        /// <summary>
        /// Initializes a new instance of the ElementLoad class with the specified parameters.
        /// </summary>
        /// <param name="elementId">The identifier of the element.</param>
        /// <param name="qStart">The start of the loads.</param>
        /// <param name="qEnd">The end of the loads.</param>
        /// <param name="mStart">The start of the moments.</param>
        /// <param name="mEnd">The end of the moments.</param>
        /// <param name="local">Whether the load is applied in local coordinates.</param>
        public ElementLoad(int elementId, Vector3 qStart, Vector3 qEnd, Vector3 mStart, Vector3 mEnd, bool local = true)
            : this(elementId, qStart, qEnd, mStart, mEnd, 0, 0, local) { }
        /// <summary>
        /// Initializes a new instance of the ElementLoad class with the specified parameters.
        /// </summary>
        /// <param name="elementId">The identifier of the element.</param>
        /// <param name="qStart">The start of the loads.</param>
        /// <param name="qEnd">The end of the loads.</param>
        /// <param name="mStart">The start of the moments.</param>
        /// <param name="mEnd">The end of the moments.</param>
        /// <param name="offsetStart">Distance from the element start to where the load begins.</param>
        /// <param name="offsetEnd">Distance from the element end to where the load ends.</param>
        /// <param name="local">Whether the load is applied in local coordinates.</param>
        public ElementLoad(int elementId, Vector3 qStart, Vector3 qEnd, Vector3 mStart, Vector3 mEnd, double offsetStart, double offsetEnd, bool local = true)
        {
            // The ID is stored as given; this overload never sets StartPoint or EndPoint, so a
            // negative ID here comes with no geometry to find the element by.
            ElementId = elementId;
            // Local must match the flag passed to AssignVectors, because the transforms and
            // ToString read Local to decide which vector set holds the entered values.
            Local = local;
            AssignVectors(qStart, qEnd, mStart, mEnd, local);
            // Offsets are stored without checks. The splitter reads OffsetStart as a distance from
            // the start and OffsetEnd as a distance back from the end, so a 10-long element with
            // offsets 2 and 3 has its linear part between 2 and 7.
            OffsetStart = offsetStart;
            OffsetEnd = offsetEnd;
        }

        /// <summary>
        /// Initializes a new instance of the ElementLoad class with the specified parameters.
        /// </summary>
        /// <param name="element">The element instance.</param>
        /// <param name="qStart">The start of the loads.</param>
        /// <param name="qEnd">The end of the loads.</param>
        /// <param name="mStart">The start of the moments.</param>
        /// <param name="mEnd">The end of the moments.</param>
        /// <param name="local">Whether the load is applied in local coordinates.</param>
        public ElementLoad(ElementBase element, Vector3 qStart, Vector3 qEnd, Vector3 mStart, Vector3 mEnd, bool local = true)
            : this(element, qStart, qEnd, mStart, mEnd, 0, 0, local) { }
        /// <summary>
        /// Initializes a new instance of the ElementLoad class with the specified parameters.
        /// </summary>
        /// <param name="element">The element instance.</param>
        /// <param name="qStart">The start of the loads.</param>
        /// <param name="qEnd">The end of the loads.</param>
        /// <param name="mStart">The start of the moments.</param>
        /// <param name="mEnd">The end of the moments.</param>
        /// <param name="offsetStart">Distance from the element start to where the load begins.</param>
        /// <param name="offsetEnd">Distance from the element end to where the load ends.</param>
        /// <param name="local">Whether the load is applied in local coordinates.</param>
        public ElementLoad(ElementBase element, Vector3 qStart, Vector3 qEnd, Vector3 mStart, Vector3 mEnd, double offsetStart, double offsetEnd, bool local = true)
        {
            // A null element is rejected before its ID or points are read.
            if (element == null) throw new ArgumentNullException(nameof(element));

            // The ID is taken even when negative; a negative ID marks the load as untargeted and
            // triggers the point capture below.
            ElementId = element.Id;

            // If element id is less than 0, keep the element end points for later resolution
            if (element.Id < 0 && element.Points != null && element.Points.Count >= 2)
            {
                // The first two points are taken as the element's start and end; an element with a
                // negative ID and fewer than two points leaves both properties null.
                StartPoint = element.Points[0];
                EndPoint = element.Points[1];
            }

            Local = local;
            AssignVectors(qStart, qEnd, mStart, mEnd, local);
            OffsetStart = offsetStart;
            OffsetEnd = offsetEnd;
        }
        /// <summary>
        /// Writes the four inputs into either the local or the global set and zeroes the other, so
        /// exactly one set carries the entered load right after construction. For example, local
        /// false with qStart (0,0,-5) gives QGlobalStart (0,0,-5) and QLocalStart (0,0,0).
        /// </summary>
        private void AssignVectors(Vector3 qStart, Vector3 qEnd, Vector3 mStart, Vector3 mEnd, bool local)
        {
            var zero = new Vector3(0, 0, 0);
            if (local)
            {
                QLocalStart = qStart;
                QLocalEnd = qEnd;
                MLocalStart = mStart;
                MLocalEnd = mEnd;
                QGlobalStart = zero;
                QGlobalEnd = zero;
                MGlobalStart = zero;
                MGlobalEnd = zero;
            }
            else
            {
                QLocalStart = zero;
                QLocalEnd = zero;
                MLocalStart = zero;
                MLocalEnd = zero;
                QGlobalStart = qStart;
                QGlobalEnd = qEnd;
                MGlobalStart = mStart;
                MGlobalEnd = mEnd;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ElementLoad class by copying another ElementLoad.
        /// </summary>
        /// <param name="other">The ElementLoad to copy from.</param>
        public ElementLoad(ElementLoad other) : base(other)
        {
            // Copies every field of this class one by one. A field added to ElementLoad must also
            // be copied here, or DeepCopyCore and the split loads built from this constructor will
            // reset it to its default.
            ElementId = other.ElementId;
            StartPoint = other.StartPoint;
            EndPoint = other.EndPoint;
            QLocalStart = other.QLocalStart;
            QLocalEnd = other.QLocalEnd;
            MLocalStart = other.MLocalStart;
            MLocalEnd = other.MLocalEnd;
            QGlobalStart = other.QGlobalStart;
            QGlobalEnd = other.QGlobalEnd;
            MGlobalStart = other.MGlobalStart;
            MGlobalEnd = other.MGlobalEnd;
            // Local is copied along with both vector sets, so a copy keeps the frame the source
            // was entered in and any values a transform already filled.
            Local = other.Local;
            OffsetStart = other.OffsetStart;
            OffsetEnd = other.OffsetEnd;
        }

        /// <summary>
        /// Clones through the copy constructor, so the result has the same ID, points, offsets,
        /// frame flag and both vector sets.
        /// </summary>
        internal override Load DeepCopyCore()
        {
            return new ElementLoad(this);
        }

        /// <summary>
        /// Transform vectors from global to local if not already local.
        /// </summary>
        /// <param name="element">The element providing the local coordinate system.</param>
        /// <param name="nodes">The model nodes.</param>
        /// <exception cref="InvalidOperationException">Thrown when the element has no local coordinate system.</exception>
        internal void TransformGlobalToLocal(ElementBase element, List<Node> nodes)
        {
            // If already local, nothing to do
            if (Local)
            {
                // A load entered in local axes already has its local set filled, so it is left as
                // is and no coordinate system is requested.
                return;
            }

            // A false return or any null axis array leads to the exception, so the transform below
            // only runs with all three axes present.
            if (!element.TryGetLocalCoordinateSystem(out var ex, out var ey, out var ez)
                || ex == null || ey == null || ez == null)
            {
                throw new InvalidOperationException($"Element {element.Id} does not have a local coordinate system.");
            }

            // Transform global loads to local coordinates using element local axes
            // QLocal = [ex; ey; ez] * QGlobal (transformation from global to local)
            QLocalStart = TransformVector(QGlobalStart, ex, ey, ez);
            // Only the local set is overwritten; the global set and the Local flag stay as they
            // were, so ToString still prints the global values afterwards.
            QLocalEnd = TransformVector(QGlobalEnd, ex, ey, ez);
            MLocalStart = TransformVector(MGlobalStart, ex, ey, ez);
            MLocalEnd = TransformVector(MGlobalEnd, ex, ey, ez);
        }

        /// <summary>
        /// Transform vectors from local to global if not already global.
        /// </summary>
        /// <param name="element">The element providing the local coordinate system.</param>
        /// <param name="nodes">The model nodes.</param>
        /// <exception cref="InvalidOperationException">Thrown when the element has no local coordinate system.</exception>
        internal void TransformLocalToGlobal(ElementBase element, List<Node> nodes)
        {
            // If already global, nothing to do
            if (!Local)
            {
                // A load entered in global axes already has its global set filled, so it returns
                // before asking the element for axes.
                return;
            }


            // This is the same guard as in TransformGlobalToLocal: the element must report its
            // axes and all three arrays must be present.
            if (!element.TryGetLocalCoordinateSystem(out var ex, out var ey, out var ez)
                || ex == null || ey == null || ez == null)
            {
                throw new InvalidOperationException($"Element {element.Id} does not have a local coordinate system.");
            }

            // Fills the global set from the local set and leaves Local true; moments go through
            // the same rotation as forces.
            QGlobalStart = TransformVectorInverse(QLocalStart, ex, ey, ez);
            QGlobalEnd = TransformVectorInverse(QLocalEnd, ex, ey, ez);
            MGlobalStart = TransformVectorInverse(MLocalStart, ex, ey, ez);
            MGlobalEnd = TransformVectorInverse(MLocalEnd, ex, ey, ez);
        }

        /// <summary>
        /// Each local component is the dot product of one axis with the global vector. With ex =
        /// (0,1,0), ey = (-1,0,0) and ez = (0,0,1), a global (1,0,0) becomes (0,-1,0). Each axis
        /// array needs at least three entries.
        /// </summary>
        private Vector3 TransformVector(Vector3 globalVec, double[] ex, double[] ey, double[] ez)
        {
            // Transform from global to local: V_local = [ex; ey; ez] * V_global
            // where ex, ey, ez are the rows of the transformation matrix
            double localX = ex[0] * globalVec.X + ex[1] * globalVec.Y + ex[2] * globalVec.Z;
            double localY = ey[0] * globalVec.X + ey[1] * globalVec.Y + ey[2] * globalVec.Z;
            double localZ = ez[0] * globalVec.X + ez[1] * globalVec.Y + ez[2] * globalVec.Z;
            return new Vector3(localX, localY, localZ);
        }

        /// <summary>
        /// Uses the axes as columns instead of rows, which is the transpose of TransformVector and
        /// undoes it when the three axes are orthonormal. The local (0,-1,0) from the example above
        /// maps back to (1,0,0).
        /// </summary>
        private Vector3 TransformVectorInverse(Vector3 localVec, double[] ex, double[] ey, double[] ez)
        {
            // Transform from local to global: V_global = [ex; ey; ez]^T * V_local
            // The transpose of the rotation matrix is used for inverse transformation
            double globalX = ex[0] * localVec.X + ey[0] * localVec.Y + ez[0] * localVec.Z;
            double globalY = ex[1] * localVec.X + ey[1] * localVec.Y + ez[1] * localVec.Z;
            double globalZ = ex[2] * localVec.X + ey[2] * localVec.Y + ez[2] * localVec.Z;
            return new Vector3(globalX, globalY, globalZ);
        }

        /// <summary>
        /// Returns a string representation of the element load.
        /// </summary>
        public override string ToString()
        {
            // A negative ID is shown as awaiting assignment instead of as its number.
            string elementIdStr = ElementId < 0 ? "Element (ID will be assigned)" : $"Element {ElementId}";
            string positionStr = "";

            // The position is printed only when both end points are known, with one decimal for
            // each coordinate.
            if (StartPoint.HasValue)
            {
                if (EndPoint.HasValue)
                {
                    positionStr = $" at ({StartPoint.Value.X:F1}, {StartPoint.Value.Y:F1}, {StartPoint.Value.Z:F1}) - ({EndPoint.Value.X:F1}, {EndPoint.Value.Y:F1}, {EndPoint.Value.Z:F1})";

                }
            }

            // Offsets appear in the text only when at least one of them is non-zero.
            string offsetStr = (OffsetStart != 0.0 || OffsetEnd != 0.0) ? $", Offset:({OffsetStart:F1}, {OffsetEnd:F1})" : "";

            // Only the forces of the frame named by Local are printed; moments and the other
            // frame's values are left out of the text.
            if (Local)
            {
                return $"ElementLoad[{LoadCase}]({elementIdStr}{positionStr}, QStart:{QLocalStart}, QEnd:{QLocalEnd}{offsetStr}, Local:true)";
            }
            else
            {
                return $"ElementLoad[{LoadCase}]({elementIdStr}{positionStr}, QGlobalStart:{QGlobalStart}, QGlobalEnd:{QGlobalEnd}{offsetStr}, Local:false)";
            }
        }
    }
}
