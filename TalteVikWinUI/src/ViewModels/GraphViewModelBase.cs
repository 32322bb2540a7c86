/*
 * Records one capture run of timestamped display samples. Subclasses call PrepareNewRun, then
 * MarkRunStarted, then feed samples, gaps and alarms from a receiving thread, and finish with
 * MarkStopped. Each sample goes into the locked session list and into two concurrent queues: one
 * the UI drains for drawing and one for trigger checks. Alarm records go to their own queue and to
 * a session list that survives Stop. Times become elapsed ticks from the first sample, forced to
 * rise strictly, and their spacing feeds a running mean interval and optional developer metrics.
 * After Stop the session can be exported as CSV or replaced by a loaded CSV, and DiscardTemp or
 * Dispose clears everything and removes the temporary folder.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.ValueObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using DriverBranchEnum = TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch;

namespace TalteVik.WinUI.ViewModels
{
    /// <summary>
    /// Graph 계측·Stop·세션 저장·CSV 교환.
    /// </summary>
    public abstract class GraphViewModelBase : IDisposable
    {
        /// <summary>
        /// Every sample and gap goes into both queues, so draining one for drawing never starves
        /// the trigger check. Both are emptied without the lock at each new run, load and discard.
        /// </summary>
        private readonly ConcurrentQueue<GraphSample10>         _pendingPlot    = new();
        private readonly ConcurrentQueue<GraphSample10>         _pendingTrigger = new();
        private readonly object                                 _sync           = new();
        /// <summary>
        /// Full recording in arrival order, guarded by _sync. Readers always get an array copy, and
        /// the 65536 capacity only presizes the list.
        /// </summary>
        private readonly List<GraphSample10>                    _session        = new(65536);
        private int[]                                           _csvCols        = System.Array.Empty<int>();
        private string                                          _tempCsvPath    = "";
        private string                                          _suggestedExportFileName = "graph";

        protected Func<int, long, double> _toDisplay;
        /// <summary>
        /// Held as int so it can be read and written through Volatile; SignalValueBranch casts it
        /// back to the enum.
        /// </summary>
        private int _signalValueBranchValue;

        private DateTime _runStartUtc;
        private bool     _runStartUtcSet;
        private double?  _measuredSampleIntervalMs;
        private long?    _prevElapsedTicks;
        private long     _dtSumTicks;
        private int      _dtCount;
        /// <summary>
        /// Relative time of the first accepted sample, subtracted from every later time so that the
        /// first sample lands at elapsed zero.
        /// </summary>
        private long     _timeZeroShiftTicks;
        private bool     _timeZeroShiftSet;
        /// <summary>
        /// long.MaxValue means no interval has been measured yet, and the snapshot reports 0 for
        /// min in that case.
        /// </summary>
        private long     _dtMinTicks = long.MaxValue;
        private long     _dtMaxTicks;
        private double   _dtSumSqMs;
        private long     _frameCount;
        private long     _gapCount;
        private bool     _metricsEnabled;

        protected GraphViewModelBase(Func<int, long, double> toDisplay, string[] sigNames)
        {
            // A null converter falls back to casting the raw value to double unchanged.
            _toDisplay = toDisplay ?? ((sig, raw) => raw);
            _sigNames  = sigNames ?? Array.Empty<string>();
        }

        public bool Capturing   => _capturing;
        public bool HasUnsaved  { get; protected set; }
        public bool CanExport
        {
            get
            {
                lock (_sync) return !_capturing && _session.Count > 0;
            }
        }
        public string SuggestedExportFileName
        {
            get
            {
                lock (_sync)
                {
                    string s = _suggestedExportFileName;
                    // A blank stored name, for example one from a loaded CSV, is replaced by a
                    // name built from the current local time, so the result is never empty.
                    return string.IsNullOrWhiteSpace(s) ? BuildSuggestedExportBaseName() : s;
                }
            }
        }
        public string TempCsvPath    { get { lock (_sync) return _tempCsvPath ?? ""; } }
        public IReadOnlyList<GraphSample10> SessionStore
        {
            get
            {
                lock (_sync) return _session.ToArray();
            }
        }
        public double? MeasuredSampleIntervalMs
        {
            get { lock (_sync) return _measuredSampleIntervalMs; }
        }

        /// <summary>G2 세션 CSV Time 열 파싱 실패 프레임 수 (기본 구현은 0).</summary>
        public virtual long ParseFailCount => 0L;

        /// <summary>힙 상세 Expected Rate용 계측 스냅샷. 개발자 ON 녹화 중에만 제공됩니다.</summary>
        public GraphCaptureMetricsSnapshot? CaptureMetricsSnapshot
        {
            get
            {
                lock (_sync)
                {
                    // Returns null outside a capture, or when developer mode was off when
                    // MarkRunStarted ran.
                    if (!_capturing || !_metricsEnabled) return null;
                    bool measured = _dtCount > 0;
                    double mean = measured ? _dtSumTicks / (double)_dtCount / 10_000.0 : 0;
                    double min  = measured && _dtMinTicks != long.MaxValue
                        ? _dtMinTicks / 10_000.0 : 0;
                    double max  = measured ? _dtMaxTicks / 10_000.0 : 0;
                    // Variance is computed as E[x²] − mean², clamped at 0 against rounding.
                    // Example: intervals of 10 ms and 12 ms give mean 11 and 244 / 2 − 121 = 1, so
                    // the deviation is 1 ms.
                    double var  = measured ? Math.Max(0, _dtSumSqMs / _dtCount - mean * mean) : 0;
                    return new GraphCaptureMetricsSnapshot(
                        _frameCount,
                        _gapCount,
                        mean,
                        min,
                        max,
                        Math.Sqrt(var),
                        measured);
                }
            }
        }

        /// <summary>마지막 Stop/DiscardTemp 후 비동기 큐 잔여 제거.</summary>
        private void ClearPendingQueues()
        {
            while (_pendingPlot.TryDequeue(out _)) { }
            while (_pendingTrigger.TryDequeue(out _)) { }
            while (_pendingAlarms.TryDequeue(out _)) { }
        }

        private void ResetRunClockLocked()
        {
            _runStartUtcSet = false;
            _runStartUtc = default;
            _measuredSampleIntervalMs = null;
            _prevElapsedTicks         = null;
            _dtSumTicks               = 0;
            _dtCount                  = 0;
            _timeZeroShiftTicks = 0;
            _timeZeroShiftSet   = false;
            _dtMinTicks               = long.MaxValue;
            _dtMaxTicks               = 0;
            _dtSumSqMs                = 0;
            _frameCount               = 0;
            _gapCount                 = 0;
        }

        /// <summary>
        /// UTC 절대 시각 → 녹화 시작 원점 기준 경과 틱(세션 단조 비감소).
        /// </summary>
        private bool TryGetElapsedTicks(DateTime utcTime, bool allowSetShift, out DateTime utc, out long elapsedTicks)
        {
            // ToUniversalTime treats Unspecified kinds as local, the same as Local ones.
            utc = utcTime.Kind == DateTimeKind.Utc ? utcTime : utcTime.ToUniversalTime();
            lock (_sync)
            {
                // When MarkRunStarted has not set an origin, the first time seen here becomes the
                // origin.
                if (!_runStartUtcSet)
                {
                    _runStartUtc = utc;
                    _runStartUtcSet = true;
                }

                // Gaps and alarms pass allowSetShift false, so any that arrive before the first
                // sample are dropped instead of fixing the time origin.
                if (!_timeZeroShiftSet && !allowSetShift)
                {
                    elapsedTicks = 0;
                    return false;
                }

                long rel = utc.Ticks - _runStartUtc.Ticks;
                elapsedTicks = NormalizeElapsedTicksLocked(rel, allowSetShift);
                return true;
            }
        }

        private void UpdateMeasuredIntervalLocked(long elapsedTicks)
        {
            if (_prevElapsedTicks is long prev)
            {
                long d = elapsedTicks - prev;
                // 100,000,000 ticks is 10 s. Example: samples at 0 and 100,000 ticks add one 10 ms
                // interval, while a 12 s jump is left out of the mean.
                if (d > 0 && d < 100_000_000)    // 10 초 미만만 샘플 간격 통계에 포함
                {
                    _dtSumTicks += d;
                    _dtCount++;
                    _measuredSampleIntervalMs = _dtCount > 0
                        ? (double)_dtSumTicks / _dtCount / 10_000.0
                        : (double?)null;
                    if (_metricsEnabled)
                    {
                        if (d < _dtMinTicks) _dtMinTicks = d;
                        if (d > _dtMaxTicks) _dtMaxTicks = d;
                        double ms = d / 10_000.0;
                        _dtSumSqMs += ms * ms;
                    }
                }
            }
            // Stored even when the delta is rejected, so a long pause is skipped once and
            // measurement resumes from the next sample.
            _prevElapsedTicks = elapsedTicks;
        }

        public virtual void Dispose()
        {
            if (_disposed) return;
            // Set before DiscardTemp runs, so its RaiseChanged returns early and no StateChanged
            // fires during disposal.
            _disposed = true;
            DiscardTemp();
        }

        public DriverBranchEnum SignalValueBranch =>
            (DriverBranchEnum)Volatile.Read(ref _signalValueBranchValue);

        /// <summary>
        /// 채널 값 표시 단위를 화면 타입 표준으로 설정합니다.
        /// 기본 Graph 화면은 RTC, CloseLoop 화면은 CloseLoop을 사용해야 합니다.
        /// </summary>
        public void SetSignalValueBranch(DriverBranchEnum branch)
        {
            // The lambda captures branch, so a later call replaces the converter instead of
            // changing the one already in use.
            SetSignalValueConverter(branch, (sig, raw)
                => TalteVik.Domain.StaticValues.AppRuntimeConfig.GraphSignalValue.RawToDisplay(branch, sig, raw));
        }

        protected void SetSignalValueConverter(
            DriverBranchEnum branch, Func<int, long, double> toDisplay)
        {
            _toDisplay = toDisplay ?? throw new ArgumentNullException(nameof(toDisplay));
            Volatile.Write(ref _signalValueBranchValue, (int)branch);
        }

        /// <summary>Raw long → 화면 단위 double.</summary>
        public double RawToDisplay(int sig, long raw) => _toDisplay(sig, raw);

        /// <summary>
        /// CSV 저장·불러오기에 사용할 신호명을 설정합니다. 비어 있으면 무시합니다.
        /// </summary>
        public void SetCsvSignalNames(string[]? sigNames)
        {
            if (_disposed) return;
            if (sigNames == null || sigNames.Length == 0) return;
            // Copied so that later changes to the caller's array do not alter the names used for
            // export or load.
            lock (_sync) _sigNames = (string[])sigNames.Clone();
            RaiseChanged();
        }

        protected volatile string[] _sigNames;
        protected volatile bool     _capturing;
        protected volatile bool     _disposed;

        public event EventHandler? StateChanged;
        /// <summary>자동 정지 요청 이벤트.</summary>
        public event EventHandler? AutoStopRequested;

        protected void RaiseAutoStopRequested()
        {
            // Subscriber exceptions are swallowed so that they never reach the capture code
            // raising this event.
            try { AutoStopRequested?.Invoke(this, EventArgs.Empty); }
            catch { }
        }

        public abstract Task<string> StartAsync(int mask902, int[] csvCols, CancellationToken ct);
        public abstract Task<string> StopAsync(CancellationToken ct);

        // ---------------------------------------------------------------
        //  UI 소비
        // ---------------------------------------------------------------

        /// <summary>큐에 쌓인 샘플을 dst로 꺼냄. UI 타이머에서 호출.</summary>
        public int DrainSamples(List<GraphSample10> dst, int max = int.MaxValue)
        {
            if (dst is null) return 0;
            int n = 0;
            // Bounded by max so that one UI tick can cap its work; anything left stays queued for
            // the next call.
            while (n < max && _pendingPlot.TryDequeue(out var s)) { dst.Add(s); n++; }
            return n;
        }

        /// <summary>Trigger 검사 전용 — 그리기/세션 저장과 분리.</summary>
        public bool TryDequeueTriggerSample(out GraphSample10 sample)
        {
            return _pendingTrigger.TryDequeue(out sample);
        }

        /// <summary>현재 세션을 CSV로 내보냄. 정지 상태에서만 가능.</summary>
        public void ExportCsvTo(string destPath)
        {
            if (string.IsNullOrWhiteSpace(destPath)) return;
            GraphSample10[] data;
            int[]           cols;
            string[]        sig;
            // Data, columns and names are copied under the lock and the file is written outside
            // it, so capture threads never wait on disk I/O.
            lock (_sync)
            {
                // Returns silently while capturing; nothing is written and HasUnsaved is left
                // unchanged.
                if (_capturing) return;
                data = _session.ToArray();
                cols = _csvCols ?? Array.Empty<int>();
                sig  = (string[])_sigNames.Clone();
            }
            if (data.Length == 0) return;

            GraphCsvIo.WriteCsv(destPath, data, cols, sig);
            HasUnsaved = false;
            RaiseChanged();
        }

        /// <summary>
        /// 저장하지 않는 경우에만 호출. 임시 파일을 삭제하고 세션 버퍼를 비웁니다.
        /// 저장 필요 여부(HasUnsaved)는 이 메서드가 판단하지 않습니다.
        /// </summary>
        public void DiscardTemp()
        {
            // The queues are emptied first, outside the lock, so the UI cannot drain samples of
            // the run being discarded.
            ClearPendingQueues();
            string temp;
            lock (_sync)
            {
                _session.Clear();
                _csvCols = Array.Empty<int>();
                ResetRunClockLocked();
                temp = _tempCsvPath ?? "";
                _tempCsvPath = "";
                _alarmSession.Clear();
            }
            HasUnsaved = false;
            if (!string.IsNullOrWhiteSpace(temp))
            {
                try
                {
                    // The folder is removed only when it is empty, because a non-recursive delete
                    // fails otherwise. All file errors are swallowed, so discarding never throws.
                    if (File.Exists(temp)) File.Delete(temp);
                    string? dir = Path.GetDirectoryName(temp);
                    if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
                    {
                        try { Directory.Delete(dir, recursive: false); } catch { }
                    }
                }
                catch { }
            }
            RaiseChanged();
        }

        // ---------------------------------------------------------------
        //  내부 도우미
        // ---------------------------------------------------------------

        protected void PrepareNewRun(int[] csvCols)
        {
            ClearPendingQueues();
            string temp = "";
            string suggested = BuildSuggestedExportBaseName();
            try
            {
                // Each run gets a GUID-named folder so runs stay apart while the file keeps the
                // readable suggested name. If the folder cannot be made, a fixed name in the temp
                // root is used.
                string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                    "TalteVik_graph_" + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture));
                Directory.CreateDirectory(dir);
                temp = Path.Combine(dir, suggested + ".csv");
            }
            catch { temp = Path.Combine(Path.GetTempPath(), "TalteVik_graph.csv"); }
            lock (_sync)
            {
                _session.Clear();
                // Cloned so that the caller cannot change the columns used for a later export.
                _csvCols = csvCols == null ? Array.Empty<int>() : (int[])csvCols.Clone();
                ResetRunClockLocked();
                _suggestedExportFileName = suggested;
                _tempCsvPath = temp;
                _alarmSession.Clear();
            }
            HasUnsaved = false;   // Stop 전까지는 저장할 게 없음
            RaiseChanged();
        }

        protected void MarkRunStarted(DateTime startUtc)
        {
            if (_disposed) return;
            lock (_sync)
            {
                // Overrides any origin set from an earlier time, so this becomes the reference for
                // all elapsed ticks of the run.
                _runStartUtc = startUtc.Kind == DateTimeKind.Utc ? startUtc : startUtc.ToUniversalTime();
                _runStartUtcSet = true;
                // Whether metrics are gathered is fixed for the whole run at its start.
                _metricsEnabled = Domain.Runtime.DeveloperModeContext.IsEnabled;
            }
            // Capture turns on only after the origin is set, so the enqueue methods never see an
            // active capture without a start time.
            _capturing = true;
            HasUnsaved = false;
            RaiseChanged();
        }

        private long NormalizeElapsedTicksLocked(long elapsedTicks, bool allowSetShift)
        {
            // Example: with the run starting at T and the first sample at T + 0.5 s, rel is
            // 5,000,000 ticks and becomes the shift. That sample gets 0, and one at T + 0.51 s
            // gets 100,000 ticks (10 ms). Negative values clamp to 0 both before and after the
            // shift.
            if (elapsedTicks < 0) elapsedTicks = 0;
            if (!_timeZeroShiftSet)
            {
                if (!allowSetShift) return 0;
                _timeZeroShiftTicks = elapsedTicks;
                _timeZeroShiftSet = true;
            }
            elapsedTicks -= _timeZeroShiftTicks;
            if (elapsedTicks < 0) elapsedTicks = 0;
            return elapsedTicks;
        }

        protected void EnqueueSampleUtc(DateTime utcTime, long[] raw9)
        {
            if (_disposed) return;
            if (!_capturing) return;
            // At least nine raw values are needed; ConvertRaw10ToDisplay10 pads the rest.
            if (raw9 == null || raw9.Length < 9) return;

            EnqueueSampleCore(utcTime, ConvertRaw10ToDisplay10(raw9));
        }

        /// <summary>
        /// 이미 10채널 표시용 값으로 변환된 샘플 등록.
        /// </summary>
        protected void EnqueueDisplaySampleUtc(DateTime utcTime, double[] display10)
        {
            if (_disposed || !_capturing)
            {
                return;
            }

            EnqueueSampleCore(utcTime, display10);
        }

        private void EnqueueSampleCore(DateTime utcTime, double[] display10)
        {
            if (display10 is null || display10.Length < 9)
            {
                return;
            }

            if (!TryGetElapsedTicks(utcTime, allowSetShift: true, out var utc, out var elapsed))
            {
                return;
            }

            GraphSample10 sample;
            lock (_sync)
            {
                // A time equal to or earlier than the previous entry is bumped to one tick after
                // it, keeping elapsed ticks strictly rising even when stamps arrive out of order.
                if (_prevElapsedTicks is long prev && elapsed <= prev)
                {
                    elapsed = prev + 1;
                }

                sample = new GraphSample10(utc, elapsed, display10);
                _session.Add(sample);
                UpdateMeasuredIntervalLocked(elapsed);
                if (_metricsEnabled) _frameCount++;
            }

            // Enqueued after the lock is released; the trigger queue is filled before the plot
            // queue.
            _pendingTrigger.Enqueue(sample);        // 트리거 검사 큐
            _pendingPlot.Enqueue(sample);           // 그리기 큐
        }

        private double[] ConvertRaw10ToDisplay10(long[] raw10)
        {
            // Eleven slots, where index 10 is the value RewritePreGapInPositionLocked adjusts.
            // With nine raw values, indices 9 and 10 stay 0.0, and inputs longer than 11 are cut
            // off.
            var converted = new double[11];
            int n = System.Math.Min(raw10.Length, converted.Length);
            for (int i = 0; i < n; i++)
                converted[i] = _toDisplay(i, raw10[i]);
            return converted;
        }

        protected void EnqueueGapUtc(DateTime utcTime)
        {
            if (_disposed) return;
            if (!_capturing) return;

            if (!TryGetElapsedTicks(utcTime, allowSetShift: false, out var utc, out var elapsed))
            {
                return;
            }

            GraphSample10 sample;
            lock (_sync)
            {
                if (_prevElapsedTicks is long prev && elapsed <= prev)
                {
                    elapsed = prev + 1;
                }

                // A null display array is what marks this entry as a gap for drawing, rewriting
                // and triggers.
                sample = new GraphSample10(utc, elapsed, (double[]?)null);
                _session.Add(sample);
                // Only the previous time advances and no interval is recorded, so the spacing of
                // the next sample is measured from this gap's time.
                _prevElapsedTicks = elapsed;
                if (_metricsEnabled) _gapCount++;
            }

            _pendingTrigger.Enqueue(sample);
            _pendingPlot.Enqueue(sample);
        }

        protected void MarkStopped()
        {
            // Cleared before the rewrite so that no new sample is appended while the session is
            // being adjusted.
            _capturing = false;
            lock (_sync)
            {
                RewritePreGapInPositionLocked();
                HasUnsaved = _session.Count > 0;
            }
            RaiseChanged();
        }

        private void RewritePreGapInPositionLocked()
        {
            int n = _session.Count;
            // A gap needs a real sample on each side, so fewer than three entries cannot qualify.
            if (n < 3) return;
            for (int i = 0; i < n; i++)
            {
                GraphSample10 sample = _session[i];
                if (sample.Display10 is not null) continue;

                int p = i - 1;
                while (p >= 0 && _session[p].Display10 is null) p--;

                int q = i + 1;
                while (q < n && _session[q].Display10 is null) q++;

                // Gaps at the start or end, with no real sample on one side, are left alone.
                if (p < 0 || q >= n) continue;

                double[]? before = _session[p].Display10;
                double[]? after = _session[q].Display10;
                if (before is null || after is null) continue;
                if (before.Length <= 10 || after.Length <= 10) continue;

                double posBefore = before[10];
                double posAfter = after[10];
                if (posBefore == posAfter) continue;

                // Example: before[10] = 3.0 and after[10] = 5.0 around a gap set the earlier
                // sample's index 10 to 5.0 inside its existing array. A run of consecutive gaps
                // finds the same pair and repeats the same write.
                before[10] = posAfter;
            }
        }

        protected void RaiseChanged()
        {
            if (_disposed) return;
            // Nothing is raised after disposal, and subscriber exceptions are swallowed.
            try { StateChanged?.Invoke(this, EventArgs.Empty); } catch { /* subscriber */ }
        }

        private static string BuildSuggestedExportBaseName()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmm", CultureInfo.InvariantCulture) + "_graph";
        }

        /// <summary>현재 표시·저장에 사용하는 열 index(깊은 복사).</summary>
        public int[] CsvCols
        {
            get { lock (_sync) return _csvCols == null ? Array.Empty<int>() : (int[])_csvCols.Clone(); }
        }

        /// <summary>
        /// 저장·정지된 Graph CSV를 읽어 화면을 갱신합니다(G4/G5).
        /// 실패하면 기존 데이터를 유지하고 실패 코드를 반환합니다.
        /// </summary>
        public string LoadCsvForBrowse(string path)
        {
            if (_disposed) return "DISPOSED";
            if (string.IsNullOrWhiteSpace(path)) return "NO_PATH";
            if (!File.Exists(path)) return "FILE_NOT_FOUND";
            // Failures come back as status strings, not exceptions.
            lock (_sync) { if (_capturing) return "BUSY"; }

            try
            {
                string[] sigNames;
                lock (_sync) sigNames = (string[])_sigNames.Clone();

                // The file is read before any state changes, so a null result, empty columns or an
                // exception leave the current session as it was.
                var loaded = GraphCsvIo.ReadCsv(path, sigNames);
                if (loaded == null) return "CSV_PARSE_FAIL";
                if (loaded.Cols.Length == 0) return "CSV_COLS_EMPTY";

                ClearPendingQueues();
                string oldTemp;
                lock (_sync)
                {
                    _session.Clear();
                    _session.AddRange(loaded.Samples);
                    _csvCols = loaded.Cols;
                    // A loaded file has no temporary copy, so a later DiscardTemp deletes nothing.
                    oldTemp = _tempCsvPath ?? "";
                    _tempCsvPath = "";
                    _suggestedExportFileName = loaded.SuggestedFileName;
                    ResetRunClockLocked();
                    // Replaying the stored elapsed ticks rebuilds MeasuredSampleIntervalMs for the
                    // loaded data. Gap entries take part here, although they add no interval
                    // during live capture.
                    for (int i = 0; i < _session.Count; i++)
                        UpdateMeasuredIntervalLocked(_session[i].ElapsedTicks);
                    _alarmSession.Clear();
                    foreach (GraphCsvIo.GraphAlarmEvent csv in loaded.Alarms)
                    {
                        _alarmSession.Add(new GraphAlarmEvent(
                            csv.UtcTime, csv.TimeMs, csv.AlarmBitsRise, csv.LimitBitsRise,
                            csv.AlarmSub, csv.AlarmValue));
                    }
                }
                HasUnsaved = false;
                if (!string.IsNullOrWhiteSpace(oldTemp))
                {
                    try
                    {
                        if (File.Exists(oldTemp)) File.Delete(oldTemp);
                        string? dir = Path.GetDirectoryName(oldTemp);
                        if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
                        {
                            try { Directory.Delete(dir, recursive: false); } catch { }
                        }
                    }
                    catch { }
                }
                RaiseChanged();
                return "OK";
            }
            catch (Exception ex)
            {
                return "LOAD_FAIL: " + ex.Message;
            }
        }

        // ---------------------------------------------------------------
        //  Graph X축 Alarm/Limit 마커
        // ---------------------------------------------------------------

        /// <summary>
        /// 디바이스 Alarm/Limit(AlarmBitsRise / LimitBitsRise) 또는 HS 알람 상태를
        /// Graph X축 마커로 남기기 위한 이벤트 레코드.
        /// </summary>
        public sealed class GraphAlarmEvent
        {
            /// <summary>
            /// Device form: HsAlarmState stays null, which tells it apart from the HS form, whose
            /// bit fields stay 0.
            /// </summary>
            public GraphAlarmEvent(DateTime utcTime, long timeMs,
                uint alarmBitsRise, uint limitBitsRise, int alarmSub, uint alarmValue)
            {
                UtcTime       = utcTime.Kind == DateTimeKind.Utc ? utcTime : utcTime.ToUniversalTime();
                TimeMs        = timeMs;
                AlarmBitsRise = alarmBitsRise;
                LimitBitsRise = limitBitsRise;
                AlarmSub      = alarmSub;
                AlarmValue    = alarmValue;
            }

            public GraphAlarmEvent(DateTime utcTime, long timeMs, byte hsAlarmState)
            {
                UtcTime = utcTime.Kind == DateTimeKind.Utc ? utcTime : utcTime.ToUniversalTime();
                TimeMs = timeMs;
                HsAlarmState = hsAlarmState;
            }

            public DateTime UtcTime { get; }
            public long TimeMs { get; }
            public uint AlarmBitsRise { get; }
            public uint LimitBitsRise { get; }
            public int AlarmSub { get; }
            public uint AlarmValue { get; }
            public byte? HsAlarmState { get; }
        }

        /// <summary>
        /// The queue feeds the UI markers once per drain, while the list keeps the run's device
        /// alarms until the next run, load or discard.
        /// </summary>
        private readonly ConcurrentQueue<GraphAlarmEvent> _pendingAlarms = new();
        private readonly List<GraphAlarmEvent>            _alarmSession = new(256);

        /// <summary>
        /// 수신 스레드가 Alarm/Limit을 수신할 때 호출.
        /// (UI 타이머가 <see cref="DrainAlarmEvents"/>로 소비해 Graph X축 마커로 기록)
        /// </summary>
        protected void EnqueueAlarmUtc(DateTime utcTime,
            uint alarmBitsRise, uint limitBitsRise, int alarmSub, uint alarmValue)
        {
            if (_disposed) return;
            if (!_capturing) return;
            if (alarmBitsRise == 0 && limitBitsRise == 0) return;   // 새로 뜬 비트가 없으면 마커 불필요

            if (!TryGetElapsedTicks(utcTime, allowSetShift: false, out var utc, out var elapsedTicks))
            {
                return;
            }

            // Elapsed ticks become whole milliseconds, for example 25,000,000 ticks gives 2500,
            // and values at or below zero give 0.
            var rec = new GraphAlarmEvent(utc, elapsedTicks <= 0 ? 0 : elapsedTicks / 10_000L,
                alarmBitsRise, limitBitsRise, alarmSub, alarmValue);
            // Queued for the UI and also added to the session list under the lock, so these
            // markers survive Stop and appear in AlarmSessionStore.
            _pendingAlarms.Enqueue(rec);
            lock (_sync) _alarmSession.Add(rec);
        }

        /// <summary>
        /// HS 화면 전용 — 하위 2비트 중 하나라도 켜진 알람 상태를 마커 큐에 넣습니다.
        /// </summary>
        protected void EnqueueHsAlarmStateUtc(DateTime utcTime, byte hsAlarmState)
        {
            if (_disposed) return;
            if (!_capturing) return;
            // 0x03 keeps the low two bits; a state with neither bit set is ignored.
            if ((hsAlarmState & 0x03) == 0) return;

            if (!TryGetElapsedTicks(utcTime, allowSetShift: false, out var utc, out var elapsedTicks))
            {
                return;
            }

            var rec = new GraphAlarmEvent(utc,
                elapsedTicks <= 0 ? 0 : elapsedTicks / 10_000L, hsAlarmState);
            // Only queued for drawing. Unlike EnqueueAlarmUtc, it is not added to the session
            // list, so AlarmSessionStore does not contain HS states.
            _pendingAlarms.Enqueue(rec);
        }

        /// <summary>UI 1 ms 타이머에서 호출. 큐에 쌓인 Alarm/Limit 이벤트를 꺼내 마커로 기록.</summary>
        public int DrainAlarmEvents(List<GraphAlarmEvent> dst)
        {
            if (dst is null) return 0;
            int n = 0;
            // Unlike DrainSamples there is no limit; every queued event is taken in one call.
            while (_pendingAlarms.TryDequeue(out var ev)) { dst.Add(ev); n++; }
            return n;
        }

        /// <summary>
        /// Stop 후에도 Alarm/Limit 마커를 유지하기 위한
        /// 이번 라운드 녹화(세션)의 이벤트 목록. 명시적 Start(초기화)·DiscardTemp
        /// 시에만 비워지며, 그 전까지는 Stop에서도 보존된다.
        /// </summary>
        public IReadOnlyList<GraphAlarmEvent> AlarmSessionStore
        {
            get { lock (_sync) return _alarmSession.ToArray(); }
        }
    }
}
