/*
 * Stores values under 3D points that are bucketed into cubic cells one tolerance wide, keyed by
 * their floored coordinates. Add puts each point in its own cell without checking for matches.
 * TryGetValue scans the query's cell and its 26 neighbours and returns the first stored point that
 * EqualsWithTolerance accepts. Count tallies every Add.
 */
using System;
using System.Collections.Generic;

namespace FEMur.Geometry;

/// <summary>
/// Spatially-hashed dictionary keyed by Point3. Lookups use the map's tolerance
/// by examining the 27 cells around the query.
/// </summary>
internal sealed class SpatialPointMap<TValue>
{
    private readonly double _tolerance;
    private readonly double _cellSize;
    private readonly Dictionary<(long, long, long), List<KeyValuePair<Point3, TValue>>> _cells;
    private int _count;

    public SpatialPointMap(double tolerance = 1e-3)
    {
        if (tolerance <= 0) throw new ArgumentOutOfRangeException(nameof(tolerance), "tolerance must be positive.");
        _tolerance = tolerance;
        // Cell width equals tolerance, so a point within one tolerance of the query on each axis
        // always lies in an adjacent cell.
        _cellSize = tolerance;
        _cells = new Dictionary<(long, long, long), List<KeyValuePair<Point3, TValue>>>();
    }

    public int Count => _count;

    private (long, long, long) CellOf(Point3 p)
    {
        // Floor keeps negative coordinates consistent: with tolerance 0.001, X = -0.0005 gives
        // floor(-0.5) = -1, not 0.
        return (
            (long)Math.Floor(p.X / _cellSize),
            (long)Math.Floor(p.Y / _cellSize),
            (long)Math.Floor(p.Z / _cellSize));
    }

    public bool TryGetValue(Point3 point, out TValue value)
    {
        var cell = CellOf(point);
        for (long dx = -1; dx <= 1; dx++)
        for (long dy = -1; dy <= 1; dy++)
        for (long dz = -1; dz <= 1; dz++)
        {
            var key = (cell.Item1 + dx, cell.Item2 + dy, cell.Item3 + dz);
            if (!_cells.TryGetValue(key, out var bucket)) continue;
            foreach (var entry in bucket)
            {
                if (point.EqualsWithTolerance(entry.Key, _tolerance))
                {
                    value = entry.Value;
                    return true;
                }
            }
        }
        // Reached only when no bucket in the 3x3x3 block holds a match.
        value = default!;
        return false;
    }

    public bool ContainsKey(Point3 point) => TryGetValue(point, out _);

    public void Add(Point3 point, TValue value)
    {
        var cell = CellOf(point);
        if (!_cells.TryGetValue(cell, out var bucket))
        {
            bucket = new List<KeyValuePair<Point3, TValue>>();
            _cells[cell] = bucket;
        }
        // Points within tolerance of each other are stored and counted separately.
        bucket.Add(new KeyValuePair<Point3, TValue>(point, value));
        _count++;
    }
}
