/*
 * Runs a linear time-history solve in the background and returns the model with per-load-case
 * results attached. ReadInput gathers the model, optional time step and duration, Newmark scheme,
 * output interval, method and mode count. It checks the two integer codes and packs everything
 * into a SolveInput. Compute maps the codes onto solver enums, runs TimeHistorySolver with the
 * progress reporter and cancellation token, and collects the solved load-case names. WriteOutput
 * raises messages and writes the three outputs. Failures other than cancellation come back inside
 * SolveOutput.Error, so partial warnings are kept.
 */
using FEMur.Loads;
using FEMur.Models;
using FEMur.Results;
using FEMur.Solver;
using FEMurGH.Common;
using FEMurGH.Params;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FEMurGH.Properties;

namespace FEMurGH.Components.Solver
{
    /// <summary>
    /// Grasshopper component that performs linear time history analysis.
    /// </summary>
    public class RunTimeHistory : FEMurAsyncComponent<RunTimeHistory.SolveInput, RunTimeHistory.SolveOutput>
    {
        public RunTimeHistory()
          : base("Run Time History (FEMur)(WIP)", "Run Time History(WIP)",
              "Solve linear time history analysis by direct integration or modal superposition (Newmark-beta method). Each time history load case is solved independently.(WIP)",
              "FEMur", "2.Solver")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "FEMur Model to solve", GH_ParamAccess.item);
            pManager.AddNumberParameter("dt[s]", "dt", "Integration time step [s]. Leave empty to use the smallest sample interval of the waveforms", GH_ParamAccess.item);
            pManager.AddNumberParameter("Duration[s]", "D", "Analysis duration [s]. Leave empty to use the longest waveform. After the waveform ends the structure vibrates freely", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Scheme", "Sc", "Newmark scheme as an integer: 0 = AverageAcceleration (unconditionally stable), 1 = LinearAcceleration (conditionally stable)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("OutputInterval", "OI", "Store results every N steps (1 = all steps). Larger values reduce memory. The final step is stored only when it falls on a multiple of N", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Method", "Me", "Solution method as an integer: 0 = Direct integration, 1 = Modal superposition (uses the lowest NumModes modes; modal damping ratios are available)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("NumModes", "N", "Number of modes for modal superposition (Method = 1)", GH_ParamAccess.item, 10);
            pManager.AddBooleanParameter("Run", "Run", "Execute solver", GH_ParamAccess.item, false);

            // dt and Duration are optional.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with time history results", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCases", "LC", "Time history load cases that were solved", GH_ParamAccess.list);
            pManager.AddTextParameter("Warnings", "W", "Solver warnings", GH_ParamAccess.list);
        }

        protected override SolveInput ReadInput(IGH_DataAccess DA)
        {
            FEMur.Models.Model model = null;

            if (!DA.GetData(0, ref model))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model is required");
                return null;
            }

            double dt = 0.0;
            // GetData returns false when an optional input is left empty, and this flag, not the
            // value of dt, decides whether TimeStep becomes null; Duration on the next line
            // follows the same rule.
            bool hasDt = DA.GetData(1, ref dt);
            double duration = 0.0;
            bool hasDuration = DA.GetData(2, ref duration);

            int scheme = 0;
            DA.GetData(3, ref scheme);
            int outputInterval = 1;
            // OutputInterval and NumModes are passed on as given; only Scheme and Method are
            // range-checked here.
            DA.GetData(4, ref outputInterval);
            int method = 0;
            DA.GetData(5, ref method);
            int numModes = 10;
            DA.GetData(6, ref numModes);

            bool run = false;
            DA.GetData(7, ref run);

            // With Run false, the model passes through unchanged with empty LoadCases and
            // Warnings, and null is returned so no SolveInput exists.
            if (!run)
            {
                DA.SetData(0, model);
                DA.SetDataList(1, new List<string>());
                DA.SetDataList(2, new List<string>());
                return null;
            }

            // Validate enumeration-valued inputs here so that the error is reported by the component.
            if (scheme < 0 || scheme > 1)
            {
                // Compute casts Scheme and Method straight to enums, so only the codes 0 and 1
                // accepted here ever reach those casts.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Scheme must be 0 (AverageAcceleration) or 1 (LinearAcceleration).");
                return null;
            }
            if (method < 0 || method > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Method must be 0 (Direct) or 1 (Modal).");
                return null;
            }

            return new SolveInput
            {
                Model = model,
                TimeStep = hasDt ? (double?)dt : null,
                Duration = hasDuration ? (double?)duration : null,
                Scheme = scheme,
                OutputInterval = outputInterval,
                Method = method,
                NumModes = numModes,
            };
        }

