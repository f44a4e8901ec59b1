using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.CrossSections;
using FEMur.Elements.Shell;
using FEMur.Geometry;
using FEMur.Materials;
using FEMur.Nodes;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements;

/// <summary>
///     Flat shell element covering membrane, bending and transverse shear.
///     <para>
///         A shell element is defined by 3 corners (triangle <see cref="MitcTri3" />) or
///         4 corners (quadrilateral <see cref="MitcQuad4" />, <see cref="MembraneQm6" />). It carries the full 6-DOF structural
///         node (ux, uy, uz, rx, ry, rz) and is assembled into the global stiffness matrix like every other element.
///     </para>
///     <para>
///         This element is linear: every DOF participates in the global stiffness through a 6x6 per-node rotation. The rotational
///         DOFs are not banked off.
///     </para>
/// </summary>
public sealed class ShellElement : ElementBase
{
    /// <summary>
    ///     Construct an empty <see cref="ShellElement" />.
    /// </summary>
    public ShellElement()
    {
    }

    /// <summary>
    ///     Canonical core: from a fully resolved corner list, optional NodeIds and an optional explicit material and cross
    ///     section. Used internally by <see cref="FromPoints(IReadOnlyList{Point3}, Material, CrossSection_Shell, Vector3?, double, int)" />
    ///     and <see cref="FromNodeIds" />.
    /// </summary>
    private ShellElement(int id, List<int>? nodeIds, List<Point3>? points, Material? material, CrossSection? crossSection, Vector3? reference, double angle)
    {
        Id = id;
        NodeIds = nodeIds;
        Points = points;
        Material = material;
        CrossSection = crossSection;
        LocalAxisReference = reference;
        Angle = angle;
    }

    /// <summary>
    ///     Copy constructor. Preserves reference state and the derived geometry values.
    /// </summary>
    public ShellElement(ShellElement other) : base(other)
    {
        LocalAxisReference = other.LocalAxisReference;
        Angle = other.Angle;
        DrillingStiffnessFactor = other.DrillingStiffnessFactor;
        UseResidualBendingFlexibility = other.UseResidualBendingFlexibility;
        Area = other.Area;
        ProjectedArea = other.ProjectedArea;
        WarpRatio = other.WarpRatio;
    }

    /// <summary>
    ///     Optional explicit first in-plane reference direction. Overrides <see cref="Angle" /> when set.
    /// </summary>
    public Vector3? LocalAxisReference { get; set; }

    /// <summary>
    ///     In-plane rotation about the element normal, in degrees, applied after the first reference direction.
    /// </summary>
    public double Angle { get; set; }

    /// <summary>
    ///     Scale applied to the drilling (rz) stiffness. Must be a positive, finite value; a non-positive value leaves the rz
    ///     DOF unconstrained and makes the element singular.
    /// </summary>
    public double DrillingStiffnessFactor { get; set; } = 0.001;

    /// <summary>
    ///     When <c>true</c> (the default), the transverse shear constitutive matrix includes the residual bending flexibility;
    ///     set to <c>false</c> to use the conventional shear constitutive matrix instead.
    /// </summary>
    public bool UseResidualBendingFlexibility { get; set; } = true;

    /// <summary>Construct from corner points. Corner count must be 3 or 4.</summary>
    public static ShellElement FromPoints(IReadOnlyList<Point3> corners, Material material, CrossSection_Shell crossSection, Vector3? reference = null, double angle = 0.0, int id = -1)
    {
        ValidateCornerCount(corners?.Count ?? 0);
        // Input collections are copied so subsequent edits to them do not leak into the canonical element state.
        return new ShellElement(id, null, [..corners!], material, crossSection, reference, angle);
    }

    /// <summary>Construct from node IDs. The corner count must be 3 or 4.</summary>
    public static ShellElement FromNodeIds(IReadOnlyList<int> nodeIds, Material material, CrossSection_Shell crossSection, Vector3? reference = null, double angle = 0.0, int id = -1)
    {
        ValidateCornerCount(nodeIds?.Count ?? 0);
        // Input collections are copied so subsequent edits to them do not leak into the canonical element state.
        return new ShellElement(id, [..nodeIds!], null, material, crossSection, reference, angle);
    }

