/*
 * The element kind the TrussElement component makes, picked with its canvas radio buttons and
 * saved as an int under the key TrussMode, so the member order must not change.
 */
namespace FEMurGH.Components.Elements;

/// <summary>
/// Kind of truss element the TrussElement component creates.
/// </summary>
public enum TrussMode
{
    /// <summary>A plain truss, carrying tension and compression.</summary>
    Normal,
    /// <summary>A truss that carries tension only.</summary>
    TensionOnly,
    /// <summary>A truss that carries compression only.</summary>
    CompressionOnly
}
