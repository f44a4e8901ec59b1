/*
 * Stand-in for the host (RhinoCommon): Circle, Arc and Rectangle3d, with their exact NURBS forms
 * (rational quadratic arcs of at most 90 degrees each). Only the members that the plug-in, the example and
 * the tests call.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>A circle: centre at the plane origin, in the plane.</summary>
    public struct Circle
    {
        /// <summary>Creates the circle of <paramref name="radius"/> about the origin of <paramref name="plane"/>.</summary>
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        /// <summary>The plane; its origin is the centre.</summary>
        public Plane Plane { get; set; }

        /// <summary>Radius.</summary>
        public double Radius { get; set; }

        /// <summary>The full circle as a closed rational quadratic NURBS curve starting on the plane's X axis;
        /// domain [0, 2π] (the angle).</summary>
        public NurbsCurve ToNurbsCurve() => ArcNurbs.Create(Plane, Radius, 2 * Math.PI);
    }

    /// <summary>A circular arc.</summary>
    public struct Arc
    {
        private readonly Plane _plane; // origin = centre, X axis towards the start point
        private readonly double _radius;
        private readonly double _angle; // sweep, radians, counter-clockwise about the plane normal

        /// <summary>The arc that starts at <paramref name="pointA"/> with direction <paramref name="tangentA"/> and
        /// ends at <paramref name="pointB"/>.</summary>
        public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB)
        {
            var t = tangentA;
            t.Unitize();
            var chord = pointB - pointA;
            var normal = Vector3d.CrossProduct(t, chord);
            normal.Unitize();
            var towardsCentre = chord - t * (t * chord); // perpendicular to the tangent, on the side of B
            towardsCentre.Unitize();
            double radius = (chord * chord) / (2 * (towardsCentre * chord));
            var centre = pointA + towardsCentre * radius;
            var x = pointA - centre;
            x.Unitize();
            var y = Vector3d.CrossProduct(normal, x);
            var end = pointB - centre;
            double angle = Math.Atan2(end * y, end * x);
            if (angle <= 0) angle += 2 * Math.PI;
            _plane = new Plane(centre, x, y);
            _radius = radius;
            _angle = angle;
        }

        /// <summary>The arc as a rational quadratic NURBS curve; domain [0, sweep angle].</summary>
        public NurbsCurve ToNurbsCurve() => ArcNurbs.Create(_plane, _radius, _angle);
    }

    /// <summary>A rectangle in a plane, spanned by two intervals of plane coordinates.</summary>
    public struct Rectangle3d
    {
        private readonly Plane _plane;
        private readonly Interval _x;
        private readonly Interval _y;

        /// <summary>The rectangle of plane coordinates <paramref name="x"/> × <paramref name="y"/>.</summary>
        public Rectangle3d(Plane plane, Interval x, Interval y)
        {
            _plane = plane;
            _x = x;
            _y = y;
        }

        /// <summary>The boundary as a closed degree-1 NURBS curve: corners (x0,y0), (x1,y0), (x1,y1), (x0,y1).</summary>
        public NurbsCurve ToNurbsCurve() => NurbsCurve.CreatePolyline(new[]
        {
            _plane.PointAt(_x.T0, _y.T0), _plane.PointAt(_x.T1, _y.T0), _plane.PointAt(_x.T1, _y.T1),
            _plane.PointAt(_x.T0, _y.T1), _plane.PointAt(_x.T0, _y.T0),
        });
    }

    /// <summary>Builds the NURBS form of circular arcs.</summary>
    internal static class ArcNurbs
    {
        /// <summary>The arc about the origin of <paramref name="plane"/> from its X axis through
        /// <paramref name="angle"/> radians, split into equal pieces of at most 90 degrees.</summary>
        internal static NurbsCurve Create(Plane plane, double radius, double angle)
        {
            int pieces = Math.Max(1, (int)Math.Ceiling(angle / (Math.PI / 2) - 1e-9));
            double step = angle / pieces;
            double w = Math.Cos(step / 2);
            Point3d At(double a, double r) => plane.PointAt(r * Math.Cos(a), r * Math.Sin(a));
            var points = new List<Point3d> { At(0, radius) };
            var weights = new List<double> { 1 };
            var knots = new List<double> { 0, 0, 0 };
            for (int i = 0; i < pieces; i++)
            {
                points.Add(At((i + 0.5) * step, radius / w));
                weights.Add(w);
                points.Add(At((i + 1) * step, radius));
                weights.Add(1);
                knots.Add((i + 1) * step);
                knots.Add((i + 1) * step);
            }
            knots.Add(angle);
            return new NurbsCurve(2, points, weights, knots);
        }
    }
}
