/*
 * Reads an MGT command file (the text format of the Midas Gen/iGen command shell) into a Model in
 * N and mm. The file is first cut into commands (see MgtFormat); the commands are then read in
 * file order, and the model is built once all are read, because a file may list elements before
 * the materials and sections they use. *UNIT sets the factors that turn every later value into N
 * and mm (masses into kg, LoadToMass's gravity into m/s²).
 *
 * Read: *NODE; *MATERIAL with user data (isotropic: type 2, orthotropic: type 3) - STEEL and CONC
 * become the families "Steel" and "Concrete", USER "Isotropic" or "Orthotropic" - and the density
 * from the mass density, or the weight density when that is 0; *SECTION with DBUSER shapes H, T,
 * B, SB, P, SR, C, L (each to its CrossSection type) and VALUE (a custom section from the AREA,
 * ASy, ASz, Ixx, Iyy, Izz line); *THICKNESS of type VALUE; *ELEMENT of types BEAM, TRUSS, TENSTR,
 * COMPTR and PLATE; *CONSTRAINT and linear *SPRING lines, merged into one Support per node (a fixed
 * DOF wins over a spring); *FRAME-RLS as Joints (flag 1 = released, values taken as spring
 * stiffnesses when bVALUE is YES); the loads of each *USE-STLD case: *SELFWEIGHT, *NBODYFORCE,
 * *CONLOAD, *BEAMLOAD (uniform and trapezoidal forces and moments in local or global directions;
 * consecutive lines on one element and span join into one ElementLoad), *SPDISP; *NODALMASS,
 * *LOADTOMASS and *LOADCOMB. A combination is named after its cases in FEMur, so references to
 * it by its MGT name follow the new name, and its factors count as 1. What cannot be read -
 * unknown commands, other element types or shapes, database materials and sections, lines with
 * bad fields - is skipped and named in Warnings.
 */
using System.Text;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Nodes;
using FEMur.Supports;
using static FEMur.Export.MgtFormat;

namespace FEMur.Export
{
    /// <summary>
    /// Reads an MGT text file into a <see cref="Model"/>.
    /// </summary>
    public sealed class MgtImporter
    {
        /// <summary>Commands that carry nothing for the model and are passed over without a warning.</summary>
        private static readonly HashSet<string> Silent = new HashSet<string> { "*VERSION", "*ENDDATA", "*STLDCASE" };

        /// <summary>
        /// Cleared at the start of each import, so Warnings lists only the last file; readers add
        /// to it directly, and Read adds one entry for each data line whose reader throws.
        /// </summary>
        private readonly List<string> _warnings = new List<string>();

        /// <summary>
        /// Newtons per force unit and millimetres per length unit of the latest *UNIT. Both are 1
        /// until a *UNIT line is read, so values before it are taken as N and mm. A later *UNIT
        /// affects only the commands after it.
        /// </summary>
        private double _force;
        private double _length;
        /// <summary>
        /// Load case given to every load created through InCase. *USE-STLD changes it, and loads
        /// before any *USE-STLD fall into "DL".
        /// </summary>
        private string _case;
        /// <summary>
        /// Nodes in file order for the model; _nodesById serves the duplicate check and the element
        /// positions in Build.
        /// </summary>
        private List<Node> _nodes;
        private Dictionary<int, Node> _nodesById;
        /// <summary>
        /// Properties keyed by their MGT id. A second definition with the same id replaces the
        /// first, and elements refer to these ids only when Build runs.
        /// </summary>
        private Dictionary<int, Material> _materials;
        private Dictionary<int, CrossSection_Beam> _sections;
        private Dictionary<int, CrossSection_Shell> _thicknesses;
        /// <summary>
        /// Elements are kept as records and built after the whole file is read, so they may come
        /// before their nodes, materials and sections.
        /// </summary>
        private List<ElementRecord> _elementRecords;
        /// <summary>
        /// Nodes in the order their first *CONSTRAINT or *SPRING line names them; Build adds the
        /// supports in this order.
        /// </summary>
        private List<int> _supportNodes;
        /// <summary>
        /// Per node, six fixed flags and six spring stiffnesses (Dx..Rz). SupportOf creates both
        /// arrays, and the readers change them in place.
        /// </summary>
        private Dictionary<int, (bool[] Fixed, double[] Spring)> _supports;
        private List<Joint> _joints;
        private List<Load> _loads;
        /// <summary>
        /// Beam loads with their relative start and end positions (0 to 1). Build turns these into
        /// offsets once element lengths are known.
        /// </summary>
        private List<(ElementLoad Load, double Start, double End)> _spans;
        private List<CombinationRecord> _combinations;

        /// <summary>What the last import skipped.</summary>
        public IReadOnlyList<string> Warnings => _warnings;

        /// <summary>Reads the MGT file at <paramref name="filePath"/> into a new model.</summary>
        public Model ImportFromFile(string filePath)
        {
            // Every field is reset here so one importer can read several files without state from
            // an earlier file leaking in.
            _warnings.Clear();
            _force = 1.0;
            _length = 1.0;
            _case = "DL";
            _nodes = new List<Node>();
            _nodesById = new Dictionary<int, Node>();
            _materials = new Dictionary<int, Material>();
            _sections = new Dictionary<int, CrossSection_Beam>();
            _thicknesses = new Dictionary<int, CrossSection_Shell>();
            _elementRecords = new List<ElementRecord>();
            _supportNodes = new List<int>();
            _supports = new Dictionary<int, (bool[], double[])>();
            _joints = new List<Joint>();
            _loads = new List<Load>();
            _spans = new List<(ElementLoad, double, double)>();
            _combinations = new List<CombinationRecord>();

            // The whole file is cut into commands first, then each command is read in file order,
            // so *UNIT and *USE-STLD affect only the commands after them.
            foreach (Command command in Parse(File.ReadAllLines(filePath, Encoding.UTF8)))
            {
                Read(command);
            }

            // Elements, supports, spans and combinations are resolved only now, after every
            // command has been read.
            return Build();
        }

