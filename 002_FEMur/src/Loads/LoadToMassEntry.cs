/*
 * Pairs a load case name with the factor LoadToMass applies to it; the parameterless constructor
 * leaves the name null and the factor at 1.0.
 */
namespace FEMur.Loads
{
    /// <summary>
    /// Represents a single load case entry with its multiplication factor for LoadToMass conversion.
    /// </summary>
    public sealed class LoadToMassEntry
    {
        /// <summary>
        /// The name of the load case.
        /// </summary>
        public string LoadCaseName { get; set; }

        /// <summary>
        /// The multiplication factor for this load case. Default is 1.0.
        /// </summary>
        public double Factor { get; set; } = 1.0;

        /// <summary>
        /// Initializes a new instance of the LoadToMassEntry class.
        /// </summary>
        public LoadToMassEntry()
        {
        }

        /// <summary>
        /// Initializes a new instance of the LoadToMassEntry class.
        /// </summary>
        /// <param name="loadCaseName">The name of the load case.</param>
        /// <param name="factor">The multiplication factor.</param>
        public LoadToMassEntry(string loadCaseName, double factor)
        {
            // Stores the name as given, without trimming or a null check; TryBuildEntries passes
            // names that are already trimmed.
            LoadCaseName = loadCaseName;
            Factor = factor;
        }

        /// <summary>
        /// Returns a string representation of the entry.
        /// </summary>
        public override string ToString() => $"{LoadCaseName} × {Factor:F2}";
    }
}
