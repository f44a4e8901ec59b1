/*
 * Wraps a FEMur time function, a load waveform for time history analysis, so it can flow between
 * Grasshopper components. It is saved with a definition through FemurGooSerializer under the key
 * FEMurTimeFunction. Unlike the other wrappers, Duplicate makes no copy of the waveform.
 */
using FEMur.Loads;
using FEMurGH.Serialization;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Goo
{
    /// <summary>
    /// Grasshopper type wrapper for TimeFunction.
    /// Allows FEMur TimeFunctions (p(t) waveforms) to be used in Grasshopper params.
    /// </summary>
    public class GH_TimeFunction : GH_Goo<TimeFunction>
    {
        public GH_TimeFunction() { }

        public GH_TimeFunction(TimeFunction function)
        {
            Value = function;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "FEMur TimeFunction";

        public override string TypeDescription => "A time function (waveform) for time history analysis";

        public override IGH_Goo Duplicate()
        {
            // The new wrapper gets the same TimeFunction object, so both wrappers share one
            // waveform; a null value gives another empty wrapper.
            return new GH_TimeFunction(Value);
        }

        public override string ToString()
        {
            if (Value == null)
                return "Null TimeFunction";

            // Numbers use the G4 format, which keeps four significant digits, so a duration of
            // 12.3456 s prints as 12.35 s.
            return $"TimeFunction ({Value.Times.Count} points, {Value.Duration:G4} s, peak {Value.PeakAbsValue:G4})";
        }

        /// <summary>
        /// There is no explicit null check, but null fails both type tests and so returns false.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is TimeFunction tf)
            {
                Value = tf;
                return true;
            }

            if (source is GH_TimeFunction gh)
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

            if (typeof(Q).IsAssignableFrom(typeof(TimeFunction)))
            {
                target = (Q)(object)Value;
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_TimeFunction)))
            {
                target = (Q)(object)this;
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty wrapper writes no waveform; Read always assigns whatever ReadTimeFunction
        /// returns for the key.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                FemurGooSerializer.WriteTimeFunction(writer, "FEMurTimeFunction", Value);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = FemurGooSerializer.ReadTimeFunction(reader, "FEMurTimeFunction");
            return base.Read(reader);
        }
    }
}
