/*
 * A truss bar that carries load only in compression. A solver passes the bar's elongation to
 * UpdateStatus: the bar is active only when shortened beyond a small tolerance. UpdateStatus
 * returns whether the active state flipped, so an iterative loop can repeat until no bar changes.
 * All constructors and factories forward to the base class, and DeepCopyCore goes through the copy
 * constructor.
 */
namespace FEMur.Elements;

/// <summary>
/// A compression-only truss element that can become inactive (under tension)
/// during iterative nonlinear solves.
/// </summary>
public sealed class CompressionOnlyTrussElement : StatusTrussElementBase
{
    /// <summary>
    /// This is a dead band around zero. Elongations between -1e-12 and zero, including exactly
    /// zero, count as not compressed, so round-off noise leaves the bar inactive.
    /// </summary>
    private const double Tolerance = 1e-12;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public CompressionOnlyTrussElement() { }

    /// <summary>
    /// Constructs the element using node IDs.
    /// </summary>
    public CompressionOnlyTrussElement(
        int id,
        int node1Id,
        int node2Id,
        FEMur.Materials.Material material,
        FEMur.CrossSections.CrossSection_Beam crossSection,
        double betaAngle = 0.0)
        : base(id, node1Id, node2Id, material, crossSection, betaAngle) { }

    /// <summary>
    /// Constructs the element using node objects.
    /// </summary>
    public CompressionOnlyTrussElement(
        int id,
        FEMur.Nodes.Node node1,
        FEMur.Nodes.Node node2,
        FEMur.Materials.Material material,
        FEMur.CrossSections.CrossSection_Beam crossSection,
        double betaAngle = 0.0)
        : base(id, node1, node2, material, crossSection, betaAngle) { }

    /// <summary>
    /// Constructs the element using points.
    /// </summary>
    public CompressionOnlyTrussElement(
        int id,
        FEMur.Geometry.Point3 point1,
        FEMur.Geometry.Point3 point2,
        FEMur.Materials.Material material,
        FEMur.CrossSections.CrossSection_Beam crossSection,
        double betaAngle = 0.0)
        : base(id, point1, point2, material, crossSection, betaAngle) { }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    public CompressionOnlyTrussElement(CompressionOnlyTrussElement other)
        : base(other) { }

    /// <summary>
    /// Factory method for node IDs.
    /// </summary>
    public static CompressionOnlyTrussElement FromNodeIds(
        int node1Id,
        int node2Id,
        FEMur.Materials.Material material,
        FEMur.CrossSections.CrossSection_Beam crossSection,
        double betaAngle = 0.0,
        int id = -1)
    {
        // The id comes last here so callers can omit it. It is then passed on as -1.
        return new CompressionOnlyTrussElement(id, node1Id, node2Id, material, crossSection, betaAngle);
    }

    /// <summary>
    /// Factory method for Node objects.
    /// </summary>
    public static CompressionOnlyTrussElement FromNodes(
        FEMur.Nodes.Node node1,
        FEMur.Nodes.Node node2,
        FEMur.Materials.Material material,
        FEMur.CrossSections.CrossSection_Beam crossSection,
        double betaAngle = 0.0,
        int id = -1)
    {
        return new CompressionOnlyTrussElement(id, node1, node2, material, crossSection, betaAngle);
    }

    /// <summary>
    /// Factory method for Point3 objects.
    /// </summary>
    public static CompressionOnlyTrussElement FromPoints(
        FEMur.Geometry.Point3 point1,
        FEMur.Geometry.Point3 point2,
        FEMur.Materials.Material material,
        FEMur.CrossSections.CrossSection_Beam crossSection,
        double betaAngle = 0.0,
        int id = -1)
    {
        return new CompressionOnlyTrussElement(id, point1, point2, material, crossSection, betaAngle);
    }

    /// <summary>
    /// Building through the copy constructor keeps the copy's concrete type as
    /// CompressionOnlyTrussElement.
    /// </summary>
    internal override ElementBase DeepCopyCore() => new CompressionOnlyTrussElement(this);

    internal override bool UpdateStatus(double elongation)
    {
        // For example, an elongation of -0.002 gives active, while +0.001 or -1e-13 gives
        // inactive.
        var newState = elongation < -Tolerance;
        // The comparison must run before IsActive is overwritten; after the assignment it would
        // always report no change.
        var changed = newState != IsActive;
        IsActive = newState;
        return changed;
    }

    /// <summary>
    /// A null NodeIds prints as an empty list, and a null Material or CrossSection prints an empty
    /// name. β is shown with one decimal.
    /// </summary>
    public override string ToString()
        => $"ID:{IdLabel}," +
           $"CompressionOnlyTrussElement(NodeIds:[{string.Join(",", NodeIds ?? [])}], " +
           $"Material:{Material?.Name}, " +
           $"CrossSection:{CrossSection?.Name}, " +
           $"β:{BetaAngle:F1}°, " +
           $"Active:{IsActive})";
}
