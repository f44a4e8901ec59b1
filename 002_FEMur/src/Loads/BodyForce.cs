/*
 * Describes a uniform acceleration load. A direction-and-magnitude Factor is multiplied by 9810
 * mm/s² in GetGravityAcceleration to give the acceleration vector. The load also carries an
 * optional node list and flags that choose which mass contributions to use. Instances are
 * duplicated through the copy constructor, which DeepCopyCore calls, so any new property must also
 * be copied there.
 */
using System;
using System.Collections.Generic;

namespace FEMur.Loads
{
    /// <summary>
    /// Represents a body force load applied uniformly across the structure.
    /// Body forces are distributed uniformly across all elements, typically used for gravity or centrifugal loads.
    /// </summary>
    public sealed class BodyForce : Load
    {
        /// <summary>
        /// Standard gravitational acceleration in millimeters per second squared.
        /// </summary>
        public const double GRAVITY_ACCELERATION = 9810.0;

        /// <summary>
        /// The factor used to magnify the load from its base unit.
        /// For gravity, this is typically multiplied by the gravitational acceleration.
        /// </summary>
        public Geometry.Vector3 Factor { get; set; }

        /// <summary>
        /// Whether to use generalized mass (true) or averaged nodal mass (false) when converting body force to nodal forces.
        /// </summary>
        public bool UseGMass { get; set; }

        /// <summary>
        /// Optional list of node IDs for selective application.
        /// </summary>
        public List<int> NodeList { get; set; } = new List<int>();

        /// <summary>
        /// Whether to use translational mass from nodes during calculation.
        /// True = include nodal translational mass, False = exclude nodal translational mass.
        /// </summary>
        public bool UseNMass { get; set; } = true;

        /// <summary>
        /// Whether to use translational mass from element edges during mass calculation.
        /// True = include edge translational mass, False = exclude edge translational mass.
        /// </summary>
        public bool UseLMass { get; set; } = true;

        /// <summary>
        /// Whether to use translational mass from element surfaces during mass calculation.
        /// True = include surface translational mass, False = exclude surface translational mass.
        /// </summary>
        public bool UseSMass { get; set; } = true;

        /// <summary>
        /// Creates a new instance of the BodyForce class with default values.
        /// </summary>
        public BodyForce()
        {
            // The default has unit magnitude and points down the global Z axis, so
            // GetGravityAcceleration returns (0, 0, -9810).
            Factor = new Geometry.Vector3(0, 0, -1.0);
        }

        /// <summary>
        /// Creates a new instance of the BodyForce class with the specified factor.
        /// </summary>
        /// <param name="factor">The factor vector.</param>
        public BodyForce(Geometry.Vector3 factor)
        {
            Factor = factor;
        }

        /// <summary>
        /// Creates a new instance of the BodyForce class with the specified factor components.
        /// </summary>
        /// <param name="fx">Factor along the x-axis.</param>
        /// <param name="fy">Factor along the y-axis.</param>
        /// <param name="fz">Factor along the z-axis.</param>
        public BodyForce(double fx, double fy, double fz)
        {
            Factor = new Geometry.Vector3(fx, fy, fz);
        }

        /// <summary>
        /// Creates a new instance of the BodyForce class from an existing instance.
        /// </summary>
        /// <param name="other">The BodyForce instance to copy.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="other"/> is null.</exception>
        public BodyForce(BodyForce other)
            : base(other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            Factor = other.Factor;
            // The node list is copied into a new List, so adding or removing IDs on the copy
            // leaves the source's list unchanged; every other member is assigned directly.
            NodeList = new List<int>(other.NodeList);
            UseNMass = other.UseNMass;
            UseLMass = other.UseLMass;
            UseSMass = other.UseSMass;
            UseGMass = other.UseGMass;
        }

        /// <summary>
        /// Clones through the copy constructor, so the result has its own NodeList and the same
        /// factor and mass flags.
        /// </summary>
        internal override Load DeepCopyCore()
        {
            return new BodyForce(this);
        }

        /// <summary>
        /// Gets the standard gravitational acceleration combined with the factor.
        /// </summary>
        /// <returns>The combined acceleration vector in millimeters per second squared.</returns>
        public Geometry.Vector3 GetGravityAcceleration()
        {
            // Each factor component is scaled on its own by the constant; for example, a factor of
            // (0.2, 0, -1) yields (1962, 0, -9810) mm/s².
            return new Geometry.Vector3(
                Factor.X * GRAVITY_ACCELERATION,
                Factor.Y * GRAVITY_ACCELERATION,
                Factor.Z * GRAVITY_ACCELERATION);
        }

        /// <summary>
        /// Returns a string representation of the body force.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            Geometry.Vector3 accel = GetGravityAcceleration();
            // The components are divided by 1000 to print in m/s² with three decimals, so the
            // default factor prints as (0.000, 0.000, -9.810).
            return $"BodyForce[{LoadCase}](Factor:{Factor}, Accel:({accel.X / 1000:F3}, {accel.Y / 1000:F3}, {accel.Z / 1000:F3}) m/s²)";
        }
    }
}
