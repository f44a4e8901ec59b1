/*
 * Converts FEMur model objects to and from GH_IO key/value chunks. These include nodes, elements,
 * materials, cross sections, supports, surface springs, joints, loads and time functions, and each
 * public Write/Read pair uses the same keys. Each writer opens a child chunk under the given key,
 * stores a "kind" string from the runtime type name where subtypes exist, then writes the fields.
 * Each reader finds that chunk, returns null when it is absent, and switches on "kind" to pick a
 * constructor or factory. Composite objects nest: WriteModel writes indexed member chunks, and
 * each element carries its own material and cross-section chunks. Arrays and lists are stored as a
 * "_n" count plus indexed items, optional points as a ".has" flag plus coordinates, and missing
 * optional keys fall back to fixed defaults on read.
 */
using System.Collections.Generic;
using GH_IO.Serialization;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Nodes;
using FEMur.Supports;
namespace FEMurGH.Serialization
{
    /// <summary>
    /// Self-describing GH_IO <c>Write</c>/<c>Read</c> serializers for every reused FEMur object type
    /// (Model, Node, Element, Material, CrossSection, Load, Support, Joint). Each type writes its own fields explicitly:
    /// arrays as indexed keys, points as <see cref="Point3"/>, load <see cref="TimeFunction"/> signals and
    /// <see cref="CrossSection"/> with its <see cref="CrossSection_Beam"/> section properties.
    /// Nullable point anchors are flagged so null round-trips as null.
    /// </summary>
    internal static class FemurGooSerializer
    {
        // ---------------- Primitive / array / list helpers ----------------
        private static void WriteVector3(GH_IWriter w, string key, Vector3 v)
        {
            // A vector is flattened into three sibling doubles named key.X, key.Y and key.Z in the
            // current chunk, so a key such as "Force" occupies "Force.X", "Force.Y" and "Force.Z".
            w.SetDouble(key + ".X", v.X);
            w.SetDouble(key + ".Y", v.Y);
            w.SetDouble(key + ".Z", v.Z);
        }

        /// <summary>
        /// Reads the three components without an existence check, so a caller that treats the
        /// vector as optional tests for key.X first, as ReadElement does for LocalAxisReference.
        /// </summary>
        private static Vector3 ReadVector3(GH_IReader r, string key)
            => new Vector3(r.GetDouble(key + ".X"), r.GetDouble(key + ".Y"), r.GetDouble(key + ".Z"));

        /// <summary>
        /// Uses the same three-key layout as WriteVector3, so a point and a vector written under
        /// one key would use the same stored names.
        /// </summary>
        private static void WritePoint3(GH_IWriter w, string key, Point3 p)
        {
            w.SetDouble(key + ".X", p.X);
            w.SetDouble(key + ".Y", p.Y);
            w.SetDouble(key + ".Z", p.Z);
        }

        private static Point3 ReadPoint3(GH_IReader r, string key)
            => new Point3(r.GetDouble(key + ".X"), r.GetDouble(key + ".Y"), r.GetDouble(key + ".Z"));

        /// <summary>
        /// An absent point is written as key.has = false with no coordinates, and a present one as
        /// true plus its three coordinates. This lets the reader tell null apart from the origin.
        /// </summary>
        private static void WriteNullablePoint3(GH_IWriter w, string key, Point3? p)
        {
            w.SetBoolean(key + ".has", p.HasValue);
            if (p.HasValue) WritePoint3(w, key, p.Value);
        }

        private static Point3? ReadNullablePoint3(GH_IReader r, string key)
        {
            // Returns null both when the flag is false and when it was never written, so a chunk
            // saved without the flag reads as having no anchor.
            if (!r.ItemExists(key + ".has") || !r.GetBoolean(key + ".has")) return null;
            return ReadPoint3(r, key);
        }

        private static void WriteDoubleArray(GH_IWriter w, string key, IReadOnlyList<double>? a)
        {
            // A null list is written as count 0 with no items, so it reads back as an empty array
            // rather than null.
            int n = a?.Count ?? 0;
            w.SetInt32(key + "_n", n);
            // Items go under one shared name with a GH_IO item index. For example, "StTrans" with
            // three values stores StTrans_n = 3 and indexed items StTrans[0], StTrans[1] and
            // StTrans[2].
            for (int i = 0; i < n; i++) w.SetDouble(key, i, a![i]);
        }

        private static double[] ReadDoubleArray(GH_IReader r, string key)
        {
            // A missing count yields an empty array. A present count is trusted, and each indexed
            // item from 0 to n - 1 is read in order.
            if (!r.ItemExists(key + "_n")) return System.Array.Empty<double>();
            int n = r.GetInt32(key + "_n");
            var arr = new double[n];
            for (int i = 0; i < n; i++) arr[i] = r.GetDouble(key, i);
            return arr;
        }

        /// <summary>
        /// Uses the same count-plus-indexed layout as WriteDoubleArray, with SetInt32 items. The
        /// bool and string helpers below follow the same pattern.
        /// </summary>
        private static void WriteIntArray(GH_IWriter w, string key, int[]? a)
        {
            int n = a?.Length ?? 0;
            w.SetInt32(key + "_n", n);
            for (int i = 0; i < n; i++) w.SetInt32(key, i, a![i]);
        }

        private static int[] ReadIntArray(GH_IReader r, string key)
        {
            if (!r.ItemExists(key + "_n")) return System.Array.Empty<int>();
            int n = r.GetInt32(key + "_n");
            var arr = new int[n];
            for (int i = 0; i < n; i++) arr[i] = r.GetInt32(key, i);
            return arr;
        }

        private static void WriteBoolArray(GH_IWriter w, string key, IReadOnlyList<bool>? a)
        {
            int n = a?.Count ?? 0;
            w.SetInt32(key + "_n", n);
            for (int i = 0; i < n; i++) w.SetBoolean(key, i, a![i]);
        }

        private static bool[] ReadBoolArray(GH_IReader r, string key)
        {
            if (!r.ItemExists(key + "_n")) return System.Array.Empty<bool>();
            int n = r.GetInt32(key + "_n");
            var arr = new bool[n];
            for (int i = 0; i < n; i++) arr[i] = r.GetBoolean(key, i);
            return arr;
        }

        private static void WriteStringList(GH_IWriter w, string key, List<string>? list)
        {
            int n = list?.Count ?? 0;
            w.SetInt32(key + "_n", n);
            // Null strings inside the list are stored as empty strings, so they come back as ""
            // rather than null.
            for (int i = 0; i < n; i++) w.SetString(key, i, list![i] ?? string.Empty);
        }

        private static List<string> ReadStringList(GH_IReader r, string key)
        {
            var list = new List<string>();
            if (!r.ItemExists(key + "_n")) return list;
            int n = r.GetInt32(key + "_n");
            for (int i = 0; i < n; i++) list.Add(r.GetString(key, i));
            return list;
        }

