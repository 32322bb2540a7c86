/*
 * Polls an MC110 controller with one fixed sequence of ASCII queries per kick and publishes each
 * non-empty trimmed reply under its command or canonical parameter key. The constructor resolves
 * the read commands for the canonical numbers once. Five parameters are queried on every kick
 * until one reply is published; after that, a flag stops that query for the rest of the instance's
 * life. Bit0 of the driver status reply sets _lastServoOn, which carries over between kicks. That
 * value gates $Edev together with this kick's $E and $R results. The subclass fixes includeEspd,
 * which adds $Espd, $Edev and parameter 36.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Drivers
{
	/// <summary>
	/// MC110 ($) のストリーミング基底。
	/// </summary>
	public abstract class Mc110PollingStreamingBase : AsciiPollingStreamingBase
	{
		private const string CmdX = "$X";
		private const string CmdE = "$E";
		private const string CmdR = "$R";
		private const string CmdEspd = "$Espd";
		private const string CmdEdev = "$Edev";

		//	現周期サイクル終端マーカー (キャプチャには入れず、UI 側で 1 サイクル毎に改行する為の内部マーカー)
		private const string CmdCycleEnd = "#CYCLE";

		/// <summary>
		/// Set once by the subclass constructor; it controls the three optional steps of every
		/// kick.
		/// </summary>
		private readonly bool _includeEspd;

		/// <summary>各 Pno から解決した読み込みコマンド文字列。</summary>
		private readonly string _cmdDriverSts;
		private readonly string _cmdAlarm;
		private readonly string _cmdLimitAlarm;
		private readonly string _cmdLegacyDir;
		private readonly string _cmdLegacySensorType;
		private readonly string _cmdLegacyEncPulseHigh;
		private readonly string _cmdLegacyEncPulseLow;
		private readonly string _cmdLegacySpeedCoefSel;

		//	取得済みフラグ (取得できた後は問い合わせない)。
		private bool _gotLegacyDir;
		private bool _gotLegacySensorType;
		private bool _gotLegacyEncPulseHigh;
		private bool _gotLegacyEncPulseLow;
		private bool _gotLegacySpeedCoefSel;

		//	サーボ ON 状態は戻り値 bit0 から判定。
		private bool? _lastServoOn;

		/// <summary>
		/// Read commands are resolved here and never again, so any that come back empty stay empty
		/// and are skipped on every kick.
		/// </summary>
		protected Mc110PollingStreamingBase(ICommandTransport transport, ParameterSkipCatalog.ScanContext ctx, bool includeEspd)
			: base(transport, ctx)
		{
			_includeEspd = includeEspd;
			_cmdDriverSts = ResolveReadCmd(87);
			_cmdAlarm = ResolveReadCmd(86);
			_cmdLimitAlarm = ResolveReadCmd(85);
			_cmdLegacyDir = ResolveReadCmd(31);
			_cmdLegacySensorType = ResolveReadCmd(38);
			_cmdLegacyEncPulseHigh = ResolveReadCmd(34);
			_cmdLegacyEncPulseLow = ResolveReadCmd(35);
			_cmdLegacySpeedCoefSel = ResolveReadCmd(36);
		}

		/// <summary>
		/// MC110 ポーリング 1 kick = 1 サイクル。
		/// </summary>
		public override async Task KickStreamingAsync(CancellationToken ct = default)
		{
			// When streaming is off, nothing is sent and no cycle-end marker is published.
			if (!On) return;

			//	(A) 常時送る (4 コマンド)。

			//	$X。
			await PublishIfOkAsync(CmdX, CmdX, ct).ConfigureAwait(false);

			//	driverSts (Pno 87)。サーボ ON 状態も更新する。
			await PublishDriverStsAndTrackServoAsync(87, _cmdDriverSts, ct).ConfigureAwait(false);

			//	Alarm / LimitAlarm (毎回読む)。
			await PublishParamIfOkAsync(86, _cmdAlarm, ct).ConfigureAwait(false);
			await PublishParamIfOkAsync(85, _cmdLimitAlarm, ct).ConfigureAwait(false);

			//	(B) 取得できるまで毎回読み、取得後は送らない。
			if (!_gotLegacyDir) _gotLegacyDir = await PublishParamIfOkAsync(31, _cmdLegacyDir, ct).ConfigureAwait(false);
			if (!_gotLegacySensorType) _gotLegacySensorType = await PublishParamIfOkAsync(38, _cmdLegacySensorType, ct).ConfigureAwait(false);
			if (!_gotLegacyEncPulseHigh) _gotLegacyEncPulseHigh = await PublishParamIfOkAsync(34, _cmdLegacyEncPulseHigh, ct).ConfigureAwait(false);
			if (!_gotLegacyEncPulseLow) _gotLegacyEncPulseLow = await PublishParamIfOkAsync(35, _cmdLegacyEncPulseLow, ct).ConfigureAwait(false);
			// With includeEspd false, this flag stays false and parameter 36 is never queried.
			if (_includeEspd && !_gotLegacySpeedCoefSel) _gotLegacySpeedCoefSel = await PublishParamIfOkAsync(36, _cmdLegacySpeedCoefSel, ct).ConfigureAwait(false);

			//	$E (常時送る)。
			bool eOk = await PublishIfOkAsync(CmdE, CmdE, ct).ConfigureAwait(false);

			//	$R (常時送る)。
			bool rOk = await PublishIfOkAsync(CmdR, CmdR, ct).ConfigureAwait(false);

			if (_includeEspd)
			{
				//	$Espd (常時送る)。
				await PublishIfOkAsync(CmdEspd, CmdEspd, ct).ConfigureAwait(false);

				//	速度偏差。サーボオンかつ $E と $R が取得できた時のみ送る。
				if ((_lastServoOn == true) && eOk && rOk)
				{
					// Uses the servo state from this kick's status reply, or from an earlier kick
					// if that reply was missing or not an integer.
					await PublishIfOkAsync(CmdEdev, CmdEdev, ct).ConfigureAwait(false);
				}
			}

			// Published even when every query failed, so the UI still breaks its line once per
			// cycle.
			Publish(CmdCycleEnd, "");
		}

		//	==========================================================
		//	Publish ヘルパー
		//	==========================================================

		/// <summary>driverSts (Pno 87) 専用。戻り値 bit0 からサーボ ON 状態を更新する。</summary>
		private async Task<bool> PublishDriverStsAndTrackServoAsync(int canonicalPno, string? sendCmd, CancellationToken ct)
		{
			// An empty resolved command returns false, so a one-time parameter keeps being retried
			// each kick without sending anything.
			if (string.IsNullOrEmpty(sendCmd)) return false;
			string? line = await TrySendFirstLineAsync(sendCmd, ct).ConfigureAwait(false);
			if (line is null) return false;
			string value = TrimLine(line);
			if (value.Length == 0) return false;
			// Example: "5" gives 5 & 1 = 1, so servo is on; "4" gives off. A reply that does not
			// parse as an integer leaves the previous state in place.
			if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int iv))
			{
				_lastServoOn = (iv & 1) != 0;
			}
			// The value is published even when it did not parse, so the raw reply is still shown.
			Publish(CanonicalToCmd(canonicalPno), value);
			return true;
		}

		private async Task<bool> PublishParamIfOkAsync(int canonicalPno, string? sendCmd, CancellationToken ct)
		{
			if (string.IsNullOrEmpty(sendCmd)) return false;
			string? line = await TrySendFirstLineAsync(sendCmd, ct).ConfigureAwait(false);
			if (line is null) return false;
			string value = TrimLine(line);
			if (value.Length == 0) return false;
			Publish(CanonicalToCmd(canonicalPno), value);
			return true;
		}

		/// <summary>
		/// Both callers pass the same string for sendCmd and publishCmd.
		/// </summary>
		private async Task<bool> PublishIfOkAsync(string sendCmd, string publishCmd, CancellationToken ct)
		{
			string? line = await TrySendFirstLineAsync(sendCmd, ct).ConfigureAwait(false);
			if (line is null) return false;
			string value = TrimLine(line);
			if (value.Length == 0) return false;
			Publish(publishCmd, value);
			return true;
		}
	}
}
