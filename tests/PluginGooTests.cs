/*
 * Tests of the plug-in's goo as a saved and reopened document uses them: a FEMur value of each
 * kind (model, element, load, material, support, cross section, joint, time function) is written
 * through its wrapper into a GH_IO chunk and read back into a fresh wrapper, and must come back
 * with every public property equal.
 */
using System.Collections;
using System.Reflection;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Nodes;
using FEMur.Supports;
using FEMurGH.Goo;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Xunit;

namespace FEMur.Tests
{
    /// <summary>
    /// Each kind of FEMur value goes through its goo wrapper into a chunk and back, then is
    /// compared deeply with the original through reflection.
    /// </summary>
    public class PluginGooTests
    {
        /// <summary>Writes the wrapper into a chunk, reads it into a fresh wrapper and returns that one's value.</summary>
        private static T RoundTrip<T>(GH_Goo<T> goo, GH_Goo<T> fresh)
        {
            // A single chunk carries the data from write to read, the way a saved document carries
            // it. The caller passes a fresh wrapper, so only the chunk can fill it.
            var chunk = new GH_Chunk("goo");
            Assert.True(goo.Write(chunk));
            Assert.True(fresh.Read(chunk));
            return fresh.Value;
        }

        /// <summary>
        /// Asserts that two FEMur objects agree in every public property, descending into FEMur
        /// objects and collections; other values are compared with Equals.
        /// </summary>
        private static void AssertSame(object expected, object actual, string path)
        {
            // If either side is null, both must be null.
            if (expected == null || actual == null)
            {
                Assert.True(expected == actual, $"{path}: {expected ?? "null"} vs {actual ?? "null"}");
                return;
            }
            Type type = expected.GetType();
            // The exact runtime types must match, so a subclass read back as its base type fails
            // here.
            Assert.True(type == actual.GetType(), $"{path}: {type.Name} vs {actual.GetType().Name}");
            // Strings are enumerable too but are left out here, so they are compared whole by
            // Equals. Collections are compared item by item in order, so a reordered list fails.
            if (expected is IEnumerable list && !(expected is string))
            {
                var a = list.Cast<object>().ToList();
                var b = ((IEnumerable)actual).Cast<object>().ToList();
                Assert.True(a.Count == b.Count, $"{path}: {a.Count} items vs {b.Count}");
                for (int i = 0; i < a.Count; i++) AssertSame(a[i], b[i], $"{path}[{i}]");
                return;
            }
            // Types outside the FEMur namespaces, types with no namespace, and enums are compared
            // with Equals. FEMur types, geometry included, are compared property by property.
            if (type.Namespace == null || !type.Namespace.StartsWith("FEMur") || type.IsEnum)
            {
                Assert.True(Equals(expected, actual), $"{path}: {expected} vs {actual}");
                return;
            }
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because GetValue without index arguments would throw.
                if (p.GetIndexParameters().Length > 0) continue;
                // The path grows with each step, for example "model.Elements[0].Material", so a
                // failure names the exact property.
                AssertSame(p.GetValue(expected), p.GetValue(actual), $"{path}.{p.Name}");
            }
        }

        [Fact]
        public void EveryGooKind_WrittenAndReadBackThroughTheArchive_ComesBackEqual()
        {
            var steel = new Material_Isotropic("Steel", "SS400", 205000, 0.3, 7.85e-6, 79000);
            var box = new CrossSection_Box("□-200x300x9", 200, 300, 9, 18);
            var beam = new BeamElement(4, 0, 1, steel, box, 30);
            var shell = ShellElement.FromPoints(
                new[] { new Point3(0, 0, 0), new Point3(1000, 0, 0), new Point3(1000, 800, 0), new Point3(0, 800, 0) },
                steel, new CrossSection_Shell(12) { Name = "PL-12" }, new Vector3(0, 1, 0), 15);
            var function = TimeFunction.FromTimes(new[] { 0.0, 0.5, 1.2 }, new[] { 0.0, 2.5, -1.0 });
            // This joint has six flags, where the model tests give twelve; the round trip has to
            // keep whichever count it gets.
            var joint = new Joint(4, new[] { true, true, true, false, true, false },
                new double[3], new[] { 0.0, 0, 1e6 }, new double[3], new[] { 0.0, 2e6, 0 }) { Name = "pin" };
            var support = Support.AtPoint(new Point3(0, 0, 0),
                new[] { SupportCondition.Fixed, SupportCondition.Fixed, SupportCondition.Spring,
                        SupportCondition.Free, SupportCondition.Free, SupportCondition.Free },
                new[] { 0.0, 0, 500, 0, 0, 0 });
            var loads = new List<Load>
            {
                new PointLoad(new Point3(1000, 0, 0), new Vector3(0, 0, -10000), new Vector3(0, 5e5, 0)) { LoadCase = "LL" },
                new FEMur.Loads.ElementLoad(4, new Vector3(0, 0, -2), new Vector3(0, 0, -6), new Vector3(), new Vector3(), 100, 200, local: false),
                new GroundMotion(GroundMotionDirection.Y, function, 1.5),
            };
            // The model holds the beam, a support on node 0 that reuses the point support's
            // conditions with zero values, only the first load, and the joint.
            var model = new Model
            {
                Nodes = { new Node(0, new Point3(0, 0, 0)), new Node(1, new Point3(1000, 0, 0)) },
                Elements = { beam },
                Supports = { Support.AtNode(0, support.Types, new double[6]) },
                Loads = { loads[0] },
                Joints = { joint },
                NodeTolerance = 0.01,
            };

            AssertSame(model, RoundTrip(new GH_Model(model), new GH_Model()), "model");
            AssertSame(beam, RoundTrip(new GH_Element(beam), new GH_Element()), "beam");
            AssertSame(shell, RoundTrip(new GH_Element(shell), new GH_Element()), "shell");
            // Each load kind goes through GH_Load on its own, the ground motion together with its
            // time function.
            foreach (Load load in loads)
                AssertSame(load, RoundTrip(new GH_Load(load), new GH_Load()), load.GetType().Name);
            AssertSame(steel, RoundTrip(new GH_Material(steel), new GH_Material()), "material");
            AssertSame(support, RoundTrip(new GH_Support(support), new GH_Support()), "support");
            AssertSame(box, RoundTrip(new GH_CrossSection(box), new GH_CrossSection()), "section");
            AssertSame(joint, RoundTrip(new GH_Joint(joint), new GH_Joint()), "joint");
            AssertSame(function, RoundTrip(new GH_TimeFunction(function), new GH_TimeFunction()), "function");
        }
    }
}
