/*
 * Turns one element load into a 12-entry local nodal force vector. The element length and shear
 * factors feed Gauss integration of linear and shear-corrected Hermite shape functions against a
 * piecewise linear load intensity, which gives fixed-end forces. Those forces are then reworked
 * for the DOFs a joint marks as not fixed, using each DOF's spring and the beam's local stiffness.
 * Whenever that rework cannot be done or gives non-finite numbers, the plain fixed-end vector is
 * returned instead.
 */
using MathNet.Numerics.LinearAlgebra;
using FEMur.Elements;
using FEMur.Nodes;
using FEMur.CrossSections;
using FEMur.Joints;
using System;
using System.Collections.Generic;

namespace FEMur.Loads
{
    /// <summary>
    /// Calculates equivalent nodal forces (EFEM) for various load types.
    /// </summary>
    internal static class EquivalentNodalForceCalculator
    {
        /// <summary>
        /// Calculates the local equivalent nodal force (EFEM) vector for a single load on a beam element.
        /// </summary>
        public static Vector<double> CalcLocalNodalForces(ElementLoad load, ElementBase element, List<Node> nodes, Joint joint)
        {
            double L = GetElementLength(element, nodes);
            GetShearPhi(element, L, out double phiY, out double phiZ);
            Vector<double> fe = BuildFixedEndForces(load, L, phiY, phiZ);
            return ApplyJointCondensation(fe, element, nodes, joint);
        }

        /// <summary>
        /// Adjusts fixed-end forces at joint-released DOFs using condensed joint spring stiffness.
        /// </summary>
        private static Vector<double> ApplyJointCondensation(Vector<double> fe, ElementBase element, List<Node> nodes, Joint joint)
        {
            // The fixed-end vector is returned unchanged when there is no joint, the element is
            // not a BeamElement, both ends are rigid, or no DOF is released.
            if (joint == null) return fe;
            var beam = element as BeamElement;
            if (beam == null) return fe;
            if (joint.IsStartRigid() && joint.IsEndRigid()) return fe;

            // Released DOFs are the indices whose IsFixed entry is false, kept in ascending order
            // so that cIdx maps back to the full 12-DOF index.
            List<int> releasedDofs = new List<int>();
            for (int i = 0; i < 12; i++)
            {
                if (!joint.IsFixed[i])
                    releasedDofs.Add(i);
            }
            if (releasedDofs.Count == 0) return fe;

            if (beam.Length <= 0) beam.CalcLocalAxis(nodes);
            Matrix<double> Kfull = beam.CalcLocalStiffness(nodes);

            int nRel = releasedDofs.Count;
            Matrix<double> Kaa = Matrix<double>.Build.Dense(nRel, nRel);
            Matrix<double> Krc = Matrix<double>.Build.Dense(12, nRel);
            Vector<double> Hr = Vector<double>.Build.Dense(nRel);
            Vector<double> Fc = Vector<double>.Build.Dense(12);

            // Kaa is the released-by-released block of the local stiffness with each DOF's spring
            // added on the diagonal; a spring of zero or less becomes 1e-5, so a fully free DOF
            // still leaves a solvable block.
            for (int cIdx = 0; cIdx < nRel; cIdx++)
            {
                int c = releasedDofs[cIdx];
                double k = joint.GetSpringStiffness(c);
                if (k <= 0) k = 1e-5;

                for (int rIdx = 0; rIdx < nRel; rIdx++)
                    Kaa[cIdx, rIdx] = Kfull[c, releasedDofs[rIdx]];
                Kaa[cIdx, cIdx] += k;

                // Column cIdx of Krc keeps the stiffness coupling to fixed rows, zero for other
                // released rows, and -k in the DOF's own row, so one product both corrects the
                // fixed-row forces and yields the spring force at the released row.
                for (int rowAll = 0; rowAll < 12; rowAll++)
                    Krc[rowAll, cIdx] = joint.IsFixed[rowAll] ? Kfull[rowAll, c] : 0.0;
                Krc[c, cIdx] = -k;

                Hr[cIdx] = fe[c];
            }

            for (int row = 0; row < 12; row++)
            {
                // Fc keeps the fixed-row forces; released rows start at zero and receive only the
                // spring term below.
                Fc[row] = joint.IsFixed[row] ? fe[row] : 0.0;
            }

            Vector<double> delta;
            try
            {
                // If the solve throws, the uncondensed forces are used rather than failing the
                // whole load.
                delta = Kaa.Solve(Hr);
            }
            catch
            {
                return fe;
            }

            // Example with one released DOF c, Kfull[c,c]=K, spring k and fe[c]=H: delta=H/(K+k),
            // and entry c becomes k·H/(K+k), near 0 for a very soft spring and near H for a very
            // stiff one; each fixed row loses Kfull[row,c]·delta.
            Vector<double> fixedEndModified = Fc - Krc * delta;

            for (int i = 0; i < 12; i++)
            {
                // Any NaN or infinite entry discards the whole condensed result.
                if (double.IsNaN(fixedEndModified[i]) || double.IsInfinity(fixedEndModified[i]))
                    return fe;
            }
            return fixedEndModified;
        }

