/*
 * Reports the lumped nodal masses that ModelMassCalculator derives from a model: per node the id,
 * position, translational mass and rotational inertia, plus the summed translational mass. The
 * calculator returns a table indexed first by DOF (0–2 translations, 3–5 rotations) and then by
 * the node's position in model.Nodes. The loop reads that table in the same order, so the two must
 * stay aligned. Calculator warnings are collected into a list and re-raised as component warnings,
 * while an exception becomes an error and stops the solve.
 */
using System;
using System.Collections.Generic;
using FEMur.Common;
using FEMur.Models;
using FEMur.Nodes;
using FEMurGH.Common;
using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Results;

// Standalone mass query: it never runs the solver. Masses are resolved per node by
// FEMur.Common.ModelMassCalculator.
public class ModelMass : GH_Component
{
    public ModelMass()
        : base(
            "Model Mass (FEMur)",
            "ModelMass",
            "Extract lumped nodal masses from a model. Running the solver is not required.",
            "FEMur",
            "3.Result") { }

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager) =>
        pManager.AddParameter(
            new Param_Model(),
            "Model",
            "M",
            "FEMur Model (analysis is not required)",
            GH_ParamAccess.item);

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddIntegerParameter(
            "NodeIDs", "ID", "Node IDs in model order", GH_ParamAccess.list);
        pManager.AddPointParameter(
            "Positions", "P", "Node positions", GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "Mass[kg]",
            "M",
            "Translational lumped mass (mX, mY, mZ). Components differ when LoadToMass applies to selected directions only",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "Inertia[kg·mm²]",
            "I",
            "Rotational inertia about the global X/Y/Z axes. Non-zero only where NodalMass supplies it",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "TotalMass[kg]",
            "TM",
            "Sum of the translational mass over all nodes, including mass on fixed supports. This differs from "
            + "the denominator of EffectiveMassRatios in Eigen Modes, which excludes restrained DOFs",
            GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Model? model = null;

        if (!DA.GetData(0, ref model) || model == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model is required");
            return;
        }

        var warnings = new List<string>();
        NodalMassTable table;

        try
        {
            // If the calculation throws, any warnings already added to the list are dropped,
            // because the catch returns before they are emitted.
            table = ModelMassCalculator.ComputeNodalMasses(model, warnings);
        }
        catch (Exception ex)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Model error: {ex.Message}");
            return;
        }

        // Warnings do not block output: the masses are still reported after each one is raised.
        foreach (string warning in warnings)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
        }

        int nodeCount = model.Nodes.Count;
        var ids = new List<int>(nodeCount);
        var positions = new List<Point3d>(nodeCount);
        var mass = new List<Vector3d>(nodeCount);
        var inertia = new List<Vector3d>(nodeCount);
        // Each axis is summed separately, so TotalMass can differ per axis when mass is applied
        // only in some directions.
        var totalMass = Vector3d.Zero;

        // i is the position in model.Nodes, not node.Id; the table's second index is read with the
        // same position.
        for (int i = 0; i < nodeCount; i++)
        {
            Node node = model.Nodes[i];
            ids.Add(node.Id);
            positions.Add(node.ToRhinoPoint());

            // Example: nodes with masses (2, 2, 0) and (3, 3, 3) give a TotalMass of (5, 5, 3).
            var m = new Vector3d(
                table.MassKgByDof[0][i],
                table.MassKgByDof[1][i],
                table.MassKgByDof[2][i]);

            mass.Add(m);
            totalMass += m;
            // Rotational rows 3–5 are reported per node but never added to totalMass.
            inertia.Add(new Vector3d(
                table.MassKgByDof[3][i],
                table.MassKgByDof[4][i],
                table.MassKgByDof[5][i]));
        }

        DA.SetDataList(0, ids);
        DA.SetDataList(1, positions);
        DA.SetDataList(2, mass);
        DA.SetDataList(3, inertia);
        DA.SetData(4, totalMass);
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.ModelMass;

    public override Guid ComponentGuid => new("387828E9-6461-4813-9BC8-650AF826193F");
}
