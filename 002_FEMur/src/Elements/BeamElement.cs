/*
 * Three-dimensional Timoshenko frame element: two nodes with six DOFs each, local order
 * [ux1, uy1, uz1, rx1, ry1, rz1, ux2, ..., rz2]. The local stiffness couples axial force (EA),
 * torsion (GJ) and bending in the two principal planes: uy with rz uses Izz and the shear area Asy,
 * uz with ry uses Iyy and Asz; the shear factors phi = 12EI/(G·As·L²) come from CalcShearPhi, which
 * the equivalent-nodal-force code shares. A zero shear area or shear modulus means no shear
 * deformation (phi = 0, Euler-Bernoulli). The 12×12 transformation repeats the 3×3 block of local
 * axes (as columns) for the translations and rotations of both nodes.
 */
using System;
using System.Collections.Generic;
using FEMur.CrossSections;
using FEMur.Geometry;
using FEMur.Materials;
using FEMur.Nodes;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements;

/// <summary>
///     Two-node 3-D beam (frame) element with shear deformation (Timoshenko).
/// </summary>
public class BeamElement : LineElement
{
    /// <summary>Construct an empty <see cref="BeamElement" />.</summary>
    public BeamElement()
    {
    }

    /// <summary>Construct from node IDs.</summary>
    public BeamElement(int id, int node1Id, int node2Id, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
        : base(id, node1Id, node2Id, material, crossSection, betaAngle)
    {
    }

    /// <summary>Construct from points.</summary>
    public BeamElement(int id, Point3 point1, Point3 point2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
        : base(id, point1, point2, material, crossSection, betaAngle)
    {
    }

    /// <summary>Copy constructor.</summary>
    public BeamElement(BeamElement other) : base(other)
    {
    }

    // ----- factory methods -----

    /// <summary>Construct from points.</summary>
    public static BeamElement FromPoints(Point3 point1, Point3 point2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0, int id = -1)
    {
        return new BeamElement(id, point1, point2, material, crossSection, betaAngle);
    }

    /// <summary>
    ///     Shear deformation factors φ = 12·E·I / (G·As·L²). <paramref name="phiY" /> belongs to bending by local-z loads
    ///     (Iyy, Asz), <paramref name="phiZ" /> to bending by local-y loads (Izz, Asy). A factor is 0 when its shear area
    ///     or G is not positive (shear deformation neglected).
    /// </summary>
    public static void CalcShearPhi(Material material, CrossSection_Beam section, double length, out double phiY, out double phiZ)
    {
        double e = material.E;
        double g = material.G;
        double l2 = length * length;
        phiY = g > 0 && section.Asz > 0 ? 12.0 * e * section.Iyy / (g * section.Asz * l2) : 0.0;
        phiZ = g > 0 && section.Asy > 0 ? 12.0 * e * section.Izz / (g * section.Asy * l2) : 0.0;
    }

    // ----- ElementBase overrides -----

    internal override ElementBase DeepCopyCore() => new BeamElement(this);

    /// <summary>Per-node active DOF indices: all six.</summary>
    internal override IReadOnlyList<int> GetActiveNodeDofIndices() => ActiveNodeDofs;

    /// <summary>
    ///     12×12 local stiffness matrix.
    /// </summary>
    internal override Matrix<double> CalcLocalStiffness(List<Node> nodes)
    {
        if (CrossSection is not CrossSection_Beam section)
            throw new InvalidOperationException($"BeamElement(Id={Id}) requires a CrossSection_Beam.");
        if (Material == null)
            throw new InvalidOperationException($"BeamElement(Id={Id}) requires a Material.");

        if (Length <= 0)
            CalcLocalAxis(nodes);
        double L = Length;

        double E = Material.E;
        double G = Material.G;
        CalcShearPhi(Material, section, L, out double phiY, out double phiZ);

        var k = Matrix<double>.Build.Dense(12, 12);

        // Axial and torsion.
        double ea = E * section.A / L;
        double gj = G * section.J / L;
        Set(k, 0, 0, ea);
        Set(k, 6, 6, ea);
        Set(k, 0, 6, -ea);
        Set(k, 3, 3, gj);
        Set(k, 9, 9, gj);
        Set(k, 3, 9, -gj);

        // Bending in the local x-y plane: uy with rz (rz = duy/dx), Izz, phiZ.
        double a = E * section.Izz / ((1.0 + phiZ) * L * L * L);
        Set(k, 1, 1, 12 * a);
        Set(k, 1, 5, 6 * a * L);
        Set(k, 1, 7, -12 * a);
        Set(k, 1, 11, 6 * a * L);
        Set(k, 5, 5, (4 + phiZ) * a * L * L);
        Set(k, 5, 7, -6 * a * L);
        Set(k, 5, 11, (2 - phiZ) * a * L * L);
        Set(k, 7, 7, 12 * a);
        Set(k, 7, 11, -6 * a * L);
        Set(k, 11, 11, (4 + phiZ) * a * L * L);

        // Bending in the local x-z plane: uz with ry (ry = −duz/dx), Iyy, phiY.
        double b = E * section.Iyy / ((1.0 + phiY) * L * L * L);
        Set(k, 2, 2, 12 * b);
        Set(k, 2, 4, -6 * b * L);
        Set(k, 2, 8, -12 * b);
        Set(k, 2, 10, -6 * b * L);
        Set(k, 4, 4, (4 + phiY) * b * L * L);
        Set(k, 4, 8, 6 * b * L);
        Set(k, 4, 10, (2 - phiY) * b * L * L);
        Set(k, 8, 8, 12 * b);
        Set(k, 8, 10, 6 * b * L);
        Set(k, 10, 10, (4 + phiY) * b * L * L);

        return k;
    }

    /// <inheritdoc />
    internal override Matrix<double> CalcTransformationMatrix(List<Node> nodes)
    {
        if (LocalAxisX == null || LocalAxisY == null || LocalAxisZ == null)
            CalcLocalAxis(nodes);

        var ex = LocalAxisXArray!;
        var ey = LocalAxisYArray!;
        var ez = LocalAxisZArray!;

        var t = Matrix<double>.Build.Dense(12, 12);
        // Translations and rotations of both nodes: four identical blocks with the axes as columns.
        for (int offset = 0; offset < 12; offset += 3)
        {
            for (int i = 0; i < 3; i++)
            {
                t[offset + i, offset] = ex[i];
                t[offset + i, offset + 1] = ey[i];
                t[offset + i, offset + 2] = ez[i];
            }
        }

        return t;
    }

    /// <summary>Returns a descriptive string.</summary>
    public override string ToString()
    {
        return $"ID:{IdLabel},BeamElement(NodeIds:[{string.Join(",", NodeIds ?? new List<int>())}], Material:{Material?.Name}, CrossSection:{CrossSection?.Name}, β:{BetaAngle:F1}°)";
    }

    /// <summary>Sets a symmetric pair of entries.</summary>
    private static void Set(Matrix<double> k, int i, int j, double value)
    {
        k[i, j] = value;
        k[j, i] = value;
    }

    // All six DOFs: UX, UY, UZ, RX, RY, RZ.
    private static readonly int[] ActiveNodeDofs = [0, 1, 2, 3, 4, 5];
}
