/*
 * The pieces of the MGT text format that MgtExporter and MgtImporter share. An MGT file is a
 * sequence of commands: a line "*NAME" (an argument may follow a comma, as in "*USE-STLD, DL")
 * starts a command, the lines after it hold its data as comma-separated fields, and ';' starts a
 * comment that runs to the end of the line. Numbers are written in the invariant culture; node
 * and element lists are space-separated ids and ranges ("1 4to9 10to20by2"); DOF flags are six
 * digits in Dx, Dy, Dz, Rx, Ry, Rz order with 1 = set; switches are YES/NO. The unit factors turn
 * the force and length units of *UNIT into N and mm.
 */
using System.Globalization;

namespace FEMur.Export
{
    /// <summary>
    /// Formatting, parsing and unit helpers of the MGT text format.
    /// </summary>
    internal static class MgtFormat
    {
        /// <summary>
        /// Formats <paramref name="value"/> so that parsing it gives the same double: with 15
        /// significant digits when they suffice, else with all that are needed.
        /// </summary>
        internal static string Num(double value)
        {
            string text = value.ToString("G15", CultureInfo.InvariantCulture);
            return double.Parse(text, CultureInfo.InvariantCulture) == value ? text : value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>Parses a numeric field; an empty field is 0.</summary>
        /// <exception cref="FormatException">The field is not a number.</exception>
        internal static double ParseNum(string field)
        {
            if (string.IsNullOrWhiteSpace(field)) return 0.0;
            if (TryNum(field, out double value)) return value;
            throw new FormatException($"'{field}' is not a number.");
        }

        /// <summary>Parses a numeric field in the invariant culture.</summary>
        internal static bool TryNum(string field, out double value)
            => double.TryParse(field?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>Parses an integer field (ids, counts).</summary>
        /// <exception cref="FormatException">The field is not an integer.</exception>
        internal static int ParseInt(string field)
        {
            if (int.TryParse(field?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)) return value;
            throw new FormatException($"'{field}' is not an integer.");
        }

        /// <summary>"YES" or "NO".</summary>
        internal static string YesNo(bool value) => value ? "YES" : "NO";

        /// <summary>True when <paramref name="field"/> is YES or NO; <paramref name="value"/> is then its meaning.</summary>
        internal static bool TryYesNo(string field, out bool value)
        {
            string f = field?.Trim().ToUpperInvariant();
            value = f == "YES";
            return f == "YES" || f == "NO";
        }

        /// <summary>Six DOF flags as a digit string, e.g. "111000".</summary>
        internal static string Flags(IReadOnlyList<bool> set)
        {
            var chars = new char[6];
            for (int i = 0; i < 6; i++) chars[i] = set[i] ? '1' : '0';
            return new string(chars);
        }

        /// <summary>Reads the first six digits of a DOF flag string (a seventh, warping, digit is ignored).</summary>
        internal static bool[] ParseFlags(string field)
        {
            string f = field?.Trim() ?? string.Empty;
            var set = new bool[6];
            for (int i = 0; i < 6 && i < f.Length; i++) set[i] = f[i] == '1';
            return set;
        }

        /// <summary>
        /// Expands a node or element list: ids separated by spaces, "AtoB" for a range and
        /// "AtoBbyC" for a range with a step.
        /// </summary>
        /// <exception cref="FormatException">An item is neither an id nor a range.</exception>
        internal static List<int> ParseIdList(string field)
        {
            var ids = new List<int>();
            foreach (string item in (field ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string lower = item.ToLowerInvariant();
                int to = lower.IndexOf("to", StringComparison.Ordinal);
                if (to < 0)
                {
                    ids.Add(ParseInt(item));
                    continue;
                }

                int by = lower.IndexOf("by", to, StringComparison.Ordinal);
                int first = ParseInt(lower.Substring(0, to));
                int last = ParseInt(by < 0 ? lower.Substring(to + 2) : lower.Substring(to + 2, by - to - 2));
                int step = by < 0 ? 1 : ParseInt(lower.Substring(by + 2));
                if (step <= 0) throw new FormatException($"'{item}' has no positive step.");
                for (int id = first; id <= last; id += step) ids.Add(id);
            }

            return ids;
        }

        /// <summary>
        /// A name as one field: commas and semicolons, which would end the field or start a
        /// comment, become '_'. A null name is written empty.
        /// </summary>
        internal static string Name(string name) => (name ?? string.Empty).Replace(',', '_').Replace(';', '_').Trim();

        /// <summary>Newtons per force unit of *UNIT, or NaN for an unknown unit.</summary>
        internal static double ForceFactor(string unit) => unit?.Trim().ToUpperInvariant() switch
        {
            "N" => 1.0,
            "KN" => 1000.0,
            "KGF" => 9.80665,
            "TONF" => 9806.65,
            "LBF" => 4.4482216152605,
            "KIPS" => 4448.2216152605,
            _ => double.NaN,
        };

        /// <summary>Millimetres per length unit of *UNIT, or NaN for an unknown unit.</summary>
        internal static double LengthFactor(string unit) => unit?.Trim().ToUpperInvariant() switch
        {
            "MM" => 1.0,
            "CM" => 10.0,
            "M" => 1000.0,
            "IN" => 25.4,
            "FT" => 304.8,
            _ => double.NaN,
        };
    }
}
