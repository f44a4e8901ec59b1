using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using FEMur.CrossSections;
using FEMur.Materials;
using FEMur.Geometry;
using FEMur.Nodes;

namespace FEMur.Elements;

/// <summary>
///     Base class for truss elements whose stiffness depends on solve-time status.
///     <para>
///         The nonlinear iteration that drives status updates lives outside this type; it is reached only through its
///         internal members.
///     </para>
/// </summary>
public abstract class StatusTrussElementBase : TrussElement
{
    /// <summary>
    ///     Current solve-time activity. Inactive elements have zero stiffness until a status update reactivates them.
    /// </summary>
    public bool IsActive { get; protected set; } = true;

    /// <summary>
    ///     Construct an empty status truss element for object initializer usage.
    /// </summary>
    protected StatusTrussElementBase()
    {
    }

    /// <summary>Construct from node IDs.</summary>
    protected StatusTrussElementBase(int id, int node1Id, int node2Id, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
        : base(id, node1Id, node2Id, material, crossSection, betaAngle)
    {
    }

    /// <summary>Construct from node references.</summary>
    protected StatusTrussElementBase(int id, Node node1, Node node2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
        : base(id, node1, node2, material, crossSection, betaAngle)
    {
    }

    /// <summary>Construct from points.</summary>
    protected StatusTrussElementBase(int id, Point3 point1, Point3 point2, Material? material, CrossSection_Beam? crossSection, double betaAngle = 0.0)
        : base(id, point1, point2, material, crossSection, betaAngle)
    {
    }

    /// <summary>Copy constructor. Preserves activity state.</summary>
    protected StatusTrussElementBase(StatusTrussElementBase other) : base(other)
    {
        IsActive = other.IsActive;
    }

    /// <summary>Reset solve-time activity to the active state.</summary>
    public void ResetStatus()
    {
        IsActive = true;
    }

    /// <summary>
    ///     Restore activity state from a saved value.
    /// </summary>
    internal void RestoreStatus(bool active)
    {
        IsActive = active;
    }

    /// <summary>
    ///     Signed axial elongation defined as <c>Δu·ex</c>, positive in tension. The sign convention is fixed globally; per-type
    ///     dead-zone thresholds applied in
    ///     <see cref="StatusTrussElementBase.UpdateStatus" /> depend on it.
    /// </summary>
    internal double ComputeElongation(List<Node> nodes, Vector<double> globalDisplacements)
    {
        if (LocalAxisX == null)
            CalcLocalAxis(nodes);

        var node1Index = nodes.FindIndex(n => n.Id == NodeIds[0]);
        var node2Index = nodes.FindIndex(n => n.Id == NodeIds[1]);

        // Delegates to the overload for callers that have already resolved node indexes.
        return ComputeElongation(node1Index, node2Index, globalDisplacements);
    }

    internal double ComputeElongation(int nodeIndexI, int nodeIndexJ, Vector<double> globalDisplacements)
    {
        if (LocalAxisX == null)
            throw new InvalidOperationException($"StatusTrussElement(Id={Id}): local axis is not computed. Call CalcLocalAxis first.");

        if (nodeIndexI < 0 || nodeIndexJ < 0)
            throw new InvalidOperationException($"StatusTrussElement(Id={Id}): node not found.");

        // Six DOFs per node. Only the translations, projected onto the local x axis, contribute to extension and compression.
        const int dofPerNode = 6;
        var dux = globalDisplacements[nodeIndexJ * dofPerNode] - globalDisplacements[nodeIndexI * dofPerNode];
        var duy = globalDisplacements[nodeIndexJ * dofPerNode + 1] - globalDisplacements[nodeIndexI * dofPerNode + 1];
        var duz = globalDisplacements[nodeIndexJ * dofPerNode + 2] - globalDisplacements[nodeIndexI * dofPerNode + 2];

        return LocalAxisX[0] * dux + LocalAxisX[1] * duy + LocalAxisX[2] * duz;
    }

    /// <inheritdoc />
    internal override Matrix<double> CalcLocalStiffness(List<Node> nodes)
    {
        // Inactive elements contribute zero stiffness until a status update reactivates them.
        if (!IsActive)
            return Matrix<double>.Build.Dense(6, 6);

        return base.CalcLocalStiffness(nodes);
    }

    /// <summary>
    ///     Update <see cref="IsActive" /> from the signed elongation and return <c>true</c> if it changed. Each implementation
    ///     applies its own dead-zone strategy.
    /// </summary>
    internal abstract bool UpdateStatus(double elongation);
}
