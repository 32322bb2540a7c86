using TalteVik.Domain.Logics;
using TalteVik.Domain.ValueObjects;
using Xunit;

namespace TalteVik.Tests.Domain;

public class ProgramTextFileIoTests
{
    // The program job loads a text file: a header "start,end,replay,interval,endless,unit" and one
    // row per step "no,mode,position,speed,finish".
    [Fact]
    public void Parse_reads_header_and_steps_and_Format_writes_them_back()
    {
        var text = "2,3,5,250,True,rpm\n1,I,100,10,Inpos\n2,A,-2000,300,Time\n3,#,$O,,\n";
        Assert.True(ProgramTextFileIo.LooksLikeProgramText(text));

        var def = ProgramTextFileIo.Parse(text);

        Assert.Equal((2, 3, 5, 250, true, ProgramSpeedUnit.Rpm),
            (def.StartNo, def.EndNo, def.Replay, def.IntervalMs, def.Infinite, def.SpeedUnit));
        Assert.Equal(200, def.Lines.Count);
        Assert.Equal(new ProgramLine(2, ProgramLineMode.A, "-2000", "300", ProgramFinishMode.Time), def.Lines[1]);
        Assert.Equal(ProgramLineMode.Raw, def.Lines[2].Mode);
        Assert.Equal("$O", def.Lines[2].PositionOrCommand);
        Assert.Equal(ProgramLineMode.None, def.Lines[3].Mode);

        var again = ProgramTextFileIo.Parse(ProgramTextFileIo.Format(def));
        Assert.Equal(def.Lines, again.Lines);
        Assert.Equal(def with { Lines = again.Lines }, again);
    }

    // Files of the older layout have one value per line: start, end, replay, interval, endless,
    // optional unit, then four lines per step (no, position, speed, mode).
    [Fact]
    public void Parse_reads_the_older_one_value_per_line_layout()
    {
        var def = ProgramTextFileIo.Parse("1\n2\n0\n100\nFalse\n1\n500\n20\nI\n2\n0\n20\nA\n");

        Assert.Equal(ProgramSpeedUnit.Percent, def.SpeedUnit);
        Assert.Equal(new ProgramLine(1, ProgramLineMode.I, "500", "20", ProgramFinishMode.Inpos), def.Lines[0]);
        Assert.Equal(new ProgramLine(2, ProgramLineMode.A, "0", "20", ProgramFinishMode.Inpos), def.Lines[1]);
    }

    // Load program file refuses a parameter file: its first non-blank line is a "Created:" header
    // or a "#"/"＃" parameter line.
    [Theory]
    [InlineData("Created: 12/18/2026 04:00:00\n#1,2\n")]
    [InlineData("\n#5,10000\n")]
    [InlineData("＃5,10000\n")]
    public void LooksLikeProgramText_refuses_a_parameter_file(string text)
    {
        Assert.False(ProgramTextFileIo.LooksLikeProgramText(text));
    }
}
