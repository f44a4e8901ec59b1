using System.Collections.Generic;
using FEMur.Geometry;
using FEMurGH.Extensions;
using Rhino.Geometry;

namespace FEMurGH.Common.Geometry;

// Reads a Rhino mesh's faces as triangles (A,B,C) or quads (A,B,C,D) winding preserved.
// No planarity check is made on quads.
public static class MeshFaceReader
{
    public static List<Point3[]> ReadFaces(Mesh mesh)
    {
        var faces = new List<Point3[]>();
        if (mesh == null) return faces;

        var v = mesh.Vertices;
        for (int i = 0; i < mesh.Faces.Count; i++)
        {
            MeshFace f = mesh.Faces[i];
            if (f.IsQuad)
                faces.Add(new[]
                {
                    ((Point3d)v[f.A]).ToFEMurPoint3(), ((Point3d)v[f.B]).ToFEMurPoint3(), ((Point3d)v[f.C]).ToFEMurPoint3(), ((Point3d)v[f.D]).ToFEMurPoint3()
                });
            else
                faces.Add(new[] { ((Point3d)v[f.A]).ToFEMurPoint3(), ((Point3d)v[f.B]).ToFEMurPoint3(), ((Point3d)v[f.C]).ToFEMurPoint3() });
        }
        return faces;
    }

    // True if the mesh carries ngons.
    public static bool HasNgons(Mesh mesh) => mesh != null && mesh.Ngons.Count > 0;
}
