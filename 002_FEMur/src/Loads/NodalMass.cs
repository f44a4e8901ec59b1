/*
 * Represents a lumped mass with three translational and three rotational components, located by
 * node id, node object or position. It is flagged as an analysis setting and given the _NODALMASS
 * case, so grouping skips it. GetMassForDof maps a DOF index from 0 to 5 onto the Mass and Inertia
 * vectors. HasAnyMass and HasNegativeComponent scan those six values through it. The location
 * fields and their rules come from PointAction.
 */
using FEMur.Geometry;
using FEMur.Nodes;

namespace FEMur.Loads
{
    /// <summary>
    /// Discrete translational and rotational mass applied at a point.
    /// </summary>
    /// <remarks>
    /// NodalMass is an analysis setting — it has no physical action of its
    /// own, which is reported via <see cref="IsAnalysisSetting"/>.
    /// </remarks>
    public sealed class NodalMass : PointAction
    {
        /// <summary>
        /// Special load case name used to identify nodal masses in the analysis system.
        /// </summary>
        public const string AnalysisSettingLoadCase = "_NODALMASS";

        /// <summary>
        /// Translational mass per global direction, read as indices 0 to 2 in GetMassForDof.
        /// </summary>
        public Vector3 Mass { get; set; }
        /// <summary>
        /// Rotational inertia per axis, read as indices 3 to 5 in GetMassForDof.
        /// </summary>
        public Vector3 Inertia { get; set; }

        /// <inheritdoc />
        public override bool IsAnalysisSetting => true;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodalMass"/> class.
        /// </summary>
        public NodalMass() : base()
        {
            // Every constructor except the copy constructor sets it, either here or through
            // Initialize.
            LoadCase = AnalysisSettingLoadCase; // Special case name for nodal masses
        }

        public NodalMass(Point3 position, Vector3 mass, Vector3 inertia) : base(position)
        {
            // Position-based form: the base sets NodeId to -1, and the position locates the mass.
            Initialize(mass, inertia);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodalMass"/> class.
        /// </summary>
        public NodalMass(Point3 position, Vector3 mass) : this(position, mass, new Vector3(0, 0, 0))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodalMass"/> class.
        /// </summary>
        public NodalMass(int nodeId, Vector3 mass, Vector3 inertia) : base(nodeId)
        {
            Initialize(mass, inertia);
        }

        /// <summary>
        /// The two-argument overloads pass zero inertia, so only translational mass is set.
        /// </summary>
        public NodalMass(int nodeId, Vector3 mass) : this(nodeId, mass, new Vector3(0, 0, 0))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodalMass"/> class.
        /// </summary>
        public NodalMass(Node node, Vector3 mass, Vector3 inertia) : base(node)
        {
            Initialize(mass, inertia);
        }

        public NodalMass(Node node, Vector3 mass) : this(node, mass, new Vector3(0, 0, 0))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodalMass"/> class.
        /// </summary>
        public NodalMass(NodalMass other) : base(other)
        {
            if (other == null) throw new System.ArgumentNullException(nameof(other));
            Mass = other.Mass;
            Inertia = other.Inertia;
        }

        /// <summary>
        /// Shared by the three full constructors; it must set LoadCase because the base
        /// constructors leave it at "DL".
        /// </summary>
        void Initialize(Vector3 mass, Vector3 inertia)
        {
            Mass = mass;
            Inertia = inertia;
            LoadCase = AnalysisSettingLoadCase; // Special case name for nodal mass
        }

        /// <summary>
        /// Extracts the mass component for a specific local degree of freedom (DOF).
        /// </summary>
        /// <param name="localDof">The local degree of freedom index (0-5). 0: X, 1: Y, 2: Z, 3: RX, 4: RY, 5: RZ.</param>
        /// <returns>The mass value for the specified DOF.</returns>
        public double GetMassForDof(int localDof)
        {
            // Indices outside 0 to 5 return 0.0 rather than throwing; index 4, for example,
            // returns Inertia.Y.
            switch (localDof)
            {
                case 0: return Mass.X;    // Dof::TransX
                case 1: return Mass.Y;    // Dof::TransY
                case 2: return Mass.Z;    // Dof::TransZ
                case 3: return Inertia.X; // Dof::RotX
                case 4: return Inertia.Y; // Dof::RotY
                case 5: return Inertia.Z; // Dof::RotZ
                default: return 0.0;
            }
        }

        /// <summary>
        /// Checks if the nodal mass contains any non-zero mass or inertia values.
        /// </summary>
        /// <returns>True if at least one mass or inertia component is non-zero, otherwise false.</returns>
        public bool HasAnyMass()
        {
            for (int i = 0; i < 6; i++)
            {
                // Any non-zero component counts, negative values included; a NaN component also
                // counts, because NaN != 0.0 is true.
                if (GetMassForDof(i) != 0.0) return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether any component of the nodal mass is negative.
        /// </summary>
        /// <returns>True if at least one component is negative, otherwise false.</returns>
        public bool HasNegativeComponent()
        {
            for (int i = 0; i < 6; i++)
            {
                // NaN compares false with < 0, so a NaN component is not reported here.
                if (GetMassForDof(i) < 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        internal override Load DeepCopyCore() => new NodalMass(this);

        /// <summary>
        /// Returns a string representation of this NodalMass instance.
        /// </summary>
        public override string ToString()
        {
            // A stored position takes precedence over NodeId in the label, since position-based
            // masses carry NodeId -1.
            string positionStr = Position.HasValue
                ? $"Position=({Position.Value.X:F2}, {Position.Value.Y:F2}, {Position.Value.Z:F2})"
                : $"NodeId={NodeId}";

            string massStr = $"Mass=({Mass.X:G4}, {Mass.Y:G4}, {Mass.Z:G4}) kg";
            string inertiaStr = $"Inertia=({Inertia.X:G4}, {Inertia.Y:G4}, {Inertia.Z:G4}) kg*mm^2";

            return $"NodalMass at {positionStr}, {massStr}, {inertiaStr}";
        }
    }
}
