/*
 * Wraps a FEMur model (nodes, elements, supports, loads, joints and the results an analysis
 * attached) so it can travel through Grasshopper parameters and be stored with a definition.
 * CastFrom and CastTo move the model into and out of the wrapper; Duplicate shares it. Write and
 * Read pass it through FemurGooSerializer under the key FEMurModel, which stores the model's input
 * but not its results.
 */
using FEMur.Models;
using FEMurGH.Serialization;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    /// <summary>
    /// Grasshopper type wrapper for Model.
    /// Allows FEMur models to be used in Grasshopper params.
    /// </summary>
    public class GH_Model : GH_Goo<Model>
    {
        public GH_Model()
        {
        }

        public GH_Model(Model value)
        {
            Value = value;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur Model";

        public override string TypeDescription => "A finite element analysis model";

        public override IGH_Goo Duplicate()
        {
            // A model is not changed once made (the analyses return new models), so the new wrapper
            // shares it; a null value gives another empty wrapper.
            return new GH_Model(Value);
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null Model";
            return $"FEMur Model ({Value.Nodes.Count} nodes, {Value.Elements.Count} elements, {Value.Loads.Count} loads)";
        }

        /// <summary>
        /// Takes a bare Model of any kind, or another wrapper's value, as it is without a copy, so
        /// both then refer to the same object.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is Model value)
            {
                Value = value;
                return true;
            }

            if (source is GH_Model gh)
            {
                Value = gh.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the wrapped object to every target type it can be assigned to (Model, its own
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

            if (typeof(Q).IsAssignableFrom(typeof(GH_Model)))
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
        /// An empty wrapper writes no chunk; Read always assigns whatever ReadModel returns for the
        /// key FEMurModel, and both must use the same key for saved files to load.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                FemurGooSerializer.WriteModel(writer, "FEMurModel", Value);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = FemurGooSerializer.ReadModel(reader, "FEMurModel");
            return base.Read(reader);
        }
    }
}
