/*
 * Runs a linear static solve for a model in the background and returns the model carrying the
 * static results (IsSolved, one Result per load case and per activated load combination).
 * ReadInput runs on the Grasshopper thread, checks the model and the Run flag, and packs the model
 * into a SolveInput. Compute builds a LinearStaticSolver wired to the progress reporter and
 * cancellation token, then runs it; the SolveOutcome's warnings (skipped load combinations,
 * unconverged tension/compression-only members ...) travel with the result. WriteOutput turns the
 * SolveOutput back into runtime messages and output data. Solver failures other than cancellation
 * travel inside SolveOutput.Error instead of being thrown, so warnings gathered before the failure
 * still reach the user.
 */
using FEMur.Models;
using FEMur.Solver;
using FEMurGH.Common;
using FEMurGH.Params;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Threading;
using FEMurGH.Properties;

namespace FEMurGH.Components.Solver
{
    /// <summary>
    /// Grasshopper component that performs linear static analysis.
    /// </summary>
    public class RunAnalysis : FEMurAsyncComponent<RunAnalysis.SolveInput, RunAnalysis.SolveOutput>
    {
        public RunAnalysis()
          : base("Run Analysis (FEMur)", "Run Analysis",
              "Solve linear static analysis. Every load case, and every load combination, is solved; the results feed the 3.Result components.",
              "FEMur", "2.Solver")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "FEMur Model to solve", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "Run", "Execute solver", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with static analysis results", GH_ParamAccess.item);
            pManager.AddTextParameter("Warnings", "W", "Solver warnings", GH_ParamAccess.list);
        }

        protected override SolveInput ReadInput(IGH_DataAccess DA)
        {
            Model model = null;
            bool run = false;

            // A missing model returns null without writing any output; Run = false passes the
            // model through unchanged with an empty warning list.
            if (!DA.GetData(0, ref model))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model is required");
                return null;
            }
            DA.GetData(1, ref run);

            if (!run)
            {
                DA.SetData(0, model);
                DA.SetDataList(1, new List<string>());
                return null;
            }

            return new SolveInput { Model = model };
        }

        protected override SolveOutput Compute(SolveInput input, IProgress<double> progress, CancellationToken token)
        {
            // A new solver is created on each call, so its Warnings hold only this run's messages.
            LinearStaticSolver solver = new LinearStaticSolver
            {
                Progress = progress,
                CancellationToken = token,
            };

            try
            {
                SolveOutcome outcome = solver.Solve(input.Model);

                return new SolveOutput
                {
                    Model = input.Model.WithResults(outcome),
                    Warnings = new List<string>(outcome.Warnings),
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation leaves Compute as an exception, not as an ordinary error result.
                throw;
            }
            catch (Exception ex)
            {
                // Warnings collected before the exception are still shown.
                return new SolveOutput
                {
                    Model = input.Model,
                    Warnings = new List<string>(solver.Warnings),
                    Error = ex,
                };
            }
        }

        protected override void WriteOutput(IGH_DataAccess DA, SolveOutput output)
        {
            // Warnings are raised before the error message, and both the model and the warning
            // list are written even when Error is set.
            foreach (string warning in output.Warnings)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
            }
            if (output.Error != null)
            {
                AddErrorMessage(output.Error);
            }

            DA.SetData(0, output.Model);
            DA.SetDataList(1, output.Warnings);
        }

        protected override void WriteEmptyOutput(IGH_DataAccess DA)
        {
            DA.SetDataList(1, new List<string>());
        }

        /// <summary>
        /// Model is compared by reference, so a different Model object with identical content
        /// counts as changed.
        /// </summary>
        protected override bool InputsEqual(SolveInput a, SolveInput b)
        {
            return ReferenceEquals(a.Model, b.Model);
        }

        protected override void ReportException(Exception ex)
        {
            AddErrorMessage(ex);
        }

        private void AddErrorMessage(Exception ex)
        {
            // ArgumentOutOfRangeException derives from ArgumentException, so it is tested first.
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

        protected override System.Drawing.Bitmap Icon => Resources.Run_Analysis;

        public override Guid ComponentGuid => new Guid("7333ECB2-CB58-4F9A-B613-886A745FA459");

        /// <summary>Input collected on the Grasshopper thread.</summary>
        public sealed class SolveInput
        {
            public Model Model;
        }

        /// <summary>Output produced on the worker thread.</summary>
        public sealed class SolveOutput
        {
            public Model Model;
            public List<string> Warnings;
            /// <summary>Null on success; set only by the general catch in Compute.</summary>
            public Exception Error;
        }
    }
}
