using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FEMurGH.Components.Results;

/// <summary>
/// Extracts natural frequencies, periods, participation factors, effective mass ratios,
/// and mass-normalized mode shapes from eigenvalue analysis results.
/// </summary>
public class EigenModes : GH_Component
{
    /// <summary>
    /// Every node of a FEMur model carries 6 DOF (3 translations + 3 rotations), stored in that order,
    /// so slicing a flat vector in chunks of 6 gives one node per chunk.
    /// </summary>
    private const int DOF_PER_NODE = 6;

    /// <summary>
    /// Initializes a new instance of the <see cref="EigenModes"/> component.
    /// </summary>
    public EigenModes()
        : base("Eigen Modes (FEMur)", "EigenModes", "Extract natural periods, frequencies, participation factors, effective mass ratios and mass-normalized mode shapes from eigenvalue results.", "FEMur", "3.Result")
    {
    }

    /// <summary>
    /// Gets the component's exposure in the Grasshopper panel (Secondary).
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.secondary;

    /// <summary>
    /// Registers input parameters for this component.
    /// </summary>
    /// <param name="pManager">Parameter manager for registering inputs.</param>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with eigenvalue results", GH_ParamAccess.item);
    }

    /// <summary>
    /// Registers output parameters for this component.
    /// </summary>
    /// <param name="pManager">Parameter manager for registering outputs.</param>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddNumberParameter("Periods", "T", "Natural periods of all modes [s]", GH_ParamAccess.list);
        pManager.AddNumberParameter("Frequencies", "f", "Natural frequencies of all modes [Hz]", GH_ParamAccess.list);
        pManager.AddVectorParameter("ParticipationFactors[sqrt(kg)]", "B", "Participation factor per mode (X, Y, Z) [sqrt(kg)], measured on the mass-normalized mode shapes. Multiply it with ModeShapes to get the participation vector used for static seismic loads: Force[N] = Mass[kg] x (B x u) x Sa[m/s2]. Divide by 1000 when the spectral acceleration is given in [mm/s2]", GH_ParamAccess.list);
        pManager.AddVectorParameter("EffectiveMasses[kg]", "Meff", "Effective modal mass per mode (X, Y, Z) [kg]. Equals the square of the participation factor", GH_ParamAccess.list);
        pManager.AddVectorParameter("EffectiveMassRatios", "MR", "Effective mass ratio per mode (X, Y, Z). The denominator is the total mass on unrestrained DOFs, so the sum over all modes converges to 1.0", GH_ParamAccess.list);
        pManager.AddVectorParameter("ModeShapes", "u", "Mass-normalized translations per node, one branch per mode. Node order matches Model Mass", GH_ParamAccess.tree);
        pManager.AddVectorParameter("ModeRotations", "ur", "Mass-normalized rotations per node, one branch per mode. Node order matches Model Mass", GH_ParamAccess.tree);
    }

    /// <summary>
    /// Main solution method for this component.
    /// </summary>
    /// <param name="DA">Data access object for input/output.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        FEMur.Models.Model? model = null;
        if (!DA.GetData(0, ref model) || model is null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
            return;
        }

        var result = model.EigenResult;
        if (result is null || result.NumModes == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model has no eigenvalue results. Connect the output of RunModalAnalysis.");
            return;
        }

        DA.SetDataList(0, result.Periods);
        DA.SetDataList(1, result.Frequencies);

        var participationFactors = new List<Rhino.Geometry.Vector3d>(result.NumModes);
        var effectiveMasses = new List<Rhino.Geometry.Vector3d>(result.NumModes);
        var effectiveMassRatios = new List<Rhino.Geometry.Vector3d>(result.NumModes);
        for (int i = 0; i < result.NumModes && i < result.ParticipationFactors.Count; i++)
        {
            participationFactors.Add(result.ParticipationFactors[i].ToRhinoVector3d());
            effectiveMasses.Add(result.EffectiveMasses[i].ToRhinoVector3d());
            effectiveMassRatios.Add(result.EffectiveMassRatios[i].ToRhinoVector3d());
        }
        DA.SetDataList(2, participationFactors);
        DA.SetDataList(3, effectiveMasses);
        DA.SetDataList(4, effectiveMassRatios);

        var shapes = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Vector>();
        var rotations = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Vector>();
        for (int mode = 0; mode < result.NumModes && mode < result.MassNormalizedModeShapeVectors.Count; mode++)
        {
            var path = new Grasshopper.Kernel.Data.GH_Path(mode);
            var dofs = result.MassNormalizedModeShapeVectors[mode];
            for (int nodeIndex = 0; nodeIndex < model.Nodes.Count; nodeIndex++)
            {
                int offset = nodeIndex * DOF_PER_NODE;
                if (offset + DOF_PER_NODE > dofs.Count)
                {
                    break;
                }
                shapes.Append(new Grasshopper.Kernel.Types.GH_Vector(new Rhino.Geometry.Vector3d(dofs[offset], dofs[offset + 1], dofs[offset + 2])), path);
                rotations.Append(new Grasshopper.Kernel.Types.GH_Vector(new Rhino.Geometry.Vector3d(dofs[offset + 3], dofs[offset + 4], dofs[offset + 5])), path);
            }
        }
        DA.SetDataTree(5, shapes);
        DA.SetDataTree(6, rotations);
    }

    protected override Bitmap Icon => Properties.Resources.EigenMode;
    public override Guid ComponentGuid => new("A94D81C6-2E73-4F0A-B5D9-8E14F7A26C03");
}