    private static void ValidateCornerCount(int count)
    {
        if (count is not (3 or 4))
            throw new ArgumentException($"ShellElement requires 3 or 4 corners, but got {count}.");
    }

    internal override ElementBase DeepCopyCore() => new ShellElement(this);

    /// <summary>Per-node active DOF indices. All six DOFs.</summary>
    internal override IReadOnlyList<int> GetActiveNodeDofIndices() => ActiveNodeDofs;

    /// <inheritdoc />
    internal override void CalcLocalAxis(List<Node> nodes)
    {
        var nodesById = new Dictionary<int, Node>(nodes.Count);
        foreach (var node in nodes)
        {
            // Duplicate IDs are ignored; the first node with a given ID wins.
            if (!nodesById.ContainsKey(node.Id))
                nodesById[node.Id] = node;
        }

        CalcLocalAxis(nodesById);
    }

    /// <summary>
    ///     Build the local frame from the element's corner coordinates and reference vector, cached for the local stiffness and
    ///     transformation computation.
    /// </summary>
    public void CalcLocalAxis(IReadOnlyDictionary<int, Node> nodesById)
    {
        var corners = ResolveCorners(nodesById);
        _frame = ShellLocalFrame.Create(corners, LocalAxisReference, Angle);
        LocalAxisXArray = (double[])_frame.Ex.Clone();
        LocalAxisYArray = (double[])_frame.Ey.Clone();
        LocalAxisZArray = (double[])_frame.Ez.Clone();

        Area = _frame.TrueArea;
        ProjectedArea = _frame.ProjectedArea;
        WarpRatio = _frame.WarpRatio;
    }

    /// <summary>
    ///     Returns <c>true</c> with a message when the quadrilateral face is warped beyond the flatness limit.
    /// </summary>
    public bool TryGetGeometryWarning(out string message)
    {
        if (WarpRatio > _flatRatioLimit)
        {
            message = $"ShellElement ID {Id}: quadrilateral face is warped (warp ratio {WarpRatio:F4} > {_flatRatioLimit:F4}). " +
                      "Nodes were projected onto their mean plane; accuracy may be reduced.";
            return true;
        }

        message = null;
        return false;
    }

    /// <summary>
    ///     Partial stiffness from the constitutive laws and the element-level strain integration.
    ///     Requires the local frame; when it is missing, <see cref="CalcLocalAxis(List{Node})" /> is called.
    ///     Returns the in-plane membrane block, the out-of-plane bending block, and the scalar plate thickness consumed by the
    ///     shear integrator.
    /// </summary>
    internal void CalcPartialStiffness(List<Node> nodes, out Matrix<double> membrane, out Matrix<double> bending, out double thickness)
    {
        if (_frame == null)
            CalcLocalAxis(nodes);

        var frame = GetLocalFrame();
        var shell = CrossSection as CrossSection_Shell
                    ?? throw new InvalidOperationException($"ShellElement ID {Id} requires a CrossSection_Shell.");

        var shellThickness = shell.Thickness;
        // Zero or negative thickness would make the constitutive laws return degenerate or indefinite stiffness.
        if (shellThickness <= 0)
            throw new InvalidOperationException($"ShellElement ID {Id} requires a positive thickness.");
        if (Material == null)
            throw new InvalidOperationException($"ShellElement ID {Id} requires a Material.");
        if (double.IsNaN(DrillingStiffnessFactor) || double.IsInfinity(DrillingStiffnessFactor) || DrillingStiffnessFactor <= 0)
            throw new InvalidOperationException($"ShellElement ID {Id} requires a positive, finite DrillingStiffnessFactor " +
                                                "(a non-positive value leaves the rz DOF unconstrained and makes the element singular).");

        double youngsModulus = Material.E;
        double poissonsRatio = Material.Nu;
        var membraneConstitutive = ShellConstitutive.Membrane(youngsModulus, poissonsRatio, shellThickness);
        var bendingConstitutive = ShellConstitutive.Bending(youngsModulus, poissonsRatio, shellThickness);
        var shearConstitutive = BuildShearConstitutive(frame, shellThickness);

        var nodeCount = frame.NodeCount;
        Matrix<double> membraneUv;

        switch (nodeCount)
        {
            case 4:
                // MITC4 bending and shear, QM6 membrane.
                membraneUv = MembraneQm6.Stiffness(frame.LocalX, frame.LocalY, membraneConstitutive);
                bending = MitcQuad4.BendingStiffness(frame.LocalX, frame.LocalY, bendingConstitutive, shearConstitutive);
                break;
            default:
                // MITC3 shear inside, constant-strain membrane.
                membraneUv = MitcTri3.MembraneStiffness(frame.LocalX, frame.LocalY, frame.ProjectedArea, membraneConstitutive);
                bending = MitcTri3.BendingStiffness(frame.LocalX, frame.LocalY, frame.ProjectedArea, bendingConstitutive, shearConstitutive);
                break;
        }

        // The membrane path returns 2-DOF/node (u,v). ShellElement.CalcLocalStiffness combines it with a 3-DOF/node
        // bending block and must add the drilling stiffness. Lift membrane to 3-DOF/node (u,v,rz) with rz=0 here.
        membrane = ExpandMembraneToDrillingDof(membraneUv, nodeCount);

        thickness = shellThickness;
    }