        private static void WriteIntList(GH_IWriter w, string key, List<int>? list)
        {
            int n = list?.Count ?? 0;
            w.SetInt32(key + "_n", n);
            for (int i = 0; i < n; i++) w.SetInt32(key, i, list![i]);
        }

        private static List<int> ReadIntList(GH_IReader r, string key)
        {
            var list = new List<int>();
            if (!r.ItemExists(key + "_n")) return list;
            int n = r.GetInt32(key + "_n");
            for (int i = 0; i < n; i++) list.Add(r.GetInt32(key, i));
            return list;
        }

        private static void WritePoint3List(GH_IWriter w, string key, List<Point3>? list)
        {
            int n = list?.Count ?? 0;
            w.SetInt32(key + "_n", n);
            for (int i = 0; i < n; i++)
            {
                // Each point's coordinates go into three parallel indexed series, key.X, key.Y and
                // key.Z, that share the index i under a single key_n count.
                w.SetDouble(key + ".X", i, list![i].X);
                w.SetDouble(key + ".Y", i, list[i].Y);
                w.SetDouble(key + ".Z", i, list[i].Z);
            }
        }

        private static List<Point3> ReadPoint3List(GH_IReader r, string key)
        {
            var list = new List<Point3>();
            if (!r.ItemExists(key + "_n")) return list;
            int n = r.GetInt32(key + "_n");
            for (int i = 0; i < n; i++)
                list.Add(new Point3(r.GetDouble(key + ".X", i), r.GetDouble(key + ".Y", i), r.GetDouble(key + ".Z", i)));
            return list;
        }

        /// <summary>
        /// Generic layout for lists of objects: the count goes into the parent as key_n, and item i
        /// is handed to writeOne with the key key_i. For example, "Nodes" with two items gives
        /// Nodes_n = 2 and child chunks Nodes_0 and Nodes_1.
        /// </summary>
        private static void WriteChunkList<T>(GH_IWriter parent, string key, IList<T>? list, System.Action<GH_IWriter, string, T> writeOne)
        {
            int n = list?.Count ?? 0;
            parent.SetInt32(key + "_n", n);
            // The count includes null items, but the per-type writers return without creating a
            // chunk for null, so such an index has no chunk.
            for (int i = 0; i < n; i++) writeOne(parent, key + "_" + i, list![i]);
        }
        /// <summary>
        /// Reads indices 0 to key_n - 1 and keeps only non-null results. An item whose chunk is
        /// missing, or whose reader returns null (for example an unrecognised load kind), is
        /// dropped, and the items after it shift down.
        /// </summary>
        private static List<T> ReadChunkList<T>(GH_IReader parent, string key, System.Func<GH_IReader, string, T?> readOne) where T : class
        {
            var list = new List<T>();
            // No count means an empty list, never null.
            if (!parent.ItemExists(key + "_n")) return list;
            int n = parent.GetInt32(key + "_n");
            for (int i = 0; i < n; i++)
            {
                if (readOne(parent, key + "_" + i) is T item) list.Add(item);
            }
            return list;
        }

        // =============================== Node ===============================

        /// <summary>Writes an <see cref="Node"/> (global 3D position + display id) as a self-describing chunk.</summary>
        public static void WriteNode(GH_IWriter parent, string key, Node n)
        {
            // A null node writes nothing; together with ReadChunkList this drops it from a model's
            // node list.
            if (n == null) return;
            var w = parent.CreateChunk(key);
            w.SetInt32("Id", n.Id);
            WritePoint3(w, "Position", n.Position);
        }

        /// <summary>Reads an <see cref="Node"/>; returns null when the chunk is absent.</summary>
        public static Node? ReadNode(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            // Id and Position are read without existence checks, and the node is rebuilt through
            // its (id, position) constructor.
            return new Node(r.GetInt32("Id"), ReadPoint3(r, "Position"));
        }

        // ============================== Element ==============================

        /// <summary>Writes an <see cref="ElementBase"/>: its concrete type name, node ids, points,
        /// material/cross-section, and the type's own fields (<see cref="LineElement"/> β, <see cref="ShellElement"/> θ and local-axis reference).</summary>
        public static void WriteElement(GH_IWriter parent, string key, ElementBase e)
        {
            if (e == null) return;
            var w = parent.CreateChunk(key);
            // The runtime type name is the tag that CreateEmptyElement matches on read. A class
            // name not listed there comes back as a BeamElement.
            w.SetString("kind", e.GetType().Name);
            w.SetInt32("Id", e.Id);
            // NodeIds and Points are written only when non-null. Their absent _n counts are what
            // let ReadElement restore null instead of an empty list.
            if (e.NodeIds != null) WriteIntList(w, "NodeIds", e.NodeIds);
            if (e.Points != null) WritePoint3List(w, "Points", e.Points);

            // BetaAngle is written for every LineElement subtype. ShellElement gets its angle and,
            // only when it is set, its local axis reference.
            if (e is LineElement line)
            {
                w.SetDouble("BetaAngle", line.BetaAngle);
            }
            if (e is ShellElement shell)
            {
                w.SetDouble("Angle", shell.Angle);
                // Only a set reference is written; on read, its absence is detected by testing for
                // LocalAxisReference.X.
                if (shell.LocalAxisReference.HasValue) WriteVector3(w, "LocalAxisReference", shell.LocalAxisReference.Value);
            }
            // Material and cross section are nested as child chunks of the element chunk. A null
            // material or section writes nothing and reads back as null.
            WriteMaterial(w, "Material", e.Material);
            WriteCrossSection(w, "CrossSection", e.CrossSection);
        }

        /// <summary>
        /// Maps the recorded type name to a parameterless instance that ReadElement then fills. Any
        /// name not listed, including the fallback passed for a missing kind, produces a
        /// BeamElement.
        /// </summary>
        private static ElementBase CreateEmptyElement(string? kind)
        {
            return kind switch
            {
                nameof(TrussElement) => new TrussElement(),
                nameof(TensionOnlyTrussElement) => new TensionOnlyTrussElement(),
                nameof(CompressionOnlyTrussElement) => new CompressionOnlyTrussElement(),
                nameof(ShellElement) => new ShellElement(),
                _ => new BeamElement(),
            };
        }

