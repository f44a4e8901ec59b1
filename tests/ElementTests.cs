/*
 * Tests of the line elements and beam sections: a Timoshenko cantilever built from BeamElement's
 * global stiffness (T·K·Tᵀ) against the closed-form tip displacements, the local axes and the
 * 12×12 transformation with and without a roll angle, the section properties of the H, T, L, Box
 * and Circle shapes against values worked by hand (the H section against the steel handbook
 * values of H-400×200×8×13, r = 16), and a skew truss's axial stiffness.
 */
using System;
using System.Collections.Generic;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Materials;
using FEMur.Nodes;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace FEMur.Tests
{
    public class ElementTests
    {
        private static readonly Material Steel = new Material_Isotropic("Steel", "SN400", 205000, 0.3, 7.85e-6);

        private static List<Node> Nodes(Point3 end) => [new Node(1, new Point3(0, 0, 0)), new Node(2, end)];

        private static Matrix<double> GlobalStiffness(ElementBase element, List<Node> nodes)
        {
            var t = element.CalcTransformationMatrix(nodes);
            return t * element.CalcLocalStiffness(nodes) * t.Transpose();
        }

        [Fact]
        public void CantileverTipMatchesTimoshenkoClosedForm()
        {
            // Beam along global +Y, fixed at node 1: local y = −X, local z = +Z.
            const double L = 1000, P = 1000, N = 5000, T = 2e6;
            var section = new CrossSection_Custom("S", 5000, 8e7, 2e7, 1e6, 2000, 3000);
            var nodes = Nodes(new Point3(0, L, 0));
            var beam = new BeamElement(1, 1, 2, Steel, section);

            var k = GlobalStiffness(beam, nodes);
            var kFree = k.SubMatrix(6, 6, 6, 6);
            // FX = P, FY = N (axial), FZ = −P, MY = T (torsion).
            var f = Vector<double>.Build.DenseOfArray([P, N, -P, 0, T, 0]);
            var u = kFree.Inverse() * f;

            double E = Steel.E, G = Steel.G;
            double[] expected =
            [
                P * L * L * L / (3 * E * 2e7) + P * L / (G * 2000), // bending with Izz plus shear on Asy
                N * L / (E * 5000),
                -(P * L * L * L / (3 * E * 8e7) + P * L / (G * 3000)), // bending with Iyy plus shear on Asz
                -P * L * L / (2 * E * 8e7),
                T * L / (G * 1e6),
                -P * L * L / (2 * E * 2e7)
            ];
            for (int i = 0; i < 6; i++)
                Assert.Equal(expected[i], u[i], Math.Abs(expected[i]) * 1e-9);
            Assert.Equal(L, beam.Length, 9);
        }

        [Theory]
        // Horizontal member, β = 30°: y and z turn about x by the right-hand rule.
        [InlineData(1000.0, 0.0, 0.0, 30.0, 0.0, 0.86602540378, 0.5, 0.0, -0.5, 0.86602540378)]
        // Vertical member: local y is global Y.
        [InlineData(0.0, 0.0, 1000.0, 0.0, 0.0, 1.0, 0.0, -1.0, 0.0, 0.0)]
        public void TransformationHoldsRolledLocalAxes(double x, double y, double z, double beta,
            double eyX, double eyY, double eyZ, double ezX, double ezY, double ezZ)
        {
            var nodes = Nodes(new Point3(x, y, z));
            var beam = new BeamElement(-1, 1, 2, Steel, new CrossSection_Box("R", 100, 200, 0, 0), beta);

            var t = beam.CalcTransformationMatrix(nodes);

            double length = Math.Sqrt(x * x + y * y + z * z);
            double[][] axes = [[x / length, y / length, z / length], [eyX, eyY, eyZ], [ezX, ezY, ezZ]];
            Assert.Equal(12, t.RowCount);
            for (int block = 0; block < 4; block++)
                for (int col = 0; col < 3; col++)
                    for (int row = 0; row < 3; row++)
                        Assert.Equal(axes[col][row], t[3 * block + row, 3 * block + col], 9);
            // Orthonormal with zero off-diagonal blocks.
            Assert.True((t * t.Transpose() - Matrix<double>.Build.DenseIdentity(12)).FrobeniusNorm() < 1e-12);
        }

        private static object[] Row(CrossSection_Beam s, double a, double iyy, double izz, double j, double cy, double cz,
            double relTol = 1e-8) => [s, a, iyy, izz, j, cy, cz, relTol];

        public static IEnumerable<object[]> Sections()
        {
            // Handbook values of H-400×200×8×13, r = 16 (rounded): 84.12 cm², 23700 cm⁴, 1740 cm⁴;
            // J = (2·200·13³ + 374·8³)/3.
            yield return Row(new CrossSection_H("H", 200, 400, 13, 8, 16), 8412, 2.37e8, 1.74e7, 356762.6667, 0, 0, 5e-3);
            // T 200×100×10×20: flange 2000 at z = 190, web 1800 at z = 90 (from the stem tip).
            yield return Row(new CrossSection_T("T", 200, 100, 10, 20, 0), 3800, 14400350.877, 1681666.6667, 326666.6667, 142.631579, 0);
            // L 100×50×10: leg 10×100 at (5, 50) and 40×10 at (30, 5).
            yield return Row(new CrossSection_L("L", 100, 50, 10), 1400, 1415238.0952, 240238.0952, 46666.66667, 37.142857, 12.142857);
            // Box 100×200×10: (100·200³ − 80·180³)/12; J = 4·(90·190)²·10/(2·(90 + 190)).
            yield return Row(new CrossSection_Box("B", 100, 200, 10, 0), 5600, 27786666.667, 8986666.6667, 20886428.571, 0, 0);
            // Solid rectangle (t = 0): J = 200·100³·(1/3 − 0.21·0.5·(1 − 0.5⁴/12)).
            yield return Row(new CrossSection_Box("R", 100, 200, 0, 0), 20000, 66666666.667, 16666666.667, 45776041.667, 0, 0);
            // Rounding every corner of a 100 square with r = 50 leaves a circle of D = 100; the inner
            // corners (r − t = 40) leave a hole of D = 80, and the wall centre line is a circle of
            // radius 45, so J = 2π·45³·10.
            yield return Row(new CrossSection_Box("O", 100, 100, 10, 50), 2827.433388, 2898119.2232, 2898119.2232, 5725552.6, 0, 0);
            yield return Row(new CrossSection_Circle("C", 100, 0), 7853.981634, 4908738.5212, 4908738.5212, 9817477.0424, 0, 0);
            yield return Row(new CrossSection_Circle("P", 100, 10), 2827.433388, 2898119.2232, 2898119.2232, 5796238.4464, 0, 0);
        }

        [Theory]
        [MemberData(nameof(Sections))]
        public void SectionPropertiesMatchHandValues(CrossSection_Beam s, double a, double iyy, double izz, double j,
            double cy, double cz, double relTol)
        {
            Assert.Equal(a, s.A, a * relTol);
            Assert.Equal(iyy, s.Iyy, iyy * relTol);
            Assert.Equal(izz, s.Izz, izz * relTol);
            Assert.Equal(j, s.J, j * 1e-8);
            Assert.Equal(cy, s.Cy, 1e-5);
            Assert.Equal(cz, s.Cz, 1e-5);
        }

        [Fact]
        public void SkewTrussHasAxialStiffnessAlongItsAxis()
        {
            var nodes = Nodes(new Point3(300, 0, 400));
            var truss = TrussElement.FromNodeIds(1, 2, Steel, new CrossSection_Custom("A", 1000, 1, 1, 1), id: 1);

            var k = GlobalStiffness(truss, nodes);

            double ea = Steel.E * 1000 / 500;
            double[] c = [0.6, 0, 0.8];
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < 6; j++)
                {
                    double sign = (i < 3) == (j < 3) ? 1 : -1;
                    Assert.Equal(sign * ea * c[i % 3] * c[j % 3], k[i, j], 1e-6);
                }
        }
    }
}
