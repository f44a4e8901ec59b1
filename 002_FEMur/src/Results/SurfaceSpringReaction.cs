/*
 * A data holder for one surface spring's reaction at one element node. Combine sums its forces and
 * pressure across cases, keeps the first area and ANDs the contact flag.
 */
namespace FEMur.Results
{
    /// <summary>
    /// Reaction force (N) and normal pressure (N/mm²) of a surface spring at one node of an element.
    /// </summary>
    public sealed class SurfaceSpringReaction
    {
        public int ElementId { get; set; }
        public int NodeId { get; set; }
        /// <summary>
        /// In mm², as ToString shows; it is not summed when cases are combined.
        /// </summary>
        public double TributaryArea { get; set; }

        /// <summary>Reaction force components in N.</summary>
        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }

        /// <summary>Normal pressure in N/mm² (= MPa).</summary>
        public double NormalPressure { get; set; }

        /// <summary>False when the node has separated from the support.</summary>
        public bool IsInContact { get; set; } = true;

        public override string ToString()
        {
            // A suffix is added only for separated nodes, so a node in contact prints with no
            // state text.
            string state = IsInContact ? "" : ", separated";
            return $"SurfaceSpring(Element {ElementId}, Node {NodeId}): " +
                   $"F=({Fx:F3}, {Fy:F3}, {Fz:F3}) N, p={NormalPressure:E3} N/mm², A={TributaryArea:F1} mm²{state}";
        }
    }
}
