/*
 * Stand-in for the host (Grasshopper): the built-in parameters that a component's Add...Parameter calls
 * create. Each holds goo of its data type (the generic one any goo).
 */
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>Contains a collection of boolean values.</summary>
    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
    }

    /// <summary>Contains a collection of integer numbers.</summary>
    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
    }

    /// <summary>Contains a collection of floating point numbers.</summary>
    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
    }

    /// <summary>Contains a collection of text fragments.</summary>
    public class Param_String : GH_PersistentParam<GH_String>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
    }

    /// <summary>Contains a collection of vectors.</summary>
    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Vector() : base("Vector", "Vec", "Contains a collection of vectors", "Params", "Geometry") { }
    }

    /// <summary>Contains a collection of points.</summary>
    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Point() : base("Point", "Pt", "Contains a collection of points", "Params", "Geometry") { }
    }

    /// <summary>Contains a collection of line segments.</summary>
    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Line() : base("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry") { }
    }

    /// <summary>Contains a collection of curves.</summary>
    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of curves", "Params", "Geometry") { }
    }

    /// <summary>Contains a collection of surfaces.</summary>
    public class Param_Surface : GH_PersistentParam<GH_Surface>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Surface() : base("Surface", "Srf", "Contains a collection of surfaces", "Params", "Geometry") { }
    }

    /// <summary>Contains a collection of breps.</summary>
    public class Param_Brep : GH_PersistentParam<GH_Brep>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Brep() : base("Brep", "Brep", "Contains a collection of breps", "Params", "Geometry") { }
    }

    /// <summary>Contains a collection of meshes.</summary>
    public class Param_Mesh : GH_PersistentParam<GH_Mesh>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of meshes", "Params", "Geometry") { }
    }

    /// <summary>Contains a collection of data of any kind.</summary>
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of data of any kind", "Params", "Primitive") { }
    }

}
