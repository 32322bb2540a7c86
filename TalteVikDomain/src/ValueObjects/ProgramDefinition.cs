/*
 * Describes a step program: its run range, replay and interval settings, speed unit and lines,
 * with 200 as the line capacity.
 */
using System.Collections.Generic;

namespace TalteVik.Domain.ValueObjects
{
    public sealed record ProgramDefinition(
        int StartNo,
        int EndNo,
        int Replay,
        int IntervalMs,
        bool Infinite,
        ProgramSpeedUnit SpeedUnit,
        IReadOnlyList<ProgramLine> Lines)
    {
        public const int MaxLines = 200;
        public const string ReadOnlyMarker = "///";

        public static ProgramDefinition CreateDefault()
        {
            var lines = new ProgramLine[MaxLines];
            for (int i = 0; i < MaxLines; i++)
            {
                lines[i] = new ProgramLine(
                    No: i + 1,
                    Mode: ProgramLineMode.None,
                    PositionOrCommand: "",
                    Speed: "",
                    Finish: ProgramFinishMode.Inpos);
            }

            return new ProgramDefinition(
                StartNo: 1,
                EndNo: 2,
                Replay: 0,
                IntervalMs: 100,
                Infinite: false,
                SpeedUnit: ProgramSpeedUnit.Percent,
                Lines: lines);
        }

        public int UsedLineCount
        {
            get
            {
                if (Lines == null) return 0;

                for (int i = Lines.Count - 1; i >= 0; i--)
                {
                    if (!Lines[i].IsEmpty) return i + 1;
                }

                return 0;
            }
        }
    }
}
