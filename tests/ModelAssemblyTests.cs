/*
 * Model.Assemble as the plug-in's AssembleModel calls it, with parts located by geometry (id -1):
 * coincident points merge into one node, crossing beams are split with their element load and
 * joint carried over, supports and point loads given by position resolve to node ids, and a floor
 * load becomes element loads that carry its whole pressure, with a warning where edge beams overlap.
 */
using System.Collections.Generic;
using System.Linq;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Supports;
using Xunit;

namespace FEMur.Tests
{
    public class ModelAssemblyTests
    {
        /// <summary>
        /// Every test point lies in the XY plane unless a Z is given, so the beams and floors below
        /// are flat.
        /// </summary>
        private static Point3 P(double x, double y, double z = 0) => new Point3(x, y, z);

        /// <summary>
        /// Elements built this way keep id -1 and null node ids until assembled, as the first test
        /// checks.
        /// </summary>
        private static BeamElement Beam(Point3 a, Point3 b) => BeamElement.FromPoints(a, b, null, null);

        /// <summary>
        /// Single throws unless exactly one node lies within 1e-9 of p, so each lookup also checks
        /// that merging left just one node there.
        /// </summary>
        private static int NodeAt(Model model, Point3 p) => model.Nodes.Single(n => n.Position.DistanceTo(p) < 1e-9).Id;

        /// <summary>Total force along Z of an element load's shape: ramps over the offsets, linear between.</summary>
        private static double TotalZ(ElementLoad load, double length)
        {
            // For the load built in the crossing test (start -4, end -8, offsets 200 and 300,
            // length 2000) this gives -400 + -6 * 1500 + -1200 = -10600.
            double qs = load.QGlobalStart.Z, qe = load.QGlobalEnd.Z;
            return qs * load.OffsetStart / 2 + (qs + qe) / 2 * (length - load.OffsetStart - load.OffsetEnd) + qe * load.OffsetEnd / 2;
        }

        private static double LengthOf(Model model, int elementId)
        {
            var e = model.Elements.Single(x => x.Id == elementId);
            // Splitting changes element lengths, so each piece's length is measured from its own
            // two end points rather than from the input beam.
            return e.Points[0].DistanceTo(e.Points[1]);
        }

        [Fact]
        public void CoincidentPointsMergeIntoOneNode_InputsStayUnchanged()
        {
            var first = Beam(P(0, 0), P(1000, 0));
            // The gap of 0.0005 is within the 0.001 tolerance, so four end points become three
            // nodes.
            var second = Beam(P(1000.0005, 0), P(2000, 0));

            Model model = Model.Assemble(new[] { first, second }, null, null, null, new ModelAssemblyOptions(0.001));

            Assert.Equal(3, model.Nodes.Count);
            Assert.Equal(model.Elements[0].NodeIds[1], model.Elements[1].NodeIds[0]);
            // The assembled elements are numbered from 0 in input order.
            Assert.Equal(new[] { 0, 1 }, model.Elements.Select(e => e.Id));
            // Only the model's elements get ids and node ids, so the input beam is asserted still
            // unnumbered.
            Assert.Equal(-1, first.Id);
            Assert.Null(first.NodeIds);
        }

        [Fact]
        public void CrossingBeamIsSplitAndCarriesItsLoadAndJoint()
        {
            var a = Beam(P(0, 0), P(2000, 0));
            // The beams cross at (1000, 0), and each is split there: four segments on five nodes.
            var b = Beam(P(1000, -1000), P(1000, 1000));
            var load = new ElementLoad(a, new Vector3(0, 0, -4), new Vector3(0, 0, -8), new Vector3(0, 0, 0), new Vector3(0, 0, 0), 200, 300, local: false);
            var joint = new Joint(a, "pin-pin");
            joint.IsFixedArray[4] = false;
            // Clearing entries 4 and 10 frees one degree of freedom at each end, as the start and
            // end joint assertions below show.
            joint.IsFixedArray[10] = false;
            var options = new ModelAssemblyOptions(0.001) { SplitElementsAtIntersections = true };

            Model model = Model.Assemble(new[] { a, b }, null, new Load[] { load }, new[] { joint }, options);

            Assert.Equal(5, model.Nodes.Count);
            Assert.Equal(4, model.Elements.Count);
            int mid = NodeAt(model, P(1000, 0));
            // Beam b's ends lie at y = ±1000, so only the two halves of a touch a's end nodes.
            var segmentsOfA = model.Elements.Where(e => e.NodeIds.Contains(NodeAt(model, P(0, 0))) || e.NodeIds.Contains(NodeAt(model, P(2000, 0)))).ToList();
            Assert.All(segmentsOfA, e => Assert.Contains(mid, e.NodeIds));

            var pieces = model.Loads.Cast<ElementLoad>().ToList();
            Assert.All(pieces, p => Assert.Contains(p.ElementId, segmentsOfA.Select(e => e.Id)));
            double total = pieces.Sum(p => TotalZ(p, LengthOf(model, p.ElementId)));
            // The pieces together must carry the whole -10600 of the original load, to six
            // decimals.
            Assert.Equal(TotalZ(load, 2000), total, 6);

            // The start release stays on the first segment, the end release moves to the last.
            Assert.Equal(2, model.Joints.Count);
            // The test expects a's first segment to keep id 0, because a comes first in the input.
            var startJoint = model.Joints.Single(j => j.ElementId == 0);
            var endJoint = model.Joints.Single(j => j != startJoint);
            Assert.False(startJoint.IsFixed[4]);
            Assert.True(startJoint.IsEndRigid());
            Assert.True(endJoint.IsStartRigid());
            Assert.False(endJoint.IsFixed[10]);
            // The moved joint must sit on the segment that ends at a's far end.
            Assert.Equal(NodeAt(model, P(2000, 0)), model.Elements.Single(e => e.Id == endJoint.ElementId).NodeIds[1]);
        }

