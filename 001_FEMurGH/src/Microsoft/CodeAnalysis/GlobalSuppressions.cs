/*
 * Declares two internal attribute types: an empty marker attribute, and a module-only attribute
 * (at most once per module, not inherited) that keeps the integer passed to its constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
        public EmbeddedAttribute()
            : base()
        {
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, Inherited = false, AllowMultiple = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Readonly, so only the constructor sets it.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            Version = version;
        }
    }
}
