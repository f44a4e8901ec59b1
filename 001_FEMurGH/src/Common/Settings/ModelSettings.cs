/*
 * Holds model-building options: the node merge tolerance, the rigid diaphragm regions with their
 * own tolerances, and two element-splitting flags. Duplicate makes a deep copy, duplicating each
 * diaphragm and its surface so the copy can be edited without touching the original.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace FEMurGH.Common.Settings
{
    public class ModelSettings
    {
        public const double DefaultNodeToleranceValue = 0.001;

        public double NodeTolerance { get; set; } = DefaultNodeToleranceValue;
        public List<RigidDiaphragmSetting> RigidDiaphragms { get; set; } = new List<RigidDiaphragmSetting>();
        public bool SplitElementsAtNodes { get; set; }
        public bool SplitElementsAtIntersections { get; set; }

        public ModelSettings() { }
        public ModelSettings(double nodeTolerance)
        {
            NodeTolerance = nodeTolerance;
        }

        public ModelSettings(double nodeTolerance, List<RigidDiaphragmSetting> rigidDiaphragms)
        {
            NodeTolerance = nodeTolerance;
            // A null list becomes an empty one, so this constructor leaves RigidDiaphragms
            // non-null. The setter still accepts null, which both Duplicate and ToString tolerate.
            RigidDiaphragms = rigidDiaphragms ?? new List<RigidDiaphragmSetting>();
        }

        public ModelSettings Duplicate()
        {
            return new ModelSettings(
                NodeTolerance,
                RigidDiaphragms?.Select(d => d.Duplicate()).ToList() ?? new List<RigidDiaphragmSetting>()
            )
            {
                // The split flags are not constructor parameters, so they are copied through the
                // object initializer.
                SplitElementsAtNodes = this.SplitElementsAtNodes,
                SplitElementsAtIntersections = this.SplitElementsAtIntersections,
            };
        }

        public override string ToString()
        {
            // E3 prints the tolerance in scientific notation with three decimals, so the default
            // prints as 1.000E-003.
            return $"ModelSettings (NodeTolerance: {NodeTolerance:E3}, RigidDiaphragms: {RigidDiaphragms?.Count ?? 0}, " +
                $"IntersectNodes: {SplitElementsAtNodes}, IntersectElements: {SplitElementsAtIntersections})";
        }
    }

    public class RigidDiaphragmSetting
    {
        public const double DefaultTolerance = 1.0;

        public Surface Surface { get; set; }
        public double Tolerance { get; set; } = DefaultTolerance;

        public RigidDiaphragmSetting() { }
        public RigidDiaphragmSetting(Surface surface, double tolerance)
        {
            Surface = surface;
            Tolerance = tolerance;
        }

        public RigidDiaphragmSetting Duplicate()
        {
            // Surface?.Duplicate() gives the copy its own surface geometry; a null surface stays
            // null.
            return new RigidDiaphragmSetting(
                Surface?.Duplicate() as Surface,
                Tolerance
            );
        }

        public override string ToString()
        {
            // Tolerance is shown with up to three decimals and trailing zeros dropped, so 1.0
            // prints as 1.
            return $"RigidDiaphragm (Tolerance: {Tolerance:0.###} mm)";
        }
    }
}
