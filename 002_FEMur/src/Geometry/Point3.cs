/*
 * An immutable 3D point in model coordinates (mm). Besides its coordinates it gives the
 * Euclidean distance to another point and a tolerance test that accepts points whose distance
 * is at most the tolerance, the rule that node matching uses throughout the library.
 */
using System;

namespace FEMur.Geometry;

/// <summary>
/// A point in 3D space, coordinates in mm.
/// </summary>
public readonly struct Point3
{
    /// <summary>X coordinate (mm).</summary>
    public double X { get; }

    /// <summary>Y coordinate (mm).</summary>
    public double Y { get; }

    /// <summary>Z coordinate (mm).</summary>
    public double Z { get; }

    /// <summary>Creates a point from its coordinates.</summary>
    public Point3(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>Euclidean distance to <paramref name="other"/>.</summary>
    public double DistanceTo(Point3 other)
    {
        double dx = X - other.X;
        double dy = Y - other.Y;
        double dz = Z - other.Z;
        return Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    /// <summary>
    /// True when <paramref name="other"/> lies within <paramref name="tolerance"/> (Euclidean
    /// distance, boundary included) of this point.
    /// </summary>
    public bool EqualsWithTolerance(Point3 other, double tolerance)
    {
        return DistanceTo(other) <= tolerance;
    }

    /// <summary>Formats the point as "(X, Y, Z)".</summary>
    public override string ToString() => $"({X}, {Y}, {Z})";
}
