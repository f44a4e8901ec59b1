/*
 * Stand-in for the host (Grasshopper): the plug-in imports Grasshopper.Kernel.Display but uses none of its
 * types; this internal type only makes the namespace exist.
 */
namespace Grasshopper.Kernel.Display
{
    internal static class DisplayNamespace { }
}
