/*
 * End releases of one line element. A 12-flag mask follows the element's local DOFs: 0-2 start
 * translation, 3-5 start rotation, 6-8 end translation, 9-11 end rotation; true means rigid. A
 * released DOF is held by a spring taken from one of four 3-vectors (start/end, translational/
 * rotational). The mask is one array, read through IsFixed and written through IsFixedArray. The
 * name-only constructors create an all-rigid joint that callers then release DOF by DOF. A joint
 * made from an element whose Id is not yet assigned keeps the element's end points, so the
 * element can be found again later.
 */
using System.Collections.Generic;
using FEMur.Elements;
using FEMur.Geometry;

namespace FEMur.Joints
{
    /// <summary>
    /// Connection condition (end releases with optional springs) of one line element.
    /// </summary>
    public class Joint
    {
        /// <summary>Id of the line element the joint belongs to (negative = not yet assigned).</summary>
        public int ElementId { get; }

        /// <summary>Display name of the joint.</summary>
        public string Name { get; set; }

        /// <summary>Start point of the element, kept when its Id was not yet assigned.</summary>
        public Point3? StartPoint { get; set; }

        /// <summary>End point of the element, kept when its Id was not yet assigned.</summary>
        public Point3? EndPoint { get; set; }

        /// <summary>
        /// Writable release mask (12 flags, true = rigid); the same array that <see cref="IsFixed"/> reads.
        /// </summary>
        public bool[] IsFixedArray { get; }

        /// <summary>Release mask (12 flags, true = rigid) in local beam DOF order.</summary>
        public IReadOnlyList<bool> IsFixed => IsFixedArray;

        private readonly double[] _startTrans;
        private readonly double[] _startRot;
        private readonly double[] _endTrans;
        private readonly double[] _endRot;

        /// <summary>Spring stiffness of the start translations x, y, z (N/mm).</summary>
        public IReadOnlyList<double> StartTranslationalStiffness => _startTrans;

        /// <summary>Spring stiffness of the start rotations x, y, z (N·mm/rad).</summary>
        public IReadOnlyList<double> StartRotationalStiffness => _startRot;

        /// <summary>Spring stiffness of the end translations x, y, z (N/mm).</summary>
        public IReadOnlyList<double> EndTranslationalStiffness => _endTrans;

        /// <summary>Spring stiffness of the end rotations x, y, z (N·mm/rad).</summary>
        public IReadOnlyList<double> EndRotationalStiffness => _endRot;

        /// <summary>Creates an all-rigid joint for <paramref name="element"/>.</summary>
        public Joint(LineElement element, string name)
            : this(element, AllRigid(), new double[3], new double[3], new double[3], new double[3])
        {
            Name = name;
        }

        /// <summary>Creates an all-rigid joint for the element with id <paramref name="elementId"/>.</summary>
        public Joint(int elementId, string name)
            : this(elementId, AllRigid(), new double[3], new double[3], new double[3], new double[3])
        {
            Name = name;
        }

        /// <summary>
        /// Creates a joint for <paramref name="element"/> from a release mask and spring stiffnesses.
        /// The arrays are copied.
        /// </summary>
        public Joint(LineElement element, bool[] isFixed, double[] startTrans, double[] startRot, double[] endTrans, double[] endRot)
            : this(element.Id, isFixed, startTrans, startRot, endTrans, endRot)
        {
            // As for ElementLoad: an element without an id is re-found by its end points.
            if (element.Id < 0 && element.Points != null && element.Points.Count >= 2)
            {
                StartPoint = element.Points[0];
                EndPoint = element.Points[1];
            }
        }

        /// <summary>
        /// Creates a joint for the element with id <paramref name="elementId"/> from a release mask
        /// and spring stiffnesses. The arrays are copied.
        /// </summary>
        public Joint(int elementId, bool[] isFixed, double[] startTrans, double[] startRot, double[] endTrans, double[] endRot)
        {
            ElementId = elementId;
            IsFixedArray = (bool[])isFixed.Clone();
            _startTrans = (double[])startTrans.Clone();
            _startRot = (double[])startRot.Clone();
            _endTrans = (double[])endTrans.Clone();
            _endRot = (double[])endRot.Clone();
        }

        private static bool[] AllRigid()
        {
            var mask = new bool[12];
            for (int i = 0; i < mask.Length; i++) mask[i] = true;
            return mask;
        }

        /// <summary>True when all six DOFs at the start (mask 0-5) are rigid.</summary>
        public bool IsStartRigid() => AllTrue(0);

        /// <summary>True when all six DOFs at the end (mask 6-11) are rigid.</summary>
        public bool IsEndRigid() => AllTrue(6);

        private bool AllTrue(int first)
        {
            for (int i = first; i < first + 6; i++)
            {
                if (!IsFixedArray[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Spring stiffness of local DOF <paramref name="localDof"/> (0-11, same order as the mask).
        /// </summary>
        public double GetSpringStiffness(int localDof)
        {
            double[] group = (localDof / 3) switch
            {
                0 => _startTrans,
                1 => _startRot,
                2 => _endTrans,
                _ => _endRot,
            };
            return group[localDof % 3];
        }

        /// <summary>Returns an independent copy (arrays copied).</summary>
        public Joint DeepCopy()
        {
            return new Joint(ElementId, IsFixedArray, _startTrans, _startRot, _endTrans, _endRot)
            {
                Name = Name,
                StartPoint = StartPoint,
                EndPoint = EndPoint,
            };
        }

        /// <summary>Returns "Joint {Name} (Element {ElementId})".</summary>
        public override string ToString() => $"Joint {Name} (Element {ElementId})";
    }
}
