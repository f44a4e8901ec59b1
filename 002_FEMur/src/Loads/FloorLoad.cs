/*
 * Holds a floor pressure load given as a corner polygon with pressure, mode, direction and a
 * local-axis flag, and makes independent copies of it through the copy constructor that
 * DeepCopyCore calls.
 */
using System;
using System.Collections.Generic;
using FEMur.Geometry;

namespace FEMur.Loads
{
    /// <summary>
    /// Planar floor pressure load defined by its corner points.
    /// </summary>
    public sealed class FloorLoad : Load
    {
        /// <summary>
        /// Units are N/mm2, as ToString reports them.
        /// </summary>
        public double Pressure { get; set; }
        public FloorLoadMode Mode { get; set; }
        public List<Point3> Corners { get; set; } = new List<Point3>();
        /// <summary>
        /// Defaults to the negative Z direction when not set.
        /// </summary>
        public Vector3 Direction { get; set; } = new Vector3(0, 0, -1);
        public bool IsLocal { get; set; }
        /// <summary>
        /// Not set by the value constructor; only the copy constructor carries it over.
        /// </summary>
        public bool IsExpanded { get; set; }

        public FloorLoad() { }

        public FloorLoad(
            List<Point3> corners,
            double pressure,
            FloorLoadMode mode,
            Vector3 direction,
            bool isLocal,
            string loadCase = "DL")
            : base(loadCase)
        {
            if (corners == null)
                throw new ArgumentNullException(nameof(corners));
            // The list is copied, so later edits to the caller's list do not change this load.
            Corners = new List<Point3>(corners);
            Pressure = pressure;
            Mode = mode;
            Direction = direction;
            IsLocal = isLocal;
        }

        public FloorLoad(FloorLoad other) : base(other)
        {
            // A null corner list in the source becomes an empty list in the copy.
            Corners = other.Corners != null
                ? new List<Point3>(other.Corners)
                : new List<Point3>();
            Pressure = other.Pressure;
            Mode = other.Mode;
            Direction = other.Direction;
            IsLocal = other.IsLocal;
            IsExpanded = other.IsExpanded;
        }

        internal override Load DeepCopyCore() => new FloorLoad(this);

        public override string ToString()
            => $"FloorLoad[{LoadCase}](Corners:{Corners?.Count ?? 0}, Pressure:{Pressure} N/mm2, Mode:{Mode}, Direction:{Direction}, IsLocal:{IsLocal})";
    }
}
