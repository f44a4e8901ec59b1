/*
 * Builds a Model from the parts the creators make, which locate things by geometry and carry id -1
 * until assembly. The parts are copied first, so the caller's objects stay as they were. Then, in
 * order: every element given by Points gets nodes, points within the node tolerance sharing one
 * node (numbered 0, 1, ... in order of first use); elements with id -1 are numbered after the
 * highest given id; element loads and joints given by start/end points are tied to their element;
 * ElementIntersectionResolver splits line elements where the options ask for it, and the element
 * loads and joints of a split element move onto its pieces (ElementLoadSplitter keeps each load's
 * shape); floor loads are distributed onto the beams along their edges (FloorLoadDistributor) and
 * flagged IsExpanded, which also keeps an already expanded floor load from being applied twice;
 * supports and point actions given by position, and surface loads and springs given by centroid,
 * are tied to their node or shell; each rigid-diaphragm selector takes the nodes it accepts; last,
 * every element's Points are set to its node positions. A part whose locator matches nothing is
 * left out with a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Constraints;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Nodes;
using FEMur.Supports;

namespace FEMur.Models
{
    public sealed partial class Model
    {
        /// <summary>
        /// Assembles a model from elements, supports (nodal supports and surface springs), loads and
        /// joints; the inputs are copied, not changed.
        /// </summary>
        /// <param name="elements">Elements, located by their Points (or, without Points, by node ids).</param>
        /// <param name="supports"><see cref="Support"/>s and <see cref="SurfaceSpring"/>s.</param>
        /// <param name="loads">Loads and analysis settings (masses, combinations ...).</param>
        /// <param name="joints">End releases of line elements.</param>
        /// <param name="options">Node tolerance and splitting flags; null uses the defaults.</param>
        /// <param name="rigidDiaphragms">
        /// One node selector per rigid diaphragm: the diaphragm ties every node whose position the
        /// selector accepts.
        /// </param>
        /// <param name="infos">Optional destination for informational messages.</param>
        /// <param name="warnings">Optional destination for warnings.</param>
        public static Model Assemble(
            IEnumerable<ElementBase> elements,
            IEnumerable<SupportBase> supports,
            IEnumerable<Load> loads,
            IEnumerable<Joint> joints,
            ModelAssemblyOptions options = null,
            IEnumerable<Func<Point3, bool>> rigidDiaphragms = null,
            List<string> infos = null,
            List<string> warnings = null)
        {
            options ??= new ModelAssemblyOptions();
            warnings ??= new List<string>();
            var model = new Model
            {
                // The same fallback as ElementIntersectionResolver.
                NodeTolerance = options.NodeTolerance > 0 ? options.NodeTolerance : 0.001,
                Elements = (elements ?? Enumerable.Empty<ElementBase>()).Where(e => e != null).Select(e => e.DeepCopy()).ToList(),
            };
            List<Load> loadList = (loads ?? Enumerable.Empty<Load>()).Where(l => l != null).Select(l => l.DeepCopy()).ToList();
            List<Joint> jointList = (joints ?? Enumerable.Empty<Joint>()).Where(j => j != null).Select(j => j.DeepCopy()).ToList();

            model.CreateNodes();
            model.NumberElements();
            loadList = loadList.Where(l => l is not ElementLoad el || model.TryResolveElementLoad(el, warnings)).ToList();
            jointList = jointList.Select(j => model.ResolveJoint(j, warnings)).Where(j => j != null).ToList();

            Dictionary<int, List<ElementIntersectionResolver.Segment>> chains =
                ElementIntersectionResolver.Resolve(model.Elements, model.Nodes, options, infos, warnings);
            model.Loads = SplitElementLoads(loadList, chains);
            model.Joints = jointList.SelectMany(j => SplitJoint(j, chains)).ToList();

            model.ExpandFloorLoads(warnings);
            SpatialPointMap<Node> nodesByPosition = model.BuildNodeMap();
            model.ResolveNodeLocators(nodesByPosition, warnings);

            foreach (SupportBase support in supports ?? Enumerable.Empty<SupportBase>())
            {
                if (support is Support nodal)
                {
                    Support copy = (Support)nodal.DeepCopyCore();
                    if (model.TryResolveNode(nodesByPosition, copy.NodeId, copy.Position, "Support", warnings, out int nodeId))
                    {
                        copy.NodeId = nodeId;
                        model.Supports.Add(copy);
                    }
                }
                else if (support is SurfaceSpring spring && !model.AddSurfaceSpring(spring.DeepCopy()))
                {
                    warnings.Add($"{spring}: no shell element has its centroid within {model.NodeTolerance} mm; the spring was left out.");
                }
            }

            int diaphragmId = 0;
            foreach (Func<Point3, bool> selector in rigidDiaphragms ?? Enumerable.Empty<Func<Point3, bool>>())
            {
                List<int> nodeIds = model.Nodes.Where(n => selector(n.Position)).Select(n => n.Id).ToList();
                model.RigidDiaphragms.Add(new RigidDiaphragm(diaphragmId++, nodeIds));
            }

            Dictionary<int, Node> nodesById = model.NodesById();
            foreach (ElementBase element in model.Elements)
            {
                if (element.NodeIds != null && element.NodeIds.All(nodesById.ContainsKey))
                {
                    element.Points = element.NodeIds.Select(id => nodesById[id].Position).ToList();
                }
            }

            return model;
        }

        /// <summary>
        /// Gives every element that has Points the nodes at those points, merging points within
        /// the tolerance into one node. Elements without Points keep their node ids, and new node
        /// ids start above them.
        /// </summary>
        private void CreateNodes()
        {
            var nodesByPosition = new SpatialPointMap<Node>(NodeTolerance);
            int nextNodeId = Elements
                .Where(e => e.Points is not { Count: > 0 } && e.NodeIds != null)
                .SelectMany(e => e.NodeIds)
                .DefaultIfEmpty(-1)
                .Max() + 1;

            foreach (ElementBase element in Elements)
            {
                if (element.Points is not { Count: > 0 })
                {
                    continue;
                }

                var nodeIds = new List<int>(element.Points.Count);
                foreach (Point3 point in element.Points)
                {
                    if (!nodesByPosition.TryGetValue(point, out Node node))
                    {
                        node = new Node(nextNodeId++, point);
                        nodesByPosition.Add(point, node);
                        Nodes.Add(node);
                    }

                    nodeIds.Add(node.Id);
                }

                element.NodeIds = nodeIds;
            }
        }

        /// <summary>Numbers the elements with a negative id after the highest given id, in list order.</summary>
        private void NumberElements()
        {
            int nextId = Elements.Select(e => e.Id).DefaultIfEmpty(-1).Max() + 1;
            foreach (ElementBase element in Elements)
            {
                if (element.Id < 0)
                {
                    element.Id = nextId++;
                }
            }
        }

        /// <summary>
        /// Ties an element load given by start/end points to its line element. False (with a
        /// warning) when it names no element, or when its offsets exceed its line element's length.
        /// </summary>
        private bool TryResolveElementLoad(ElementLoad load, List<string> warnings)
        {
            if (load.ElementId < 0)
            {
                int? id = load.StartPoint is { } start && load.EndPoint is { } end ? FindLineElementIdByPoints(start, end) : null;
                if (id == null)
                {
                    warnings.Add($"{load}: no line element has these end points; the load was left out.");
                    return false;
                }

                load.ElementId = id.Value;
            }

            double length = Elements.FirstOrDefault(e => e.Id == load.ElementId) is LineElement { Points.Count: >= 2 } line
                ? line.Points[0].DistanceTo(line.Points[1])
                : 0.0;
            if (length > 0 && load.OffsetStart + load.OffsetEnd > length + 1e-6)
            {
                warnings.Add($"{load}: OffsetStart + OffsetEnd ({load.OffsetStart + load.OffsetEnd}) exceeds element length ({length}); the load was left out.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the joint tied to its line element (a new joint when it was given by points), or
        /// null (with a warning) when it names no element.
        /// </summary>
        private Joint ResolveJoint(Joint joint, List<string> warnings)
        {
            if (joint.ElementId >= 0)
            {
                return joint;
            }

            int? id = joint.StartPoint is { } start && joint.EndPoint is { } end ? FindLineElementIdByPoints(start, end) : null;
            if (id == null)
            {
                warnings.Add($"{joint}: no line element has its end points; the joint was left out.");
                return null;
            }

            return Retarget(joint, id.Value, joint.IsFixedArray, true, true);
        }

        /// <summary>
        /// Replaces each element load on a split element by its pieces on the segments.
        /// </summary>
        private static List<Load> SplitElementLoads(List<Load> loads, Dictionary<int, List<ElementIntersectionResolver.Segment>> chains)
        {
            var result = new List<Load>(loads.Count);
            foreach (Load load in loads)
            {
                if (load is not ElementLoad elementLoad || !chains.TryGetValue(elementLoad.ElementId, out var chain))
                {
                    result.Add(load);
                    continue;
                }

                double originalLength = chain[chain.Count - 1].End;
                foreach (ElementIntersectionResolver.Segment segment in chain)
                {
                    result.AddRange(ElementLoadSplitter.SplitToSegment(elementLoad, originalLength, segment.Start, segment.End, segment.Element.Id));
                }
            }

            return result;
        }

        /// <summary>
        /// A joint of a split element keeps its start releases on the first segment and moves its
        /// end releases to the last segment; an end that is rigid throughout needs no joint.
        /// </summary>
        private static IEnumerable<Joint> SplitJoint(Joint joint, Dictionary<int, List<ElementIntersectionResolver.Segment>> chains)
        {
            if (!chains.TryGetValue(joint.ElementId, out var chain))
            {
                yield return joint;
                yield break;
            }

            if (!joint.IsStartRigid())
            {
                yield return Retarget(joint, chain[0].Element.Id, joint.IsFixedArray, true, false);
            }

            if (!joint.IsEndRigid())
            {
                yield return Retarget(joint, chain[chain.Count - 1].Element.Id, joint.IsFixedArray, false, true);
            }
        }

        /// <summary>
        /// A copy of <paramref name="joint"/> on element <paramref name="elementId"/>, keeping the
        /// releases and springs of the chosen ends and making the other end rigid.
        /// </summary>
        private static Joint Retarget(Joint joint, int elementId, bool[] mask, bool keepStart, bool keepEnd)
        {
            bool[] isFixed = (bool[])mask.Clone();
            for (int i = 0; i < 12; i++)
            {
                if (i < 6 ? !keepStart : !keepEnd) isFixed[i] = true;
            }

            double[] zero = new double[3];
            return new Joint(
                elementId,
                isFixed,
                keepStart ? joint.StartTranslationalStiffness.ToArray() : zero,
                keepStart ? joint.StartRotationalStiffness.ToArray() : zero,
                keepEnd ? joint.EndTranslationalStiffness.ToArray() : zero,
                keepEnd ? joint.EndRotationalStiffness.ToArray() : zero)
            {
                Name = joint.Name,
            };
        }

        /// <summary>
        /// Adds the element loads of every floor load not yet expanded, after the floor load,
        /// and flags it expanded.
        /// </summary>
        private void ExpandFloorLoads(List<string> warnings)
        {
            var result = new List<Load>(Loads.Count);
            foreach (Load load in Loads)
            {
                result.Add(load);
                if (load is FloorLoad floorLoad && !floorLoad.IsExpanded)
                {
                    result.AddRange(FloorLoadDistributor.Distribute(floorLoad, Elements, Nodes, NodeTolerance, warnings));
                    floorLoad.IsExpanded = true;
                }
            }

            Loads = result;
        }

        /// <summary>
        /// Ties point actions given by position to their node and surface loads given by centroid
        /// to their shell; those that match nothing are left out with a warning.
        /// </summary>
        private void ResolveNodeLocators(SpatialPointMap<Node> nodesByPosition, List<string> warnings)
        {
            Loads = Loads.Where(load =>
            {
                switch (load)
                {
                    case PointAction action:
                        if (!TryResolveNode(nodesByPosition, action.NodeId, action.Position, action.GetType().Name, warnings, out int nodeId)) return false;
                        action.NodeId = nodeId;
                        return true;
                    case SurfaceLoad surface when surface.ElementId < 0:
                        int? shellId = surface.Centroid is { } centroid ? FindShellElementIdByCentroid(centroid) : null;
                        if (shellId == null)
                        {
                            warnings.Add($"{surface}: no shell element has its centroid within {NodeTolerance} mm; the load was left out.");
                            return false;
                        }

                        surface.ElementId = shellId.Value;
                        return true;
                    default:
                        return true;
                }
            }).ToList();
        }

        /// <summary>
        /// The node of a thing located by <paramref name="nodeId"/>, or, when that is negative, by
        /// <paramref name="position"/>. False (with a warning) when the position matches no node.
        /// </summary>
        private bool TryResolveNode(SpatialPointMap<Node> nodesByPosition, int nodeId, Point3? position, string what, List<string> warnings, out int resolved)
        {
            resolved = nodeId;
            if (nodeId >= 0 || position is not { } point)
            {
                return true;
            }

            if (!nodesByPosition.TryGetValue(point, out Node node))
            {
                warnings.Add($"{what} at {point}: no node lies within {NodeTolerance} mm; it was left out.");
                return false;
            }

            resolved = node.Id;
            return true;
        }

        /// <summary>The nodes keyed by position, within the node tolerance.</summary>
        private SpatialPointMap<Node> BuildNodeMap()
        {
            var map = new SpatialPointMap<Node>(NodeTolerance);
            foreach (Node node in Nodes)
            {
                map.Add(node.Position, node);
            }

            return map;
        }
    }
}
