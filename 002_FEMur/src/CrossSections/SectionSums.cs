/*
 * Sums areas and first and second moments of the pieces of a beam section, so that the shapes
 * built from rectangles and fillets (H, T, L, Box) derive their area, centroid and centroidal
 * second moments the same way. A piece is added with its area, its centroid (y across the
 * width, z along the height) and its second moments about its own centroid; a negative sign
 * removes a piece (a hole or a rounded-off corner). A fillet "spandrel" is the square r×r
 * less the quarter circle of radius r: area (1 − π/4)r², centroid (10 − 3π)/(12 − 3π)·r from
 * both straight edges.
 */
using System;

namespace FEMur.CrossSections
{
    /// <summary>
    /// Running sums of area and moments over the pieces of a section.
    /// </summary>
    internal sealed class SectionSums
    {
        private double _area;
        private double _sumY;
        private double _sumZ;
        private double _sumYy;
        private double _sumZz;

        /// <summary>Total area.</summary>
        public double Area => _area;

        /// <summary>Centroid along y (width).</summary>
        public double CentroidY => _sumY / _area;

        /// <summary>Centroid along z (height).</summary>
        public double CentroidZ => _sumZ / _area;

        /// <summary>Second moment ∫z² dA about the horizontal centroidal axis (y axis).</summary>
        public double Iyy => _sumZz - _area * CentroidZ * CentroidZ;

        /// <summary>Second moment ∫y² dA about the vertical centroidal axis (z axis).</summary>
        public double Izz => _sumYy - _area * CentroidY * CentroidY;

        /// <summary>Adds (sign = 1) or removes (sign = −1) a piece.</summary>
        public void Add(double area, double y, double z, double iyyOwn, double izzOwn, double sign = 1.0)
        {
            _area += sign * area;
            _sumY += sign * area * y;
            _sumZ += sign * area * z;
            _sumZz += sign * (iyyOwn + area * z * z);
            _sumYy += sign * (izzOwn + area * y * y);
        }

        /// <summary>Adds a rectangle of width <paramref name="width"/> (along y) and height <paramref name="height"/> (along z) centred at (y, z).</summary>
        public void AddRectangle(double width, double height, double y, double z, double sign = 1.0)
        {
            Add(width * height, y, z, width * height * height * height / 12.0, height * width * width * width / 12.0, sign);
        }

        /// <summary>
        /// Adds a fillet spandrel of radius <paramref name="r"/> whose corner (where its two straight edges meet) is at
        /// (cornerY, cornerZ); dirY and dirZ (±1) give the side on which it lies from that corner.
        /// </summary>
        public void AddSpandrel(double r, double cornerY, double cornerZ, double dirY, double dirZ, double sign = 1.0)
        {
            if (r <= 0) return;
            double area = SpandrelArea(r);
            double e = SpandrelCentroid(r);
            // About an edge the spandrel has ∫x² dA = (1 − 5π/16)·r⁴; the parallel-axis rule moves it to the centroid.
            double iOwn = (1.0 - 5.0 * Math.PI / 16.0) * r * r * r * r - area * e * e;
            Add(area, cornerY + dirY * e, cornerZ + dirZ * e, iOwn, iOwn, sign);
        }

        /// <summary>Area of one fillet spandrel, (1 − π/4)·r².</summary>
        public static double SpandrelArea(double r) => (1.0 - Math.PI / 4.0) * r * r;

        /// <summary>Distance of the spandrel centroid from each straight edge, (10 − 3π)/(12 − 3π)·r.</summary>
        public static double SpandrelCentroid(double r) => (10.0 - 3.0 * Math.PI) / (12.0 - 3.0 * Math.PI) * r;
    }
}
