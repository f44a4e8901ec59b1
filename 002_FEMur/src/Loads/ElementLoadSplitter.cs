/*
 * Rebuilds an element load for one piece of a divided element so that the pieces together carry
 * the same load. The source is modelled as piecewise linear along the original element. It rises
 * from zero at the start to the start values at OffsetStart, varies linearly between the two
 * kinks, and falls back to zero at the end. SplitToSegment samples that shape at the piece's ends
 * and at the kinks inside it. It then expresses the shape as a linear load across the piece plus
 * up to two triangular tent loads, each an ElementLoad whose offsets meet at its kink.
 */
using System;
using System.Collections.Generic;
using FEMur.Geometry;

namespace FEMur.Loads
{
    /// <summary>
    /// Splits element loads at node-positioned kinks while preserving the represented load.
    /// </summary>
    internal static class ElementLoadSplitter
    {
        /// <summary>
        /// Lower bound on the kink tolerance, so very short elements still get a positive epsilon.
        /// </summary>
        private const double MinSpan = 1e-9;

        /// <summary>
        /// segmentStart and segmentEnd are distances along the original element, while the returned
        /// loads use offsets within the piece. The list is empty when the piece carries no load and
        /// holds at most three entries.
        /// </summary>
        public static List<ElementLoad> SplitToSegment(
            ElementLoad source,
            double originalLength,
            double segmentStart,
            double segmentEnd,
            int segmentElementId)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // The negated comparisons also reject NaN, since every comparison with NaN is false.
            if (!(originalLength > 0.0)) throw new ArgumentOutOfRangeException(nameof(originalLength), "Element length must be positive.");
            if (!(segmentEnd > segmentStart)) throw new ArgumentOutOfRangeException(nameof(segmentEnd), "Segment end must be greater than segment start.");

            double segmentLength = segmentEnd - segmentStart;
            double kinkStart = source.OffsetStart;
            // With originalLength 10, OffsetStart 2 and OffsetEnd 3, the kinks fall at 2 and 7.
            double kinkEnd = originalLength - source.OffsetEnd;

            // Kinks closer than this distance to a segment end or to the previous kink are ignored.
            double epsilon = Math.Max(MinSpan, originalLength * 1e-6);

            // Sample positions stay strictly increasing: the piece start, then kinks strictly
            // inside the piece, then the piece end, giving zero, one or two interior positions.
            var samplePositions = new List<double> { segmentStart };
            AddInteriorKink(samplePositions, kinkStart, segmentStart, segmentEnd, epsilon);
            AddInteriorKink(samplePositions, kinkEnd, segmentStart, segmentEnd, epsilon);
            samplePositions.Add(segmentEnd);

            var values = new List<LoadValues>(samplePositions.Count);
            foreach (var x in samplePositions)
            {
                // Each sample reads all four vector sets at the same position, so local and global
                // values are split with the same shape.
                values.Add(LoadValues.Evaluate(source, originalLength, kinkStart, kinkEnd, x));
            }

            int interiorKnotCount = samplePositions.Count - 2;
            LoadValues start = values[0];
            LoadValues end = values[values.Count - 1];
            var result = new List<ElementLoad>(3);

            bool hasEndTraction = !start.IsNegligible || !end.IsNegligible;
            if (!hasEndTraction)
            {
                // With zero ends and no kink inside, the shape is zero across the whole piece, so
                // nothing is emitted.
                if (interiorKnotCount == 0)
                {
                    return result;
                }

                // The segment has no boundary traction, so the load is represented between the first
                // and last interior kinks with tapered offsets.
                double firstLength = samplePositions[1] - segmentStart;
                // The source model ramps to zero across each offset, so a single load whose
                // offsets equal the distances to the first and last kinks reproduces this
                // zero-ended piece exactly.
                double lastLength = segmentEnd - samplePositions[interiorKnotCount];
                Add(result, source, segmentElementId, values[1], values[interiorKnotCount], firstLength, lastLength, segmentLength);
                return result;
            }

            // The baseline is a plain linear load between the piece's end values, and the tents
            // added next correct it at the kinks. Worked case: length 10, offsets 2 and 3, uniform
            // value 10, piece from 0 to 5; the end values are 0 and 10 and the only kink is at 2.
            Add(result, source, segmentElementId, start, end, 0, 0, segmentLength);

