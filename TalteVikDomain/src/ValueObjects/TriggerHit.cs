/*
 * Records one trigger hit: its sequence number, time in ms, signal index (-1 when none), observe
 * position and a display window that defaults to 5 seconds.
 */
namespace TalteVik.Domain.ValueObjects
{
    public sealed class TriggerHit
    {
        public int No;        // index0..
        public long TimeMs;
        public int SigIndex; // 0..10 / -1
        public ObservePosition ObservePosition;
        public double DisplayTimeSec;

        public TriggerHit()
        {
            No = 0;
            TimeMs = 0;
            SigIndex = -1;
            ObservePosition = ObservePosition.Center;
            DisplayTimeSec = 5.0; // 5秒固定
        }
    }
}
