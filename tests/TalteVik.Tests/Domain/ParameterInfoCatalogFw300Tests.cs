using System.Globalization;
using System.Threading;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects.Drivers;
using Xunit;

namespace TalteVik.Tests.Domain;

public class ParameterInfoCatalogFw300Tests
{
    // The Parameter job lists each row through ResolveOrReserved: a defined number gets its range
    // and its name in the UI language, a number the firmware lacks (or the table never defines)
    // gets the reserved row.
    [Theory]
    [InlineData(106, "3.02.03B", "en", false, 30000, "Rotation speed")]
    [InlineData(106, "3.02.03B", "ja", false, 30000, "回転速度")]
    [InlineData(17, "3.00", "en", true, 0, "Manufacturer use")]     // driver model number from 301 on
    [InlineData(118, "3.02.03B", "en", true, 0, "Manufacturer use")] // no parameter 118
    public void ResolveOrReserved_gives_range_and_localized_name_or_reserved(
        int no, string firmware, string culture, bool reserved, int max, string name)
    {
        Assert.True(FirmwareVersion.TryParse(firmware, out var fw));
        var ctx = new ParameterInfoCatalog_Fw300.ParameterInfoContext(0, 10, fw, 0, isDeveloperMode: false);
        var saved = Thread.CurrentThread.CurrentUICulture;
        Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
        try
        {
            var info = ParameterInfoCatalog_Fw300.ResolveOrReserved(no, ctx);

            Assert.Equal(reserved, info.IsReservedByMaker);
            Assert.Equal(name, info.NameKey);
            Assert.Equal(reserved ? (int?)null : max, info.NumericRange?.MaxInclusive);
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = saved;
        }
    }
}
