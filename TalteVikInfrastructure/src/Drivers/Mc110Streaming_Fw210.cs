/*
 * Binds the MC110 polling cycle with includeEspd on, so each kick adds $Espd, a servo-gated $Edev
 * and the one-time parameter 36 query.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;


namespace TalteVik.Infrastructure.Drivers
{
	public sealed class Mc110Streaming_Fw210 : Mc110PollingStreamingBase
	{
		public Mc110Streaming_Fw210(ICommandTransport transport, ParameterSkipCatalog.ScanContext ctx)
			: base(transport, ctx, includeEspd: true) { }
	}
}
