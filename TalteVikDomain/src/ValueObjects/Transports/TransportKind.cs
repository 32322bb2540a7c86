/*
 * Lists connection transports; None is the default and Offline sits apart at 100.
 */
namespace TalteVik.Domain.ValueObjects.Transports;

public enum TransportKind
{
    None = 0,
    SerialCom,
    EthernetTcp,
    EtherCAT,
    Profinet,
    EtherNetIP,
    Offline = 100,
}
