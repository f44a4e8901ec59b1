/*
 * An immutable 3-component vector (forces, moments, accelerations, directions ...) with the
 * arithmetic the library uses: sum, difference, scaling by a number, dot and cross products,
 * length and normalisation. EqualsWithTolerance compares component by component.
 */
using System;

namespace FEMur.Geometry;

/// <summary>
/// A vector in 3D space. Units depend on use (N, N·mm, mm/s², ...).
/// </summary>
public readonly struct Vector3
{
    /// <summary>X component.</summary>
    public double X { get; }

    /// <summary>Y component.</summary>
    public double Y { get; }

    /// <summary>Z component.</summary>
    public double Z { get; }

    /// <summary>Creates a vector from its components.</summary>
    public Vector3(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>Euclidean length.</summary>
    public double Length() => Math.Sqrt(X * X + Y * Y + Z * Z);

    /// <summary>
    /// Unit vector in the direction of <paramref name="v"/>. Callers check the length first; a
    /// zero vector gives NaN components.
    /// </summary>
    public static Vector3 Normalize(Vector3 v)
    {
        double length = v.Length();
        return new Vector3(v.X / length, v.Y / length, v.Z / length);
    }

    /// <summary>Cross product a × b.</summary>
    public static Vector3 Cross(Vector3 a, Vector3 b)
    {
        return new Vector3(
            a.Y * b.Z - a.Z * b.Y,
            a.Z * b.X - a.X * b.Z,
            a.X * b.Y - a.Y * b.X);
    }

    /// <summary>Dot product a · b.</summary>
    public static double Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    /// <summary>
    /// True when every component differs from <paramref name="other"/>'s by at most
    /// <paramref name="tolerance"/>.
    /// </summary>
    public bool EqualsWithTolerance(Vector3 other, double tolerance)
    {
        return Math.Abs(X - other.X) <= tolerance
            && Math.Abs(Y - other.Y) <= tolerance
            && Math.Abs(Z - other.Z) <= tolerance;
    }

    /// <summary>Component-wise sum.</summary>
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

    /// <summary>Component-wise difference.</summary>
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    /// <summary>Scales every component by <paramref name="s"/>.</summary>
    public static Vector3 operator *(Vector3 v, double s) => new Vector3(v.X * s, v.Y * s, v.Z * s);

    /// <summary>Formats the vector as "(X, Y, Z)".</summary>
    public override string ToString() => $"({X}, {Y}, {Z})";
}
