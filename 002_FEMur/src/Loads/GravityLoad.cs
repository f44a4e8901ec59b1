/*
 * Models self-weight as a gravity acceleration vector, equal to Factor times a fixed 9810 mm/s²,
 * and turns it into a uniform distributed load on beam elements. GetGravityAcceleration scales
 * each component of Factor, and GetGravityMagnitude takes the Euclidean norm of that vector.
 * ToEquivalentElementLoad combines the acceleration with the beam's material density and
 * cross-section area. It reads the element's stored length and local axes, and if either is
 * missing it computes them from the supplied node list. Computing the axes calls CalcLocalAxis,
 * which changes the element as a side effect.
 */
using System;
using System.Collections.Generic;
using FEMur.Elements;
using FEMur.Nodes;
using FEMur.Geometry;
using FEMur.CrossSections;

namespace FEMur.Loads
{
    /// <summary>
    /// Represents gravity load that can be applied to structural elements.
    /// Typically used to apply self-weight based on material density and gravitational acceleration.
    ///
    /// The gravity acceleration is given by <see cref="Factor"/> scaled by
    /// <see cref="GRAVITY_ACCELERATION"/>. For beam elements it can be converted
    /// to an equivalent distributed element load using the material density
    /// and the cross-sectional area.
    /// </summary>
    public sealed class GravityLoad : Load
    {
        /// <summary>
        /// Gravitational acceleration in millimeters per second squared (mm/s²).
        /// </summary>
        public const double GRAVITY_ACCELERATION = 9810;

