using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Nodes;
using FEMur.Materials;
using FEMur.CrossSections;
using FEMur.Geometry;

namespace FEMur.Elements
{
    /// <summary>
    /// 線形トラス要素（2節点、軸力のみ）
    /// </summary>
    public class TrussElement : LineElement
    {
        /// <summary>
        /// Construct an empty <see cref="TrussElement"/>.
        /// </summary>
        public TrussElement()
        {
        }

        /// <summary>Construct from node IDs.</summary>
        public TrussElement(int id, int node1Id, int node2Id, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
            : base(id, node1Id, node2Id, material, crossSection, betaAngle)
        {
        }

        /// <summary>Construct from node references.</summary>
        public TrussElement(int id, Node node1, Node node2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
            : base(id, node1.Id, node2.Id, material, crossSection, betaAngle)
        {
        }

        /// <summary>Construct from points.</summary>
        public TrussElement(int id, Point3 point1, Point3 point2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
            : base(id, point1, point2, material, crossSection, betaAngle)
        {
        }

        /// <summary>Copy constructor.</summary>
        public TrussElement(TrussElement other) : base(other)
        {
        }

        // ----- factory methods -----

        /// <summary>Construct from explicit node IDs.</summary>
        public static TrussElement FromNodeIds(int node1Id, int node2Id, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0, int id = -1)
        {
            return new TrussElement(id, node1Id, node2Id, material, crossSection, betaAngle);
        }

        /// <summary>Construct from node references.</summary>
        public static TrussElement FromNodes(Node node1, Node node2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0, int id = -1)
        {
            return new TrussElement(id, node1, node2, material, crossSection, betaAngle);
        }

        /// <summary>Construct from points.</summary>
        public static TrussElement FromPoints(Point3 point1, Point3 point2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0, int id = -1)
        {
            return new TrussElement(id, point1, point2, material, crossSection, betaAngle);
        }

        // ----- ElementBase overrides -----

        internal override ElementBase DeepCopyCore() => new TrussElement(this);

        /// <summary>Per-node active DOF indices for this element. Truss elements only use translations.</summary>
        internal override IReadOnlyList<int> GetActiveNodeDofIndices() => ActiveNodeDofs;

        /// <summary>
        /// Compute the local stiffness matrix.
        /// </summary>
        internal override Matrix<double> CalcLocalStiffness(List<Node> nodes)
        {
            if (CrossSection is not CrossSection_Beam beam)
                throw new InvalidOperationException($"TrussElement(Id={Id}) requires CrossSection_Beam.");
            if (beam.A <= 0)
                throw new InvalidOperationException($"TrussElement(Id={Id}) requires positive area A.");

            // Use the cached length when available, otherwise compute it from the nodes.
            var L = Length > 0 ? Length : GetLength(nodes);
            if (L <= 1e-12)
                throw new InvalidOperationException($"TrussElement(Id={Id}) length is approximately zero.");

            if (Material == null)
                throw new InvalidOperationException($"TrussElement(Id={Id}) requires a Material.");

            var E = Material.E;
            var EA_L = E * beam.A / L;

            // Truss local stiffness uses six DOF slots; only the axial entries are non-zero.
            var k = Matrix<double>.Build.Dense(6, 6);

            k[0, 0] = EA_L;
            k[0, 3] = -EA_L;
            k[3, 0] = -EA_L;
            k[3, 3] = EA_L;

            return k;
        }

        /// <inheritdoc />
        internal override Matrix<double> CalcTransformationMatrix(List<Node> nodes)
        {
            if (LocalAxisX == null || LocalAxisY == null || LocalAxisZ == null)
                CalcLocalAxis(nodes);

            var ex = LocalAxisX!;
            var ey = LocalAxisY!;
            var ez = LocalAxisZ!;

            // Combine the three basis vectors into a 3x3 rotation block.
            var transformation3 = Matrix<double>.Build.Dense(3, 3);

            transformation3[0, 0] = ex[0];
            transformation3[0, 1] = ey[0];
            transformation3[0, 2] = ez[0];

            transformation3[1, 0] = ex[1];
            transformation3[1, 1] = ey[1];
            transformation3[1, 2] = ez[1];

            transformation3[2, 0] = ex[2];
            transformation3[2, 1] = ey[2];
            transformation3[2, 2] = ez[2];

            var transformation = Matrix<double>.Build.Dense(6, 6);

            // Apply the same translation rotation to both nodes.
            foreach (var offset in new[] { 0, 3 })
                for (var i = 0; i < 3; i++)
                for (var j = 0; j < 3; j++)
                    transformation[offset + i, offset + j] = transformation3[i, j];

            return transformation;
        }

        /// <summary>Returns a descriptive string.</summary>
        public override string ToString()
        {
            return $"ID:{IdLabel},TrussElement(NodeIds:[{string.Join(",", NodeIds ?? new List<int>())}], Material:{Material?.Name}, CrossSection:{CrossSection?.Name}, β:{BetaAngle:F1}°)";
        }

        /// <summary>
        /// Compute the element length from the nodal coordinates.
        /// </summary>
        private double GetLength(List<Node> nodes)
        {
            // Resolve both endpoints through NodeIds.
            if (NodeIds == null || NodeIds.Count < 2)
                throw new InvalidOperationException($"TrussElement(Id={Id}) requires 2 node IDs.");

            var node1 = nodes.FirstOrDefault(n => n.Id == NodeIds[0]);
            var node2 = nodes.FirstOrDefault(n => n.Id == NodeIds[1]);

            if (node1 == null || node2 == null)
                throw new ArgumentException($"TrussElement(Id={Id}) references unknown node IDs.");

            var dx = node2.Position.X - node1.Position.X;
            var dy = node2.Position.Y - node1.Position.Y;
            var dz = node2.Position.Z - node1.Position.Z;

            Length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            return Length;
        }

        // Translational truss DOFs: UX, UY, UZ.
        private static readonly int[] ActiveNodeDofs = [0, 1, 2];
    }
}