    private static Matrix<double> ExpandMembraneToDrillingDof(Matrix<double> membraneUv, int n)
    {
        if (membraneUv.RowCount == 3 * n)
            return membraneUv;

        var expanded = Matrix<double>.Build.Dense(3 * n, 3 * n);
        for (var i = 0; i < n; i++)
        for (var j = 0; j < n; j++)
        {
            // DOF order is (u, v, theta_z) per node; the theta_z entries stay zero.
            for (var k = 0; k < 2; k++)
            for (var l = 0; l < 2; l++)
                expanded[3 * i + k, 3 * j + l] = membraneUv[2 * i + k, 2 * j + l];
        }

        return expanded;
    }

    /// <summary>
    ///     Builds the transverse shear constitutive matrix for an internal stiffness calculation. The residual bending
    ///     flexibility is included only when <see cref="UseResidualBendingFlexibility" /> is enabled.
    /// </summary>
    internal Matrix<double> BuildShearConstitutive(ShellLocalFrame frame, double thickness)
    {
        if (Material == null)
            throw new InvalidOperationException($"ShellElement ID {Id} requires a Material.");

        // Disabling the residual-bending switch returns to the conventional decoupled MITC shear energy.
        if (!UseResidualBendingFlexibility)
            return ShellConstitutive.Shear(Material.E, Material.Nu, thickness);

        return ShellConstitutive.ShearWithResidualBending(Material.E, Material.Nu, thickness, frame.LocalX, frame.LocalY);
    }

    internal override Matrix<double> CalcLocalStiffness(List<Node> nodes)
    {
        return CalcLocalStiffness(nodes, out _, out _);
    }

    /// <summary>
    ///     Local-stiffness entry that also hands back the split membrane and bending blocks.
    ///     <para>
    ///         The plain override simply drops the splits. The cross-element path needs them without repeating the
    ///         local-frame setup.
    ///     </para>
    /// </summary>
    internal Matrix<double> CalcLocalStiffness(List<Node> nodes, out Matrix<double> membrane, out Matrix<double> bending)
    {
        CalcPartialStiffness(nodes, out membrane, out bending, out var thickness);
        var frame = GetLocalFrame();
        if (Material == null)
            throw new InvalidOperationException($"ShellElement ID {Id} requires a Material.");

        var nodeCount = frame.NodeCount;
        var globalDofCount = 6 * nodeCount;
        var local = Matrix<double>.Build.Dense(globalDofCount, globalDofCount);

        // Membrane DOFs are active in u (index 0), v (index 1), rz (index 5).
        for (var i = 0; i < nodeCount; i++)
        for (var j = 0; j < nodeCount; j++)
        for (var a = 0; a < 3; a++)
        for (var b = 0; b < 3; b++)
            local[6 * i + MembraneDofMap[a], 6 * j + MembraneDofMap[b]] = membrane[3 * i + a, 3 * j + b];

        // Bending DOFs are active in w (index 2), thetaX (index 3), thetaY (index 4).
        for (var i = 0; i < nodeCount; i++)
        for (var j = 0; j < nodeCount; j++)
        for (var a = 0; a < 3; a++)
        for (var b = 0; b < 3; b++)
            local[6 * i + 2 + a, 6 * j + 2 + b] = bending[3 * i + a, 3 * j + b];

        // Add the drilling stiffness into the rz–rz block.
        var shearStiffness = Material.G * thickness;
        if (nodeCount == 4)
            ShellDrilling.AddQuad4(local, frame.LocalX, frame.LocalY, shearStiffness, DrillingStiffnessFactor);
        else
            ShellDrilling.AddTri3(local, frame.LocalX, frame.LocalY, frame.ProjectedArea, shearStiffness, DrillingStiffnessFactor);

        return local;
    }

