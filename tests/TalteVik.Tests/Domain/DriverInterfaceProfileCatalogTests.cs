using TalteVik.Domain.Language;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.StaticValues;
using Xunit;

namespace TalteVik.Tests.Domain;

// The interface lists of parameters 100/101 outside developer mode offer ABC Core only when its
// marker was found at start, and only from 301L on (firm code 3010000, or 3010078 up).
public class DriverInterfaceProfileCatalogTests
{
    [Theory]
    [InlineData(true, 3030200, true)]
    [InlineData(true, 3010050, false)]
    [InlineData(false, 3030200, false)]
    public void Abc_core_is_listed_with_the_marker_from_301L_on(bool marker, int firmCode, bool listed)
    {
        AbcCoreInterfaceContext.Initialize(marker);
        try
        {
            Assert.Equal(listed, DriverInterfaceProfileCatalog.GetVisibleProfileItems(false, firmCode).Contains(AppText.DriverIf_Profile_AbcCore));
        }
        finally
        {
            AbcCoreInterfaceContext.Initialize(false);
        }
    }
}
