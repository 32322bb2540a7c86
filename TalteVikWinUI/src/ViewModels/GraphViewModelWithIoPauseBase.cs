/*
 * Turns changes in the connection's streaming-suppressed flag into gap entries in the recording,
 * so a pause breaks the plotted line instead of joining samples across it. The constructor takes
 * the current flag as baseline and subscribes to suppression and parameter-list events, and
 * Dispose unsubscribes after the base cleanup. Each event rereads the flag, and only a change from
 * the stored value during a capture adds one gap.
 */
using TalteVik.Domain.Repositories.Sessions;
using System;
using System.Collections.Generic;

namespace TalteVik.WinUI.ViewModels
{
    /// <summary>
    /// Stream/IO Pause(<see cref="IConnectionInfoSource.IsStreamingSuppressed"/>) 에지를
    /// <see cref="GraphViewModelBase"/>에 <b>synthetic gap</b>으로 넘긴다.
    ///
    /// Raw NaN 센티널 대신 <c>Display10 == null</c> sample을 큐에 넣어
    /// 연결선만 끊고 Y축 autoscale/Trigger에서 제외한다.
    ///
    /// ConnectionInfo 참조는 생성자 주입이며 Composition passthrough를 받지 않는다.
    /// </summary>
    public abstract class GraphViewModelWithIoPauseBase : GraphViewModelBase
    {
        private readonly IConnectionEventSource _events;
        private volatile bool _streamingSuppressed;

        protected IConnectionInfoSource Info { get; }

        /// <summary>최신 CurrentParameterList가 갱신되었을 때 발행.</summary>
        public event EventHandler? ParameterListUpdated;

        protected GraphViewModelWithIoPauseBase(
            IConnectionInfoSource info,
            IConnectionEventSource events,
            Func<int, long, double> toDisplay,
            string[] sigNames)
            : base(toDisplay, sigNames)
        {
            Info = info ?? throw new ArgumentNullException(nameof(info));
            _events = events ?? throw new ArgumentNullException(nameof(events));
            // This baseline makes the first event add a gap only if the flag really differs from
            // its value at construction.
            _streamingSuppressed = Info.IsStreamingSuppressed;
            _events.StreamingSuppressionChanged += OnStreamingSuppressionChanged;
            _events.ParameterListUpdated += OnParameterListUpdated;
        }

        public override void Dispose()
        {
            base.Dispose();
            _events.StreamingSuppressionChanged -= OnStreamingSuppressionChanged;
            _events.ParameterListUpdated -= OnParameterListUpdated;
        }

        /// <summary>화면 하단 Device Parameter grid용 현재 파라미터 리스트.</summary>
        public IReadOnlyList<string> CurrentParameterList => Info.CurrentParameterList;

        private void OnParameterListUpdated(object? sender, EventArgs e)
        {
            if (_disposed) return;
            try { ParameterListUpdated?.Invoke(this, EventArgs.Empty); }
            catch { /* 구독 오류가 수신·캡처 경로로 번지지 않음 */ }
        }

        protected void ResetStreamingGapState()
        {
            // Adopts the current flag as baseline without adding a gap, so changes made before
            // this call never produce one later.
            _streamingSuppressed = Info.IsStreamingSuppressed;
        }

        /// <summary>
        /// false↔true 에지마다 캡처 중이면 gap 1건 enqueue.
        /// </summary>
        protected void ObserveStreamingSuppressionEdge(DateTime utcTime)
        {
            // The event argument is not used; the flag is read from Info. A gap that comes before
            // the first sample is dropped by EnqueueGapUtc.
            bool now = Info.IsStreamingSuppressed;
            bool prev = _streamingSuppressed;
            if (now == prev) return;

            // Stored even when not capturing, so a pause that begins between runs is not reported
            // as an edge later.
            _streamingSuppressed = now;
            if (_capturing)
            {
                EnqueueGapUtc(utcTime);
            }
        }

        private void OnStreamingSuppressionChanged(object? sender, bool suppressed)
        {
            if (_disposed) return;
            ObserveStreamingSuppressionEdge(DateTime.UtcNow);
        }

    }
}
