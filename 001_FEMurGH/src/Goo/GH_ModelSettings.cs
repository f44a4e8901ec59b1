/*
 * Wraps the model settings so they can pass between Grasshopper components. Duplicate calls the
 * settings' own Duplicate method, and the casts only move the settings object or this wrapper into
 * and out of parameters.
 */
using FEMurGH.Common.Settings;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    public class GH_ModelSettings : GH_Goo<ModelSettings>
    {
        public GH_ModelSettings() { }

        public GH_ModelSettings(ModelSettings settings)
        {
            Value = settings;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur Model Settings";

        public override string TypeDescription => "Detailed settings for AssembleModel (node tolerance, display)";

        public override IGH_Goo Duplicate()
        {
            if (Value == null)
                return new GH_ModelSettings();

            return new GH_ModelSettings(Value.Duplicate());
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null Model Settings";

            return Value.ToString();
        }

        /// <summary>
        /// Takes a ModelSettings, or another wrapper's value, as it is, so the wrapper and its
        /// source then hold the same settings object.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
                return false;

            if (source is ModelSettings settings)
            {
                Value = settings;
                return true;
            }

            if (source is GH_ModelSettings gh)
            {
                Value = gh.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only ModelSettings, broader types such as object, and this wrapper type are produced;
        /// any other target, text included, returns false, and so does an empty wrapper.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (Value == null)
                return false;

            if (typeof(Q).IsAssignableFrom(typeof(ModelSettings)))
            {
                target = (Q)(object)Value;
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_ModelSettings)))
            {
                target = (Q)(object)this;
                return true;
            }

            return false;
        }
    }
}
