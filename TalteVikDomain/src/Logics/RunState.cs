/*
 * Mutable per-run progress shared by RunLoopAsync and its helpers: the current and previous step,
 * the cycle count, interval timing in milliseconds within the minute, and the last rotation speed
 * written.
 */
namespace TalteVik.Domain.Logics;

public sealed partial class ProgramRunEngine
{
    private sealed class RunState
    {
        public int Start;
        public int End;
        public int Step;
        public int PrevStep;
        public int CycleIndex;
        public int LastTickMs;
        public int LastClockMs;
        public int MinuteWrapCount;
        public bool IntervalArmed;
        public long? FinalPrevCurrentPos;
        public int? LastRotSpeedRpm;
        public bool FirstDispatch = true;

        /// <summary>
        /// A/I 行を送信した時刻（分内のミリ秒）。未送信または待機解除後は -1。
        /// 送信直後 200ms は完了判定を保留するのに用いる。
        /// </summary>
        public int MotionSentTickMs = -1;
    }
}
