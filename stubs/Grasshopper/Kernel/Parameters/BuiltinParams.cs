/*
 * Stand-in for the host (Grasshopper): the built-in parameters that a component's Add...Parameter calls
 * create. Each holds goo of its data type (the generic one any goo); the stand-in has no prompts, so both
 * prompts cancel. Type identities are the stand-in's own.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>Contains a collection of boolean values.</summary>
    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("e124f352-a41a-432e-90f8-a24cfa3fc5cb");
        protected override GH_GetterResult Prompt_Singular(ref GH_Boolean value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Boolean> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of integer numbers.</summary>
    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("996ac69a-201b-458a-aef7-466e86a21733");
        protected override GH_GetterResult Prompt_Singular(ref GH_Integer value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Integer> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of floating point numbers.</summary>
    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("95c37377-648d-4a1d-b30e-a70e5e786848");
        protected override GH_GetterResult Prompt_Singular(ref GH_Number value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Number> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of text fragments.</summary>
    public class Param_String : GH_PersistentParam<GH_String>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("9f08bf5b-bfa8-45ac-948e-76e745fafc9d");
        protected override GH_GetterResult Prompt_Singular(ref GH_String value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_String> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of vectors.</summary>
    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Vector() : base("Vector", "Vec", "Contains a collection of vectors", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("d99f3a68-e627-4981-9e82-e7b073200af1");
        protected override GH_GetterResult Prompt_Singular(ref GH_Vector value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Vector> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of points.</summary>
    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Point() : base("Point", "Pt", "Contains a collection of points", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("51dd78ab-6a45-4c1a-8015-d0caffdb8ccd");
        protected override GH_GetterResult Prompt_Singular(ref GH_Point value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Point> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of line segments.</summary>
    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Line() : base("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("51bd6f6a-f488-4f42-8c4a-fd726b2304ff");
        protected override GH_GetterResult Prompt_Singular(ref GH_Line value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Line> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of curves.</summary>
    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of curves", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("21716fcb-e2d8-4ce7-8ca7-4d0787b32b7b");
        protected override GH_GetterResult Prompt_Singular(ref GH_Curve value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Curve> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of surfaces.</summary>
    public class Param_Surface : GH_PersistentParam<GH_Surface>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Surface() : base("Surface", "Srf", "Contains a collection of surfaces", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("c2d99426-6134-4f20-a14a-d783b1e34dd5");
        protected override GH_GetterResult Prompt_Singular(ref GH_Surface value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Surface> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of breps.</summary>
    public class Param_Brep : GH_PersistentParam<GH_Brep>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Brep() : base("Brep", "Brep", "Contains a collection of breps", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("b49b0720-4ddb-401e-82e9-a23fe2df2136");
        protected override GH_GetterResult Prompt_Singular(ref GH_Brep value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Brep> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of meshes.</summary>
    public class Param_Mesh : GH_PersistentParam<GH_Mesh>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of meshes", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("e3a53aa3-f31e-407f-ac6b-ea713773b90b");
        protected override GH_GetterResult Prompt_Singular(ref GH_Mesh value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Mesh> values) => GH_GetterResult.cancel;
    }

    /// <summary>Contains a collection of data of any kind.</summary>
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        /// <summary>A parameter with the default names.</summary>
        public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of data of any kind", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("926600a6-3972-4b4e-b784-4c2ee0ab13e0");
        protected override GH_GetterResult Prompt_Singular(ref IGH_Goo value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<IGH_Goo> values) => GH_GetterResult.cancel;
    }

}
