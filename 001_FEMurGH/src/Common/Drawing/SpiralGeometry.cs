/*
 * Geometry of the rotational spring symbol that JointRenderer draws at an element end whose
 * rotation is held by a spring: a flat spiral round the rotation axis, like a clock spring.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// Builds spiral polylines for joint symbols.
    /// </summary>
    internal static class SpiralGeometry
    {
        /// <summary>Number of full turns of the spring symbol.</summary>
        private const double Turns = 2.5;

        /// <summary>Polyline points per full turn.</summary>
        private const int PointsPerTurn = 24;

        /// <summary>
        /// Archimedean spiral in the plane through <paramref name="center"/> normal to
        /// <paramref name="axis"/>: it starts at the centre and winds outwards to the radius
        /// <paramref name="size"/>.
        /// </summary>
        public static Polyline CreateRotationalSpringSymbol(Point3d center, Vector3d axis, double size)
        {
            var plane = new Plane(center, axis);
            int count = (int)Math.Ceiling(Turns * PointsPerTurn);
            var points = new List<Point3d>(count + 1);
            for (int i = 0; i <= count; i++)
            {
                double t = i / (double)count;
                double angle = t * Turns * 2.0 * Math.PI;
                double radius = t * size;
                points.Add(plane.PointAt(radius * Math.Cos(angle), radius * Math.Sin(angle)));
            }
            return new Polyline(points);
        }
    }
}
