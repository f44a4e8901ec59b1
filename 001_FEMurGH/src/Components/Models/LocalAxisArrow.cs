using Rhino.Geometry;
using System.Drawing;

namespace FEMurGH.Components.Models
{
    /// <summary>
    /// Stores local axis arrow data for rendering
    /// </summary>
    internal class LocalAxisArrow
    {
        public Point3d Start { get; set; }
        public Point3d End { get; set; }
        public Color Color { get; set; }
        public string Label { get; set; }
    }
}
