/*
 * Polls an MC200 controller over ASCII once per kick. Each kick first resets its per-kick flags
 * and then sends $X. If the $X reply does not start with B, R, E, M or F, the cycle stops there
 * without a cycle-end marker. Otherwise the Dir parameter is sent until one reply is published,
 * and then never again. DriverSts, Alarm and AlarmSub follow, and then the telemetry commands. The
 * status reply is parsed as a 32-bit bit word whose bit0 sets this kick's servo state. Unlike the
 * MC110 cycle, that state is not carried over, so $Edev needs a status parsed in the same kick.
 * Canonical numbers come from ParamContents_Fw300 through ParameterSkipCatalog.
 */
using System;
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
	/// MC200 (ASCII ポーリング) のストリーミング基底。
	/// </summary>
	public abstract class Mc200PollingStreamingBase : AsciiPollingStreamingBase
	{
		//	--- 共通コマンド -----------------------------------------------------

		private const string CmdX = "$X";
		private const string CmdE = "$E";
		private const string CmdR = "$R";
		private const string CmdEspd = "$Espd";
		private const string CmdEcur = "$Ecur";
		private const string CmdRcur = "$Rcur";
		private const string CmdEdev = "$Edev";
		private const string CmdI = "$i";

		//	現周期サイクル終端マーカー (キャプチャには入れず、UI 側で 1 サイクル毎に改行する為の内部マーカー)
		private const string CmdCycleEnd = "#CYCLE";

		//	Sts / Alarm / AlarmSub の Pno。
		private readonly int _pnoDriverSts;
		private readonly int _pnoAlarm;
		private readonly int _pnoAlarmSub;

		private readonly string _cmdDriverSts;
		private readonly string _cmdAlarm;
		private readonly string _cmdAlarmSub;

		/// <summary>
		/// Static, so it is computed once for all MC200 instances. The command string for it is
		/// still resolved per instance.
		/// </summary>
		private static readonly int CanonicalDir = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.MOTOR_INIT_POSITION);
		private readonly string _cmdDir;

		//	Dir 取得済みフラグ (取得後は問い合わせない)。
		private bool _dirKnown;

		//	今回のキックでの $X / Sts の取得結果とサーボ ON 状態。
		private bool _xOkThisKick;
		private bool _stsOkThisKick;
		private bool? _servoOnThisKick;

		protected Mc200PollingStreamingBase(ICommandTransport transport, ParameterSkipCatalog.ScanContext ctx)
			: base(transport, ctx)
		{
			_pnoDriverSts = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.DRIVER_STS);
			_pnoAlarm = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM);
			_pnoAlarmSub = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM_SUB);
			_cmdDriverSts = ResolveReadCmd(_pnoDriverSts);
			_cmdAlarm = ResolveReadCmd(_pnoAlarm);
			_cmdAlarmSub = ResolveReadCmd(_pnoAlarmSub);
			_cmdDir = ResolveReadCmd(CanonicalDir);
		}

		/// <summary>
		/// MC200 ポーリング 1 kick = 1 サイクル。
		/// </summary>
		public override async Task KickStreamingAsync(CancellationToken ct = default)
		{
			if (!On) return;
			// Resetting here keeps a previous kick's $X or status result from gating this kick's
			// $Edev.
			_xOkThisKick = false;
			_stsOkThisKick = false;
			_servoOnThisKick = null;

			//	(1) $X。
			await KickXAsync(ct).ConfigureAwait(false);

			//	$X の応答先頭が B/R/E/M/F のいずれでもないとき、それ以降は送らない。
			if (!_xOkThisKick) return;

			//	(2) Dir (取得後は送らない)。
			if (!_dirKnown) await KickDirAsync(ct).ConfigureAwait(false);

			//	(3) Sts / Alarm / AlarmSub。
			await KickStatusAsync(ct).ConfigureAwait(false);
			await KickAlarmsAsync(ct).ConfigureAwait(false);

			//	(4) $E/$Espd/$Ecur/$Rcur/$R/$Edev/$i。
			await KickTelemetryAsync(ct).ConfigureAwait(false);

			Publish(CmdCycleEnd, "");
		}

		private async Task KickXAsync(CancellationToken ct)
		{
			string? line = await TrySendFirstLineAsync(CmdX, ct).ConfigureAwait(false);
			if (line is null) return;
			string value = TrimLine(line);
			if (value.Length == 0) return; //	値が無ければ publish しない。
			char c = value[0];
			// Example: "B..." or "F..." lets the cycle go on, while "X..." stops it. The reply is
			// published either way.
			_xOkThisKick = (c is 'B' or 'R' or 'E' or 'M' or 'F');
			Publish(CmdX, value);
		}

		private async Task KickDirAsync(CancellationToken ct)
		{
			// An empty read command counts as already known, so it is never retried.
			if (string.IsNullOrEmpty(_cmdDir))
			{
				//	読み込みコマンドが無ければ取得済み扱いにする。
				_dirKnown = true;
				return;
			}
			string? line = await TrySendFirstLineAsync(_cmdDir, ct).ConfigureAwait(false);
			if (line is null) return;
			string value = TrimLine(line);
			if (value.Length == 0) return;
			Publish(CanonicalToCmd(CanonicalDir), value);
			_dirKnown = true;
		}

		/// <summary>DriverSts の問い合わせ送信。</summary>
		private async Task KickStatusAsync(CancellationToken ct)
		{
			//	DriverSts。bit0 からサーボ ON 状態を判定する。
			if (!string.IsNullOrEmpty(_cmdDriverSts))
			{
				string? line = await TrySendFirstLineAsync(_cmdDriverSts, ct).ConfigureAwait(false);
				if (line is not null)
				{
					string value = TrimLine(line);
					if (value.Length > 0)
					{
						// If parsing fails, the raw value is still published, but servo state
						// stays unknown and $Edev is skipped.
						if (Fw300StatusAlarmCodec.TryParseBitWord32(value, out uint bits))
						{
							_stsOkThisKick = true;
							// Only bit0 is used: for example, bits 0x00000003 means servo on and
							// 0x00000002 means servo off.
							_servoOnThisKick = (bits & 0x00000001u) != 0u;
						}
						else
						{
							//	解析できなければサーボ ON 状態は不明とする。
							_stsOkThisKick = false;
							_servoOnThisKick = null;
						}
						Publish(CanonicalToCmd(_pnoDriverSts), value);
					}
				}
			}
		}

		/// <summary>
		/// Each alarm is sent only when its command resolved, and a missing reply publishes
		/// nothing.
		/// </summary>
		private async Task KickAlarmsAsync(CancellationToken ct)
		{
			//	Alarm / AlarmSub。
			await PublishParamIfAnyAsync(_cmdAlarm, _pnoAlarm, ct).ConfigureAwait(false);
			await PublishParamIfAnyAsync(_cmdAlarmSub, _pnoAlarmSub, ct).ConfigureAwait(false);
		}

		private async Task KickTelemetryAsync(CancellationToken ct)
		{
			//	$E/$Espd/$Ecur/$Rcur/$R/$Edev/$i。
			bool eOk = await PublishIfOkAsync(CmdE, ct).ConfigureAwait(false);

			await PublishIfOkAsync(CmdEspd, ct).ConfigureAwait(false);

			await PublishIfOkAsync(CmdEcur, ct).ConfigureAwait(false);

			await PublishIfOkAsync(CmdRcur, ct).ConfigureAwait(false);

			bool rOk = await PublishIfOkAsync(CmdR, ct).ConfigureAwait(false);

			//	$Edev (サーボ ON 状態で全て成功した時のみ送る)。
			if (_stsOkThisKick && _servoOnThisKick == true && eOk && rOk)
			{
				await PublishIfOkAsync(CmdEdev, ct).ConfigureAwait(false);
			}

			// Sent on every kick that got past $X, whether or not $Edev was sent.
			await PublishIfOkAsync(CmdI, ct).ConfigureAwait(false);
		}

		//	==========================================================
		//	Publish ヘルパー
		//	==========================================================

		/// <summary>読み込みコマンド文字列がある場合のみ送信し、値があるときだけ publish するヘルパー。</summary>
		private async Task PublishParamIfAnyAsync(string? readCmd, int canonical, CancellationToken ct)
		{
			// Unlike PublishIfOkAsync, no result is returned, because callers never gate anything
			// on these values.
			if (string.IsNullOrEmpty(readCmd)) return;
			string? line = await TrySendFirstLineAsync(readCmd, ct).ConfigureAwait(false);
			if (line is null) return;
			string value = TrimLine(line);
			if (value.Length == 0) return;
			Publish(CanonicalToCmd(canonical), value);
		}

		/// <summary>
		/// <para>送信して応答が無い、または制御文字除去後の値が無い場合は publish せず false を返す。</para>
		/// </summary>
		private async Task<bool> PublishIfOkAsync(string cmd, CancellationToken ct)
		{
			string? line = await TrySendFirstLineAsync(cmd, ct).ConfigureAwait(false);
			if (line is null) return false;
			string value = TrimLine(line);
			if (value.Length == 0) return false;
			Publish(cmd, value);
			return true;
		}

	}
}