            if (interiorKnotCount == 0)
            {
                return result;
            }

            double k1 = samplePositions[1] - segmentStart;
            // The residual is the gap between the true value at the kink and the baseline there;
            // in the worked case it is 10 - 0.4 × 10 = 6.
            LoadValues residual1 = values[1] - LoadValues.Lerp(start, end, k1 / segmentLength);
            if (interiorKnotCount == 1)
            {
                // A constant load with offsets k1 and segmentLength - k1 has a zero-length middle.
                // It is therefore a tent of height residual1 peaking at the kink and zero at both
                // piece ends, so the end values stay intact. In the worked case, a tent of 6 at 2
                // plus the baseline's 4 gives 10.
                Add(result, source, segmentElementId, residual1, residual1, k1, segmentLength - k1, segmentLength);
                return result;
            }

            double k2 = samplePositions[2] - segmentStart;
            LoadValues residual2 = values[2] - LoadValues.Lerp(start, end, k2 / segmentLength);

            // Solve for the two tent amplitudes that reproduce both residuals at the kinks.
            double basis11 = Tent(k2, k1, segmentLength);
            // basis11 is the second tent's height at the first kink and basis12 is the first
            // tent's height at the second. Solving a1 + a2·basis11 = residual1 and a1·basis12 + a2
            // = residual2 gives the amplitudes below. Because k1 < k2, basis11 = k1/k2 and basis12
            // = (L−k2)/(L−k1) both lie between 0 and 1, so scale stays positive.
            double basis12 = Tent(k1, k2, segmentLength);
            double scale = 1.0 - basis11 * basis12;
            LoadValues load1 = (residual1 - residual2 * basis11) * (1.0 / scale);
            LoadValues load2 = (residual2 - residual1 * basis12) * (1.0 / scale);

            Add(result, source, segmentElementId, load1, load1, k1, segmentLength - k1, segmentLength);
            Add(result, source, segmentElementId, load2, load2, k2, segmentLength - k2, segmentLength);
            return result;
        }

        /// <summary>
        /// Skips kinks within epsilon of either piece end, because Tent divides by the kink's
        /// distance from each end. It also skips any kink not beyond the last added position by
        /// more than epsilon, which drops a repeated kink and an end kink lying before the start
        /// kink.
        /// </summary>
        private static void AddInteriorKink(List<double> positions, double kink, double segmentStart, double segmentEnd, double epsilon)
        {
            if (kink <= segmentStart + epsilon || kink >= segmentEnd - epsilon)
            {
                return;
            }

            if (kink <= positions[positions.Count - 1] + epsilon)
            {
                return;
            }

            positions.Add(kink);
        }

        /// <summary>
        /// A unit triangle over [0, length] peaking at apex: for length 10 and apex 4, x = 2 gives
        /// 0.5 and x = 7 gives 0.5. The apex must lie strictly inside the span.
        /// </summary>
        private static double Tent(double apex, double x, double length)
        {
            return x <= apex ? x / apex : (length - x) / (length - apex);
        }

        /// <summary>
        /// Skips loads whose ends are both negligible and clamps the offsets so they fit within the
        /// piece without overlapping. It clones the source so the frame flag and other copied
        /// fields carry over, then replaces the ID, points, offsets and all vectors.
        /// </summary>
        private static void Add(
            List<ElementLoad> result,
            ElementLoad source,
            int elementId,
            LoadValues start,
            LoadValues end,
            double offsetStart,
            double offsetEnd,
            double segmentLength)
        {
            if (start.IsNegligible && end.IsNegligible)
            {
                return;
            }

            offsetStart = Math.Min(Math.Max(offsetStart, 0.0), segmentLength);
            offsetEnd = Math.Min(Math.Max(offsetEnd, 0.0), segmentLength - offsetStart);
            // End points are cleared because the piece is named by elementId.
            result.Add(new ElementLoad(source)
            {
                ElementId = elementId,
                StartPoint = null,
                EndPoint = null,
                OffsetStart = offsetStart,
                OffsetEnd = offsetEnd,
                QLocalStart = start.QLocal,
                QLocalEnd = end.QLocal,
                MLocalStart = start.MLocal,
                MLocalEnd = end.MLocal,
                QGlobalStart = start.QGlobal,
                QGlobalEnd = end.QGlobal,
                MGlobalStart = start.MGlobal,
                MGlobalEnd = end.MGlobal
            });
        }

