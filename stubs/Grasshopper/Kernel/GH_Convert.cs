/*
 * Stand-in for the host (Grasshopper): conversions. ToRectangle rounds a canvas rectangle to whole pixels;
 * the internal helpers wrap a plain value in the goo the host would choose and cast goo to a requested type
 * (the rules GH_StructureIterator and GH_Param use).
 */
using System;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>Conversions between host types.</summary>
    public static class GH_Convert
    {
        /// <summary>The rectangle rounded to whole pixels.</summary>
        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);

        /// <summary>The goo the host wraps <paramref name="data"/> in: its own goo type when it has one, else an object wrapper.</summary>
        internal static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case bool b: return new GH_Boolean(b);
                case string s: return new GH_String(s);
                case Point3d p: return new GH_Point(p);
                case Vector3d v: return new GH_Vector(v);
                case Line l: return new GH_Line(l);
                case Curve c: return new GH_Curve(c);
                case Brep b: return new GH_Brep(b);
                case Surface s: return new GH_Surface(s);
                case Mesh m: return new GH_Mesh(m);
                default: return new GH_ObjectWrapper(data);
            }
        }

        /// <summary>Casts <paramref name="goo"/> to <typeparamref name="T"/>: the goo itself, its CastTo, or a new goo of type T casting from it.</summary>
        internal static bool TryCastGoo<T>(IGH_Goo goo, out T value)
        {
            value = default;
            if (goo == null) return false;
            if (goo is T same)
            {
                value = same;
                return true;
            }
            if (goo.CastTo(ref value)) return true;
            Type t = typeof(T);
            if (typeof(IGH_Goo).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var target = (IGH_Goo)Activator.CreateInstance(t);
                object raw = goo.ScriptVariable();
                if (target.CastFrom(goo) || (raw != null && target.CastFrom(raw)))
                {
                    value = (T)target;
                    return true;
                }
            }
            value = default;
            return false;
        }
    }
}