        // ------------------------------------------------------------------ commands

        /// <summary>One command: its name, the argument after its comma, and its data rows.</summary>
        private sealed class Command
        {
            /// <summary>
            /// Name is upper-cased and stripped of its argument; for "*USE-STLD, DL" it is
            /// "*USE-STLD" and Argument is "DL".
            /// </summary>
            public string Name;
            public string Argument;
            /// <summary>
            /// 1-based line of the command, used only in warnings.
            /// </summary>
            public int Line;
            /// <summary>
            /// Each data row keeps its own 1-based line so a skipped row can be named in a warning.
            /// </summary>
            public readonly List<(int Line, string[] Fields)> Rows = new List<(int, string[])>();
        }

        /// <summary>Cuts the file into commands, dropping comments and blank lines.</summary>
        private static List<Command> Parse(string[] lines)
        {
            // Commands are collected in file order; a command with no data lines still appears
            // with an empty Rows list.
            var commands = new List<Command>();
            // Stays null until the first "*" line, so data lines before any command are dropped
            // without a warning.
            Command current = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // Everything from the first ';' is removed before the line is examined, which is
                // why MgtFormat.Name replaces ';' in written names.
                int comment = line.IndexOf(';');
                if (comment >= 0) line = line.Substring(0, comment);
                line = line.Trim();
                if (line.Length == 0) continue;
                // A "*" in the first column after trimming starts a new command; every other line
                // is data for the current one.
                if (line[0] == '*')
                {
                    // Only the first comma separates name from argument; the rest of the line,
                    // including further commas, stays in Argument.
                    int comma = line.IndexOf(',');
                    current = new Command
                    {
                        Name = (comma < 0 ? line : line.Substring(0, comma)).Trim().ToUpperInvariant(),
                        Argument = comma < 0 ? string.Empty : line.Substring(comma + 1).Trim(),
                        Line = i + 1,
                    };
                    commands.Add(current);
                }
                else
                {
                    // Fields are split on every comma and trimmed, so an empty field between two
                    // commas becomes an empty string, which later parses as 0.
                    current?.Rows.Add((i + 1, line.Split(',').Select(f => f.Trim()).ToArray()));
                }
            }

            return commands;
        }

        private void Read(Command command)
        {
            // Picks the reader that handles each data row of this command. Unlisted names get
            // null, including *USE-STLD, which is handled just below.
            Action<string[]> row = command.Name switch
            {
                "*UNIT" => ReadUnit,
                "*NODE" => ReadNode,
                "*MATERIAL" => ReadMaterial,
                "*SECTION" => ReadSection,
                "*THICKNESS" => ReadThickness,
                "*ELEMENT" => ReadElement,
                "*CONSTRAINT" => ReadConstraint,
                "*SPRING" => ReadSpring,
                "*FRAME-RLS" => ReadRelease,
                "*SELFWEIGHT" => ReadSelfWeight,
                "*NBODYFORCE" => ReadBodyForce,
                "*CONLOAD" => ReadNodalLoad,
                "*BEAMLOAD" => ReadBeamLoad,
                "*SPDISP" => ReadSpecifiedDisplacement,
                "*NODALMASS" => ReadNodalMass,
                "*LOADTOMASS" => ReadLoadToMass,
                "*LOADCOMB" => ReadCombination,
                _ => null,
            };

            // *USE-STLD has no rows to read; it only switches the case given to all later loads
            // until the next *USE-STLD.
            if (command.Name == "*USE-STLD")
            {
                _case = command.Argument;
                return;
            }

            // Unknown commands are skipped as a whole, and the warning counts their data lines.
            // Names in Silent are skipped without a warning.
            if (row == null)
            {
                if (!Silent.Contains(command.Name))
                {
                    _warnings.Add($"{command.Name} (line {command.Line}) is not read; its {command.Rows.Count} data line(s) were skipped.");
                }

                return;
            }

            // Continuation lines belong to the line before them in the same command.
            _pendingSection = null;
            // Clearing this state means a continuation line never joins a first line from another
            // command, and beam loads in separate *BEAMLOAD commands are never merged.
            _pendingRelease = null;
            _lastBeamLoad = default;
            _loadToMass = null;
            foreach ((int line, string[] fields) in command.Rows)
            {
                // Only FormatException and ArgumentException are caught, so one bad row is skipped
                // and the rest of the command is still read. Any other exception ends the import.
                try
                {
                    row(fields);
                }
                catch (Exception ex) when (ex is FormatException or ArgumentException)
                {
                    // The exception messages end with a full stop, so the warning reads as two
                    // sentences.
                    _warnings.Add($"{command.Name}, line {line}: {ex.Message} The line was skipped.");
                }
            }
        }

        /// <summary>Field <paramref name="i"/>, or empty when the line is shorter.</summary>
        private static string F(string[] fields, int i) => i < fields.Length ? fields[i] : string.Empty;

        /// <summary>
        /// Because F returns an empty string for a missing field and ParseNum reads that as 0,
        /// trailing fields may be left off and count as 0.
        /// </summary>
        private static double N(string[] fields, int i) => ParseNum(F(fields, i));

