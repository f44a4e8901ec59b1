using System.Collections.Generic;
using System.Linq;
using FEMur.Elements;
using FEMur.Models;
using FEMur.Supports;

namespace FEMur.Solver
{
    /// <summary>
    /// Point-in-time snapshot of the nonlinear status of bracing truss elements
    /// (<see cref="StatusTrussElementBase"/>) and surface springs, capable of rewinding them all at once.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A snapshot is valid only for the model at the time it was taken.
    /// This is because snapshot application relies on keeping the index order at capture time.
    /// </para>
    /// </remarks>
    internal sealed class NonlinearStateSnapshot
    {
        private readonly List<StatusTrussElementBase> _elements;
        private readonly bool[] _elementStates;
        private readonly List<SurfaceSpring> _springs;
        private readonly bool[][] _springStates;

        private NonlinearStateSnapshot(
            List<StatusTrussElementBase> elements,
            bool[] elementStates,
            List<SurfaceSpring> springs,
            bool[][] springStates)
        {
            _elements = elements;
            _elementStates = elementStates;
            _springs = springs;
            _springStates = springStates;
        }

        /// <summary>
        /// Captures the current nonlinear status of all bracing truss elements and surface springs in the <paramref name="model"/>.
        /// </summary>
        public static NonlinearStateSnapshot Capture(Model model)
        {
            var elements = model.Elements.OfType<StatusTrussElementBase>().ToList();
            var elementStates = new bool[elements.Count];
            for (int i = 0; i < elements.Count; i++)
            {
                elementStates[i] = elements[i].IsActive;
            }

            var springs = model.SurfaceSprings != null
                ? model.SurfaceSprings.Where(s => s != null).ToList()
                : new List<SurfaceSpring>();
            var springStates = new bool[springs.Count][];
            for (int i = 0; i < springs.Count; i++)
            {
                springStates[i] = springs[i].SnapshotActiveState();
            }

            return new NonlinearStateSnapshot(elements, elementStates, springs, springStates);
        }

        /// <summary>
        /// Rewinds the previously captured bracing truss elements and surface springs to their captured state.
        /// </summary>
        public void Restore()
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                _elements[i].RestoreStatus(_elementStates[i]);
            }

            for (int i = 0; i < _springs.Count; i++)
            {
                _springs[i].RestoreActiveState(_springStates[i]);
            }
        }
    }
}
