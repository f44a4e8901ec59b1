/*
 * Wraps a rigid diaphragm setting for Grasshopper parameters, built like the model-settings
 * wrapper. Duplicate calls the setting's own Duplicate, and the casts only hand over the setting
 * or this wrapper.
 */
using FEMurGH.Common.Settings;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    public class GH_RigidDiaphragm : GH_Goo<RigidDiaphragmSetting>
    {
        public GH_RigidDiaphragm() { }

        public GH_RigidDiaphragm(RigidDiaphragmSetting setting)
        {
            Value = setting;
        }

        /// <summary>
        /// A wrapper counts as valid only when it holds a setting and that setting has a surface; a
        /// setting with a null Surface still casts and duplicates, but it reports as invalid.
        /// </summary>
        public override bool IsValid => Value != null && Value.Surface != null;

        public override string TypeName => "FEMur Rigid Diaphragm";

        public override string TypeDescription => "Rigid diaphragm defined by a horizontal surface and node tolerance";

        public override IGH_Goo Duplicate()
        {
            if (Value == null)
                return new GH_RigidDiaphragm();

            return new GH_RigidDiaphragm(Value.Duplicate());
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null Rigid Diaphragm";

            return Value.ToString();
        }

        /// <summary>
        /// The incoming setting is taken as it is, not duplicated, so later changes to that object
        /// show through this wrapper.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
                return false;

            if (source is RigidDiaphragmSetting setting)
            {
                Value = setting;
                return true;
            }

            if (source is GH_RigidDiaphragm gh)
            {
                Value = gh.Value;
                return true;
            }

            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (Value == null)
                return false;

            // Only the setting, broader types such as object, and this wrapper type are produced;
            // an empty wrapper or any other target returns false.
            if (typeof(Q).IsAssignableFrom(typeof(RigidDiaphragmSetting)))
            {
                target = (Q)(object)Value;
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_RigidDiaphragm)))
            {
                target = (Q)(object)this;
                return true;
            }

            return false;
        }
    }
}
