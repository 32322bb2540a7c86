using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalteVik.Domain.Language;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.Logics;
using TalteVik.WinUI.ViewModels;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.StaticValues;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// 高速グラフ画面。<see cref="GraphViewModelBase"/> と <see cref="GraphPane"/> で構成する。
    /// <see cref="_selectedMode"/> が Safe の場合、信号の可否は取得パラメータではなく接続時の FW バージョンから決める。
    /// </summary>
    public sealed class GraphView : DockChildBase
    {
        /// <summary>
        /// Signal indices run 0..10, in the same order as GetSignalNames. This bound is applied to
        /// pane selections, to the #PANE and #TRIG metadata and to the trigger loops.
        /// </summary>
        private const int SignalCount = 11;
        /// <summary>
        /// 2047 is 2^11 - 1, which sets bits 0 through 10, one bit for each signal. A mask equal to
        /// it means no signal has been removed, and BuildPanes uses that to decide whether pane
        /// availability needs configuring at all.
        /// </summary>
        private const int FullSignalAvailableMask = 2047;

        /// <summary>
        /// Reused on every tick and cleared before each DrainAlarmEvents call, so alarm polling
        /// does not allocate a new list 30 times a second.
        /// </summary>
        private readonly List<GraphViewModelBase.GraphAlarmEvent> _alarmDrain = new List<GraphViewModelBase.GraphAlarmEvent>(256);

        /// <summary>
        /// 0 means idle and 1 means a start or stop is in progress. Start and stop claim it with
        /// Interlocked.Exchange, and LockUiWhileCapturing reads it, so every control stays disabled
        /// while either operation is awaiting the view model.
        /// </summary>
        private int _captureOpBusy;

        /// <summary>
        /// Copied from the developer-mode switch at each start. While it is false, OnTickUi never
        /// calls UpdateCaptureMetricsDisplay.
        /// </summary>
        private bool _metricsEnabled;
        /// <summary>
        /// Number of ticks in the current report window. It is reset after each report of at least
        /// 200 ms, and together with _drainSumThisRun it gives the average drain per tick.
        /// </summary>
        private int _drainTickCount;
        /// <summary>
        /// Sum of samples drained in the current report window, despite the name. It is reset
        /// together with _drainTickCount after every report.
        /// </summary>
        private int _drainSumThisRun;
        /// <summary>
        /// Largest single-tick drain in the current report window.
        /// </summary>
        private int _drainPeak;
        /// <summary>
        /// Counts ticks that drained the full 256-sample cap. Only StartCaptureAsync resets it, so
        /// it accumulates over the whole run.
        /// </summary>
        private int _capHitCount;

        /// <summary>
        /// Garbage collection counts taken at start. The figures shown are deltas from these, so
        /// they count collections during this run only.
        /// </summary>
        private int _gc0Base;
        private int _gc1Base;
        private int _gc2Base;

        /// <summary>
        /// Start of the current report window. UpdateCaptureMetricsDisplay waits until 200 ms have
        /// passed since this time.
        /// </summary>
        private long _metricsLastTickMs;
        /// <summary>
        /// View model frame count at the last report. The next fps value is based on the frame
        /// delta from this count.
        /// </summary>
        private long _metricsLastFrameCount;
        /// <summary>
        /// Capture start time. Each metrics log row begins with the milliseconds elapsed since this
        /// point.
        /// </summary>
        private long _metricsStartTickMs;
        /// <summary>
        /// Created at start only when metrics are enabled. TryFlushMetricsLog takes it and sets it
        /// to null, so a log is written at most once per run.
        /// </summary>
        private StringBuilder? _metricsLog;



        /// <summary>
        /// Holds what ReadGraphCsvMeta finds in the '#' lines of a CSV. A file without metadata
        /// leaves GraphCount at 0 and every collection empty, so LoadCsvAndShow changes nothing
        /// from it.
        /// </summary>
        private sealed class GraphCsvMeta
        {
            /// <summary>
            /// Stays 0 when no #GRAPHCOUNT line parses. LoadCsvAndShow applies only values from 1
            /// to 4.
            /// </summary>
            public int GraphCount;
            /// <summary>
            /// Keyed by the pane index written in the file. A later #PANE line with the same index
            /// replaces the earlier one, and an empty array is a valid selection.
            /// </summary>
            public readonly Dictionary<int, int[]> PaneSelections = new Dictionary<int, int[]>();
            /// <summary>
            /// Set by any #TRIGGER line, whatever its value. It gates whether TriggerBySig is
            /// applied at all.
            /// </summary>
            public bool HasTrigger;
            /// <summary>
            /// Only signals that had a #TRIG line appear here. Trigger settings for the other
            /// signals stay as they are when the file is loaded.
            /// </summary>
            public readonly Dictionary<int, (bool Enabled, double Level, TriggerSlope Slope)> TriggerBySig =
                new Dictionary<int, (bool, double, TriggerSlope)>();
            /// <summary>
            /// Hits in file order. LoadCsvAndShow copies them into _hits and takes the largest No
            /// as the hit counter.
            /// </summary>
            public readonly List<TriggerHit> Hits = new List<TriggerHit>(256);
        }

        /// <summary>
        /// Saved per slot index, so the slot follows the pane position in _panes and not the pane
        /// object. That lets a graph-count change or a pane swap carry selections and time windows
        /// across a rebuild.
        /// </summary>
        private sealed class GraphPaneState
        {
            /// <summary>
            /// An empty selection is stored and restored as an empty selection. It is not replaced
            /// with the default signals.
            /// </summary>
            public int[] Selection = Array.Empty<int>();
            /// <summary>
            /// 15000 ms is the same fallback used when a pane's WindowMs cannot be read.
            /// </summary>
            public int WindowMs = 15000;
        }

        /// <summary>グラフ種別を画面起動時選択から解決する。</summary>
        private readonly GraphCaptureMode _selectedMode;
        /// <summary>
        /// Main is compared against 300 and 400 throughout. Below 400 the alarm column is dropped
        /// in HighSpeed, below 300 pane availability is restricted, and below 300 the parameter 902
        /// sync is skipped.
        /// </summary>
        private readonly FirmwareVersion _routingFirmwareVersion = FirmwareVersion.Default;
        /// <summary>
        /// Checked only by IsInPositionSupported and the Safe-mode mask, where the U_FW and I_FW
        /// branches remove signals.
        /// </summary>
        private readonly Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch _routingBranch;

        /// <summary>表示モードに応じてキャプチャ（高速=HighSpeed / 退避型=Safe）を開始する ViewModel。</summary>
        private readonly GraphViewModelBase _vm;
        /// <summary>
        /// Handed to every GraphPane at construction. The identity default stays only when the DI
        /// constructor is not used.
        /// </summary>
        private readonly Func<int, long, double> _toDisplay = (_, raw) => raw;

        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so OnTickUi can touch controls and panes
        /// without marshalling.
        /// </summary>
        private readonly System.Windows.Forms.Timer _tmr = new System.Windows.Forms.Timer();
        /// <summary>
        /// Reused drain buffer, cleared at the start of each tick. Each tick asks for at most 256
        /// samples.
        /// </summary>
        private readonly List<GraphSample10> _drain = new List<GraphSample10>(4096);
        /// <summary>
        /// One config object shared with every pane through SetTriggerConfig and with TriggerForm.
        /// Edits from any of them are seen by the detector, and its Changed event updates the
        /// trigger button text.
        /// </summary>
        private readonly TriggerConfig _trigger = new TriggerConfig();
        /// <summary>
        /// Reset in ClearVisualForNewRun so that edge detection does not carry the previous run's
        /// last values into a new run.
        /// </summary>
        private readonly GraphTriggerDetector _triggerDetector = new GraphTriggerDetector();
        /// <summary>
        /// Passed to the detector on every Evaluate call. The fired indices are read completely
        /// before the next sample is evaluated.
        /// </summary>
        private readonly List<int> _firedReuse = new List<int>(2);

        /// <summary>
        /// Last hit number handed out. Hits are numbered from 1 because of the pre-increment, the
        /// counter resets with each new run, and after a CSV load it holds the largest No read.
        /// </summary>
        private int _hitNo;
        /// <summary>
        /// Every hit of the current run or the loaded file. The list is replayed into TriggerForm
        /// each time it opens and written out as #HIT lines on export.
        /// </summary>
        private readonly List<TriggerHit> _hits = new List<TriggerHit>(256);
        /// <summary>
        /// Null whenever no trigger form is open. Its FormClosed handler and
        /// CloseOwnedTriggerFormNoThrow both reset it to null.
        /// </summary>
        private TriggerForm? _triggerForm;

        /// <summary>
        /// Index i matches _paneStates[i] and the #PANE i metadata line. After a swap the array is
        /// rebuilt in row-then-column order, so the index always follows the on-screen position.
        /// </summary>
        private GraphPane[] _panes = Array.Empty<GraphPane>();

        private void SetupTimer()
        {
            // 33 ms gives about 30 ticks per second. UpdateCaptureMetricsDisplay's 200 ms window
            // therefore covers about six ticks.
            _tmr.Interval = AppRuntimeConfig.GraphView.LiveUiUpdateIntervalMs;
            // The handler is attached only here, and SetupTimer is called only from the
            // constructor, so it is never attached twice.
            _tmr.Tick += OnTimerTick;
        }

        private void OnTimerTick(object? sender, EventArgs e)
        {
            OnTickUi();
        }

        /// <summary>
        /// Checks run in this order: offline browse, already capturing, then the busy flag. The
        /// panes are locked and cleared, the view model is started, and the timer and metrics begin
        /// only if the view model answers "OK". The finally block always releases the flag and sets
        /// the controls again.
        /// </summary>
        private async Task StartCaptureAsync()
        {
            // An offline-browse view model can only show loaded files, so starting is refused with
            // a message instead of failing later.
            if (_vm is GraphViewModel_OfflineBrowse)
            {
                MessageBox.Show(this, UiText.GraphView_Message_OfflineCannotMeasure, AppText.Dialog_Title_Graph, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (Capturing)
            {
                return;
            }

            // Exchange returns the previous value. If it was 1, another start or stop holds the
            // flag, and this call leaves without touching it.
            if (Interlocked.Exchange(ref _captureOpBusy, 1) != 0)
            {
                return;
            }

            bool startFailed = false;
            try
            {
                // Recomputed before the panes are locked, so the trigger only allows signals that
                // are selected and available for this run.
                UpdateTriggerAvailabilityFromSelection();

                // 取得対象の信号（高速かつ FW<400 ではアラーム列を除く）
                const int maxSig = 10;
                // With alarms excluded, signal 9 is left out of the requested signals, and
                // OnTickUi skips alarm polling under the same mode and firmware condition.
                bool excludeAlarm = _selectedMode == GraphCaptureMode.HighSpeed && _routingFirmwareVersion.Main < 400;
                // Union of all pane selections, or DefaultSignals when nothing is selected, kept
                // to 0..10, without duplicates and sorted. For example, panes {1,4} and {4,9,10}
                // with alarms excluded give [1,4,10].
                int[] signals = CollectUnionSignalsOrDefault()
                    .Distinct()
                    .Where(s => s >= 0 && s <= maxSig)
                    .Where(s => !excludeAlarm || s != 9)
                    .OrderBy(s => s)
                    .ToArray();

                // In HighSpeed the mask is built from the requested signals and the low three bits
                // (value 7) are always set. Safe mode always sends 119, whatever is selected.
                int mask902 = _selectedMode == GraphCaptureMode.HighSpeed
                    ? GraphMask902.BuildMaskFromSignals(signals) | 7
                    : 119;
                if (_selectedMode == GraphCaptureMode.HighSpeed)
                {
                    // Recording the mask sent makes SyncPane0FromMask902 skip a later
                    // parameter-list update that carries the same value, so pane 0 is not
                    // rewritten after its own start.
                    _lastSyncedMask902 = mask902;
                }

                // The controls are disabled by hand before the first await. LockUiWhileCapturing
                // only runs in finally, so without this the user could click or change the layout
                // while start is pending.
                cboGraphCount.Enabled = false;
                if (btnImport is not null)
                {
                    btnImport.Enabled = false;
                }
                if (btnStart is not null)
                {
                    btnStart.Enabled = false;
                }
                if (btnStop is not null)
                {
                    btnStop.Enabled = false;
                }

                foreach (var p in _panes)
                {
                    // Locks selection editing on every pane for the whole start attempt. The
                    // finally block unlocks the panes again if start fails.
                    p?.LockEditing(true);
                }

                lblState.Text = UiText.GraphView_State_Starting;

                // Open setting panels are closed first, because their edits would otherwise change
                // selections that were already sent as the capture mask.
                CloseAllSettingPanels();
                // Clears plots and all previous hits, including the trigger form list, so hit
                // numbering restarts at 1.
                ClearVisualForNewRun();

                foreach (var p in _panes)
                {
                    // Dropping the stored session makes the panes show only live data from now on.
                    // ApplyBrowseSessionToPanes gives it back after stop.
                    p?.SetBrowseSession(null);
                }

                foreach (var p in _panes)
                {
                    // Each pane goes into live mode before StartAsync, so the first drained
                    // samples already have a pane ready to plot them.
                    p?.EnterLiveMode();
                }

                // Any result other than "OK" counts as failure. Returning here still runs finally,
                // which releases the flag and re-enables idle controls, and the timer is never
                // started.
                if (await _vm.StartAsync(mask902, signals, CancellationToken.None) != "OK")
                {
                    startFailed = true;
                    lblState.Text = string.Format(UiText.GraphView_State_StartFail_Format, "");
                    return;
                }

                // The timer starts only after the view model confirms, so OnTickUi never drains
                // from a capture that did not start.
                _tmr.Start();

                // 開発者モード時のみ計測を記録する
                _metricsEnabled = DeveloperModeContext.IsEnabled;
                // The counters and garbage collection baselines are reset on every start, even
                // with metrics off, so a later run in developer mode starts from zero.
                _drainTickCount = 0;
                _drainSumThisRun = 0;
                _drainPeak = 0;
                _capHitCount = 0;
                _gc0Base = GC.CollectionCount(0);
                _gc1Base = GC.CollectionCount(1);
                _gc2Base = GC.CollectionCount(2);
                _metricsLastTickMs = Environment.TickCount64;
                _metricsStartTickMs = _metricsLastTickMs;
                _metricsLastFrameCount = 0;

                if (_metricsEnabled)
                {
                    var inv = CultureInfo.InvariantCulture;
                    _metricsLog = new StringBuilder(65536);
                    // Always written as 1 in the header; the value is not read from any setting.
                    int requestedIntervalMs = 1;
                    _metricsLog.AppendLine("# TalteVik HighSpeed Capture Metrics");
                    _metricsLog.AppendLine("# RequestedIntervalMs\t" + requestedIntervalMs.ToString(inv));
                    _metricsLog.AppendLine("# StartedLocal\t" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", inv));
                    // The note and column header are written once. Each row appended in
                    // UpdateCaptureMetricsDisplay must keep the same 15 tab-separated columns in
                    // the same order.
                    _metricsLog.AppendLine("# Note: intv=取得サンプル間隔(ms) / fps=200ms窓のフレーム/秒 / drainAvg/Peak=UI tick(33ms)あたり描画ドレイン件数 / capHit=cap(256)到達回数(累積) / gap=Display10==null数(累積) / pf=パース失敗数(累積) / GC=gen0/1/2デルタ(累積) / mem=管理ヒープMB");
                    _metricsLog.AppendLine("elapsedMs\tintvAvg\tintvMin\tintvMax\tintvSigma\tfps\tdrainAvg\tdrainPeak\tcapHit\tgap\tpf\tgc0\tgc1\tgc2\tmemMB");
                }

                if (_triggerForm is not null && !_triggerForm.IsDisposed)
                {
                    // During capture the trigger form shows running, and export stays off until
                    // stop builds a session.
                    _triggerForm.ApplyRunState(capturing: true, hasData: false);
                }
            }
            catch
            {
                // An exception anywhere in the setup is reported the same way as a non-OK
                // StartAsync result.
                startFailed = true;
                lblState.Text = string.Format(UiText.GraphView_State_StartFail_Format, "");
            }
            finally
            {
                // The flag is released before LockUiWhileCapturing, which treats a set flag as
                // busy. Doing it afterwards would leave every control disabled.
                Interlocked.Exchange(ref _captureOpBusy, 0);
                LockUiWhileCapturing(Capturing);
                if (btnExport is not null)
                {
                    btnExport.Enabled = _vm.CanExport;
                }
                // On failure the failure text stays in lblState, because UpdateUiState would
                // overwrite it with Ready or Stopped.
                if (!startFailed)
                {
                    UpdateUiState();
                }
            }
        }

        /// <summary>
        /// Stops the view model, then the timer. The metrics log is flushed and the panes switch to
        /// browsing the stored session, and the trigger form gets the new export state.
        /// </summary>
        private async Task StopCaptureAsync()
        {
            // A stop pressed while a start is still awaiting is dropped, not queued. This early
            // read avoids claiming the flag at all in that case.
            if (Volatile.Read(ref _captureOpBusy) != 0)
            {
                return;
            }

            // There is nothing to stop when neither the view model is capturing nor the timer is
            // running. This also makes repeated auto-stop requests harmless.
            if (!Capturing && !_tmr.Enabled)
            {
                return;
            }

            if (Interlocked.Exchange(ref _captureOpBusy, 1) != 0)
            {
                return;
            }

            // Starts as "OK" and changes only when StopAsync returns something else or throws.
            string res = "OK";
            try
            {
                if (btnStart is not null)
                {
                    btnStart.Enabled = false;
                }
                if (btnStop is not null)
                {
                    btnStop.Enabled = false;
                }

                lblState.Text = UiText.GraphView_State_Stopping;

                try
                {
                    // An exception becomes "FAIL", so the timer is still stopped and the panes
                    // still switch to browsing.
                    res = await _vm.StopAsync(CancellationToken.None);
                }
                catch
                {
                    res = "FAIL";
                }

                // The timer is stopped after the await. Ticks can still run and drain samples
                // while StopAsync is pending, because the UI thread is free during the await.
                _tmr.Stop();
                // Called on every stop. It does nothing unless metrics were enabled for this run.
                TryFlushMetricsLog();
                // Gives the panes the view model's session only if it now reports CanExport.
                // Otherwise they get null.
                ApplyBrowseSessionToPanes();

                if (_triggerForm is not null && !_triggerForm.IsDisposed)
                {
                    _triggerForm.ApplyRunState(capturing: false, hasData: _vm.CanExport);
                }

                // A failed stop leaves the failure text in place. Finally then skips UpdateUiState
                // for the same reason.
                if (res != "OK")
                {
                    lblState.Text = string.Format(UiText.GraphView_State_StopFail_Format, "");
                }
            }
            finally
            {
                Interlocked.Exchange(ref _captureOpBusy, 0);
                LockUiWhileCapturing(Capturing);
                btnExport.Enabled = _vm.CanExport;
                if (res == "OK")
                {
                    UpdateUiState();
                }
            }
        }

        /// <summary>
        /// The view model asks to stop, possibly from another thread. BeginInvoke moves the stop
        /// onto the UI thread, and both a failed post (for example after the handle is gone) and
        /// stop errors are swallowed.
        /// </summary>
        private void OnVmAutoStopRequested(object? sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            try
            {
                BeginInvoke(new System.Action(async () =>
                {
                    try { await StopCaptureAsync(); } catch { }
                }));
            }
            catch { }
        }

        private void LockUiWhileCapturing(bool capturing)
        {
            // Idle requires both that capture is off and that no start or stop holds the busy
            // flag.
            bool idle = !capturing && Volatile.Read(ref _captureOpBusy) == 0;

            cboGraphCount.Enabled = idle;
            if (btnImport is not null)
            {
                btnImport.Enabled = idle;
            }
            if (btnStart is not null)
            {
                // Start stays disabled for an offline-browse view model even when idle, matching
                // the refusal in StartCaptureAsync.
                btnStart.Enabled = idle && _vm is not GraphViewModel_OfflineBrowse;
            }
            if (btnStop is not null)
            {
                // Stop is offered only during capture with no operation in flight, so a second
                // stop cannot overlap the first.
                btnStop.Enabled = capturing && Volatile.Read(ref _captureOpBusy) == 0;
            }

            foreach (var p in _panes)
            {
                // Panes are locked while capturing and while any start or stop is in flight.
                p?.LockEditing(capturing || !idle);
            }
        }

        /// <summary>
        /// Runs every 33 ms on the UI thread in three stages: plot up to 256 drained samples,
        /// evaluate up to 512 queued trigger samples, then plot alarm events when the mode supports
        /// them. Metrics are updated last with this tick's drain count.
        /// </summary>
        private void OnTickUi()
        {
            _drain.Clear();
            // Drains at most 256 samples per tick, about 7,750 per second at 33 ms ticks. Hitting
            // the cap is what _capHitCount counts.
            int drained = _vm.DrainSamples(_drain, AppRuntimeConfig.GraphView.MaxPlotSamplesPerUiTick);
            // Panes are redrawn only when something arrived, so idle ticks cost one drain call.
            if (drained > 0)
            {
                for (int i = 0; i < _panes.Length; i++)
                {
                    var p = _panes[i];
                    if (p is not null && !p.IsDisposed)
                    {
                        p.PlotMany(_drain);
                    }
                }
            }

            // トリガ判定（1 tick あたり最大 512 件）
            int budget = AppRuntimeConfig.GraphView.MaxTriggerSamplesPerUiTick;
            // The trigger queue is separate from the plot drain and capped at 512 samples per
            // tick. The budget is also used up by samples that are skipped.
            while (budget > 0 && _vm.TryDequeueTriggerSample(out var sample))
            {
                budget--;

                var values = sample.Display10;
                // A sample with fewer than 9 display values is skipped without counting as a hit.
                // Signals 0..8 must all be present before evaluating.
                if (values is null || values.Length < 9)
                {
                    continue;
                }

                // Returns the signal indices that fired on this sample. Several signals can fire
                // on the same sample.
                var fired = _triggerDetector.Evaluate(values, _trigger, _firedReuse);
                for (int k = 0; k < fired.Count; k++)
                {
                    // Each fired signal becomes its own hit with the sample's time. Center and 5 s
                    // are the defaults OnTriggerResultSelected later turns into a display window.
                    var hit = new TriggerHit
                    {
                        No = ++_hitNo,
                        TimeMs = sample.TimeMs,
                        SigIndex = fired[k],
                        ObservePosition = ObservePosition.Center,
                        DisplayTimeSec = 5.0,
                    };

                    _hits.Add(hit);
                    // The hit is always kept in _hits. It is pushed to the form only when the form
                    // is open, and opening the form replays the full list.
                    if (_triggerForm is not null && !_triggerForm.IsDisposed)
                    {
                        _triggerForm.AddHit(hit);
                    }
                }
            }

            // アラーム表示は Safe と高速（FW≥400）のみ
            if (_selectedMode == GraphCaptureMode.Safe
                || (_selectedMode == GraphCaptureMode.HighSpeed && _routingFirmwareVersion.Main >= 400))
            {
                // Uses the same condition as in the constructor for alarm display: always in Safe,
                // and in HighSpeed only with firmware 400 or later.
                _alarmDrain.Clear();
                if (_vm.DrainAlarmEvents(_alarmDrain) > 0)
                {
                    for (int i = 0; i < _panes.Length; i++)
                    {
                        _panes[i]?.PlotAlarmTexts(_alarmDrain);
                    }
                }
            }

            if (_metricsEnabled)
            {
                // Called every tick with this tick's drain count, even when it is 0, so averages
                // include empty ticks.
                UpdateCaptureMetricsDisplay(drained);
            }
        }

        /// <summary>
        /// Adds up per-tick drain counts and publishes at most one status line and log row per 200
        /// ms window, and only when the view model has a metrics snapshot. Per-window counters
        /// reset after each publish, while capHit and the GC deltas keep growing over the run.
        /// </summary>
        private void UpdateCaptureMetricsDisplay(int drainedThisTick)
        {
            _drainTickCount++;
            _drainSumThisRun += drainedThisTick;
            if (drainedThisTick > _drainPeak)
            {
                _drainPeak = drainedThisTick;
            }
            // A tick that reached the 256 cap means the UI took as much as allowed in one tick.
            if (drainedThisTick >= AppRuntimeConfig.GraphView.MaxPlotSamplesPerUiTick)
            {
                _capHitCount++;
            }

            long now = Environment.TickCount64;
            long elapsed = now - _metricsLastTickMs;
            // Returns before any reset, so the per-tick totals keep adding up until a full 200 ms
            // window has passed.
            if (elapsed < 200)
            {
                return;
            }

            var snapshot = _vm.CaptureMetricsSnapshot;
            // Without a snapshot nothing is published and the window is not reset, so the next
            // tick tries again with the longer window.
            if (!snapshot.HasValue)
            {
                return;
            }
            var m = snapshot.Value;

            int gc0 = GC.CollectionCount(0) - _gc0Base;
            int gc1 = GC.CollectionCount(1) - _gc1Base;
            int gc2 = GC.CollectionCount(2) - _gc2Base;
            // Size of the managed heap in whole megabytes, without forcing a collection. A value
            // below 1 MB shows as 0.
            long memMb = GC.GetTotalMemory(false) / (1024 * 1024);
            long frames = m.FrameCount - _metricsLastFrameCount;
            // Frames per second over the window. For example, 1200 new frames in 205 ms gives 1200
            // * 1000 / 205 = 5853.66, shown as 5854.
            double fps = elapsed > 0 ? frames * 1000.0 / elapsed : 0.0;
            // Integer average per tick. For example, 1000 samples over 7 ticks gives 142.
            int drainAvg = _drainTickCount > 0 ? _drainSumThisRun / _drainTickCount : 0;

            var inv = CultureInfo.InvariantCulture;
            string text;
            // Without interval statistics the status line leaves out the interval part. The log
            // row below still writes the snapshot's interval fields.
            if (!m.HasIntervalStats)
            {
                text = string.Format(
                    inv,
                    "{0}  HS fps{1:F0} drain{2}/{3}pk capX{4} gap{5} pf{6} GC{7}/{8}/{9} mem{10}MB",
                    UiText.GraphView_State_Capturing,
                    fps,
                    drainAvg,
                    _drainPeak,
                    _capHitCount,
                    m.GapCount,
                    _vm.ParseFailCount,
                    gc0,
                    gc1,
                    gc2,
                    memMb);
            }
            else
            {
                text = string.Format(
                    inv,
                    "{0}  HS intv {1:F2}ms(min{2:F2}/max{3:F2}/σ{4:F2}) fps{5:F0} drain{6}/{7}pk capX{8} gap{9} pf{10} GC{11}/{12}/{13} mem{14}MB",
                    UiText.GraphView_State_Capturing,
                    m.AvgIntervalMs,
                    m.MinIntervalMs,
                    m.MaxIntervalMs,
                    m.StdDevIntervalMs,
                    fps,
                    drainAvg,
                    _drainPeak,
                    _capHitCount,
                    m.GapCount,
                    _vm.ParseFailCount,
                    gc0,
                    gc1,
                    gc2,
                    memMb);
            }

            lblState.Text = text;

            // Written only while the log exists. The column order must match the header line
            // written at start.
            if (_metricsLog is not null)
            {
                long sinceStart = now - _metricsStartTickMs;
                _metricsLog
                    .Append(sinceStart.ToString(inv)).Append('\t')
                    .Append(m.AvgIntervalMs.ToString("F3", inv)).Append('\t')
                    .Append(m.MinIntervalMs.ToString("F3", inv)).Append('\t')
                    .Append(m.MaxIntervalMs.ToString("F3", inv)).Append('\t')
                    .Append(m.StdDevIntervalMs.ToString("F3", inv)).Append('\t')
                    .Append(fps.ToString("F0", inv)).Append('\t')
                    .Append(drainAvg.ToString(inv)).Append('\t')
                    .Append(_drainPeak.ToString(inv)).Append('\t')
                    .Append(_capHitCount.ToString(inv)).Append('\t')
                    .Append(m.GapCount.ToString(inv)).Append('\t')
                    .Append(_vm.ParseFailCount.ToString(inv)).Append('\t')
                    .Append(gc0.ToString(inv)).Append('\t')
                    .Append(gc1.ToString(inv)).Append('\t')
                    .Append(gc2.ToString(inv)).Append('\t')
                    .Append(memMb.ToString(inv))
                    .AppendLine();
            }

            // Only the per-window values reset here; _capHitCount and the GC baselines keep adding
            // up for the whole run.
            _drainTickCount = 0;
            _drainSumThisRun = 0;
            _drainPeak = 0;
            _metricsLastTickMs = now;
            // Stored so that the next fps uses only the frames since this report.
            _metricsLastFrameCount = m.FrameCount;
        }

        private void TryFlushMetricsLog()
        {
            // The log is taken and the field set to null before anything can fail, so a second
            // call (a repeated stop) finds nothing to write.
            var log = _metricsLog;
            _metricsLog = null;
            if (log is null || log.Length == 0)
            {
                return;
            }

            string text = log.ToString();
            string path = "";
            try
            {
                // Saved in the user's temp folder under a name made from the current local time.
                // Any write failure clears the path, so the message reports only the clipboard
                // copy.
                path = Path.Combine(
                    Path.GetTempPath(),
                    "TalteVik_HsMetrics_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".tsv");
                File.WriteAllText(path, text, Encoding.UTF8);
            }
            catch
            {
                path = "";
            }

            // The clipboard copy is attempted whether or not the file was written. Its failure is
            // ignored.
            try { Clipboard.SetText(text); } catch { }

            try
            {
                string message = string.IsNullOrEmpty(path)
                    ? "高速グラフ計測ログをクリップボードにコピーしました。"
                    : "高速グラフ計測ログ:\r\n" + path + "\r\n\r\n（同内容をクリップボードにもコピーしました）";
                MessageBox.Show(this, message, "HighSpeed Metrics", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch { }
        }

        protected override bool TryGetPreferredFloatClientSize(out System.Drawing.Size clientSize)
        {
            // Floating windows always open at the same 1100 x 800 client size the designer uses.
            clientSize = DefaultFloatClientSize;
            return true;
        }

        /// <summary>
        /// Capture state always comes from the view model. The view keeps no copy that could drift.
        /// </summary>
        private bool Capturing => _vm.Capturing;

        /// <summary>
        /// キャプチャ継続中は呼び出し側の再構築を無視する（軌跡リセット・状態不整合の防止）。
        /// 停止済みで波形が残っている状態は、再構築を優先する。
        /// </summary>
        protected internal override bool PreventConnectionRebuild
        {
            get { return Capturing; }
        }

        // -------------------------
        // 信号セット（固定）
        // -------------------------
        private static string[] GetSignalNames()
        {
            // UI 側を言語可変へ（モデル側は index のみ保持のためここは表示だけ変わります）
            return new[]
            {
                UiText.GraphPane_Signal_CommandPos,
                UiText.GraphPane_Signal_CurrentPos,
                UiText.GraphPane_Signal_PositionError,
                UiText.GraphPane_Signal_CommandSpeed,
                UiText.GraphPane_Signal_CurrentSpeed,
                UiText.GraphPane_Signal_CommandCurrent,
                UiText.GraphPane_Signal_CurrentCurrent,
                UiText.GraphPane_Signal_CommandCurrentMagnitude,
                UiText.GraphPane_Signal_CurrentCurrentMagnitude,
                UiText.GraphPane_Signal_Alarm,
                UiText.GraphPane_Signal_InPosition,
            };
        }

        /// <summary>
        /// InPosition を取得できるか。U/I 系ブランチと FW 300 未満では取得できない。
        /// </summary>
        private static bool IsInPositionSupported(FirmwareVersion fw, FirmwareVersion.DriverFirmwareBranch branch)
        {
            // The U_FW and I_FW branches never provide InPosition, whatever their version number.
            if (branch == FirmwareVersion.DriverFirmwareBranch.U_FW)
            {
                return false;
            }

            if (branch == FirmwareVersion.DriverFirmwareBranch.I_FW)
            {
                return false;
            }

            // Main 0 or below counts as unknown and is treated as supported. For example, 0 gives
            // true, 250 gives false and 310 gives true.
            return fw.Main <= 0 || fw.Main >= 300;
        }

        /// <summary>
        /// 安全モードで選択可能な信号のマスクを FW とブランチから求める。
        /// </summary>
        private static int BuildSignalAvailableMaskForSafeMode(FirmwareVersion fw, FirmwareVersion.DriverFirmwareBranch branch)
        {
            // Starts from all 11 signals. CommandSpeed (bit 3) is always removed in Safe mode.
            int mask = FullSignalAvailableMask;
            mask &= ~(1 << 3); // CommandSpeed
            // Version 0 skips this block, so an unknown version keeps the current signals. Worked
            // example: FW 250 on U_FW removes bits 3 to 8 and 10, leaving bits 0, 1, 2 and 9,
            // which gives 519; FW 350 removes only bit 3, which gives 2039.
            if (fw.Main > 0 && fw.Main < 300)
            {
                mask &= ~(1 << 5);  // CommandCurrent
                mask &= ~(1 << 6);  // CurrentCurrent
                mask &= ~(1 << 7);  // CommandCurrentMagnitude
                mask &= ~(1 << 8);  // CurrentCurrentMagnitude
                if (branch == FirmwareVersion.DriverFirmwareBranch.U_FW)
                {
                    mask &= ~(1 << 4); // CurrentSpeed: U系は選択不可
                }
            }

            // InPosition follows the same rule as in HighSpeed mode.
            if (!IsInPositionSupported(fw, branch))
            {
                mask &= ~(1 << 10);
            }

            return mask;
        }

        public GraphView()
        {
            InitializeComponent();
            // The parameterless constructor exists only for the Windows Forms designer. Created at
            // run time it builds the controls and then throws, because the view model and firmware
            // are required.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }
            throw new InvalidOperationException("GraphView must be created via DI constructor.");
        }

        /// <param name="routingFirmwareVersion">信号の可否判定に使うドライバ FW。</param>
        /// <param name="routingBranch">ドライバ FW のブランチ。</param>
        public GraphView(
            GraphViewModelBase vm,
            Func<int, long, double> toDisplay,
            string connectionHeaderValue,
            GraphCaptureMode selectedMode,
            FirmwareVersion routingFirmwareVersion,
            Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch routingBranch)
        {
            // The view model and the display converter must not be null. Every tick, pane and
            // export depends on them.
            _vm = vm ?? throw new ArgumentNullException(nameof(vm));
            _toDisplay = toDisplay ?? throw new ArgumentNullException(nameof(toDisplay));
            _selectedMode = selectedMode;
            _routingFirmwareVersion = routingFirmwareVersion;
            _routingBranch = routingBranch;

            InitializeComponent();
            // The theme is applied before the hint icon exists. ApplyThemeCore's null check lets
            // this early call skip the icon.
            ApplyThemeCore(ThemeHub.Instance.Palette);
            ClientSize = DefaultFloatClientSize;
            // With HideOnClose off, closing the dock window closes it instead of hiding it, so
            // OnFormClosing's teardown runs.
            HideOnClose = false;

            SetHeaderConnectionText(connectionHeaderValue ?? "");

            // View model state changes go through RequestUiWork, which refreshes the label, export
            // button and pane swap permission together. The handler is kept in a field.
            _onVmStateChanged = (_, __) =>
                RequestUiWork(() =>
                {
                    UpdateUiState();
                    UpdatePaneSwapEnabled();
                });
            _vm.StateChanged += _onVmStateChanged;
            _vm.AutoStopRequested += OnVmAutoStopRequested;

            SetupHeaderUi();
            SetupTimer();
            // Runs once before any panes exist, so that start, stop and import begin in their idle
            // states.
            LockUiWhileCapturing(false);

            // Trigger の変化でもボタン表示を即時更新
            _onTriggerChanged = () => RequestUiWork(UpdateTriggerButtonText);
            // Any trigger edit, from the trigger form or a pane, updates the ON text on the
            // trigger button.
            _trigger.Changed += _onTriggerChanged;

            // FW とモードから信号の表示可否を決める。
            // — Safe: FW から求めたマスク
            // — 高速 (FW<300): 92 固定
            // — 高速 (それ以外): InPosition のみ可否を判定
            var effFw = _routingFirmwareVersion;
            var effBranch = _routingBranch;
            UpdateTriggerButtonText();
            // Because of the second clause, this is true for Safe mode or for firmware 400 or
            // later.
            bool showAlarmDisplayGraphColumn =
                _selectedMode == GraphCaptureMode.Safe
                || (_selectedMode != GraphCaptureMode.Safe && effFw.Main >= 400);

            if (_selectedMode == GraphCaptureMode.Safe)
            {
                // Hides unavailable signals only when the Safe mask actually removed something,
                // which it always does, because CommandSpeed is cleared.
                _paneInitAvailMask = BuildSignalAvailableMaskForSafeMode(effFw, effBranch);
                _paneInitHideUnavailable = _paneInitAvailMask != FullSignalAvailableMask;
            }
            else if (effFw.Main > 0 && effFw.Main < 300)
            {
                // Older HighSpeed firmware gets a fixed mask, and the signals outside it are
                // hidden.
                _paneInitAvailMask = 92;
                _paneInitHideUnavailable = true;
            }
            else
            {
                _paneInitAvailMask = FullSignalAvailableMask;
                // Otherwise only InPosition can be removed. Hiding is turned on only when it is.
                if (!IsInPositionSupported(effFw, effBranch))
                {
                    _paneInitAvailMask &= ~(1 << 10);
                    _paneInitHideUnavailable = true;
                }
                else
                {
                    _paneInitHideUnavailable = false;
                }
            }

            _paneInitAlarmSelectable = showAlarmDisplayGraphColumn;

            // The panes are built first, then pane 0 gets the defaults if it is empty, then
            // trigger availability is computed from the resulting selection. The states are saved
            // last, so the first graph-count change restores this starting layout.
            BuildPanes(GetSelectedGraphCount());
            ApplyDefaultSelectionIfNeeded();
            UpdateTriggerAvailabilityFromSelection();
            SavePaneStates();

            // Hooked last, because syncing writes into pane 0, which must already exist.
            HookParameterListSync();
        }

        /// <summary>
        /// 取得パラメータ 902 の更新を購読し、代表グラフ（ペイン0）の選択へ反映する。
        /// </summary>
        private void HookParameterListSync()
        {
            // Parameter 902 is only followed for firmware 300 or later, and only for view models
            // with an I/O pause base that expose the parameter list.
            if (_routingFirmwareVersion.Main < 300)
            {
                return;
            }
            if (_vm is not GraphViewModelWithIoPauseBase vmWithPause)
            {
                return;
            }

            // Each list update is moved to the UI thread. The handler is kept so
            // UnhookParameterListSync can detach this exact delegate.
            _onParamListUpdated = (_, __) => RequestUiWork(SyncPane0FromMask902);
            vmWithPause.ParameterListUpdated += _onParamListUpdated;

            // 初回も同期を試みる
            SyncPane0FromMask902();
        }

        /// <summary>
        /// Detaches the parameter-list handler on close. It is safe to call twice, because the
        /// field is null after the first call.
        /// </summary>
        private void UnhookParameterListSync()
        {
            if (_onParamListUpdated == null)
            {
                return;
            }
            if (_vm is GraphViewModelWithIoPauseBase vmWithPause)
            {
                try { vmWithPause.ParameterListUpdated -= _onParamListUpdated; } catch { }
            }
            _onParamListUpdated = null;
        }

        /// <summary>
        /// 取得パラメータ 902 のビットから信号選択を作り、9 以降の現在の選択は残して代表グラフへ適用する。
        /// </summary>
        private void SyncPane0FromMask902()
        {
            // Skipped once disposed, during capture (the running mask was just sent), and before
            // any pane exists.
            if (IsDisposed)
            {
                return;
            }
            if (Capturing)
            {
                return; // 波形取得中は選択を触らない
            }
            if (_panes.Length == 0)
            {
                return;
            }

            // -1 means the list, entry 902 or its number is missing. In that case pane 0 is left
            // untouched.
            int mask902 = ReadCurrentCachedMask902();
            if (mask902 < 0)
            {
                return;
            }
            // Repeated updates with the same value are ignored, so the user's later edits to pane
            // 0 are not overwritten each time the list refreshes.
            if (mask902 == _lastSyncedMask902)
            {
                return;
            }
            // Recorded before the pane checks, so a value that could not be applied is not retried
            // until it changes.
            _lastSyncedMask902 = mask902;

            var pane0 = _panes[0];
            if (pane0 == null || pane0.IsDisposed)
            {
                return;
            }

            int[] currentSel;
            try { currentSel = pane0.GetSelection() ?? Array.Empty<int>(); }
            catch { return; }

            // Signal indices taken from the mask bits, which can only describe signals 0 to 8.
            int[] fromMask = GraphMask902.BuildEnabledBitOrder(mask902);
            var picked = new System.Collections.Generic.HashSet<int>(fromMask);
            // 902 で表せない 9 以降は現在の選択を残す
            var gaugeFromMask = currentSel.Where(s => s > 8).ToList();
            // Merged, without duplicates and sorted. For example, mask signals {0,1,4} with
            // current selection {1,2,9,10} give [0,1,4,9,10]: signal 2 drops out because the mask
            // lacks it, and 9 and 10 survive.
            int[] merged = picked.Concat(gaugeFromMask).Distinct().OrderBy(s => s).ToArray();

            // If setting the selection throws, the new value stays recorded as synced. Pane 0 is
            // not updated until a different value arrives.
            try { pane0.SetSelection(merged); }
            catch { /* 描画競合時は次回同期に任せる */ }
        }

        /// <summary>
        /// Reads entry 902 of the view model's current parameter list as an invariant integer,
        /// after trimming. It returns -1 when that is not possible and otherwise keeps the low nine
        /// bits, one for each signal 0 to 8. For example, 1043 gives 1043 &amp; 511 = 19.
        /// </summary>
        private int ReadCurrentCachedMask902()
        {
            if (_vm is not GraphViewModelWithIoPauseBase vmWithPause)
            {
                return -1;
            }
            var list = vmWithPause.CurrentParameterList;
            int idx = 902;
            if (list == null || (uint)idx >= (uint)list.Count)
            {
                return -1;
            }
            if (!int.TryParse((list[idx] ?? "").Trim(),
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out int value))
            {
                return -1;
            }
            // Bits 9 and above are dropped, so the mask never names signals 9 or 10.
            return value & 0x1FF;
        }

        private void ImportCsv()
        {
            // Import is ignored during capture, so a loaded file cannot replace a live session.
            if (Capturing)
            {
                return;
            }

            using var ofd = new OpenFileDialog
            {
                Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*",
                Multiselect = false,
            };

            if (ofd.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // Only an accepted dialog reaches the loader. Cancelling leaves the current display as
            // it is.
            LoadCsvAndShow(ofd.FileName);
        }

        /// <summary>
        /// Load order matters. The data is loaded first, then the graph count rebuilds the panes,
        /// then the selections, trigger settings and hits are restored, and only then does the
        /// session go to the panes and get drawn. An error text from the view model stops
        /// everything after step 1.
        /// </summary>
        private void LoadCsvAndShow(string path)
        {
            if (Capturing)
            {
                return;
            }

            // CSV 読込直前に、旧セッション表示と前回の計測状態を初期化する
            try { ClearVisualForNewRun(); } catch { }

            // 1) CSV を読み込んで表示セットを作る
            var err = _vm.LoadCsvForBrowse(path);
            if (err != "OK")
            {
                // The view model's error text is shown directly, and the panes stay cleared.
                lblState.Text = err;
                return;
            }

            // 2) グラフ数・選択信号・トリガを UI/VM へ反映
            var meta = ReadGraphCsvMeta(path);

            // グラフ数を反映（ペインを再構築）
            if (meta.GraphCount >= 1 && meta.GraphCount <= 4)
            {
                try
                {
                    // The suppress flag lets the graph-count handler rebuild the panes without
                    // saving or restoring the old selections, which the file's selections replace
                    // next. Choosing the count already selected raises no change event, so the
                    // panes are then not rebuilt.
                    _suppressPaneStateRestore = true;
                    cboGraphCount.SelectedItem = meta.GraphCount.ToString();
                }
                catch { }
                finally
                {
                    _suppressPaneStateRestore = false;
                }
            }

            // For CSV import, apply exactly what the CSV says (do not fill defaults when missing).
            if (meta.PaneSelections.Count > 0)
            {
                // Apply per-pane selections as-is.
                foreach (var kv in meta.PaneSelections)
                {
                    int ix = kv.Key;
                    // Indices outside the current panes are skipped. For example, #PANE,3 in a
                    // file with two graphs does nothing.
                    if ((uint)ix >= (uint)_panes.Length)
                    {
                        continue;
                    }

                    try { _panes[ix].SetSelection(kv.Value); } catch { }
                }
            }
            else
            {
                // Legacy CSV（#COLS）で選択が無い場合もデフォルト補完しない
                try
                {
                    if (_panes.Length > 0)
                    {
                        // Without #PANE lines, the view model's column list goes to pane 0 as it
                        // is, and other panes keep their rebuilt state.
                        _panes[0].SetSelection(_vm.CsvCols);
                    }
                }
                catch { }
            }

            // 選択が復元された時点で、トリガ対象の可否を再適用する
            UpdateTriggerAvailabilityFromSelection();

            // 3) トリガ設定（サイン別）を復元
            if (meta.HasTrigger)
            {
                // Only signals that have a #TRIG line are overwritten. The others keep their
                // current settings.
                try
                {
                    for (int sig = 0; sig < SignalCount; sig++)
                    {
                        if (meta.TriggerBySig.TryGetValue(sig, out var v))
                        {
                            var s = _trigger[sig];
                            s.Enabled = v.Enabled;
                            s.Level = v.Level;
                            s.Slope = v.Slope;
                        }
                    }
                }
                catch { }
            }

            // 4) トリガ結果を UI へ反映
            try
            {
                // The file's hits replace all current ones. _hitNo ends at the largest No read,
                // not at the number of hits.
                _hits.Clear();
                _hitNo = 0;
                for (int i = 0; i < meta.Hits.Count; i++)
                {
                    var h = meta.Hits[i];
                    _hits.Add(h);
                    if (h.No > _hitNo)
                    {
                        _hitNo = h.No;
                    }
                }

                // An open trigger form is cleared and refilled so it matches the file. A closed
                // one gets the list when it next opens.
                if (_triggerForm is not null && !_triggerForm.IsDisposed)
                {
                    _triggerForm.ResetResults();
                    for (int i = 0; i < _hits.Count; i++)
                    {
                        _triggerForm.AddHit(_hits[i]);
                    }
                }
            }
            catch { }

            // The session goes to the panes after all selections are final, and the states are
            // saved so a later graph-count change keeps what the file set.
            ApplyBrowseSessionToPanes();
            SavePaneStates();

            // 続けてアラーム情報も表示する
            try
            {
                var alarms = _vm.AlarmSessionStore;
                // Alarm events loaded with the file are plotted on every pane, the same as after a
                // live stop.
                if (alarms is not null && alarms.Count > 0)
                {
                    for (int i = 0; i < _panes.Length; i++)
                    {
                        _panes[i]?.PlotAlarmTexts(alarms);
                    }
                }
            }
            catch { }

            // CSV 読込直後から、現在の表示範囲で波形を表示する
            ShowBrowseSessionImmediately();

            if (_triggerForm is not null && !_triggerForm.IsDisposed)
            {
                _triggerForm.ApplyRunState(capturing: false, hasData: _vm.CanExport);
            }

            UpdateTriggerButtonText();
            UpdateUiState();

            // Set last, replacing the Ready or Stopped text that UpdateUiState just wrote.
            lblState.Text = "読込完了";
        }

        /// <summary>
        /// Draws each pane's current time window ending at the session's last sample, so a loaded
        /// file is visible without scrolling. It does nothing during capture, without an exportable
        /// session, or when the session is empty.
        /// </summary>
        private void ShowBrowseSessionImmediately()
        {
            if (Capturing)
            {
                return;
            }

            if (!_vm.CanExport)
            {
                return;
            }

            var samples = _vm.SessionStore;
            if (samples is null || samples.Count == 0)
            {
                return;
            }

            long latestTimeMs;
            try
            {
                latestTimeMs = samples[samples.Count - 1].TimeMs;
            }
            catch
            {
                return;
            }

            for (int i = 0; i < _panes.Length; i++)
            {
                var p = _panes[i];
                if (p is null || p.IsDisposed)
                {
                    continue;
                }

                int winMs;
                try { winMs = p.WindowMs; }
                catch { winMs = 15000; }

                // The window ends at the last sample and is clamped to start at 0. For example,
                // last time 42000 with a 15000 ms window shows 27000..42000, while last time 8000
                // shows 0..15000.
                long start = Math.Max(0, latestTimeMs - Math.Max(1, winMs));
                long end = start + Math.Max(1, winMs);

                try { p.ShowWindow(samples, start, end, null); }
                catch { }
            }
        }

        /// <summary>
        /// Scans only lines starting with '#' and skips data rows. Matching is case-insensitive and
        /// by prefix, so #COLS, #ALARM and the version line are ignored here. A read error ends the
        /// scan and returns what was collected so far.
        /// </summary>
        private GraphCsvMeta ReadGraphCsvMeta(string path)
        {
            var inv = CultureInfo.InvariantCulture;
            var meta = new GraphCsvMeta();

            try
            {
                // ReadLines reads the file lazily, so an I/O error in the middle of the file lands
                // in the catch with a partly filled result.
                foreach (var raw in File.ReadLines(path))
                {
                    var line = (raw ?? "").Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    if (!line.StartsWith("#", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    if (line.StartsWith("#GRAPHCOUNT", StringComparison.OrdinalIgnoreCase))
                    {
                        var parts = line.Split(',');
                        if (parts.Length >= 2 && int.TryParse(parts[1].Trim(), NumberStyles.Integer, inv, out int gc))
                        {
                            meta.GraphCount = gc;
                        }
                        continue;
                    }

                    if (line.StartsWith("#PANE", StringComparison.OrdinalIgnoreCase))
                    {
                        // #PANE,0,1,2,6
                        var parts = line.Split(',');
                        // Example: "#PANE,0,1,2,6" gives pane 0 the selection [1,2,6]. Values
                        // outside 0 to 10 or that are not numbers are dropped, and "#PANE,1" gives
                        // pane 1 an empty selection.
                        if (parts.Length >= 2 && int.TryParse(parts[1].Trim(), NumberStyles.Integer, inv, out int pane))
                        {
                            var l = new List<int>(8);
                            for (int i = 2; i < parts.Length; i++)
                            {
                                if (int.TryParse(parts[i].Trim(), NumberStyles.Integer, inv, out int s) && (uint)s < (uint)SignalCount)
                                {
                                    l.Add(s);
                                }
                            }

                            meta.PaneSelections[pane] = l.Distinct().ToArray();
                        }
                        continue;
                    }

                    // Must be tested before #TRIG, because "#TRIGGER" also starts with "#TRIG" and
                    // would otherwise be read as a malformed #TRIG line.
                    if (line.StartsWith("#TRIGGER", StringComparison.OrdinalIgnoreCase))
                    {
                        meta.HasTrigger = true;
                        continue;
                    }

                    if (line.StartsWith("#TRIG", StringComparison.OrdinalIgnoreCase))
                    {
                        // #TRIG,<sig>,<enabled 0/1>,<level>,<slope>
                        var parts = line.Split(',');
                        if (parts.Length >= 5
                            && int.TryParse(parts[1].Trim(), NumberStyles.Integer, inv, out int sig)
                            && (uint)sig < (uint)SignalCount)
                        {
                            // Only "1" enables. An unparsable level becomes 0, because TryParse
                            // writes 0 on failure. A slope other than Falling or Both becomes
                            // Rising.
                            bool enabled = parts[2].Trim() == "1";
                            double level = 0;
                            _ = double.TryParse(parts[3].Trim(), NumberStyles.Float, inv, out level);

                            string slopeText = parts[4].Trim();
                            TriggerSlope slope = slopeText.Equals("Falling", StringComparison.OrdinalIgnoreCase)
                                ? TriggerSlope.Falling
                                : slopeText.Equals("Both", StringComparison.OrdinalIgnoreCase)
                                    ? TriggerSlope.Both
                                    : TriggerSlope.Rising;

                            meta.TriggerBySig[sig] = (enabled, level, slope);
                        }
                        continue;
                    }

                    if (line.StartsWith("#HIT", StringComparison.OrdinalIgnoreCase))
                    {
                        // #HIT,<no>,<timeMs>,<sigIndex>,<pos>,<displaySec>
                        var parts = line.Split(',');
                        // All six fields are needed, and no, time and signal must parse or the
                        // line is dropped. An unknown position becomes Center.
                        if (parts.Length >= 6
                            && int.TryParse(parts[1].Trim(), NumberStyles.Integer, inv, out int no)
                            && long.TryParse(parts[2].Trim(), NumberStyles.Integer, inv, out long timeMs)
                            && int.TryParse(parts[3].Trim(), NumberStyles.Integer, inv, out int sigIndex))
                        {
                            string posText = parts[4].Trim();
                            ObservePosition pos = posText.Equals("Pre", StringComparison.OrdinalIgnoreCase)
                                ? ObservePosition.Pre
                                : posText.Equals("Post", StringComparison.OrdinalIgnoreCase)
                                    ? ObservePosition.Post
                                    : ObservePosition.Center;

                            double observeSec = 5.0;
                            // A failed parse leaves 0, not 5.0, because TryParse overwrites the
                            // value. OnTriggerResultSelected then falls back to 5 seconds for any
                            // value that is not positive.
                            _ = double.TryParse(parts[5].Trim(), NumberStyles.Float, inv, out observeSec);

                            meta.Hits.Add(new TriggerHit
                            {
                                No = no,
                                TimeMs = timeMs,
                                SigIndex = sigIndex,
                                ObservePosition = pos,
                                DisplayTimeSec = observeSec,
                            });
                        }
                        continue;
                    }
                }
            }
            catch
            {
                // 読み取り失敗時はそこまでの meta を返す
            }

            return meta;
        }

        private void ExportCsv()
        {
            // Export needs a session from a stopped run or a loaded file, the same condition that
            // enables the button.
            if (!_vm.CanExport)
            {
                return;
            }

            using var sfd = new SaveFileDialog
            {
                Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*",
                AddExtension = true,
                DefaultExt = "csv",
                FileName = _vm.SuggestedExportFileName,
            };

            if (sfd.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            try
            {
                // The view model writes the data first. The metadata is appended afterwards, so a
                // failure in the view model skips the metadata, and any exception leaves whatever
                // was written on disk.
                _vm.ExportCsvTo(sfd.FileName);
                AppendGraphCsvMeta(sfd.FileName);
            }
            catch (Exception ex)
            {
                // 失敗はメッセージで通知する
                MessageBox.Show(this, ex.Message, AppText.Dialog_Title_Graph, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            UpdateUiState();
        }

        /// <summary>
        /// Appends the metadata block after the view model's CSV, in the formats ReadGraphCsvMeta
        /// parses: graph count, one #PANE line per pane, trigger settings and hits when any trigger
        /// is enabled, then alarm events. Errors are swallowed, so the data already written stays.
        /// </summary>
        private void AppendGraphCsvMeta(string path)
        {
            try
            {
                var inv = CultureInfo.InvariantCulture;
                // UTF-8 without a byte order mark, because the text is appended to an existing
                // file and a mark in the middle would end up in the data.
                using var w = new StreamWriter(path, append: true, encoding: new UTF8Encoding(false));

                // The blank line separates the metadata from the last data row. The reader skips
                // empty lines.
                w.WriteLine();
                w.WriteLine("#TalteVikGraphMeta,1");

                var cols = _vm.CsvCols;
                if (cols is not null && cols.Length > 0)
                {
                    w.WriteLine("#COLS," + string.Join(",", cols.Select(x => x.ToString(inv))));
                }

                // グラフ数
                w.WriteLine("#GRAPHCOUNT," + _panes.Length.ToString(inv));

                // ペインごとの選択信号（pane=0..）
                for (int pane = 0; pane < _panes.Length; pane++)
                {
                    // A pane that cannot report its selection is written as empty instead of
                    // stopping the export.
                    int[] sel = Array.Empty<int>();
                    try { sel = _panes[pane]?.GetSelection() ?? Array.Empty<int>(); }
                    catch { }

                    sel = sel.Where(s => (uint)s < (uint)SignalCount).Distinct().ToArray();
                    // An empty pane still gets a "#PANE,n" line, so a reload restores it as empty
                    // instead of keeping stale signals.
                    if (sel.Length == 0)
                    {
                        w.WriteLine("#PANE," + pane.ToString(inv));
                        continue;
                    }

                    w.WriteLine("#PANE," + pane.ToString(inv) + "," + string.Join(",", sel.Select(x => x.ToString(inv))));
                }

                // トリガ設定（サイン別）
                if (_trigger is not null && _trigger.AnyEnabled)
                {
                    // Trigger settings and hits are written only when some trigger is enabled.
                    // With every trigger off, hits from the run are not saved.
                    w.WriteLine("#TRIGGER,1");

                    for (int sig = 0; sig < SignalCount; sig++)
                    {
                        var s = _trigger[sig];
                        string enabled = s.Enabled ? "1" : "0";
                        // Up to eight decimals, with no exponent and no trailing zeros. For
                        // example, 1.5 becomes "1.5" and 0.000000001 becomes "0".
                        string level = s.Level.ToString("0.########", inv);
                        // The enum name is written, which matches the "Falling" and "Both" names
                        // the reader looks for. Any other name reads back as Rising.
                        string slope = s.Slope.ToString();
                        w.WriteLine("#TRIG," + sig.ToString(inv) + "," + enabled + "," + level + "," + slope);
                    }

                    // トリガ結果（観測時刻/観測位置も復元できるようにする）
                    for (int i = 0; i < _hits.Count; i++)
                    {
                        var h = _hits[i];
                        w.WriteLine(
                            "#HIT," +
                            h.No.ToString(inv) + "," +
                            h.TimeMs.ToString(inv) + "," +
                            h.SigIndex.ToString(inv) + "," +
                            h.ObservePosition.ToString() + "," +
                            h.DisplayTimeSec.ToString("0.########", inv));
                    }
                }

                // アラーム値（オプション）
                var alarms = _vm.AlarmSessionStore;
                // Alarm events are always appended when present. ReadGraphCsvMeta does not parse
                // #ALARM lines.
                if (alarms is not null && alarms.Count > 0)
                {
                    for (int i = 0; i < alarms.Count; i++)
                    {
                        var a = alarms[i];
                        w.WriteLine(
                            "#ALARM," +
                            a.TimeMs.ToString(inv) + "," +
                            a.AlarmBitsRise.ToString(inv) + "," +
                            a.LimitBitsRise.ToString(inv) + "," +
                            a.AlarmSub.ToString(inv) + "," +
                            a.AlarmValue.ToString(inv));
                    }
                }
            }
            catch
            {
                // 書き足しに失敗しても元の CSV は残す
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The finalizer path only passes on to the base class.
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }

            // 別スレッドからの Dispose は UI スレッドへ回す
            if (!IsInDesignMode && IsHandleCreated && InvokeRequired)
            {
                try
                {
                    BeginInvoke(new System.Action(() =>
                    {
                        try
                        {
                            components?.Dispose();
                            base.Dispose(disposing: true);
                        }
                        catch
                        {
                            // ignore
                        }
                    }));
                }
                catch
                {
                    // ignore
                }
                return;
            }

            if (components != null)
            {
                components.Dispose();
            }
            base.Dispose(true);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            tlpRoot = new System.Windows.Forms.TableLayoutPanel();
            pnlTopBar = new System.Windows.Forms.Panel();
            lblSamplingNotice = new System.Windows.Forms.Label();
            lblConn = new System.Windows.Forms.Label();
            pnlHeader = new System.Windows.Forms.Panel();
            tlpHeader = new System.Windows.Forms.TableLayoutPanel();
            tlpHeaderLeft = new System.Windows.Forms.TableLayoutPanel();
            lblGraphCount = new System.Windows.Forms.Label();
            cboGraphCount = new System.Windows.Forms.ComboBox();
            tlpCommandButtons = new System.Windows.Forms.TableLayoutPanel();
            btnImport = new System.Windows.Forms.Button();
            btnTrigger = new System.Windows.Forms.Button();
            btnStart = new System.Windows.Forms.Button();
            btnStop = new System.Windows.Forms.Button();
            btnExport = new System.Windows.Forms.Button();
            lblState = new System.Windows.Forms.Label();
            tlpBody = new System.Windows.Forms.TableLayoutPanel();
            tlpRoot.SuspendLayout();
            pnlTopBar.SuspendLayout();
            pnlHeader.SuspendLayout();
            tlpHeader.SuspendLayout();
            tlpHeaderLeft.SuspendLayout();
            tlpCommandButtons.SuspendLayout();
            SuspendLayout();
            // 
            // tlpRoot
            // 
            tlpRoot.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            tlpRoot.ColumnCount = 1;
            tlpRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpRoot.Controls.Add(pnlTopBar, 0, 0);
            tlpRoot.Controls.Add(pnlHeader, 0, 1);
            tlpRoot.Controls.Add(tlpBody, 0, 2);
            tlpRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpRoot.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            tlpRoot.Location = new System.Drawing.Point(0, 0);
            tlpRoot.Margin = new System.Windows.Forms.Padding(0);
            tlpRoot.Name = "tlpRoot";
            tlpRoot.RowCount = 3;
            tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
            tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpRoot.Size = new System.Drawing.Size(1100, 800);
            tlpRoot.TabIndex = 0;
            // 
            // pnlTopBar
            // 
            pnlTopBar.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            pnlTopBar.Controls.Add(lblSamplingNotice);
            pnlTopBar.Controls.Add(lblConn);
            pnlTopBar.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlTopBar.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            pnlTopBar.Location = new System.Drawing.Point(0, 0);
            pnlTopBar.Margin = new System.Windows.Forms.Padding(0);
            pnlTopBar.Name = "pnlTopBar";
            pnlTopBar.Size = new System.Drawing.Size(1100, 29);
            pnlTopBar.TabIndex = 0;
            pnlTopBar.Tag = "bar:header";
            // 
            // lblSamplingNotice
            // 
            lblSamplingNotice.AutoEllipsis = true;
            lblSamplingNotice.BackColor = System.Drawing.Color.Transparent;
            lblSamplingNotice.Dock = System.Windows.Forms.DockStyle.Right;
            lblSamplingNotice.Font = new System.Drawing.Font("Yu Gothic UI", 9F);
            lblSamplingNotice.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            lblSamplingNotice.Location = new System.Drawing.Point(480, 0);
            lblSamplingNotice.Margin = new System.Windows.Forms.Padding(0);
            lblSamplingNotice.Name = "lblSamplingNotice";
            lblSamplingNotice.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            lblSamplingNotice.Size = new System.Drawing.Size(620, 29);
            lblSamplingNotice.TabIndex = 1;
            lblSamplingNotice.Tag = "bar:header role:sampling-note";
            lblSamplingNotice.Text = "サンプリング周期は1 ms設定です。実際の受信周期はボーレートや取得パラメータに応じて変化します。";
            lblSamplingNotice.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblSamplingNotice.Visible = false;
            // 
            // lblConn
            // 
            lblConn.AutoEllipsis = true;
            lblConn.BackColor = System.Drawing.Color.Transparent;
            lblConn.Dock = System.Windows.Forms.DockStyle.Left;
            lblConn.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            lblConn.Location = new System.Drawing.Point(0, 0);
            lblConn.Margin = new System.Windows.Forms.Padding(0);
            lblConn.Name = "lblConn";
            lblConn.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            lblConn.Size = new System.Drawing.Size(240, 29);
            lblConn.TabIndex = 0;
            lblConn.Tag = "bar:header role:conn";
            lblConn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlHeader
            // 
            pnlHeader.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            pnlHeader.Controls.Add(tlpHeader);
            pnlHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlHeader.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            pnlHeader.Location = new System.Drawing.Point(0, 29);
            pnlHeader.Margin = new System.Windows.Forms.Padding(0);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new System.Drawing.Size(1100, 60);
            pnlHeader.TabIndex = 1;
            // 
            // tlpHeader
            // 
            tlpHeader.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            tlpHeader.ColumnCount = 2;
            tlpHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 250F));
            tlpHeader.Controls.Add(tlpHeaderLeft, 0, 0);
            tlpHeader.Controls.Add(lblState, 1, 0);
            tlpHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpHeader.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            tlpHeader.Location = new System.Drawing.Point(0, 0);
            tlpHeader.Margin = new System.Windows.Forms.Padding(0);
            tlpHeader.Name = "tlpHeader";
            tlpHeader.Padding = new System.Windows.Forms.Padding(8, 10, 8, 8);
            tlpHeader.RowCount = 1;
            tlpHeader.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpHeader.Size = new System.Drawing.Size(1100, 60);
            tlpHeader.TabIndex = 0;
            // 
            // tlpHeaderLeft
            // 
            tlpHeaderLeft.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            tlpHeaderLeft.ColumnCount = 3;
            tlpHeaderLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tlpHeaderLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tlpHeaderLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpHeaderLeft.Controls.Add(lblGraphCount, 0, 0);
            tlpHeaderLeft.Controls.Add(cboGraphCount, 1, 0);
            tlpHeaderLeft.Controls.Add(tlpCommandButtons, 2, 0);
            tlpHeaderLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpHeaderLeft.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            tlpHeaderLeft.Location = new System.Drawing.Point(8, 10);
            tlpHeaderLeft.Margin = new System.Windows.Forms.Padding(0);
            tlpHeaderLeft.Name = "tlpHeaderLeft";
            tlpHeaderLeft.RowCount = 1;
            tlpHeaderLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpHeaderLeft.Size = new System.Drawing.Size(834, 42);
            tlpHeaderLeft.TabIndex = 0;
            // 
            // lblGraphCount
            // 
            lblGraphCount.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblGraphCount.AutoSize = true;
            lblGraphCount.BackColor = System.Drawing.Color.Transparent;
            lblGraphCount.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            lblGraphCount.Location = new System.Drawing.Point(0, 11);
            lblGraphCount.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            lblGraphCount.Name = "lblGraphCount";
            lblGraphCount.Size = new System.Drawing.Size(104, 19);
            lblGraphCount.TabIndex = 0;
            lblGraphCount.Text = "表示するグラフ数";
            // 
            // cboGraphCount
            // 
            cboGraphCount.Anchor = System.Windows.Forms.AnchorStyles.Left;
            cboGraphCount.BackColor = System.Drawing.Color.White;
            cboGraphCount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cboGraphCount.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            cboGraphCount.Location = new System.Drawing.Point(110, 9);
            cboGraphCount.Margin = new System.Windows.Forms.Padding(0, 0, 12, 0);
            cboGraphCount.Name = "cboGraphCount";
            cboGraphCount.Size = new System.Drawing.Size(70, 25);
            cboGraphCount.TabIndex = 1;
            // 
            // tlpCommandButtons
            // 
            tlpCommandButtons.ColumnCount = 5;
            tlpCommandButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlpCommandButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlpCommandButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlpCommandButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlpCommandButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlpCommandButtons.Controls.Add(btnImport, 0, 0);
            tlpCommandButtons.Controls.Add(btnTrigger, 1, 0);
            tlpCommandButtons.Controls.Add(btnStart, 2, 0);
            tlpCommandButtons.Controls.Add(btnStop, 3, 0);
            tlpCommandButtons.Controls.Add(btnExport, 4, 0);
            tlpCommandButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpCommandButtons.Location = new System.Drawing.Point(192, 0);
            tlpCommandButtons.Margin = new System.Windows.Forms.Padding(0);
            tlpCommandButtons.Name = "tlpCommandButtons";
            tlpCommandButtons.RowCount = 1;
            tlpCommandButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpCommandButtons.Size = new System.Drawing.Size(642, 42);
            tlpCommandButtons.TabIndex = 2;
            // 
            // btnImport
            // 
            btnImport.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            btnImport.Dock = System.Windows.Forms.DockStyle.Fill;
            btnImport.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            btnImport.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnImport.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnImport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnImport.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            btnImport.Location = new System.Drawing.Point(0, 0);
            btnImport.Margin = new System.Windows.Forms.Padding(0);
            btnImport.Name = "btnImport";
            btnImport.Size = new System.Drawing.Size(128, 42);
            btnImport.TabIndex = 0;
            btnImport.Tag = "role:cmd-send theme:border=always";
            btnImport.Text = "データ読込";
            btnImport.UseVisualStyleBackColor = false;
            // 
            // btnTrigger
            // 
            btnTrigger.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            btnTrigger.Dock = System.Windows.Forms.DockStyle.Fill;
            btnTrigger.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            btnTrigger.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnTrigger.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnTrigger.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnTrigger.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            btnTrigger.Location = new System.Drawing.Point(128, 0);
            btnTrigger.Margin = new System.Windows.Forms.Padding(0);
            btnTrigger.Name = "btnTrigger";
            btnTrigger.Size = new System.Drawing.Size(128, 42);
            btnTrigger.TabIndex = 1;
            btnTrigger.Tag = "role:cmd-send theme:border=always";
            btnTrigger.Text = "トリガ";
            btnTrigger.UseVisualStyleBackColor = false;
            // 
            // btnStart
            // 
            btnStart.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            btnStart.Dock = System.Windows.Forms.DockStyle.Fill;
            btnStart.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            btnStart.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnStart.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnStart.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            btnStart.Location = new System.Drawing.Point(256, 0);
            btnStart.Margin = new System.Windows.Forms.Padding(0);
            btnStart.Name = "btnStart";
            btnStart.Size = new System.Drawing.Size(128, 42);
            btnStart.TabIndex = 2;
            btnStart.Tag = "role:cmd-send theme:border=always";
            btnStart.Text = "スタート";
            btnStart.UseVisualStyleBackColor = false;
            // 
            // btnStop
            // 
            btnStop.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            btnStop.Dock = System.Windows.Forms.DockStyle.Fill;
            btnStop.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            btnStop.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnStop.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnStop.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            btnStop.Location = new System.Drawing.Point(384, 0);
            btnStop.Margin = new System.Windows.Forms.Padding(0);
            btnStop.Name = "btnStop";
            btnStop.Size = new System.Drawing.Size(128, 42);
            btnStop.TabIndex = 3;
            btnStop.Tag = "role:cmd-send theme:border=always";
            btnStop.Text = "ストップ";
            btnStop.UseVisualStyleBackColor = false;
            // 
            // btnExport
            // 
            btnExport.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            btnExport.Dock = System.Windows.Forms.DockStyle.Fill;
            btnExport.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            btnExport.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnExport.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            btnExport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnExport.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            btnExport.Location = new System.Drawing.Point(512, 0);
            btnExport.Margin = new System.Windows.Forms.Padding(0);
            btnExport.Name = "btnExport";
            btnExport.Size = new System.Drawing.Size(130, 42);
            btnExport.TabIndex = 4;
            btnExport.Tag = "role:cmd-send theme:border=always";
            btnExport.Text = "データ出力";
            btnExport.UseVisualStyleBackColor = false;
            // 
            // lblState
            // 
            lblState.AutoEllipsis = true;
            lblState.BackColor = System.Drawing.Color.Transparent;
            lblState.Dock = System.Windows.Forms.DockStyle.Fill;
            lblState.Font = new System.Drawing.Font("Yu Gothic UI", 14F, System.Drawing.FontStyle.Bold);
            lblState.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            lblState.Location = new System.Drawing.Point(842, 10);
            lblState.Margin = new System.Windows.Forms.Padding(0);
            lblState.Name = "lblState";
            lblState.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
            lblState.Size = new System.Drawing.Size(250, 42);
            lblState.TabIndex = 7;
            lblState.Text = "Ready";
            lblState.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tlpBody
            // 
            tlpBody.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            tlpBody.ColumnCount = 2;
            tlpBody.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlpBody.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlpBody.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpBody.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            tlpBody.Location = new System.Drawing.Point(0, 89);
            tlpBody.Margin = new System.Windows.Forms.Padding(0);
            tlpBody.Name = "tlpBody";
            tlpBody.Padding = new System.Windows.Forms.Padding(8);
            tlpBody.RowCount = 2;
            tlpBody.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlpBody.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlpBody.Size = new System.Drawing.Size(1100, 711);
            tlpBody.TabIndex = 2;
            // 
            // GraphView
            // 
            AllowDrop = true;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            ClientSize = new System.Drawing.Size(1100, 800);
            Controls.Add(tlpRoot);
            Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Margin = new System.Windows.Forms.Padding(0);
            MinimumSize = new System.Drawing.Size(800, 480);
            Name = "GraphView";
            ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
            TabText = "Graph";
            Text = "Graph";
            tlpRoot.ResumeLayout(false);
            pnlTopBar.ResumeLayout(false);
            pnlHeader.ResumeLayout(false);
            tlpHeader.ResumeLayout(false);
            tlpHeaderLeft.ResumeLayout(false);
            tlpHeaderLeft.PerformLayout();
            tlpCommandButtons.ResumeLayout(false);
            ResumeLayout(false);
        }



        #endregion

        /// <summary>
        /// Container for designer components. Null when the designer added none, hence the null
        /// checks in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;
        private System.Windows.Forms.TableLayoutPanel tlpRoot;
        private System.Windows.Forms.Panel pnlTopBar;
        private System.Windows.Forms.Label lblConn;
        private System.Windows.Forms.Label lblSamplingNotice;
        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.TableLayoutPanel tlpHeader;
        private System.Windows.Forms.TableLayoutPanel tlpHeaderLeft;
        private System.Windows.Forms.TableLayoutPanel tlpCommandButtons;
        private System.Windows.Forms.TableLayoutPanel tlpBody;
        private System.Windows.Forms.Label lblGraphCount;
        private System.Windows.Forms.ComboBox cboGraphCount;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnTrigger;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Label lblState;

        private Button? _hintIcon;
        private ToolTip? _hintTip;
        /// <summary>
        /// ToolTip reports no visible state of its own, so this flag tracks whether the popup was
        /// shown by hand.
        /// </summary>
        private bool _hintShown;

        /// <summary>
        /// Creates the help button once and places it directly on the form, outside the table
        /// layout, in the bottom-right corner. It is moved again on every form or body resize, and
        /// any open popup closes on resize.
        /// </summary>
        private void EnsureHintIcon()
        {
            if (_hintIcon is not null)
            {
                return;
            }

            _hintIcon = new Button
            {
                AutoSize = false,
                Width = 24,
                Height = 24,
                Text = UiText.GraphView_Hint_Help_Title,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false,
                BackColor = System.Drawing.Color.FromArgb(247, 250, 252),
                ForeColor = System.Drawing.Color.FromArgb(32, 32, 32),
                Font = new System.Drawing.Font(Font.FontFamily, 10F, System.Drawing.FontStyle.Bold),
                Cursor = Cursors.Help,
                TabStop = false,
                Tag = "role:cmd-send theme:border=always",
            };

            // The longest possible auto-pop delay keeps the hover tooltip up until the pointer
            // leaves.
            _hintTip = new ToolTip
            {
                AutoPopDelay = int.MaxValue,
                InitialDelay = 200,
                ReshowDelay = 200,
                ShowAlways = true,
            };
            _hintTip.SetToolTip(_hintIcon, UiText.GraphView_Hint_Help_Tooltip);

            // A click opens or closes the popup. Losing focus closes it, so it does not linger
            // after the user clicks elsewhere.
            _hintIcon.Click += (_, __) => ToggleHintPopup();
            _hintIcon.LostFocus += (_, __) => HideHintPopup();

            // 右下に配置
            Controls.Add(_hintIcon);
            // Brought to the front because it overlaps the docked layout and would otherwise be
            // hidden behind it.
            _hintIcon.BringToFront();
            ReposHintIcon();
            Resize += (_, __) =>
            {
                ReposHintIcon();
                HideHintPopup();
            };
            tlpBody.Resize += (_, __) =>
            {
                ReposHintIcon();
                HideHintPopup();
            };
        }

        private void ToggleHintPopup()
        {
            if (_hintIcon is null || _hintTip is null)
            {
                return;
            }
            if (_hintShown)
            {
                HideHintPopup();
            }
            else
            {
                ShowHintPopup();
            }
        }

        private void ShowHintPopup()
        {
            if (_hintIcon is null || _hintTip is null)
            {
                return;
            }
            try
            {
                // アイコンの横に吹き出しを出す
                _hintTip.Show(UiText.GraphView_Hint_Help_Tooltip ?? "", _hintIcon, new System.Drawing.Point(_hintIcon.Width + 4, 0));
                // Marked shown only after Show succeeds, so a failed show does not make the next
                // click try to hide it.
                _hintShown = true;
            }
            catch { }
        }

        private void HideHintPopup()
        {
            if (_hintIcon is null || _hintTip is null)
            {
                return;
            }
            try { _hintTip.Hide(_hintIcon); } catch { }
            // Cleared even if Hide threw, so the next click tries to show again.
            _hintShown = false;
        }

        private void ReposHintIcon()
        {
            if (_hintIcon is null)
            {
                return;
            }
            try
            {
                // The icon stays 12 px from the right and bottom edges, clamped at 0. For example,
                // an 1100 x 800 client area with a 24 px icon places it at (1064, 764).
                int x = ClientSize.Width - _hintIcon.Width - 12;
                int y = ClientSize.Height - _hintIcon.Height - 12;
                _hintIcon.Location = new System.Drawing.Point(Math.Max(0, x), Math.Max(0, y));
                _hintIcon.BringToFront();
            }
            catch { }
        }

        public override void SetHeaderConnectionText(string text)
        {
            // Stored raw so ApplyUiTextCore and a newly opened trigger form can apply it again.
            _connectionHeaderValue = text ?? "";

            try
            {
                lblConn.Text = Domain.ValueObjects.ConnectionHeaderText.Normalize(_connectionHeaderValue);
            }
            catch
            {
                // If normalising fails, the raw text is shown instead of leaving the label stale.
                lblConn.Text = _connectionHeaderValue;
            }

            if (_triggerForm is not null && !_triggerForm.IsDisposed)
            {
                try { _triggerForm.SetHeaderConnectionText(_connectionHeaderValue); }
                catch { }
            }
        }

        private void SetupHeaderUi()
        {
            // グラフ数（1〜4）
            cboGraphCount.Items.Clear();
            // Only "1" to "4" are offered. GetSelectedGraphCount also clamps to that range.
            cboGraphCount.Items.AddRange(new object[] { "1", "2", "3", "4" });
            // Set before the change handler is attached, so it causes no rebuild. The constructor
            // builds the panes itself.
            cboGraphCount.SelectedIndex = 0;
            // Changing the count saves the current pane states, rebuilds the panes, restores the
            // states by index, recomputes trigger availability, then shows the stored session and
            // alarms again when stopped. During a CSV load the suppress flag skips the save and
            // restore.
            cboGraphCount.SelectedIndexChanged += (_, __) =>
            {
                // Ignored during capture. The combo box is disabled then, so this only guards a
                // change made from code.
                if (Capturing)
                {
                    return;
                }

                // 現在の状態を保存 → 構築 → 復元
                if (!_suppressPaneStateRestore)
                {
                    SavePaneStates();
                }

                BuildPanes(GetSelectedGraphCount());

                if (!_suppressPaneStateRestore)
                {
                    RestorePaneStates();
                }

                UpdateTriggerAvailabilityFromSelection();
                UpdateUiState();

                if (!Capturing)
                {
                    ApplyBrowseSessionToPanes();
                    PlotAlarmTextsToPanesIfAny();
                }
            };

            // データ読込・トリガ・スタート・ストップ・データ出力 は常時表示でバー幅を分担し、クリックで操作する。
            // データ出力だけ「構築済みデータあり」のときのみ使用可。
            btnImport.Click += (_, __) => ImportCsv();
            // 二重登録を避けるため一度外してから登録する
            btnTrigger.Click -= BtnTrigger_Click;
            // Removed first so the handler is never attached twice if this setup runs again.
            btnTrigger.Click += BtnTrigger_Click;
            btnStart.Click += async (_, __) => await StartCaptureAsync();
            btnStop.Click += async (_, __) => await StopCaptureAsync();
            btnExport.Click += (_, __) => ExportCsv();

            // 初期ステート（running/export の可否を反映）
            btnStop.Enabled = false;
            // Export starts disabled until a stopped run or a CSV load gives the view model a
            // session.
            btnExport.Enabled = false;

            UpdateTriggerButtonText();
            UpdateUiState();
            // Applied once here and again by ApplyUiTextCore when the language changes.
            UpdateSamplingNoticeText();

            // 説明ボタン（右下固定）
            EnsureHintIcon();
        }

        private void BtnTrigger_Click(object? sender, EventArgs e)
        {
            OpenTriggerForm();
        }

        private void UpdateSamplingNoticeText()
        {
            // The sampling notice is visible only in HighSpeed mode. In Safe mode it is hidden and
            // emptied.
            bool highSpeed = _selectedMode == GraphCaptureMode.HighSpeed;
            lblSamplingNotice.Visible = highSpeed;
            lblSamplingNotice.Text = highSpeed ? UiText.GraphView_Header_SafeSamplingNotice : string.Empty;
        }

        private void UpdateTriggerButtonText()
        {
            // トリガが有効ならボタン表示で ON を示す
            bool on = _trigger.AnyEnabled;
            btnTrigger.Text = on ? UiText.GraphView_Button_TriggerEnabled : UiText.GraphView_Button_Trigger;
        }

        /// <summary>
        /// Reuses an open trigger form or creates one, then refreshes its connection text, signal
        /// availability, full hit list and run state each time before showing it. It is shown
        /// floating in the same dock panel when one exists, and any error while opening is
        /// swallowed.
        /// </summary>
        private void OpenTriggerForm()
        {
            try
            {
                if (_triggerForm is null || _triggerForm.IsDisposed)
                {
                    _triggerForm = new TriggerForm(GetSignalNames(), _trigger);
                    // On close, the result handler is detached and the field set to null, so the
                    // next open creates a fresh form instead of using a disposed one.
                    _triggerForm.FormClosed += (_, __) =>
                    {
                        // 閉じたら購読を解除する
                        if (_triggerForm is not null)
                        {
                            try { _triggerForm.ResultSelected -= OnTriggerResultSelected; } catch { }
                        }
                        _triggerForm = null;
                    };

                    _triggerForm.ResultSelected += OnTriggerResultSelected;
                }

                _triggerForm.SetHeaderConnectionText(_connectionHeaderValue);

                // 表示直前に可否を再適用
                UpdateTriggerAvailabilityFromSelection();

                // Cleared and refilled on every open so the form matches _hits even if hits
                // arrived while it was closed.
                _triggerForm.ResetResults();
                for (int i = 0; i < _hits.Count; i++)
                {
                    _triggerForm.AddHit(_hits[i]);
                }

                _triggerForm.ApplyRunState(capturing: Capturing, hasData: _vm.CanExport);

                // グラフ画面と同様にドックへ追加し、浮動表示する
                var targetDock = _triggerForm.DockPanel ?? DockPanel;
                if (targetDock is not null)
                {
                    var owner = targetDock.FindForm() ?? FindForm();
                    if (owner is not null)
                    {
                        // Floating bounds are worked out from the owner window when one can be
                        // found. Otherwise the dock library places the floating form itself.
                        var initialBounds = BuildInitialFloatBounds(owner, _triggerForm, 0, 0);
                        _triggerForm.Show(targetDock, initialBounds);
                    }
                    else
                    {
                        _triggerForm.Show(targetDock, WeifenLuo.WinFormsUI.Docking.DockState.Float);
                    }
                }
                else
                {
                    _triggerForm.Show(this);
                }

                _triggerForm.Activate();
                _triggerForm.BringToFront();
            }
            catch
            {
                // ignore
            }
        }

        private void UpdateUiState()
        {
            // 構築済みデータありは「記録/CSV が使える」ことと同等（停止直後か、CSV 読み込み直後）。
            btnExport.Enabled = _vm.CanExport;
            // During capture the label always reads Capturing, whatever the export state.
            if (Capturing)
            {
                lblState.Text = UiText.GraphView_State_Capturing;
                return;
            }

            // Stopped means a stored session exists (after a stop or a CSV load). Ready means
            // there is nothing to browse.
            lblState.Text = _vm.CanExport ? UiText.GraphView_State_Stopped : UiText.GraphView_State_Ready;
        }
        public override void ApplyThemeCore(UiThemePalette p)
        {
            base.ApplyThemeCore(p);

            // Keep GraphView aligned with the active theme so themed panes and controls do not inherit stale Light-only colors.
            var theme = Theme.Current;
            // Only Dark gets the dark background. Every other theme uses the light grid
            // background.
            bool isDark = theme == TalteVik.WinUI.Themes.UiTheme.Dark;

            // Form-level background
            BackColor = (isDark ? p.Grid_DarkBack : p.Grid_LightBack);
            ForeColor = p.All_Fore;


            try
            {
                // Null during the constructor's first call, because the icon is created later in
                // SetupHeaderUi.
                if (_hintIcon is not null)
                {
                    _hintIcon.BackColor = isDark
                        ? p.Grid_DarkBack
                        : System.Drawing.Color.FromArgb(247, 250, 252);
                    // The icon's light background stays fixed instead of following the palette, so
                    // it matches the command buttons' designer color.
                    _hintIcon.ForeColor = p.All_Fore;
                }
            }
            catch { }
        }

        protected override void ApplyUiTextCore()
        {
            // The tab text follows the window title so a docked tab shows the translated name.
            Text = AppText.Dialog_Title_Graph;
            TabText = Text;

            lblGraphCount.Text = UiText.GraphView_Label_GraphCount;

            btnImport.Text = UiText.GraphView_Button_Import;
            btnStart.Text = UiText.GraphView_Button_Start;
            btnStop.Text = UiText.GraphView_Button_Stop;
            btnExport.Text = UiText.GraphView_Button_Export;

            // state は canExport/capturing に依存するため、現在の状態から再同期
            try { UpdateUiState(); } catch { }

            // ペインのシグナル名を更新する
            ApplyUiTextToPanes();

            // Trigger ボタンは状態表示も含むため再評価
            try { UpdateTriggerButtonText(); } catch { }

            // トリガ一覧（別ダイアログ）も再翻訳
            try
            {
                if (_triggerForm is not null && !_triggerForm.IsDisposed)
                {
                    _triggerForm.ApplyUiText();
                }
            }
            catch { }

            // The connection text is re-applied so its normalised form follows the new language.
            // This also forwards it to the trigger form.
            try { SetHeaderConnectionText(_connectionHeaderValue); } catch { }

            try { UpdateSamplingNoticeText(); } catch { }

            try
            {
                if (_hintIcon is not null)
                {
                    _hintIcon.Text = UiText.GraphView_Hint_Help_Title;
                    _hintTip?.SetToolTip(_hintIcon, UiText.GraphView_Hint_Help_Tooltip);
                }
            }
            catch { }
        }

        private void ApplyUiTextToPanes()
        {
            // Names are indexed by signal number. Both the panes and the view model's CSV headers
            // get the same array.
            var names = GetSignalNames();

            try
            {
                for (int i = 0; i < _panes.Length; i++)
                {
                    _panes[i]?.ApplyUiText(names);
                }
            }
            catch { }

            // CSV 側の信号名も差し替える
            try
            {
                // The view model's CSV signal names are replaced too, so an export after a
                // language switch uses the new names.
                _vm?.SetCsvSignalNames(names);
            }
            catch { }
        }

        /// <summary>
        /// Turns a selected hit into one time window and shows it on every pane. It works only when
        /// stopped with a stored session. The window length comes from DisplayTimeSec (5 s when not
        /// positive), and ObservePosition puts the hit at the end (Pre), start (Post) or middle of
        /// the window.
        /// </summary>
        private void OnTriggerResultSelected(TriggerHit hit)
        {
            if (hit is null)
            {
                return;
            }

            if (Capturing)
            {
                return;
            }

            if (!_vm.CanExport)
            {
                return;
            }

            // 表示時間（秒）から時間窓を決める（未設定なら 5 秒）
            double sec = hit.DisplayTimeSec;
            if (!(sec > 0))
            {
                sec = 5.0;
            }

            // Rounded to whole milliseconds, away from zero, with a minimum of 1. For example,
            // 0.0004 s rounds to 0 and becomes 1 ms.
            long win = (long)Math.Round(sec * 1000.0, MidpointRounding.AwayFromZero);
            if (win <= 0)
            {
                win = 1;
            }

            long pos = hit.TimeMs;
            long start;
            long end;

            if (hit.ObservePosition == ObservePosition.Post)
            {
                // Post starts at the hit, so a 5 s window at 12000 ms shows 12000..17000.
                start = pos;
                end = pos + win;
            }
            else if (hit.ObservePosition == ObservePosition.Pre)
            {
                // Pre ends at the hit, so a 5 s window at 12000 ms shows 7000..12000.
                start = pos - win;
                end = pos;
            }
            else
            {
                // Center puts the hit halfway. For example, 12000 ms with 5000 ms gives
                // 9500..14500, and an odd window such as 5001 ms gives half = 2500 with the extra
                // millisecond after the hit.
                long half = win / 2;
                start = pos - half;
                end = start + win;
            }

            if (start < 0)
            {
                // Only the start is clamped and the end is kept. A Center hit at 1000 ms with 5000
                // ms gives -1500..3500, which becomes 0..3500, a shorter window.
                start = 0;
            }

            if (end <= start)
            {
                // Keeps the window at least 1 ms long. A Pre window clamped at 0 for a hit at time
                // 0 would otherwise be empty.
                end = start + 1;
            }

            // CSV 読込 / 停止後の記録のいずれか
            var store = _vm.SessionStore;
            if (store is null || store.Count == 0)
            {
                return;
            }

            // 全ペインを同じ時間窓で表示する
            for (int i = 0; i < _panes.Length; i++)
            {
                // The hit time is passed along with the window so each pane can mark where the hit
                // is.
                _panes[i]?.ShowWindow(store, start, end, pos);
            }

            // Relaid after all panes have the new window, so axis widths shared across panes use
            // the updated content.
            RelayoutAllPanes();
        }

        private void CloseOwnedTriggerFormNoThrow()
        {
            // The field is set to null before closing, so the FormClosed handler and any re-entry
            // see no form.
            var owned = _triggerForm;
            _triggerForm = null;

            if (owned is null || owned.IsDisposed)
            {
                return;
            }

            try { owned.ResultSelected -= OnTriggerResultSelected; } catch { }

            // HideOnClose を外して確実に閉じる
            try
            {
                // HideOnClose is turned off first so Close really closes the form instead of only
                // hiding it.
                owned.HideOnClose = false;
                owned.Close();
            }
            catch { }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The first close during capture is cancelled. A stop is posted, then the window
            // closes itself again. On that second pass the flag is already set, so this branch is
            // skipped and the close goes ahead.
            if (!_closingAsyncStopInFlight && Capturing)
            {
                e.Cancel = true;
                _closingAsyncStopInFlight = true;
                try
                {
                    BeginInvoke(new System.Action(async () =>
                    {
                        try { await StopCaptureAsync(); } catch { }
                        try { HideOnClose = false; } catch { }
                        try { Close(); } catch { }
                    }));
                }
                catch
                {
                    // If the stop cannot be posted, the close is not cancelled after all, so the
                    // window does not refuse to close forever.
                    try { e.Cancel = false; } catch { }
                }
                return;
            }

            // The trigger form and the parameter-list handler are released before the base close,
            // whichever path led here.
            CloseOwnedTriggerFormNoThrow();
            UnhookParameterListSync();

            // 閉じるときは ViewModel 側の取得も止める
            if (!_closingAsyncStopInFlight)
            {
                try
                {
                    BeginInvoke(new System.Action(async () =>
                    {
                        try { await _vm.StopAsync(CancellationToken.None); }
                        catch { }
                    }));
                }
                catch { }
            }
            base.OnFormClosing(e);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (IsDisposed)
            {
                return;
            }

            // Hiding the window stops acquisition. A capture goes through the full
            // StopCaptureAsync, otherwise only the view model's StopAsync is posted.
            if (!Visible)
            {
                if (Capturing && !_closingAsyncStopInFlight)
                {
                    // The flag is set while this stop runs, so a close that arrives meanwhile is
                    // not cancelled and does not start another stop.
                    _closingAsyncStopInFlight = true;
                    try
                    {
                        BeginInvoke(new System.Action(async () =>
                        {
                            try { await StopCaptureAsync(); }
                            catch { }
                            // Cleared after the stop, so the next close during a later capture
                            // again uses the cancel-and-stop path.
                            _closingAsyncStopInFlight = false;
                        }));
                    }
                    catch
                    {
                        _closingAsyncStopInFlight = false;
                    }
                }
                else
                {
                    try
                    {
                        BeginInvoke(new System.Action(async () =>
                        {
                            try { await _vm.StopAsync(CancellationToken.None); }
                            catch { }
                        }));
                    }
                    catch { }
                }
            }
        }

        private int GetSelectedGraphCount()
        {
            int count = 1;
            // Falls back to 1 if nothing is selected or the item does not parse. Values are then
            // clamped to the range 1 to 4.
            if (cboGraphCount.SelectedItem is string t && int.TryParse(t, out int v))
            {
                count = v;
            }

            return Math.Max(1, Math.Min(4, count));
        }

        /// <summary>
        /// Disposes the current panes after detaching their handlers, then lays out a new table for
        /// the count. Each new pane gets signal availability, the shared trigger config and
        /// handlers. Afterwards the axis layout, detail sides, stored session and relayout are
        /// applied. Selections are not kept here; callers save and restore them around this call.
        /// </summary>
        private void BuildPanes(int count)
        {
            foreach (var p in _panes)
            {
                if (p is not null)
                {
                    p.SelectionChanged -= OnPaneSelectionChanged;
                    p.PaneSwapRequested -= OnPaneSwapRequested;
                    p.Dispose();
                }
            }

            tlpBody.SuspendLayout();
            try
            {
                tlpBody.Controls.Clear();
                tlpBody.ColumnStyles.Clear();
                tlpBody.RowStyles.Clear();

                // レイアウト
                // 1: 1x1
                // 2: 1列x2行
                // 3: 2x2（空セルは表示しない）
                // 4: 2x2
                int cols;
                int rows;
                // Layout: 1 pane fills one cell, 2 stack in one column at 50% height each, and 3
                // or 4 use a 2 x 2 grid with 50% rows and columns.
                if (count <= 1)
                {
                    cols = 1;
                    rows = 1;
                }
                else if (count == 2)
                {
                    cols = 1;
                    rows = 2;
                }
                else
                {
                    cols = 2;
                    rows = 2;
                }

                tlpBody.ColumnCount = cols;
                tlpBody.RowCount = rows;

                float colPct = 100f / cols;
                for (int c = 0; c < cols; c++)
                {
                    tlpBody.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, colPct));
                }

                float rowPct = 100f / rows;
                for (int r = 0; r < rows; r++)
                {
                    tlpBody.RowStyles.Add(new RowStyle(SizeType.Percent, rowPct));
                }

                var newPanes = new GraphPane[count];

                for (int i = 0; i < count; i++)
                {
                    // The layout callback captures newPanes and not _panes. Panes created earlier
                    // in this loop can therefore already measure against the new set, and its
                    // empty slots are skipped.
                    var pane = new GraphPane(
                        getMaxUnitCountVisible: () => GetMaxUnitCountVisible(newPanes),
                        requestRelayout: () => RelayoutAllPanes(),
                        sigNames: GetSignalNames(),
                        toDisplay: _toDisplay);

                    // 構築のたびに信号の可否を適用する
                    pane.SetAlarmSelectable(_paneInitAlarmSelectable);
                    // Availability is configured only when something is restricted or hidden. With
                    // all 11 signals open, the pane's session is just reset.
                    if (_paneInitAvailMask != FullSignalAvailableMask
                        || _paneInitHideUnavailable)
                    {
                        pane.ConfigureSignalAvailability(_paneInitAvailMask, _paneInitHideUnavailable);
                    }
                    else
                    {
                        // 全信号が使える場合はセッションのみリセット
                        pane.ResetSession();
                    }

                    pane.SetTriggerConfig(_trigger);

                    pane.SelectionChanged += OnPaneSelectionChanged;
                    pane.PaneSwapRequested += OnPaneSwapRequested;
                    // Pane swapping is off while capturing, so the pane order cannot change under
                    // live plotting.
                    pane.SetPaneSwapEnabled(!Capturing);

                    // 配置
                    if (count == 1)
                    {
                        tlpBody.Controls.Add(pane, 0, 0);
                    }
                    else if (count == 2)
                    {
                        tlpBody.Controls.Add(pane, 0, i);
                    }
                    else if (count == 3)
                    {
                        // With three panes the cell (1,1) stays empty: 0 goes top-left, 1
                        // top-right and 2 bottom-left.
                        if (i == 0)
                        {
                            tlpBody.Controls.Add(pane, 0, 0);
                        }
                        else if (i == 1)
                        {
                            tlpBody.Controls.Add(pane, 1, 0);
                        }
                        else
                        {
                            tlpBody.Controls.Add(pane, 0, 1);
                        }
                    }
                    else
                    {
                        // Four panes fill row by row: 0 at (0,0), 1 at (1,0), 2 at (0,1) and 3 at
                        // (1,1), written as column, row.
                        int r = i / 2;
                        int c = i % 2;
                        tlpBody.Controls.Add(pane, c, r);
                    }

                    newPanes[i] = pane;
                }

                _panes = newPanes;

                // 2行表示時は横軸を下段ペインへ寄せる
                bool xAxisOnBottom = rows == 2;
                for (int i = 0; i < _panes.Length; i++)
                {
                    // With two rows (counts 2 to 4) every pane reserves the x axis space; each
                    // pane draws its own time axis and relays out at once.
                    _panes[i].SetXAxisLayout(xAxisOnBottom, drawAxis: true);
                }

                // 列位置から詳細表示の左右を決める
                UpdatePaneRangeDetailSides();

                // 停止中は保持中の記録/CSV を再投影する
                if (!Capturing)
                {
                    // When stopped, the rebuilt panes get the stored session at once instead of
                    // staying blank.
                    ApplyBrowseSessionToPanes();
                }

                RelayoutAllPanes();
                UpdatePaneSwapEnabled();
            }
            finally
            {
                tlpBody.ResumeLayout(false);
                // Layout runs once after all panes are added, instead of after every Controls.Add.
                tlpBody.PerformLayout();
            }
        }

        /// <summary>
        /// The largest layout unit count among usable panes, at least 1. All panes lay out against
        /// this shared maximum, and panes that are null, disposed or throwing are left out.
        /// </summary>
        private static int GetMaxUnitCountVisible(IEnumerable<GraphPane> panes)
        {
            int max = 1;
            if (panes is null)
            {
                return 1;
            }

            foreach (var p in panes)
            {
                if (p is null || p.IsDisposed)
                {
                    continue;
                }

                int c;
                try { c = p.GetUnitCountForLayout(); }
                catch { continue; }

                if (c > max)
                {
                    max = c;
                }
            }

            return Math.Max(1, max);
        }

        /// <summary>
        /// Asks every pane to lay out again. If one pane throws, the panes after it are skipped for
        /// this pass.
        /// </summary>
        private void RelayoutAllPanes()
        {
            try
            {
                foreach (var p in _panes)
                {
                    p?.Relayout();
                }
            }
            catch { }
        }

        private void OnPaneSelectionChanged()
        {
            // キャプチャ中は無視
            if (Capturing)
            {
                // Selection changes during capture are not applied to the trigger. The panes are
                // locked then anyway.
                return;
            }

            UpdateTriggerAvailabilityFromSelection();
            UpdateUiState();
        }

        /// <summary>
        /// 各ペインのレイアウト上の列から、詳細表示を左右どちらに出すかを設定する（右列は右側）。
        /// </summary>
        private void UpdatePaneRangeDetailSides()
        {
            if (_panes is null || _panes.Length == 0)
            {
                return;
            }

            if (tlpBody is null || tlpBody.IsDisposed)
            {
                return;
            }

            // With a single column every pane shows its range detail on the left.
            bool hasTwoColumns = tlpBody.ColumnCount >= 2;

            foreach (var p in _panes)
            {
                if (p is null || p.IsDisposed)
                {
                    continue;
                }

                GraphPane.RangeDetailSide side = GraphPane.RangeDetailSide.Left;

                if (hasTwoColumns)
                {
                    try
                    {
                        var cellPos = tlpBody.GetPositionFromControl(p);
                        // Panes in the right column show their range detail on the right, so it
                        // opens toward the window edge.
                        if (cellPos.Column >= 1)
                        {
                            side = GraphPane.RangeDetailSide.Right;
                        }
                    }
                    catch { }
                }

                try { p.SetRangeDetailSide(side); }
                catch { }
            }
        }

        /// <summary>
        /// Builds the set of trigger signals from the union of pane selections (DefaultSignals when
        /// none), keeping only indices whose bit is set in _paneInitAvailMask. For example, a union
        /// [1,4,6,10] with bit 10 cleared allows only {1,4,6}.
        /// </summary>
        private void UpdateTriggerAvailabilityFromSelection()
        {
            // 選択中の信号のうち、利用可能なものだけをトリガ対象にする
            var union = CollectUnionSignalsOrDefault();

            var available = new System.Collections.Generic.HashSet<int>();
            int mask = _paneInitAvailMask;
            for (int i = 0; i < union.Length; i++)
            {
                int s = union[i];
                if ((uint)s >= (uint)SignalCount)
                    continue;
                if ((mask & (1 << s)) == 0)
                    continue;
                available.Add(s);
            }

            _trigger.SetAvailable(available);
        }

        /// <summary>
        /// Closes every pane's setting panel. An exception stops the loop for the remaining panes.
        /// </summary>
        private void CloseAllSettingPanels()
        {
            try
            {
                for (int i = 0; i < _panes.Length; i++)
                {
                    _panes[i]?.HideSettingPanel();
                }
            }
            catch { }
        }

        /// <summary>
        /// Fills pane 0 with DefaultSignals only when it is empty. Other panes and non-empty
        /// selections are left alone.
        /// </summary>
        private void ApplyDefaultSelectionIfNeeded()
        {
            // pane0 が空なら既定 3 信号を入れる（起動時用）
            if (_panes.Length == 0)
            {
                return;
            }

            try
            {
                var sel0 = _panes[0].GetSelection();
                if (sel0 is null || sel0.Length == 0)
                {
                    _panes[0].SetSelection(DefaultSignals);
                }
            }
            catch { }
        }

        // -------------------------
        // ペイン状態（選択・Time Window）保持
        // -------------------------
        private readonly GraphPaneState[] _paneStates = new GraphPaneState[] { new GraphPaneState(), new GraphPaneState(), new GraphPaneState(), new GraphPaneState() };
        /// <summary>
        /// Bit s set means signal s can be chosen. The constructor sets it once, and every rebuild
        /// and trigger availability check reuse it.
        /// </summary>
        private int _paneInitAvailMask = FullSignalAvailableMask;
        private string _connectionHeaderValue = "";
        /// <summary>
        /// When true, panes hide the unavailable signals. Otherwise they are left visible.
        /// </summary>
        private bool _paneInitHideUnavailable;
        /// <summary>
        /// Passed to every new pane. It follows the mode and firmware rule for showing the alarm
        /// column.
        /// </summary>
        private bool _paneInitAlarmSelectable;
        /// <summary>
        /// Set only while a CSV load changes the graph count, so the change handler rebuilds
        /// without saving or restoring states.
        /// </summary>
        private bool _suppressPaneStateRestore;
        private EventHandler? _onVmStateChanged;
        /// <summary>
        /// Set while a close or hide stop is in progress. It keeps OnFormClosing from cancelling
        /// again or posting a second stop.
        /// </summary>
        private bool _closingAsyncStopInFlight;
        private Action? _onTriggerChanged;
        private EventHandler? _onParamListUpdated;
        /// <summary>
        /// Starts at -1 so the first valid mask read always applies to pane 0. StartCaptureAsync
        /// overwrites it with the mask sent in HighSpeed.
        /// </summary>
        private int _lastSyncedMask902 = -1;

        /// <summary>
        /// Copies each pane's selection and time window into the slot with the same index, limited
        /// to signals 0 to 10 and without duplicates. Slots beyond the current pane count keep
        /// older values, which are restored when the count grows again.
        /// </summary>
        private void SavePaneStates()
        {
            for (int i = 0; i < _panes.Length && i < _paneStates.Length; i++)
            {
                var pane = _panes[i];
                if (pane is null || pane.IsDisposed)
                {
                    continue;
                }

                int[] sel = Array.Empty<int>();
                int w = 15000;

                // A pane that cannot report its selection saves an empty selection and not its
                // previous one.
                try { sel = pane.GetSelection() ?? Array.Empty<int>(); } catch { }
                try { w = pane.WindowMs; } catch { }

                // 範囲外を除き、重複を除く
                sel = sel
                    .Where(x => (uint)x < (uint)SignalCount)
                    .Distinct()
                    .ToArray();

                _paneStates[i].Selection = sel;
                _paneStates[i].WindowMs = w;
            }
        }

        /// <summary>
        /// Restores the saved slots by index onto the new panes. For example, going from 3 panes to
        /// 1 and back to 3 gives panes 1 and 2 the selections they had before shrinking.
        /// </summary>
        private void RestorePaneStates()
        {
            for (int i = 0; i < _panes.Length && i < _paneStates.Length; i++)
            {
                var pane = _panes[i];
                if (pane is null || pane.IsDisposed)
                {
                    continue;
                }

                var st = _paneStates[i];
                if (st is null)
                {
                    // The four slots are created with the field, so this guard only matters if a
                    // slot is ever replaced with null.
                    continue;
                }

                // Restore windowMs first (selection setting may re-layout)
                try { pane.SetWindowMs(st.WindowMs); } catch { }

                // Always restore selection (len==0 is a valid value)
                try { pane.SetSelection(st.Selection ?? Array.Empty<int>()); } catch { }
            }
        }

        // ---------------------------
        // アラーム表示（停止後/CSV 読込）
        // ---------------------------
        private void PlotAlarmTextsToPanesIfAny()
        {
            // Only for a stopped session. During capture alarm events are drawn per tick from the
            // view model's drain.
            if (Capturing)
            {
                return;
            }

            var alarms = _vm?.AlarmSessionStore;
            if (alarms is null || alarms.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _panes.Length; i++)
            {
                _panes[i]?.PlotAlarmTexts(alarms);
            }
        }

        /// <summary>
        /// Clears the plots, then the hits, the hit counter, the detector's edge state and the
        /// trigger form list. The two steps fail separately, so a plot error does not leave old
        /// hits behind.
        /// </summary>
        private void ClearVisualForNewRun()
        {
            try
            {
                for (int i = 0; i < _panes.Length; i++)
                {
                    _panes[i]?.ClearPlot();
                }
            }
            catch { }

            try
            {
                _hits.Clear();
                _hitNo = 0;
                _triggerDetector.Reset();
                if (_triggerForm is not null && !_triggerForm.IsDisposed)
                {
                    _triggerForm.ResetResults();
                }
            }
            catch { }
        }

        /// <summary>
        /// Union of all pane selections, limited to 0 to 10, without duplicates and in ascending
        /// order. Panes that are disposed or that throw are skipped.
        /// </summary>
        private int[] CollectUnionSignals()
        {
            var set = new HashSet<int>();

            foreach (var p in _panes)
            {
                if (p is null || p.IsDisposed)
                {
                    continue;
                }

                int[]? sel;
                try { sel = p.GetSelection(); }
                catch { continue; }

                if (sel is null)
                {
                    continue;
                }

                foreach (var s in sel)
                {
                    if ((uint)s < (uint)SignalCount)
                    {
                        set.Add(s);
                    }
                }
            }

            return set.OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Never returns empty. With no selection anywhere the capture and trigger use
        /// DefaultSignals.
        /// </summary>
        private int[] CollectUnionSignalsOrDefault()
        {
            var union = CollectUnionSignals();
            if (union.Length > 0)
            {
                return union;
            }

            return DefaultSignals;
        }

        private void ApplyBrowseSessionToPanes()
        {
            // Panes get the stored session only when stopped with an exportable one. Otherwise
            // they get null, which clears any previous browse session.
            var store = (!Capturing && _vm.CanExport) ? _vm.SessionStore : null;

            foreach (var p in _panes)
            {
                p?.SetBrowseSession(store);
            }
        }

        private void UpdatePaneSwapEnabled()
        {
            // Swapping is allowed exactly when not capturing. This is called on every view model
            // state change.
            var enabled = !Capturing;

            try
            {
                foreach (var p in _panes)
                {
                    p?.SetPaneSwapEnabled(enabled);
                }
            }
            catch { }
        }

        /// <summary>
        /// Swaps the table cells of two distinct panes, then rebuilds _panes in row-then-column
        /// order so indices follow positions. The saved states are then overwritten to match. For
        /// example, swapping the first and last of four panes gives the order old3, old1, old2,
        /// old0.
        /// </summary>
        private void OnPaneSwapRequested(GraphPane? src, GraphPane? dst)
        {
            if (Capturing)
            {
                return;
            }

            if (src is null || dst is null)
            {
                return;
            }

            if (ReferenceEquals(src, dst))
            {
                return;
            }

            if (tlpBody is null || tlpBody.IsDisposed)
            {
                return;
            }

            TableLayoutPanelCellPosition srcPos, dstPos;
            try
            {
                srcPos = tlpBody.GetPositionFromControl(src);
                dstPos = tlpBody.GetPositionFromControl(dst);
            }
            catch
            {
                return; // レイアウト外
            }

            // Negative cell coordinates mean the pane has no fixed cell, so there is no position
            // to swap with.
            if (srcPos.Row < 0 || srcPos.Column < 0)
            {
                return;
            }

            if (dstPos.Row < 0 || dstPos.Column < 0)
            {
                return;
            }

            tlpBody.SuspendLayout();
            try
            {
                // Each pane is placed in the other's cell. If this throws, the layout is resumed
                // unchanged and the array is still rebuilt from whatever positions are current.
                tlpBody.SetCellPosition(src, dstPos);
                tlpBody.SetCellPosition(dst, srcPos);
            }
            catch
            {
                // TableLayout 側の制約に当たった場合は何もしない（安全側）
            }
            finally
            {
                tlpBody.ResumeLayout(performLayout: true);
            }

            // 内部配列を TableLayout の現在の配置から再構成
            RebuildPanesArrayFromLayout();

            // 位置変更後の状態に保存を更新（安全側の再同期）
            SavePaneStates();

            RelayoutAllPanes();
            // Detail sides are recomputed because a pane may have changed columns.
            UpdatePaneRangeDetailSides();
        }

        /// <summary>
        /// Rebuilds _panes from the panes present in the table, sorted by row and then column. With
        /// three panes the cells (0,0), (1,0) and (0,1) become indices 0, 1 and 2. If no pane has a
        /// valid cell, the old array is kept.
        /// </summary>
        private void RebuildPanesArrayFromLayout()
        {
            if (tlpBody is null || tlpBody.IsDisposed)
            {
                return;
            }

            try
            {
                var controls = tlpBody.Controls.OfType<GraphPane>().ToArray();

                // 行→列でソートして _panes を更新
                var rebuilt = controls
                    .Select(p => new { Pane = p, Pos = tlpBody.GetPositionFromControl(p) })
                    .Where(x => x.Pos.Row >= 0 && x.Pos.Column >= 0)
                    .OrderBy(x => x.Pos.Row)
                    .ThenBy(x => x.Pos.Column)
                    .Select(x => x.Pane)
                    .ToArray();

                if (rebuilt.Length > 0)
                {
                    _panes = rebuilt;
                }
            }
            catch { }
        }

        /// <summary>
        /// Same as the designer's client size. Both the DI constructor and the float-size override
        /// use it.
        /// </summary>
        private static readonly System.Drawing.Size DefaultFloatClientSize = new System.Drawing.Size(1100, 800);

        // 起動時の既定信号（現在位置・現在速度・現在電流）
        private static readonly int[] DefaultSignals = new[] { 1, 4, 6 };

    }
}
