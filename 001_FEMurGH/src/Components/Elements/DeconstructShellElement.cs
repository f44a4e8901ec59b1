/*
 * Turns a list of FEMur ShellElements into parallel Grasshopper lists: ID, face mesh, material,
 * thickness and the three local axis vectors. SolveInstance walks the input once and skips any
 * item that is not a ShellElement. For each shell it appends exactly one entry to every list, so
 * index k in each output describes the same shell. BuildFaceMesh makes the display face from the
 * element's corner points. TryGetLocalAxes either reads the axes stored on the element or asks the
 * element to calculate them. Skipped and failed items are counted, and each count produces one
 * summary warning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Materials;
using FEMurGH.Extensions;
using FEMurGH.Params;
using FEMurGH.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;

// ReSharper disable once CheckNamespace
namespace FEMurGH.Components.Elements;

/// <summary>
///     Deconstructs a list of ShellElements into their comparable geometry and
///     mechanical data: face mesh, material, thickness and local axis vectors.
/// </summary>
public class DeconstructShellElement : GH_Component
{
    public DeconstructShellElement()
        : base("DeconstructShellElement (FEMur)", "DeconShell",
            "Extract face, material, thickness and local axes from shell elements",
            "FEMur", "1-3.Element")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new Param_Element(), "ShellElements", "SE", "Shell elements to deconstruct",
            GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddIntegerParameter("ElementId", "ID", "Element ID (-1 when not assigned yet)", GH_ParamAccess.list);
        pManager.AddMeshParameter("Face", "F", "Element face as a single-face mesh", GH_ParamAccess.list);
        pManager.AddGenericParameter("Material", "Mat", "Material", GH_ParamAccess.list);
        pManager.AddNumberParameter("Thickness[mm]", "t", "Shell thickness [mm]", GH_ParamAccess.list);
        pManager.AddVectorParameter("LocalAxisX", "X", "Element local x axis", GH_ParamAccess.list);
        pManager.AddVectorParameter("LocalAxisY", "Y", "Element local y axis", GH_ParamAccess.list);
        pManager.AddVectorParameter("LocalAxisZ", "Z", "Element local z axis (face normal)", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        var inputs = new List<ElementBase>();
        // When the list cannot be read, the component reports an error and sets no outputs.
        if (!DA.GetDataList(0, inputs))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ShellElements is required");
            return;
        }

        var ids = new List<int>();
        var faces = new List<Mesh>();
        var materials = new List<Material>();
        var thicknesses = new List<double>();
        var axisX = new List<Vector3d>();
        var axisY = new List<Vector3d>();
        var axisZ = new List<Vector3d>();

        // These counters only feed the warnings after the loop; they do not change what is output.
        var skippedNonShell = 0;
        var skippedNoLocalAxes = 0;

        foreach (var elementBase in inputs)
        {
            // Non-shell items are dropped before anything is appended. Output indices therefore
            // follow the order of shells only: with inputs [shell, beam, shell], the two shells
            // appear at indices 0 and 1.
            if (elementBase is not FEMur.Elements.ShellElement shell)
            {
                skippedNonShell++;
                continue;
            }

            ids.Add(shell.Id);

            // An empty mesh is still added for a shell whose point count is not 3 or 4, which
            // keeps the face list aligned with the other lists.
            var mesh = BuildFaceMesh(shell);
            faces.Add(mesh);

            materials.Add(shell.Material);
            // A thickness of 0.0 is output when the cross-section is null or is not a
            // CrossSection_Shell.
            thicknesses.Add((shell.CrossSection as CrossSection_Shell)?.Thickness ?? 0.0);

            // A failure is only counted. The zero vectors set inside TryGetLocalAxes are still
            // appended below, so all seven lists keep the same length.
            if (!TryGetLocalAxes(shell, out var ex, out var ey, out var ez))
            {
                skippedNoLocalAxes++;
            }

            axisX.Add(ex);
            axisY.Add(ey);
            axisZ.Add(ez);
        }

        if (skippedNonShell > 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"Skipped {skippedNonShell} element(s) that are not ShellElements.");
        }

        if (skippedNoLocalAxes > 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"Local axes could not be computed for {skippedNoLocalAxes} element(s). Zero vectors are returned for those.");
        }

        DA.SetDataList(0, ids);
        DA.SetDataList(1, faces);
        DA.SetDataList(2, materials);
        DA.SetDataList(3, thicknesses);
        DA.SetDataList(4, axisX);
        DA.SetDataList(5, axisY);
        DA.SetDataList(6, axisZ);
    }

    /// <summary>
    /// Builds a single-face mesh from the element's corners, keeping their stored order as vertex
    /// indices 0 to 3. Four points give a quad and three give a triangle. Any other count, or null
    /// Points, returns an empty mesh with no vertices.
    /// </summary>
    private static Mesh BuildFaceMesh(FEMur.Elements.ShellElement shell)
    {
        var mesh = new Mesh();
        if (shell.Points == null || shell.Points.Count is not (3 or 4))
            return mesh;

        foreach (var point in shell.Points)
            mesh.Vertices.Add(point.ToRhinoPoint3d());

        if (shell.Points.Count == 4)
        {
            mesh.Faces.AddFace(0, 1, 2, 3);
        }
        else
        {
            mesh.Faces.AddFace(0, 1, 2);
        }

        // Normals are computed after the face is added so that they match its winding. Compact
        // then tidies the mesh's internal lists before it is returned.
        mesh.Normals.ComputeNormals();
        mesh.Compact();

        return mesh;
    }

    /// <summary>
    /// The out vectors are set to zero first, so every false return hands back zero vectors.
    /// </summary>
    private static bool TryGetLocalAxes(FEMur.Elements.ShellElement shell, out Vector3d ex, out Vector3d ey, out Vector3d ez)
    {
        ex = Vector3d.Zero;
        ey = Vector3d.Zero;
        ez = Vector3d.Zero;

        // Prefer axes stored on the element.
        if (shell.LocalAxisX != null && shell.LocalAxisY != null && shell.LocalAxisZ != null)
        {
            // Each stored axis is read as an indexable list of at least three components, in x, y,
            // z order.
            ex = new Vector3d(shell.LocalAxisX[0], shell.LocalAxisX[1], shell.LocalAxisX[2]);
            ey = new Vector3d(shell.LocalAxisY[0], shell.LocalAxisY[1], shell.LocalAxisY[2]);
            ez = new Vector3d(shell.LocalAxisZ[0], shell.LocalAxisZ[1], shell.LocalAxisZ[2]);
            return true;
        }

        // Otherwise compute them from the face geometry.
        if (shell.Points == null || shell.Points.Count is not (3 or 4))
            return false;

        try
        {
            // Called with an empty node list. The call fills the element's LocalAxis fields, which
            // are then read exactly as in the stored-axes branch. This also changes the element
            // that was passed in, so later reads see these axes as stored.
            shell.CalcLocalAxis(new List<FEMur.Nodes.Node>());
            ex = new Vector3d(shell.LocalAxisX[0], shell.LocalAxisX[1], shell.LocalAxisX[2]);
            ey = new Vector3d(shell.LocalAxisY[0], shell.LocalAxisY[1], shell.LocalAxisY[2]);
            ez = new Vector3d(shell.LocalAxisZ[0], shell.LocalAxisZ[1], shell.LocalAxisZ[2]);
            return true;
        }
        catch (Exception)
        {
            // Any exception from the calculation or the reads is turned into a plain failure, and
            // the caller counts it in the warning.
            return false;
        }
    }

    protected override Bitmap Icon => Resources.Deconstruct_ShellElement;

    public override Guid ComponentGuid => new Guid("54543AF9-2C8B-4F2F-9A09-79A12D7F37F2");
}