        /// <summary>
        /// Reads three consecutive fields as X, Y, Z. With scale = _force, "1, 2, 3" under *UNIT KN
        /// becomes (1000, 2000, 3000) N.
        /// </summary>
        private Vector3 Vec(string[] fields, int first, double scale)
            => new Vector3(N(fields, first) * scale, N(fields, first + 1) * scale, N(fields, first + 2) * scale);

        // ------------------------------------------------------------------ geometry and properties

        private void ReadUnit(string[] f)
        {
            // Field 0 is the force unit and field 1 the length unit, for example "KN, M", which
            // gives 1000 and 1000.
            double force = ForceFactor(F(f, 0));
            double length = LengthFactor(F(f, 1));
            if (double.IsNaN(force) || double.IsNaN(length))
            {
                _warnings.Add($"*UNIT {F(f, 0)}, {F(f, 1)} is not known; values are read as N and mm.");
                // Only the unknown unit falls back to 1, while a known one is kept; "KN, XX" gives
                // force 1000 and length 1.
                force = double.IsNaN(force) ? 1.0 : force;
                length = double.IsNaN(length) ? 1.0 : length;
            }

            _force = force;
            _length = length;
        }

        private void ReadNode(string[] f)
        {
            // A repeated id throws, so Read skips that line with a warning and the first
            // definition stays.
            int id = ParseInt(F(f, 0));
            if (_nodesById.ContainsKey(id)) throw new ArgumentException($"Node {id} is defined twice.");
            // Coordinates are converted to mm; under length unit M, "5, 1.5, 0, 3" gives node 5 at
            // (1500, 0, 3000).
            var node = new Node(id, new Point3(N(f, 1) * _length, N(f, 2) * _length, N(f, 3) * _length));
            _nodesById[id] = node;
            _nodes.Add(node);
        }

        private void ReadMaterial(string[] f)
        {
            // Field 1 is the MGT type, field 2 the name and field 9 the data kind (2 or 3); the
            // values come after it.
            int id = ParseInt(F(f, 0));
            string type = F(f, 1).ToUpperInvariant();
            string name = F(f, 2);
            string data = F(f, 9);
            // Moduli are in F/L²; under KN and M the factor is 1000 / 1000² = 0.001, so 200e6
            // kN/m² becomes 200000 N/mm².
            double modulus = _force / (_length * _length);
            // Only STEEL and CONC have their own family; any other type is named by its data kind.
            string family = type switch
            {
                "STEEL" => "Steel",
                "CONC" => "Concrete",
                _ => data == "3" ? "Orthotropic" : "Isotropic",
            };

            switch (data)
            {
                case "2":
                    // Field 10 is E, field 11 Poisson's ratio, field 13 the weight density and
                    // field 14 the mass density.
                    _materials[id] = new Material_Isotropic(family, name, N(f, 10) * modulus, N(f, 11), Density(N(f, 13), N(f, 14)));
                    break;
                // Field 13 to 15 are not passed on. Shear moduli and Poisson's ratios are handed
                // to the constructor in xy, yz, xz order, while the file lists them as xy, xz, yz.
                case "3":
                    // Ex, Ey, Ez, Tx, Ty, Tz, Sxy, Sxz, Syz, Pxy, Pxz, Pyz, DEN, MASS
                    _materials[id] = new Material_Orthotropic(family, name, Density(N(f, 22), N(f, 23)),
                        N(f, 10) * modulus, N(f, 11) * modulus, N(f, 12) * modulus,
                        N(f, 16) * modulus, N(f, 18) * modulus, N(f, 17) * modulus,
                        N(f, 19), N(f, 21), N(f, 20));
                    break;
                // A material of another data kind only adds a warning, and the line is not
                // reported as skipped. Elements that use it are dropped in Build.
                default:
                    _warnings.Add($"Material {id} ({name}) is not given by user data (type 2 or 3); it was not read.");
                    break;
            }
        }

        /// <summary>Density in kg/mm³ from the mass density, or from the weight density when the mass density is 0.</summary>
        private double Density(double weight, double mass)
        {
            // A mass density is in F·s²/L⁴, so multiplying by _force / L⁴ gives N·s²/mm⁴. A weight
            // density is in F/L³ and is divided by gravity instead.
            double length4 = Math.Pow(_length, 4);
            // N·s²/mm⁴ is t/mm³; self-weight uses g = 9810 mm/s².
            double tonnes = mass != 0.0
                ? mass * _force / length4
                : weight * _force / (_length * _length * _length) / GravityLoad.GRAVITY_ACCELERATION;
            // Tonnes per mm³ times 1000 is kg per mm³. For example, 7.85 t/m³ entered under KN and
            // M gives 7.85·1000/1000⁴ = 7.85e-9 t/mm³, or 7.85e-6 kg/mm³.
            return tonnes * 1000.0;
        }

        /// <summary>
        /// Id and name from a VALUE section's first line, waiting for the property line after it.
        /// It is null when no such line is pending.
        /// </summary>
        private (int Id, string Name)? _pendingSection;

