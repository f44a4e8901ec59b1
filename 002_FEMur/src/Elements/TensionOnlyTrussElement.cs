using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using FEMur.CrossSections;
using FEMur.Materials;
using FEMur.Geometry;
using FEMur.Nodes;

namespace FEMur.Elements
{
    /// <summary>
    /// Tension-only truss element (ケーブル).
    /// <para>
    /// The member is active only in tension. When its elongation does not exceed a small
    /// tolerance, the element stiffness becomes zero.
    /// </para>
    /// <para>
    /// Elongations at or below the tolerance are treated as slack, which avoids
    /// active/inactive chatter caused by round-off around zero elongation.
    /// </para>
    /// </summary>
    public sealed class TensionOnlyTrussElement : StatusTrussElementBase
    {
        /// <summary>
        /// Elongation threshold at or below which the member is treated as no longer tensioned.
        /// </summary>
        const double Tolerance = 1e-12;

        /// <summary>
        /// Construct an empty <see cref="TensionOnlyTrussElement"/>.
        /// </summary>
        public TensionOnlyTrussElement()
        {
        }

        /// <summary>Construct from node IDs.</summary>
        public TensionOnlyTrussElement(int id, int node1Id, int node2Id, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
            : base(id, node1Id, node2Id, material, crossSection, betaAngle)
        {
        }

        /// <summary>Construct from node references.</summary>
        public TensionOnlyTrussElement(int id, Node node1, Node node2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
            : base(id, node1, node2, material, crossSection, betaAngle)
        {
        }

        /// <summary>Construct from points.</summary>
        public TensionOnlyTrussElement(int id, Point3 point1, Point3 point2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
            : base(id, point1, point2, material, crossSection, betaAngle)
        {
        }

        /// <summary>Copy constructor.</summary>
        public TensionOnlyTrussElement(TensionOnlyTrussElement other) : base(other)
        {
        }

        // ----- factory methods -----

        /// <summary>Construct from explicit node IDs.</summary>
        public static TensionOnlyTrussElement FromNodeIds(int node1Id, int node2Id, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0, int id = -1)
        {
            return new TensionOnlyTrussElement(id, node1Id, node2Id, material, crossSection, betaAngle);
        }

        /// <summary>Construct from node references.</summary>
        public static TensionOnlyTrussElement FromNodes(Node node1, Node node2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0, int id = -1)
        {
            return new TensionOnlyTrussElement(id, node1, node2, material, crossSection, betaAngle);
        }

        /// <summary>Construct from points.</summary>
        public static TensionOnlyTrussElement FromPoints(Point3 point1, Point3 point2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0, int id = -1)
        {
            return new TensionOnlyTrussElement(id, point1, point2, material, crossSection, betaAngle);
        }

        // ----- ElementBase overrides -----

        internal override ElementBase DeepCopyCore() => new TensionOnlyTrussElement(this);

        // ----- StatusTrussElementBase overrides -----

        /// <summary>
        /// Tension-only implementation.
        /// Decides the active flag from the current elongation alone;
        /// elongation at or below the tolerance deactivates the member.
        /// </summary>
        internal override bool UpdateStatus(double elongation)
        {
            var newActive = elongation > Tolerance;
            var changed = newActive != IsActive;
            IsActive = newActive;
            return changed;
        }

        /// <summary>Returns a descriptive string for model display and diagnostics.</summary>
        public override string ToString()
        {
            return $"ID:{IdLabel},TensionOnlyTrussElement(NodeIds:[{string.Join(",", NodeIds ?? new List<int>())}], Material:{Material?.Name}, CrossSection:{CrossSection?.Name}, β:{BetaAngle:F1}°, Active:{IsActive})";
        }
    }
}
