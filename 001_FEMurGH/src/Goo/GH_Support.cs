/*
 * Wraps a FEMur support (a nodal support or a surface spring) so it can travel through
 * Grasshopper parameters and be stored with a definition. CastFrom and CastTo move the support
 * into and out of the wrapper, and Duplicate wraps a deep copy. Write and Read pass it through
 * FemurGooSerializer's kind-tagged support methods under the key FEMurSupport.
 */
using FEMur.Supports;
using FEMurGH.Serialization;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    /// <summary>
    /// Grasshopper type wrapper for SupportBase.
    /// Allows FEMur supports to be used in Grasshopper params.
    /// </summary>
    public class GH_Support : GH_Goo<SupportBase>
    {
        public GH_Support()
        {
        }

        public GH_Support(SupportBase value)
        {
            Value = value;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur Support";

        public override string TypeDescription => "A support condition (nodal support or surface spring)";

        public override IGH_Goo Duplicate()
        {
            // An empty wrapper duplicates to another empty one, so the copy is only made when
            // there is a value.
            if (Value == null)
                return new GH_Support();

            return new GH_Support(Value.DeepCopyCore());
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null SupportBase";
            return Value.ToString();
        }

        /// <summary>
        /// Takes a bare SupportBase of any kind, or another wrapper's value, as it is without a copy, so
        /// both then refer to the same object.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is SupportBase value)
            {
                Value = value;
                return true;
            }

            if (source is GH_Support gh)
            {
                Value = gh.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the wrapped object to every target type it can be assigned to (SupportBase, its own
        /// kind, object), else a GH_String of ToString, else this wrapper.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (Value == null)
                return false;

            if (typeof(Q).IsAssignableFrom(Value.GetType()))
            {
                target = (Q)(object)Value;
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_String)))
            {
                target = (Q)(object)new GH_String(ToString());
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Support)))
            {
                target = (Q)(object)this;
                return true;
            }

            return false;
        }

        public override object ScriptVariable()
        {
            return Value;
        }

        /// <summary>
        /// An empty wrapper writes no chunk; Read always assigns whatever ReadSupportBase returns for the
        /// key FEMurSupport, and both must use the same key for saved files to load.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                FemurGooSerializer.WriteSupportBase(writer, "FEMurSupport", Value);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = FemurGooSerializer.ReadSupportBase(reader, "FEMurSupport");
            return base.Read(reader);
        }
    }
}