        private void ReadSection(string[] f)
        {
            // A section's first line has a type word in field 1, so a number there marks a
            // continuation line. A continuation line with nothing pending is ignored.
            if (TryNum(F(f, 1), out _))
            {
                // A continuation line: the properties of a VALUE section follow its first line.
                if (_pendingSection is { } value)
                {
                    double l2 = _length * _length, l4 = l2 * l2;
                    // Fields 0 to 2 are areas and scale with L²; fields 3 to 5 are second moments
                    // and scale with L⁴. They are passed in the order AREA, Iyy, Izz, Ixx, ASy,
                    // ASz.
                    _sections[value.Id] = new CrossSection_Custom(value.Name, N(f, 0) * l2, N(f, 4) * l4, N(f, 5) * l4, N(f, 3) * l4,
                        N(f, 1) * l2, N(f, 2) * l2);
                    // Only the first continuation line of a VALUE section is used; any further
                    // ones are ignored.
                    _pendingSection = null;
                }

                return;
            }

            // A new first line ends any pending VALUE section, so a VALUE line without its
            // property line leaves no section.
            _pendingSection = null;
            int id = ParseInt(F(f, 0));
            string type = F(f, 1).ToUpperInvariant();
            string name = F(f, 2);
            if (type == "VALUE")
            {
                _pendingSection = (id, name);
                return;
            }

            // Field 12 holds the shape code and field 13 must be "2" (user dimensions); the
            // dimensions follow in fields 14 to 23.
            string shape = F(f, 12).ToUpperInvariant();
            if (type != "DBUSER" || F(f, 13) != "2")
            {
                _warnings.Add($"Section {id} ({name}): only user dimensions (DBUSER, 2) and VALUE sections are read; it was not read.");
                return;
            }

            // All ten dimension fields are converted to mm, whether or not the shape uses them;
            // missing fields are 0.
            double[] d = Enumerable.Range(14, 10).Select(i => N(f, i) * _length).ToArray();
            // Each shape receives only some of the ten dimensions, in the order shown. SB and SR
            // are the B and P constructors with the wall thickness set to 0.
            CrossSection_Beam section = shape switch
            {
                "H" => new CrossSection_H(name, d[1], d[0], d[3], d[2], d[6]),
                "T" => new CrossSection_T(name, d[0], d[1], d[2], d[3], 0.0),
                "B" => new CrossSection_Box(name, d[1], d[0], d[2], 0.0),
                "SB" => new CrossSection_Box(name, d[1], d[0], 0.0, 0.0),
                "P" => new CrossSection_Circle(name, d[0], d[1]),
                "SR" => new CrossSection_Circle(name, d[0], 0.0),
                "C" => new CrossSection_C(name, d[0], d[1], d[2], d[3]),
                "L" => new CrossSection_L(name, d[0], d[1], d[2]),
                _ => null,
            };

            if (section == null)
            {
                _warnings.Add($"Section {id} ({name}): the shape {shape} is not read.");
                return;
            }

            // The second flange or wall values (d[4], d[5] for H and C; d[3], d[5] for B; d[3] for
            // L) are compared with the first ones passed above. A difference only adds a warning.
            bool unequal = shape switch
            {
                "H" or "C" => d[4] != d[1] || d[5] != d[3],
                "B" => d[3] != d[2] || d[5] != d[2],
                "L" => d[3] != d[2],
                _ => false,
            };
            if (unequal)
            {
                _warnings.Add($"Section {id} ({name}): the {shape} shape has unequal flanges or walls; it is read with the first ones.");
            }

            // Only sections whose shape was built get stored, so an element that uses any other id
            // is dropped in Build.
            _sections[id] = section;
        }

        private void ReadThickness(string[] f)
        {
            // Only VALUE thicknesses are kept; any other type adds a warning without throwing.
            int id = ParseInt(F(f, 0));
            if (F(f, 1).ToUpperInvariant() != "VALUE")
            {
                _warnings.Add($"Thickness {id}: only VALUE thicknesses are read; it was not read.");
                return;
            }

            // Some files put a SUBTYPE before bSAME.
            int same = TryYesNo(F(f, 2), out _) ? 2 : 3;
            // If the bSAME field is not YES or NO, sameThickness stays false, and the out-of-plane
            // value is still compared.
            TryYesNo(F(f, same), out bool sameThickness);
            double inPlane = N(f, same + 1);
            // The in-plane thickness is at the field after bSAME and the out-of-plane one at the
            // field after that. A difference matters only when bSAME is NO.
            if (!sameThickness && N(f, same + 2) != inPlane)
            {
                _warnings.Add($"Thickness {id}: a separate out-of-plane thickness is not read; the in-plane one is used.");
            }

            // The shell keeps only the in-plane thickness, converted to mm.
            _thicknesses[id] = new CrossSection_Shell(inPlane * _length);
        }

        /// <summary>An *ELEMENT line, built into an element once every property is read.</summary>
        private sealed class ElementRecord
        {
            /// <summary>
            /// Material and Property hold MGT ids and are resolved against the property tables only
            /// in BuildElement.
            /// </summary>
            public int Id;
            public string Type;
            public int Material;
            public int Property;
            public List<int> Nodes;
            public double Angle;
            /// <summary>
            /// Set only for line elements; for TENSTR and COMPTR, BuildElement warns when it is
            /// above 1.
            /// </summary>
            public int SubType;
        }

        private void ReadElement(string[] f)
        {
            var record = new ElementRecord
            {
                Id = ParseInt(F(f, 0)),
                Type = F(f, 1).ToUpperInvariant(),
                Material = ParseInt(F(f, 2)),
                Property = ParseInt(F(f, 3)),
            };

            switch (record.Type)
            {
                case "BEAM":
                case "TRUSS":
                case "TENSTR":
                case "COMPTR":
                    // Line elements use fields 4 and 5 as end nodes, field 6 as the angle (not
                    // unit-scaled) and field 7 as the subtype, cut to an integer.
                    record.Nodes = new List<int> { ParseInt(F(f, 4)), ParseInt(F(f, 5)) };
                    record.Angle = N(f, 6);
                    record.SubType = (int)N(f, 7);
                    break;
                case "PLATE":
                    // Fields 4 to 7 are the corner nodes, and ids of 0 are dropped, so "1, 2, 3,
                    // 0" gives a three-node plate.
                    record.Nodes = Enumerable.Range(4, 4).Select(i => ParseInt(F(f, i))).Where(n => n != 0).ToList();
                    break;
                default:
                    // Other element types throw, so Read reports the line as skipped.
                    throw new ArgumentException($"Element {record.Id}: the type {record.Type} is not read.");
            }

            // References to nodes, material and property are not checked here; BuildElement does
            // this once everything is read.
            _elementRecords.Add(record);
        }

