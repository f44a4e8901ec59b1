/*
 * Wraps a FEMur joint for Grasshopper parameters and saved definitions, in the same way as the
 * cross-section wrapper. CastFrom and CastTo move the joint into and out of the wrapper, and
 * Duplicate wraps a DeepCopy. Write and Read go through FemurGooSerializer under the key
 * FEMurJoint.
 */
using FEMur.Joints;
using FEMurGH.Serialization;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    /// <summary>
    /// Grasshopper type wrapper for Joint
    /// Allows FEMur Joints to be used in Grasshopper params
    /// </summary>
    public class GH_Joint : GH_Goo<Joint>
    {
        public GH_Joint()
        {
        }

        public GH_Joint(Joint joint)
        {
            Value = joint;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur Joint";

        public override string TypeDescription => "A joint (connection) condition for structural elements";

        public override IGH_Goo Duplicate()
        {
            if (Value == null)
                return new GH_Joint();
            
            return new GH_Joint(Value.DeepCopy());
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null Joint";
            return Value.ToString();
        }

        /// <summary>
        /// A Joint, or another wrapper's value, is taken as it is without DeepCopy, so both then
        /// share one joint object.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
                return false;

            if (source is Joint joint)
            {
                Value = joint;
                return true;
            }
            
            if (source is GH_Joint gh)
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

            // The text branch is tried first, so a request for object, or for any type GH_String
            // can be assigned to, gets a GH_String of ToString rather than the joint; only targets
            // that accept neither GH_String nor GH_Joint reach the Joint branch.
            if (typeof(Q).IsAssignableFrom(typeof(GH_String)))
            {
                target = (Q)(object)new GH_String(ToString());
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Joint)))
            {
                target = (Q)(object)this;
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(Joint)))
            {
                target = (Q)(object)Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty wrapper writes no joint chunk; Read still assigns whatever ReadJoint returns
        /// for the key.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                FemurGooSerializer.WriteJoint(writer, "FEMurJoint", Value);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = FemurGooSerializer.ReadJoint(reader, "FEMurJoint");
            return base.Read(reader);
        }
    }
}
