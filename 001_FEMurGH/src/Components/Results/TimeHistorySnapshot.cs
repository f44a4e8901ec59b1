/*
 * Picks one time history result, which is either the named case or the first one the model's
 * dictionary enumerates. It then asks TimeHistorySnapshotBuilder for the stored output step
 * nearest the requested time. The builder creates a new model whose result is that single step as
 * a static result. That model is output with the snapshot's result name, the stored time actually
 * used and the step index. A remark is added when the used time lies more than half an output
 * interval from the request. A builder failure reports an error and sets no outputs.
 */
using Grasshopper.Kernel;
using FEMur.Models;
using FEMur.Results;
using System;
using System.Drawing;
using System.Linq;
using FEMurGH.Common.Utils;

namespace FEMurGH.Components.Results
{
  /// <summary>
  /// Time History Snapshot component for FEMur.
  /// Converts the state at a given time of a time history result into a static
  /// result, so that the standard postprocessing components can show it.
  /// </summary>
  public class TimeHistorySnapshot : GH_Component
  {
    public TimeHistorySnapshot()
      : base("Time History Snapshot (FEMur)(WIP)", "TH Snapshot(WIP)",
          "Convert the state at a given time of a time history result into a static result, so that DeformationView, BeamForceView, ReactionForceView, NodalDisplacements and BeamForces can show it. The output model holds only this snapshot result.(WIP)",
          "FEMur", "3.Result")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model with time history results", GH_ParamAccess.item);
      pManager.AddTextParameter("LoadCase", "LC", "Time history load case name (leave empty for the first case)", GH_ParamAccess.item);
      // Defaults to 0.0 s, so an unconnected input gives the snapshot at the first stored time
      // that NearestStep picks for zero.
      pManager.AddNumberParameter("Time[s]", "T", "Time to extract the snapshot at [s]", GH_ParamAccess.item, 0.0);

      pManager[1].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model holding the snapshot result", GH_ParamAccess.item);
      pManager.AddTextParameter("ResultName", "RN", "Load case name of the snapshot result", GH_ParamAccess.item);
      pManager.AddNumberParameter("Time[s]", "T", "Time actually used for the snapshot (nearest stored output time) [s]", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Step", "S", "Output step index used for the snapshot", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Model? model = null;
      if (!DA.GetData(0, ref model) || model == null)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
        return;
      }

      if (model.TimeHistoryResults.Count == 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has no time history results. Run Time History first.");
        return;
      }

      string? caseName = null;
      DA.GetData(1, ref caseName);

      TimeHistoryResult result;
      if (string.IsNullOrWhiteSpace(caseName))
      {
        result = model.TimeHistoryResults.Values.First();
      }
      else if (!model.TimeHistoryResults.TryGetValue(caseName, out result!))
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
          $"Load case '{caseName}' has no time history result. Available: " + string.Join(", ", model.TimeHistoryResults.Keys));
        return;
      }

      // The result's own LoadCaseName is used, not the input text, so an empty input still passes
      // a real case name to the builder.
      string loadCaseName = result.LoadCaseName;
      double time = 0.0;
      DA.GetData(2, ref time);

      int step = FEMur.Solver.TimeHistorySnapshotBuilder.NearestStep(result, time);
      double usedTime = result.Times[step];
      // This is the spacing between stored outputs. Example: TimeStep 0.01 and OutputInterval 5
      // give 0.05, so a remark appears only when the request differs from the used time by more
      // than 0.025 s, such as a request past the last stored time.
      double interval = result.TimeStep * result.OutputInterval;
      if (Math.Abs(time - usedTime) > interval / 2.0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
          $"Snapshot uses the nearest stored time {usedTime:G4} s.");
      }

      FEMur.Models.Model snapshotModel;
      string resultName;
      try
      {
        // Every exception from the builder is caught and shown, and the component then returns
        // without outputs.
        snapshotModel = FEMur.Solver.TimeHistorySnapshotBuilder.Build(model, loadCaseName, step);
      }
      catch (Exception ex)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Snapshot failed: " + ex.Message);
        return;
      }
      // The name is built from the used time, not the requested one, so it matches the stored
      // step.
      resultName = FEMur.Solver.TimeHistorySnapshotBuilder.ResultName(loadCaseName, usedTime);

      // The new snapshot model is output, not the input model.
      DA.SetData(0, snapshotModel);
      DA.SetData(1, resultName);
      DA.SetData(2, usedTime);
      DA.SetData(3, step);
    }

    protected override Bitmap Icon => FEMurGH.Properties.Resources.TimeHistorySnapshot;

    /// <summary>
    /// Grasshopper identifies the component by this GUID in saved definitions, so it must not
    /// change.
    /// </summary>
    public override Guid ComponentGuid => new Guid("6A0F2C3D-8B41-4E7A-9C5D-1F2E3A4B5C6D");
  }
}