        // ------------------------------------------------------------------ boundary conditions

        private (bool[] Fixed, double[] Spring) SupportOf(int node)
        {
            // The first constraint or spring line for a node creates its two arrays and records
            // the node's order. Later lines get the same arrays and change them in place.
            if (!_supports.TryGetValue(node, out var support))
            {
                _supports[node] = support = (new bool[6], new double[6]);
                _supportNodes.Add(node);
            }

            return support;
        }

        private void ReadConstraint(string[] f)
        {
            bool[] flags = ParseFlags(F(f, 1));
            foreach (int node in ParseIdList(F(f, 0)))
            {
                bool[] fixedDofs = SupportOf(node).Fixed;
                // Flags are ORed, so several *CONSTRAINT lines on one node add fixed DOFs and
                // never free one.
                for (int i = 0; i < 6; i++) fixedDofs[i] |= flags[i];
            }
        }

        private void ReadSpring(string[] f)
        {
            // Other point-spring kinds throw, and Read skips the line with a warning.
            if (F(f, 1).ToUpperInvariant() != "LINEAR")
            {
                throw new ArgumentException($"Only LINEAR point springs are read, not {F(f, 1)}.");
            }

            // Some files put six YES/NO switches before the stiffnesses.
            int first = TryYesNo(F(f, 2), out _) ? 8 : 2;
            // The three translational stiffnesses are in F/L and become N/mm; the three rotational
            // ones are in F·L and become N·mm. Under KN and M, 5 kN/m gives 5 N/mm.
            double[] k = Enumerable.Range(0, 6)
                .Select(i => N(f, first + i) * (i < 3 ? _force / _length : _force * _length)).ToArray();
            foreach (int node in ParseIdList(F(f, 0)))
            {
                double[] spring = SupportOf(node).Spring;
                // A zero stiffness leaves the earlier value in place, while a nonzero one replaces
                // it, so the last nonzero spring for each DOF wins.
                for (int i = 0; i < 6; i++) if (k[i] != 0.0) spring[i] = k[i];
            }
        }

        /// <summary>
        /// The i-end line of a release: its element list, its bVALUE switch and its fields after
        /// the switch (flags, then six values). The following j-end line completes it.
        /// </summary>
        private (List<int> Elements, bool Values, string[] Start)? _pendingRelease;

        private void ReadRelease(string[] f)
        {
            // An i-end line has its YES/NO switch in field 1; a j-end line starts with its flags,
            // so this test tells the two apart.
            if (TryYesNo(F(f, 1), out bool values))
            {
                _pendingRelease = (ParseIdList(F(f, 0)), values, f.Skip(2).ToArray());
                return;
            }

            if (_pendingRelease is not { } first) throw new ArgumentException("A j-end line has no i-end line before it.");
            _pendingRelease = null;
            // Entries 0 to 5 hold the i-end DOFs and entries 6 to 11 the j-end DOFs, each in
            // Dx..Rz order.
            var isFixed = new bool[12];
            var k = new double[12];
            bool ratios = false;
            for (int end = 0; end < 2; end++)
            {
                // Both ends share one layout: field 0 holds the flags and fields 1 to 6 hold the
                // values.
                string[] e = end == 0 ? first.Start : f;
                bool[] released = ParseFlags(F(e, 0));
                for (int i = 0; i < 6; i++)
                {
                    int c = end * 6 + i;
                    isFixed[c] = !released[i];
                    if (!released[i]) continue;
                    // With bVALUE YES, the value of a released DOF is a spring stiffness, scaled
                    // like a point spring. Otherwise any nonzero value is counted as a ratio,
                    // which only triggers the warning below.
                    if (first.Values) k[c] = N(e, 1 + i) * (i < 3 ? _force / _length : _force * _length);
                    else ratios |= N(e, 1 + i) != 0.0;
                }
            }

            if (ratios)
            {
                _warnings.Add($"*FRAME-RLS on element(s) {string.Join(" ", first.Elements)}: partial-fixity ratios are not read; the DOFs are fully released.");
            }

            foreach (int element in first.Elements)
            {
                // One joint per listed element. The twelve stiffnesses go in as four groups of
                // three: i-end 0 to 2 and 3 to 5, then j-end 6 to 8 and 9 to 11.
                _joints.Add(new Joint(element, isFixed, k.Take(3).ToArray(), k.Skip(3).Take(3).ToArray(),
                    k.Skip(6).Take(3).ToArray(), k.Skip(9).ToArray()) { Name = "Custom" });
            }
        }

        // ------------------------------------------------------------------ loads

        private T InCase<T>(T load) where T : Load
        {
            // Tags the load with the case of the latest *USE-STLD and records it. The load is
            // returned so that ReadBeamLoad can keep filling it.
            load.LoadCase = _case;
            _loads.Add(load);
            return load;
        }

        /// <summary>
        /// The three self-weight factors carry no unit, so they are read with scale 1.
        /// </summary>
        private void ReadSelfWeight(string[] f) => InCase(new GravityLoad(Vec(f, 0, 1.0)));

