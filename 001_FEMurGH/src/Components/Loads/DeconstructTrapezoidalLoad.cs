using System;
using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads;

/// <summary>
/// Grasshopper component to deconstruct a TrapezoidalLoad into its components
/// </summary>
public class DeconstructTrapezoidalLoad : GH_Component
{
    /// <summary>
    /// Initializes a new instance of the DeconstructTrapezoidalLoad class.
    /// </summary>
    public DeconstructTrapezoidalLoad()
        : base("Deconstruct TrapezoidalLoad (FEMur)", "DeTL",
            "Deconstruct a TrapezoidalLoad into its components",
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
        pManager.AddParameter(new Param_Load(), "TrapezoidalLoad", "TL",
            "TrapezoidalLoad to deconstruct", GH_ParamAccess.item);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddIntegerParameter("ElementID", "EID", "Element ID",
            GH_ParamAccess.item);
        pManager.AddVectorParameter("LoadStart [N/mm]", "qS",
            "Distributed load vector at start (i-end) [N/mm]",
            GH_ParamAccess.item);
        pManager.AddVectorParameter("LoadEnd [N/mm]", "qE",
            "Distributed load vector at end (j-end) [N/mm]",
            GH_ParamAccess.item);
        pManager.AddVectorParameter("MomentStart [N·mm/mm]", "mS",
            "Distributed moment vector at start (i-end) [N·mm/mm]",
            GH_ParamAccess.item);
        pManager.AddVectorParameter("MomentEnd [N·mm/mm]", "mE",
            "Distributed moment vector at end (j-end) [N·mm/mm]",
            GH_ParamAccess.item);
        pManager.AddBooleanParameter("IsLocal", "Local", "Is local coordinate system",
            GH_ParamAccess.item);
        pManager.AddNumberParameter("OffsetStart [mm]", "oS", "Offset distance from i-end [mm]",
            GH_ParamAccess.item);
        pManager.AddNumberParameter("OffsetEnd [mm]", "oE", "Offset distance from j-end [mm]",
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
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                "TrapezoidalLoad is required");
            return;
        }

        // 型チェック
        if (genericLoad is not FEMur.Loads.ElementLoad trapLoad)
        {
            var typeName = genericLoad.GetType().Name;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Input is not a distributed element load. Got: {typeName}");
            return;
        }

        // --- 1. Prepare outputs ---
        var elementId = trapLoad.ElementId;
        // Values of the frame that Local names: a global load leaves its local set zero until assembly.
        bool local = trapLoad.Local;
        var qs = local ? trapLoad.QLocalStart : trapLoad.QGlobalStart;
        var qe = local ? trapLoad.QLocalEnd : trapLoad.QGlobalEnd;
        var ms = local ? trapLoad.MLocalStart : trapLoad.MGlobalStart;
        var me = local ? trapLoad.MLocalEnd : trapLoad.MGlobalEnd;

        var loadStart = new Vector3d(qs.X, qs.Y, qs.Z);
        var loadEnd = new Vector3d(qe.X, qe.Y, qe.Z);
        var momentStart = new Vector3d(ms.X, ms.Y, ms.Z);
        var momentEnd = new Vector3d(me.X, me.Y, me.Z);

        var isLocal = trapLoad.Local;
        var offsetStart = trapLoad.OffsetStart;
        var offsetEnd = trapLoad.OffsetEnd;

        // --- 2. Output ---
        DA.SetData(0, elementId);
        DA.SetData(1, loadStart);
        DA.SetData(2, loadEnd);
        DA.SetData(3, momentStart);
        DA.SetData(4, momentEnd);
        DA.SetData(5, isLocal);
        DA.SetData(6, offsetStart);
        DA.SetData(7, offsetEnd);
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.Deconstruct_TrapezoidalLoad;

    /// <summary>
    /// Gets the unique ID for this component.
    /// </summary>
    public override Guid ComponentGuid =>
        new Guid("B2C3D4E5-F6A7-4890-B1CD-EF0123456789");
}
