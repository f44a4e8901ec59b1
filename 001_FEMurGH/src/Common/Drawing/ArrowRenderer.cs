/*
 * Draws force and moment glyphs into a Rhino display pipeline. A force is one straight arrow from
 * Start to End, with an optional screen-space label at the start point. A moment is drawn as a
 * 270-degree polyline arc around its axis, with a two-line arrowhead at the arc's end and a label
 * at its middle. Both methods return without drawing when given a null pipeline or null geometry.
 * Labels appear only when showNumbers is true and valueText is non-empty.
 */
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace FEMurGH.Common.Drawing
{
    public static class ArrowRenderer
    {
        public static void DrawForceArrow(DisplayPipeline display, ArrowGeometry arrow, bool showNumbers = true, string valueText = null, int fontSize = 12)
        {
            if (display == null || arrow == null) return;

            display.DrawArrow(new Line(arrow.Start, arrow.End), arrow.Color, 20, 5);

            if (showNumbers && !string.IsNullOrEmpty(valueText))
            {
                display.Draw2dText(valueText, arrow.Color, arrow.Start, true, fontSize);
            }
        }

        public static void DrawMomentArrow(DisplayPipeline display, MomentArrowGeometry moment, bool showNumbers = true, string valueText = null, int fontSize = 12)
        {
            if (display == null || moment == null) return;

            // Radii under 0.01 draw nothing, not even the label.
            if (moment.Radius < 0.01) return;

            Vector3d axis = moment.Axis;
            axis.Unitize();

            Vector3d uVec, vVec;

            // Only the positive unit axes match these tests. An X axis gives the YZ plane with the
            // arc starting on +Y, while a -X axis falls through to the general branch.
            if (Math.Abs(axis.X - 1.0) < 0.01)
            {
                uVec = Vector3d.YAxis;
                vVec = Vector3d.ZAxis;
            }
            else if (Math.Abs(axis.Y - 1.0) < 0.01)
            {
                uVec = Vector3d.ZAxis;
                vVec = Vector3d.XAxis;
            }
            else if (Math.Abs(axis.Z - 1.0) < 0.01)
            {
                uVec = Vector3d.XAxis;
                vVec = Vector3d.YAxis;
            }
            else
            {
                // The axis is crossed with world X unless it lies within about 26 degrees of X,
                // where that cross product would be short, in which case Y is used; v = axis × u
                // then completes the frame.
                if (Math.Abs(axis.X) < 0.9)
                    uVec = Vector3d.CrossProduct(axis, Vector3d.XAxis);
                else
                    uVec = Vector3d.CrossProduct(axis, Vector3d.YAxis);

                uVec.Unitize();
                vVec = Vector3d.CrossProduct(axis, uVec);
                vVec.Unitize();
            }

            int arcPoints = 32;
            // Thirty-two segments span 1.5π (270 degrees), about 0.147 radians each, which leaves
            // a quarter-circle gap in the arc.
            double angleStep = Math.PI * 1.5 / arcPoints;
            var points = new List<Point3d>();

            for (int i = 0; i <= arcPoints; i++)
            {
                double angle = i * angleStep;
                // With Clockwise set the arc sweeps from u toward v; otherwise the angles are
                // negated and it sweeps the other way.
                if (!moment.Clockwise) angle = -angle;

                Vector3d direction = uVec * Math.Cos(angle) + vVec * Math.Sin(angle);
                Point3d point = moment.Center + direction * moment.Radius;
                points.Add(point);
            }

            if (points.Count > 1)
            {
                for (int i = 0; i < points.Count - 1; i++)
                {
                    display.DrawLine(points[i], points[i + 1], moment.Color, 3);
                }

                Point3d arrowEnd = points[points.Count - 1];
                if (points.Count >= 2)
                {
                    Vector3d tangent = points[points.Count - 1] - points[points.Count - 2];
                    tangent.Unitize();

                    // The barbs are 0.3 of the radius long and point back along the last segment.
                    // They are splayed toward and away from the center by 0.3 of that length.
                    double arrowSize = moment.Radius * 0.3;
                    Vector3d toCenter = moment.Center - arrowEnd;
                    toCenter.Unitize();

                    Vector3d arrowLeft = tangent * -arrowSize + toCenter * (arrowSize * 0.3);
                    Vector3d arrowRight = tangent * -arrowSize - toCenter * (arrowSize * 0.3);

                    display.DrawLine(arrowEnd, arrowEnd + arrowLeft, moment.Color, 3);
                    display.DrawLine(arrowEnd, arrowEnd + arrowRight, moment.Color, 3);
                }

                if (showNumbers && !string.IsNullOrEmpty(valueText))
                {
                    // With 33 points the label sits at index 16, the middle of the arc.
                    Point3d labelPoint = points[points.Count / 2];
                    display.Draw2dText(valueText, moment.Color, labelPoint, true, fontSize);
                }
            }
        }
    }
}