        /// <summary>Reads an <see cref="ElementBase"/> of the recorded concrete type (default
        /// <see cref="BeamElement"/>); returns null when the chunk is absent.</summary>
        public static ElementBase? ReadElement(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            // A chunk without kind passes "BeamElement", which reaches the default branch of
            // CreateEmptyElement.
            var e = CreateEmptyElement(r.ItemExists("kind") ? r.GetString("kind") : "BeamElement");
            e.Id = r.GetInt32("Id");
            // Testing the count keys keeps null and empty apart. A list written as empty has
            // NodeIds_n = 0 and reads back as an empty list, while one never written stays null.
            e.NodeIds = r.ItemExists("NodeIds_n") ? ReadIntList(r, "NodeIds") : null;
            e.Points = r.ItemExists("Points_n") ? ReadPoint3List(r, "Points") : null;
            e.Material = ReadMaterial(r, "Material");
            // Both are nested chunk lookups; an absent Material or CrossSection chunk leaves that
            // property null.
            e.CrossSection = ReadCrossSection(r, "CrossSection");

            // Type-specific fields are applied after construction and only when their keys exist;
            // otherwise the values from the parameterless constructor remain.
            if (e is LineElement line)
            {
                if (r.ItemExists("BetaAngle")) line.BetaAngle = r.GetDouble("BetaAngle");
            }
            if (e is ShellElement shell)
            {
                if (r.ItemExists("Angle")) shell.Angle = r.GetDouble("Angle");
                if (r.ItemExists("LocalAxisReference.X")) shell.LocalAxisReference = ReadVector3(r, "LocalAxisReference");
            }
            return e;
        }

        // =============================== Model ===============================

        /// <summary>Writes a <see cref="Model"/>: nodes, elements, supports, surface springs, loads and joints as member chunks.</summary>
        public static void WriteModel(GH_IWriter parent, string key, Model m)
        {
            if (m == null) return;
            var w = parent.CreateChunk(key);
            // NodeTolerance is the only scalar stored on the model; everything else is a list of
            // child chunks.
            w.SetDouble("NodeTolerance", m.NodeTolerance);

            // Each list gets its own key prefix, so node i lives in chunk Nodes_i and load i in
            // Loads_i. The lambdas only adapt the typed writers to the WriteChunkList delegate.
            WriteChunkList(w, "Nodes", m.Nodes, (writer, k, item) => WriteNode(writer, k, item));
            WriteChunkList(w, "Elements", m.Elements, (writer, k, item) => WriteElement(writer, k, item));
            WriteChunkList(w, "Supports", m.Supports, (writer, k, item) => WriteSupport(writer, k, item));
            WriteChunkList(w, "SurfaceSprings", m.SurfaceSprings, (writer, k, item) => WriteSurfaceSpring(writer, k, item));
            // Loads are written polymorphically through the kind tag in WriteLoad. Supports and
            // surface springs use untagged writers because each has its own list.
            WriteChunkList(w, "Loads", m.Loads, (writer, k, item) => WriteLoad(writer, k, item));
            WriteChunkList(w, "Joints", m.Joints, (writer, k, item) => WriteJoint(writer, k, item));
        }

        /// <summary>Reads a <see cref="Model"/>; returns null when the chunk is absent. Empty lists stay empty (never null).</summary>
        public static Model? ReadModel(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            var m = new Model();
            // When the key is absent, the tolerance keeps whatever value the Model constructor
            // gave it.
            if (r.ItemExists("NodeTolerance")) m.NodeTolerance = r.GetDouble("NodeTolerance");
            // Each list is replaced by the list just read, which is never null. Entries that fail
            // to restore are left out, so list positions can differ from the written ones.
            m.Nodes = ReadChunkList<Node>(r, "Nodes", (rr, k) => ReadNode(rr, k));
            m.Elements = ReadChunkList<ElementBase>(r, "Elements", (rr, k) => ReadElement(rr, k));
            m.Supports = ReadChunkList<Support>(r, "Supports", (rr, k) => ReadSupport(rr, k));
            m.SurfaceSprings = ReadChunkList<SurfaceSpring>(r, "SurfaceSprings", (rr, k) => ReadSurfaceSpring(rr, k));
            m.Loads = ReadChunkList<Load>(r, "Loads", (rr, k) => ReadLoad(rr, k));
            m.Joints = ReadChunkList<Joint>(r, "Joints", (rr, k) => ReadJoint(rr, k));
            return m;
        }

        // ============================= Material =============================

        /// <summary>
        /// Writes a <see cref="Material"/> (kind is its concrete type name) with identification and the
        /// isotropic/orthotropic constitutive fields.
        /// </summary>
        public static void WriteMaterial(GH_IWriter parent, string key, Material m)
        {
            if (m == null) return;
            var w = parent.CreateChunk(key);
            // Only the exact name Material_Orthotropic is recognised on read. Any other kind,
            // including other subclasses, is restored as isotropic from E, Nu and the optional G.
            w.SetString("kind", m.GetType().Name);
            // A null family or name is saved as an empty string and reads back as empty. The
            // read-side defaults apply only to keys that are missing.
            w.SetString("Family", m.Family ?? string.Empty);
            w.SetString("Name", m.Name ?? string.Empty);
            w.SetDouble("Density", m.Density);

            // Orthotropic materials store nine constants and no E or Nu; the else branch covers
            // every other material type.
            if (m is Material_Orthotropic o)
            {
                w.SetDouble("Ex", o.Ex);
                w.SetDouble("Ey", o.Ey);
                w.SetDouble("Ez", o.Ez);
                w.SetDouble("Gxy", o.Gxy);
                w.SetDouble("Gyz", o.Gyz);
                w.SetDouble("Gzx", o.Gzx);
                w.SetDouble("Nuxy", o.Nuxy);
                w.SetDouble("Nuyz", o.Nuyz);
                w.SetDouble("Nuzx", o.Nuzx);
            }
            else
            {
                w.SetDouble("E", m.E);
                w.SetDouble("Nu", m.Nu);
                // Persist G explicitly only when it deviates from the isotropic E/(2(1+ν)), so the restored
                // material round-trips a non-derived shear modulus.
                double iso = m.E / (2.0 * (1.0 + m.Nu));
                // Uses a relative tolerance of 1e-6 with a floor of 1 on the scale. For E = 210000
                // and ν = 0.3, iso = 210000 / 2.6 ≈ 80769.23 and the tolerance is about 0.0808, so
                // G = 80769.23 is not stored while G = 81000 is.
                bool explicitG = System.Math.Abs(m.G - iso) > 1e-6 * System.Math.Max(1.0, System.Math.Abs(iso));
                w.SetBoolean("explicitG", explicitG);
                if (explicitG) w.SetDouble("G", m.G);
            }
        }

