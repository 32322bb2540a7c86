/*
 * Runs the binary monitoring cycle instead of ASCII polling. Each kick sends $$MP and publishes a
 * 150-byte reply, and the class takes only a transport with no scan context.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Drivers
{
	/// <summary>
	/// MC200 FW3.02.03B のストリーミング。
	/// <para>監視は $$MP による 150 バイトのバイナリで、
	/// <see cref="Mp150StreamingBase"/> を継承する。</para>
	/// </summary>
	public sealed class Mc200Streaming_Fw302_03B : Mp150StreamingBase
	{
		public Mc200Streaming_Fw302_03B(ICommandTransport transport) : base(transport) { }
	}
}
