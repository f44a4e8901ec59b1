/*
 * Stand-in for the host (RhinoCommon): Mesh and its vertex, face, colour, normal and ngon lists, MeshFace,
 * Vector3f. The mesh keeps its lists as built; ComputeNormals and Compact do real work.
 * Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A polygon mesh of triangles and quads.</summary>
    public class Mesh : GeometryBase
    {
        /// <summary>Creates an empty mesh.</summary>
        public Mesh()
        {
            Vertices = new MeshVertexList();
            Faces = new MeshFaceList();
            VertexColors = new MeshVertexColorList();
            Normals = new MeshVertexNormalList(this);
            Ngons = new MeshNgonList();
        }

        /// <summary>The vertices.</summary>
        public MeshVertexList Vertices { get; }

        /// <summary>The faces.</summary>
        public MeshFaceList Faces { get; }

        /// <summary>One colour a vertex (or none).</summary>
        public MeshVertexColorList VertexColors { get; }

        /// <summary>One normal a vertex (or none).</summary>
        public MeshVertexNormalList Normals { get; }

        /// <summary>The ngons (always empty: the stand-in builds none).</summary>
        public MeshNgonList Ngons { get; }

        /// <summary>True when the mesh has faces, every face index names a vertex, and the colour and normal
        /// lists are empty or one a vertex.</summary>
        public override bool IsValid =>
            Faces.Count > 0 &&
            Faces.Items.All(f => new[] { f.A, f.B, f.C, f.D }.All(i => i >= 0 && i < Vertices.Count)) &&
            (VertexColors.Count == 0 || VertexColors.Count == Vertices.Count) &&
            (Normals.Count == 0 || Normals.Count == Vertices.Count);

        public override BoundingBox GetBoundingBox(bool accurate) =>
            BoundingBox.Of(Vertices.Items.Select(p => (Point3d)p));

        public override GeometryBase Duplicate() => DuplicateMesh();

        /// <summary>A deep copy.</summary>
        public Mesh DuplicateMesh()
        {
            var copy = new Mesh();
            copy.Vertices.Items.AddRange(Vertices.Items);
            copy.Faces.Items.AddRange(Faces.Items);
            copy.VertexColors.Items.AddRange(VertexColors.Items);
            copy.Normals.Items.AddRange(Normals.Items);
            return copy;
        }

        /// <summary>Removes the vertices that no face uses (with their colours and normals) and renumbers the faces.</summary>
        public bool Compact()
        {
            var used = new SortedSet<int>(Faces.Items.SelectMany(f => new[] { f.A, f.B, f.C, f.D }));
            var map = new Dictionary<int, int>();
            foreach (var i in used) map[i] = map.Count;
            List<T> Keep<T>(List<T> items) => items.Count == Vertices.Count ? used.Select(i => items[i]).ToList() : items;
            var colours = Keep(VertexColors.Items);
            var normals = Keep(Normals.Items);
            var vertices = used.Select(i => Vertices.Items[i]).ToList();
            var faces = Faces.Items.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
            Vertices.Items.Clear();
            Vertices.Items.AddRange(vertices);
            Faces.Items.Clear();
            Faces.Items.AddRange(faces);
            VertexColors.Items.Clear();
            VertexColors.Items.AddRange(colours);
            Normals.Items.Clear();
            Normals.Items.AddRange(normals);
            return true;
        }
    }

    /// <summary>A mesh face: three (C == D) or four vertex indices.</summary>
    public struct MeshFace
    {
        /// <summary>Creates a triangle.</summary>
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }

        /// <summary>Creates a quad.</summary>
        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        /// <summary>First vertex index.</summary>
        public int A { get; set; }

        /// <summary>Second vertex index.</summary>
        public int B { get; set; }

        /// <summary>Third vertex index.</summary>
        public int C { get; set; }

        /// <summary>Fourth vertex index (equal to C for a triangle).</summary>
        public int D { get; set; }

        /// <summary>True for a quad.</summary>
        public bool IsQuad => C != D;
    }

    /// <summary>A vector in single precision (mesh normals).</summary>
    public struct Vector3f
    {
        /// <summary>Creates a vector.</summary>
        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>X component.</summary>
        public float X { get; set; }

        /// <summary>Y component.</summary>
        public float Y { get; set; }

        /// <summary>Z component.</summary>
        public float Z { get; set; }
    }

    /// <summary>The vertices of a mesh (single precision, as the host stores them).</summary>
    public class MeshVertexList
    {
        internal List<Point3f> Items { get; } = new List<Point3f>();

        /// <summary>Number of vertices.</summary>
        public int Count => Items.Count;

        /// <summary>Vertex <paramref name="index"/>.</summary>
        public Point3f this[int index] => Items[index];

        /// <summary>Appends a vertex; returns its index.</summary>
        public int Add(Point3d vertex)
        {
            Items.Add(new Point3f((float)vertex.X, (float)vertex.Y, (float)vertex.Z));
            return Items.Count - 1;
        }

        /// <summary>Moves vertex <paramref name="index"/>; false when there is no such vertex.</summary>
        public bool SetVertex(int index, double x, double y, double z)
        {
            if (index < 0 || index >= Items.Count) return false;
            Items[index] = new Point3f((float)x, (float)y, (float)z);
            return true;
        }
    }

    /// <summary>The faces of a mesh.</summary>
    public class MeshFaceList
    {
        internal List<MeshFace> Items { get; } = new List<MeshFace>();

        /// <summary>Number of faces.</summary>
        public int Count => Items.Count;

        /// <summary>Face <paramref name="index"/>.</summary>
        public MeshFace this[int index] => Items[index];

        /// <summary>Appends a triangle; returns its index.</summary>
        public int AddFace(int vertex1, int vertex2, int vertex3)
        {
            Items.Add(new MeshFace(vertex1, vertex2, vertex3));
            return Items.Count - 1;
        }

        /// <summary>Appends a quad; returns its index.</summary>
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            Items.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            return Items.Count - 1;
        }
    }

    /// <summary>The per-vertex colours of a mesh.</summary>
    public class MeshVertexColorList
    {
        internal List<Color> Items { get; } = new List<Color>();

        /// <summary>Number of colours.</summary>
        public int Count => Items.Count;

        /// <summary>Colour <paramref name="index"/>.</summary>
        public Color this[int index] => Items[index];

        /// <summary>Appends a colour; returns its index.</summary>
        public int Add(Color color)
        {
            Items.Add(color);
            return Items.Count - 1;
        }
    }

    /// <summary>The per-vertex normals of a mesh.</summary>
    public class MeshVertexNormalList
    {
        private readonly Mesh _mesh;

        internal MeshVertexNormalList(Mesh mesh)
        {
            _mesh = mesh;
        }

        internal List<Vector3f> Items { get; } = new List<Vector3f>();

        /// <summary>Number of normals.</summary>
        public int Count => Items.Count;

        /// <summary>Replaces the normals by the unit area-weighted average of the normals of the faces around each
        /// vertex (quads by the cross product of their diagonals); false when the mesh has no faces.</summary>
        public bool ComputeNormals()
        {
            if (_mesh.Faces.Count == 0) return false;
            var sum = new Vector3d[_mesh.Vertices.Count];
            Point3d V(int i) => _mesh.Vertices[i];
            foreach (var f in _mesh.Faces.Items)
            {
                var n = f.IsQuad
                    ? Vector3d.CrossProduct(V(f.C) - V(f.A), V(f.D) - V(f.B))
                    : Vector3d.CrossProduct(V(f.B) - V(f.A), V(f.C) - V(f.A));
                foreach (var i in f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C })
                    sum[i] += n;
            }
            Items.Clear();
            foreach (var s in sum)
            {
                var n = s;
                n.Unitize();
                Items.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
            }
            return true;
        }
    }

    /// <summary>The ngons of a mesh (the stand-in builds none).</summary>
    public class MeshNgonList
    {
        /// <summary>Number of ngons: 0.</summary>
        public int Count => 0;
    }
}
