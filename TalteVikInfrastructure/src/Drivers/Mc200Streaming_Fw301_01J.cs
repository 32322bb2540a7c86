/*
 * Uses the MC200 ASCII polling cycle with no changes. Every query, gate and publish rule comes
 * from Mc200PollingStreamingBase with this transport and context.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;


namespace TalteVik.Infrastructure.Drivers
{
	public sealed class Mc200Streaming_Fw301_01J : Mc200PollingStreamingBase
	{
		public Mc200Streaming_Fw301_01J(ICommandTransport transport, ParameterSkipCatalog.ScanContext ctx)
			: base(transport, ctx) { }
	}
}