        /// <summary>Reads a <see cref="Material"/>; returns null when the chunk is absent.
        /// A <c>Material_Orthotropic</c> record reconstructs as <see cref="Material_Orthotropic"/>, every other
        /// record as <see cref="Material_Isotropic"/>.</summary>
        public static Material? ReadMaterial(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            string kind = r.ItemExists("kind") ? r.GetString("kind") : "Material_Isotropic";
            // Defaults for missing keys are family "Steel", an empty name and density 0.
            string? family = r.ItemExists("Family") ? r.GetString("Family") : "Steel";
            string? name = r.ItemExists("Name") ? r.GetString("Name") : string.Empty;
            double rho = r.ItemExists("Density") ? r.GetDouble("Density") : 0.0;

            if (kind == "Material_Orthotropic")
            {
                // Argument order differs between the constructors: the orthotropic one takes
                // density third, before the moduli, while the isotropic one takes it after E and
                // ν.
                return new Material_Orthotropic(family, name, rho,
                    r.GetDouble("Ex"), r.GetDouble("Ey"), r.GetDouble("Ez"),
                    r.GetDouble("Gxy"), r.GetDouble("Gyz"), r.GetDouble("Gzx"),
                    r.GetDouble("Nuxy"), r.GetDouble("Nuyz"), r.GetDouble("Nuzx"));
            }
            double e = r.GetDouble("E");
            double nu = r.GetDouble("Nu");
            // Only a stored true flag passes G through. Otherwise the five-argument constructor is
            // used, and G is whatever that constructor sets.
            if (r.ItemExists("explicitG") && r.GetBoolean("explicitG"))
                return new Material_Isotropic(family, name, e, nu, rho, r.GetDouble("G"));
            return new Material_Isotropic(family, name, e, nu, rho);
        }

        // ============================= CrossSection =============================

        /// <summary>
        /// Writes a <see cref="CrossSection"/> (kind e.g. <c>CrossSection_H</c>, <c>CrossSection_Box</c>, <c>CrossSection_Circle</c>, …)
        /// with its geometry params and, when it derives from <see cref="CrossSection_Beam"/>, its analytical section properties
        /// (<c>A, Iyy, Izz, J, Asy, Asz</c>) under <c>bp.</c> keys.
        /// </summary>
        public static void WriteCrossSection(GH_IWriter parent, string key, CrossSection cs)
        {
            if (cs == null) return;
            var w = parent.CreateChunk(key);
            // The kind is the exact runtime type name, and ReadCrossSection matches it literally.
            // A subclass of a listed type therefore writes its own name and misses the named cases
            // on read.
            w.SetString("kind", cs.GetType().Name);
            w.SetString("Name", cs.Name ?? string.Empty);

            // Type patterns are tested in order and the first match wins. If one section type
            // derives from another, the derived case must come first for its own fields to be
            // written.
            switch (cs)
            {
                case CrossSection_H h:
                    // Only the geometric inputs are stored; the constructor rebuilds them into a
                    // section on read, and the bp. keys below are not used for known kinds.
                    w.SetDouble("B", h.B); w.SetDouble("H", h.H); w.SetDouble("t_f", h.t_f); w.SetDouble("t_w", h.t_w); w.SetDouble("r", h.r);
                    break;
                case CrossSection_Box bx:
                    w.SetDouble("B", bx.B); w.SetDouble("H", bx.H); w.SetDouble("t", bx.t); w.SetDouble("r", bx.r);
                    break;
                case CrossSection_Circle c:
                    w.SetDouble("D", c.D); w.SetDouble("t", c.t);
                    break;
                case CrossSection_C cc:
                    w.SetDouble("H", cc.H); w.SetDouble("B", cc.B); w.SetDouble("t_w", cc.t_w); w.SetDouble("t_f", cc.t_f);
                    break;
                case CrossSection_CLipped cl:
                    w.SetDouble("H", cl.H); w.SetDouble("A_flange", cl.A_flange); w.SetDouble("B_lip", cl.B_lip); w.SetDouble("t", cl.t);
                    break;
                case CrossSection_L lz:
                    w.SetDouble("A_leg", lz.A_leg); w.SetDouble("B_leg", lz.B_leg); w.SetDouble("t", lz.t);
                    break;
                case CrossSection_T tz:
                    w.SetDouble("H", tz.H); w.SetDouble("B", tz.B); w.SetDouble("t_w", tz.t_w); w.SetDouble("t_f", tz.t_f); w.SetDouble("r", tz.r);
                    break;
                case CrossSection_Custom co:
                    // A custom section has no geometry, so its six section properties are its
                    // constructor parameters.
                    w.SetDouble("A", co.A); w.SetDouble("Iyy", co.Iyy); w.SetDouble("Izz", co.Izz);
                    w.SetDouble("J", co.J); w.SetDouble("Asy", co.Asy); w.SetDouble("Asz", co.Asz);
                    break;
                case CrossSection_Shell sh:
                    w.SetDouble("Thickness", sh.Thickness);
                    break;
                default:
                    // Other types write only kind and Name here, plus the bp. keys if they are
                    // beam sections.
                    break;
            }

            // Analytical section properties of beam sections only.
            if (cs is CrossSection_Beam bsec)
            {
                // The isBeam flag and the bp. values are what ReadCrossSection falls back to for a
                // kind it does not list; for listed kinds they are written but not read.
                w.SetBoolean("isBeam", true);
                w.SetDouble("bp.A", bsec.A);
                w.SetDouble("bp.Iyy", bsec.Iyy);
                w.SetDouble("bp.Izz", bsec.Izz);
                w.SetDouble("bp.J", bsec.J);
                w.SetDouble("bp.Asy", bsec.Asy);
                w.SetDouble("bp.Asz", bsec.Asz);
            }
        }

        /// <summary>Reads a <see cref="CrossSection"/> by its recorded kind; falls back to a custom beam section carrying the
        /// recorded analytical properties when the kind is unknown but section properties were persisted. Returns null when the chunk is absent.</summary>
        public static CrossSection? ReadCrossSection(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            // A missing kind becomes an empty string and lands in the default branch.
            string kind = r.ItemExists("kind") ? r.GetString("kind") : string.Empty;
            string? name = r.ItemExists("Name") ? r.GetString("Name") : string.Empty;
            // Local shorthand; none of the parameter reads has an existence check.
            double D(string k) => r.GetDouble(k);

            switch (kind)
            {
                // Each case passes the stored keys in the constructor's own parameter order, which
                // differs between types: CrossSection_H takes t_f before t_w, while CrossSection_C
                // and CrossSection_T take t_w before t_f.
                case "CrossSection_H": return new CrossSection_H(name, D("B"), D("H"), D("t_f"), D("t_w"), D("r"));
                case "CrossSection_Box": return new CrossSection_Box(name, D("B"), D("H"), D("t"), D("r"));
                case "CrossSection_Circle": return new CrossSection_Circle(name, D("D"), D("t"));
                case "CrossSection_C": return new CrossSection_C(name, D("H"), D("B"), D("t_w"), D("t_f"));
                case "CrossSection_CLipped": return new CrossSection_CLipped(name, D("H"), D("A_flange"), D("B_lip"), D("t"));
                case "CrossSection_L": return new CrossSection_L(name, D("A_leg"), D("B_leg"), D("t"));
                case "CrossSection_T": return new CrossSection_T(name, D("H"), D("B"), D("t_w"), D("t_f"), D("r"));
                case "CrossSection_Custom":
                    return new CrossSection_Custom(name, D("A"), D("Iyy"), D("Izz"), D("J"), D("Asy"), D("Asz"));
                // The shell section constructor takes only the thickness, so the name is assigned
                // afterwards in an initializer.
                case "CrossSection_Shell":
                    { var sh = new CrossSection_Shell(D("Thickness")) { Name = name }; return sh; }
                default:
                    // Unknown kind: restore the recorded section properties as a custom beam section.
                    if (r.ItemExists("isBeam") && r.GetBoolean("isBeam"))
                        return new CrossSection_Custom(name, D("bp.A"), D("bp.Iyy"), D("bp.Izz"), D("bp.J"), D("bp.Asy"), D("bp.Asz"));
                    // An unknown kind with no beam properties returns null, so an element read
                    // with it gets a null CrossSection.
                    return null;
            }
        }

