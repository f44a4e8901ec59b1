/*
 * Wraps a FEMur load (point, element, gravity, floor, surface and time history loads, masses,
 * prescribed displacements, combinations, damping) so it can travel through Grasshopper
 * parameters and be stored with a definition. CastFrom and CastTo move the load into and out of
 * the wrapper, and Duplicate wraps a DeepCopy. Write and Read pass it through FemurGooSerializer
 * under the key FEMurLoad.
 */
using FEMur.Loads;
using FEMurGH.Serialization;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    /// <summary>
    /// Grasshopper type wrapper for Load.
    /// Allows FEMur loads to be used in Grasshopper params.
    /// </summary>
    public class GH_Load : GH_Goo<Load>
    {
        public GH_Load()
        {
        }

        public GH_Load(Load value)
        {
            Value = value;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur Load";

        public override string TypeDescription => "A load, mass, prescribed displacement, combination or time history excitation";

        public override IGH_Goo Duplicate()
        {
            // An empty wrapper duplicates to another empty one, so the copy is only made when
            // there is a value.
            if (Value == null)
                return new GH_Load();

            return new GH_Load(Value.DeepCopy());
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null Load";
            return Value.ToString();
        }

        /// <summary>
        /// Takes a bare Load of any kind, or another wrapper's value, as it is without a copy, so
        /// both then refer to the same object.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is Load value)
            {
                Value = value;
                return true;
            }

            if (source is GH_Load gh)
            {
                Value = gh.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the wrapped object to every target type it can be assigned to (Load, its own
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

            if (typeof(Q).IsAssignableFrom(typeof(GH_Load)))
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
        /// An empty wrapper writes no chunk; Read always assigns whatever ReadLoad returns for the
        /// key FEMurLoad, and both must use the same key for saved files to load.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                FemurGooSerializer.WriteLoad(writer, "FEMurLoad", Value);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = FemurGooSerializer.ReadLoad(reader, "FEMurLoad");
            return base.Read(reader);
        }
    }
}
