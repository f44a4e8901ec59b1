/*
 * Wraps a FEMur element (beam, truss, tension- or compression-only truss, shell) so it can travel
 * through Grasshopper parameters and be stored with a definition. CastFrom and CastTo move the
 * element into and out of the wrapper, and Duplicate wraps a DeepCopy. Write and Read pass it
 * through FemurGooSerializer under the key FEMurElement.
 */
using FEMur.Elements;
using FEMurGH.Serialization;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    /// <summary>
    /// Grasshopper type wrapper for ElementBase.
    /// Allows FEMur elements to be used in Grasshopper params.
    /// </summary>
    public class GH_Element : GH_Goo<ElementBase>
    {
        public GH_Element()
        {
        }

        public GH_Element(ElementBase value)
        {
            Value = value;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur Element";

        public override string TypeDescription => "A finite element (beam, truss or shell)";

        public override IGH_Goo Duplicate()
        {
            // An empty wrapper duplicates to another empty one, so the copy is only made when
            // there is a value.
            if (Value == null)
                return new GH_Element();

            return new GH_Element(Value.DeepCopy());
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null ElementBase";
            return Value.ToString();
        }

        /// <summary>
        /// Takes a bare ElementBase of any kind, or another wrapper's value, as it is without a copy, so
        /// both then refer to the same object.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is ElementBase value)
            {
                Value = value;
                return true;
            }

            if (source is GH_Element gh)
            {
                Value = gh.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the wrapped object to every target type it can be assigned to (ElementBase, its own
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

            if (typeof(Q).IsAssignableFrom(typeof(GH_Element)))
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
        /// An empty wrapper writes no chunk; Read always assigns whatever ReadElement returns for the
        /// key FEMurElement, and both must use the same key for saved files to load.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                FemurGooSerializer.WriteElement(writer, "FEMurElement", Value);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = FemurGooSerializer.ReadElement(reader, "FEMurElement");
            return base.Read(reader);
        }
    }
}