        // ============================== Support ==============================

        private static void WriteSupportBody(GH_IWriter w, Support s)
        {
            // The body helpers write into an already-created chunk, so the untagged WriteSupport
            // and the tagged WriteSupportBase share one key layout.
            w.SetInt32("NodeId", s.NodeId);
            WriteNullablePoint3(w, "Position", s.Position);
            // Six degrees of freedom are always written. A null Types array is replaced by six
            // default (zero-valued) conditions, and a null stiffness array by six zeros.
            var types = s.Types ?? new SupportCondition[6];
            var spring = s.SpringStiffness ?? new double[6];
            for (int i = 0; i < 6; i++)
            {
                w.SetInt32("Type", i, (int)types[i]);
                // A stiffness list shorter than six is padded with 0.0; for example, three values
                // give Spring[3], Spring[4] and Spring[5] = 0.
                w.SetDouble("Spring", i, i < spring.Count ? spring[i] : 0.0);
            }
        }

        private static Support ReadSupportBody(GH_IReader r)
        {
            int nodeId = r.GetInt32("NodeId");
            Point3? pos = ReadNullablePoint3(r, "Position");
            var types = new SupportCondition[6];
            var spring = new double[6];
            for (int i = 0; i < 6; i++)
            {
                // Exactly six indexed entries are read back, and each condition is stored as its
                // enum integer and cast back.
                types[i] = (SupportCondition)r.GetInt32("Type", i);
                spring[i] = r.GetDouble("Spring", i);
            }
            // A stored position selects the point-anchored factory, otherwise the node factory is
            // used; in both cases NodeId is then set from the record.
            Support support = pos.HasValue
                ? Support.AtPoint(pos.Value, types, spring)
                : Support.AtNode(nodeId, types, spring);
            // An assembled support keeps its position beside the node id that ties it to its node.
            support.NodeId = nodeId;
            return support;
        }

        private static void WriteSurfaceSpringBody(GH_IWriter w, SurfaceSpring s)
        {
            // ElementId is always written, but the reader uses it only when no centroid was
            // stored.
            w.SetInt32("ElementId", s.ElementId);
            WriteNullablePoint3(w, "Centroid", s.Centroid);
            WriteVector3(w, "Stiffness", s.Stiffness);
            w.SetBoolean("Local", s.Local);
            w.SetBoolean("CompressionOnly", s.CompressionOnly);
        }

        private static SurfaceSpring ReadSurfaceSpringBody(GH_IReader r)
        {
            Point3? c = ReadNullablePoint3(r, "Centroid");
            Vector3 k = ReadVector3(r, "Stiffness");
            // Missing keys default to Local = true and CompressionOnly = false.
            bool local = !r.ItemExists("Local") || r.GetBoolean("Local");
            bool compOnly = r.ItemExists("CompressionOnly") && r.GetBoolean("CompressionOnly");
            // With a centroid, the centroid constructor is used and the stored ElementId is not
            // read.
            return c.HasValue
                ? new SurfaceSpring(c.Value, k, local, compOnly)
                : new SurfaceSpring(r.GetInt32("ElementId"), k, local, compOnly);
        }

        /// <summary>Writes a standard <see cref="Support"/> (node id, optional position anchor, 6 conditions/stiffness).</summary>
        public static void WriteSupport(GH_IWriter parent, string key, Support s)
        {
            if (s == null) return;
            // This chunk has no kind tag; the key chosen by the caller is what marks it as a
            // Support.
            WriteSupportBody(parent.CreateChunk(key), s);
        }

        /// <summary>Reads a standard <see cref="Support"/>; returns null when the chunk is absent.</summary>
        public static Support? ReadSupport(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            return ReadSupportBody(r);
        }

        /// <summary>Writes a <see cref="SurfaceSpring"/> (element + optional centroid + stiffness/local/compression record).</summary>
        public static void WriteSurfaceSpring(GH_IWriter parent, string key, SurfaceSpring s)
        {
            if (s == null) return;
            WriteSurfaceSpringBody(parent.CreateChunk(key), s);
        }

        /// <summary>Reads a <see cref="SurfaceSpring"/>; returns null when the chunk is absent.</summary>
        public static SurfaceSpring? ReadSurfaceSpring(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            return ReadSurfaceSpringBody(r);
        }

        /// <summary>Saves any <see cref="SupportBase"/> (standard or surface spring) with a kind tag for polymorphic restore.</summary>
        public static void WriteSupportBase(GH_IWriter parent, string key, SupportBase s)
        {
            if (s == null) return;
            var w = parent.CreateChunk(key);
            // Writes the tag plus the same body keys as the untagged writers, all in the same
            // chunk.
            w.SetString("kind", s.GetType().Name);
            // A SupportBase that is neither of these two types gets only the kind tag.
            switch (s)
            {
                case Support std: WriteSupportBody(w, std); break;
                case SurfaceSpring ss: WriteSurfaceSpringBody(w, ss); break;
            }
        }

        /// <summary>Counterpart to <see cref="WriteSupportBase"/>.</summary>
        public static SupportBase? ReadSupportBase(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            string kind = r.ItemExists("kind") ? r.GetString("kind") : "Support";
            // Only the exact tag "SurfaceSpring" selects the spring reader; any other tag, or
            // none, is read as a standard support.
            return kind == "SurfaceSpring" ? ReadSurfaceSpringBody(r) : ReadSupportBody(r);
        }

        // ============================== Joint ==============================