        /// <summary>
        /// Bundles the four vector sets at one position, so sums, differences and scaling act on
        /// all of them together.
        /// </summary>
        private struct LoadValues
        {
            public Vector3 QLocal;
            public Vector3 MLocal;
            public Vector3 QGlobal;
            public Vector3 MGlobal;

            public bool IsNegligible
            {
                get { return IsZero(QLocal) && IsZero(MLocal) && IsZero(QGlobal) && IsZero(MGlobal); }
            }

            private static bool IsZero(Vector3 v)
            {
                // A vector counts as zero only when each component is within 1e-12 of zero.
                return Math.Abs(v.X) <= 1e-12 && Math.Abs(v.Y) <= 1e-12 && Math.Abs(v.Z) <= 1e-12;
            }

            public static LoadValues Evaluate(ElementLoad source, double originalLength, double kinkStart, double kinkEnd, double x)
            {
                GetShape(originalLength, kinkStart, kinkEnd, x, out double ratio, out double scale);
                return new LoadValues
                {
                    QLocal = Interpolate(source.QLocalStart, source.QLocalEnd, ratio, scale),
                    MLocal = Interpolate(source.MLocalStart, source.MLocalEnd, ratio, scale),
                    QGlobal = Interpolate(source.QGlobalStart, source.QGlobalEnd, ratio, scale),
                    MGlobal = Interpolate(source.MGlobalStart, source.MGlobalEnd, ratio, scale)
                };
            }

            public static LoadValues Lerp(LoadValues a, LoadValues b, double t)
            {
                return a + (b - a) * t;
            }

            public static LoadValues operator +(LoadValues a, LoadValues b)
            {
                return new LoadValues
                {
                    QLocal = a.QLocal + b.QLocal,
                    MLocal = a.MLocal + b.MLocal,
                    QGlobal = a.QGlobal + b.QGlobal,
                    MGlobal = a.MGlobal + b.MGlobal
                };
            }

            public static LoadValues operator -(LoadValues a, LoadValues b)
            {
                return new LoadValues
                {
                    QLocal = a.QLocal - b.QLocal,
                    MLocal = a.MLocal - b.MLocal,
                    QGlobal = a.QGlobal - b.QGlobal,
                    MGlobal = a.MGlobal - b.MGlobal
                };
            }

            public static LoadValues operator *(LoadValues a, double scalar)
            {
                return new LoadValues
                {
                    QLocal = a.QLocal * scalar,
                    MLocal = a.MLocal * scalar,
                    QGlobal = a.QGlobal * scalar,
                    MGlobal = a.MGlobal * scalar
                };
            }

            private static Vector3 Interpolate(Vector3 start, Vector3 end, double ratio, double scale)
            {
                return (start + (end - start) * ratio) * scale;
            }

            /// <summary>
            /// ratio picks the point between the start and end values, and scale shrinks the result
            /// inside the offsets. With length 10 and kinks at 2 and 7: x = 1 gives ratio 0 and
            /// scale 0.5; x = 4.5 gives ratio 0.5 and scale 1; x = 8.5 gives ratio 1 and scale 0.5.
            /// A zero offset yields scale 1 instead of a division by zero.
            /// </summary>
            private static void GetShape(double originalLength, double kinkStart, double kinkEnd, double x, out double ratio, out double scale)
            {
                if (x <= kinkStart)
                {
                    ratio = 0.0;
                    scale = kinkStart > 0.0 ? x / kinkStart : 1.0;
                    return;
                }

                if (x >= kinkEnd)
                {
                    double taperLength = originalLength - kinkEnd;
                    ratio = 1.0;
                    scale = taperLength > 0.0 ? (originalLength - x) / taperLength : 1.0;
                    return;
                }

                ratio = (x - kinkStart) / (kinkEnd - kinkStart);
                scale = 1.0;
            }
        }
    }
}
