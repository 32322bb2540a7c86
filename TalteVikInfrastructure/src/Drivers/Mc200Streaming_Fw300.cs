/*
 * Uses the MC200 ASCII polling cycle unchanged. All command resolution, gating and publishing come
 * from Mc200PollingStreamingBase with the given transport and context.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;


namespace TalteVik.Infrastructure.Drivers
{
	public sealed class Mc200Streaming_Fw300 : Mc200PollingStreamingBase
	{
		public Mc200Streaming_Fw300(ICommandTransport transport, ParameterSkipCatalog.ScanContext ctx)
			: base(transport, ctx) { }
	}
}
