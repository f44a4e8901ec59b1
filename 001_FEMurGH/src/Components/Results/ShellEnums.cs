/*
 * Choices of the shell result components: which stress resultant or stress ShellForces and
 * ShellForceView evaluate, where through the thickness a stress is taken, and how ShellForceView
 * spreads values over a shell (per element, per node, or averaged at shared nodes). The views save
 * ShellForceType and ShellDisplayMode as ints, so the member order must not change.
 */
namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Shell result quantity. Resultants: forces per width N/mm (Nx, Ny, Nxy, Qx, Qy and the
    /// principal N1, N2) and moments per width N·mm/mm (Mx, My, Mxy, M1, M2). Stresses in N/mm²
    /// (SigmaX ... TauMax vary through the thickness; VonMisesTop/Bottom are taken at the faces).
    /// </summary>
    public enum ShellForceType
    {
        /// <summary>Nothing selected.</summary>
        None,
        Nx,
        Ny,
        Nxy,
        Mx,
        My,
        Mxy,
        Qx,
        Qy,
        N1,
        N2,
        M1,
        M2,
        SigmaX,
        SigmaY,
        TauXY,
        Sigma1,
        Sigma2,
        SigmaVonMises,
        SigmaMean,
        TauMax,
        VonMisesTop,
        VonMisesBottom
    }

    /// <summary>
    /// How ShellForceView assigns values to a shell's corners.
    /// </summary>
    public enum ShellDisplayMode
    {
        /// <summary>The element's centre value at every corner.</summary>
        Element,
        /// <summary>The element's own value at each of its corner nodes.</summary>
        Nodal,
        /// <summary>Values averaged over the elements that share a node.</summary>
        NodalSmoothed
    }

    /// <summary>
    /// Where through the shell thickness a stress is evaluated.
    /// </summary>
    public enum ShellThicknessPosition
    {
        /// <summary>Top face (+t/2 along the local z axis).</summary>
        Top,
        /// <summary>Bottom face (-t/2).</summary>
        Bottom,
        /// <summary>The governing face: the larger magnitude (the algebraic max for Sigma1, min for Sigma2).</summary>
        Governing
    }
}