        private void ReadBodyForce(string[] f)
        {
            // True only for a YES; a missing or invalid switch counts as false.
            bool Flag(int i) => TryYesNo(F(f, i), out bool v) && v;
            // Fields 0 to 2 are the factors, fields 3 to 6 the mass switches, and field 7 the node
            // list.
            InCase(new BodyForce(Vec(f, 0, 1.0))
            {
                UseNMass = Flag(3),
                UseLMass = Flag(4),
                UseSMass = Flag(5),
                UseGMass = Flag(6),
                NodeList = ParseIdList(F(f, 7)),
            });
        }

        private void ReadNodalLoad(string[] f)
        {
            // Forces scale with F and moments with F·L; one PointLoad is added for each listed
            // node.
            Vector3 force = Vec(f, 1, _force);
            Vector3 moment = Vec(f, 4, _force * _length);
            foreach (int node in ParseIdList(F(f, 0))) InCase(new PointLoad(node, force, moment));
        }

        private void ReadSpecifiedDisplacement(string[] f)
        {
            // Only DOFs flagged 1 take a value. Translations are converted to mm, while rotations
            // are kept as given.
            bool[] set = ParseFlags(F(f, 1));
            var values = new double[6];
            for (int i = 0; i < 6; i++)
            {
                if (!set[i]) continue;
                values[i] = N(f, 2 + i) * (i < 3 ? _length : 1.0);
                if (values[i] == 0.0)
                {
                    _warnings.Add($"*SPDISP on node(s) {F(f, 0)}: a prescribed 0 cannot be held by a PointDisplacement; that DOF is left free.");
                }
            }

            // A line whose flagged values are all 0, or that flags nothing, creates no load.
            // Otherwise each listed node gets a displacement with zeros on its unflagged DOFs.
            if (values.All(v => v == 0.0)) return;
            foreach (int node in ParseIdList(F(f, 0)))
            {
                InCase(new PointDisplacement(node, new Vector3(values[0], values[1], values[2]), new Vector3(values[3], values[4], values[5])));
            }
        }

        /// <summary>
        /// The most recently created beam load and its key (element, case, frame, span). Only this
        /// load can take further components.
        /// </summary>
        private (ElementLoad Load, int Element, string Case, bool Local, double Start, double End) _lastBeamLoad;

        private void ReadBeamLoad(string[] f)
        {
            // Field 0 lists elements, field 1 must be BEAM, field 2 gives the load type, and field
            // 3 the direction, such as "LY" or "GZ".
            string command = F(f, 1).ToUpperInvariant();
            string type = F(f, 2).ToUpperInvariant();
            string direction = F(f, 3).ToUpperInvariant();
            bool moment = type is "UNIMOMENT" or "TRAPMOMENT";
            // The second letter picks the axis: "GZ" gives 2 and "LX" gives 0. Any direction not
            // two letters long gives -1 and is rejected.
            int axis = direction.Length == 2 ? "XYZ".IndexOf(direction[1]) : -1;
            if (command != "BEAM" || !(moment || type is "UNILOAD" or "TRAPLOAD") || axis < 0 || direction[0] is not ('L' or 'G'))
            {
                throw new ArgumentException($"Beam load {command} {type} {direction} is not read (only BEAM uniform/trapezoidal loads and moments in LX..GZ).");
            }

            if ((TryYesNo(F(f, 4), out bool projected) && projected) || (TryYesNo(F(f, 5), out bool eccentric) && eccentric))
            {
                _warnings.Add($"*BEAMLOAD on element(s) {F(f, 0)}: projection and eccentricity are not read.");
            }

            // The load points are pairs of relative position and value in fields 10 to 17. A
            // nonzero third or fourth value only adds a warning.
            if (N(f, 15) != 0.0 || N(f, 17) != 0.0)
            {
                _warnings.Add($"*BEAMLOAD on element(s) {F(f, 0)}: only the first two load points are read.");
            }

            bool local = direction[0] == 'L';
            // A force per length (F/L) or a moment per length (F·L/L).
            double scale = moment ? _force : _force / _length;
            double start = N(f, 10), end = N(f, 12);
            double p1 = N(f, 11) * scale;
            // A uniform load uses its first value at both ends. UNILOAD -10 under KN and M has
            // scale 1000/1000 = 1, so it gives -10 N/mm.
            double p2 = type.StartsWith("UNI", StringComparison.Ordinal) ? p1 : N(f, 13) * scale;
            foreach (int element in ParseIdList(F(f, 0)))
            {
                ElementLoad load = _lastBeamLoad.Load;
                // Lines on the same element, case, frame and span fill one load, one component each.
                bool join = load != null && _lastBeamLoad.Element == element && _lastBeamLoad.Case == _case && _lastBeamLoad.Local == local
                    && _lastBeamLoad.Start == start && _lastBeamLoad.End == end
                    && Component(moment ? load.MLocalStart : load.QLocalStart, axis) == 0.0 && Component(moment ? load.MLocalEnd : load.QLocalEnd, axis) == 0.0
                    && Component(moment ? load.MGlobalStart : load.QGlobalStart, axis) == 0.0 && Component(moment ? load.MGlobalEnd : load.QGlobalEnd, axis) == 0.0;
                if (!join)
                {
                    // A new load takes the current case, registers its span for Build and becomes
                    // the candidate for the next line.
                    load = InCase(new ElementLoad { ElementId = element, Local = local });
                    _spans.Add((load, start, end));
                    _lastBeamLoad = (load, element, _case, local, start, end);
                }

                // Only the chosen axis of the matching start and end vectors changes, so
                // components from joined lines are kept.
                if (local && moment) { load.MLocalStart = With(load.MLocalStart, axis, p1); load.MLocalEnd = With(load.MLocalEnd, axis, p2); }
                else if (local) { load.QLocalStart = With(load.QLocalStart, axis, p1); load.QLocalEnd = With(load.QLocalEnd, axis, p2); }
                else if (moment) { load.MGlobalStart = With(load.MGlobalStart, axis, p1); load.MGlobalEnd = With(load.MGlobalEnd, axis, p2); }
                else { load.QGlobalStart = With(load.QGlobalStart, axis, p1); load.QGlobalEnd = With(load.QGlobalEnd, axis, p2); }
            }
        }

