/*
 * Root of every finite element. It holds what all elements share: the id (negative until the
 * model assigns one), the node ids or, before assembly, the corner points, the material and
 * cross-section, and the geometry derived from the nodes (length and the local axes ex, ey, ez,
 * unit vectors in global coordinates). The local axes are stored once and read under two names:
 * the internal ...Array properties that the element code writes, and the public read-only
 * LocalAxisX/Y/Z views. The stiffness, transformation, local-axis and copy hooks are internal
 * abstract, so each element type implements them as internal overrides.
 */
using System.Collections.Generic;
using FEMur.CrossSections;
using FEMur.Geometry;
using FEMur.Materials;
using FEMur.Nodes;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements;

/// <summary>
///     Abstract base class of all finite elements.
/// </summary>
public abstract class ElementBase
{
    /// <summary>
    ///     Construct an empty element with an unassigned id.
    /// </summary>
    protected ElementBase()
    {
    }

    /// <summary>
    ///     Copy constructor. Copies the id, the node-id and point lists, and the derived geometry (length and local
    ///     axes); material and cross-section are shared by reference, as elements share them in a model.
    /// </summary>
    protected ElementBase(ElementBase other)
    {
        Id = other.Id;
        NodeIds = other.NodeIds == null ? null : new List<int>(other.NodeIds);
        Points = other.Points == null ? null : new List<Point3>(other.Points);
        Material = other.Material;
        CrossSection = other.CrossSection;
        Length = other.Length;
        LocalAxisXArray = (double[]?)other.LocalAxisXArray?.Clone();
        LocalAxisYArray = (double[]?)other.LocalAxisYArray?.Clone();
        LocalAxisZArray = (double[]?)other.LocalAxisZArray?.Clone();
    }

    /// <summary>
    ///     Element id. A negative id means that the model has not assigned one yet.
    /// </summary>
    public int Id { get; set; } = -1;

    /// <summary>
    ///     The id as shown by <c>ToString</c>: the number, or "-" while it is unassigned.
    /// </summary>
    protected string IdLabel => Id >= 0 ? Id.ToString() : "-";

    /// <summary>
    ///     Ids of the element's nodes, in element order; null until the element is tied to nodes.
    /// </summary>
    public List<int>? NodeIds { get; set; }

    /// <summary>
    ///     Corner points of an element defined by geometry (mm); used while <see cref="NodeIds" /> is not set.
    /// </summary>
    public List<Point3>? Points { get; set; }

    /// <summary>Material of the element.</summary>
    public Material? Material { get; set; }

    /// <summary>Cross-section of the element (a beam section for line elements, a shell section for shells).</summary>
    public CrossSection? CrossSection { get; set; }

    /// <summary>
    ///     Element length in mm as computed from the nodes; 0 while not yet computed.
    /// </summary>
    public double Length { get; internal set; }

    /// <summary>Local x axis (unit vector, global coordinates); null until computed.</summary>
    internal double[]? LocalAxisXArray { get; set; }

    /// <summary>Local y axis (unit vector, global coordinates); null until computed.</summary>
    internal double[]? LocalAxisYArray { get; set; }

    /// <summary>Local z axis (unit vector, global coordinates); null until computed.</summary>
    internal double[]? LocalAxisZArray { get; set; }

    /// <summary>
    ///     Read-only views of the local axes; null while the axes are not computed.
    /// </summary>
    public IReadOnlyList<double>? LocalAxisX => LocalAxisXArray;

    /// <inheritdoc cref="LocalAxisX" />
    public IReadOnlyList<double>? LocalAxisY => LocalAxisYArray;

    /// <inheritdoc cref="LocalAxisX" />
    public IReadOnlyList<double>? LocalAxisZ => LocalAxisZArray;

    /// <summary>
    ///     Gets the local axes ex, ey, ez (the rows of R in v_local = R·v_global). Returns false, with null axes, while they
    ///     have not been computed.
    /// </summary>
    public bool TryGetLocalCoordinateSystem(out double[] ex, out double[] ey, out double[] ez)
    {
        ex = LocalAxisXArray;
        ey = LocalAxisYArray;
        ez = LocalAxisZArray;
        return ex != null && ey != null && ez != null;
    }

    /// <summary>Returns an independent copy of the same runtime type.</summary>
    public ElementBase DeepCopy() => DeepCopyCore();

    /// <summary>Implemented by each element type to return a copy of itself.</summary>
    internal abstract ElementBase DeepCopyCore();

    /// <summary>
    ///     Which of the six node DOFs (UX, UY, UZ, RX, RY, RZ = 0..5) the element couples.
    /// </summary>
    internal abstract IReadOnlyList<int> GetActiveNodeDofIndices();

    /// <summary>
    ///     Computes and stores the local axes (and the geometry derived with them, such as <see cref="Length" />) from the
    ///     nodes.
    /// </summary>
    internal abstract void CalcLocalAxis(List<Node> nodes);

    /// <summary>Element stiffness matrix in local coordinates.</summary>
    internal abstract Matrix<double> CalcLocalStiffness(List<Node> nodes);

    /// <summary>
    ///     Transformation matrix T whose 3×3 blocks hold the local axes as columns, so that u_local = Tᵀ·u_global and
    ///     K_global = T·K_local·Tᵀ.
    /// </summary>
    internal abstract Matrix<double> CalcTransformationMatrix(List<Node> nodes);
}
