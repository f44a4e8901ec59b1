using System;
using FEMur.Elements;
using FEMur.Elements.Shell;
using FEMur.Geometry;


namespace FEMur.Loads
{
    /// <summary>
    /// Uniform pressure applied over the face of a <see cref="ShellElement"/>.
    /// </summary>
    /// <remarks>
    /// The pressure is given in N/mm². It is converted into nodal forces with weights
    /// <c>TrueArea * wᵢ</c>, where wᵢ are the shape-function weights of the face.
    /// </remarks>
    public sealed class SurfaceLoad : Load
    {
        /// <summary>Id of the target element. <c>-1</c> while the <see cref="Centroid"/> is undecided.</summary>
        public int ElementId { get; set; } = -1;

        /// <summary>
        /// Centroid of the target area, used to find the target element when
        /// <see cref="ElementId"/> is not set.
        /// </summary>
        public Point3? Centroid { get; set; }

        /// <summary>Pressure vector in N/mm², along the global axes or the face local axes (<see cref="Local"/>).</summary>
        public Vector3 Pressure { get; set; }

        /// <summary>True when <see cref="Pressure"/> is expressed in the element local coordinates.</summary>
        public bool Local { get; set; }

        public SurfaceLoad() { }

        /// <summary>Surface load on a known element.</summary>
        public SurfaceLoad(int elementId, Vector3 pressure, bool local = false, string loadCase = "DL")
            : base(loadCase)
        {
            ElementId = elementId;
            Pressure = pressure;
            Local = local;
        }

        /// <summary>Surface load located by the centroid <paramref name="centroid"/>.</summary>
        public SurfaceLoad(Point3 centroid, Vector3 pressure, bool local = false, string loadCase = "DL")
            : base(loadCase)
        {
            Centroid = centroid;
            Pressure = pressure;
            Local = local;
        }

        /// <summary>Copy constructor.</summary>
        public SurfaceLoad(SurfaceLoad other) : base(other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            ElementId = other.ElementId;
            Centroid = other.Centroid;
            Pressure = other.Pressure;
            Local = other.Local;
        }

        /// <summary>
        /// Resolve the pressure to global axes. If <see cref="Local"/> is false or any axis
        /// array is missing or not of length 3, the raw pressure is returned unchanged.
        /// </summary>
        public Vector3 ResolveGlobalPressure(double[] ex, double[] ey, double[] ez)
        {
            if (!Local) return Pressure;
            if (ex == null || ey == null || ez == null || ex.Length != 3 || ey.Length != 3 || ez.Length != 3)
                return Pressure;

            double x = Pressure.X * ex[0] + Pressure.Y * ey[0] + Pressure.Z * ez[0];
            double y = Pressure.X * ex[1] + Pressure.Y * ey[1] + Pressure.Z * ez[1];
            double z = Pressure.X * ex[2] + Pressure.Y * ey[2] + Pressure.Z * ez[2];
            return new Vector3(x, y, z);
        }

        internal override Load DeepCopyCore() { return new SurfaceLoad(this); }

        public override string ToString()
        {
            string target = ElementId >= 0
                ? $"ElementId={ElementId}"
                : (Centroid == null ? "unresolved" : $"Centroid={Centroid.Value}");
            string axes = Local ? "local" : "global";
            return $"SurfaceLoad({target}, Pressure=({Pressure.X:E3}, {Pressure.Y:E3}, {Pressure.Z:E3}) N/mm² [{axes}], LoadCase={LoadCase})";
        }
    }

    /// <summary>
    /// Internal helper turning a <see cref="SurfaceLoad"/> into nodal forces.
    /// </summary>
    internal static class SurfaceLoadCalculator
    {
        /// <summary>Shape-function weights of the face (alias of <see cref="ShellTributaryArea.CalcShapeFunctionWeights"/>).</summary>
        internal static double[] CalcShapeFunctionWeights(ShellLocalFrame frame)
            => ShellTributaryArea.CalcShapeFunctionWeights(frame);

        /// <summary>Pressure resolved to global axes: the raw pressure for global loads, its coordinate-transformed form for local loads.</summary>
        internal static Vector3 ResolveGlobalPressure(SurfaceLoad load, ShellLocalFrame frame)
        {
            if (load == null) throw new ArgumentNullException(nameof(load));
            if (frame == null) throw new ArgumentNullException(nameof(frame));
            return load.ResolveGlobalPressure(frame.Ex, frame.Ey, frame.Ez);
        }

        /// <summary>
        /// Nodal forces (global axes, concentrated forces) of <paramref name="load"/> on
        /// <paramref name="element"/>.
        /// </summary>
        internal static Vector3[] CalcGlobalNodalForces(SurfaceLoad load, ShellElement element, ShellLocalFrame frame)
        {
            if (load == null) throw new ArgumentNullException(nameof(load));
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (frame == null) throw new ArgumentNullException(nameof(frame));

            Vector3 p = ResolveGlobalPressure(load, frame);
            double[] w = CalcShapeFunctionWeights(frame);
            double area = frame.TrueArea;

            var nodalForces = new Vector3[frame.NodeCount];
            for (int i = 0; i < frame.NodeCount; i++)
            {
                double f = w[i] * area;
                nodalForces[i] = new Vector3(p.X * f, p.Y * f, p.Z * f);
            }
            return nodalForces;
        }
    }
}
