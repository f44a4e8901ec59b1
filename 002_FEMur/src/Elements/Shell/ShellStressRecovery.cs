/*
 * Turns a shell element's local nodal displacements into plate stress resultants: membrane forces,
 * bending moments and transverse shear forces at the face centre and at each corner. Compute
 * checks the section and material and builds the membrane, bending and shear constitutive
 * matrices. It then splits the six-per-node displacement vector into membrane and bending parts
 * and passes them to the quad or triangle path. The quad path samples the centre and four Gauss
 * points, using incompatible-mode membrane strains and MITC bending and shear, then extrapolates
 * the Gauss values to the corners. The triangle path samples the centroid and the three vertices
 * directly. Results go into a ShellStress that carries copies of the frame axes.
 */
using System;
using FEMur.CrossSections;
using FEMur.Results;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Elements.Shell
{
    /// <summary>
    /// Recovers plate-theory stress resultants from the local nodal displacement vector.
    /// </summary>
    internal static class ShellStressRecovery
    {
        /// <summary>
        /// uLocal must hold at least six entries per node, in the same node order as the frame.
        /// </summary>
        public static ShellStress Compute(ShellElement element, ShellLocalFrame frame, Vector<double> uLocal)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (frame == null) throw new ArgumentNullException(nameof(frame));
            if (uLocal == null) throw new ArgumentNullException(nameof(uLocal));

            // The `as` cast gives null for any other section type, so a beam section raises the
            // same error as a missing or zero-thickness shell section.
            CrossSection_Shell shell = element.CrossSection as CrossSection_Shell;
            if (shell == null || shell.Thickness <= 0.0)
                throw new InvalidOperationException($"ShellElement ID {element.Id} requires a CrossSection_Shell with positive thickness.");
            if (element.Material == null)
                throw new InvalidOperationException($"ShellElement ID {element.Id} requires a Material.");

            double t = shell.Thickness;
            Matrix<double> dm = ShellConstitutive.Membrane(element.Material.E, element.Material.Nu, t);
            Matrix<double> db = ShellConstitutive.Bending(element.Material.E, element.Material.Nu, t);
            // Unlike the membrane and bending matrices, the shear matrix is built by the element
            // and depends on the frame as well as the thickness.
            Matrix<double> ds = element.BuildShearConstitutive(frame, t);

            int n = frame.NodeCount;
            Vector<double> um = Vector<double>.Build.Dense(3 * n);
            Vector<double> ub = Vector<double>.Build.Dense(3 * n);
            // Each node's six entries are split as follows: 0, 1 and 5 go to the membrane vector,
            // and 2, 3 and 4 go to the bending vector. For example, node 1 reads uLocal[6..11]
            // into um[3..5] and ub[3..5].
            for (int i = 0; i < n; i++)
            {
                um[3 * i] = uLocal[6 * i];
                um[3 * i + 1] = uLocal[6 * i + 1];
                um[3 * i + 2] = uLocal[6 * i + 5];

                ub[3 * i] = uLocal[6 * i + 2];
                ub[3 * i + 1] = uLocal[6 * i + 3];
                ub[3 * i + 2] = uLocal[6 * i + 4];
            }

            // The axes are cloned so the result does not share arrays with the frame.
            ShellStress stress = new ShellStress(element.Id)
            {
                LocalAxisXArray = (double[])frame.Ex.Clone(),
                LocalAxisYArray = (double[])frame.Ey.Clone(),
                LocalAxisZArray = (double[])frame.Ez.Clone(),
                NodesArray = new ShellStressSample[n]
            };

            // NodeCount comes from the frame, which Create limits to 3 or 4.
            if (n == 4)
                ComputeQuad(frame, um, ub, dm, db, ds, stress);
            else
                ComputeTri(frame, um, ub, dm, db, ds, stress);

            return stress;
        }

        private static void ComputeQuad(
            ShellLocalFrame frame,
            Vector<double> um,
            Vector<double> ub,
            Matrix<double> dm,
            Matrix<double> db,
            Matrix<double> ds,
            ShellStress stress)
        {
            double[] x = frame.LocalX;
            double[] y = frame.LocalY;

            // Only the first two membrane entries per node enter the quad membrane field; the
            // third membrane slot in um is dropped here.
            Vector<double> ue = Vector<double>.Build.Dense(8);
            for (int i = 0; i < 4; i++)
            {
                ue[2 * i] = um[3 * i];
                ue[2 * i + 1] = um[3 * i + 1];
            }

            MembraneQm6.BuildCenterJacobian(x, y, out double j11c, out double j12c, out double j21c, out double j22c);
            MembraneQm6.BuildBlocks(
                x,
                y,
                dm,
                out _,
                out Matrix<double> kmOmega,
                out Matrix<double> kiAlpha);
            // The internal-mode parameters are condensed out of the nodal translations: alpha
            // solves kiAlpha · alpha = −kmOmegaᵀ · ue.
            Vector<double> alpha = -kiAlpha.Solve(kmOmega.TransposeThisAndMultiply(ue));

            // Tying rows depend only on geometry, so they are built once and reused at all five
            // sample points.
            double[][] tyingRows = MitcQuad4.BuildTyingRows(x, y);

            // The centre sample sits at xi = eta = 0. The same centre Jacobian is passed to every
            // sample, so the internal-mode strains always use it.
            stress.Center = SampleQuad(
                x, y, 0.0, 0.0,
                j11c, j12c, j21c, j22c, tyingRows,
                ue, alpha, ub, dm, db, ds);

            ShellStressSample[] gaussStress = new ShellStressSample[4];
            for (int i = 0; i < 4; i++)
            {
                gaussStress[i] = SampleQuad(
                    x, y, MitcQuad4.GaussXi[i], MitcQuad4.GaussEta[i],
                    j11c, j12c, j21c, j22c, tyingRows,
                    ue, alpha, ub, dm, db, ds);
            }

            // These signs place node 0 at (−1, −1), node 1 at (1, −1), node 2 at (1, 1) and node 3
            // at (−1, 1) in natural coordinates.
            double[] signXi = { -1.0, 1.0, 1.0, -1.0 };
            double[] signEta = { -1.0, -1.0, 1.0, 1.0 };
            for (int i = 0; i < 4; i++)
            {
                ShellStressSample extrapolated = new ShellStressSample();
                for (int gp = 0; gp < 4; gp++)
                {
                    // Only the sign of each Gauss coordinate is used, so the Gauss points are
                    // treated as lying at ±1/√3 in each direction.
                    double gxi = MitcQuad4.GaussXi[gp] > 0.0 ? 1.0 : -1.0;
                    double geta = MitcQuad4.GaussEta[gp] > 0.0 ? 1.0 : -1.0;
                    // This evaluates at a corner the bilinear field through the four Gauss values,
                    // with the Gauss points scaled to ±1. The Gauss point on the corner's side in
                    // both directions weighs 0.25(1+√3)² ≈ 1.866, the opposite one 0.25(1−√3)² ≈
                    // 0.134, and the two mixed ones −0.5 each. The weights sum to 1, so a uniform
                    // field is reproduced unchanged.
                    double weight = 0.25 * (1.0 + Sqrt3 * signXi[i] * gxi) * (1.0 + Sqrt3 * signEta[i] * geta);
                    AddScaled(extrapolated, gaussStress[gp], weight);
                }

                stress.NodesArray[i] = extrapolated;
            }
        }

        private static ShellStressSample SampleQuad(
            double[] x,
            double[] y,
            double xi,
            double eta,
            double j11c,
            double j12c,
            double j21c,
            double j22c,
            double[][] tyingRows,
            Vector<double> um,
            Vector<double> alpha,
            Vector<double> ub,
            Matrix<double> dm,
            Matrix<double> db,
            Matrix<double> ds)
        {
            MembraneQm6.BuildStrainMatrices(x, y, xi, eta, j11c, j12c, j21c, j22c, out Matrix<double> bmm, out Matrix<double> bma, out _);
            MitcQuad4.BuildBendingStrainMatrices(x, y, xi, eta, tyingRows, out Matrix<double> bb, out Matrix<double> gs, out _);

            // Membrane strain combines the nodal part with the condensed internal-mode part;
            // bending and shear use only ub.
            Vector<double> epsilonM = bmm * um + bma * alpha;
            Vector<double> nLocal = dm * epsilonM;
            Vector<double> mLocal = db * (bb * ub);
            // Only the first two shear components are read, as Qx and Qy.
            Vector<double> qLocal = ds * (gs * ub);

            return new ShellStressSample
            {
                Nx = nLocal[0],
                Ny = nLocal[1],
                Nxy = nLocal[2],
                Mx = mLocal[0],
                My = mLocal[1],
                Mxy = mLocal[2],
                Qx = qLocal[0],
                Qy = qLocal[1]
            };
        }

        private static void ComputeTri(
            ShellLocalFrame frame,
            Vector<double> um,
            Vector<double> ub,
            Matrix<double> dm,
            Matrix<double> db,
            Matrix<double> ds,
            ShellStress stress)
        {
            double[] x = frame.LocalX;
            double[] y = frame.LocalY;
            double area = frame.ProjectedArea;

            // The curvature matrix takes no sample-point argument, so the bending moments are the
            // same at the centroid and at every corner.
            Matrix<double> bb = MitcTri3.BuildCurvatureStrainMatrix(x, y, area);
            Vector<double> mBending = db * (bb * ub);

            // These are pairs of area coordinates (l1, l2): the centroid (1/3, 1/3) first, then
            // (0, 0), (1, 0) and (0, 1).
            double[] samplePoints =
            {
                1.0 / 3.0, 1.0 / 3.0,
                0.0, 0.0,
                1.0, 0.0,
                0.0, 1.0
            };

            ShellStressSample[] sampled = new ShellStressSample[4];
            for (int i = 0; i < 4; i++)
            {
                double l1 = samplePoints[2 * i];
                double l2 = samplePoints[2 * i + 1];
                Vector<double> membrane = dm * (MitcTri3.BuildMembraneStrainMatrix(x, y, area, l1, l2) * um);
                Vector<double> shear = ds * (MitcTri3.BuildShearStrainMatrix(x, y, area, l1, l2) * ub);

                sampled[i] = new ShellStressSample
                {
                    Nx = membrane[0],
                    Ny = membrane[1],
                    Nxy = membrane[2],
                    Mx = mBending[0],
                    My = mBending[1],
                    Mxy = mBending[2],
                    Qx = shear[0],
                    Qy = shear[1]
                };
            }

            stress.Center = sampled[0];
            // Entries 1 to 3 become the node results in that order; which node each point matches
            // is set by how MitcTri3 defines l1 and l2.
            stress.NodesArray = new[] { sampled[1], sampled[2], sampled[3] };
        }

        /// <summary>
        /// Adds factor times each resultant of source onto target in place; the corner loop uses it
        /// to build the weighted sum of Gauss samples.
        /// </summary>
        private static void AddScaled(ShellStressSample target, ShellStressSample source, double factor)
        {
            target.Nx += source.Nx * factor;
            target.Ny += source.Ny * factor;
            target.Nxy += source.Nxy * factor;
            target.Mx += source.Mx * factor;
            target.My += source.My * factor;
            target.Mxy += source.Mxy * factor;
            target.Qx += source.Qx * factor;
            target.Qy += source.Qy * factor;
        }

        private static readonly double Sqrt3 = Math.Sqrt(3.0);
    }
}
