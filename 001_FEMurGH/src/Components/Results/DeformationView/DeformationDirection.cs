/*
 * The displacement components a deformed-shape preview shows. DeformedShapeBuilder keeps only the
 * named global components of each nodal translation; the viewers save the choice as an int, so
 * the member order must not change. The namespace is the folder of the deformation view.
 */
namespace FEMurGH.Components.Results.DeformationView
{
    /// <summary>
    /// Direction filter for deformed shapes: which global translation components are kept.
    /// </summary>
    public enum DeformationDirection
    {
        /// <summary>X only.</summary>
        Dx,
        /// <summary>Y only.</summary>
        Dy,
        /// <summary>Z only.</summary>
        Dz,
        /// <summary>X and Y.</summary>
        Dxy,
        /// <summary>Y and Z.</summary>
        Dyz,
        /// <summary>Z and X.</summary>
        Dzx,
        /// <summary>All three components.</summary>
        Dxyz
    }
}
