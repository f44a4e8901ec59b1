/*
 * Converts Grasshopper meshes into FEMur ShellElements, making one element per triangle or quad
 * face, with all elements sharing one material and one shell section. SolveInstance reads and
 * checks the inputs first. It then lets MeshFaceReader supply each mesh's faces as point lists,
 * discards zero-area faces, and builds each element with ShellElement.FromPoints. Alongside the
 * elements it collects every face's corner points for display. Warnings report ngons and skipped
 * faces, and an error is raised when no element was produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Materials;
using FEMurGH.Common.Geometry;
using FEMurGH.Extensions;
using FEMurGH.Params;
using FEMurGH.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

// ReSharper disable once CheckNamespace
namespace FEMurGH.Components.Elements;

/// <summary>
///     Creates MITC ShellElements from Grasshopper meshes. Quad faces become
///     MITC4 shell elements and triangle faces become MITC3 shell elements.
/// </summary>
public class ShellElement : GH_Component
{
    public ShellElement()
        : base("ShellElement (FEMur)", "ShellElement",
            "Create MITC shell elements from mesh faces. Quads become MITC4, triangles become MITC3.",
            "FEMur", "1-3.Element")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddMeshParameter("Meshes", "M",
            "Meshes to convert to shell elements. Ngons are decomposed into their underlying triangles and quads.",
            GH_ParamAccess.list);
        pManager.AddGenericParameter("Material", "Mat", "Material for shells", GH_ParamAccess.item);
        pManager.AddGenericParameter("CrossSection", "CS", "Shell section (CrossSection_Shell)",
            GH_ParamAccess.item);
        pManager.AddVectorParameter("LocalAxisRef", "Ref",
            "Reference vector for the local x axis. Projected onto each face. Falls back to the global Y axis when nearly parallel to the face normal.",
            GH_ParamAccess.item);
        pManager.AddNumberParameter("Angle[°]", "A",
            "Rotation of the local axes about the face normal (degrees)", GH_ParamAccess.item, 0.0);

        // Only the reference vector is optional; the angle has a registered default of 0.0, so it
        // always has a value.
        pManager[3].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(new Param_Element(), "ShellElements", "SE", "Shell elements", GH_ParamAccess.list);
        pManager.AddPointParameter("Points", "P", "Corner points of the shell elements", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        var meshes = new List<Mesh>();
        Material material = null;
        CrossSection_Shell shellSection = null;
        var refVectorGh = Vector3d.Unset;
        var angle = 0.0;

        // These three inputs are required. When one cannot be read, the component returns at once
        // without adding a message of its own.
        if (!DA.GetDataList(0, meshes)) return;
        if (!DA.GetData(1, ref material)) return;
        if (!DA.GetData(2, ref shellSection)) return;

        var hasRefVector = DA.GetData(3, ref refVectorGh);
        DA.GetData(4, ref angle);

        if (material == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Material is null.");
            return;
        }

        if (shellSection == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "CrossSection_Shell is null.");
            return;
        }

        Vector3? localAxisRef = null;
        // The reference is passed on only when it was supplied, is valid and is non-zero. In every
        // other case FromPoints receives null.
        if (hasRefVector && refVectorGh is { IsValid: true, IsZero: false })
        {
            localAxisRef = refVectorGh.ToFEMurVector3();
        }

        var shellElements = new List<FEMur.Elements.ShellElement>();
        var meshPoints = new List<GH_Point>();
        var skippedDegenerate = 0;
        var hasNgon = false;

        foreach (var mesh in meshes)
        {
            // Null entries in the mesh list are skipped silently and are not counted in any
            // warning.
            if (mesh == null) continue;
            // This flag is used only to add the ngon warning; faces are read the same way whether
            // or not a mesh has ngons.
            if (MeshFaceReader.HasNgons(mesh)) hasNgon = true;

            foreach (var face in MeshFaceReader.ReadFaces(mesh))
            {
                // A face IsDegenerate reports as degenerate is counted, and it adds neither an
                // element nor any points.
                if (FEMur.Elements.Shell.ShellFaceGeometry.IsDegenerate(face, out _))
                {
                    skippedDegenerate++;
                    continue;
                }

                // The last argument passes -1 as the element ID. The deconstruct component's ID
                // output treats -1 as meaning not assigned yet.
                var element = FEMur.Elements.ShellElement.FromPoints(face, material, shellSection, localAxisRef, angle, -1);
                shellElements.Add(element);

                // Points are collected per face, so a corner shared by two faces appears twice.
                // For example, two quads sharing an edge give 8 points, not 6.
                foreach (var point in face)
                {
                    meshPoints.Add(new GH_Point(point.ToRhinoPoint3d()));
                }
            }
        }

        if (hasNgon)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                "Ngons were decomposed into their underlying triangles and quads. One shell element is created per underlying face, not per ngon.");
        }

        if (skippedDegenerate > 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"Skipped {skippedDegenerate} degenerate face(s) with zero area.");
        }

        // Leaving both outputs unset here means an input of only null or degenerate faces produces
        // an error instead of empty lists.
        if (shellElements.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No shell elements were created from the given meshes.");
            return;
        }

        DA.SetDataList(0, shellElements);
        DA.SetDataList(1, meshPoints);
    }

    protected override Bitmap Icon => Resources.ShellElement;

    public override Guid ComponentGuid => new Guid("0785713C-CEDB-4FFA-BDE9-37F3BD7183CB");
}
