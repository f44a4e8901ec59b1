/*
 * Two-node member, the base of trusses and beams. It is defined either by two node ids or, before
 * the model ties it to nodes, by two points, and it carries the roll angle β (degrees) about its
 * axis. CalcLocalAxis builds the member frame: local x runs from the first to the second end; for
 * a member that is not vertical, local y is horizontal (global Z × x) and local z = x × y points
 * upwards; for a vertical member local y is global Y. β then turns y and z about x by the right-hand
 * rule. The length is stored with the axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.CrossSections;
using FEMur.Geometry;
using FEMur.Materials;
using FEMur.Nodes;

namespace FEMur.Elements;

/// <summary>
///     Abstract two-node line element (truss or beam).
/// </summary>
public abstract class LineElement : ElementBase
{
    /// <summary>
    ///     A member whose axis is within this sine of the global Z axis counts as vertical.
    /// </summary>
    private const double VerticalTolerance = 1e-6;

    /// <summary>Construct an empty line element.</summary>
    protected LineElement()
    {
    }

    /// <summary>Construct from the ids of its two nodes.</summary>
    protected LineElement(int id, int node1Id, int node2Id, Material? material, CrossSection_Beam? crossSection, double betaAngle)
    {
        Id = id;
        NodeIds = [node1Id, node2Id];
        Material = material;
        CrossSection = crossSection;
        BetaAngle = betaAngle;
    }

    /// <summary>Construct from its two end points; the model later ties the points to nodes.</summary>
    protected LineElement(int id, Point3 point1, Point3 point2, Material? material, CrossSection_Beam? crossSection, double betaAngle)
    {
        Id = id;
        Points = [point1, point2];
        Material = material;
        CrossSection = crossSection;
        BetaAngle = betaAngle;
    }

    /// <summary>Copy constructor.</summary>
    protected LineElement(LineElement other) : base(other)
    {
        BetaAngle = other.BetaAngle;
    }

    /// <summary>
    ///     Roll angle β of the local y and z axes about the member axis, in degrees.
    /// </summary>
    public double BetaAngle { get; set; }

    /// <summary>
    ///     Computes the member length and local axes from the end nodes (found by <see cref="ElementBase.NodeIds" />) or,
    ///     when no node ids are set, from <see cref="ElementBase.Points" />.
    /// </summary>
    internal override void CalcLocalAxis(List<Node> nodes)
    {
        ResolveEnds(nodes, out var p1, out var p2);

        double dx = p2.X - p1.X;
        double dy = p2.Y - p1.Y;
        double dz = p2.Z - p1.Z;
        double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        if (length <= 1e-12)
            throw new InvalidOperationException($"{GetType().Name}(Id={Id}) length is approximately zero.");

        double[] ex = [dx / length, dy / length, dz / length];

        // Global Z × ex is horizontal and perpendicular to the member; it vanishes for a vertical member.
        double[] ey = [-ex[1], ex[0], 0.0];
        double horizontal = Math.Sqrt(ey[0] * ey[0] + ey[1] * ey[1]);
        if (horizontal < VerticalTolerance)
        {
            ey = [0.0, 1.0, 0.0];
        }
        else
        {
            ey[0] /= horizontal;
            ey[1] /= horizontal;
        }

        double[] ez = Cross(ex, ey);

        // Roll about ex: y' = cos β·y + sin β·z, z' = −sin β·y + cos β·z.
        double beta = BetaAngle * Math.PI / 180.0;
        double c = Math.Cos(beta);
        double s = Math.Sin(beta);
        double[] eyRolled = new double[3];
        double[] ezRolled = new double[3];
        for (int i = 0; i < 3; i++)
        {
            eyRolled[i] = c * ey[i] + s * ez[i];
            ezRolled[i] = -s * ey[i] + c * ez[i];
        }

        Length = length;
        LocalAxisXArray = ex;
        LocalAxisYArray = eyRolled;
        LocalAxisZArray = ezRolled;
    }

    private void ResolveEnds(List<Node> nodes, out Point3 p1, out Point3 p2)
    {
        if (NodeIds is { Count: >= 2 })
        {
            var node1 = nodes.FirstOrDefault(n => n.Id == NodeIds[0]);
            var node2 = nodes.FirstOrDefault(n => n.Id == NodeIds[1]);
            if (node1 == null || node2 == null)
                throw new ArgumentException($"{GetType().Name}(Id={Id}) references unknown node IDs.");

            p1 = node1.Position;
            p2 = node2.Position;
            return;
        }

        if (Points is { Count: >= 2 })
        {
            p1 = Points[0];
            p2 = Points[1];
            return;
        }

        throw new InvalidOperationException($"{GetType().Name}(Id={Id}) has neither 2 node IDs nor 2 points.");
    }

    private static double[] Cross(double[] a, double[] b) =>
    [
        a[1] * b[2] - a[2] * b[1],
        a[2] * b[0] - a[0] * b[2],
        a[0] * b[1] - a[1] * b[0]
    ];
}