        /// <summary>Writes a <see cref="Joint"/> (element id, name, optional anchor points, 6 fixed flags,
        /// start/end translational and rotational stiffness arrays).</summary>
        public static void WriteJoint(GH_IWriter parent, string key, Joint j)
        {
            if (j == null) return;
            var w = parent.CreateChunk(key);
            w.SetInt32("ElementId", j.ElementId);
            // A null name is stored as empty, while a missing Name key reads back as "Custom".
            w.SetString("Name", j.Name ?? string.Empty);
            // Each joint end has its own .has flag, so either anchor can be absent independently.
            WriteNullablePoint3(w, "StartPoint", j.StartPoint);
            WriteNullablePoint3(w, "EndPoint", j.EndPoint);
            // A null array is written with count 0 and reads back as an empty array, not null.
            WriteBoolArray(w, "IsFixed", j.IsFixed);
            WriteDoubleArray(w, "StTrans", j.StartTranslationalStiffness);
            WriteDoubleArray(w, "StRot", j.StartRotationalStiffness);
            WriteDoubleArray(w, "EndTrans", j.EndTranslationalStiffness);
            WriteDoubleArray(w, "EndRot", j.EndRotationalStiffness);
        }

        /// <summary>Reads a <see cref="Joint"/> built through the array constructor then assigning anchor points and name; returns null when absent.</summary>
        public static Joint? ReadJoint(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            int elementId = r.GetInt32("ElementId");
            var isFixed = ReadBoolArray(r, "IsFixed");
            var stT = ReadDoubleArray(r, "StTrans");
            var stR = ReadDoubleArray(r, "StRot");
            var enT = ReadDoubleArray(r, "EndTrans");
            var enR = ReadDoubleArray(r, "EndRot");
            // The array constructor receives the fixed flags and the four stiffness arrays; Name
            // and the anchor points are assigned afterwards in the initializer.
            var j = new Joint(elementId, isFixed, stT, stR, enT, enR)
            {
                Name = r.ItemExists("Name") ? r.GetString("Name") : "Custom",
                StartPoint = ReadNullablePoint3(r, "StartPoint"),
                EndPoint = ReadNullablePoint3(r, "EndPoint"),
            };
            return j;
        }

        /// <summary>Writes a <see cref="TimeFunction"/> (time stations + values). Null function: no-op.</summary>
        public static void WriteTimeFunction(GH_IWriter parent, string key, TimeFunction? f)
        {
            if (f == null) return;
            var w = parent.CreateChunk(key);
            // Times and Values are stored as two separate counted arrays, and their lengths are
            // not compared here.
            WriteDoubleArray(w, "Times", f.Times);
            WriteDoubleArray(w, "Values", f.Values);
        }

        /// <summary>Reads a <see cref="TimeFunction"/> via <c>TimeFunction.FromTimes</c> as a non-dimensional,
        /// unnormalized function. Returns null when absent.</summary>
        public static TimeFunction? ReadTimeFunction(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            double[] times = ReadDoubleArray(r, "Times");
            double[] vals = ReadDoubleArray(r, "Values");
            // Only the two arrays come from the record; the unit, normalization and the 1.0 and
            // 0.0 arguments are fixed here. Any other setting of the written function is therefore
            // not restored.
            return TimeFunction.FromTimes(times, vals,
                TimeFunctionUnit.NonDimensional, 1.0, TimeFunctionNormalization.None, 0.0);
        }

