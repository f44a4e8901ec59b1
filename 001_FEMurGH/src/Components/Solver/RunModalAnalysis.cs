/*
 * Runs a natural-vibration solve for a model in the background and returns the model carrying the
 * eigen results. ReadInput runs on the Grasshopper thread, checks the model and the Run flag, and
 * packs the model and mode count into a SolveInput. Compute builds an EigenSolver wired to the
 * progress reporter and cancellation token, then runs it. WriteOutput turns the SolveOutput back
 * into runtime messages and output data. Solver failures other than cancellation travel inside
 * SolveOutput.Error instead of being thrown, so warnings gathered before the failure still reach
 * the user.
 */
using FEMur.Models;
using FEMur.Results;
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
    /// Grasshopper component that performs eigenvalue analysis.
    /// </summary>
    public class RunModalAnalysis : FEMurAsyncComponent<RunModalAnalysis.SolveInput, RunModalAnalysis.SolveOutput>
    {
        public RunModalAnalysis()
          : base("Run Modal Analysis (FEMur)", "Run Modal Analysis",
              "Solve eigenvalue analysis (natural periods, frequencies and mode shapes) using the shifted Lanczos method.",
              "FEMur", "2.Solver")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "FEMur Model to solve", GH_ParamAccess.item);
            pManager.AddIntegerParameter("NumModes", "N", "Number of modes to extract (from the lowest)", GH_ParamAccess.item, 10);
            pManager.AddBooleanParameter("Run", "Run", "Execute solver", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with eigenvalue results", GH_ParamAccess.item);
            pManager.AddTextParameter("Warnings", "W", "Solver warnings", GH_ParamAccess.list);
        }

        protected override SolveInput ReadInput(IGH_DataAccess DA)
        {
            FEMur.Models.Model model = null;
            int numModes = 10;
            bool run = false;

            // A missing model returns null without writing any output. The Run = false branch
            // below also returns null, but it first passes the model through unchanged with an
            // empty warning list.
            if (!DA.GetData(0, ref model))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model is required");
                return null;
            }
            DA.GetData(1, ref numModes);
            DA.GetData(2, ref run);

            if (!run)
            {
                DA.SetData(0, model);
                DA.SetDataList(1, new List<string>());
                return null;
            }

            return new SolveInput
            {
                Model = model,
                NumModes = numModes,
            };
        }

        protected override SolveOutput Compute(SolveInput input, IProgress<double> progress, CancellationToken token)
        {
            // A new solver is created on each call, so its Warnings hold only this run's messages.
            EigenSolver solver = new EigenSolver
            {
                NumModes = input.NumModes,
                Progress = progress,
                CancellationToken = token,
            };

            try
            {
                EigenResult result = solver.Solve(input.Model);

                return new SolveOutput
                {
                    Model = input.Model.WithEigenResult(result),
                    Warnings = new List<string>(solver.Warnings),
                };
            }
            catch (OperationCanceledException)
            {
                // Rethrowing lets cancellation leave Compute as an exception; without this clause
                // the general catch below would turn it into an ordinary error result.
                throw;
            }
            catch (Exception ex)
            {
                // Warnings are copied from the solver even on failure, so any collected before the
                // exception are still shown.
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
        /// counts as changed; a change in NumModes alone also counts.
        /// </summary>
        protected override bool InputsEqual(SolveInput a, SolveInput b)
        {
            return ReferenceEquals(a.Model, b.Model) && a.NumModes == b.NumModes;
        }

        protected override void ReportException(Exception ex)
        {
            AddErrorMessage(ex);
        }

        private void AddErrorMessage(Exception ex)
        {
            // ArgumentOutOfRangeException derives from ArgumentException, so it must be tested
            // first; reversing the order would label range problems as model errors.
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

        protected override System.Drawing.Bitmap Icon => Resources.RunEigenSolver;

        public override Guid ComponentGuid => new Guid("7E3F2A91-4C58-4D2B-9A17-D65B30C1F2E4");

        /// <summary>Input collected on the Grasshopper thread.</summary>
        public sealed class SolveInput
        {
            public FEMur.Models.Model Model;
            public int NumModes;
        }

        /// <summary>Output produced on the worker thread.</summary>
        public sealed class SolveOutput
        {
            public FEMur.Models.Model Model;
            public List<string> Warnings;
            /// <summary>
            /// This is null on success and is set only by the general catch in Compute.
            /// </summary>
            public Exception Error;
        }
    }
}
