/*
 * What ProgressBarAttributes reads from the component it draws: how far the running solve has come
 * and in which state it is. FEMurAsyncComponent implements it from fields that its background
 * worker updates.
 */
namespace FEMurGH.Common.UI
{
    /// <summary>
    /// State of a solve as the progress bar shows it.
    /// </summary>
    public enum ProgressBarState
    {
        /// <summary>No solve has run or the result was dropped; the bar is empty.</summary>
        Idle,
        /// <summary>A background solve is in progress.</summary>
        Running,
        /// <summary>The last solve finished (with a result or an error); the bar is full.</summary>
        Done
    }

    /// <summary>
    /// A component whose canvas face draws a progress bar.
    /// </summary>
    public interface IProgressBarOwner
    {
        /// <summary>Progress of the current solve, 0 to 1.</summary>
        double ProgressValue { get; }

        /// <summary>State of the current solve.</summary>
        ProgressBarState ProgressState { get; }
    }
}