        /// <summary>
        /// Scaling factor for the gravity load, typically a unit vector representing the direction of gravity.
        /// This factor is used to apply the gravity load in the appropriate direction relative to the global axis.
        /// </summary>
        public Vector3 Factor { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GravityLoad"/> class.
        /// Creates a gravity load with default factor of (0, 0, -1).
        /// </summary>
        public GravityLoad() : base()
        {
            // The default points straight down the global Z axis, so the acceleration is (0, 0,
            // -9810) and the magnitude is 9810.
            Factor = new Vector3(0, 0, -1);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GravityLoad"/> class with the specified scaling factor.
        /// </summary>
        /// <param name="factor">Scaling factor for the gravity load.</param>
        public GravityLoad(Vector3 factor) : base()
        {
            // Factor is not normalized: a factor of (0, 0, -2) doubles the acceleration to -19620
            // mm/s².
            Factor = factor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GravityLoad"/> class with the specified scaling factors in X, Y, and Z directions.
        /// </summary>
        /// <param name="fx">Scaling factor in the X direction.</param>
        /// <param name="fy">Scaling factor in the Y direction.</param>
        /// <param name="fz">Scaling factor in the Z direction.</param>
        public GravityLoad(double fx, double fy, double fz) : base()
        {
            Factor = new Vector3(fx, fy, fz);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public GravityLoad(GravityLoad other) : base(other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            Factor = other.Factor;
        }

        /// <summary>
        /// Dispatch target for Load.DeepCopy; it builds the copy through the copy constructor, so
        /// the copy keeps the GravityLoad type and its Factor.
        /// </summary>
        internal override Load DeepCopyCore() => new GravityLoad(this);

        /// <summary>
        /// Gets the gravity acceleration vector based on the current factor.
        /// </summary>
        /// <returns>Gravity acceleration vector in mm/s² units.</returns>
        public Vector3 GetGravityAcceleration()
        {
            // Each component is scaled on its own, so Factor (0.5, 0, -1) gives (4905, 0, -9810).
            return new Vector3(
                Factor.X * GRAVITY_ACCELERATION,
                Factor.Y * GRAVITY_ACCELERATION,
                Factor.Z * GRAVITY_ACCELERATION
            );
        }

        /// <summary>
        /// Gets the gravity magnitude (absolute value of acceleration) based on the current factor.
        /// </summary>
        /// <returns>Gravity magnitude in mm/s² units.</returns>
        public double GetGravityMagnitude()
        {
            var acceleration = GetGravityAcceleration();
            // Euclidean length of the scaled vector, which equals 9810 times the length of Factor;
            // the default factor gives 9810.
            return Math.Sqrt(acceleration.X * acceleration.X +
                             acceleration.Y * acceleration.Y +
                             acceleration.Z * acceleration.Z);
        }

        /// <summary>
        /// Converts this gravity load to an equivalent element-based load.
        /// </summary>
        /// <param name="element">Element to calculate load for.</param>
        /// <param name="nodes">List of nodes to determine element orientation.</param>
        /// <returns>Element load vector in local coordinates (zero torque).</returns>
        public ElementLoad? ToEquivalentElementLoad(ElementBase element, List<Node> nodes)
        {
            // Null inputs give no load rather than an exception, so callers must treat null as
            // nothing to apply.
            if (element == null || nodes == null) return null;

            // Only BeamElement is supported
            if (element is not BeamElement beam) return null;

            var material = beam.Material;
            // A beam without a material throws, unlike the other unsupported cases here, which
            // return null.
            if (material == null) throw new InvalidOperationException($"BeamElement(Id={beam.Id}) requires a Material.");
            var density = material.Density;
            // A zero or negative density means the beam carries no self-weight, so no load is
            // produced.
            if (density <= 0) return null;

            var crossSection = beam.CrossSection;
            // Only CrossSection_Beam supplies an area here; any other section type, or a
            // non-positive area, produces no load.
            if (crossSection is not CrossSection_Beam beamCrossSection) return null;
            if (beamCrossSection.A <= 0) return null;

            // Cross-sectional area
            var area = beamCrossSection.A;

            // Ensure element has Length computed
            var elementLength = element.Length;
            // A non-positive stored length is treated as not yet computed, so the length is
            // rebuilt from the positions of the element's first two node ids.
            if (elementLength <= 0)
            {
                // compute from nodes
                var n0Index = nodes.FindIndex(n => n.Id == element.NodeIds[0]);
                var n1Index = nodes.FindIndex(n => n.Id == element.NodeIds[1]);
                // If either end node is missing from the list, the length cannot be found and no
                // load is returned.
                if (n0Index < 0 || n1Index < 0) return null;
                var a = nodes[n0Index];
                var b = nodes[n1Index];
                var dx = b.Position.X - a.Position.X;
                var dy = b.Position.Y - a.Position.Y;
                var dz = b.Position.Z - a.Position.Z;
                // Straight-line distance between the end nodes; nodes at (0,0,0) and (3000,4000,0)
                // give 5000.
                elementLength = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
            // Stops coincident end nodes, whose near-zero length cannot define the beam's
            // direction.
            if (elementLength <= 1e-10) return null;

            // Mass per length = density * A
            var massPerLength = density * area;
            // Force per unit length is density times area times acceleration, with every component
            // scaled by 1e-3. With density times area equal to 2 and the default factor, Z is 2 *
            // -9810 * 0.001 = -19.62, and X and Y are zero.
            var gravity = GetGravityAcceleration(); // mm/s^2

            // Force per unit length = mass per length * acceleration * 1e-3
            var forcePerLength = new Vector3(
                massPerLength * gravity.X * 1e-3,
                massPerLength * gravity.Y * 0.001,
                massPerLength * gravity.Z * 0.001
            );

            // Get local coordinate system (if not computed, compute on the fly)
            if (!element.TryGetLocalCoordinateSystem(out var localX, out var localY, out var localZ) ||
                localX == null || localY == null || localZ == null)
            {
                // attempt to compute
                element.CalcLocalAxis(nodes);
                // Second attempt, made after CalcLocalAxis; if the axes still cannot be read, no
                // load is produced rather than one in an undefined orientation.
                if (!element.TryGetLocalCoordinateSystem(out localX, out localY, out localZ) ||
                    localX == null || localY == null || localZ == null) return null;
            }

            // Transform global gravity load to local coordinates
            var localForceX = localX[0] * forcePerLength.X + localX[1] * forcePerLength.Y + localX[2] * forcePerLength.Z;
            // Each local component, this one and its neighbours, is the dot product of the global
            // force per length with one local axis. For a beam whose local z is (0,0,1), the whole
            // -19.62 goes into the local Z component.
            var localForceY = localY[0] * forcePerLength.X + localY[1] * forcePerLength.Y + localY[2] * forcePerLength.Z;
            var localForceZ = localZ[0] * forcePerLength.X + localZ[1] * forcePerLength.Y + localZ[2] * forcePerLength.Z;

            var localForce = new Vector3(localForceX, localForceY, localForceZ);
            // The equivalent load has no distributed torque; only the force components can be
            // non-zero.
            var localTorque = new Vector3(0, 0, 0);

            // Create and return element load
            return new ElementLoad(element.Id, localForce, localTorque, local: true);
        }

        public override string ToString()
        {
            var gravityAccel = GetGravityAcceleration();
            var magnitude = GetGravityMagnitude();
            // Acceleration and magnitude are divided by 1000 to print m/s², so the default factor
            // shows (0.000, 0.000, -9.810) with magnitude 9.810.
            return $"GravityLoad[{LoadCase}](Factor:{Factor}, " +
                   $"Acceleration:({gravityAccel.X / 1000.0:F3}, {gravityAccel.Y / 1000.0:F3}, {gravityAccel.Z / 1000.0:F3}) m/s², " +
                   $"Magnitude:{magnitude / 1000.0:F3} m/s²)";
        }
    }
}
