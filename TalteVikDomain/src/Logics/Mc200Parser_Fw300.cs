/*
 * Specializes the MC200 polling parser for FW3.00 by supplying only its firmware branch.
 */
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.Logics;

/// <summary>
/// MC200 FW3.00 parser.
/// </summary>
public sealed class Mc200Parser_Fw300 : Mc200PollingParserBase
{
    /// <summary>
    /// All polling and parsing behavior is inherited unchanged from the base class.
    /// </summary>
    protected override DriverFirmwareBranch Branch => DriverFirmwareBranch.Mc200_Fw300;
}
