/*
 * Wraps a FEMur cross-section so it can travel through Grasshopper parameters and be stored with a
 * definition. CastFrom and CastTo move the wrapped object into and out of the wrapper. Duplicate
 * gives back a wrapper around a DeepCopy of it. Write and Read pass it through FemurGooSerializer
 * under the key FEMurCrossSection, and both must use the same key for saved files to load.
 */
using FEMur.CrossSections;
using FEMurGH.Serialization;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    /// <summary>
    /// Grasshopper type wrapper for CrossSection
    /// Allows FEMur CrossSections to be used in Grasshopper params
    /// </summary>
    public class GH_CrossSection : GH_Goo<CrossSection>
    {
        public GH_CrossSection()
        {
        }

        public GH_CrossSection(CrossSection crossSection)
        {
            Value = crossSection;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur CrossSection";

        public override string TypeDescription => "A cross-section definition for structural elements";

        public override IGH_Goo Duplicate()
        {
            // An empty wrapper duplicates to another empty one, so DeepCopy is only called when
            // there is a value.
            if (Value == null)
                return new GH_CrossSection();
            
            return new GH_CrossSection(Value.DeepCopy());
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null CrossSection";
            return Value.ToString();
        }

        /// <summary>
        /// Takes a bare CrossSection, or another wrapper's object, as it is and without DeepCopy,
        /// so both then refer to the same cross-section.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
                return false;

            if (source is CrossSection crossSection)
            {
                Value = crossSection;
                return true;
            }
            
            if (source is GH_CrossSection gh)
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

            // This first branch catches CrossSection itself and any broader type such as object,
            // so most requests end here.
            if (typeof(Q).IsAssignableFrom(typeof(CrossSection)))
            {
                target = (Q)(object)Value;
                return true;
            }
            
            // When the target accepts CrossSection_Beam, the cast succeeds only if the value
            // really is one; otherwise it returns false at once and the later branches are never
            // tried.
            if (typeof(Q).IsAssignableFrom(typeof(CrossSection_Beam)))
            {
                if (Value is CrossSection_Beam cs)
                {
                    target = (Q)(object)cs;
                    return true;
                }
                return false;
            }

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

            if (typeof(Q).IsAssignableFrom(typeof(GH_CrossSection)))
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
        /// An empty wrapper writes no cross-section chunk, but Read always assigns whatever
        /// ReadCrossSection returns for the key.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                FemurGooSerializer.WriteCrossSection(writer, "FEMurCrossSection", Value);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = FemurGooSerializer.ReadCrossSection(reader, "FEMurCrossSection");
            return base.Read(reader);
        }
    }
}
