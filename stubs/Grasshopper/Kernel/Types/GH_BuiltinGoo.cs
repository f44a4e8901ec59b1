/*
 * Stand-in for the host (Grasshopper): the goo of the built-in data types (numbers, integers, booleans,
 * text, points, vectors, lines, curves, surfaces, breps, meshes, and the wrapper of any other object). Each
 * casts from its own value and goo and, as the host converts them, between numbers, integers (rounded),
 * booleans and text, from a point to a vector, and from a line to a curve.
 */
using System;
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>Shared conversions of the primitive goo.</summary>
    internal static class GooCast
    {
        /// <summary>The number held by a number-like value, if any.</summary>
        internal static bool TryNumber(object source, out double value)
        {
            switch (source)
            {
                case double d: value = d; return true;
                case int i: value = i; return true;
                case bool b: value = b ? 1 : 0; return true;
                case GH_Number n: value = n.Value; return true;
                case GH_Integer n: value = n.Value; return true;
                case GH_Boolean n: value = n.Value ? 1 : 0; return true;
                case string s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                case GH_String s: return double.TryParse(s.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                default: value = 0; return false;
            }
        }

        /// <summary>Sets <paramref name="target"/> to <paramref name="value"/> when <typeparamref name="Q"/> is exactly <typeparamref name="V"/>.</summary>
        internal static bool Set<Q, V>(V value, ref Q target)
        {
            if (typeof(Q) != typeof(V)) return false;
            target = (Q)(object)value;
            return true;
        }

        internal static string Text(double d) => d.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>A floating-point number.</summary>
    public class GH_Number : GH_Goo<double>
    {
        /// <summary>Zero.</summary>
        public GH_Number() { }
        /// <summary>The number <paramref name="n"/>.</summary>
        public GH_Number(double n) : base(n) { }
        public override string TypeName => "Number";
        public override IGH_Goo Duplicate() => new GH_Number(Value);
        public override string ToString() => GooCast.Text(Value);
        public override bool CastFrom(object source)
        {
            if (!GooCast.TryNumber(source, out double d)) return false;
            Value = d;
            return true;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            int rounded = (int)Math.Round(Value, MidpointRounding.AwayFromZero);
            return GooCast.Set(rounded, ref target) || GooCast.Set(new GH_Integer(rounded), ref target)
                || GooCast.Set(ToString(), ref target) || GooCast.Set(new GH_String(ToString()), ref target)
                || base.CastTo(ref target);
        }
    }

    /// <summary>An integer.</summary>
    public class GH_Integer : GH_Goo<int>
    {
        /// <summary>Zero.</summary>
        public GH_Integer() { }
        /// <summary>The integer <paramref name="i"/>.</summary>
        public GH_Integer(int i) : base(i) { }
        public override string TypeName => "Integer";
        public override IGH_Goo Duplicate() => new GH_Integer(Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
        public override bool CastFrom(object source)
        {
            if (!GooCast.TryNumber(source, out double d) || double.IsNaN(d) || Math.Abs(d) > int.MaxValue) return false;
            Value = (int)Math.Round(d, MidpointRounding.AwayFromZero);
            return true;
        }
        public override bool CastTo<Q>(ref Q target) =>
            GooCast.Set((double)Value, ref target) || GooCast.Set(new GH_Number(Value), ref target)
            || GooCast.Set(ToString(), ref target) || GooCast.Set(new GH_String(ToString()), ref target)
            || base.CastTo(ref target);
    }

    /// <summary>A boolean.</summary>
    public class GH_Boolean : GH_Goo<bool>
    {
        /// <summary>False.</summary>
        public GH_Boolean() { }
        /// <summary>The boolean <paramref name="b"/>.</summary>
        public GH_Boolean(bool b) : base(b) { }
        public override string TypeName => "Boolean";
        public override IGH_Goo Duplicate() => new GH_Boolean(Value);
        public override string ToString() => Value ? "True" : "False";
        public override bool CastFrom(object source)
        {
            string text = source is GH_String s ? s.Value : source as string;
            if (text != null && bool.TryParse(text, out bool b))
            {
                Value = b;
                return true;
            }
            if (!GooCast.TryNumber(source, out double d)) return false;
            Value = d != 0;
            return true;
        }
        public override bool CastTo<Q>(ref Q target) =>
            GooCast.Set(Value ? 1 : 0, ref target) || GooCast.Set(Value ? 1.0 : 0.0, ref target)
            || GooCast.Set(ToString(), ref target) || base.CastTo(ref target);
    }

    /// <summary>A text.</summary>
    public class GH_String : GH_Goo<string>
    {
        /// <summary>No text.</summary>
        public GH_String() { }
        /// <summary>The text <paramref name="s"/>.</summary>
        public GH_String(string s) : base(s) { }
        public override string TypeName => "Text";
        public override IGH_Goo Duplicate() => new GH_String(Value);
        public override string ToString() => Value ?? "";
        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case string s: Value = s; return true;
                case GH_String g: Value = g.Value; return true;
                case double d: Value = GooCast.Text(d); return true;
                case int _:
                case bool _:
                case GH_Number _:
                case GH_Integer _:
                case GH_Boolean _:
                    Value = source.ToString(); return true;
                default: return false;
            }
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (base.CastTo(ref target)) return true;
            if (GooCast.TryNumber(Value, out double d))
                return GooCast.Set(d, ref target) || (d == Math.Round(d) && GooCast.Set((int)d, ref target));
            return bool.TryParse(Value, out bool b) && GooCast.Set(b, ref target);
        }
    }

    /// <summary>A point.</summary>
    public class GH_Point : GH_Goo<Point3d>
    {
        /// <summary>The origin.</summary>
        public GH_Point() { }
        /// <summary>The point <paramref name="p"/>.</summary>
        public GH_Point(Point3d p) : base(p) { }
        public override string TypeName => "Point";
        public override IGH_Goo Duplicate() => new GH_Point(Value);
        public override string ToString() => Value.ToString();
        public override bool CastFrom(object source)
        {
            // In this stub, only a point or point goo is accepted. Grasshopper's point goo also
            // converts other inputs, such as vectors and text.
            switch (source)
            {
                case Point3d p: Value = p; return true;
                case GH_Point g: Value = g.Value; return true;
                default: return false;
            }
        }
    }

    /// <summary>A vector.</summary>
    public class GH_Vector : GH_Goo<Vector3d>
    {
        /// <summary>The zero vector.</summary>
        public GH_Vector() { }
        /// <summary>The vector <paramref name="v"/>.</summary>
        public GH_Vector(Vector3d v) : base(v) { }
        public override string TypeName => "Vector";
        public override IGH_Goo Duplicate() => new GH_Vector(Value);
        public override string ToString() => Value.ToString();
        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Vector3d v: Value = v; return true;
                case GH_Vector g: Value = g.Value; return true;
                case Point3d p: Value = new Vector3d(p.X, p.Y, p.Z); return true;
                case GH_Point g: Value = new Vector3d(g.Value.X, g.Value.Y, g.Value.Z); return true;
                default: return false;
            }
        }
    }

    /// <summary>A line segment.</summary>
    public class GH_Line : GH_Goo<Line>
    {
        /// <summary>An empty line.</summary>
        public GH_Line() { }
        /// <summary>The line <paramref name="line"/>.</summary>
        public GH_Line(Line line) : base(line) { }
        public override string TypeName => "Line";
        public override IGH_Goo Duplicate() => new GH_Line(Value);
        public override string ToString() => Value.ToString();
        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Line l: Value = l; return true;
                case GH_Line g: Value = g.Value; return true;
                default: return false;
            }
        }
        public override bool CastTo<Q>(ref Q target) =>
            base.CastTo(ref target) || GooCast.Set<Q, Curve>(new LineCurve(Value), ref target)
            || GooCast.Set(new GH_Curve(new LineCurve(Value)), ref target);
    }

    /// <summary>A curve.</summary>
    public class GH_Curve : GH_Goo<Curve>
    {
        /// <summary>No curve.</summary>
        public GH_Curve() { }
        /// <summary>The curve <paramref name="curve"/>.</summary>
        public GH_Curve(Curve curve) : base(curve) { }
        public override string TypeName => "Curve";
        public override IGH_Goo Duplicate() => new GH_Curve(Value?.DuplicateCurve());
        public override string ToString() => Value == null ? "Null Curve" : Value.GetType().Name;
        public override bool CastFrom(object source)
        {
            // In this stub, only curves and lines are accepted. Grasshopper's curve goo also takes
            // other geometry, such as circles and arcs.
            switch (source)
            {
                case Curve c: Value = c; return true;
                case GH_Curve g: Value = g.Value; return true;
                case Line l: Value = new LineCurve(l); return true;
                case GH_Line g: Value = new LineCurve(g.Value); return true;
                default: return false;
            }
        }
    }

    /// <summary>A surface.</summary>
    public class GH_Surface : GH_Goo<Surface>
    {
        /// <summary>No surface.</summary>
        public GH_Surface() { }
        /// <summary>The surface <paramref name="surface"/>.</summary>
        public GH_Surface(Surface surface) : base(surface) { }
        public override string TypeName => "Surface";
        public override IGH_Goo Duplicate() => new GH_Surface((Surface)Value?.Duplicate());
        public override string ToString() => Value == null ? "Null Surface" : "Surface";
        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Surface s: Value = s; return true;
                case GH_Surface g: Value = g.Value; return true;
                case Brep b when b.Faces.Count == 1: Value = b.Faces[0]; return true;
                case GH_Brep g when g.Value != null && g.Value.Faces.Count == 1: Value = g.Value.Faces[0]; return true;
                default: return false;
            }
        }
    }

    /// <summary>A boundary representation.</summary>
    public class GH_Brep : GH_Goo<Brep>
    {
        /// <summary>No brep.</summary>
        public GH_Brep() { }
        /// <summary>The brep <paramref name="brep"/>.</summary>
        public GH_Brep(Brep brep) : base(brep) { }
        public override string TypeName => "Brep";
        public override IGH_Goo Duplicate() => new GH_Brep((Brep)Value?.Duplicate());
        public override string ToString() => Value == null ? "Null Brep" : "Brep";
        public override bool CastFrom(object source)
        {
            // In this stub, only a brep or brep goo is accepted. Grasshopper's brep goo also
            // converts other geometry, such as surfaces.
            switch (source)
            {
                case Brep b: Value = b; return true;
                case GH_Brep g: Value = g.Value; return true;
                default: return false;
            }
        }
    }

    /// <summary>A mesh.</summary>
    public class GH_Mesh : GH_Goo<Mesh>
    {
        /// <summary>No mesh.</summary>
        public GH_Mesh() { }
        /// <summary>The mesh <paramref name="mesh"/>.</summary>
        public GH_Mesh(Mesh mesh) : base(mesh) { }
        public override string TypeName => "Mesh";
        public override IGH_Goo Duplicate() => new GH_Mesh(Value?.DuplicateMesh());
        public override string ToString() => Value == null ? "Null Mesh" : "Mesh";
        public override bool CastFrom(object source)
        {
            // In this stub, only a mesh or mesh goo is accepted. Grasshopper's mesh goo also
            // meshes other geometry, such as breps.
            switch (source)
            {
                case Mesh m: Value = m; return true;
                case GH_Mesh g: Value = g.Value; return true;
                default: return false;
            }
        }
    }

    /// <summary>Any object that has no goo type of its own.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        /// <summary>A wrapper around <paramref name="value"/>.</summary>
        public GH_ObjectWrapper(object value) : base(value) { }
        public override string TypeName => Value == null ? "Null" : Value.GetType().Name;
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(Value);
        public override string ToString() => Value == null ? "Null" : Value.ToString();
        public override bool CastFrom(object source)
        {
            if (source == null) return false;
            Value = source is GH_ObjectWrapper w ? w.Value : source;
            return true;
        }
    }
}
