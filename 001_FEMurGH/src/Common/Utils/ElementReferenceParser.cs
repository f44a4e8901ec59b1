/*
 * Turns a mixed list of references into model element ids of one kind, warning about and skipping
 * anything unusable. Each item is classified by runtime type. Element wrappers and element objects
 * go through AddFromElement, which checks the kind, tries the element's own id first and then
 * falls back to coordinate matching. Integers, integral numbers and numeric strings go through
 * AddFromId. Every candidate id is confirmed against model.Elements with the same kind test, and
 * the result keeps input order and may contain duplicates.
 */
using System;
using System.Collections.Generic;
using FEMur.Elements;
using FEMur.Models;
using FEMurGH.Goo;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Common.Utils
{
    /// <summary>
    /// Resolves element references from inputs holding GH_Element wrappers, FEMur element
    /// objects, plain integer ids, or numeric strings. Strict: only element ids are accepted,
    /// never positions or other coordinates.
    /// An element reference that does not match an existing element falls back to matching
    /// a model element by end points or, for shells, by its centroid.
    /// </summary>
    internal static class ElementReferenceParser
    {
        /// <summary>
        /// A number counts as an id when it lies within this distance of the nearest integer.
        /// Example: 3.0000000000001 becomes 3, while 3.0001 is rejected.
        /// </summary>
        private const double IntegerTolerance = 1e-10;

        public static List<int> Resolve(IList<object> items, Model model, ElementReferenceKind kind, Action<string> warn)
        {
            var elementIds = new List<int>();
            // A null item list or model gives an empty list without any warnings.
            if (items == null || model == null) return elementIds;

            string typeLabel = TypeLabel(kind);

            for (int i = 0; i < items.Count; i++)
            {
                object item = items[i];
                if (item == null)
                {
                    warn?.Invoke($"Input[{i}]: Null input is skipped.");
                    continue;
                }

                // GH_Element is checked before ElementBase. A wrapper with a null Value is
                // reported and skipped rather than treated as an unsupported type.
                if (item is GH_Element gh)
                {
                    if (gh.Value == null)
                    {
                        warn?.Invoke($"Input[{i}]: GH_Element has null value. Skipped.");
                        continue;
                    }
                    AddFromElement(elementIds, gh.Value, model, kind, typeLabel, i, warn);
                    continue;
                }

                if (item is ElementBase element)
                {
                    AddFromElement(elementIds, element, model, kind, typeLabel, i, warn);
                    continue;
                }

                if (item is GH_Integer ghi)
                {
                    AddFromId(elementIds, ghi.Value, model, kind, i, warn);
                    continue;
                }

                if (item is int intValue)
                {
                    AddFromId(elementIds, intValue, model, kind, i, warn);
                    continue;
                }

                if (item is GH_String str)
                {
                    // int.TryParse rejects text such as "3.0", so decimal strings are warned about
                    // even when their value is integral.
                    if (int.TryParse(str.Value, out int parsed))
                    {
                        AddFromId(elementIds, parsed, model, kind, i, warn);
                    }
                    else
                    {
                        warn?.Invoke($"Input[{i}]: String value '{str.Value}' cannot be parsed as an integer element ID. Skipped.");
                    }
                    continue;
                }

                if (item is GH_Number ghn)
                {
                    // GH_Number and boxed double share TryToElementId. A non-integral value is
                    // never rounded into an id.
                    if (TryToElementId(ghn.Value, out int elementId))
                    {
                        AddFromId(elementIds, elementId, model, kind, i, warn);
                    }
                    else
                    {
                        warn?.Invoke($"Input[{i}]: GH_Number value '{ghn.Value}' is not an integer. " +
                                     "Only integer element IDs are accepted. Skipped.");
                    }
                    continue;
                }

                if (item is double doubleValue)
                {
                    if (TryToElementId(doubleValue, out int elementId))
                    {
                        AddFromId(elementIds, elementId, model, kind, i, warn);
                    }
                    else
                    {
                        warn?.Invoke($"Input[{i}]: Double value '{doubleValue}' is not an integer. " +
                                     "Only integer element IDs are accepted. Skipped.");
                    }
                    continue;
                }

                // Any other type, including points and curves, falls through to this warning.
                warn?.Invoke($"Input[{i}]: Invalid input type '{item.GetType().Name}'. " +
                             $"Only {typeLabel} or integer (element ID) are accepted. Skipped.");
            }

            return elementIds;
        }

        private static void AddFromElement(List<int> elementIds, ElementBase element, Model model,
            ElementReferenceKind kind, string label, int inputIndex, Action<string> warn)
        {
            if (!IsTargetKind(element, kind))
            {
                warn?.Invoke($"Input[{inputIndex}]: Element type '{element.GetType().Name}' is not supported. " +
                             $"Only {label} can be used. Skipped.");
                return;
            }

            // A negative id goes straight to coordinate matching. An id that exists but belongs to
            // another kind also falls through, for example a beam object whose id belongs to a
            // shell in the model.
            if (element.Id >= 0 && ExistsInModel(model, element.Id, kind))
            {
                elementIds.Add(element.Id);
                return;
            }

            int? matched = ResolveByCoordinates(element, model, kind);
            if (matched.HasValue)
            {
                elementIds.Add(matched.Value);
                return;
            }

            warn?.Invoke($"Input[{inputIndex}]: {element.GetType().Name} could not be matched to an element " +
                         "in the model, by ID or by coordinates. Elements that were split at intersections during " +
                         "Assemble no longer match their original end points. Use the Elements output of " +
                         "DeconstructModel instead. Skipped.");
        }

        private static void AddFromId(List<int> elementIds, int elementId, Model model, ElementReferenceKind kind,
            int inputIndex, Action<string> warn)
        {
            // Numeric ids get no coordinate fallback. An id that is missing, or that belongs to
            // another kind, only produces this warning.
            if (ExistsInModel(model, elementId, kind))
            {
                elementIds.Add(elementId);
                return;
            }

            warn?.Invoke($"Input[{inputIndex}]: Element ID {elementId} not found in model.");
        }

        /// <summary>
        /// Match a model element of the requested kind by coordinates, in two modes: the
        /// two end points for lines, and the centroid of all the element's points for shells.
        /// </summary>
        private static int? ResolveByCoordinates(ElementBase element, Model model, ElementReferenceKind kind)
        {
            var points = element.Points;
            if (points == null) return null;

            if (kind == ElementReferenceKind.Shell)
            {
                // Fewer than three points cannot describe a shell, so no match is attempted.
                if (points.Count < 3) return null;

                double x = 0, y = 0, z = 0;
                // The centroid is the plain average of the element's points. Example: a square
                // (0,0,0), (2,0,0), (2,2,0), (0,2,0) gives (1,1,0).
                foreach (var p in points) { x += p.X; y += p.Y; z += p.Z; }
                var centroid = new FEMur.Geometry.Point3(x / points.Count, y / points.Count, z / points.Count);
                return model.FindShellElementIdByCentroid(centroid);
            }

            if (points.Count < 2) return null;
            // Only the first two points are passed, whether the requested kind is Beam or Line.
            return model.FindLineElementIdByPoints(points[0], points[1]);
        }

        private static bool IsTargetKind(ElementBase element, ElementReferenceKind kind)
        {
            // Line accepts any LineElement, while Beam requires a BeamElement. An unknown kind
            // matches nothing, so every element is rejected.
            switch (kind)
            {
                case ElementReferenceKind.Beam:
                    return element is BeamElement;
                case ElementReferenceKind.Shell:
                    return element is ShellElement;
                case ElementReferenceKind.Line:
                    return element is LineElement;
                default:
                    return false;
            }
        }

        private static bool ExistsInModel(Model model, int elementId, ElementReferenceKind kind)
        {
            // A linear scan. The first element with this id and the right kind wins; elements with
            // the id but another kind are skipped rather than ending the search.
            if (model.Elements == null) return false;

            foreach (var element in model.Elements)
            {
                if (element == null || element.Id != elementId) continue;
                if (IsTargetKind(element, kind)) return true;
            }
            return false;
        }

        /// <summary>
        /// Beam and any unlisted kind share the default label.
        /// </summary>
        private static string TypeLabel(ElementReferenceKind kind)
        {
            switch (kind)
            {
                case ElementReferenceKind.Shell: return "ShellElements";
                case ElementReferenceKind.Line: return "BeamElements or TrussElements";
                default: return "BeamElements";
            }
        }

        private static bool TryToElementId(double value, out int elementId)
        {
            if (Math.Abs(value - Math.Round(value)) < IntegerTolerance)
            {
                elementId = (int)Math.Round(value);
                return true;
            }
            elementId = 0;
            return false;
        }
    }
}
