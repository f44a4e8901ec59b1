/*
 * Stand-in for the host (Grasshopper): goo, the wrappers in which data travels between parameters.
 * GH_Goo<T> keeps the value; by default it casts to any type its value is an instance of and casts from
 * nothing. Goo writes nothing of its own to an archive.
 */
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Types
{
    /// <summary>A value travelling through parameters.</summary>
    public interface IGH_Goo
    {
        /// <summary>Name of the data type.</summary>
        string TypeName { get; }
        /// <summary>A copy of the goo.</summary>
        IGH_Goo Duplicate();
        /// <summary>Takes its value from <paramref name="source"/>; false when it cannot.</summary>
        bool CastFrom(object source);
        /// <summary>Gives its value as a <typeparamref name="Q"/>; false when it cannot.</summary>
        bool CastTo<Q>(ref Q target);
        /// <summary>The value as scripts see it.</summary>
        object ScriptVariable();
    }

    /// <summary>Goo holding a value of type <typeparamref name="T"/>.</summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        /// <summary>The value.</summary>
        protected T m_value;

        /// <summary>Goo with the default value.</summary>
        protected GH_Goo() { }

        /// <summary>Goo holding <paramref name="internal_data"/>.</summary>
        protected GH_Goo(T internal_data) { m_value = internal_data; }

        /// <summary>The value.</summary>
        public virtual T Value
        {
            get => m_value;
            set => m_value = value;
        }

        /// <summary>True when the value is usable.</summary>
        public virtual bool IsValid => true;
        public abstract string TypeName { get; }
        /// <summary>Description of the data type.</summary>
        public virtual string TypeDescription => TypeName;
        public abstract IGH_Goo Duplicate();
        /// <summary>Text form of the value.</summary>
        public abstract override string ToString();

        public virtual bool CastFrom(object source) => false;

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q q)
            {
                target = q;
                return true;
            }
            return false;
        }

        public virtual object ScriptVariable() => Value;

        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;
    }
}
