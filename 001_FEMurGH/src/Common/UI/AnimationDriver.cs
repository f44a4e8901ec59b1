/*
 * Runs a 33 ms WinForms timer for one Grasshopper document object and turns each tick into a time
 * step. The real seconds since the previous tick, scaled by the speed from getSpeed, are passed to
 * onTick; then the owner's preview is expired and Rhino views are redrawn. Start and Stop resume
 * and pause the loop. ReleaseTimer disposes the timer when the document is unloaded, closed or
 * locked, or when a tick finds the owner outside any document. A later Start creates a new timer.
 */
using System.Diagnostics;
using Grasshopper.Kernel;

namespace FEMurGH.Common.UI;

// Owns the high-frequency animation loop (a Forms.Timer) so each component
// only has to supply callbacks. Safe to use on the GH canvas UI thread.
internal sealed class AnimationDriver
{
    /// <summary>
    /// 33 ms gives roughly 30 ticks per second.
    /// </summary>
    public const int IntervalMilliseconds = 33;
    public const double DefaultSpeed = 1.0;
    public const double MinSpeed = 0.1;
    public const double MaxSpeed = 10.0;

    private readonly GH_DocumentObject _owner;
    private readonly System.Func<double> _getSpeed;
    private readonly System.Action<double> _onTick;
    private readonly System.Func<bool>? _refreshCanvasOnTick;
    private System.Windows.Forms.Timer? _timer;
    private readonly Stopwatch _clock = new Stopwatch();

    public AnimationDriver(GH_DocumentObject owner, System.Func<double> getSpeed, System.Action<double> onTick, System.Func<bool>? refreshCanvasOnTick = null)
    {
        _owner = owner ?? throw new System.ArgumentNullException(nameof(owner));
        _getSpeed = getSpeed ?? throw new System.ArgumentNullException(nameof(getSpeed));
        _onTick = onTick ?? throw new System.ArgumentNullException(nameof(onTick));
        _refreshCanvasOnTick = refreshCanvasOnTick;
    }

    public bool IsRunning => _timer != null && _timer.Enabled;

    public void Toggle()
    {
        if (IsRunning) Stop();
        else Start();
    }

    public void Start()
    {
        if (_timer == null)
        {
            _timer = new System.Windows.Forms.Timer { Interval = IntervalMilliseconds };
            _timer.Tick += OnTick;
        }
        // Restarting the clock on every start keeps paused time out of the first tick's step.
        _clock.Restart();
        _timer.Start();
    }

    public void Stop()
    {
        _clock.Stop();
        _timer?.Stop();
    }

    public void ReleaseTimer()
    {
        Stop();
        if (_timer == null) return;
        _timer.Tick -= OnTick;
        _timer.Dispose();
        _timer = null;
    }

    // Releases the timer when the document is unloaded, closed or locked.
    public void HandleDocumentContextChanged(GH_DocumentContext context)
    {
        if (context == GH_DocumentContext.Unloaded
            || context == GH_DocumentContext.Close
            || context == GH_DocumentContext.Lock)
            ReleaseTimer();
    }

    private void OnTick(object? sender, System.EventArgs e)
    {
        // An owner that no longer belongs to a document stops and frees its own timer.
        if (_owner.OnPingDocument() == null)
        {
            ReleaseTimer();
            return;
        }

        // Restarting here makes each step the gap between consecutive ticks. For example, 0.034 s
        // at speed 2.0 advances by 0.068.
        double elapsed = _clock.Elapsed.TotalSeconds;
        _clock.Restart();

        _onTick(elapsed * _getSpeed());
        // The canvas is refreshed when no predicate was given or when the predicate returns true.
        RefreshPreview(_owner, _refreshCanvasOnTick == null || _refreshCanvasOnTick());
    }

    /// <summary>
    /// NaN, infinite or non-positive requests keep the current speed; others are clamped, so 25
    /// becomes 10 and 0.05 becomes 0.1.
    /// </summary>
    public static double ValidateSpeed(double current, double requested)
    {
        if (double.IsNaN(requested) || double.IsInfinity(requested) || requested <= 0)
            return current;
        return System.Math.Max(MinSpeed, System.Math.Min(MaxSpeed, requested));
    }

    public static void RefreshPreview(GH_DocumentObject owner, bool refreshCanvas)
    {
        owner.ExpirePreview(true);
        Rhino.RhinoDoc.ActiveDoc?.Views.Redraw();
        if (refreshCanvas)
            Grasshopper.Instances.ActiveCanvas?.Refresh();
    }
}
