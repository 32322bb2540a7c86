using TalteVik.Domain.Logics;
using Xunit;

namespace TalteVik.Tests.Domain;

public class ParameterTextFileIoTests
{
    // Parameter import reads "#no,value" rows under a "Created:" header; other lines are skipped.
    [Fact]
    public void Load_reads_numbered_rows_and_skips_the_rest()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "Created: 01/02/2024 10:00:00\n#12,300\n＃ 5 , -7 \n#3,a,b\n#4,\nno number\n#x,1\n#12,301\n");

            Assert.True(ParameterTextFileIo.LooksLikeParameterText(path));
            var map = ParameterTextFileIo.LoadTextFilePhysNoToValue(path);

            Assert.Equal(new Dictionary<int, string> { [12] = "301", [5] = "-7", [3] = "a,b", [4] = "0" }, map);
        }
        finally { File.Delete(path); }
    }

    // A program file (or any text whose first line is not "#"/"Created:") is not a parameter file.
    [Fact]
    public void LooksLikeParameterText_rejects_a_program_file()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "\n1,2,0,100,False,%\n1,A,1000,50,Inpos\n");
            Assert.False(ParameterTextFileIo.LooksLikeParameterText(path));
        }
        finally { File.Delete(path); }
    }
}
