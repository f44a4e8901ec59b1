using System;
using FEMur.Geometry;
using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads;

/// <summary>
/// Grasshopper component to deconstruct a PointLoad into its components
/// </summary>
public class DeconstructPointLoad : GH_Component
{
    /// <summary>
    /// Initializes a new instance of the DeconstructPointLoad class.
    /// </summary>
    public DeconstructPointLoad()
        : base("Deconstruct PointLoad (FEMur)", "DePL",
            "Deconstruct a PointLoad into its components",
            "FEMur", "1-5.Load") { }

    /// <summary>
    /// Gets the exposure level of the component in the toolbar.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.secondary;

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new Param_Load(), "PointLoad", "PL", "PointLoad to deconstruct",
            GH_ParamAccess.item);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddPointParameter("Point", "P", "Load application point", GH_ParamAccess.item);
        pManager.AddIntegerParameter("NodeID", "NID", "Node ID", GH_ParamAccess.item);
        pManager.AddVectorParameter("Force [N]", "F", "Force vector [N]", GH_ParamAccess.item);
        pManager.AddVectorParameter("Moment [N·mm]", "M", "Moment vector [N·mm]",
            GH_ParamAccess.item);
    }

    /// <summary>
    /// This is the main solution method.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // --- 0. Input ---
        FEMur.Loads.Load? genericLoad = null;
        if (!DA.GetData(0, ref genericLoad) || genericLoad == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "PointLoad is required");
            return;
        }

        // 型チェック
        if (genericLoad is not FEMur.Loads.PointLoad pl)
        {
            var typeName = genericLoad.GetType().Name;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Input is not a PointLoad. Got: {typeName}");
            return;
        }

        // --- 1. Prepare outputs ---
        var pt = Rhino.Geometry.Point3d.Unset;
        if (pl.Position.HasValue)
        {
            var pos = pl.Position.Value;
            pt = new Rhino.Geometry.Point3d(pos.X, pos.Y, pos.Z);
        }

        var nid = pl.NodeId;

        var f = pl.Force;
        var force = new Vector3d(f.X, f.Y, f.Z);

        var m = pl.Moment;
        var moment = new Vector3d(m.X, m.Y, m.Z);

        // --- 2. Output ---
        DA.SetData(0, pt);
        DA.SetData(1, nid);
        DA.SetData(2, force);
        DA.SetData(3, moment);
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.Deconstruct_PointLoad;

    /// <summary>
    /// Gets the unique ID for this component.
    /// </summary>
    public override Guid ComponentGuid =>
        new Guid("C6D7E8F9-A0B1-2C3D-4E5F-6A7B8C9D0E1F");
}
