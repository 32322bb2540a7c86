/*
 * Binds the polling parser base to the Mc200_Fw302_01 firmware branch; overriding Branch is its
 * only behaviour.
 */
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.Logics
{
    public sealed class Mc200Parser_Fw302_01 : Mc200PollingParserBase
    {
        protected override DriverFirmwareBranch Branch
            => DriverFirmwareBranch.Mc200_Fw302_01;
    }
}