        internal static void CalcAxialNodalForces(ElementLoad load, double L, out double f1, out double f2)
        {
            // Uses the same linear start and end shares as entries 0 and 6 in BuildFixedEndForces.
            f1 = IntegratePolyline(x => (L - x) / L, load.QLocalStart.X, load.QLocalEnd.X,
                                   load.OffsetStart, load.OffsetEnd, L);
            f2 = IntegratePolyline(x => x / L, load.QLocalStart.X, load.QLocalEnd.X,
                                   load.OffsetStart, load.OffsetEnd, L);
        }

        #region Hermite shape functions (with shear deformation)

        /// <summary>
        /// Displacement and rotation shape functions in z = x/L; with phi = 0 they are the cubic
        /// Hermite ones, and H1 + H3 = 1 for any phi, so a uniform translation is carried exactly.
        /// </summary>
        private static double H1(double x, double L, double phi)
        {
            double z = x / L;
            return (1 - 3 * z * z + 2 * z * z * z + phi * (1 - z)) / (1 + phi);
        }

        private static double H2(double x, double L, double phi)
        {
            double z = x / L;
            return L * (z - 2 * z * z + z * z * z + phi / 2 * (z - z * z)) / (1 + phi);
        }

        private static double H3(double x, double L, double phi)
        {
            double z = x / L;
            return (3 * z * z - 2 * z * z * z + phi * z) / (1 + phi);
        }

        private static double H4(double x, double L, double phi)
        {
            double z = x / L;
            return L * (-z * z + z * z * z - phi / 2 * (z - z * z)) / (1 + phi);
        }

        #endregion

        #region Gauss integration of Hermite shape functions over partial-span loads

        /// <summary>
        /// Three-point Gauss-Legendre rule on [-1,1]; it is exact up to degree five, which covers a
        /// cubic shape function times a linear load on each segment.
        /// </summary>
        private static readonly double[] GaussXi = { -Math.Sqrt(3.0 / 5.0), 0.0, Math.Sqrt(3.0 / 5.0) };
        private static readonly double[] GaussW = { 5.0 / 9.0, 8.0 / 9.0, 5.0 / 9.0 };

        private static double IntegratePolyline(Func<double, double> shape,
                                                double wStart, double wEnd,
                                                double a, double b, double L)
        {
            double sum = 0;
            // The integrand is split into three pieces: 0 to a ramping from 0 to wStart, a to L−b
            // from wStart to wEnd, and L−b to L from wEnd down to 0.
            sum += GaussSegment(shape, 0.0, a, 0.0, wStart);
            double span = L - b;
            sum += GaussSegment(shape, a, span, wStart, wEnd);
            sum += GaussSegment(shape, span, L, wEnd, 0.0);
            return sum;
        }

        private static double GaussSegment(Func<double, double> shape,
                                           double xLo, double xHi,
                                           double wLo, double wHi)
        {
            double segLen = xHi - xLo;
            // Zero-length or negative segments add nothing, such as the end pieces when a or b is
            // 0, or the middle piece when a exceeds L−b.
            if (segLen <= 1e-12) return 0.0;
            double halfLen = 0.5 * segLen;
            double midX = 0.5 * (xLo + xHi);
            double acc = 0;
            for (int ip = 0; ip < 3; ip++)
            {
                // Each Gauss point is mapped into [xLo,xHi], and the intensity is interpolated
                // linearly by its fraction t along the segment.
                double x = midX + halfLen * GaussXi[ip];
                double t = (x - xLo) / segLen;
                double w = wLo + (wHi - wLo) * t;
                acc += GaussW[ip] * shape(x) * w;
            }
            // halfLen is the Jacobian of the mapping; for example, L=2, a=b=0, w=1 and shape x/L
            // give ∫0..2 x/2 dx = 1, half of the total load 2.
            return acc * halfLen;
        }

