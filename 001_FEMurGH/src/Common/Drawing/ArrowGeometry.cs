/*
 * Plain data for one arrow to draw: endpoints, direction, magnitude, color and label, with no
 * behavior of its own.
 */
using Rhino.Geometry;
using System.Drawing;

namespace FEMurGH.Common.Drawing
{
    public class ArrowGeometry
    {
        public Point3d Start { get; set; }
        public Point3d End { get; set; }
        public Vector3d Direction { get; set; }
        public double Magnitude { get; set; }
        public Color Color { get; set; }
        public string Label { get; set; }
    }
}