        [Fact]
        public void SupportAndPointLoadGivenByPositionResolveToNodes_UnmatchedOnesAreLeftOut()
        {
            var beam = Beam(P(0, 0), P(2000, 0));
            var fixedTypes = Enumerable.Repeat(SupportCondition.Fixed, 6).ToArray();
            // An offset of 0.0004 is within the tolerance, so the support resolves to the node at
            // the origin.
            var support = Support.AtPoint(P(0, 0.0004), fixedTypes, new double[6]);
            var tipLoad = new PointLoad(P(2000, 0), new Vector3(0, 0, -1000), new Vector3(0, 0, 0));
            // Splitting is off and no node exists at (1000, 0), so this load is dropped with the
            // single warning asserted below.
            var strayLoad = new PointLoad(P(1000, 0), new Vector3(0, 0, -1000), new Vector3(0, 0, 0));
            var warnings = new List<string>();

            Model model = Model.Assemble(new[] { beam }, new SupportBase[] { support }, new Load[] { tipLoad, strayLoad }, null,
                new ModelAssemblyOptions(0.001), warnings: warnings);

            Assert.Equal(NodeAt(model, P(0, 0)), Assert.Single(model.Supports).NodeId);
            Assert.Equal(NodeAt(model, P(2000, 0)), ((PointLoad)Assert.Single(model.Loads)).NodeId);
            Assert.Single(warnings);
            Assert.Equal(-1, tipLoad.NodeId);
        }

        [Fact]
        public void FloorLoadBecomesElementLoadsOnItsEdgeBeams()
        {
            Point3[] c = { P(0, 0), P(2000, 0), P(2000, 1000), P(0, 1000) };
            // The modulo closes the loop, so the fourth beam runs from the last corner back to the
            // first.
            var beams = Enumerable.Range(0, 4).Select(i => Beam(c[i], c[(i + 1) % 4])).ToArray();
            // A pressure of 0.001 over the 2000 by 1000 area gives -2000 in total, the sum
            // asserted below.
            var floor = new FloorLoad(c.ToList(), 0.001, FloorLoadMode.TwoWay, new Vector3(0, 0, -1), false, "LL");

            Model model = Model.Assemble(beams, null, new Load[] { floor }, null, new ModelAssemblyOptions(0.001));

            // The model keeps the floor load itself first, marked expanded, while the input floor
            // load stays unexpanded.
            var expanded = Assert.IsType<FloorLoad>(model.Loads[0]);
            Assert.True(expanded.IsExpanded);
            Assert.False(floor.IsExpanded);
            var edgeLoads = model.Loads.OfType<ElementLoad>().ToList();
            // All four edge beams receive at least one element load.
            Assert.Equal(4, edgeLoads.Select(l => l.ElementId).Distinct().Count());
            Assert.All(edgeLoads, l => Assert.Equal("LL", l.LoadCase));
            Assert.Equal(-0.001 * 2000 * 1000, edgeLoads.Sum(l => TotalZ(l, LengthOf(model, l.ElementId))), 6);
        }

        [Fact]
        public void FloorLoadOnPartlyOverlappingEdgeBeams_WarnsOfDoubleCounting()
        {
            Point3[] c = { P(0, 0), P(2000, 0), P(2000, 1000), P(0, 1000) };
            // The edge along y = 0 is covered by two beams that share the stretch from 800 to 1200.
            var beams = new[] { Beam(c[0], P(1200, 0)), Beam(P(800, 0), c[1]), Beam(c[1], c[2]), Beam(c[2], c[3]), Beam(c[3], c[0]) };
            var floor = new FloorLoad(c.ToList(), 0.001, FloorLoadMode.TwoWay, new Vector3(0, 0, -1), false, "LL");
            var warnings = new List<string>();

            Model.Assemble(beams, null, new Load[] { floor }, null, new ModelAssemblyOptions(0.001), warnings: warnings);

            // The warning names the whole edge with coordinates to one decimal.
            Assert.Contains(warnings, w => w.Contains("overlapping beam elements") && w.Contains("(0.0, 0.0, 0.0) to (2000.0, 0.0, 0.0)"));
        }
    }
}
