/*
 * How a FEMurAsyncComponent runs its solver: on a background task with a live progress bar, or
 * blocking on the UI thread. The choice is saved by name under the archive key ExecutionMode;
 * Async is the default value.
 */
namespace FEMurGH.Common
{
    /// <summary>
    /// Execution mode of a long-running solver component.
    /// </summary>
    public enum SolverExecutionMode
    {
        /// <summary>Solve on a background task; the canvas stays responsive.</summary>
        Async,
        /// <summary>Solve on the UI thread, for optimisers and headless runs.</summary>
        Sync
    }
}