        #endregion

        private static Vector<double> BuildFixedEndForces(ElementLoad load, double L, double phiY, double phiZ)
        {
            double a = load.OffsetStart;
            double b = load.OffsetEnd;

            Vector<double> fe = Vector<double>.Build.Dense(12, 0.0);

            // Entries 0/6 and 3/9 split the X force and X moment intensities between the two ends
            // using linear shares.
            fe[0] += IntegratePolyline(x => (L - x) / L, load.QLocalStart.X, load.QLocalEnd.X, a, b, L);
            fe[6] += IntegratePolyline(x => x / L, load.QLocalStart.X, load.QLocalEnd.X, a, b, L);
            fe[3] += IntegratePolyline(x => (L - x) / L, load.MLocalStart.X, load.MLocalEnd.X, a, b, L);
            fe[9] += IntegratePolyline(x => x / L, load.MLocalStart.X, load.MLocalEnd.X, a, b, L);

            // Y loads use phiZ and fill entries 1,5,7,11; Z loads use phiY and fill 2,4,8,10, with
            // H2 and H4 negated for their rotation entries.
            fe[1] += IntegratePolyline(x => H1(x, L, phiZ), load.QLocalStart.Y, load.QLocalEnd.Y, a, b, L);
            fe[5] += IntegratePolyline(x => H2(x, L, phiZ), load.QLocalStart.Y, load.QLocalEnd.Y, a, b, L);
            fe[7] += IntegratePolyline(x => H3(x, L, phiZ), load.QLocalStart.Y, load.QLocalEnd.Y, a, b, L);
            fe[11] += IntegratePolyline(x => H4(x, L, phiZ), load.QLocalStart.Y, load.QLocalEnd.Y, a, b, L);
            fe[2] += IntegratePolyline(x => H1(x, L, phiY), load.QLocalStart.Z, load.QLocalEnd.Z, a, b, L);
            fe[4] += IntegratePolyline(x => -H2(x, L, phiY), load.QLocalStart.Z, load.QLocalEnd.Z, a, b, L);
            fe[8] += IntegratePolyline(x => H3(x, L, phiY), load.QLocalStart.Z, load.QLocalEnd.Z, a, b, L);
            fe[10] += IntegratePolyline(x => -H4(x, L, phiY), load.QLocalStart.Z, load.QLocalEnd.Z, a, b, L);

            return fe;
        }

        private static void GetShearPhi(ElementBase element, double L, out double phiY, out double phiZ)
        {
            // Both factors stay zero, which gives the plain Hermite functions, unless the element
            // is a BeamElement with a CrossSection_Beam; in that case a Material is required.
            phiY = 0.0;
            phiZ = 0.0;
            var beam = element as BeamElement;
            if (beam?.CrossSection is CrossSection_Beam beamSection)
            {
                if (beam.Material == null)
                    throw new InvalidOperationException($"BeamElement(Id={beam.Id}) requires a Material.");
                BeamElement.CalcShearPhi(beam.Material, beamSection, L, out phiY, out phiZ);
            }
        }

        private static double GetElementLength(ElementBase element, List<Node> nodes)
        {
            // A positive stored Length is used as is; otherwise the straight distance between the
            // first two node ids is computed.
            if (element.Length > 0) return element.Length;
            Node n1 = FindNodeById(nodes, element.NodeIds[0]);
            Node n2 = FindNodeById(nodes, element.NodeIds[1]);
            double dx = n2.Position.X - n1.Position.X;
            double dy = n2.Position.Y - n1.Position.Y;
            double dz = n2.Position.Z - n1.Position.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        private static Node FindNodeById(List<Node> nodes, int id)
        {
            // Linear search that returns the first node with a matching Id and throws if none has
            // it.
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Id == id) return nodes[i];
            }
            throw new Exception($"Node with Id={id} not found.");
        }
    }
}
