/*
 * Describes the drive's parameters for display: a fixed list of group entries for the left pane, a
 * metadata record per parameter with bit-flag display hints, and the firmware, interface and
 * developer-mode rules that decide which parameters show. ParameterInfoContext fixes the firmware
 * version, drive firmware code and developer flag once at construction, and every predicate reads
 * only that context and a parameter number. _resolvers maps a parameter number to a function that
 * builds the ParameterInfo valid for a context.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.Language.AppText;
using static TalteVik.Domain.Language.ParameterInfo_Fw300;

namespace TalteVik.Domain.StaticValues;

/// <summary>
/// Fw300 パラメータのグループ・No帯の抽象化。
/// </summary>
public static partial class ParameterInfoCatalog_Fw300
{
	/// <summary>左表示用・順序固定</summary>
	public static IReadOnlyList<ParameterGroupItem> GroupItems { get; } = new ParameterGroupItem[]
	{
		new(ParameterGroup.All,              ParamCategory_All,              0),
		new(ParameterGroup.BasicCommon,      string.Format(ParamInfo_GroupItem_WithRange_Format, ParamCategory_BasicCommon,   "0-19"),    10),
		new(ParameterGroup.Operation,        string.Format(ParamInfo_GroupItem_WithRange_Format, ParamCategory_Operation,     "100-117"),  20),
		new(ParameterGroup.ControlGain,      string.Format(ParamInfo_GroupItem_WithRange_Format, ParamCategory_ControlGains,  "200-262"),  30),
		new(ParameterGroup.IO,               string.Format(ParamInfo_GroupItem_WithRange_Format, ParamCategory_IO,            "300-320"),  40),
		new(ParameterGroup.StatusAlarm,      string.Format(ParamInfo_GroupItem_WithRange_Format, ParamCategory_StatusAlarm,   "400-428"),  50),
		new(ParameterGroup.UsbCommunication, string.Format(ParamInfo_GroupItem_WithRange_Format, ParamCategory_UsbCommunication, "900-902"), 60),
		new(ParameterGroup.Other,            ParamInfo_Group_Other,          99),
	};

	/// <summary>No帯から、Fw / FrontendDevice mode / HighInterface で有効なParameterInfoを解決する。</summary>
	private static readonly IReadOnlyDictionary<int, Func<ParameterInfoContext, ParameterInfo>> _resolvers =
		BuildResolvers();

	/// <summary>ドライブ Firmware コードを返す。</summary>
	internal static int GetDriverFirmCode(ParameterInfoContext c) => c.DriverFirmCode;

	/// <summary>
	/// True for Fw303 and later, and for Fw302 from sub 5 on, or at sub 4 when SubChar0 is '@' or
	/// higher in char order; for example 302 sub 4 'A' passes and 302 sub 3 does not.
	/// </summary>
	internal static bool SupportsFirmStep100(ParameterInfoContext c) =>
		(c.FirmwareMain == 302 &&
		 (c.FirmwareSub >= 5 ||
		  (c.FirmwareSub == 4 &&
		   c.FirmwareSubChar0 >= '@'))) ||
		c.FirmwareMain >= 303;

	/// <summary>
	/// True for Fw303 and later and for Fw302 sub 1 and above; at sub 0 only a SubChar0 of exactly
	/// '@' qualifies, so 302 sub 0 'A' fails.
	/// </summary>
	internal static bool SupportsFirmStep040(ParameterInfoContext c) =>
		(c.FirmwareMain == 302 &&
		 (c.FirmwareSub >= 1 ||
		  (c.FirmwareSub == 0 &&
		   c.FirmwareSubChar0 == '@'))) ||
		c.FirmwareMain >= 303;

	/// <summary>
	/// Any Fw302 or later passes; Fw301 needs sub 1 or above, or sub 0 with SubChar0 '@' or 'H'
	/// onward, so 301 sub 0 'C' fails.
	/// </summary>
	internal static bool SupportsFirmStep020(ParameterInfoContext c) =>
		c.FirmwareMain >= 302 ||
		(c.FirmwareMain == 301 &&
		 (c.FirmwareSub >= 1 ||
		  (c.FirmwareSub == 0 &&
		   (c.FirmwareSubChar0 == '@' ||
		    c.FirmwareSubChar0 >= 'H'))));

	/// <summary>
	/// The threshold is inclusive: 400 gives Hidden and 399 gives None.
	/// </summary>
	internal static UiHint HintForHiddenOrNone(int fm) =>
		fm >= 400
			? UiHint.Hidden
			: UiHint.None;

	/// <summary>
	/// The 950/951 check runs before the developer-mode check, so those two numbers never need
	/// developer mode, while every other number does.
	/// </summary>
	internal static bool CoreOnly_AllowsParameter(ParameterInfoContext c, int no)
	{
		// 0950/0951 は HighInterface 220 かつ Fw302 の 03B 以降のみ有効。
		if (no is 950 or 951)
		{
			if (c.HighInterface != 220)
			{
				return false;
			}

			// Main must be exactly 302, so Fw303 returns false; 302 sub 3 'B' and 302 sub 4 pass,
			// and 302 sub 3 'A' fails.
			return c.FirmwareMain == 302 &&
				(c.FirmwareSub >= 4 ||
				 (c.FirmwareSub == 3 &&
				  c.FirmwareSubChar0 >= 'B'));
		}

		if (c.IsDeveloperMode is false)
		{
			return false;
		}

		// 600-644 はドライブ Firmware コード 3030000 以降で表示。
		if (no is >= 600 and <= 644)
		{
			// This band is decided by the drive firmware code, not FirmwareMain, so an explicit
			// code passed to the context can give a different answer than the version would.
			return c.DriverFirmCode >= 3030000;
		}

		// 以下の帯は開発者モードかつ Fw303 以降でのみ表示。
		var isLegacyFirmBlank = no is >= 645 and <= 661;
		// Numbers 662, 668-669 and 674-675, and anything above 803, fall outside every band and so
		// return false even in developer mode.
		var isUnknownSharedFirmBlank =
			no is (>= 663 and <= 667) or
				  (>= 670 and <= 673) or
				  (>= 676 and <= 803);
		return (isLegacyFirmBlank || isUnknownSharedFirmBlank) &&
			   c.FirmwareMain >= 303;
	}

	/// <summary>左ペインのグループ表示項目。</summary>
	/// <param name="Group">正規グループ</param>
	/// <param name="LabelJa">左ペイン表示</param>
	/// <param name="Order">表示順（昇順）</param>
	public readonly record struct ParameterGroupItem(
		ParameterGroup Group,
		string LabelJa,
		int Order);

	/// <summary>No帯の論理レンジ</summary>
	/// <param name="MinInclusive">下限</param>
	/// <param name="MaxInclusive">上限</param>
	public readonly record struct ParamRange(int MinInclusive, int MaxInclusive)
	{
		/// <summary>
		/// Both bounds are inclusive; when MinInclusive exceeds MaxInclusive, no value matches.
		/// </summary>
		public bool Contains(int v) => v >= MinInclusive && v <= MaxInclusive;

		public string ToDisplay() => string.Format(ParamRange_Display_Format, MinInclusive, MaxInclusive);
	}

	/// <summary>1件のパラメータ解釈</summary>
	/// <param name="Support">USB / IO / SPI / EtherCAT</param>
	/// <param name="Group">グループ</param>
	/// <param name="GroupSortOrder">同一 Group 内の表示順（上が優先）</param>
	public sealed record ParameterInfo(
		int CanonicalNo,
		ParamRange? NumericRange,
		string? RangeDisplayKey,
		string? DefaultDisplayKey,
		UiHint Hint,
		string NameKey,
		string DescriptionKey,
		SupportIf Support,
		ParameterGroup Group,
		int GroupSortOrder)
	{
		/// <summary>
		/// Each flag property tests one bit, so a hint that combines Hidden and KeyParameter makes
		/// both true, and None makes all four false.
		/// </summary>
		public bool IsHiddenForUiList => (Hint & UiHint.Hidden) != 0;

		public bool IsKeyParameter => (Hint & UiHint.KeyParameter) != 0;

		public bool IsHighlightYellow => (Hint & UiHint.HighlightYellow) != 0;

		public bool IsReservedByMaker => (Hint & UiHint.ReservedByMaker) != 0;
	}

	/// <summary>有効性・レンジ判定用のコンテキスト</summary>
	public readonly record struct ParameterInfoContext
	{
		private readonly FirmwareVersion _firmware;

		private readonly int _driverFirmCode;

		private readonly bool _isDeveloperMode;

		/// <summary>ドライブ基本コード</summary>
		public int DriverModelNo { get; }
		/// <summary>HighInterface コード</summary>
		public int HighInterface { get; }

		public FirmwareVersion Firmware => _firmware;
		public int DriverFirmCode => _driverFirmCode;
		public int FirmwareMain => Firmware.Main;
		public int FirmwareSub => Firmware.Sub;
		public char FirmwareSubChar0 => Firmware.SubChar0;
		public bool IsDeveloperMode => _isDeveloperMode;

		/// <param name="DriverFirmCode">ドライブ側 Firmware コード（0 のときは Firmware から算出）</param>
		/// <param name="DriverModelNo">ドライブ基本コード</param>
		/// <param name="Firmware">Firmware バージョン</param>
		/// <param name="HighInterface">HighInterface コード</param>
		/// <param name="isDeveloperMode">開発者モード（未指定時は Runtime 状態）</param>
		public ParameterInfoContext(
			int DriverFirmCode,
			int DriverModelNo,
			FirmwareVersion Firmware,
			int HighInterface,
			bool? isDeveloperMode = null)
		{
			this.DriverModelNo = DriverModelNo;
			this.HighInterface = HighInterface;

			// A null firmware or one whose Main is 0 or below is replaced by
			// FirmwareVersion.Default, so the Firmware-based properties read a non-null value
			// after this constructor.
			var firmware = Firmware is not null && Firmware.Main > 0 ? Firmware : FirmwareVersion.Default;
			_firmware = firmware;
			// A nonzero code is kept as given; only 0 is derived, and it comes from the normalized
			// firmware, so the derivation uses Default when the input was unusable.
			_driverFirmCode =
				DriverFirmCode != 0
					? DriverFirmCode
					: firmware.ToDriverFirmCode();
			// When no flag is passed, the runtime developer-mode state is read once here, and
			// later changes to it do not affect an existing context.
			_isDeveloperMode =
				isDeveloperMode ?? DeveloperModeContext.IsEnabled;
		}
	}

	/// <summary>グループフィルタの正規グループ。</summary>
	public enum ParameterGroup
	{
		All = 0,
		BasicCommon = 10,
		Operation = 20,
		ControlGain = 30,
		IO = 40,
		StatusAlarm = 50,
		UsbCommunication = 60,
		Other = 99,
	}

	/// <summary>対応インターフェース</summary>
	[Flags]
	public enum SupportIf
	{
		None = 0,
		USB = 1 << 0,
		IO = 1 << 1,
		SPI = 1 << 2,
		EtherCAT = 1 << 3,
	}

	/// <summary>パラメーター一覧の行ヒント。複数を OR 可。</summary>
	[Flags]
	public enum UiHint
	{
		/// <summary>通常行</summary>
		None = 0,
		Normal = 0,
		/// <summary>黄色の強調表示</summary>
		HighlightYellow = 1 << 0,
		/// <summary>主要行</summary>
		KeyParameter = 1 << 1,
		/// <summary>ユーザー一覧に通常表示しない。</summary>
		Hidden = 1 << 2,
		/// <summary>メーカー予約項目</summary>
		ReservedByMaker = 1 << 3,
	}
}
