/*
 * Builds a time function from sampled values, either on explicit sample times or on a fixed
 * interval, and reports its duration and peak. Inputs are read with defaults, and the Unit and
 * Normalize integers are range-checked. One of two factory methods on TimeFunction then does the
 * conversion, scaling and normalization, and argument errors it throws become component errors.
 * Explicit Times win over dt when both are present. The outputs are the wrapped function plus its
 * duration and peak absolute value.
 */
using System;
using System.Collections.Generic;
using FEMur.Loads;
using FEMurGH.Goo;
using FEMurGH.Params;
using Grasshopper.Kernel;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Create a <see cref="TimeFunction"/> from a waveform (dt + values), typically a ground acceleration record.
    /// Unit conversion (gal, m/s², g) and normalization happen here, so the solver handles only N-mm units.
    /// </summary>
    public class TimeFunctionComponent : GH_Component
    {
        public TimeFunctionComponent()
            : base("Time Function (FEMur)(WIP)", "TimeFunc(WIP)", "Create a time function (waveform) for time history analysis. Acceleration records are converted to mm/s² here, so the solver only sees N-mm units.(WIP)", "FEMur", "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("dt[s]", "dt", "Time interval of Values [s]. Ignored when Times is given", GH_ParamAccess.item);
            pManager.AddNumberParameter("Times[s]", "T", "Sample times [s], zero or positive and strictly increasing. When given, dt is ignored", GH_ParamAccess.list);
            pManager.AddNumberParameter("Values", "V", "Sample values. Acceleration records are converted by Unit; load waveforms are dimensionless factors", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Unit", "U", "Unit of Values as an integer: 0 = None (dimensionless), 1 = mm/s², 2 = gal (cm/s²), 3 = m/s², 4 = g", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Scale", "S", "Scale factor applied after the unit conversion. When Normalize is used, only its sign is kept and its magnitude is ignored", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Normalize", "N", "Normalization as an integer: 0 = None, 1 = peak acceleration equals Target [mm/s²], 2 = peak velocity equals Target [mm/s] (velocity by trapezoidal integration)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Target", "Tg", "Target peak for Normalize: mm/s² for peak acceleration, mm/s for peak velocity (e.g. 250 for 25 cm/s)", GH_ParamAccess.item);

            // dt, Times and Target may stay unconnected.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_TimeFunction(), "Function", "F", "FEMur time function", GH_ParamAccess.item);
            pManager.AddNumberParameter("Duration[s]", "D", "Last sample time [s]", GH_ParamAccess.item);
            pManager.AddNumberParameter("PeakValue", "Pk", "Peak absolute value after conversion (mm/s² for accelerations)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double dt = 0;
            // hasDt records whether dt was connected, because the zero default cannot tell an
            // absent interval from a given one. It drives both the remark and the missing-input
            // error below.
            bool hasDt = DA.GetData(0, ref dt);

            var times = new List<double>();
            // The result is ignored: an unconnected Times leaves the list empty, which selects the
            // fixed-interval path.
            DA.GetDataList(1, times);

            var values = new List<double>();
            // Missing or empty Values only raise a warning, and the component then sets no
            // outputs.
            if (!DA.GetDataList(2, values) || values.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Values are required.");
                return;
            }

            int unit = 0;
            DA.GetData(3, ref unit);

            double scale = 1.0;
            DA.GetData(4, ref scale);

            int normalize = 0;
            DA.GetData(5, ref normalize);

            double target = 0;
            // Target stays 0 when unconnected and is passed on as is, even when Normalize is 0.
            DA.GetData(6, ref target);

            // The range checks come before the casts below, so only 0 to 4 for Unit and 0 to 2 for
            // Normalize are ever cast to the enum types.
            if (unit < 0 || unit > 4)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unit must be 0 (None), 1 (mm/s²), 2 (gal), 3 (m/s²) or 4 (g).");
                return;
            }
            if (normalize < 0 || normalize > 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Normalize must be 0 (None), 1 (peak acceleration) or 2 (peak velocity).");
                return;
            }

            TimeFunction function;
            try
            {
                if (times.Count > 0)
                {
                    if (hasDt)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Times is given, so dt is ignored.");
                    }
                    // Example: Times {0, 0.01, 0.02} with three values takes this branch even if
                    // dt is also connected, and a remark is added.
                    function = TimeFunction.FromTimes(times, values, (TimeFunctionUnit)unit, scale, (TimeFunctionNormalization)normalize, target);
                }
                else
                {
                    if (!hasDt)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Either dt or Times is required.");
                        return;
                    }
                    function = TimeFunction.FromInterval(dt, values, (TimeFunctionUnit)unit, scale, (TimeFunctionNormalization)normalize, target);
                }
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException becomes an error message here; any other exception thrown
                // by the factories is not caught.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }

            // The comparison is exact, so any Scale other than 1.0, such as -1 or 2, triggers this
            // remark when a normalization mode is on.
            if (normalize != 0 && scale != 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "The magnitude of Scale is ignored because Normalize is used; only its sign is kept.");
            }

            DA.SetData(0, new GH_TimeFunction(function));
            // Duration and peak are read back from the built function rather than computed in this
            // component.
            DA.SetData(1, function.Duration);
            DA.SetData(2, function.PeakAbsValue);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.TimeFunction;

        public override Guid ComponentGuid => new("85112522-2C00-4E76-ADF3-BF7949D88E35");
    }
}
