/*
 * Runs the shared MC200 ASCII polling cycle as it stands. Sequencing, servo gating and publishing
 * are all taken from Mc200PollingStreamingBase with these arguments.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;


namespace TalteVik.Infrastructure.Drivers
{
	public sealed class Mc200Streaming_Fw302_01 : Mc200PollingStreamingBase
	{
		public Mc200Streaming_Fw302_01(ICommandTransport transport, ParameterSkipCatalog.ScanContext ctx)
			: base(transport, ctx) { }
	}
}
