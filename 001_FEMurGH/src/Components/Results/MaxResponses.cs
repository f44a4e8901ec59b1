/*
 * Reads one time-history load case from an analysed model and reports, for each requested node,
 * support and beam/truss element, the largest absolute response value and the time at which it
 * occurs. SolveInstance picks the load case and checks the quantity. It then turns the Positions |
 * NodeIDs input into one candidate id list, and filters that list twice: once against the
 * envelope's node ids and once against its support node ids. Element references go through a
 * separate path: they are resolved as line elements and intersected with the envelope's element
 * ids. Each element gets one tree branch holding three vectors. The output indices written at the
 * end must match the registration order in RegisterOutputParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Models;
using FEMur.Results;
using FEMurGH.Common;
using FEMurGH.Common.Utils;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RG = Rhino.Geometry;

namespace FEMurGH.Components.Results;

public class MaxResponses : GH_Component
{
    public MaxResponses()
        : base(
            "Max Responses (FEMur)(WIP)",
            "MaxResp(WIP)",
            "Extract the maximum responses (envelopes over all time steps) of a time history result: nodal responses, support reactions and beam/truss section forces, with the times at which they occur.(WIP)",
            "FEMur",
            "3.Result") { }

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    /// <summary>
    /// The input indices 0 to 4 set here are the indices SolveInstance reads with DA.GetData and
    /// DA.GetDataList.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(
            new Param_Model(),
            "AnalyzedModel",
            "AM",
            "FEMur Model with time history results",
            GH_ParamAccess.item);
        pManager.AddTextParameter(
            "LoadCase", "LC", "Time history load case name (leave empty for the first case)",
            GH_ParamAccess.item);
        pManager.AddGenericParameter(
            "Positions | NodeIDs",
            "P|ID",
            "Point3d positions or node IDs (leave empty for all nodes)",
            GH_ParamAccess.list);
        pManager.AddGenericParameter(
            "Elements | ElementIDs",
            "E|ID",
            "BeamElements, TrussElements or element IDs (leave empty for all elements with an envelope)",
            GH_ParamAccess.list);
        // The integer is cast straight to EnvelopeQuantity in SolveInstance, so 0, 1 and 2 must
        // stay in step with that enum's underlying values.
        pManager.AddIntegerParameter(
            "Quantity",
            "Q",
            "Quantity as an integer: 0 = Displacement [mm, rad], 1 = Velocity [mm/s, rad/s], 2 = Absolute acceleration [mm/s², rad/s²]",
            GH_ParamAccess.item,
            0);
        // Only inputs 1 to 3 are optional; Quantity already falls back to its default of 0 when
        // left unconnected.
        pManager[1].Optional = true;
        pManager[2].Optional = true;
        pManager[3].Optional = true;
    }

    /// <summary>
    /// SolveInstance writes these outputs by index (0–3 nodes, 4–7 supports, 8–12 elements), so
    /// inserting or reordering a parameter here shifts every later index.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        // Nodal responses.
        pManager.AddIntegerParameter(
            "NodeIDs",
            "ID",
            "Node IDs with a nodal response envelope",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "MaxTranslation",
            "MaxT",
            "Maximum absolute translation per node (Ux, Uy, Uz)",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "TimeAtMaxTranslation[s]",
            "TMaxT",
            "Time at which each translation component occurs [s]",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "MaxRotation",
            "MaxR",
            "Maximum absolute rotation per node (Rx, Ry, Rz)",
            GH_ParamAccess.list);

        // Support reactions.
        pManager.AddIntegerParameter(
            "SupportNodeIDs",
            "SID",
            "Support node IDs with a reaction envelope",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "MaxReactionForce[N]",
            "MaxRF",
            "Maximum absolute reaction force per support node (Fx, Fy, Fz). Supports on the same node are summed",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "TimeAtMaxReaction[s]",
            "TMaxRF",
            "Time at which each reaction force component (Fx, Fy, Fz) occurs [s]",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "MaxReactionMoment[N·mm]",
            "MaxRM",
            "Maximum absolute reaction moment per support node (Mx, My, Mz)",
            GH_ParamAccess.list);

        // Beam / truss section forces.
        pManager.AddIntegerParameter(
            "ElementIDs",
            "EID",
            "Beam and truss element IDs with a section force envelope",
            GH_ParamAccess.list);
        pManager.AddVectorParameter(
            "MaxForce[N]",
            "MaxF",
            "Maximum absolute section force per element, one branch per element with i-node/mid/j-node (Fx, Fy, Fz), element local axes",
            GH_ParamAccess.tree);
        pManager.AddVectorParameter(
            "TimeAtMaxForce[s]",
            "TMaxF",
            "Time at which each section force component (Fx, Fy, Fz) occurs [s], same tree structure as MaxForce",
            GH_ParamAccess.tree);
        pManager.AddVectorParameter(
            "MaxMoment[N·mm]",
            "MaxM",
            "Maximum absolute section moment per element, one branch per element with i-node/mid/j-node (Mx, My, Mz), element local axes",
            GH_ParamAccess.tree);
        pManager.AddVectorParameter(
            "TimeAtMaxMoment[s]",
            "TMaxM",
            "Time at which each section moment component (Mx, My, Mz) occurs [s], same tree structure as MaxMoment",
            GH_ParamAccess.tree);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Model? model = null;

        if (!DA.GetData(0, ref model) || model == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
            return;
        }

        // Returning here also guarantees that the First() call below has at least one entry to
        // take.
        if (model.TimeHistoryResults.Count == 0)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Warning,
                "Model has no time history results. Run Time History first.");
            return;
        }

        string? caseName = null;
        DA.GetData(1, ref caseName);
        TimeHistoryResult result;

        // A name that is only whitespace is treated the same as no name.
        if (string.IsNullOrWhiteSpace(caseName))
        {
            // Takes whichever result the TimeHistoryResults collection enumerates first.
            result = model.TimeHistoryResults.Values.First();
        }
        else if (!model.TimeHistoryResults.TryGetValue(caseName, out result!))
        {
            // Lists the available case names so the user can correct the input.
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Error,
                $"Load case '{caseName}' has no time history result. Available: {string.Join(", ", model.TimeHistoryResults.Keys)}");
            return;
        }

        ResponseEnvelope env = result.Envelope;
        int quantityInt = 0;

        DA.GetData(4, ref quantityInt);

        // The range is checked before the cast because casting an out-of-range int to an enum does
        // not throw; it would reach GetNode as an undefined value.
        if (quantityInt < 0 || quantityInt > 2)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Error,
                "Quantity must be 0 (Displacement) to 2 (Absolute acceleration).");
            return;
        }

        var quantity = (EnvelopeQuantity)quantityInt;

        // Node positions to get, resolved to ids and intersected with the envelope (a requested
        // id without an envelope row is skipped with a warning). No positions -> every enveloped
        // node.
        var nodeRefs = new List<object>();
        DA.GetDataList(2, nodeRefs);
        // Null here means nothing was requested, which FilterByEnvelope turns into every enveloped
        // node; an empty list would instead mean that all requested positions failed to match.
        List<int>? nodeIds = ResolveCandidateNodeIds(model, nodeRefs);
        List<int> enveloped = FilterByEnvelope(nodeIds, env.NodeIds, "envelope");

        var nodeT = new List<RG.Vector3d>(enveloped.Count);
        var nodeTime = new List<RG.Vector3d>(enveloped.Count);
        var nodeR = new List<RG.Vector3d>(enveloped.Count);

        // Components 0–2 of each envelope are the translations and 3–5 the rotations. Times are
        // reported only for the translation components.
        foreach (int n in enveloped)
        {
            ComponentEnvelope t = env.GetNode(n, quantity);
            nodeT.Add(new RG.Vector3d(t.Get(0).MaxAbs, t.Get(1).MaxAbs, t.Get(2).MaxAbs));
            nodeTime.Add(new RG.Vector3d(
                t.Get(0).TimeAtMaxAbs,
                t.Get(1).TimeAtMaxAbs,
                t.Get(2).TimeAtMaxAbs));
            nodeR.Add(new RG.Vector3d(t.Get(3).MaxAbs, t.Get(4).MaxAbs, t.Get(5).MaxAbs));
        }

        // The same candidate list is filtered again, this time against the support ids. A
        // requested node that has a nodal envelope but is not a support therefore still produces a
        // "no reaction envelope" warning.
        List<int> supports = FilterByEnvelope(nodeIds, env.SupportNodeIds, "reaction envelope");
        var reactionMax = new List<RG.Vector3d>(supports.Count);
        var reactionTime = new List<RG.Vector3d>(supports.Count);
        var reactionM = new List<RG.Vector3d>(supports.Count);

        foreach (int n in supports)
        {
            // Reactions take no quantity argument, so these outputs are the same whichever
            // Quantity is chosen.
            ComponentEnvelope r = env.GetReaction(n);
            reactionMax.Add(new RG.Vector3d(r.Get(0).MaxAbs, r.Get(1).MaxAbs, r.Get(2).MaxAbs));
            reactionTime.Add(new RG.Vector3d(
                r.Get(0).TimeAtMaxAbs,
                r.Get(1).TimeAtMaxAbs,
                r.Get(2).TimeAtMaxAbs));
            reactionM.Add(new RG.Vector3d(r.Get(3).MaxAbs, r.Get(4).MaxAbs, r.Get(5).MaxAbs));
        }

        // Element candidates: the recorded beam/truss ELEMENT IDs, not `0..n` positional indices.
        // The refs are resolved to a line, then filtered against the recorded beam/truss ids so a
        // shell reference is skipped.
        var elementRefs = new List<object>();
        DA.GetDataList(3, elementRefs);
        // With no element input, every element in env.ElementIds is returned in envelope order.
        List<int> elementIds = ResolveElementIds(
            model, elementRefs, env.ElementIds);

        GH_Structure<GH_Vector> force = new();
        GH_Structure<GH_Vector> forceT = new();
        GH_Structure<GH_Vector> moment = new();
        GH_Structure<GH_Vector> momentT = new();
        // Branch numbers count positions in elementIds, not element ids. For elementIds [12, 40],
        // element 12 goes to branch {0} and element 40 to {1}, and the EID output lines up with
        // the branches by index.
        int branch = 0;

        foreach (int e in elementIds)
        {
            var path = new GH_Path(branch);

            // The fixed order means every branch holds exactly three items: index 0 is the i-node,
            // 1 is mid-span and 2 is the j-node. All four trees share this layout.
            foreach (BeamForcePosition p in new[]
                     {
                         BeamForcePosition.NodeI,
                         BeamForcePosition.Mid,
                         BeamForcePosition.NodeJ
                     })
            {
                ComponentEnvelope f = env.GetBeamForce(e, p);
                force.Append(new GH_Vector(
                    new RG.Vector3d(f.Get(0).MaxAbs, f.Get(1).MaxAbs, f.Get(2).MaxAbs)), path);
                forceT.Append(new GH_Vector(
                    new RG.Vector3d(
                        f.Get(0).TimeAtMaxAbs,
                        f.Get(1).TimeAtMaxAbs,
                        f.Get(2).TimeAtMaxAbs)), path);
                moment.Append(new GH_Vector(
                    new RG.Vector3d(f.Get(3).MaxAbs, f.Get(4).MaxAbs, f.Get(5).MaxAbs)), path);
                momentT.Append(new GH_Vector(
                    new RG.Vector3d(
                        f.Get(3).TimeAtMaxAbs,
                        f.Get(4).TimeAtMaxAbs,
                        f.Get(5).TimeAtMaxAbs)), path);
            }

            branch++;
        }

        // NodeIDs is the filtered list, so rows that were skipped with a warning drop out and the
        // output lists stay aligned index by index.
        DA.SetDataList(0, enveloped);
        DA.SetDataList(1, nodeT);
        DA.SetDataList(2, nodeTime);
        DA.SetDataList(3, nodeR);

        DA.SetDataList(4, supports);
        DA.SetDataList(5, reactionMax);
        DA.SetDataList(6, reactionTime);
        DA.SetDataList(7, reactionM);

        DA.SetDataList(8, elementIds);
        DA.SetDataTree(9, force);
        DA.SetDataTree(10, forceT);
        DA.SetDataTree(11, moment);
        DA.SetDataTree(12, momentT);
    }

    // Resolves the optional Positions|NodeIDs input into node ids. An unmatched position is a
    // warning and it is skipped, so one stray point does not discard the rest. The result is a
    // candidate list — callers intersect it with the envelope's ids.
    private List<int>? ResolveCandidateNodeIds(Model model, List<object> nodeRefs)
    {
        // Null (not an empty list) when the input is untouched, so "all" is distinguishable from
        // "none requested".
        if (nodeRefs == null || nodeRefs.Count == 0)
        {
            return null;
        }

        // The parser's output is treated as holding only ints and points: every non-int item is
        // cast to Point3 below, and any other type would throw at that cast.
        List<object> nodes = NodeReferenceParser.Parse(
            nodeRefs,
            message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message))!;

        var ids = new List<int>(nodes.Count);

        // Ids are not deduplicated, so a node requested twice, by id or by position, yields two
        // identical rows in every node output.
        foreach (object node in nodes)
        {
            switch (node)
            {
                case int id:
                    ids.Add(id);
                    break;

                default:
                {
                    // Positions are matched against model nodes through ModelNodeLookup; only a
                    // match is added as a candidate id.
                    int? match = ModelNodeLookup.FindNodeId(model, (FEMur.Geometry.Point3)node);

                    if (match == null)
                    {
                        AddRuntimeMessage(
                            GH_RuntimeMessageLevel.Warning,
                            "No node found at the given position.");
                    }
                    else
                    {
                        ids.Add(match.Value);
                    }

                    break;
                }
            }
        }

        return ids;
    }

    // Keeps only candidates the envelope was actually recorded for. A requested node with no
    // envelope row is skipped with a warning rather than mislabelled.
    // `candidateIds == null` means "no nodes requested": every enveloped node is returned.
    private List<int> FilterByEnvelope(
        List<int>? candidateIds,
        IReadOnlyList<int> validIds,
        string kindLabel)
    {
        if (candidateIds == null)
        {
            // Returns a copy in envelope order, so output order follows the recorded envelope
            // rather than any input order.
            return validIds.ToList();
        }

        // A set gives constant-time membership tests while kept preserves candidate order. For
        // candidates [7, 3, 7] and valid ids [3, 5], the result is [3] with two warnings for node
        // 7.
        var valid = new HashSet<int>(validIds);
        var kept = new List<int>(candidateIds.Count);

        foreach (int id in candidateIds)
        {
            if (valid.Contains(id))
            {
                kept.Add(id);
            }
            else
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    $"Node {id} has no {kindLabel} in the time history result. Skipped.");
            }
        }

        return kept;
    }

    // Resolves the optional Elements | ElementIDs input into beam/truss element ids.
    // The refs are resolved as a LINE only, then intersected with the recorded ELEMENT ids, so a
    // requested id without a section force envelope is skipped with a warning.
    // No refs means "all enveloped elements".
    private List<int> ResolveElementIds(
        Model model,
        List<object> elementRefs,
        IReadOnlyList<int> validIds)
    {
        // An empty reference list selects every element with a section force envelope.
        if (elementRefs == null || elementRefs.Count == 0)
        {
            return validIds.ToList();
        }

        // Resolving as Line kind limits references to line elements; each failed reference raises
        // its own warning through the callback.
        List<int> resolved = ElementReferenceParser.Resolve(
            elementRefs,
            model,
            ElementReferenceKind.Line,
            message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));

        // This follows the same intersection pattern as FilterByEnvelope: input order is kept and
        // duplicates pass through.
        var valid = new HashSet<int>(validIds);
        var kept = new List<int>(resolved.Count);

        foreach (int id in resolved)
        {
            if (valid.Contains(id))
            {
                kept.Add(id);
            }
            else
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    $"Element {id} has no section force envelope. Skipped.");
            }
        }

        return kept;
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.MaxResponses;

    /// <summary>
    /// Grasshopper uses this GUID to find the component in saved definitions, so changing it breaks
    /// existing files that contain it.
    /// </summary>
    public override Guid ComponentGuid => new("E1803C6F-475F-4BD6-941A-57857E7268ED");
}
