/*
 * Each kick sends $$MP to the transport, asking for exactly 150 bytes with a timeout value of 70.
 * A payload of exactly that length is published as one DriverSampleRaw with empty text and the raw
 * bytes. Streaming on and off is only a flag, since EnsureStreamingAsync and StopStreamingAsync
 * send nothing. Exceptions from the transport, including cancellation, and exceptions from
 * SampleReceived handlers are caught, so a kick never throws. The timestamp comes from the
 * transport's last receive time, or from the current UTC time when that is MinValue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Drivers
{

	/// <summary>
	/// $$MP 150 バイト監視のストリーミング基底。
	/// </summary>
	public abstract class Mp150StreamingBase : IDriverStreamingPort, IAsyncDisposable
	{
		/// <summary>1 パケット長 (byte)。</summary>
		public const int PacketLength = 150;

		private const int LegacyTimeoutMs = 70;
		private const string MpCommand = "$$MP";

		private readonly ICommandTransport _transport;
		private bool _on = false;

		/// <inheritdoc />
		public bool IsStreamingOn => _on;

		/// <inheritdoc />
		public event EventHandler<DriverSampleRaw>? SampleReceived;

		protected Mp150StreamingBase(ICommandTransport transport)
		{
			_transport = transport ?? throw new ArgumentNullException(nameof(transport));
		}

		/// <inheritdoc />
		public Task EnsureStreamingAsync(CancellationToken ct = default)
		{
			_on = true;
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public Task StopStreamingAsync(CancellationToken ct = default)
		{
			_on = false;
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public async Task KickStreamingAsync(CancellationToken ct = default)
		{
			if (!_on) return;

			byte[]? payload;
			try
			{
				//	$$MP を送り 150 バイトを受信する。
				payload = await _transport.SendBytesAsync(MpCommand, PacketLength, LegacyTimeoutMs, ct)
										   .ConfigureAwait(false);
			}
			catch
			{
				//	失敗時はこのキックを諦める。
				return;
			}

			// A null or short payload drops the whole kick, so no partial packet is ever
			// published.
			if (payload is null || payload.Length != PacketLength) return;
			PublishBytes(MpCommand, payload);
		}

		public ValueTask DisposeAsync() => ValueTask.CompletedTask;

		private void PublishBytes(string cmd, byte[] payload)
		{
			try
			{
				DateTime ts = _transport.LastRxUtc;
				// MinValue is treated as no receive time recorded yet.
				if (ts == DateTime.MinValue) ts = DateTime.UtcNow;
				SampleReceived?.Invoke(this, new DriverSampleRaw(ts, cmd, string.Empty, payload));
			}
			catch
			{
				//	SampleReceived の例外でドライバー駆動を落とさない。
			}
		}
	}
}