    internal override Matrix<double> CalcTransformationMatrix(List<Node> nodes)
    {
        // Lazy local-frame setup for the direct-transformation test and assembly path.
        if (_frame == null)
            CalcLocalAxis(nodes);

        var frame = GetLocalFrame();
        var nodeCount = frame.NodeCount;
        // Full 6 DOFs per node. Each group of 3 is rotated by the local frame.
        var globalDofCount = 6 * nodeCount;
        var result = Matrix<double>.Build.Dense(globalDofCount, globalDofCount);

        for (var group = 0; group < 2 * nodeCount; group++) // translations, then rotations.
        {
            var offset = 3 * group;
            for (var j = 0; j < 3; j++)
            {
                result[offset + j, offset] = frame.Ex[j];
                result[offset + j, offset + 1] = frame.Ey[j];
                result[offset + j, offset + 2] = frame.Ez[j];
            }
        }

        return result;
    }

    internal ShellLocalFrame GetLocalFrame()
    {
        if (_frame == null)
            throw new InvalidOperationException($"ShellElement ID {Id}: CalcLocalAxis must be called before the local frame can be used.");
        return _frame;
    }

    internal Matrix<double> CalcLocalStiffnessForTest(List<Node> nodes)
    {
        return CalcLocalStiffness(nodes);
    }

    internal Matrix<double> CalcTransformationMatrixForTest(List<Node> nodes)
    {
        return CalcTransformationMatrix(nodes);
    }

    private List<Point3> ResolveCorners(IReadOnlyDictionary<int, Node> nodesById)
    {
        if (NodeIds is { Count: > 0 })
        {
            // Every referenced node must be present; the local frame cannot be built otherwise.
            var result = new List<Point3>(NodeIds.Count);
            foreach (var id in NodeIds)
            {
                if (!nodesById.TryGetValue(id, out var node))
                    throw new ArgumentException($"ShellElement(Id={Id}): Node with Id={id} not found.");

                result.Add(node.Position);
            }

            return result;
        }

        return Points is { Count: > 0 } ? Points : throw new InvalidOperationException($"ShellElement(Id={Id}) has neither NodeIds nor Points.");
    }

    public override string ToString()
    {
        var cornerCount = NodeIds?.Count ?? Points?.Count ?? 0;
        var shape = cornerCount == 3 ? "Tri" : "Quad";
        var thicknessText = CrossSection is CrossSection_Shell shell ? $"{shell.Thickness:F1}" : "---";
        return $"ID:{IdLabel},ShellElement({shape}, Nodes:{(NodeIds == null ? "---" : string.Join(",", NodeIds))}, " +
               $"Material:{Material?.Name}, t:{thicknessText})";
    }

    // ----- internal fields -----

    // Warp ratio above which a geometry warning is reported.
    private const double _flatRatioLimit = 0.02;

    // Full active DOF range; all six DOFs participate in structural coupling.
    private static readonly int[] ActiveNodeDofs = [0, 1, 2, 3, 4, 5];

    /// <summary>
    ///     Per-node DOF indices used to lift the membrane submatrix into the 6x6-per-node element matrix. Indices 0 and 1 are UX
    ///     and UY; index 2 is RZ.
    /// </summary>
    internal static readonly int[] MembraneDofMap = [0, 1, 5];

    // Local frame derived from corners and the optional reference. Created by CalcLocalAxis.
    private ShellLocalFrame? _frame;

    /// <summary>True area of the warped quadrilateral, or zero until <see cref="CalcLocalAxis" /> runs.</summary>
    public double Area { get; private set; }

    /// <summary>Projected planar area of the flattened surface, or zero until <see cref="CalcLocalAxis" /> runs.</summary>
    public double ProjectedArea { get; private set; }

    /// <summary>Quad warp ratio; always zero for a triangular element.</summary>
    public double WarpRatio { get; private set; }
}
