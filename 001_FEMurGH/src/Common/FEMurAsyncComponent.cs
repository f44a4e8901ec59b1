/*
 * Runs a solver on a background task so the Grasshopper canvas stays responsive, or blocks the UI
 * thread when the component is switched to synchronous mode. In async mode SolveInstance snapshots
 * inputs through ReadInput and then takes one of four paths: it re-emits a cached result when
 * InputsEqual matches the completed input, accepts a result the worker left under _lock, leaves an
 * identical running solve alone, or cancels and starts a new one via StartRun. The worker stores
 * its result with a generation number and asks the UI thread to schedule another solution, so that
 * result is harvested on the next SolveInstance. Progress flows through a relay into volatile
 * fields that the progress bar reads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FEMurGH.Common.UI;
using Grasshopper;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino;

namespace FEMurGH.Common
{
    /// <summary>
    /// Shared base for long-running FEMur solver components. Owns the asynchronous solve
    /// state machine, superseding input handling, cancellation / coalescing, progress
    /// reporting, and the progress-bar UI. Derived components override the abstract
    /// methods below and declare their own inputs and outputs.
    /// </summary>
    /// <typeparam name="TInput">Snapshot of the solve input.</typeparam>
    /// <typeparam name="TOutput">Any reference type; may be null when there is no valid output yet.</typeparam>
    public abstract class FEMurAsyncComponent<TInput, TOutput> : GH_Component, IProgressBarOwner
        where TInput : class
        where TOutput : class
    {
        /// <summary>
        /// Both pacing limits must be met before a redraw. Example: with a report every 1 ms rising
        /// by 0.001, a move of 0.01 takes 10 ms, but the 50 ms interval also has to pass, so
        /// redraws fire about every 50 ms.
        /// </summary>
        private const double RedrawValueThreshold = 0.01;   // redraw every whole percent
        private const double RedrawIntervalMs = 50.0;       // ... but no faster than ~20/sec
        /// <summary>
        /// Archive key under which the execution mode is stored as the enum's name. Read matches
        /// Sync case-insensitively and treats any other stored text as Async.
        /// </summary>
        private const string ExecutionModeKey = "ExecutionMode";

        // Handoff from the background thread to the UI thread. Guarded by _lock.
        private TOutput _pendingOutput;
        private Exception _pendingError;
        /// <summary>
        /// _hasPending, not a null _pendingOutput, marks a waiting handover, because a finished
        /// solve may legitimately produce both a null output and a null error.
        /// </summary>
        private bool _hasPending;
        /// <summary>
        /// Generation of the solve that filled the pending slot. SolveInstance accepts the handover
        /// only when this equals _generation, and a worker never overwrites a pending entry from a
        /// newer generation.
        /// </summary>
        private int _pendingGeneration;

        // State read / written only on the UI thread (except where noted).
        private volatile CancellationTokenSource _cts; // read by background thread (stale-progress guard)
        /// <summary>
        /// _runningInput is the snapshot of the solve in flight, and _completedInput is the
        /// snapshot whose result sits in _lastOutput and _lastError. Both feed the InputsEqual
        /// checks in SolveInstance.
        /// </summary>
        private TInput _runningInput;
        private TInput _completedInput;
        private TOutput _lastOutput;
        private Exception _lastError;
        private readonly object _lock = new object();
        /// <summary>
        /// Incremented by every StartRun. Comparing against it lets the code recognise and discard
        /// results from superseded workers.
        /// </summary>
        private int _generation;

        // Progress, shared with the background thread without locking (only the UI thread draws).
        private volatile int _progressMille;   // 0..1000
        private volatile ProgressBarState _state;

        // --- Abstract methods overridden by the derived components. ---

        /// <summary>
        /// Read and snapshot all inputs. Called on the UI thread before every solve, so the
        /// returned value is free of later mutation. Return null when a required input is
        /// missing; SolveInstance then cancels any running solve, drops the completed result and returns.
        /// </summary>
        protected abstract TInput ReadInput(IGH_DataAccess DA);

        /// <summary>
        /// Run the solver. Executes on a background thread: must not touch Grasshopper
        /// geometry, Rhino geometry, or RhinoApp. Capture Grasshopper inputs in <see cref="ReadInput"/>.
        /// progress.Report(value) may be called many times per second; the base rate-limits
        /// the redraw. Throw OperationCanceledException when token.IsCancellationRequested;
        /// any other exception is forwarded to ReportException and then output is cleared.
        /// </summary>
        protected abstract TOutput Compute(TInput input, IProgress<double> progress, CancellationToken token);

        /// <summary>Write a completed output to the Grasshopper outputs. UI thread.</summary>
        protected abstract void WriteOutput(IGH_DataAccess DA, TOutput output);

        /// <summary>Clear all output parameters. UI thread.</summary>
        protected abstract void WriteEmptyOutput(IGH_DataAccess DA);

        /// <summary>
        /// Return whether two inputs are equal for result-caching purposes. UI thread.
        /// Return <c>false</c> to force a fresh solve.
        /// </summary>
        protected abstract bool InputsEqual(TInput a, TInput b);

        /// <summary>If you need to write to the Rhino command line on exception, override this method.</summary>
        protected virtual void ReportException(Exception ex)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                "Unexpected error: " + ex.Message);
        }

        // Progress pacing.
        private double _lastRedrawValue = -1.0;
        /// <summary>
        /// _lastRedrawValue starts at -1 and _lastRedrawUtc at MinValue, so the first report of a
        /// run always passes both pacing tests. StartRun resets both for every run.
        /// </summary>
        private DateTime _lastRedrawUtc = DateTime.MinValue;

        /// <summary>
        /// Sets the canvas label at creation. Any mode other than Sync, including the property's
        /// initial value, is shown as Async.
        /// </summary>
        protected FEMurAsyncComponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            UpdateExecutionModeMessage();
        }

        // --------------------------------------------------------------- IProgressBarOwner (UI thread)
        public double ProgressValue => _progressMille / 1000.0;
        public ProgressBarState ProgressState => _state;

        // ------------------------------------------------------------------ execution mode (UI thread)
        public SolverExecutionMode ExecutionMode { get; set; }

        private void UpdateExecutionModeMessage()
        {
            Message = ExecutionMode == SolverExecutionMode.Sync ? "Sync" : "Async";
        }

        public override void CreateAttributes()
        {
            // Replaces the default attributes with ProgressBarAttributes, passing this component
            // as its IProgressBarOwner.
            m_attributes = new ProgressBarAttributes(this);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Each item's checked flag reflects the current mode, so the two items behave as a
            // pair where exactly one is ticked.
            Menu_AppendItem(menu, "Asynchronous (live progress bar)", Menu_AsyncClicked, true,
                ExecutionMode == SolverExecutionMode.Async);
            Menu_AppendItem(menu, "Synchronous (for Galapagos and headless runs)", Menu_SyncClicked, true,
                ExecutionMode == SolverExecutionMode.Sync);
        }

        private void Menu_AsyncClicked(object sender, EventArgs e) => SetExecutionMode(SolverExecutionMode.Async);
        private void Menu_SyncClicked(object sender, EventArgs e) => SetExecutionMode(SolverExecutionMode.Sync);

        private void SetExecutionMode(SolverExecutionMode mode)
        {
            // Re-selecting the current mode does nothing, so no undo record or re-solve is
            // created.
            if (ExecutionMode == mode) return;
            RecordUndoEvent("Solver Execution Mode");
            // Cancelling and clearing the cache before switching stops a result from one mode
            // being reused or harvested after the switch. ExpireSolution(true) then re-solves in
            // the new mode.
            CancelRunning();
            ResetAsyncState();
            ExecutionMode = mode;
            UpdateExecutionModeMessage();
            ExpireSolution(true);
        }

        /// <summary>
        /// Drops the cached result and returns the bar to Idle at zero. It leaves _runningInput,
        /// _cts and the pending slot alone, which is why callers pair it with CancelRunning.
        /// </summary>
        private void ResetAsyncState()
        {
            _completedInput = null;
            _lastOutput = null;
            _lastError = null;
            _state = ProgressBarState.Idle;
            _progressMille = 0;
        }

        // -------------------------------------------------------------------------- serialization (UI thread)
        public override bool Write(GH_IWriter writer)
        {
            // Read updates Message after base.Read, so the canvas label matches the restored mode.
            writer.SetString(ExecutionModeKey, ExecutionMode.ToString());
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            string execMode = null;
            // When the key is absent, ExecutionMode keeps its current value.
            if (reader.TryGetString(ExecutionModeKey, ref execMode))
            {
                ExecutionMode = string.Equals(execMode, SolverExecutionMode.Sync.ToString(), StringComparison.OrdinalIgnoreCase)
                    ? SolverExecutionMode.Sync
                    : SolverExecutionMode.Async;
            }
            bool ok = base.Read(reader);
            UpdateExecutionModeMessage();
            return ok;
        }

        // -------------------------------------------------------------------------- solve (UI thread)
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Sync mode bypasses all caching and handover logic and solves on every call.
            if (ExecutionMode == SolverExecutionMode.Sync)
            {
                SolveSynchronously(DA);
                return;
            }

            // Async mode keeps a single cache and a single running solve, so only iteration 0 is
            // solved. Later iterations get empty outputs and this warning.
            if (DA.Iteration > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "This component solves one model at a time. Only the first item was processed. Graft the input or use one component per model.");
                WriteEmptyOutput(DA);
                return;
            }

            TInput input = ReadInput(DA);
            if (input == null)
            {
                // Required input missing or invalid: drop any completed result and stop.
                CancelRunning();
                ResetAsyncState();
                return;
            }

            // Unchanged input and a result already on hand: no work.
            if (_completedInput != null && InputsEqual(_completedInput, input))
            {
                // Any handover still waiting is discarded, because the cached result already
                // answers this input.
                lock (_lock)
                {
                    _pendingOutput = null;
                    _pendingError = null;
                    _hasPending = false;
                }
                // Reasserts Done and a full bar, because a cache hit never passes through the
                // worker.
                _state = ProgressBarState.Done;
                _progressMille = 1000;
                EmitCompleted(DA);
                return;
            }

            // The handover below is taken only when two things hold: the pending entry comes from
            // the latest generation, and the current input still equals the one that solve started
            // with. Example: generation 3 finishes, but the input has changed meanwhile, so
            // sameAsRunning is false, the entry is dropped and StartRun begins generation 4.
            bool sameAsRunning = _runningInput != null && InputsEqual(_runningInput, input);

            // A handover may be waiting from the background thread. If its input still
            // matches, accept it now and skip a second solve.
            TOutput takenOutput = null;
            Exception takenError = null;
            bool takeoverUsed = false;
            lock (_lock)
            {
                if (_hasPending)
                {
                    if (_pendingGeneration == _generation && sameAsRunning)
                    {
                        takenOutput = _pendingOutput;
                        takenError = _pendingError;
                        takeoverUsed = true;
                    }
                    // Any other pending entry is from a superseded solve: discard.
                    _pendingOutput = null;
                    _pendingError = null;
                    _hasPending = false;
                }
            }

            // Promotes the handover to the cache, so from now on the unchanged-input branch serves
            // it. _cts is cleared because the worker has already finished.
            if (takeoverUsed)
            {
                _lastOutput = takenOutput;
                _lastError = takenError;
                _completedInput = input;
                _runningInput = null;
                _cts = null;
                _state = ProgressBarState.Done;
                _progressMille = 1000;
                EmitCompleted(DA);
                return;
            }

            // Reached when the component re-solves with the same input while its worker is still
            // busy. Outputs stay empty until the harvest.
            if (sameAsRunning)
            {
                // A solve with identical input is already running. Leave it alone;
                // re-queueing the same computation would only duplicate work.
                WriteEmptyOutput(DA);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Solving...");
                return;
            }

            // New (or changed) input: cancel anything older and start a fresh solve.
            StartRun(input);
            // Outputs stay empty until a later SolveInstance harvests the worker's handover.
            WriteEmptyOutput(DA);
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Solving...");
        }

        // ------------------------------------------------ sync path: one plain solve on UI thread
        private void SolveSynchronously(IGH_DataAccess DA)
        {
            // Clears all async state first, so a later switch back to Async cannot serve a result
            // or harvest a handover computed before this sync solve.
            CancelRunning();
            ResetAsyncState();
            lock (_lock)
            {
                _pendingOutput = null;
                _pendingError = null;
                _hasPending = false;
            }

            TInput input = ReadInput(DA);
            if (input == null) return;

            TOutput output;
            try
            {
                // No progress reporter is passed, so Compute must tolerate a null IProgress here.
                // The token can never be cancelled.
                output = Compute(input, null, CancellationToken.None);
            }
            catch (Exception ex)
            {
                // The bar is set to Done even on failure, matching the async path, where an error
                // also counts as a completed result.
                _state = ProgressBarState.Done;
                _progressMille = 1000;
                ReportException(ex);
                WriteEmptyOutput(DA);
                return;
            }

            _state = ProgressBarState.Done;
            _progressMille = 1000;
            // A null output is treated as "no result" rather than as an error.
            if (output == null) WriteEmptyOutput(DA); else WriteOutput(DA, output);
        }

        // ------------------------------------------------ UI thread: completed or cached result out
        private void EmitCompleted(IGH_DataAccess DA)
        {
            // Errors take precedence. A cached exception is reported again on every emit, so the
            // error message reappears on each re-solve with unchanged input.
            if (_lastError != null)
            {
                ReportException(_lastError);
                WriteEmptyOutput(DA);
                return;
            }
            if (_lastOutput == null)
            {
                WriteEmptyOutput(DA);
                return;
            }
            WriteOutput(DA, _lastOutput);
        }

        // ------------------------------------------------ UI thread: start a background solve
        private void StartRun(TInput input)
        {
            // Any older solve is cancelled and its pending handover dropped before the new
            // generation number is taken.
            CancelRunning();

            var cts = new CancellationTokenSource();
            var token = cts.Token;
            // The worker closure captures this generation, so its handover can later be compared
            // against _generation.
            int generation = ++_generation;

            _cts = cts;
            _runningInput = input;
            // The cache is cleared up front, so a failing or cancelled new solve never leaves the
            // previous result showing.
            _completedInput = null;
            _lastOutput = null;
            _lastError = null;
            _state = ProgressBarState.Running;
            _progressMille = 0;
            _lastRedrawValue = -1.0;
            _lastRedrawUtc = DateTime.MinValue;

            // The relay closes over this run's cts, which lets OnProgressReported reject reports
            // from a superseded run by reference comparison.
            var relay = new ProgressRelay(value => OnProgressReported(cts, value));

            // The input snapshot, token, relay and generation are captured locals. The worker
            // reaches shared state only through the relay's _cts check and the pending slot under
            // _lock.
            Task.Run(() =>
            {
                TOutput output = null;
                Exception error = null;
                try
                {
                    output = Compute(input, relay, token);
                }
                catch (OperationCanceledException oce)
                {
                    // Cancellation is expected, not an error. If the token that cancelled the
                    // solve is not ours, something inside the solve cancelled it on its own.
                    if (oce.CancellationToken == token || token.IsCancellationRequested) return;
                    // An OperationCanceledException that belongs to another token, when this run
                    // was not cancelled, is treated as an ordinary failure and handed over as an
                    // error.
                    error = oce;
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                // A solve cancelled after it finished discards its result silently, because the
                // newer run owns the pending slot.
                if (token.IsCancellationRequested) return;

                // Hand over only if no fresher solve already beat us here.
                lock (_lock)
                {
                    // Example: generation 4 has already stored its result when generation 3
                    // finishes, so 3 returns without touching the slot. An older pending entry, by
                    // contrast, is overwritten.
                    if (_hasPending && _pendingGeneration > generation) return;
                    _pendingOutput = output;
                    _pendingError = error;
                    _pendingGeneration = generation;
                    _hasPending = true;
                }

                // The background thread must not call ExpireSolution or OnPingDocument.
                try { ScheduleHarvest(); }
                catch { /* headless host: the handover is harvested on the next solve instead */ }
            });
        }

        /// <summary>
        /// Clears _cts before calling Cancel, so a progress report arriving at the same moment
        /// already fails the ReferenceEquals test. With no running solve, it leaves the pending
        /// slot untouched.
        /// </summary>
        private void CancelRunning()
        {
            var cts = _cts;
            _cts = null;
            _runningInput = null;
            if (cts == null) return;

            cts.Cancel();
            lock (_lock)
            {
                _pendingOutput = null;
                _pendingError = null;
                _hasPending = false;
            }
        }

        // ------------------------------------------------ background thread -> UI thread: progress
        private void OnProgressReported(CancellationTokenSource owner, double value)
        {
            if (!ReferenceEquals(owner, _cts)) return; // belongs to a superseded solve
            // Values are clamped to the range 0 to 1. Example: 1.2 is stored as 1000 and, being at
            // least 1.0, always redraws.
            if (value < 0.0) value = 0.0;
            if (value > 1.0) value = 1.0;

            // Stored even when the redraw is skipped, so the next draw shows the latest value.
            // Example: 0.4567 becomes 457.
            _progressMille = (int)Math.Round(value * 1000.0);

            // Pace the redraw: whole percent or 20/sec, whichever produces fewer draws.
            // The pacing only avoids useless redraws. The first report and the final
            // report still show something.
            DateTime now = DateTime.UtcNow;
            bool moved = value - _lastRedrawValue >= RedrawValueThreshold;
            bool elapsed = (now - _lastRedrawUtc).TotalMilliseconds >= RedrawIntervalMs;
            // A report of 1.0 always redraws, so the bar reaches full even when the last step was
            // small or came quickly.
            if (value < 1.0 && !(moved && elapsed)) return;
            // The worker thread writes these pacing fields during a run. StartRun resets them on
            // the UI thread before the worker starts.
            _lastRedrawValue = value;
            _lastRedrawUtc = now;

            try
            {
                // The redraw is marshalled to the UI thread rather than drawn from the worker.
                RhinoApp.InvokeOnUiThread((Action)(() =>
                {
                    try { Instances.RedrawCanvas(); }
                    catch { /* headless host could refuse; the bar redraws on next solve */ }
                }));
            }
            catch { /* RhinoApp unavailable */ }
        }

        // ------------------------------------------------ background thread -> UI thread: harvest
        private void ScheduleHarvest()
        {
            // Scheduling a solution with a 1 ms delay and calling ExpireSolution(false) in its
            // callback makes the document re-run this component. That run then takes the handover
            // in SolveInstance.
            RhinoApp.InvokeOnUiThread((Action)(() =>
            {
                try
                {
                    GH_Document doc = OnPingDocument();
                    // A component that is no longer in a document gets no harvest. Its pending
                    // entry waits for a later solve or is cleared by CancelRunning.
                    if (doc == null) return;
                    doc.ScheduleSolution(1, _ => ExpireSolution(false));
                }
                catch { /* nothing could be scheduled */ }
            }));
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Cancelling here makes the worker's result fail the token check, so it is dropped
            // instead of scheduling a solution.
            CancelRunning();
            _lastOutput = null;
            _lastError = null;
            _completedInput = null;
            base.RemovedFromDocument(document);
        }

        // Sinks every report of the background thread on that same thread.
        private sealed class ProgressRelay : IProgress<double>
        {
            private readonly Action<double> _onReport;
            public ProgressRelay(Action<double> onReport) { _onReport = onReport; }
            public void Report(double value) => _onReport(value);
        }
    }
}
