/*
 * Builds the streaming port for a drive session, choosing the concrete implementation by the
 * routing's firmware branch. Every implementation receives the command transport; most also
 * receive a scan context built from the routing firmware and code, the connection's interface and
 * model, and the developer-mode flag. An unknown branch throws NotSupportedException with the
 * branch and firmware values in its message.
 */
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;
using static TalteVik.Domain.StaticValues.ParameterSkipCatalog;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Sessions
{
    internal static class DriverStreamingPortFactory
    {
        /// <summary>드라이버 스트리밍 포트 객체를 생성한다(라우팅 계산은 호출자에서 1회 수행한다).</summary>
        public static IDriverStreamingPort Create(
            ConnectDriverSessionSnapshot snap,
            ICommandTransport transport,
            SessionRoutingSnapshot routing,
            bool isDeveloperMode)
        {
            if (snap == null)
                throw new ArgumentNullException(nameof(snap));
            if (transport == null)
                throw new ArgumentNullException(nameof(transport));

            // 스캔(주기 읽기) 모드의 건너뜀 판정에 쓰는 컨텍스트를 만든다.
            ScanContext scanContext = new ScanContext(routing.Firmware, snap.Connection.HighInterface, routing.DriverFirmCode, isDeveloperMode, snap.Connection.DriverModelNo);

            switch (routing.Branch)
            {
                case FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400:
                    // This branch and the Mc200_Fw302_03B branch below take only the transport.
                    return new TalteVik.Infrastructure.Drivers.Mc300Streaming_Fw400(transport);

                case FirmwareVersion.DriverFirmwareBranch.Mc110_Fw000:
                    return new TalteVik.Infrastructure.Drivers.Mc110Streaming_Fw000(transport, scanContext);

                case FirmwareVersion.DriverFirmwareBranch.Mc110_Fw210:
                    return new TalteVik.Infrastructure.Drivers.Mc110Streaming_Fw210(transport, scanContext);

                case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw300:
                    return new TalteVik.Infrastructure.Drivers.Mc200Streaming_Fw300(transport, scanContext);

                case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw301_01J:
                    return new TalteVik.Infrastructure.Drivers.Mc200Streaming_Fw301_01J(transport, scanContext);

                case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_01:
                    return new TalteVik.Infrastructure.Drivers.Mc200Streaming_Fw302_01(transport, scanContext);

                case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B:
                    return new TalteVik.Infrastructure.Drivers.Mc200Streaming_Fw302_03B(transport);

                default:
                    // This case covers every branch value not listed above, so adding a branch
                    // requires a case here.
                    throw new NotSupportedException(
                        $"Unsupported routing branch: {routing.Branch} (fwMain={routing.FirmwareMain}, fw={routing.Firmware})");
            }
        }
    }
}