        /// <summary>
        /// Writes a <see cref="Load"/> with class identification, load case and class-specific fields.
        /// Handles every reused Load type:
        /// <list type="bullet">
        /// <item><description><c>PointLoad</c> / <c>PointDisplacement</c> / <c>NodalMass</c> (node id, optional position anchor, vectors)</description></item>
        /// <item><description><c>ElementLoad</c> (element id, optional segment endpoints, local+global members, local flag, offsets)</description></item>
        /// <item><description><c>GravityLoad</c> (factor)</description></item>
        /// <item><description><c>FloorLoad</c> (corners, pressure, mode, direction, local, expanded)</description></item>
        /// <item><description><c>BodyForce</c> (factor, node list, mass-source flags)</description></item>
        /// <item><description><c>LoadToMass</c> (entries, per-axis flags, source flags, gravity)</description></item>
        /// <item><description><c>LoadCombination</c> (case names)</description></item>
        /// <item><description><c>GroundMotion</c> / <c>TimeHistoryPointLoad</c> / <c>TimeHistoryLoad</c> (direction/source, point anchor, time function, scale)</description></item>
        /// <item><description><c>Damping</c> (<see cref="DampingType"/>, Rayleigh α/β, stiffness-proportional frequency/ratio, modal ratios)</description></item>
        /// </list>
        /// </summary>
        public static void WriteLoad(GH_IWriter parent, string key, Load load)
        {
            if (load == null) return;
            var w = parent.CreateChunk(key);
            // The type name drives the switch in ReadLoad. A kind not listed there reads as null
            // and is dropped from a model's load list.
            w.SetString("kind", load.GetType().Name);
            // A null load case is stored as an empty string; the "DL" default on read applies only
            // when the key is missing.
            w.SetString("LoadCase", load.LoadCase ?? string.Empty);

            // Each case writes the keys its Build method or constructor in ReadLoad reads back, so
            // adding a field means changing both sides.
            switch (load)
            {
                case PointLoad pl:
                    w.SetInt32("NodeId", pl.NodeId);
                    // Node-based loads keep both the node id and an optional position anchor.
                    WriteNullablePoint3(w, "Position", pl.Position);
                    WriteVector3(w, "Force", pl.Force);
                    WriteVector3(w, "Moment", pl.Moment);
                    break;
                case PointDisplacement pd:
                    w.SetInt32("NodeId", pd.NodeId);
                    WriteNullablePoint3(w, "Position", pd.Position);
                    WriteVector3(w, "Displacement", pd.Displacement);
                    WriteVector3(w, "Rotation", pd.Rotation);
                    break;
                case NodalMass nm:
                    w.SetInt32("NodeId", nm.NodeId);
                    WriteNullablePoint3(w, "Position", nm.Position);
                    WriteVector3(w, "Mass", nm.Mass);
                    WriteVector3(w, "Inertia", nm.Inertia);
                    break;
                case ElementLoad el:
                    w.SetInt32("ElementId", el.ElementId);
                    WriteNullablePoint3(w, "StartPoint", el.StartPoint);
                    WriteNullablePoint3(w, "EndPoint", el.EndPoint);
                    WriteVector3(w, "QLocalStart", el.QLocalStart);
                    WriteVector3(w, "QLocalEnd", el.QLocalEnd);
                    WriteVector3(w, "MLocalStart", el.MLocalStart);
                    WriteVector3(w, "MLocalEnd", el.MLocalEnd);
                    WriteVector3(w, "QGlobalStart", el.QGlobalStart);
                    WriteVector3(w, "QGlobalEnd", el.QGlobalEnd);
                    WriteVector3(w, "MGlobalStart", el.MGlobalStart);
                    WriteVector3(w, "MGlobalEnd", el.MGlobalEnd);
                    w.SetBoolean("Local", el.Local);
                    w.SetDouble("OffsetStart", el.OffsetStart);
                    w.SetDouble("OffsetEnd", el.OffsetEnd);
                    break;
                case GravityLoad gl:
                    WriteVector3(w, "Factor", gl.Factor);
                    break;
                case FloorLoad fl:
                    WritePoint3List(w, "Corners", fl.Corners);
                    w.SetDouble("Pressure", fl.Pressure);
                    w.SetInt32("Mode", (int)fl.Mode);
                    WriteVector3(w, "Direction", fl.Direction);
                    w.SetBoolean("IsLocal", fl.IsLocal);
                    w.SetBoolean("IsExpanded", fl.IsExpanded);
                    break;
                case BodyForce bf:
                    WriteVector3(w, "Factor", bf.Factor);
                    WriteIntList(w, "NodeList", bf.NodeList);
                    w.SetBoolean("UseNMass", bf.UseNMass);
                    w.SetBoolean("UseLMass", bf.UseLMass);
                    w.SetBoolean("UseSMass", bf.UseSMass);
                    w.SetBoolean("UseGMass", bf.UseGMass);
                    break;
                case LoadToMass lm:
                {
                    // Entries are stored as two parallel indexed series, Entry.name and
                    // Entry.factor, that share one Entries_n count; entry i is (name[i],
                    // factor[i]).
                    int entriesCount = lm.Entries?.Count ?? 0;
                    w.SetInt32("Entries_n", entriesCount);
                    for (int i = 0; i < entriesCount; i++)
                    {
                        w.SetString("Entry.name", i, lm.Entries![i].LoadCaseName ?? string.Empty);
                        w.SetDouble("Entry.factor", i, lm.Entries[i].Factor);
                    }
                    // Per-axis flags, the four source flags and the gravity value are stored as
                    // flat keys.
                    w.SetBoolean("ApplyX", lm.ApplyX);
                    w.SetBoolean("ApplyY", lm.ApplyY);
                    w.SetBoolean("ApplyZ", lm.ApplyZ);
                    w.SetBoolean("bNodal", lm.bNodal);
                    w.SetBoolean("bBeam", lm.bBeam);
                    w.SetBoolean("bFloor", lm.bFloor);
                    w.SetBoolean("bPres", lm.bPres);
                    w.SetDouble("Gravity", lm.Gravity);
                    break;
                }
                case LoadCombination lc:
                    WriteStringList(w, "CaseNames", lc.CaseNames);
                    break;
                case GroundMotion gm:
                    // Enum values are stored as integers and cast back on read.
                    w.SetInt32("Direction", (int)gm.Direction);
                    w.SetDouble("Scale", gm.Scale);
                    WriteTimeFunction(w, "Function", gm.Function);
                    break;
                case TimeHistoryPointLoad thp:
                    w.SetInt32("NodeId", thp.NodeId);
                    WriteNullablePoint3(w, "Position", thp.Position);
                    WriteVector3(w, "Force", thp.Force);
                    WriteVector3(w, "Moment", thp.Moment);
                    WriteTimeFunction(w, "Function", thp.Function);
                    break;
                case TimeHistoryLoad th:
                    // The whole-case time history refers to its source load case by name.
                    w.SetString("SourceCase", th.SourceCase);
                    w.SetDouble("Scale", th.Scale);
                    WriteTimeFunction(w, "Function", th.Function);
                    break;
                case Damping damp:
                    // All damping fields are written regardless of type; BuildDamping reads only
                    // those its recorded type needs.
                    w.SetInt32("Type", (int)damp.Type);
                    w.SetDouble("Alpha", damp.Alpha);
                    w.SetDouble("Beta", damp.Beta);
                    w.SetDouble("Frequency1", damp.Frequency1);
                    w.SetDouble("Ratio1", damp.Ratio1);
                    WriteDoubleArray(w, "ModalRatios", damp.ModalDampingRatios);
                    break;
                default:
                    // Unknown concrete type: leave with class header only.
                    break;
            }
        }

        /// <summary>Reads a <see cref="Load"/> by its recorded kind, restoring its load case (default <c>DL</c>);
        /// returns null when the kind is unrecognized or the chunk is absent.</summary>
        public static Load? ReadLoad(GH_IReader parent, string key)
        {
            var r = parent.FindChunk(key);
            if (r == null) return null;
            // A missing kind becomes an empty string and falls through to null.
            string kind = r.ItemExists("kind") ? r.GetString("kind") : string.Empty;
            string? loadCase = r.ItemExists("LoadCase") ? r.GetString("LoadCase") : "DL";

            // Matching is by exact name: each listed kind is rebuilt by its own builder or
            // constructor, and any other string gives null.
            Load? result = kind switch
            {
                "PointLoad" => BuildPointLoad(r),
                "PointDisplacement" => BuildPointDisplacement(r),
                "NodalMass" => BuildNodalMass(r),
                "ElementLoad" => BuildElementLoad(r),
                "GravityLoad" => new GravityLoad(ReadVector3(r, "Factor")),
                "FloorLoad" => BuildFloorLoad(r),
                "BodyForce" => BuildBodyForce(r),
                "LoadToMass" => BuildLoadToMass(r),
                "LoadCombination" => new LoadCombination(ReadStringList(r, "CaseNames")),
                "GroundMotion" => BuildGroundMotion(r),
                "TimeHistoryPointLoad" => BuildTimeHistoryPointLoad(r),
                "TimeHistoryLoad" => BuildTimeHistoryLoad(r),
                "Damping" => BuildDamping(r),
                _ => null,
            };

            // The load case is set after construction, replacing whatever the constructor
            // assigned.
            if (result != null) result.LoadCase = loadCase;
            return result;
        }

        private static PointLoad BuildPointLoad(GH_IReader r)
        {
            var pos = ReadNullablePoint3(r, "Position");
            var f = ReadVector3(r, "Force");
            var m = ReadVector3(r, "Moment");
            // With a position, the point constructor builds the load and NodeId is then set from
            // the record; without one, the node constructor is used.
            return pos.HasValue ? new PointLoad(pos.Value, f, m) { NodeId = r.GetInt32("NodeId") } : new PointLoad(r.GetInt32("NodeId"), f, m);
        }

        private static PointDisplacement BuildPointDisplacement(GH_IReader r)
        {
            var pos = ReadNullablePoint3(r, "Position");
            var d = ReadVector3(r, "Displacement");
            var rot = ReadVector3(r, "Rotation");
            // Follows the same position-or-node rule as BuildPointLoad.
            return pos.HasValue ? new PointDisplacement(pos.Value, d, rot) { NodeId = r.GetInt32("NodeId") } : new PointDisplacement(r.GetInt32("NodeId"), d, rot);
        }

