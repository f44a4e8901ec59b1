/*
 * Holds the outcome of a natural-vibration analysis: per-mode eigenvalues, frequencies and
 * periods, mode shapes kept both as raw vectors and as per-node displacement records, and the
 * modal participation data. The solver side must call SetNodeIds first. AddModeShape and
 * SetModalProperties split each flat vector into six values per node using that Id list, and they
 * reject vectors whose length does not match it. GetModeShape and GetMassNormalizedModeShape turn
 * a node Id into a position through the map built by SetNodeIds, then index into the chosen shape
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FEMur.Geometry;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Results
{
    /// <summary>
    /// 固有値解析の結果を格納するクラス
    /// </summary>
    public sealed class EigenResult
    {
        /// <summary>固有値（ω² = λ、rad²/s²）</summary>
        public List<double> Eigenvalues { get; } = new();

        /// <summary>角振動数（ω = √λ、rad/s）</summary>
        public List<double> AngularFrequencies { get; } = new();

        /// <summary>固有振動数（f = ω / 2π、Hz）</summary>
        public List<double> Frequencies { get; } = new();

        /// <summary>周期（T = 1 / f、秒）</summary>
        public List<double> Periods { get; } = new();

        // ----- モード形状 -----

        private readonly List<IReadOnlyList<NodalDisplacement>> _modeShapes = new();
        /// <summary>
        /// Read-only wrapper over _modeShapes, created once in the constructor. Shapes added later
        /// through AddModeShape show up in ModeShapes, while callers cannot add or remove entries.
        /// </summary>
        private readonly ReadOnlyCollection<IReadOnlyList<NodalDisplacement>> _modeShapesView;

        /// <summary>モード形状の数値ベクトル（ノード順に並んだ6DOF変位）</summary>
        internal List<Vector<double>> ModeShapeVectors { get; } = new();

        /// <summary>モード形状。要素ごとにノード順に並んだ値を持つ — via NodeIds。</summary>
        public IReadOnlyList<IReadOnlyList<NodalDisplacement>> ModeShapes => _modeShapesView;

        /// <summary>質量正規化したモード形状。
        /// 取り出しは GetMassNormalizedModeShape を使うこと。</summary>
        public IReadOnlyList<IReadOnlyList<NodalDisplacement>> MassNormalizedModeShapes { get; private set; }
            = Array.Empty<IReadOnlyList<NodalDisplacement>>();

        /// <summary>MassNormalizedModeShapes の数値データ。</summary>
        internal IReadOnlyList<IReadOnlyList<double>> MassNormalizedModeShapeVectors { get; private set; }
            = Array.Empty<IReadOnlyList<double>>();

        /// <summary>ModeShapes / MassNormalizedModeShapes の数値列に付くノード Id。</summary>
        internal IReadOnlyList<int> NodeIds { get; private set; } = Array.Empty<int>();

        /// <summary>モード・方向ごとの刺激係数 Γ_r</summary>
        public IReadOnlyList<Vector3> ParticipationFactors { get; private set; } = Array.Empty<Vector3>();

        /// <summary>モード・方向ごとの有効質量 M_eff,r</summary>
        public IReadOnlyList<Vector3> EffectiveMasses { get; private set; } = Array.Empty<Vector3>();

        /// <summary>M_eff の対全質量比</summary>
        public IReadOnlyList<Vector3> EffectiveMassRatios { get; private set; } = Array.Empty<Vector3>();

        /// <summary>拘束を考慮しない並進 3 方向の総質量</summary>
        public Vector3 UnrestrainedTotalMass { get; private set; }

        /// <summary>
        /// Set independently of the shape lists; ToString uses it to decide whether to print the
        /// first period and frequency.
        /// </summary>
        public int NumModes { get; set; }

        public EigenResult()
        {
            _modeShapesView = _modeShapes.AsReadOnly();
        }

        // ----- インターナル構築 -----

        internal void SetNodeIds(IReadOnlyList<int> nodeIds)
        {
            if (nodeIds == null) throw new ArgumentNullException(nameof(nodeIds));
            // Copies the Ids into a new array, so later changes to the caller's list affect
            // neither NodeIds nor the lookup map.
            var ids = System.Linq.Enumerable.ToArray(nodeIds);
            // Throws ArgumentException on a repeated Id before either field is replaced, so a
            // failed call leaves the previous Ids and map in place.
            _indexByNodeId = NodalDisplacement.IndexByNodeId(ids);
            NodeIds = Array.AsReadOnly(ids);
        }

        internal void AddModeShape(Vector<double> shape)
        {
            if (shape == null) throw new ArgumentNullException(nameof(shape));
            // FromFlat runs before either Add, so a vector of the wrong length adds nothing to
            // either list and ModeShapes stays aligned with ModeShapeVectors. With the default
            // empty NodeIds any non-empty vector fails; 4 nodes need exactly 24 values.
            _modeShapes.Add(NodalDisplacement.FromFlat(shape.ToArray(), NodeIds));
            ModeShapeVectors.Add(shape);
        }

        internal void SetModalProperties(
            IReadOnlyList<IReadOnlyList<double>> massNormalizedModeShapes,
            IReadOnlyList<Vector3> participationFactors,
            IReadOnlyList<Vector3> effectiveMasses,
            IReadOnlyList<Vector3> effectiveMassRatios,
            Vector3 unrestrainedTotalMass)
        {
            if (massNormalizedModeShapes == null) throw new ArgumentNullException(nameof(massNormalizedModeShapes));
            // Each flat list is checked against the current NodeIds, and a wrong-length entry
            // throws before any property is assigned, leaving earlier modal data unchanged.
            var shapes = new IReadOnlyList<NodalDisplacement>[massNormalizedModeShapes.Count];
            for (int i = 0; i < shapes.Length; i++)
                shapes[i] = NodalDisplacement.FromFlat(massNormalizedModeShapes[i], NodeIds);
            MassNormalizedModeShapeVectors = massNormalizedModeShapes;
            MassNormalizedModeShapes = Array.AsReadOnly(shapes);
            ParticipationFactors = participationFactors;
            EffectiveMasses = effectiveMasses;
            EffectiveMassRatios = effectiveMassRatios;
            UnrestrainedTotalMass = unrestrainedTotalMass;
        }

        // ----- 検索 -----

        /// <summary>モード i、ノード nodeId における変位を返す — このモデルの Node.Id
        /// で指定する
        /// <para><paramref name="modeIndex"/> がモード数を超えて与えられたときは
        /// <see cref="ArgumentOutOfRangeException"/>、<paramref name="nodeId"/> がモード形状の
        /// 数値列に含まれない Id のときは <see cref="KeyNotFoundException"/> を投げる。</para></summary>
        public NodalDisplacement GetModeShape(int modeIndex, int nodeId)
            => Lookup(ModeShapes, modeIndex, nodeId);

        public NodalDisplacement GetMassNormalizedModeShape(int modeIndex, int nodeId)
            => Lookup(MassNormalizedModeShapes, modeIndex, nodeId);

        private NodalDisplacement Lookup(IReadOnlyList<IReadOnlyList<NodalDisplacement>> shapes, int modeIndex, int nodeId)
        {
            // The range is checked against the list actually passed in, so a mass-normalized
            // lookup before SetModalProperties fails here because that list starts empty.
            if (modeIndex < 0 || modeIndex >= shapes.Count)
                throw new ArgumentOutOfRangeException(nameof(modeIndex), modeIndex,
                    $"Mode index {modeIndex} is out of range. This result contains {shapes.Count} modes, indexed from 0.");

            if (!_indexByNodeId.TryGetValue(nodeId, out int idx))
                throw new KeyNotFoundException(
                    $"Node Id {nodeId} is not part of this eigen result. Pass a Node.Id, not a position in model.Nodes.");

            // One position serves both shape lists because each was built from NodeIds in the same
            // order.
            return shapes[modeIndex][idx];
        }

        /// <summary>
        /// Maps a node Id to its position in NodeIds. It stays empty until SetNodeIds runs, so any
        /// lookup that passes the mode-index check before then raises KeyNotFoundException.
        /// </summary>
        private Dictionary<int, int> _indexByNodeId = new();

        public override string ToString() =>
            NumModes == 0
                ? "EigenResult (empty)"
                : $"EigenResult: {NumModes} modes, T1={Periods[0]:F4} s (f1={Frequencies[0]:F3} Hz)";
    }
}
