/*
 * Abstract root for non-element model attachments, offering a memberwise shallow copy and a deep
 * copy that each subclass supplies.
 */
namespace FEMur.Supports
{
    /// <summary>
    /// Base class for boundary conditions, loads, and other non-element model attachments.
    /// </summary>
    public abstract class SupportBase
    {
        internal abstract SupportBase DeepCopyCore();

        private protected SupportBase()
        {
        }

        internal SupportBase ShallowCopyCore()
        {
            return (SupportBase)MemberwiseClone();
        }
    }
}