        protected override SolveOutput Compute(SolveInput input, IProgress<double> progress, CancellationToken token)
        {
            // The enum casts rely on ReadInput having limited both codes to 0 or 1; for example,
            // Method 1 becomes the TimeHistoryMethod member whose underlying value is 1.
            TimeHistorySolver solver = new TimeHistorySolver
            {
                TimeStep = input.TimeStep,
                Duration = input.Duration,
                Scheme = (NewmarkScheme)input.Scheme,
                OutputInterval = input.OutputInterval,
                Method = (TimeHistoryMethod)input.Method,
                NumModes = input.NumModes,
                Progress = progress,
                CancellationToken = token,
            };

            try
            {
                TimeHistoryOutcome outcome = solver.Solve(input.Model);

                return new SolveOutput
                {
                    Model = input.Model.WithTimeHistoryResults(outcome.Results),
                    LoadCases = outcome.Results.Keys.ToList(),
                    Warnings = new List<string>(outcome.Warnings),
                };
            }
            catch (OperationCanceledException)
            {
                // Rethrowing lets cancellation escape Compute as an exception; the general catch
                // below would otherwise turn it into an error result.
                throw;
            }
            catch (Exception ex)
            {
                // The input model is returned unchanged with no load cases, so downstream
                // components still receive a model.
                return new SolveOutput
                {
                    Model = input.Model,
                    LoadCases = new List<string>(),
                    Warnings = new List<string>(solver.Warnings),
                    Error = ex,
                };
            }
        }

        protected override void WriteOutput(IGH_DataAccess DA, SolveOutput output)
        {
            // Warnings are raised before the error message, and all three outputs are written even
            // when Error is set.
            foreach (string warning in output.Warnings)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
            }
            if (output.Error != null)
            {
                AddErrorMessage(output.Error);
            }

            DA.SetData(0, output.Model);
            DA.SetDataList(1, output.LoadCases);
            DA.SetDataList(2, output.Warnings);
        }

        protected override void WriteEmptyOutput(IGH_DataAccess DA)
        {
            // Only the two list outputs are written here; AnalyzedModel is left unset.
            DA.SetDataList(1, new List<string>());
            DA.SetDataList(2, new List<string>());
        }

        protected override bool InputsEqual(SolveInput a, SolveInput b)
        {
            // Model is compared by identity. Equality on double? treats two nulls as equal and
            // null against any number as different, so wiring dt = 0.5 after leaving it empty
            // counts as a change.
            return ReferenceEquals(a.Model, b.Model)
                && a.TimeStep == b.TimeStep
                && a.Duration == b.Duration
                && a.Scheme == b.Scheme
                && a.OutputInterval == b.OutputInterval
                && a.Method == b.Method
                && a.NumModes == b.NumModes;
        }

        protected override void ReportException(Exception ex)
        {
            AddErrorMessage(ex);
        }

        private void AddErrorMessage(Exception ex)
        {
            // ArgumentOutOfRangeException derives from ArgumentException, so it must be tested
            // first or range problems would be reported as model errors.
            if (ex is ArgumentOutOfRangeException)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input error: " + ex.Message);
            }
            else if (ex is InvalidOperationException)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solver error: " + ex.Message);
            }
            else if (ex is ArgumentException)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model error: " + ex.Message);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unexpected error: " + ex.Message);
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.RunTimeHistory;

        public override Guid ComponentGuid => new Guid("C97C1E3F-050F-4429-B8D5-26909032E8CF");

        /// <summary>Input collected on the Grasshopper thread.</summary>
        public sealed class SolveInput
        {
            public FEMur.Models.Model Model;
            /// <summary>
            /// This is null when dt was left empty; Duration below follows the same rule.
            /// </summary>
            public double? TimeStep;
            public double? Duration;
            public int Scheme;
            public int OutputInterval;
            public int Method;
            public int NumModes;
        }

        /// <summary>Output produced on the worker thread.</summary>
        public sealed class SolveOutput
        {
            public FEMur.Models.Model Model;
            public List<string> LoadCases;
            public List<string> Warnings;
            /// <summary>
            /// This is null on success and is set only by the general catch in Compute, together
            /// with an empty LoadCases list.
            /// </summary>
            public Exception Error;
        }
    }
}
