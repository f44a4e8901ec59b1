/*
 * Gathers one solved load case, or a sum of cases, and looks items up by node or element ID
 * instead of list position. SetDisplacements stores the flat displacement vector with its node
 * order and builds a node-ID-to-index map, which GetDisplacement and TryGetDisplacement then read.
 * Reactions and beam, truss and shell results sit in public lists that TryFind scans one by one.
 * Combine superposes finished cases component by component: displacements as whole vectors,
 * reactions and surface springs by node, and beam and shell results by element.
 */
using FEMur.Geometry;
using FEMur.Loads;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FEMur.Results
{
    /// <summary>
    /// Contains all analysis results for a solved problem.
    /// This includes nodal displacements, element stresses, and reaction forces.
    /// </summary>
    public sealed class Result
    {
        /// <summary>
        /// Loads considered in the Problem
        /// </summary>
        public List<Load> Loads { get; set; }

        /// <summary>
        /// Stays null until SetDisplacements runs, and GetDisplacement uses that null to tell an
        /// unsolved result apart from an unknown node.
        /// </summary>
        internal Vector<double>? DisplacementVector { get; private set; }
        /// <summary>
        /// Maps a node ID to its position in NodeIds and NodalDisplacements, and starts empty so
        /// lookups on an unsolved result fail instead of throwing on null.
        /// </summary>
        private Dictionary<int, int> _indexByNodeId = new();

        /// <summary>
        /// The vector is expected to hold the flat displacements in nodeIds order, and
        /// NodalDisplacement.FromFlat splits them into per-node entries.
        /// </summary>
        internal void SetDisplacements(Vector<double> vector, System.Collections.Generic.IReadOnlyList<int> nodeIds)
        {
            if (vector is null) throw new ArgumentNullException(nameof(vector));
            if (nodeIds is null) throw new ArgumentNullException(nameof(nodeIds));
            // Enumerable.ToArray makes a new array, so later changes to the caller's list do not
            // reach NodeIds or the index map.
            var ids = nodeIds.ToArray();
            var displacements = NodalDisplacement.FromFlat(vector.ToArray(), ids);
            var index = NodalDisplacement.IndexByNodeId(ids);
            // Every derived value is built before any field is assigned, so if FromFlat or
            // IndexByNodeId throws, the result keeps its earlier state whole.
            DisplacementVector = vector;
            NodeIds = Array.AsReadOnly(ids);
            NodalDisplacements = displacements;
            _indexByNodeId = index;
        }

        /// <summary>
        /// Gets the displacement of a node, looked up by its identifier rather than its position in the model.
        /// </summary>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">No node with this Id has a displacement in this result.</exception>
        /// <exception cref="InvalidOperationException">The result was not produced by solving a model.</exception>
        public NodalDisplacement GetDisplacement(int nodeId)
        {
            // Checked before the index lookup, so an unsolved result gives
            // InvalidOperationException rather than the KeyNotFoundException for a wrong ID.
            if (DisplacementVector is null) throw new InvalidOperationException("This result has no displacements. Solve the model before reading displacements.");
            if (!_indexByNodeId.TryGetValue(nodeId, out int index))
                throw new System.Collections.Generic.KeyNotFoundException($"Node Id {nodeId} has no displacement in this result. Pass a Node.Id, not a position in model.Nodes.");
            // The index from the map is a position in NodeIds order, which matches the order of
            // NodalDisplacements.
            return NodalDisplacements[index];
        }

        /// <summary>
        /// Tries to get the displacement of a node by its identifier.
        /// </summary>
        public bool TryGetDisplacement(int nodeId, out NodalDisplacement displacement)
        {
            // There is no solved-state check here; on an unsolved result the map is empty, so this
            // simply returns false.
            if (_indexByNodeId.TryGetValue(nodeId, out int index))
            {
                displacement = NodalDisplacements[index];
                return true;
            }
            // The out value is default, which is null for a class or all zeros for a struct, so
            // callers must check the returned flag.
            displacement = default;
            return false;
        }

        /// <summary>
        /// Throws on a false return and on a null match; TryFind skips null items anyway, so the
        /// null test is extra care.
        /// </summary>
        public ReactionForce GetReaction(int nodeId)
            => TryGetReaction(nodeId, out var reaction) && reaction is not null ? reaction
                : throw new System.Collections.Generic.KeyNotFoundException($"Reactions exist only at supported nodes. Node Id {nodeId} has no support.");

        /// <summary>
        /// A linear search over ReactionForces, so when a node appears twice the first entry wins.
        /// </summary>
        public bool TryGetReaction(int nodeId, out ReactionForce reaction)
            => TryFind(ReactionForces, r => r.NodeId, nodeId, out reaction);

        /// <summary>
        /// Gets the analysed section forces of a beam or truss element, looked up by its identifier rather than its position in the model.
        /// </summary>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">No element with this Id has section forces in this result (for example a plate element, which is a <see cref="GetShellStress"/> result).</exception>
        public ElementStress GetElementStress(int elementId)
            => TryGetElementStress(elementId, out var stress) && stress is not null ? stress
                : throw new System.Collections.Generic.KeyNotFoundException($"Element Id {elementId} has no section forces in this result. Section forces exist for beam and truss elements; use GetShellStress for shell elements.");

        /// <summary>
        /// Tries to get the analysed section forces of a beam or truss element by its identifier.
        /// </summary>
        public bool TryGetElementStress(int elementId, out ElementStress stress)
            => TryFind(ElementStresses, s => s.ElementId, elementId, out stress);

        /// <summary>
        /// Gets the stress resultants of a shell element, looked up by its identifier rather than its position in the model.
        /// </summary>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">No element with this Id has stress resultants in this result (for example a truss element, which is an <see cref="GetElementStress"/> result).</exception>
        public ShellStress GetShellStress(int elementId)
            => TryGetShellStress(elementId, out var stress) && stress is not null ? stress
                : throw new System.Collections.Generic.KeyNotFoundException($"Element Id {elementId} has no shell stress resultants in this result. Stress resultants exist for shell elements; use GetElementStress for beam and truss elements.");

        /// <summary>
        /// Tries to get the stress resultants of a shell element by its identifier.
        /// </summary>
        public bool TryGetShellStress(int elementId, out ShellStress stress)
            => TryFind(ShellStresses, s => s.ElementId, elementId, out stress);

        /// <summary>
        /// Scans in list order, skips null entries and returns the first item whose ID matches. A
        /// null list returns false, which matters because the public list setters accept null. The
        /// cost is linear in list length on every call.
        /// </summary>
        private static bool TryFind<T>(List<T>? items, Func<T, int> idOf, int id, out T found) where T : class
        {
            found = null!;
            if (items is null) return false;
            foreach (var x in items)
                if (x is not null && idOf(x) == id) { found = x; return true; }
            return false;
        }

        /// <summary>
        /// The setter is public, so Combine or callers may replace the list; the lookups read
        /// whichever list is set at call time.
        /// </summary>
        public List<ElementStress> ElementStresses { get; set; }

        /// <summary>
        /// Stress resultants of all shell (plate) elements.
        /// Stresses through the thickness are recovered with <see cref="ShellStressSample.SigmaX"/> and the other methods.
        /// </summary>
        public List<ShellStress> ShellStresses { get; set; }

        /// <summary>
        /// Support Reactions of the Structure
        /// </summary>
        public List<ReactionForce> ReactionForces { get; set; }

        /// <summary>
        /// Reactions of surface spring constraints.
        /// </summary>
        public List<SurfaceSpringReaction> SurfaceSpringReactions { get; set; }

        /// <summary>
        /// Node identifiers in solved displacement-vector order.
        /// Empty only for a placeholder result that has not been solved.
        /// </summary>
        internal IReadOnlyList<int> NodeIds { get; private set; } = Array.Empty<int>();

        /// <summary>
        /// Named accessor for the nodal displacements in <see cref="DisplacementVector"/>,
        /// one entry per node in <see cref="NodeIds"/> order.
        /// </summary>
        public IReadOnlyList<NodalDisplacement> NodalDisplacements { get; private set; } = Array.Empty<NodalDisplacement>();

        /// <summary>
        /// Plain label that Combine joins with "+" to name a combined case.
        /// </summary>
        public string LoadCaseName { get; set; } = "DL";
        /// <summary>True if this result was produced by adding case results together.</summary>
        public bool IsCombinationCase { get; set; }

        /// <summary>
        /// Every list starts empty, not null, so lookups and Combine can read a new Result without
        /// null checks on its own lists.
        /// </summary>
        public Result()
        {
            ElementStresses = new List<ElementStress>();
            ShellStresses = new List<ShellStress>();
            ReactionForces = new List<ReactionForce>();
            SurfaceSpringReactions = new List<SurfaceSpringReaction>();
            Loads = new List<Load>();
        }

        /// <summary>
        /// Superimpose already-solved result cases. Only the independent response components are summed;
        /// no equilibrium equation is solved again.
        /// </summary>
        public static Result Combine(IList<Result> results)
        {
            // Null or empty input gives a fresh unsolved Result, not an error.
            if (results is null || results.Count == 0)
                return new Result();
            // A single case is returned as the same instance, so changes to the "combined" result
            // also change that input.
            if (results.Count == 1)
                return results[0];

            // For example, cases named "DL" and "W" give the name "DL+W".
            var combined = new Result
            {
                LoadCaseName = string.Join("+", results.Select(r => r.LoadCaseName)),
                IsCombinationCase = true
            };

            // Nodal displacements
            Vector<double>? firstDisp = results[0].DisplacementVector;
            // Displacements are summed only when the first case has them, and the first case also
            // fixes the vector length and node order.
            if (firstDisp is not null)
            {
                var summedDisp = Vector<double>.Build.Dense(firstDisp.Count);
                foreach (Result r in results)
                {
                    Vector<double>? d = r.DisplacementVector;
                    if (d is not null)
                    {
                        // Each case with displacements must list the same node IDs in the same
                        // order as the first, because the vectors are added entry by entry.
                        if (!r.NodeIds.SequenceEqual(results[0].NodeIds))
                            throw new ArgumentException($"Cannot combine load case '{r.LoadCaseName}' with '{results[0].LoadCaseName}' because their node order differs. All results must come from the same model.", nameof(results));
                        // Cases without a displacement vector are skipped and add nothing.
                        summedDisp += d;
                    }
                }
                // Goes through SetDisplacements so the node index map is rebuilt for the sum.
                combined.SetDisplacements(summedDisp, results[0].NodeIds);
            }

            // Element Stresses (summed by element ID)
            if (results[0].ElementStresses is not null && results[0].ElementStresses!.Count > 0)
            {
                // One accumulator per element ID gathers that element's results from every case.
                var combinedStresses = new Dictionary<int, ElementStress>();
                foreach (Result r in results)
                {
                    if (r.ElementStresses is null) continue;
                    foreach (ElementStress s in r.ElementStresses)
                    {
                        if (!combinedStresses.TryGetValue(s.ElementId, out ElementStress? cs))
                        {
                            // The accumulator is a new zeroed object, so the input cases'
                            // ElementStress objects are not used to store the sum.
                            cs = new ElementStress(s.ElementId);
                            combinedStresses[s.ElementId] = cs;
                        }
                        // Each case enters with factor 1.0, so this is a plain unweighted sum.
                        cs.AddScaled(s, 1.0);
                    }
                }
                // If the first case has no element results, this whole block is skipped and the
                // combined list stays empty even when later cases have some; the same gate holds
                // for reactions, springs and shells.
                combined.ElementStresses = combinedStresses.Values.ToList();
            }

            // Reaction Forces (simple summation by node)
            if (results[0].ReactionForces is not null && results[0].ReactionForces!.Count > 0)
            {
                var combinedReactions = new Dictionary<int, ReactionForce>();
                foreach (Result r in results)
                {
                    if (r.ReactionForces is null) continue;
                    foreach (ReactionForce rf in r.ReactionForces)
                    {
                        if (!combinedReactions.TryGetValue(rf.NodeId, out ReactionForce? cr))
                        {
                            // Starts from zero in all six components so the loop below adds every
                            // case once, including the first.
                            cr = new ReactionForce(rf.NodeId, 0, 0, 0, 0, 0, 0);
                            combinedReactions[rf.NodeId] = cr;
                        }
                        // For example, Fz of 10 in one case and -4 in another gives 6.
                        cr.Fx += rf.Fx;
                        cr.Fy += rf.Fy;
                        cr.Fz += rf.Fz;
                        cr.Mx += rf.Mx;
                        cr.My += rf.My;
                        cr.Mz += rf.Mz;
                    }
                }
                combined.ReactionForces = combinedReactions.Values.ToList();
            }
            if (results[0].SurfaceSpringReactions is not null && results[0].SurfaceSpringReactions!.Count > 0)
            {
                // The key pairs element and node because one node can carry spring reactions from
                // several elements.
                var combined_springs = new Dictionary<(int ElementId, int NodeId), SurfaceSpringReaction>();
                foreach (Result r in results)
                {
                    if (r.SurfaceSpringReactions is null) continue;
                    foreach (SurfaceSpringReaction reaction in r.SurfaceSpringReactions)
                    {
                        var reactionKey = (reaction.ElementId, reaction.NodeId);
                        if (!combined_springs.TryGetValue(reactionKey, out SurfaceSpringReaction? cr))
                        {
                            // TributaryArea comes from the first case only and is never summed,
                            // because the area is geometric and stays the same across cases.
                            cr = new SurfaceSpringReaction
                            {
                                ElementId = reaction.ElementId,
                                NodeId = reaction.NodeId,
                                TributaryArea = reaction.TributaryArea,
                                IsInContact = true
                            };
                            combined_springs[reactionKey] = cr;
                        }
                        cr.Fx += reaction.Fx;
                        cr.Fy += reaction.Fy;
                        cr.Fz += reaction.Fz;
                        cr.NormalPressure += reaction.NormalPressure;
                        // Contact is the AND over all cases, so the combined entry is marked
                        // separated if any case separated at that node.
                        cr.IsInContact = cr.IsInContact && reaction.IsInContact;
                    }
                }
                combined.SurfaceSpringReactions = combined_springs.Values.ToList();
            }

            // Shell stress resultants (accumulate by element ID and node index)
            if (results[0].ShellStresses is not null && results[0].ShellStresses!.Count > 0)
            {
                // One shell accumulator per element ID, holding a centre sample and the node
                // samples.
                var combinedShells = new Dictionary<int, ShellStress>();
                foreach (Result r in results)
                {
                    if (r.ShellStresses is null) continue;
                    foreach (ShellStress s in r.ShellStresses)
                    {
                        if (!combinedShells.TryGetValue(s.ElementId, out ShellStress? cs))
                        {
                            // The axis arrays are cloned so the combined result does not share
                            // arrays with an input case. The node count is taken from the first
                            // case that contains the element.
                            cs = new ShellStress(s.ElementId)
                            {
                                LocalAxisXArray = (double[]?)s.LocalAxisXArray?.Clone(),
                                LocalAxisYArray = (double[]?)s.LocalAxisYArray?.Clone(),
                                LocalAxisZArray = (double[]?)s.LocalAxisZArray?.Clone(),
                                NodesArray = new ShellStressSample[s.NodesArray?.Length ?? 0]
                            };
                            // A new array holds null entries, so each slot gets a zeroed sample
                            // before anything is added.
                            for (int i = 0; i < cs.NodesArray.Length; i++)
                                cs.NodesArray[i] = new ShellStressSample();
                            combinedShells[s.ElementId] = cs;
                        }

                        // Accumulate at Center
                        AccumulateSample(cs.Center, s.Center);

                        // Accumulate at Nodes
                        if (s.NodesArray is not null)
                        {
                            // Stops at the shorter array, so extra node samples in a later case
                            // are dropped.
                            for (int i = 0; i < s.NodesArray.Length && i < cs.NodesArray.Length; i++)
                            {
                                AccumulateSample(cs.NodesArray[i], s.NodesArray[i]);
                            }
                        }
                    }
                }
                combined.ShellStresses = combinedShells.Values.ToList();
            }

            // Loads from every case are appended in case order and kept as they are, so a load
            // shared by two cases appears twice.
            combined.Loads = new List<Load>();
            foreach (Result r in results)
            {
                if (r.Loads is not null)
                    combined.Loads.AddRange(r.Loads);
            }

            return combined;
        }

        /// <summary>
        /// Adds only the eight stored resultants; the principal values and stresses are computed
        /// from these on demand, so they follow the sum automatically. A null on either side leaves
        /// the target unchanged.
        /// </summary>
        private static void AccumulateSample(ShellStressSample target, ShellStressSample source)
        {
            if (target is null || source is null) return;
            target.Nx += source.Nx;
            target.Ny += source.Ny;
            target.Nxy += source.Nxy;
            target.Mx += source.Mx;
            target.My += source.My;
            target.Mxy += source.Mxy;
            target.Qx += source.Qx;
            target.Qy += source.Qy;
        }
    }
}