        /// <summary>
        /// Any k other than 0 or 1 reads Z; ReadBeamLoad passes only 0 to 2.
        /// </summary>
        private static double Component(Vector3 v, int k) => k == 0 ? v.X : k == 1 ? v.Y : v.Z;

        /// <summary>
        /// Returns a copy of v with component k replaced, since the load's vectors are reassigned
        /// as a whole.
        /// </summary>
        private static Vector3 With(Vector3 v, int k, double value)
            => new Vector3(k == 0 ? value : v.X, k == 1 ? value : v.Y, k == 2 ? value : v.Z);

        private void ReadNodalMass(string[] f)
        {
            // F·s²/L to kg and F·s²·L to kg·mm² (N·s²/mm is a tonne).
            Vector3 mass = Vec(f, 1, _force / _length * 1000.0);
            // Rotational masses are in F·s²·L and become kg·mm² through the same factor of 1000.
            Vector3 inertia = Vec(f, 4, _force * _length * 1000.0);
            // Masses go straight into the load list without InCase, so they get no load case.
            foreach (int node in ParseIdList(F(f, 0))) _loads.Add(new NodalMass(node, mass, inertia));
        }

        /// <summary>
        /// The latest *LOADTOMASS header line; the case and factor lines after it add their entries
        /// to it.
        /// </summary>
        private LoadToMass _loadToMass;

        private void ReadLoadToMass(string[] f)
        {
            // A header line has its nodal switch in field 1 and its directions, such as "XY", in
            // field 0. Any other line holds case and factor pairs.
            if (TryYesNo(F(f, 1), out bool nodal))
            {
                string direction = F(f, 0).ToUpperInvariant();
                bool Flag(int i) => TryYesNo(F(f, i), out bool v) && v;
                _loadToMass = new LoadToMass
                {
                    ApplyX = direction.Contains("X"),
                    ApplyY = direction.Contains("Y"),
                    ApplyZ = direction.Contains("Z"),
                    bNodal = nodal,
                    bBeam = Flag(2),
                    bFloor = Flag(3),
                    bPres = Flag(4),
                    // L/s² to m/s².
                    Gravity = N(f, 5) * _length / 1000.0,
                };
                // Added when the header is read, without a load case; later factor lines fill the
                // same object.
                _loads.Add(_loadToMass);
                return;
            }

            if (_loadToMass == null) throw new ArgumentException("Load case factors have no *LOADTOMASS line before them.");
            // Fields come in case and factor pairs. An empty case name skips its pair, and an odd
            // last field is ignored.
            for (int i = 0; i + 1 < f.Length; i += 2)
            {
                if (f[i].Length > 0) _loadToMass.Entries.Add(new LoadToMassEntry(f[i], N(f, i + 1)));
            }
        }

        /// <summary>A *LOADCOMB entry: its MGT name and its members (analysis kind, case, factor).</summary>
        private sealed class CombinationRecord
        {
            /// <summary>
            /// The MGT name, which members of later combinations may use to refer to this one.
            /// </summary>
            public string Name;
            public readonly List<(string Kind, string Case, double Factor)> Members = new List<(string, string, double)>();
        }

        private void ReadCombination(string[] f)
        {
            // A NAME= line starts a new record, and only its first field is read. The rows after
            // it add members to the newest record.
            if (F(f, 0).StartsWith("NAME=", StringComparison.OrdinalIgnoreCase))
            {
                _combinations.Add(new CombinationRecord { Name = F(f, 0).Substring(5).Trim() });
                return;
            }

            if (_combinations.Count == 0) throw new ArgumentException("Combination cases have no NAME= line before them.");
            // Fields come in kind, case and factor triples. A triple without its factor field
            // reads the factor as 0, which then gets the unit-factor warning.
            for (int i = 0; i + 1 < f.Length; i += 3)
            {
                // The kind is upper-cased for the ST and CB checks, while the case name keeps its
                // spelling.
                if (f[i].Length > 0) _combinations[_combinations.Count - 1].Members.Add((f[i].ToUpperInvariant(), F(f, i + 1), N(f, i + 2)));
            }
        }

        // ------------------------------------------------------------------ model

