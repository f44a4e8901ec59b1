/*
 * Names the kind of model element that ElementReferenceParser accepts for an input: beams only,
 * shells only, or any line element (beam or truss).
 */
namespace FEMurGH.Common.Utils
{
    /// <summary>
    /// Which elements an element reference may resolve to.
    /// </summary>
    public enum ElementReferenceKind
    {
        /// <summary>Beam elements only.</summary>
        Beam,
        /// <summary>Shell elements only.</summary>
        Shell,
        /// <summary>Any line element: beams and trusses.</summary>
        Line
    }
}
