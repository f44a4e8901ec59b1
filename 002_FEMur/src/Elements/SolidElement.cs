namespace FEMur.Elements;

internal sealed class SolidElement
{
    // Placeholder for 3D solid elements.
    // No members declared yet.
}