        private Model Build()
        {
            // All nodes are kept, even ones that no element uses.
            var model = new Model { Nodes = _nodes };
            // Lengths in mm of built line elements, keyed by MGT id, for turning load spans into
            // offsets.
            var lengths = new Dictionary<int, double>();
            foreach (ElementRecord record in _elementRecords)
            {
                ElementBase element = BuildElement(record);
                // An element with a missing node, material or property was warned about in
                // BuildElement and is left out.
                if (element == null) continue;
                // Points follow the order of the record's nodes; ids are known to exist here
                // because BuildElement checked them.
                element.Points = record.Nodes.Select(n => _nodesById[n].Position).ToList();
                // The length is taken between the first two points.
                if (element is LineElement) lengths[record.Id] = element.Points[0].DistanceTo(element.Points[1]);
                model.Elements.Add(element);
            }

            foreach (int node in _supportNodes)
            {
                (bool[] fixedDofs, double[] spring) = _supports[node];
                var types = new SupportCondition[6];
                for (int i = 0; i < 6; i++)
                {
                    // A fixed DOF wins over a spring on the same DOF; a DOF becomes a spring only
                    // when its stiffness is nonzero.
                    types[i] = fixedDofs[i] ? SupportCondition.Fixed : spring[i] != 0.0 ? SupportCondition.Spring : SupportCondition.Free;
                }

                // The stiffness array is passed whole, including values on DOFs that end up fixed.
                model.Supports.Add(Support.AtNode(node, types, spring));
            }

            model.Joints = _joints;

            // Relative load spans to offsets from each end.
            foreach ((ElementLoad load, double start, double end) in _spans)
            {
                // A span from 0 to 1 covers the whole element and needs no offsets.
                if (start == 0.0 && end == 1.0) continue;
                if (!lengths.TryGetValue(load.ElementId, out double length))
                {
                    // This warning appears when the load's element was skipped or is a plate.
                    _warnings.Add($"{load}: element {load.ElementId} is not a line element of the model; its span is read as the whole element.");
                    continue;
                }

                load.OffsetStart = start * length;
                // Offsets run from each end: on a 4000 mm element, a span from 0.25 to 0.75 gives
                // OffsetStart 1000 and OffsetEnd 1000.
                load.OffsetEnd = (1.0 - end) * length;
            }

            model.Loads = _loads;
            // Combinations go last, after every other load, in file order.
            AddCombinations(model.Loads);
            return model;
        }

        private ElementBase BuildElement(ElementRecord r)
        {
            string label = $"Element {r.Id} ({r.Type})";
            bool plate = r.Type == "PLATE";
            // Checks run in this order, and only the first problem is reported. A plate needs at
            // least three nodes and a line element at least two.
            string problem = r.Nodes.Count < (plate ? 3 : 2) ? "it has too few nodes"
                : r.Nodes.Any(n => !_nodesById.ContainsKey(n)) ? "one of its nodes is not defined"
                : !_materials.ContainsKey(r.Material) ? $"its material {r.Material} was not read"
                : plate ? (_thicknesses.ContainsKey(r.Property) ? null : $"its thickness {r.Property} was not read")
                : !_sections.ContainsKey(r.Property) ? $"its section {r.Property} was not read"
                : null;
            if (problem != null)
            {
                _warnings.Add($"{label} was skipped: {problem}.");
                return null;
            }

            Material material = _materials[r.Material];
            // Plates use their thickness table, and the rest of the method handles only the four
            // line types.
            if (plate) return ShellElement.FromNodeIds(r.Nodes, material, _thicknesses[r.Property], id: r.Id);

            CrossSection_Beam section = _sections[r.Property];
            // Subtypes above 1 are warned about but built like subtype 1.
            if (r.Type is "TENSTR" or "COMPTR" && r.SubType > 1)
            {
                _warnings.Add($"{label}: subtype {r.SubType} (cable, hook or gap) is read as a plain {(r.Type == "TENSTR" ? "tension" : "compression")}-only truss.");
            }

            // ReadElement accepts only these four line types, so the default branch is reached
            // only by COMPTR.
            return r.Type switch
            {
                "BEAM" => new BeamElement(r.Id, r.Nodes[0], r.Nodes[1], material, section, r.Angle),
                "TRUSS" => new TrussElement(r.Id, r.Nodes[0], r.Nodes[1], material, section, r.Angle),
                "TENSTR" => new TensionOnlyTrussElement(r.Id, r.Nodes[0], r.Nodes[1], material, section, r.Angle),
                _ => new CompressionOnlyTrussElement(r.Id, r.Nodes[0], r.Nodes[1], material, section, r.Angle),
            };
        }

        /// <summary>
        /// Adds the combinations in file order. Each takes the name of its cases; a member that
        /// names an earlier combination by its MGT name follows that combination's new name.
        /// </summary>
        private void AddCombinations(List<Load> loads)
        {
            // Maps each combination's MGT name to the name FEMur gave it. Only combinations
            // already handled are in it.
            var renamed = new Dictionary<string, string>();
            foreach (CombinationRecord record in _combinations)
            {
                var cases = new List<string>();
                foreach ((string kind, string name, double factor) in record.Members)
                {
                    // Members of any kind other than ST (static case) or CB (combination) are left
                    // out with a warning.
                    if (kind is not ("ST" or "CB"))
                    {
                        _warnings.Add($"Combination {record.Name}: the {kind} case {name} is not a static case or combination and was left out.");
                        continue;
                    }

                    if (factor != 1.0)
                    {
                        _warnings.Add($"Combination {record.Name}: the factor {factor} of {name} is read as 1 (FEMur adds cases at unit factor).");
                    }

                    // A CB member that names an earlier combination takes its FEMur name. A
                    // combination defined later, or an ST case, keeps the name from the file.
                    cases.Add(kind == "CB" && renamed.TryGetValue(name, out string newName) ? newName : name);
                }

                var combination = new LoadCombination(cases);
                // Stored even when the name is unchanged, so later combinations can resolve the
                // reference. A repeated MGT name maps to the most recent one.
                renamed[record.Name] = combination.CombinedCaseName;
                if (record.Name != combination.CombinedCaseName)
                {
                    _warnings.Add($"Combination {record.Name} is read as {combination.CombinedCaseName}, the name FEMur gives it.");
                }

                loads.Add(combination);
            }
        }
    }
}
