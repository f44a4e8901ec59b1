/*
 * Computes post-solve strain energy for beam and truss members from a stored displacement vector,
 * and skips every other element type. The public overloads check that a displacement vector
 * exists, map node ids to their positions in Model.Nodes, and hand each member to a beam or truss
 * routine. Each routine gathers the member's nodal displacements from the six-per-node global
 * vector and rotates them into the member frame. It then forms ½·vᵀKv with the local stiffness,
 * condensed when a joint is attached. Beams also split the energy into axial, torsion and two
 * bending parts using closed-form section formulas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using FEMur.Elements;
using FEMur.Models;
using FEMur.Nodes;
using FEMur.Results;

namespace FEMur.Solver
{
    /// <summary>
    /// 변형 에너지 계산기.
    ///
    /// 정리 (Clough & Penzien):
    ///   U = (1/2) * v^T * K * v
    ///
    /// 로컬 좌표계에서:
    ///   U_axial   = EA/(2L) * (v2 - v1)^2
    ///   U_torsion = GJ/(2L) * (θ2 - θ1)^2
    ///   U_bending = (1/2) * ∫ E*I*(d²w/dx²)² dx
    ///             ≈ (1/2) * [12EI/L³*v1² + ... (위 beam stiffness matrix 형태와 동일)]
    ///
    /// 각 항의 의미:
    /// - U_axial: 축방향 변형 에너지 (인장/압축)
    /// - U_bending: 굽힘 변형 에너지 (Y축, Z축 굽힘)
    /// - U_torsion: 비틀림 변형 에너지
    ///
    /// 각 부재별로 상세 에너지를 계산할 수 있으며,
    /// 전체 구조물의 총 변형 에너지도 계산 가능합니다.
    /// </summary>
    public sealed class DeformationEnergyCalculator
    {
        /// <summary>
        /// Every node owns six consecutive entries in the global displacement vector, so the node
        /// at position i starts at entry i·6.
        /// </summary>
        private const int DOF_PER_NODE = 6;

        /// <summary>
        /// 변형 에너지 결과 클래스.
        /// </summary>
        public sealed class DeformationEnergyResult
        {
            /// <summary>전체 구조물의 총 변형 에너지.</summary>
            public double TotalEnergy { get; set; }

            /// <summary>축방향 변형 에너지의 총합.</summary>
            public double TotalAxialEnergy { get; set; }

            /// <summary>굽힘 변형 에너지의 총합.</summary>
            public double TotalBendingEnergy { get; set; }

            /// <summary>비틀림 변형 에너지의 총합.</summary>
            public double TotalTorsionEnergy { get; set; }

            /// <summary>부재별 변형 에너지 상세 정보.</summary>
            public List<ElementDeformationEnergy> ElementEnergies { get; set; } = new();
        }

        /// <summary>
        /// 부재별 변형 에너지 상세 정보.
        /// </summary>
        public sealed class ElementDeformationEnergy
        {
            /// <summary>
            /// Copied from the member's Id, so results can be matched back to elements.
            /// </summary>
            public int ElementId { get; set; }

            /// <summary>부재의 총 변형 에너지.</summary>
            public double TotalEnergy { get; set; }

            /// <summary>축방향 변형 에너지.</summary>
            public double AxialEnergy { get; set; }

            /// <summary>Y축 굽힘 변형 에너지.</summary>
            public double BendingYEnergy { get; set; }

            /// <summary>Z축 굽힘 변형 에너지.</summary>
            public double BendingZEnergy { get; set; }

            /// <summary>비틀림 변형 에너지.</summary>
            public double TorsionEnergy { get; set; }

            /// <summary>Y축과 Z축 굽힘 변형 에너지의 합.</summary>
            public double BendingEnergy => BendingYEnergy + BendingZEnergy;
        }

        /// <summary>
        /// 모델의 변형 에너지를 계산합니다.
        /// 모델이 이미 해석되었어야 하며, 결과 데이터가 필요합니다.
        /// </summary>
        public DeformationEnergyResult Calculate(Model model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // Both IsSolved and a stored displacement vector are required; this overload then
            // defers to the overload that takes a Result.
            if (!model.IsSolved || model.Result == null || model.Result.DisplacementVector == null)
            {
                throw new InvalidOperationException("Model has not been solved yet.");
            }

            return Calculate(model, model.Result);
        }

        /// <summary>
        /// 특정 결과에 대한 변형 에너지를 계산합니다.
        /// </summary>
        public DeformationEnergyResult Calculate(Model model, Result result)
        {
            // This overload accepts any Result, not only model.Result, and does not check
            // IsSolved.
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (result == null || result.DisplacementVector == null)
            {
                throw new InvalidOperationException("Result has no nodal displacements.");
            }

            var energyResult = new DeformationEnergyResult();
            var globalDisplacements = result.DisplacementVector;
            // Only joints with a non-negative ElementId are keyed; two joints on the same element
            // make ToDictionary throw ArgumentException.
            var jointByElementId = (model.Joints ?? new List<Joints.Joint>())
                .Where(j => j != null && j.ElementId >= 0)
                .ToDictionary(j => j.ElementId, j => j)
                ?? new Dictionary<int, Joints.Joint>();
            // Built once per call, so each member looks up its node positions in constant time.
            var nodeIndexById = BuildNodeIndexById(model.Nodes);

            // 각 부재의 변형 에너지 계산
            foreach (var element in model.Elements)
            {
                // Elements that are neither beams nor trusses add no entry and no energy.
                if (element is BeamElement beamElement)
                {
                    var beamEnergy = CalculateBeamElementEnergy(
                        model,
                        beamElement,
                        globalDisplacements,
                        jointByElementId,
                        nodeIndexById);
                    energyResult.ElementEnergies.Add(beamEnergy);
                }
                else if (element is TrussElement trussElement)
                {
                    var trussEnergy = CalculateTrussElementEnergy(model, trussElement, globalDisplacements, nodeIndexById);
                    energyResult.ElementEnergies.Add(trussEnergy);
                }
            }

            // 총합 계산
            energyResult.TotalEnergy = energyResult.ElementEnergies.Sum(e => e.TotalEnergy);
            // The component totals are summed from each member's split, while the TotalEnergy just
            // above comes from each member's full ½·vᵀKv.
            energyResult.TotalAxialEnergy = energyResult.ElementEnergies.Sum(e => e.AxialEnergy);
            energyResult.TotalBendingEnergy = energyResult.ElementEnergies.Sum(e => e.BendingEnergy);
            energyResult.TotalTorsionEnergy = energyResult.ElementEnergies.Sum(e => e.TorsionEnergy);

            return energyResult;
        }

        /// <summary>
        /// 구조물의 총 변형 에너지만 계산합니다 (간편 버전).
        /// </summary>
        public double CalculateTotal(Model model)
        {
            // Throws the same exceptions as Calculate when the model has no solution.
            var result = Calculate(model);
            return result.TotalEnergy;
        }

        /// <summary>
        /// 특정 부재의 변형 에너지를 계산합니다.
        /// </summary>
        public ElementDeformationEnergy CalculateElementEnergy(Model model, int elementId)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (!model.IsSolved || model.Result == null || model.Result.DisplacementVector == null)
            {
                throw new InvalidOperationException("Model has not been solved yet.");
            }

            return CalculateElementEnergy(model, elementId, model.Result);
        }

        /// <summary>
        /// 특정 결과에 대한 부재 변형 에너지를 계산합니다.
        /// </summary>
        public ElementDeformationEnergy CalculateElementEnergy(Model model, int elementId, Result result)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (result == null || result.DisplacementVector == null)
            {
                throw new InvalidOperationException("Result has no nodal displacements.");
            }

            // Ids are matched by a linear scan, and the first element with the id wins.
            var element = model.Elements.FirstOrDefault(e => e.Id == elementId);
            if (element == null)
            {
                throw new ArgumentException($"Element ID {elementId} not found in model.");
            }

            var nodeIndexById = BuildNodeIndexById(model.Nodes);

            if (element is BeamElement beamElement)
            {
                // Joints only matter for beams, so the lookup is built inside this branch.
                var jointByElementId = (model.Joints ?? new List<Joints.Joint>())
                    .Where(j => j != null && j.ElementId >= 0)
                    .ToDictionary(j => j.ElementId, j => j)
                    ?? new Dictionary<int, Joints.Joint>();
                return CalculateBeamElementEnergy(
                    model,
                    beamElement,
                    result.DisplacementVector,
                    jointByElementId,
                    nodeIndexById);
            }

            if (element is TrussElement trussElement)
            {
                return CalculateTrussElementEnergy(model, trussElement, result.DisplacementVector, nodeIndexById);
            }

            // Shells and other element types are rejected here, while the model-wide Calculate
            // silently skips them.
            throw new ArgumentException($"Element ID {elementId} is not a BeamElement or TrussElement.");
        }

        #region Internal implementations

        private ElementDeformationEnergy CalculateBeamElementEnergy(
            Model model,
            BeamElement beamElement,
            Vector<double> globalDisplacements,
            Dictionary<int, Joints.Joint> jointByElementId,
            Dictionary<int, int> nodeIndexById)
        {
            var result = new ElementDeformationEnergy { ElementId = beamElement.Id };

            // 1. 부재의 전역 변위 벡터 (12x1) 추출
            var nodeIds = beamElement.NodeIds.ToArray(); // [node1Id, node2Id]
            // Each id is converted to its position in Model.Nodes; an id with no match becomes -1.
            var nodeIndices = nodeIds.Select(id => nodeIndexById.TryGetValue(id, out var index) ? index : -1).ToArray();

            var elementGlobalDisp = Vector<double>.Build.Dense(12);
            // Copies all six DOFs of each end node, giving node 1 DOFs 0–5 followed by node 2 DOFs
            // 0–5, which matches the 12-entry local ordering.
            for (int nodeIdx = 0; nodeIdx < 2; nodeIdx++)
            {
                int globalNodeIdx = nodeIndices[nodeIdx];
                for (int dof = 0; dof < DOF_PER_NODE; dof++)
                {
                    elementGlobalDisp[nodeIdx * DOF_PER_NODE + dof] =
                        globalDisplacements[globalNodeIdx * DOF_PER_NODE + dof];
                }
            }

            // 2. 전역 변위 → 로컬 변위 변환
            var T = beamElement.CalcTransformationMatrix(model.Nodes);
            // Multiplying by Tᵀ takes the 12 global entries into the member's local axes, in the
            // same order the local stiffness uses.
            var localDisp = T.Transpose() * elementGlobalDisp;

            // 3. 로컬 강성 행렬 계산
            var localStiffness = beamElement.CalcLocalStiffness(model.Nodes);
            // When a joint is attached to this element, its condensed stiffness replaces the plain
            // local stiffness in the energy product.
            if (jointByElementId.TryGetValue(beamElement.Id, out var joint))
            {
                localStiffness = LinearStaticSolver.ApplyJointStaticCondensation(localStiffness, joint, beamElement, null);
            }

            // 4. 변형 에너지: U = (1/2) * v^T * K * v
            var energy = 0.5 * localDisp.DotProduct(localStiffness * localDisp);
            // TotalEnergy reflects the possibly condensed stiffness, while the component split
            // that follows always uses the plain section formulas, so with a joint the parts need
            // not add up to this value.
            result.TotalEnergy = energy;

            // 5. 각 성분별 에너지 계산 (로컬 좌표계)
            CalculateComponentEnergies(beamElement, model.Nodes, nodeIndices[0], nodeIndices[1], localDisp, result);

            return result;
        }

        private ElementDeformationEnergy CalculateTrussElementEnergy(
            Model model,
            TrussElement trussElement,
            Vector<double> globalDisplacements,
            Dictionary<int, int> nodeIndexById)
        {
            var result = new ElementDeformationEnergy { ElementId = trussElement.Id };

            // 1. 부재의 전역 변위 벡터 (6x1) 추출
            var nodeIds = trussElement.NodeIds.ToArray();
            var nodeIndices = nodeIds.Select(id => nodeIndexById.TryGetValue(id, out var index) ? index : -1).ToArray();

            // Only translations are gathered: the six entries are the first three DOFs of each
            // node, skipping the rotational slots of the global vector.
            var elementGlobalDisp = Vector<double>.Build.Dense(6);
            for (int nodeIdx = 0; nodeIdx < 2; nodeIdx++)
            {
                int globalNodeIdx = nodeIndices[nodeIdx];
                for (int dof = 0; dof < 3; dof++)
                {
                    elementGlobalDisp[nodeIdx * 3 + dof] =
                        globalDisplacements[globalNodeIdx * DOF_PER_NODE + dof];
                }
            }

            // 2. 전역 변위 → 로컬 변위 변환
            var T = trussElement.CalcTransformationMatrix(model.Nodes);
            // Same Tᵀ step as for beams, applied to the three-per-node translational vector.
            var localDisp = T.Transpose() * elementGlobalDisp;

            // 3. 로컬 강성 행렬 계산
            var localStiffness = trussElement.CalcLocalStiffness(model.Nodes);

            // 4. 변형 에너지: U = (1/2) * v^T * K * v
            var energy = 0.5 * localDisp.DotProduct(localStiffness * localDisp);
            result.TotalEnergy = energy;
            // A truss carries only axial force, so all of its energy is booked as axial, and
            // bending and torsion stay at zero.
            result.AxialEnergy = energy;

            return result;
        }

        private static Dictionary<int, int> BuildNodeIndexById(List<Node> nodes)
        {
            // The stored value is the list position, which the member routines multiply by six to
            // reach the node's displacement entries; for a repeated id the first position is kept.
            var dict = new Dictionary<int, int>(nodes.Count);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (!dict.ContainsKey(nodes[i].Id)) dict[nodes[i].Id] = i;
            }
            return dict;
        }

        /// <summary>
        /// 부재의 각 성분별 변형 에너지 계산 (로컬 좌표계).
        /// </summary>
        private void CalculateComponentEnergies(
            BeamElement beamElement,
            List<Node> nodes,
            int nodeIndex1,
            int nodeIndex2,
            Vector<double> localDisp,
            ElementDeformationEnergy result)
        {
            // Section properties come from CrossSection_Beam, so any other cross-section type
            // fails here instead of yielding zero components.
            if (beamElement.Material == null)
                throw new InvalidOperationException($"BeamElement(Id={beamElement.Id}) requires a Material.");
            if (!(beamElement.CrossSection is CrossSections.CrossSection_Beam csBeam))
                throw new InvalidOperationException($"BeamElement(Id={beamElement.Id}) requires a CrossSection_Beam.");

            double E = beamElement.Material.E;
            double G = beamElement.Material.G;
            var node1 = nodes[nodeIndex1];
            var node2 = nodes[nodeIndex2];

            // 부재 길이
            double dx = node2.Position.X - node1.Position.X;
            double dy = node2.Position.Y - node1.Position.Y;
            double dz = node2.Position.Z - node1.Position.Z;
            // Length is recomputed here from the two node positions.
            double L = Math.Sqrt(dx * dx + dy * dy + dz * dz);

            // A zero-length member returns with its component energies left at zero, although the
            // caller has already set TotalEnergy.
            if (L <= 0.0) return;

            double A = csBeam.A;      // Cross-section area
            // Iyy pairs with w and θy bending, and Izz with v and θz bending, as used in the two
            // bending calls below.
            double Iy = csBeam.Iyy;   // Area moment of inertia about Y-axis
            double Iz = csBeam.Izz;   // Area moment of inertia about Z-axis
            double J = csBeam.J;      // Torsional constant

            // 로컬 변위 성분 추출 (12x1 벡터)
            // [u1, v1, w1, θx1, θy1, θz1, u2, v2, w2, θx2, θy2, θz2]
            double u1 = localDisp[0], u2 = localDisp[6];
            double v1 = localDisp[1], v2 = localDisp[7];
            double w1 = localDisp[2], w2 = localDisp[8];
            double θx1 = localDisp[3], θx2 = localDisp[9];
            // θy is negated for the w-bending call because, in a right-handed local frame, a
            // positive rotation about y goes with a negative slope dw/dx, while θz matches dv/dx
            // directly.
            double θy1 = localDisp[4], θy2 = localDisp[10];
            double θz1 = localDisp[5], θz2 = localDisp[11];

            // 1. 축방향 변형 에너지
            // U_axial = (1/2) * EA/L * (u2 - u1)²
            double axialDeformation = u2 - u1;
            // Example: E=200000, A=1000, L=1000 and u2−u1=0.5 give 200000·1000/2000·0.25 = 25000.
            result.AxialEnergy = E * A / (2.0 * L) * axialDeformation * axialDeformation;

            // 2. 비틀림 변형 에너지
            // U_torsion = (1/2) * GJ/L * (θx2 - θx1)²
            double torsionDeformation = θx2 - θx1;
            // Only the end-to-end twist matters, so a rigid rotation with θx1=θx2 stores no
            // torsional energy.
            result.TorsionEnergy = G * J / (2.0 * L) * torsionDeformation * torsionDeformation;

            // 3. 굽힘 변형 에너지 (Y축 굽힘)
            // U_bending_Y = (1/2) * EIy * ∫(d²w/dx²)² dx
            // 3차 Hermite 보간으로부터 유도된 결과
            result.BendingYEnergy = CalculateBendingEnergy(E, Iy, L, w1, -θy1, w2, -θy2);

            // 4. 굽힘 변형 에너지 (Z축 굽힘)
            // U_bending_Z = (1/2) * EIz * ∫(d²v/dx²)² dx
            result.BendingZEnergy = CalculateBendingEnergy(E, Iz, L, v1, θz1, v2, θz2);
        }

        /// <summary>
        /// 베이직 굽힘 변형 에너지 계산.
        /// 3차 Hermite 보간 함수: w(x) = (1 - 3ξ² + 2ξ³)·w₁ + (ξ - 2ξ² + ξ³)·θ₁·L + (3ξ² - 2ξ³)·w₂ + (-ξ² + ξ³)·θ₂·L
        /// 여기서 ξ = x/L
        /// 에너지: U = (1/2) * EI * ∫(d²w/dx²)² dx (0→L)
        /// </summary>
        private double CalculateBendingEnergy(
            double E, double I, double L,
            double v1, double θ1, double v2, double θ2)
        {
            // A non-positive inertia or length gives zero instead of dividing by zero.
            if (I <= 0.0 || L <= 0.0) return 0.0;

            double L2 = L * L;
            double L3 = L2 * L;

            // 3차 Hermite 보간 강성 행렬의 계수
            double k11 = 12.0 * E * I / L3;
            // k11, k12, k22 and k23 are the distinct entries of the 4×4 cubic Hermite beam
            // stiffness for (v1, θ1, v2, θ2); the sum below is that matrix's quadratic form
            // written out term by term.
            double k12 = 6.0 * E * I / L2;
            double k22 = 4.0 * E * I / L;
            // A rigid rotation with θ1=θ2=θ and v2=θL sums to zero, because the EI·θ²/L
            // coefficients 4−12+4+12−12+4 cancel.
            double k23 = 2.0 * E * I / L;

            // 에너지 (로컬 좌표계)
            // U = (1/2) * [12EI/L³ * v₁² + 2*6EI/L² * v₁*θ₁ + 4EI/L * θ₁²
            //             - 2*12EI/L³ * v₁*v₂ + 2*6EI/L² * v₁*θ₂ - 2*6EI/L² * θ₁*v₂ + 2*2EI/L * θ₁*θ₂
            //             + 12EI/L³ * v₂² - 2*6EI/L² * v₂*θ₂ + 4EI/L * θ₂²]

            double energy = 0.5 * (
                k11 * v1 * v1
                + 2.0 * k12 * v1 * θ1
                + k22 * θ1 * θ1
                + 2.0 * (-k11) * v1 * v2
                + 2.0 * k12 * v1 * θ2
                + 2.0 * (-k12) * θ1 * v2
                + 2.0 * k23 * θ1 * θ2
                + k11 * v2 * v2
                + 2.0 * (-k12) * v2 * θ2
                + k22 * θ2 * θ2
            );

            // Rigid translation v1=v2=1 with no rotation gives k11−2k11+k11=0, while v2=1 alone
            // gives ½·12EI/L³=6EI/L³. The form is positive semidefinite, so a negative result can
            // only come from round-off, which the clamp removes.
            return Math.Max(0.0, energy); // 에너지는 항상 양수
        }

        #endregion
    }
}
