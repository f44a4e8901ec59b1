/*
 * Normalises a mixed list of node references into a list whose entries are either FEMur points or
 * int ids, warning about and skipping anything else. Points are only converted here, not looked
 * up. Integers, integral numbers and numeric strings become ids without any check that such a node
 * exists, so callers must branch on each entry's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMurGH.Extensions;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace FEMurGH.Common.Utils
{
    /// <summary>
    /// Resolves node references from inputs holding points (converted to FEMur points),
    /// node ids as GH_Integer / int, or numeric strings.
    /// </summary>
    internal static class NodeReferenceParser
    {
        /// <summary>
        /// Output keeps input order, and duplicates and negative ids pass through unchanged.
        /// </summary>
        public static List<object> Parse(IList<object> items, Action<string> warn)
        {
            var output = new List<object>();
            // A null list returns an empty list without any warnings.
            if (items == null) return output;

            for (int i = 0; i < items.Count; i++)
            {
                object item = items[i];
                if (item == null)
                {
                    warn?.Invoke($"Input[{i}]: Null input is skipped.");
                    continue;
                }

                // GH_Point and a boxed Point3d both go through ToFEMurPoint3, so the output holds
                // FEMur points, never Rhino ones.
                if (item is GH_Point gp)
                {
                    output.Add(gp.Value.ToFEMurPoint3());
                    continue;
                }

                if (item is Point3d p3d)
                {
                    output.Add(p3d.ToFEMurPoint3());
                    continue;
                }

                if (item is GH_Integer gInt)
                {
                    output.Add(gInt.Value);
                    continue;
                }

                if (item is int intValue)
                {
                    output.Add(intValue);
                    continue;
                }

                if (item is GH_String str)
                {
                    // Only plain integer text parses. Example: "12" gives 12, while "12.0" is
                    // reported and skipped.
                    if (int.TryParse(str.Value, out int parsed))
                    {
                        output.Add(parsed);
                    }
                    else
                    {
                        warn?.Invoke($"Input[{i}]: String value '{str.Value}' cannot be parsed " +
                                     "as an integer node ID. Skipped.");
                    }
                    continue;
                }

                if (item is GH_Number gNum)
                {
                    // Numbers within 1e-10 of an integer become that integer. Example:
                    // 4.00000000001 gives 4, while 4.5 is reported and skipped.
                    if (TryToNodeId(gNum.Value, out int parsed))
                    {
                        output.Add(parsed);
                    }
                    else
                    {
                        warn?.Invoke($"Input[{i}]: GH_Number value '{gNum.Value}' is not an integer. " +
                                     "Only integer node IDs are accepted. Skipped.");
                    }
                    continue;
                }

                if (item is double dblValue)
                {
                    if (TryToNodeId(dblValue, out int parsed))
                    {
                        output.Add(parsed);
                    }
                    else
                    {
                        warn?.Invoke($"Input[{i}]: Double value '{dblValue}' is not an integer. " +
                                     "Only integer node IDs are accepted. Skipped.");
                    }
                    continue;
                }

                warn?.Invoke($"Input[{i}]: Invalid input type '{item.GetType().Name}'. " +
                             $"Only Point3d or integer (node ID) are accepted. Skipped.");
            }

            return output;
        }

        private static bool TryToNodeId(double value, out int nodeId)
        {
            // Same tolerance as IntegerTolerance in the element parser, kept here as a local
            // constant.
            const double tol = 1e-10;
            if (Math.Abs(value - Math.Round(value)) < tol)
            {
                nodeId = (int)Math.Round(value);
                return true;
            }
            nodeId = 0;
            return false;
        }
    }
}
