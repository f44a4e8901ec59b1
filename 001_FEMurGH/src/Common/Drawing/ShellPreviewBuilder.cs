/*
 * Builds the preview geometry of one shell element for DeformedShapeBuilder: the per-corner
 * values looked up by the element's node ids, the colour of each corner, the flat face mesh, the
 * slab mesh of the shell's thickness, and the element's edge lines. A quad gives one quad face,
 * any other corner count a triangle of its first three corners, as ShellForceView draws them.
 * Meshes carry one vertex colour per vertex, for DrawMeshFalseColors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.CrossSections;
using FEMur.Elements;
using Rhino.Geometry;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// Looks up the value stored for a node id, in the shape of Dictionary.TryGetValue.
    /// </summary>
    internal delegate bool TryGetValue<TKey, TValue>(TKey key, out TValue value);

    /// <summary>
    /// Shell element preview helpers shared by the deformed-shape viewers.
    /// </summary>
    internal static class ShellPreviewBuilder
    {
        /// <summary>
        /// Collects the value of every corner node of <paramref name="shell"/>, in corner order.
        /// Fails when the element has fewer than three node ids or a corner has no value.
        /// </summary>
        public static bool TryGetCornerValues<T>(ShellElement shell, TryGetValue<int, T> tryGetValue, out List<T> corners)
        {
            corners = null;
            if (shell?.NodeIds == null || shell.NodeIds.Count < 3) return false;

            var values = new List<T>(shell.NodeIds.Count);
            foreach (int nodeId in shell.NodeIds)
            {
                if (!tryGetValue(nodeId, out T value)) return false;
                values.Add(value);
            }
            corners = values;
            return true;
        }

        /// <summary>
        /// Colour of each corner: the contour colour of its normalized value (0-1), or
        /// <paramref name="plain"/> for every corner when there are no values (contour off) or the
        /// index has none.
        /// </summary>
        public static Func<int, Color> MakeCornerColorMap(double[]? values, Color plain)
        {
            if (values == null) return _ => plain;
            return i => i >= 0 && i < values.Length ? ColorGradient.Map(values[i]) : plain;
        }

        /// <summary>
        /// Thickness of the shell's section in mm; 0 when it has no shell section.
        /// </summary>
        public static double GetThickness(ShellElement shell)
        {
            return (shell?.CrossSection as CrossSection_Shell)?.Thickness ?? 0.0;
        }

        /// <summary>
        /// The flat face through the corners, coloured per corner; null for fewer than three corners.
        /// </summary>
        public static Mesh? BuildFaceMesh(List<Point3d> points, Func<int, Color> colorAt)
        {
            if (points == null || points.Count < 3) return null;

            int n = points.Count == 4 ? 4 : 3;
            var mesh = new Mesh();
            for (int i = 0; i < n; i++)
            {
                mesh.Vertices.Add(points[i]);
                mesh.VertexColors.Add(colorAt(i));
            }

            if (n == 4)
                mesh.Faces.AddFace(0, 1, 2, 3);
            else
                mesh.Faces.AddFace(0, 1, 2);

            mesh.Normals.ComputeNormals();
            return mesh;
        }

        /// <summary>
        /// A closed slab of the given thickness centred on the corners: the corners moved by
        /// half the thickness each way along the face normal, bottom and top caps and one side
        /// face per edge. Vertex i and vertex n + i take corner i's colour. Null when the
        /// thickness is not positive, there are fewer than three corners or the face has no
        /// normal (collinear corners).
        /// </summary>
        public static Mesh? TryBuildThicknessMesh(List<Point3d> points, double thickness, Func<int, Color> colorAt)
        {
            if (points == null || points.Count < 3 || !(thickness > 0)) return null;

            int n = points.Count == 4 ? 4 : 3;
            // For a quad the cross product of the diagonals is the mean normal; for a triangle
            // that of two edges.
            Vector3d normal = n == 4
                ? Vector3d.CrossProduct(points[2] - points[0], points[3] - points[1])
                : Vector3d.CrossProduct(points[1] - points[0], points[2] - points[0]);
            if (normal.Length < 1e-12) return null;
            normal.Unitize();
            Vector3d offset = normal * (thickness * 0.5);

            var mesh = new Mesh();
            for (int i = 0; i < n; i++)
            {
                mesh.Vertices.Add(points[i] - offset);
                mesh.VertexColors.Add(colorAt(i));
            }
            for (int i = 0; i < n; i++)
            {
                mesh.Vertices.Add(points[i] + offset);
                mesh.VertexColors.Add(colorAt(i));
            }

            // Bottom and top caps, the bottom one reversed so that both face outwards.
            if (n == 4)
            {
                mesh.Faces.AddFace(n, n + 1, n + 2, n + 3);
                mesh.Faces.AddFace(3, 2, 1, 0);
            }
            else
            {
                mesh.Faces.AddFace(n, n + 1, n + 2);
                mesh.Faces.AddFace(2, 1, 0);
            }

            // Side faces.
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                mesh.Faces.AddFace(i, j, n + j, n + i);
            }

            mesh.Normals.ComputeNormals();
            return mesh;
        }

        /// <summary>
        /// Adds the closed outline of the corners (one line per edge, the last back to the first).
        /// </summary>
        public static void AppendBoundaryLines(List<Point3d> points, List<Line> lines)
        {
            if (points == null || lines == null || points.Count < 2) return;
            for (int i = 0; i < points.Count; i++)
                lines.Add(new Line(points[i], points[(i + 1) % points.Count]));
        }
    }
}
