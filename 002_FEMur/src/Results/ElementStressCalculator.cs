/*
 * Turns a solved beam or truss element's local end displacements into internal forces and
 * evaluates them at any fraction along the member. The two build methods multiply the local
 * stiffness by the local displacements, subtract the fixed-end forces of the element's loads, and
 * convert the result to section-force signs. Every path first calls CollectLoadsForElement, so
 * gravity enters as a per-element load. CalcSectionForceCore then adds a load-induced correction
 * to a linear interpolation of the end values, integrating the piecewise-linear load profile by
 * three-point Gauss quadrature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Geometry;
using FEMur.Loads;
using FEMur.Elements;
using FEMur.Joints;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Results
{
    /// <summary>
    /// 等価節点力からの任意位置の断面力計算
    /// </summary>
    public static class ElementStressCalculator
    {
        // ========================================
        // ElementStress 構築
        // ========================================

        internal static ElementStress BuildElementStress(
            BeamElement element,
            Matrix<double> keLocal,
            Vector<double> uLocal,
            List<Load> loads,
            List<Nodes.Node> nodes,
            Joint joint)
        {
            double L = GetElementLength(element, nodes);
            var elementLoads = CollectLoadsForElement(loads, element, nodes);

            // Ke·u gives the end forces of the unloaded element; subtracting each element load's
            // equivalent nodal forces leaves the actual member-end forces.
            var localForces = keLocal * uLocal;
            foreach (var load in elementLoads)
            {
                if (load is ElementLoad elemLoad)
                {
                    var feq = EquivalentNodalForceCalculator.CalcLocalNodalForces(elemLoad, element, nodes, joint);
                    localForces -= feq;
                }
            }

            // Axial force, torsion and Mz are negated at end i and kept at end j, while My takes
            // the opposite pattern. Shears are left unset here and filled in below.
            var rawStress = new ElementStress(element.Id)
            {
                Fx_i = -localForces[0],
                Mx_i = -localForces[3],
                My_i = localForces[4],
                Mz_i = -localForces[5],
                Fx_j = localForces[6],
                Mx_j = localForces[9],
                My_j = -localForces[10],
                Mz_j = localForces[11],
            };

            // Must follow the moment assignments: the shear helpers derive shear from (Mz_j −
            // Mz_i)/L and (My_j − My_i)/L plus the load term. The end shears are therefore
            // recomputed this way rather than read from localForces.
            var shearI = CalcSectionForceCore(rawStress, elementLoads, 0.0, L);
            var sectionMid = CalcSectionForceCore(rawStress, elementLoads, 0.5, L);
            var shearJ = CalcSectionForceCore(rawStress, elementLoads, 1.0, L);

            rawStress.Fy_i = shearI.Fy;
            rawStress.Fz_i = shearI.Fz;
            rawStress.Fy_j = shearJ.Fy;
            rawStress.Fz_j = shearJ.Fz;
            rawStress.Fx_mid = sectionMid.Fx;
            rawStress.Fy_mid = sectionMid.Fy;
            rawStress.Fz_mid = sectionMid.Fz;
            rawStress.Mx_mid = sectionMid.Mx;
            rawStress.My_mid = sectionMid.My;
            rawStress.Mz_mid = sectionMid.Mz;

            return rawStress;
        }

        internal static ElementStress BuildTrussElementStress(
            TrussElement element,
            Matrix<double> keLocal,
            Vector<double> uLocal,
            List<Load> loads,
            List<Nodes.Node> nodes)
        {
            double L = GetElementLength(element, nodes);
            var elementLoads = CollectLoadsForElement(loads, element, nodes);

            // For the truss only indices 0 and 3 are used, as the axial end forces of nodes i and
            // j, and only the axial share of each element load is removed.
            var localForces = keLocal * uLocal;
            foreach (var load in elementLoads)
            {
                if (load is ElementLoad elemLoad)
                {
                    EquivalentNodalForceCalculator.CalcAxialNodalForces(elemLoad, L, out double fxi, out double fxj);
                    localForces[0] -= fxi;
                    localForces[3] -= fxj;
                }
            }

            var rawStress = new ElementStress(element.Id)
            {
                Fx_i = -localForces[0],
                Fx_j = localForces[3],
            };

            // All six components are evaluated at midspan, but only Fx is kept.
            var sectionMid = CalcSectionForceCore(rawStress, elementLoads, 0.5, L);
            rawStress.Fx_mid = sectionMid.Fx;

            return rawStress;
        }

        // ========================================
        // 任意位置の断面力計算
        // ========================================

        public static SectionForceAtPoint CalcSectionForce(
            ElementStress stress,
            ElementBase element,
            List<Load> loads,
            List<Nodes.Node> nodes,
            double xi)
        {
            // Loads are collected again on every call, so results match the built stress only when
            // the same load list and nodes are passed.
            double L = GetElementLength(element, nodes);
            var elementLoads = CollectLoadsForElement(loads, element, nodes);
            return CalcSectionForceCore(stress, elementLoads, xi, L);
        }

        public static List<SectionForceAtPoint> CalcSectionForces(
            ElementStress stress,
            ElementBase element,
            List<Load> loads,
            List<Nodes.Node> nodes,
            int divisions = 10)
        {
            double L = GetElementLength(element, nodes);
            var elementLoads = CollectLoadsForElement(loads, element, nodes);
            // Produces divisions + 1 evenly spaced points including both ends; divisions = 10
            // gives 0, 0.1, …, 1.0. With divisions = 0 the only position is 0/0, which is NaN.
            var result = new List<SectionForceAtPoint>(divisions + 1);
            for (int i = 0; i <= divisions; i++)
            {
                double xi = (double)i / divisions;
                result.Add(CalcSectionForceCore(stress, elementLoads, xi, L));
            }
            return result;
        }

        // ========================================
        // Private Helpers
        // ========================================

        private static SectionForceAtPoint CalcSectionForceCore(
            ElementStress stress,
            List<Load> elementLoads,
            double xi,
            double L)
        {
            return new SectionForceAtPoint
            {
                Position = xi,
                Fx = CalcAxialForce(stress, elementLoads, xi, L),
                Fy = CalcShearForceY(stress, elementLoads, xi, L),
                Fz = CalcShearForceZ(stress, elementLoads, xi, L),
                Mx = CalcTorsion(stress, elementLoads, xi, L),
                My = CalcBendingMomentY(stress, elementLoads, xi, L),
                Mz = CalcBendingMomentZ(stress, elementLoads, xi, L),
            };
        }

        /// <summary>
        /// A null list yields an empty result. An ElementLoad is kept only when its ElementId
        /// matches, a GravityLoad is converted for this element and dropped when conversion returns
        /// null, and other load types are ignored.
        /// </summary>
        private static List<Load> CollectLoadsForElement(List<Load> loads, ElementBase element, List<Nodes.Node> nodes)
        {
            var elementLoads = new List<Load>();
            if (loads == null) return elementLoads;
            foreach (var load in loads)
            {
                if (load is ElementLoad elemLoad)
                {
                    if (elemLoad.ElementId == element.Id)
                        elementLoads.Add(elemLoad);
                }
                else if (load is GravityLoad gravityLoad)
                {
                    var equivalentLoad = TryCreateGravityEquivalentLoad(gravityLoad, element, nodes);
                    if (equivalentLoad != null)
                    {
                        elementLoads.Add(equivalentLoad);
                    }
                }
            }
            return elementLoads;
        }

        private static double CalcAxialForce(ElementStress stress, List<Load> loads, double xi, double L)
        {
            // Linear shape functions between the end values; Fx_i = 10, Fx_j = 20 and xi = 0.25
            // give 12.5 before the load correction.
            double N1 = 1.0 - xi;
            double N2 = xi;
            double x = L * xi;

            double Fx = stress.Fx_i * N1 + stress.Fx_j * N2;
            foreach (var load in loads)
            {
                if (load is ElementLoad eLoad)
                    Fx += AxialCorrection(eLoad.QLocalStart.X, eLoad.QLocalEnd.X, eLoad.OffsetStart, eLoad.OffsetEnd, L, x);
            }

            return Fx;
        }

        private static double CalcShearForceY(ElementStress stress, List<Load> loads, double xi, double L)
        {
            double x = L * xi;

            // The end-moment term is uniform along the member; the local Y component of each
            // element load supplies the part that varies with x.
            double Vy = (stress.Mz_j - stress.Mz_i) / L;
            foreach (var load in loads)
            {
                if (load is ElementLoad eLoad)
                    Vy += ShearParticular(eLoad.QLocalStart.Y, eLoad.QLocalEnd.Y, eLoad.OffsetStart, eLoad.OffsetEnd, L, x);
            }

            return Vy;
        }

        private static double CalcShearForceZ(ElementStress stress, List<Load> loads, double xi, double L)
        {
            double x = L * xi;

            // Same scheme as CalcShearForceY, pairing the My end moments with the local Z load
            // component.
            double Vz = (stress.My_j - stress.My_i) / L;
            foreach (var load in loads)
            {
                if (load is ElementLoad eLoad)
                    Vz += ShearParticular(eLoad.QLocalStart.Z, eLoad.QLocalEnd.Z, eLoad.OffsetStart, eLoad.OffsetEnd, L, x);
            }

            return Vz;
        }

        private static double CalcBendingMomentY(ElementStress stress, List<Load> loads, double xi, double L)
        {
            double N1 = 1.0 - xi;
            double N2 = xi;
            double x = L * xi;

            // The moment about y is driven by the local Z load component, mirroring
            // CalcBendingMomentZ, which uses the Y component.
            double My = stress.My_i * N1 + stress.My_j * N2;
            foreach (var load in loads)
            {
                if (load is ElementLoad eLoad)
                    My += MomentParticular(eLoad.QLocalStart.Z, eLoad.QLocalEnd.Z, eLoad.OffsetStart, eLoad.OffsetEnd, L, x);
            }

            return My;
        }

        private static double CalcBendingMomentZ(ElementStress stress, List<Load> loads, double xi, double L)
        {
            double N1 = 1.0 - xi;
            double N2 = xi;
            double x = L * xi;

            double Mz = stress.Mz_i * N1 + stress.Mz_j * N2;
            foreach (var load in loads)
            {
                if (load is ElementLoad eLoad)
                    Mz += MomentParticular(eLoad.QLocalStart.Y, eLoad.QLocalEnd.Y, eLoad.OffsetStart, eLoad.OffsetEnd, L, x);
            }

            return Mz;
        }

        private static double CalcTorsion(ElementStress stress, List<Load> loads, double xi, double L)
        {
            double N1 = 1.0 - xi;
            double N2 = xi;

            // A distributed moment about local X is treated exactly like an axial load, with the
            // same end-zero correction as CalcAxialForce.
            double Mx = stress.Mx_i * N1 + stress.Mx_j * N2;
            foreach (var load in loads)
            {
                if (load is ElementLoad eLoad)
                    Mx += AxialCorrection(eLoad.MLocalStart.X, eLoad.MLocalEnd.X,
                                         eLoad.OffsetStart, eLoad.OffsetEnd, L, L * xi);
            }

            return Mx;
        }

        // ========================================
        // インテグラルユーティリティ
        // ========================================

        // Evaluate ∫₀ˣ p and ∫₀ˣ (x-ξ) p over the piecewise-linear load profile.
        private static void PolylineIntegrals(
            double x, double wStart, double wEnd,
            double a, double b, double L,
            out double i0, out double i1)
        {
            // The profile rises from 0 at ξ = 0 to wStart at a, runs linearly to wEnd at L − b,
            // then falls to 0 at L. The outputs are i0 = ∫₀ˣ p dξ and i1 = ∫₀ˣ (x − ξ) p dξ, and
            // with a = b = 0 the two outer segments have zero width and add nothing.
            i0 = 0.0;
            i1 = 0.0;
            AccumulateSegment(ref i0, ref i1, x, 0.0, a, 0.0, wStart);
            AccumulateSegment(ref i0, ref i1, x, a, L - b, wStart, wEnd);
            AccumulateSegment(ref i0, ref i1, x, L - b, L, wEnd, 0.0);
        }

        // Gauss 3-point quadrature over [xLo, min(x, xHi)] of w·1 and w·(x−ξ),
        // where w varies linearly from wLo to wHi across the segment.
        private static void AccumulateSegment(ref double i0, ref double i1,
                                               double x, double xLo, double xHi,
                                               double wLo, double wHi)
        {
            // Integration stops at x, so a segment starting at or after x, or of zero width,
            // contributes nothing. Because hi never exceeds xHi, full is above 1e-12 whenever the
            // division below runs.
            double hi = Math.Min(x, xHi);
            double width = hi - xLo;
            if (width <= 1e-12) return;
            double full = xHi - xLo;
            double h = width / 2.0;
            double center = (xLo + hi) / 2.0;
            for (int k = 0; k < 3; k++)
            {
                double xi_pt = center + h * GaussXi[k];
                // The load is interpolated over the whole segment, not the truncated part, so a
                // partly covered segment still sees its true values. Three-point Gauss is exact
                // for polynomials up to degree five, and these integrands are at most quadratic.
                double tRatio = (xi_pt - xLo) / full;
                double w = wLo + (wHi - wLo) * tRatio;
                i0 += GaussW[k] * w * h;
                i1 += GaussW[k] * (x - xi_pt) * w * h;
            }
        }

        private static double AxialCorrection(
            double wStart, double wEnd, double a, double b, double L, double x)
        {
            // Takes the first output of both calls, giving −∫₀ˣ p + (x/L)∫₀ᴸ p, which is zero at
            // both ends. For a uniform load over the full length the integral grows linearly, so
            // the correction is zero everywhere.
            PolylineIntegrals(x, wStart, wEnd, a, b, L, out double ix0, out double _);
            PolylineIntegrals(L, wStart, wEnd, a, b, L, out double iL0, out double _);
            return -ix0 + (x / L) * iL0;
        }

        private static double ShearParticular(
            double wStart, double wEnd, double a, double b, double L, double x)
        {
            // The second call takes the second output, giving ∫₀ˣ p − (1/L)∫₀ᴸ (L − ξ) p dξ. For
            // uniform w over the full length this is w·x − wL/2: −wL/2 at x = 0 and +wL/2 at x =
            // L.
            PolylineIntegrals(x, wStart, wEnd, a, b, L, out double ix0, out double _);
            PolylineIntegrals(L, wStart, wEnd, a, b, L, out double _, out double iL1);
            return ix0 - iL1 / L;
        }

        private static double MomentParticular(
            double wStart, double wEnd, double a, double b, double L, double x)
        {
            // Gives ∫₀ˣ (x − ξ) p − (x/L)∫₀ᴸ (L − ξ) p, which is zero at both ends. For uniform w
            // over the full length it equals −w·x(L − x)/2, so −wL²/8 at midspan.
            PolylineIntegrals(x, wStart, wEnd, a, b, L, out double _, out double ix1);
            PolylineIntegrals(L, wStart, wEnd, a, b, L, out double _, out double iL1);
            return ix1 - (x / L) * iL1;
        }

        private static double GetElementLength(ElementBase element, List<Nodes.Node> nodes)
        {
            // A positive stored Length is used as is; otherwise the length comes from the two node
            // positions found by Id, and First throws InvalidOperationException if either node is
            // missing.
            if (element.Length > 0) return element.Length;
            var ni = nodes.First(n => n.Id == element.NodeIds[0]);
            var nj = nodes.First(n => n.Id == element.NodeIds[1]);
            double dx = nj.Position.X - ni.Position.X;
            double dy = nj.Position.Y - ni.Position.Y;
            double dz = nj.Position.Z - ni.Position.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// GravityLoad を element に対する等価 ElementLoad に変換する。
        /// </summary>
        private static Load TryCreateGravityEquivalentLoad(
            GravityLoad gravityLoad, ElementBase element, List<Nodes.Node> nodes)
        {
            // A null return means no equivalent load applies, and CollectLoadsForElement skips it.
            return gravityLoad.ToEquivalentElementLoad(element, nodes);
        }

        /// <summary>
        /// Standard three-point Gauss–Legendre points ±√(3/5) and 0 with weights 5/9, 8/9, 5/9 on
        /// [−1, 1], scaled by the half-width h in AccumulateSegment.
        /// </summary>
        private static readonly double[] GaussXi = { -0.7745966692414834, 0.0, 0.7745966692414834 };
        private static readonly double[] GaussW = { 5.0 / 9.0, 8.0 / 9.0, 5.0 / 9.0 };
    }
}