        private static NodalMass BuildNodalMass(GH_IReader r)
        {
            var pos = ReadNullablePoint3(r, "Position");
            var m = ReadVector3(r, "Mass");
            var i = ReadVector3(r, "Inertia");
            // Follows the same position-or-node rule as BuildPointLoad.
            return pos.HasValue ? new NodalMass(pos.Value, m, i) { NodeId = r.GetInt32("NodeId") } : new NodalMass(r.GetInt32("NodeId"), m, i);
        }

        private static ElementLoad BuildElementLoad(GH_IReader r)
        {
            // Built with the parameterless constructor and every field assigned; none of these
            // keys has an existence check.
            var el = new ElementLoad
            {
                ElementId = r.GetInt32("ElementId"),
                StartPoint = ReadNullablePoint3(r, "StartPoint"),
                EndPoint = ReadNullablePoint3(r, "EndPoint"),
                QLocalStart = ReadVector3(r, "QLocalStart"),
                QLocalEnd = ReadVector3(r, "QLocalEnd"),
                MLocalStart = ReadVector3(r, "MLocalStart"),
                MLocalEnd = ReadVector3(r, "MLocalEnd"),
                QGlobalStart = ReadVector3(r, "QGlobalStart"),
                QGlobalEnd = ReadVector3(r, "QGlobalEnd"),
                MGlobalStart = ReadVector3(r, "MGlobalStart"),
                MGlobalEnd = ReadVector3(r, "MGlobalEnd"),
                Local = r.GetBoolean("Local"),
                OffsetStart = r.GetDouble("OffsetStart"),
                OffsetEnd = r.GetDouble("OffsetEnd"),
            };
            return el;
        }

        /// <summary>
        /// Only IsExpanded has a default, false when the key is missing; the other keys are read
        /// unconditionally.
        /// </summary>
        private static FloorLoad BuildFloorLoad(GH_IReader r) => new()
        {
            Corners = ReadPoint3List(r, "Corners"),
            Pressure = r.GetDouble("Pressure"),
            Mode = (FloorLoadMode)r.GetInt32("Mode"),
            Direction = ReadVector3(r, "Direction"),
            IsLocal = r.GetBoolean("IsLocal"),
            IsExpanded = r.ItemExists("IsExpanded") && r.GetBoolean("IsExpanded"),
        };

        private static BodyForce BuildBodyForce(GH_IReader r) => new()
        {
            Factor = ReadVector3(r, "Factor"),
            NodeList = ReadIntList(r, "NodeList"),
            UseNMass = r.GetBoolean("UseNMass"),
            UseLMass = r.GetBoolean("UseLMass"),
            UseSMass = r.GetBoolean("UseSMass"),
            UseGMass = r.GetBoolean("UseGMass"),
        };

        /// <summary>Counterpart of <see cref="WriteLoad"/> for the <c>LoadToMass</c> kind.</summary>
        private static LoadToMass BuildLoadToMass(GH_IReader r)
        {
            // Entries always gets a list, which is empty when no Entries_n key exists.
            var lm = new LoadToMass();
            var entries = new List<LoadToMassEntry>();
            if (r.ItemExists("Entries_n"))
            {
                int n = r.GetInt32("Entries_n");
                for (int i = 0; i < n; i++)
                    entries.Add(new LoadToMassEntry(r.GetString("Entry.name", i), r.GetDouble("Entry.factor", i)));
            }
            lm.Entries = entries;
            lm.ApplyX = r.GetBoolean("ApplyX");
            lm.ApplyY = r.GetBoolean("ApplyY");
            lm.ApplyZ = r.GetBoolean("ApplyZ");
            lm.bNodal = r.GetBoolean("bNodal");
            lm.bBeam = r.GetBoolean("bBeam");
            lm.bFloor = r.GetBoolean("bFloor");
            lm.bPres = r.GetBoolean("bPres");
            lm.Gravity = r.GetDouble("Gravity");
            return lm;
        }

        /// <summary>Counterpart of <see cref="WriteLoad"/> for the <c>GroundMotion</c> kind.</summary>
        private static GroundMotion BuildGroundMotion(GH_IReader r)
            => new((GroundMotionDirection)r.GetInt32("Direction"), ReadTimeFunction(r, "Function"), r.GetDouble("Scale"));

        /// <summary>Counterpart of <see cref="WriteLoad"/> for the <c>TimeHistoryPointLoad</c> kind.</summary>
        private static TimeHistoryPointLoad BuildTimeHistoryPointLoad(GH_IReader r)
        {
            var pos = ReadNullablePoint3(r, "Position");
            var f = ReadVector3(r, "Force");
            var m = ReadVector3(r, "Moment");
            var fn = ReadTimeFunction(r, "Function");
            return pos.HasValue
                ? new TimeHistoryPointLoad(pos.Value, f, m, fn) { NodeId = r.GetInt32("NodeId") }
                : new TimeHistoryPointLoad(r.GetInt32("NodeId"), f, m, fn);
        }

        /// <summary>Counterpart of <see cref="WriteLoad"/> for the whole-case <c>TimeHistoryLoad</c> kind.</summary>
        private static TimeHistoryLoad BuildTimeHistoryLoad(GH_IReader r)
            => new(r.GetString("SourceCase"), ReadTimeFunction(r, "Function"), r.GetDouble("Scale"));

        /// <summary>Counterpart of <see cref="WriteLoad"/> for the <c>Damping</c> kind, rebuilding the factory that matches the recorded <see cref="DampingType"/>.</summary>
        private static Damping BuildDamping(GH_IReader r)
        {
            // The integer is cast without a range check, so any value other than
            // StiffnessProportional or Modal goes to Rayleigh.
            var type = (DampingType)r.GetInt32("Type");
            switch (type)
            {
                case DampingType.StiffnessProportional:
                    // Rebuilt from Frequency1 and Ratio1 only; the stored Alpha, Beta and modal
                    // ratios are ignored.
                    return Damping.StiffnessProportional(r.GetDouble("Frequency1"), r.GetDouble("Ratio1"));
                case DampingType.Modal:
                    // Uses the stored ratio array, which is empty if no ModalRatios_n key exists.
                    return Damping.Modal(ReadDoubleArray(r, "ModalRatios"));
                case DampingType.Rayleigh:
                default:
                    // Handles the Rayleigh case and the fallback for any other recorded value,
                    // rebuilding from Alpha and Beta.
                    return Damping.Rayleigh(r.GetDouble("Alpha"), r.GetDouble("Beta"));
            }
        }
    }
}
