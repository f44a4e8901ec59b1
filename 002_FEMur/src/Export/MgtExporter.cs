/*
 * Writes a Model as an MGT command file (the text format of the Midas Gen/iGen command shell),
 * in N and mm. The commands come in this order: *UNIT, *NODE, *MATERIAL, *SECTION, *THICKNESS,
 * *ELEMENT, *CONSTRAINT, *SPRING, *FRAME-RLS, *STLDCASE, one *USE-STLD block per static load case
 * (*SELFWEIGHT, *NBODYFORCE, *CONLOAD, *BEAMLOAD, *SPDISP), *NODALMASS, *LOADTOMASS, *LOADCOMB and
 * *ENDDATA; each command starts with a comment line naming its fields.
 *
 * MGT numbers nodes and elements from 1, so ids below 1 are shifted up (with a warning) and every
 * reference follows the shift. Materials, sections and plate thicknesses get numbers in order of
 * first use, equal definitions sharing one. Beam, truss and tension/compression-only truss
 * elements become BEAM, TRUSS, TENSTR and COMPTR, shell elements PLATE. A section with an MGT
 * shape is written by its dimensions (DBUSER); any other beam section by its properties (VALUE).
 * A support writes its fixed DOFs to *CONSTRAINT and its springs to *SPRING. Element loads become
 * one *BEAMLOAD line per non-zero component, with the offsets as relative distances; nodal masses
 * go from kg to t (the mass unit of N and mm), and LoadToMass's gravity from m/s² to mm/s².
 * Whatever has no place in these commands (surface loads and springs, rigid diaphragms, time
 * histories, damping, the shear modulus of an isotropic material that is not E/(2(1+ν)), ...) is
 * left out and named in Warnings. With overwrite false an existing file is kept and the model goes
 * to the first free name with the suffix _001, _002, ...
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
    /// Writes a <see cref="Model"/> to an MGT text file.
    /// </summary>
    public sealed class MgtExporter
    {
        private static readonly string[] Axes = { "X", "Y", "Z" };

        private readonly List<string> _warnings = new List<string>();

        private Model _model;
        private StringBuilder _text;
        private Dictionary<int, int> _nodeIds;
        private Dictionary<int, Node> _nodes;
        private Dictionary<int, int> _elementIds;
        private Dictionary<int, ElementBase> _elements;
        private List<string> _materialLines;
        private Dictionary<string, int> _materials;
        private List<string> _sectionLines;
        private Dictionary<string, int> _sections;
        private List<string> _thicknessLines;
        private Dictionary<string, int> _thicknesses;

        /// <summary>What the last export could not write.</summary>
        public IReadOnlyList<string> Warnings => _warnings;

        /// <summary>
        /// Writes <paramref name="model"/> to <paramref name="filePath"/> and returns the path
        /// written. With <paramref name="overwrite"/> false an existing file is kept and the next
        /// free name <c>name_001.mgt</c>, <c>name_002.mgt</c> ... is used instead.
        /// </summary>
        public string ExportToFile(Model model, string filePath, bool overwrite)
        {
            _warnings.Clear();
            string text = Write(model);
            string path = overwrite ? filePath : NextFreePath(filePath);
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }

        /// <summary><paramref name="filePath"/> when no file exists there, else the first free suffixed name.</summary>
        private static string NextFreePath(string filePath)
        {
            if (!File.Exists(filePath)) return filePath;
            string directory = Path.GetDirectoryName(filePath) ?? string.Empty;
            string stem = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);
            for (int i = 1; ; i++)
            {
                string candidate = Path.Combine(directory, $"{stem}_{i:000}{extension}");
                if (!File.Exists(candidate)) return candidate;
            }
        }

        /// <summary>The whole file text.</summary>
        private string Write(Model model)
        {
            _model = model;
            _text = new StringBuilder();
            _text.AppendLine("; FEMur model as MGT commands (force N, length mm)");

            Begin("*UNIT", "Unit System", "FORCE, LENGTH, HEAT, TEMPER");
            Line("N, MM, KJ, C");

            WriteNodes();
            WriteElementsAndProperties();
            WriteSupports();
            WriteReleases();
            List<Load> written = WriteStaticCases();
            WriteMasses(written);
            WriteCombinations(written);
            WarnLeftOut(written);

            _text.AppendLine();
            _text.AppendLine("*ENDDATA");
            return _text.ToString();
        }

        // ------------------------------------------------------------------ nodes and elements

        private void WriteNodes()
        {
            List<Node> nodes = _model.Nodes ?? new List<Node>();
            _nodeIds = NumberFromOne(nodes.Select(n => n.Id), "Node");
            _nodes = new Dictionary<int, Node>();
            Begin("*NODE", "Nodes", "iNO, X, Y, Z");
            foreach (Node node in nodes)
            {
                if (_nodes.ContainsKey(node.Id))
                {
                    _warnings.Add($"Node id {node.Id} is used twice; the second node was not written.");
                    continue;
                }

                _nodes[node.Id] = node;
                Line($"{_nodeIds[node.Id]}, {Num(node.Position.X)}, {Num(node.Position.Y)}, {Num(node.Position.Z)}");
            }
        }

        /// <summary>
        /// Maps ids to MGT numbers: unchanged when the smallest is at least 1, otherwise all shifted
        /// by the same amount so that the smallest becomes 1.
        /// </summary>
        private Dictionary<int, int> NumberFromOne(IEnumerable<int> ids, string what)
        {
            List<int> list = ids.ToList();
            int min = list.Count > 0 ? list.Min() : 1;
            int shift = min < 1 ? 1 - min : 0;
            if (shift > 0)
            {
                _warnings.Add($"{what} ids start at {min}; MGT numbers from 1, so they are written as id + {shift}.");
            }

            var map = new Dictionary<int, int>();
            foreach (int id in list) map[id] = id + shift;
            return map;
        }

        private void WriteElementsAndProperties()
        {
            List<ElementBase> elements = _model.Elements ?? new List<ElementBase>();
            _elementIds = NumberFromOne(elements.Select(e => e.Id), "Element");
            _elements = new Dictionary<int, ElementBase>();
            _materialLines = new List<string>();
            _materials = new Dictionary<string, int>();
            _sectionLines = new List<string>();
            _sections = new Dictionary<string, int>();
            _thicknessLines = new List<string>();
            _thicknesses = new Dictionary<string, int>();

            var elementLines = new List<string>();
            int plateAxes = 0;
            foreach (ElementBase element in elements)
            {
                string line = ElementLine(element);
                if (line == null) continue;
                elementLines.Add(line);
                if (element is ShellElement shell && (shell.Angle != 0.0 || shell.LocalAxisReference.HasValue)) plateAxes++;
            }

            if (plateAxes > 0)
            {
                _warnings.Add($"{plateAxes} shell element(s) have a local-axis angle or reference, which *ELEMENT does not hold; it was not written.");
            }

            WriteCommand("*MATERIAL", "Material", _materialLines,
                "iMAT, TYPE, MNAME, SPHEAT, HEATCO, PLAST, TUNIT, bMASS, DAMPRATIO, [DATA1]",
                "[DATA1] : 2, ELAST, POISN, THERMAL, DEN, MASS",
                "[DATA1] : 3, Ex, Ey, Ez, Tx, Ty, Tz, Sxy, Sxz, Syz, Pxy, Pxz, Pyz, DEN, MASS");
            WriteCommand("*SECTION", "Section", _sectionLines,
                "iSEC, TYPE, SNAME, [OFFSET], bSD, bWE, SHAPE, 2, D1, ..., D10   ; DBUSER",
                "iSEC, TYPE, SNAME, [OFFSET], bSD, bWE, SHAPE                      ; VALUE, 1st line",
                "      AREA, ASy, ASz, Ixx, Iyy, Izz                               ; VALUE, 2nd line",
                "      CyP, CyM, CzP, CzM, QyB, QzB, PERI_OUT, PERI_IN, Cy, Cz     ; VALUE, 3rd line",
                "      Y1, Y2, Y3, Y4, Z1, Z2, Z3, Z4, Zyy, Zzz                    ; VALUE, 4th line",
                "[OFFSET] : OFFSET, iCENT, iREF, iHORZ, HUSER, iVERT, VUSER");
            WriteCommand("*THICKNESS", "Thickness", _thicknessLines, "iTHK, TYPE, bSAME, THIK-IN, THIK-OUT, bOFFSET, OFFTYPE, VALUE");
            WriteCommand("*ELEMENT", "Elements", elementLines,
                "iEL, TYPE, iMAT, iPRO, iN1, iN2, ANGLE, iSUB                   ; Frame element",
                "iEL, TYPE, iMAT, iPRO, iN1, iN2, ANGLE, iSUB, EXVAL, EXVAL2    ; Tension/compression-only",
                "iEL, TYPE, iMAT, iPRO, iN1, iN2, iN3, iN4, iSUB, iWID          ; Planar element");
        }

        /// <summary>The *ELEMENT line of <paramref name="element"/>, or null (with a warning) when it cannot be written.</summary>
        private string ElementLine(ElementBase element)
        {
            string label = $"Element {element.Id}";
            if (_elements.ContainsKey(element.Id))
            {
                _warnings.Add($"{label}: the id is used twice; the second element was not written.");
                return null;
            }

            if (element.Material == null)
            {
                _warnings.Add($"{label} has no material and was not written.");
                return null;
            }

            List<int> nodes = MapNodeIds(element.NodeIds);
            if (nodes == null)
            {
                _warnings.Add($"{label} refers to nodes that are not in the model and was not written.");
                return null;
            }

            int id = _elementIds[element.Id];
            string line;
            switch (element)
            {
                case ShellElement when element.CrossSection is CrossSection_Shell thickness && nodes.Count is 3 or 4:
                    line = $"{id}, PLATE, {MaterialId(element.Material)}, {ThicknessId(thickness)}, {nodes[0]}, {nodes[1]}, {nodes[2]}, "
                         + $"{(nodes.Count == 4 ? nodes[3] : 0)}, 1, 0";
                    break;
                case LineElement lineElement when element.CrossSection is CrossSection_Beam section && nodes.Count == 2:
                    string type = lineElement switch
                    {
                        TensionOnlyTrussElement => "TENSTR",
                        CompressionOnlyTrussElement => "COMPTR",
                        TrussElement => "TRUSS",
                        _ => "BEAM",
                    };
                    line = $"{id}, {type}, {MaterialId(element.Material)}, {SectionId(section)}, {nodes[0]}, {nodes[1]}, {Num(lineElement.BetaAngle)}, "
                         + (type is "TENSTR" or "COMPTR" ? "1, 0, 0" : "0");
                    break;
                default:
                    _warnings.Add($"{label}: a {element.GetType().Name} with {element.CrossSection?.GetType().Name ?? "no section"} "
                                + $"and {nodes.Count} node(s) has no MGT element type and was not written.");
                    return null;
            }

            _elements[element.Id] = element;
            return line;
        }

        /// <summary>The MGT numbers of <paramref name="nodeIds"/>, or null when one is not a model node.</summary>
        private List<int> MapNodeIds(List<int> nodeIds)
        {
            if (nodeIds == null || nodeIds.Any(n => !_nodes.ContainsKey(n))) return null;
            return nodeIds.Select(n => _nodeIds[n]).ToList();
        }

        /// <summary>Number of <paramref name="data"/> in a property table, adding it on first use.</summary>
        private static int TableId(Dictionary<string, int> table, List<string> lines, string data, out bool added)
        {
            added = !table.TryGetValue(data, out int id);
            if (added)
            {
                id = table.Count + 1;
                table[data] = id;
                // Continuation lines of a VALUE section follow the first line unchanged.
                lines.Add($"{id}, {data}");
            }

            return id;
        }

        private int MaterialId(Material material)
        {
            string family = material.Family?.Trim().ToUpperInvariant();
            string type = family switch
            {
                "STEEL" => "STEEL",
                "CONCRETE" => "CONC",
                _ => "USER",
            };
            // Weight density in N/mm³ (the gravity of self-weight loads) and mass density in t/mm³.
            double weight = material.Density * GravityLoad.GRAVITY_ACCELERATION * 1e-3;
            double mass = material.Density * 1e-3;
            string head = $"{type}, {Name(material.Name)}, 0, 0, , C, NO, 0";
            string data = material is Material_Orthotropic o
                ? $"{head}, 3, {Num(o.Ex)}, {Num(o.Ey)}, {Num(o.Ez)}, 0, 0, 0, {Num(o.Gxy)}, {Num(o.Gzx)}, {Num(o.Gyz)}, "
                  + $"{Num(o.Nuxy)}, {Num(o.Nuzx)}, {Num(o.Nuyz)}, {Num(weight)}, {Num(mass)}"
                : $"{head}, 2, {Num(material.E)}, {Num(material.Nu)}, 0, {Num(weight)}, {Num(mass)}";

            int id = TableId(_materials, _materialLines, data, out bool added);
            if (added && type == "USER" && family != "ISOTROPIC" && family != "ORTHOTROPIC")
            {
                _warnings.Add($"Material {material.Name}: the family '{material.Family}' is written as USER.");
            }

            double derivedG = material.E / (2.0 * (1.0 + material.Nu));
            if (added && material is not Material_Orthotropic && Math.Abs(material.G - derivedG) > 1e-6 * Math.Max(1.0, Math.Abs(derivedG)))
            {
                _warnings.Add($"Material {material.Name}: G = {material.G} is not written; MGT derives G = E/(2(1+ν)) = {derivedG}.");
            }

            return id;
        }

        private int SectionId(CrossSection_Beam section)
        {
            string shape = null;
            double[] dims = null;
            switch (section)
            {
                case CrossSection_H h:
                    shape = "H"; dims = new[] { h.H, h.B, h.t_w, h.t_f, h.B, h.t_f, h.r, 0.0 };
                    break;
                case CrossSection_T t when t.r == 0.0:
                    shape = "T"; dims = new[] { t.H, t.B, t.t_w, t.t_f };
                    break;
                case CrossSection_Box b when b.r == 0.0:
                    // A wall of 0 (or one that fills the section) is the solid rectangle.
                    bool solid = b.t <= 0.0 || b.t >= Math.Min(b.B, b.H) / 2.0;
                    shape = solid ? "SB" : "B";
                    dims = solid ? new[] { b.H, b.B } : new[] { b.H, b.B, b.t, b.t, b.B - b.t, b.t };
                    break;
                case CrossSection_Circle c:
                    bool round = c.t <= 0.0 || c.t >= c.D / 2.0;
                    shape = round ? "SR" : "P";
                    dims = round ? new[] { c.D } : new[] { c.D, c.t };
                    break;
                case CrossSection_C c:
                    shape = "C"; dims = new[] { c.H, c.B, c.t_w, c.t_f, c.B, c.t_f };
                    break;
                case CrossSection_L l:
                    shape = "L"; dims = new[] { l.A_leg, l.B_leg, l.t, l.t };
                    break;
            }

            const string offset = "CC, 0, 0, 0, 0, 0, 0, YES, NO";
            string data;
            if (shape != null)
            {
                var d = new double[10];
                dims.CopyTo(d, 0);
                data = $"DBUSER, {Name(section.Name)}, {offset}, {shape}, 2, {string.Join(", ", d.Select(Num))}";
            }
            else
            {
                data = $"VALUE, {Name(section.Name)}, {offset}, GEN" + Environment.NewLine
                     + $"      {Num(section.A)}, {Num(section.Asy)}, {Num(section.Asz)}, {Num(section.J)}, {Num(section.Iyy)}, {Num(section.Izz)}" + Environment.NewLine
                     + $"      0, 0, 0, 0, 0, 0, 0, 0, {Num(section.Cy)}, {Num(section.Cz)}" + Environment.NewLine
                     + $"      0, 0, 0, 0, 0, 0, 0, 0, {Num(section.Zy)}, {Num(section.Zz)}";
            }

            int id = TableId(_sections, _sectionLines, data, out bool added);
            if (added && shape == null && section is not CrossSection_Custom)
            {
                _warnings.Add($"Section {section.Name}: a {section.GetType().Name} of these dimensions has no MGT shape; "
                            + "it is written by its properties and reads back as a custom section.");
            }

            return id;
        }

        private int ThicknessId(CrossSection_Shell thickness)
        {
            int id = TableId(_thicknesses, _thicknessLines, $"VALUE, YES, {Num(thickness.Thickness)}, 0, NO, 0, 0", out bool added);
            if (added && !string.IsNullOrEmpty(thickness.Name))
            {
                _warnings.Add($"Thickness {id} ('{thickness.Name}'): *THICKNESS has no name field; the name was not written.");
            }

            return id;
        }

        // ------------------------------------------------------------------ supports and releases

        private void WriteSupports()
        {
            var constraints = new List<string>();
            var springs = new List<string>();
            foreach (Support support in _model.Supports ?? new List<Support>())
            {
                int node = NodeNumber(support.NodeId, support.Position, $"Support {support}");
                if (node == 0) continue;
                SupportCondition[] types = support.Types ?? new SupportCondition[6];
                var fixedDofs = new bool[6];
                var k = new double[6];
                bool anySpring = false;
                for (int i = 0; i < 6; i++)
                {
                    fixedDofs[i] = types[i] == SupportCondition.Fixed;
                    if (types[i] == SupportCondition.Spring)
                    {
                        k[i] = support.SpringStiffness[i];
                        anySpring = true;
                    }
                }

                if (fixedDofs.Any(f => f)) constraints.Add($"{node}, {Flags(fixedDofs)}, ");
                if (anySpring) springs.Add($"{node}, LINEAR, {string.Join(", ", k.Select(Num))}, ");
            }

            WriteCommand("*CONSTRAINT", "Supports", constraints, "NODE_LIST, CONST(Dx,Dy,Dz,Rx,Ry,Rz), GROUP");
            WriteCommand("*SPRING", "Point Spring Supports", springs, "NODE_LIST, Type, SDx, SDy, SDz, SRx, SRy, SRz, GROUP");
        }

        /// <summary>
        /// The MGT number of the node given by <paramref name="nodeId"/>, or, when that is negative,
        /// of the node at <paramref name="position"/>; 0 (with a warning) when there is none.
        /// </summary>
        private int NodeNumber(int nodeId, Point3? position, string label)
        {
            if (nodeId >= 0 && _nodes.ContainsKey(nodeId)) return _nodeIds[nodeId];
            if (nodeId < 0 && position is { } p)
            {
                Node node = _nodes.Values.FirstOrDefault(n => n.Position.EqualsWithTolerance(p, _model.NodeTolerance));
                if (node != null) return _nodeIds[node.Id];
            }

            _warnings.Add($"{label}: its node is not in the model; it was not written.");
            return 0;
        }

        /// <summary>
        /// The MGT number of a written line element given by id or, when the id is negative, by its
        /// end points; 0 when there is none.
        /// </summary>
        private int LineElementNumber(int elementId, Point3? start, Point3? end, out ElementBase element)
        {
            if (elementId < 0 && start.HasValue && end.HasValue)
            {
                elementId = _model.FindLineElementIdByPoints(start.Value, end.Value) ?? -1;
            }

            return _elements.TryGetValue(elementId, out element) && element is LineElement ? _elementIds[elementId] : 0;
        }

        private void WriteReleases()
        {
            var lines = new List<string>();
            foreach (Joint joint in _model.Joints ?? new List<Joint>())
            {
                if (joint.IsStartRigid() && joint.IsEndRigid()) continue;
                int element = LineElementNumber(joint.ElementId, joint.StartPoint, joint.EndPoint, out _);
                if (element == 0)
                {
                    _warnings.Add($"{joint}: its element is not a written line element; the release was not written.");
                    continue;
                }

                // Flag 1 = released; a released DOF carries its spring stiffness (bVALUE YES).
                string End(int first)
                {
                    var released = new bool[6];
                    var values = new double[6];
                    for (int i = 0; i < 6; i++)
                    {
                        released[i] = !joint.IsFixed[first + i];
                        values[i] = released[i] ? joint.GetSpringStiffness(first + i) : 0.0;
                    }

                    return $"{Flags(released)}, {string.Join(", ", values.Select(Num))}";
                }

                lines.Add($"{element}, YES, {End(0)}");
                lines.Add($"       {End(6)}, ");
            }

            WriteCommand("*FRAME-RLS", "Beam End Release", lines,
                "ELEM_LIST, bVALUE, FLAG-i, Fxi, Fyi, Fzi, Mxi, Myi, Mzi        ; 1st line",
                "                   FLAG-j, Fxj, Fyj, Fzj, Mxj, Myj, Mzj, GROUP ; 2nd line");
        }

        // ------------------------------------------------------------------ loads

        /// <summary>Writes the static load cases and returns every load it wrote (or consumed).</summary>
        private List<Load> WriteStaticCases()
        {
            var written = new List<Load>();
            var cases = new List<string>();
            var byCase = new Dictionary<string, List<Load>>();
            foreach (Load load in _model.Loads ?? new List<Load>())
            {
                if (load is FloorLoad { IsExpanded: true })
                {
                    // Assembly distributed it onto beam element loads, which are written.
                    written.Add(load);
                    continue;
                }

                if (load is not (PointLoad or ElementLoad or GravityLoad or BodyForce or PointDisplacement)) continue;
                string name = CaseName(load.LoadCase);
                if (!byCase.TryGetValue(name, out List<Load> list))
                {
                    byCase[name] = list = new List<Load>();
                    cases.Add(name);
                }

                list.Add(load);
                written.Add(load);
            }

            Begin("*STLDCASE", "Static Load Cases", "LCNAME, LCTYPE, DESC");
            foreach (string name in cases)
            {
                Line($"{name}, {(name == "DL" ? "D" : name == "LL" ? "L" : "USER")}, ");
            }

            foreach (string name in cases)
            {
                List<Load> loads = byCase[name];
                _text.AppendLine();
                _text.AppendLine($"*USE-STLD, {name}");

                WriteCaseCommand(loads.OfType<GravityLoad>(), "*SELFWEIGHT", "Self Weight", "X, Y, Z, GROUP",
                    g => $"{Num(g.Factor.X)}, {Num(g.Factor.Y)}, {Num(g.Factor.Z)}, ");
                WriteCaseCommand(loads.OfType<BodyForce>(), "*NBODYFORCE", "Nodal Body Force",
                    "X, Y, Z, bNMASS, bLMASS, bSMASS, bGMASS, NODE_LIST (empty = all nodes)", BodyForceLine);
                WriteCaseCommand(loads.OfType<PointLoad>(), "*CONLOAD", "Nodal Loads", "NODE_LIST, FX, FY, FZ, MX, MY, MZ, GROUP",
                    p => NodeNumber(p.NodeId, p.Position, p.ToString()) is int n and > 0
                        ? $"{n}, {Num(p.Force.X)}, {Num(p.Force.Y)}, {Num(p.Force.Z)}, {Num(p.Moment.X)}, {Num(p.Moment.Y)}, {Num(p.Moment.Z)}, "
                        : null);
                WriteCaseCommand(loads.OfType<ElementLoad>(), "*BEAMLOAD", "Element Beam Loads",
                    "ELEM_LIST, CMD, TYPE, DIR, bPROJ, [ECCEN], [VALUE], GROUP",
                    BeamLoadLines, "[ECCEN] : bECCEN, ECCDIR, I-END, J-END, bJ-END",
                    "[VALUE] : D1, P1, D2, P2, D3, P3, D4, P4 (relative distances)");
                WriteCaseCommand(loads.OfType<PointDisplacement>(), "*SPDISP", "Specified Displacements of Supports",
                    "NODE_LIST, FLAG, Dx, Dy, Dz, Rx, Ry, Rz, GROUP", SpecifiedDisplacementLine);

                _text.AppendLine($"; End of data for load case [{name}]");
            }

            return written;
        }

        /// <summary>A load case name as one field, with a warning when it had to change.</summary>
        private string CaseName(string loadCase)
        {
            string raw = loadCase ?? "DL";
            string name = Name(raw);
            if (name != raw && !_warnings.Any(w => w.StartsWith($"Load case '{raw}'", StringComparison.Ordinal)))
            {
                _warnings.Add($"Load case '{raw}' is written as '{name}'.");
            }

            return name;
        }

        /// <summary>Writes one command of a load case when it has loads; <paramref name="line"/> gives their lines (null = skip).</summary>
        private void WriteCaseCommand<T>(IEnumerable<T> loads, string command, string title, string fields, Func<T, string> line, params string[] more)
        {
            List<string> lines = loads.Select(line).Where(l => l != null).ToList();
            if (lines.Count == 0) return;
            Begin(command, title, new[] { fields }.Concat(more).ToArray());
            lines.ForEach(Line);
        }

        private string BodyForceLine(BodyForce force)
        {
            var nodes = new List<int>();
            foreach (int id in force.NodeList ?? new List<int>())
            {
                if (_nodes.ContainsKey(id)) nodes.Add(_nodeIds[id]);
                else _warnings.Add($"{force}: node {id} is not in the model and was left out of its node list.");
            }

            return $"{Num(force.Factor.X)}, {Num(force.Factor.Y)}, {Num(force.Factor.Z)}, {YesNo(force.UseNMass)}, {YesNo(force.UseLMass)}, "
                 + $"{YesNo(force.UseSMass)}, {YesNo(force.UseGMass)}, {string.Join(" ", nodes)}";
        }

        private string SpecifiedDisplacementLine(PointDisplacement displacement)
        {
            int node = NodeNumber(displacement.NodeId, displacement.Position, displacement.ToString());
            if (node == 0) return null;
            double[] values =
            {
                displacement.Displacement.X, displacement.Displacement.Y, displacement.Displacement.Z,
                displacement.Rotation.X, displacement.Rotation.Y, displacement.Rotation.Z,
            };
            // Zero components are not prescribed (PointDisplacement's rule).
            return $"{node}, {Flags(values.Select(v => v != 0.0).ToArray())}, {string.Join(", ", values.Select(Num))}, ";
        }

        /// <summary>One *BEAMLOAD line per non-zero force or moment component of <paramref name="load"/>.</summary>
        private string BeamLoadLines(ElementLoad load)
        {
            int element = LineElementNumber(load.ElementId, load.StartPoint, load.EndPoint, out ElementBase target);
            if (element == 0)
            {
                _warnings.Add($"{load}: its element is not a written line element; the load was not written.");
                return null;
            }

            double d1 = 0.0, d2 = 1.0;
            if (load.OffsetStart != 0.0 || load.OffsetEnd != 0.0)
            {
                double length = _nodes[target.NodeIds[0]].Position.DistanceTo(_nodes[target.NodeIds[1]].Position);
                d1 = load.OffsetStart / length;
                d2 = 1.0 - load.OffsetEnd / length;
            }

            string frame = load.Local ? "L" : "G";
            Vector3[] q = load.Local ? new[] { load.QLocalStart, load.QLocalEnd } : new[] { load.QGlobalStart, load.QGlobalEnd };
            Vector3[] m = load.Local ? new[] { load.MLocalStart, load.MLocalEnd } : new[] { load.MGlobalStart, load.MGlobalEnd };
            var lines = new List<string>();
            void Add(Vector3[] pair, string uniform, string trapezoid)
            {
                for (int k = 0; k < 3; k++)
                {
                    double start = Component(pair[0], k), end = Component(pair[1], k);
                    if (start == 0.0 && end == 0.0) continue;
                    lines.Add($"{element}, BEAM, {(start == end ? uniform : trapezoid)}, {frame}{Axes[k]}, NO, NO, GZ, , , , "
                            + $"{Num(d1)}, {Num(start)}, {Num(d2)}, {Num(end)}, 0, 0, 0, 0, ");
                }
            }

            Add(q, "UNILOAD", "TRAPLOAD");
            Add(m, "UNIMOMENT", "TRAPMOMENT");
            return lines.Count > 0 ? string.Join(Environment.NewLine + "   ", lines) : null;
        }

        private static double Component(Vector3 v, int k) => k == 0 ? v.X : k == 1 ? v.Y : v.Z;

        private void WriteMasses(List<Load> written)
        {
            List<Load> loads = _model.Loads ?? new List<Load>();
            List<NodalMass> masses = loads.OfType<NodalMass>().ToList();
            if (masses.Count > 0)
            {
                Begin("*NODALMASS", "Nodal Masses", "NODE_LIST, mX, mY, mZ, rmX, rmY, rmZ");
                foreach (NodalMass mass in masses)
                {
                    written.Add(mass);
                    int node = NodeNumber(mass.NodeId, mass.Position, mass.ToString());
                    if (node == 0) continue;
                    // kg and kg·mm² to t and t·mm², the mass units of N and mm.
                    Line($"{node}, {Num(mass.Mass.X * 1e-3)}, {Num(mass.Mass.Y * 1e-3)}, {Num(mass.Mass.Z * 1e-3)}, "
                       + $"{Num(mass.Inertia.X * 1e-3)}, {Num(mass.Inertia.Y * 1e-3)}, {Num(mass.Inertia.Z * 1e-3)}");
                }
            }

            foreach (LoadToMass toMass in loads.OfType<LoadToMass>())
            {
                written.Add(toMass);
                string direction = (toMass.ApplyX ? "X" : "") + (toMass.ApplyY ? "Y" : "") + (toMass.ApplyZ ? "Z" : "");
                if (direction.Length == 0)
                {
                    _warnings.Add($"{toMass}: no direction is on; it was not written.");
                    continue;
                }

                Begin("*LOADTOMASS", "Load to Mass", "DIR, bNODAL, bBEAM, bFLOOR, bPRES, GRAV   ; 1st line",
                    "LCNAME1, FACTOR1, LCNAME2, FACTOR2, ...    ; 2nd line");
                Line($"{direction}, {YesNo(toMass.bNodal)}, {YesNo(toMass.bBeam)}, {YesNo(toMass.bFloor)}, {YesNo(toMass.bPres)}, {Num(toMass.Gravity * 1000.0)}");
                List<LoadToMassEntry> entries = toMass.Entries ?? new List<LoadToMassEntry>();
                if (entries.Count > 0)
                {
                    Line("   " + string.Join(", ", entries.Select(e => $"{CaseName(e.LoadCaseName)}, {Num(e.Factor)}")));
                }
            }
        }

        private void WriteCombinations(List<Load> written)
        {
            List<LoadCombination> combinations = (_model.Loads ?? new List<Load>()).OfType<LoadCombination>().ToList();
            if (combinations.Count == 0) return;
            Begin("*LOADCOMB", "Combinations",
                "NAME=NAME, KIND, ACTIVE, bES, iTYPE, DESC, iSERV-TYPE, nLCOMTYPE, nSEISTYPE   ; line 1",
                "     ANAL1, LCNAME1, FACT1, ...                                                ; from line 2");
            var combinationNames = new HashSet<string>();
            foreach (LoadCombination combination in combinations)
            {
                written.Add(combination);
                List<string> members = combination.GetNormalizedCaseNames();
                if (members.Count == 0)
                {
                    _warnings.Add("A load combination without cases was not written.");
                    continue;
                }

                // Members are added at unit factor; a member that names an earlier combination is CB.
                string name = CaseName(combination.CombinedCaseName);
                Line($"NAME={name}, GEN, ACTIVE, 0, 0, , 0, 0, 0");
                Line("     " + string.Join(", ", members.Select(n => $"{(combinationNames.Contains(CaseName(n)) ? "CB" : "ST")}, {CaseName(n)}, 1")));
                combinationNames.Add(name);
            }
        }

        /// <summary>Names what the model holds that no command took.</summary>
        private void WarnLeftOut(List<Load> written)
        {
            var done = new HashSet<Load>(written);
            foreach (IGrouping<string, Load> group in (_model.Loads ?? new List<Load>()).Where(l => !done.Contains(l)).GroupBy(l => l.GetType().Name))
            {
                _warnings.Add($"{group.Count()} {group.Key} item(s) have no MGT command here and were not written.");
            }

            if (_model.SurfaceSprings is { Count: > 0 } surfaceSprings)
            {
                _warnings.Add($"{surfaceSprings.Count} surface spring(s) were not written.");
            }

            if (_model.RigidDiaphragms is { Count: > 0 } diaphragms)
            {
                _warnings.Add($"{diaphragms.Count} rigid diaphragm(s) were not written.");
            }
        }

        // ------------------------------------------------------------------ text

        /// <summary>Starts a command: a blank line, the command with its title, then one comment line per field description.</summary>
        private void Begin(string command, string title, params string[] fields)
        {
            _text.AppendLine();
            _text.AppendLine($"{command}    ; {title}");
            foreach (string f in fields) _text.AppendLine("; " + f);
        }

        /// <summary>Writes a command with its lines, or nothing when it has none.</summary>
        private void WriteCommand(string command, string title, List<string> lines, params string[] fields)
        {
            if (lines.Count == 0) return;
            Begin(command, title, fields);
            lines.ForEach(Line);
        }

        private void Line(string line) => _text.AppendLine("   " + line);
    }
}
