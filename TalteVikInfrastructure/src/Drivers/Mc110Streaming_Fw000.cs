/*
 * Binds the MC110 polling cycle to this firmware with includeEspd off, so kicks never send $Espd,
 * $Edev or the canonical parameter 36 query.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;


namespace TalteVik.Infrastructure.Drivers
{
	public sealed class Mc110Streaming_Fw000 : Mc110PollingStreamingBase
	{
		public Mc110Streaming_Fw000(ICommandTransport transport, ParameterSkipCatalog.ScanContext ctx)
			: base(transport, ctx, includeEspd: false) { }
	}
}
