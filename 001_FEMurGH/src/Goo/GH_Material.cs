/*
 * Wraps a FEMur material so it can travel through Grasshopper parameters and be stored with a
 * definition. CastFrom and CastTo move the material into and out of the wrapper; Duplicate shares
 * it. Write and Read pass it through FemurGooSerializer under the key FEMurMaterial.
 */
using FEMur.Materials;
using FEMurGH.Serialization;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    /// <summary>
    /// Grasshopper type wrapper for Material.
    /// Allows FEMur materials to be used in Grasshopper params.
    /// </summary>
    public class GH_Material : GH_Goo<Material>
    {
        public GH_Material()
        {
        }

        public GH_Material(Material value)
        {
            Value = value;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur Material";

        public override string TypeDescription => "A material definition for structural elements";

        public override IGH_Goo Duplicate()
        {
            // A material cannot be changed once made, so the new wrapper
            // shares it; a null value gives another empty wrapper.
            return new GH_Material(Value);
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null Material";
            return $"{Value.Family} {Value.Name} (E={Value.E}, G={Value.G}, ν={Value.Nu}, ρ={Value.Density})";
        }

        /// <summary>
        /// Takes a bare Material of any kind, or another wrapper's value, as it is without a copy, so
        /// both then refer to the same object.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is Material value)
            {
                Value = value;
                return true;
            }

            if (source is GH_Material gh)
            {
                Value = gh.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the wrapped object to every target type it can be assigned to (Material, its own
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

            if (typeof(Q).IsAssignableFrom(typeof(GH_Material)))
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
        /// An empty wrapper writes no chunk; Read always assigns whatever ReadMaterial returns for the
        /// key FEMurMaterial, and both must use the same key for saved files to load.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                FemurGooSerializer.WriteMaterial(writer, "FEMurMaterial", Value);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = FemurGooSerializer.ReadMaterial(reader, "FEMurMaterial");
            return base.Read(reader);
        }
    }
}
