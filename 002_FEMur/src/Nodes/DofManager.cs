/*
 * Declares an empty internal class with no members.
 */
namespace FEMur.Nodes
{
    internal class DofManager
    {
    }
}
