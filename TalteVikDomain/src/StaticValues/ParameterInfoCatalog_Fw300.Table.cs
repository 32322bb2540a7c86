/*
 * The Fw300 parameter table: one resolver per number of DefList.ParamContents_Fw300, registered
 * by BuildResolvers and read through _resolvers by ResolveOrReserved and EnumerateDefined. Each
 * resolver builds its entry from the context on every call, so firmware, developer mode and
 * language changes show at once. Ranges follow the editors of ParameterEditorDefinitionCatalog_Fw300
 * where one exists (radio, bit-field, additive and combo values); a number the firmware does not
 * have yet gets the reserved entry, like ParameterInfoCatalog_Fw000.
 */
using static TalteVik.Domain.Language.ParameterInfo_Fw300;
using static TalteVik.Domain.StaticValues.DefList;

namespace TalteVik.Domain.StaticValues;

public static partial class ParameterInfoCatalog_Fw300
{
	/// <summary>
	/// Fills one dictionary with a resolver per parameter number and returns it. Each resolver is a
	/// closure that rebuilds its entry from the context passed in on every call, so nothing
	/// firmware-, mode- or language-dependent is fixed at registration. Registration order only
	/// affects which duplicate is reported first; lookups are by number, so entries can be
	/// reordered freely as long as no number is added twice.
	/// </summary>
	private static IReadOnlyDictionary<int, Func<ParameterInfoContext, ParameterInfo>> BuildResolvers()
	{
		// Keys are the integer values of ParamContents_Fw300. The local Add function captures this
		// dictionary, which is why it is declared before Add.
		var d = new Dictionary<int, Func<ParameterInfoContext, ParameterInfo>>();

		// A second resolver for one number is a table fault; it surfaces as a type
		// initialization error on first use, as in the Fw000 table.
		void Add(ParamContents_Fw300 key, Func<ParameterInfoContext, ParameterInfo> resolver)
		{
			// The enum value itself is the parameter number: SENSOR_TYPE maps to 0 and OPE_MODE to
			// 100, as the band headers show.
			var no = (int)key;
			// Dictionary.Add would also throw on a repeat, but this check comes first so the error
			// carries the formatted message with both the number and the enum name, for example
			// "#1 MOTOR_MODEL_NO".
			if (d.ContainsKey(no))
				throw new InvalidOperationException(
					string.Format(ParamInfo_Exception_DuplicateKey_Format, no, $"#{no} {key}"));
			// Reached only for a number not yet present, so each number keeps exactly the resolver
			// registered first.
			d.Add(no, resolver);
		}

		// Every entry built here is given all four interfaces, so no parameter in this table is
		// limited to one link.
		var allIf = SupportIf.USB | SupportIf.IO | SupportIf.SPI | SupportIf.EtherCAT;

		// Plain numeric entry: the range text comes from the numeric range.
		ParameterInfo Num(ParamContents_Fw300 key, int min, int max, string def, UiHint hint, string name, string desc)
			=> Make((int)key, new ParamRange(min, max), "", def, hint, name, desc, allIf);

		// Settings the drive reads only at power-up are shown yellow, so a change asks for a
		// power reset.
		const UiHint Reset = UiHint.HighlightYellow;
		// Both flags are combined with a bitwise OR, so key parameters carry the yellow reset
		// highlight and the key marker together.
		const UiHint KeyReset = UiHint.HighlightYellow | UiHint.KeyParameter;
		// Values the maker does not publish are listed only in developer mode.
		UiHint Closed(ParameterInfoContext c) => c.IsDeveloperMode ? UiHint.None : UiHint.Hidden;

		// ---------- No.0-19 モータ・エンコーダ ----------
		Add(ParamContents_Fw300.SENSOR_TYPE, ctx => Num(ParamContents_Fw300.SENSOR_TYPE, 0, 63, "1", KeyReset,
			ParamInfo_No0000_Name, ParamInfo_No0000_Desc));
		// The range 0 to 0xFFFF is 0 to 65535, and the default "65535" equals
		// MotorSpecCatalog.UnknownMotorModelNo, the number the motor catalog keeps for an unknown
		// model.
		Add(ParamContents_Fw300.MOTOR_MODEL_NO, ctx => Num(ParamContents_Fw300.MOTOR_MODEL_NO, 0, 0xFFFF, "65535", KeyReset,
			ParamInfo_No0001_Name, ParamInfo_No0001_Desc));
		// MC300 (Fw400) adds ENDAT and the serial formats 10-13 to the two MC200 formats.
		Add(ParamContents_Fw300.ABS_FORMAT, ctx => Num(ParamContents_Fw300.ABS_FORMAT, 0, ctx.FirmwareMain >= 400 ? 13 : 1, "0", KeyReset,
			ParamInfo_No0002_Name, ParamInfo_No0002_Desc));
		// Minimum 1 rather than 0, with default "20"; the range text is produced by Num from these
		// two bounds.
		Add(ParamContents_Fw300.ABS_BAUDRATE, ctx => Num(ParamContents_Fw300.ABS_BAUDRATE, 1, 166, "20", KeyReset,
			ParamInfo_No0003_Name, ParamInfo_No0003_Desc));
		// The multi-turn value may be 0, but the single-turn value just below starts at 1, so a
		// zero single-turn resolution cannot pass the range check.
		Add(ParamContents_Fw300.PULSE_MULTI_VALUE, ctx => Num(ParamContents_Fw300.PULSE_MULTI_VALUE, 0, 99_999_999, "0", KeyReset,
			ParamInfo_No0004_Name, ParamInfo_No0004_Desc));
		// Default "131072" lies inside 1 to 99,999,999; Num's bounds are inclusive on both ends.
		Add(ParamContents_Fw300.PULSE_SINGLE_VALUE, ctx => Num(ParamContents_Fw300.PULSE_SINGLE_VALUE, 1, 99_999_999, "131072", KeyReset,
			ParamInfo_No0005_Name, ParamInfo_No0005_Desc));
		// Pole count is limited to 2 through 128 with default 8; zero and one are outside the
		// range.
		Add(ParamContents_Fw300.POLE_VALUE, ctx => Num(ParamContents_Fw300.POLE_VALUE, 2, 128, "8", KeyReset,
			ParamInfo_No0006_Name, ParamInfo_No0006_Desc));
		// Resistance, the two inductances, inertia and torque constant below all share the 0 to
		// 99,999,999 range, default "0" and the key-reset hint.
		Add(ParamContents_Fw300.MOTOR_R_VALUE, ctx => Num(ParamContents_Fw300.MOTOR_R_VALUE, 0, 99_999_999, "0", KeyReset,
			ParamInfo_No0007_Name, ParamInfo_No0007_Desc));
		Add(ParamContents_Fw300.MOTOR_LD_VALUE, ctx => Num(ParamContents_Fw300.MOTOR_LD_VALUE, 0, 99_999_999, "0", KeyReset,
			ParamInfo_No0008_Name, ParamInfo_No0008_Desc));
		Add(ParamContents_Fw300.MOTOR_LQ_VALUE, ctx => Num(ParamContents_Fw300.MOTOR_LQ_VALUE, 0, 99_999_999, "0", KeyReset,
			ParamInfo_No0009_Name, ParamInfo_No0009_Desc));
		Add(ParamContents_Fw300.MOTOR_MOMENT_INERTIA, ctx => Num(ParamContents_Fw300.MOTOR_MOMENT_INERTIA, 0, 99_999_999, "0", KeyReset,
			ParamInfo_No0010_Name, ParamInfo_No0010_Desc));
		Add(ParamContents_Fw300.MOTOR_TRQ_CONSTANT, ctx => Num(ParamContents_Fw300.MOTOR_TRQ_CONSTANT, 0, 99_999_999, "0", KeyReset,
			ParamInfo_No0011_Name, ParamInfo_No0011_Desc));
		// Closed(ctx) is OR-ed with Reset, so outside developer mode the entry is hidden and
		// yellow, and in developer mode it is listed and still marked as needing a power reset.
		Add(ParamContents_Fw300.MOTOR_RATED_CURRENT, ctx => Num(ParamContents_Fw300.MOTOR_RATED_CURRENT, 0, 99_999, "0", Closed(ctx) | Reset,
			ParamInfo_No0012_Name, ParamInfo_No0012_Desc));
		Add(ParamContents_Fw300.MOTOR_MAX_CURRENT, ctx => Num(ParamContents_Fw300.MOTOR_MAX_CURRENT, 0, 99_999, "0", Closed(ctx) | Reset,
			ParamInfo_No0013_Name, ParamInfo_No0013_Desc));
		// Read by the MC200 polling as the direction word, so it stays listed in every mode.
		Add(ParamContents_Fw300.MOTOR_INIT_POSITION, ctx => Num(ParamContents_Fw300.MOTOR_INIT_POSITION, 0, 0xFFFF, "3300", Reset,
			ParamInfo_No0014_Name, ParamInfo_No0014_Desc));
		// One of the few signed ranges in this band: -99,999,999 through 99,999,999, symmetric
		// around the default 0.
		Add(ParamContents_Fw300.ABS_PULSE_OFS, ctx => Num(ParamContents_Fw300.ABS_PULSE_OFS, -99_999_999, 99_999_999, "0", Reset,
			ParamInfo_No0015_Name, ParamInfo_No0015_Desc));
		// 0 to 31 covers one value per bit position of a 32-bit word.
		Add(ParamContents_Fw300.ABSENC_IGNORE_BIT, ctx => Num(ParamContents_Fw300.ABSENC_IGNORE_BIT, 0, 31, "0", Reset,
			ParamInfo_No0016_Name, ParamInfo_No0016_Desc));
		// The driver model number exists from 301 on; ReadInitialParameterAsync reads it from 301.
		Add(ParamContents_Fw300.DRIVER_MODEL_NO, ctx => SupportsFirmStep020(ctx)
			? Num(ParamContents_Fw300.DRIVER_MODEL_NO, 0, 1001, "10", KeyReset, ParamInfo_No0017_Name, ParamInfo_No0017_Desc)
			: MakeReservedInfo((int)ParamContents_Fw300.DRIVER_MODEL_NO, ctx));
		// When SupportsFirmStep040 returns false, the carrier frequency gets the reserved entry,
		// the same fallback the driver model number uses with SupportsFirmStep020.
		Add(ParamContents_Fw300.CARRIER_HZ, ctx => SupportsFirmStep040(ctx)
			? Num(ParamContents_Fw300.CARRIER_HZ, 1, 100, "50", Reset, ParamInfo_No0018_Name, ParamInfo_No0018_Desc)
			: MakeReservedInfo((int)ParamContents_Fw300.CARRIER_HZ, ctx));
		// Same pattern with SupportsFirmStep100; each of 17, 18 and 19 is gated by its own
		// firmware step check, so they can appear at different firmware levels.
		Add(ParamContents_Fw300.DRIVER_ID, ctx => SupportsFirmStep100(ctx)
			? Num(ParamContents_Fw300.DRIVER_ID, 0, 255, "0", Reset, ParamInfo_No0019_Name, ParamInfo_No0019_Desc)
			: MakeReservedInfo((int)ParamContents_Fw300.DRIVER_ID, ctx));
		// Registered in the motor block but named and described by the No0036 texts. Closed(ctx)
		// without Reset means it is hidden outside developer mode but carries no power-reset
		// highlight.
		Add(ParamContents_Fw300.SPEED_COEF_SEL, ctx => Num(ParamContents_Fw300.SPEED_COEF_SEL, 0, 2, "0", Closed(ctx),
			ParamInfo_No0036_Name, ParamInfo_No0036_Desc));

		// ---------- No.100-117 運転 ----------
		// 100 = control method (ones) + command source (tens): at most 2 + 30.
		Add(ParamContents_Fw300.OPE_MODE, ctx => Num(ParamContents_Fw300.OPE_MODE, 0, 32, "0", KeyReset,
			ParamInfo_No0100_Name, ParamInfo_No0100_Desc));
		// Unlike the other entries, the description is not a fixed resource string:
		// BuildHighInterfaceDescJa(ctx) builds it on each call, so it can differ with the context.
		Add(ParamContents_Fw300.HIGH_INTERFACE, ctx => Num(ParamContents_Fw300.HIGH_INTERFACE, 0, 1500, "0", KeyReset,
			ParamInfo_No0101_Name, BuildHighInterfaceDescJa(ctx)));
		// 102 = stop method + sensor + hard stop + start direction + post-homing offset:
		// 1 + 110 + 2000 + 10000 + 1100000 at most.
		Add(ParamContents_Fw300.RETORI_MODE, ctx => Num(ParamContents_Fw300.RETORI_MODE, 0, 1_112_111, "0", UiHint.None,
			ParamInfo_No0102_Name, ParamInfo_No0102_Desc));
		// From here through 113 the homing and motion entries use UiHint.None, so a change needs
		// no power reset and they are listed in every mode.
		Add(ParamContents_Fw300.INPOS_RANGE, ctx => Num(ParamContents_Fw300.INPOS_RANGE, 0, 65535, "10", UiHint.None,
			ParamInfo_No0103_Name, ParamInfo_No0103_Desc));
		// Signed like the other offsets; the wait distance on the next line is unsigned.
		Add(ParamContents_Fw300.INIT_LEN, ctx => Num(ParamContents_Fw300.INIT_LEN, -99_999_999, 99_999_999, "0", UiHint.None,
			ParamInfo_No0104_Name, ParamInfo_No0104_Desc));
		Add(ParamContents_Fw300.INIT_WAIT_LEN, ctx => Num(ParamContents_Fw300.INIT_WAIT_LEN, 0, 99_999_999, "0", UiHint.None,
			ParamInfo_No0105_Name, ParamInfo_No0105_Desc));
		// 0 to 30000 is the speed span shared with 107, 407 and the CW/CCW speed limits 414 and
		// 415.
		Add(ParamContents_Fw300.ROT_SPEED, ctx => Num(ParamContents_Fw300.ROT_SPEED, 0, 30000, "3000", UiHint.None,
			ParamInfo_No0106_Name, ParamInfo_No0106_Desc));
		Add(ParamContents_Fw300.RETORI_SPEED, ctx => Num(ParamContents_Fw300.RETORI_SPEED, 0, 30000, "100", UiHint.None,
			ParamInfo_No0107_Name, ParamInfo_No0107_Desc));
		Add(ParamContents_Fw300.STD_UP_HZ_LIM, ctx => Num(ParamContents_Fw300.STD_UP_HZ_LIM, 0, 99_999, "3000", UiHint.None,
			ParamInfo_No0108_Name, ParamInfo_No0108_Desc));
		Add(ParamContents_Fw300.STD_DW_HZ_LIM, ctx => Num(ParamContents_Fw300.STD_DW_HZ_LIM, 0, 99_999, "3000", UiHint.None,
			ParamInfo_No0109_Name, ParamInfo_No0109_Desc));
		// The two butting entries are closed values: hidden unless in developer mode, and without
		// the reset highlight.
		Add(ParamContents_Fw300.RETORI_BUTTING_CURRENT, ctx => Num(ParamContents_Fw300.RETORI_BUTTING_CURRENT, 0, 1000, "0", Closed(ctx),
			ParamInfo_No0110_Name, ParamInfo_No0110_Desc));
		Add(ParamContents_Fw300.RETORI_BUTTING_POSDEV, ctx => Num(ParamContents_Fw300.RETORI_BUTTING_POSDEV, 0, 65535, "0", Closed(ctx),
			ParamInfo_No0111_Name, ParamInfo_No0111_Desc));
		// Signed homing offset, the same span as the other position offsets.
		Add(ParamContents_Fw300.RETORI_PULSE_OFFSET, ctx => Num(ParamContents_Fw300.RETORI_PULSE_OFFSET, -99_999_999, 99_999_999, "0", UiHint.None,
			ParamInfo_No0112_Name, ParamInfo_No0112_Desc));
		// Range 0 to 300, far narrower than the 0 to 99,999 current values of the motor block.
		Add(ParamContents_Fw300.IN_ORDER_CURRENT, ctx => Num(ParamContents_Fw300.IN_ORDER_CURRENT, 0, 300, "0", UiHint.None,
			ParamInfo_No0113_Name, ParamInfo_No0113_Desc));
		// 114: radio 0 = CW (normal), 1 = CCW (reverse).
		Add(ParamContents_Fw300.TRQ_CW_CCW, ctx => Num(ParamContents_Fw300.TRQ_CW_CCW, 0, 1, "0", UiHint.None,
			ParamInfo_No0114_Name, ParamInfo_No0114_Desc));
		// 115: bit 0 command direction, bit 1 encoder direction.
		Add(ParamContents_Fw300.CMD_ENC_DIR, ctx => Num(ParamContents_Fw300.CMD_ENC_DIR, 0, 3, "0", Reset,
			ParamInfo_No0115_Name, ParamInfo_No0115_Desc));
		// Numerator and denominator both start at 1, so neither part of the gear ratio can be
		// entered as 0 through this range.
		Add(ParamContents_Fw300.ELEGEAR_NUMERATOR, ctx => Num(ParamContents_Fw300.ELEGEAR_NUMERATOR, 1, 65535, "1", UiHint.None,
			ParamInfo_No0116_Name, ParamInfo_No0116_Desc));
		// Same bounds and default as the numerator, so the default ratio is 1/1.
		Add(ParamContents_Fw300.ELEGEAR_DENOMINATOR, ctx => Num(ParamContents_Fw300.ELEGEAR_DENOMINATOR, 1, 65535, "1", UiHint.None,
			ParamInfo_No0117_Name, ParamInfo_No0117_Desc));

		// ---------- No.200-263 制御ゲイン (制御条件 0/1/2) ----------
		// The three condition blocks hold the same fourteen gains; member k of condition n is
		// 200 + 25n + k. KAWU (k = 9) exists from 300.02E, the later four from 303.01, as in
		// ParameterSkipCatalog.IsSupportedByFirmware.
		var gainNames = new Func<string>[]
		{
			() => ParamInfo_Gain_C_KP_Name, () => ParamInfo_Gain_C_KI_Name, () => ParamInfo_Gain_V_KP_Name,
			() => ParamInfo_Gain_V_KI_Name, () => ParamInfo_Gain_V_KFF_Name, () => ParamInfo_Gain_P_KP_Name,
			() => ParamInfo_Gain_P_KI_Name, () => ParamInfo_Gain_P_KD_Name, () => ParamInfo_Gain_P_KFF_Name,
			() => ParamInfo_Gain_KAWU_Name, () => ParamInfo_Gain_P_KAWU_Name, () => ParamInfo_Gain_C_KAWU_Name,
			() => ParamInfo_Gain_V_KD_Name, () => ParamInfo_Gain_V_K2DOF_Name,
		};
		// Must stay the same length and order as gainNames and gainMax, because all three are
		// indexed by the same k.
		var gainDescs = new Func<string>[]
		{
			() => ParamInfo_Gain_C_KP_Desc, () => ParamInfo_Gain_C_KI_Desc, () => ParamInfo_Gain_V_KP_Desc,
			() => ParamInfo_Gain_V_KI_Desc, () => ParamInfo_Gain_V_KFF_Desc, () => ParamInfo_Gain_P_KP_Desc,
			() => ParamInfo_Gain_P_KI_Desc, () => ParamInfo_Gain_P_KD_Desc, () => ParamInfo_Gain_P_KFF_Desc,
			() => ParamInfo_Gain_KAWU_Desc, () => ParamInfo_Gain_P_KAWU_Desc, () => ParamInfo_Gain_C_KAWU_Desc,
			() => ParamInfo_Gain_V_KD_Desc, () => ParamInfo_Gain_V_K2DOF_Desc,
		};
		// Feed-forward gains are percentages; the others are raw gain words.
		var gainMax = new[] { 65535, 65535, 65535, 65535, 100, 65535, 65535, 65535, 100, 65535, 65535, 65535, 65535, 100 };

		// Decides whether gain k exists for the given firmware. For k = 9: 300.02D gives false,
		// 300.02E and 300.02@ give true, and 300.03 or any main above 300 gives true. For k of 10
		// or more: 303.00 gives false, while 303.01 and 304 give true. Every other k exists in all
		// firmware.
		bool HasGain(ParameterInfoContext c, int k) => k switch
		{
			9 => c.FirmwareMain > 300 || (c.FirmwareMain == 300 && (c.FirmwareSub > 2 ||
				(c.FirmwareSub == 2 && (c.FirmwareSubChar0 == '@' || c.FirmwareSubChar0 >= 'E')))),
			>= 10 => c.FirmwareMain > 303 || (c.FirmwareMain == 303 && c.FirmwareSub >= 1),
			_ => true,
		};

		// Each tuple pairs a condition number with its first enum member. setNo and first are
		// fresh per iteration of the foreach, so the lambdas below capture the right values.
		foreach (var (setNo, first) in new[] { (0, ParamContents_Fw300.GAIN0_C_KP), (1, ParamContents_Fw300.GAIN1_C_KP), (2, ParamContents_Fw300.GAIN2_C_KP) })
		{
			// Registers 3 × 14 = 42 numbers. An index past the end of gainMax would only throw
			// when that resolver runs, not at registration.
			for (var k = 0; k < gainNames.Length; k++)
			{
				// This relies on the fourteen members of each condition block being consecutive in
				// the enum. Example: condition 2, k = 13 gives 200 + 50 + 13 = 263.
				var key = (ParamContents_Fw300)((uint)first + (uint)k);
				// A for-loop variable is one variable shared by all iterations, so the lambda
				// needs this copy. Capturing k directly would leave every resolver seeing its
				// final value, 14.
				var item = k;
				// 263 lies past the 200-262 band of InferGroup, so the group is given.
				Add(key, ctx => HasGain(ctx, item)
					? Make((int)key, new ParamRange(0, gainMax[item]), "", "0", UiHint.None,
						string.Format(ParamInfo_Gain_Name_Format, gainNames[item](), setNo),
						gainDescs[item](), allIf, ParameterGroup.ControlGain)
					: MakeReservedInfo((int)key, ctx));
			}
		}

		// ---------- No.300-321 入出力 ----------
		Add(ParamContents_Fw300.PULSE_TYPE, ctx => Num(ParamContents_Fw300.PULSE_TYPE, 0, 2, "0", Reset,
			ParamInfo_No0300_Name, ParamInfo_No0300_Desc));
		// Maximum, base and per-direction torque share the 0 to 500 range; they differ only in
		// default (300 versus 100).
		Add(ParamContents_Fw300.MAX_TORQUE, ctx => Num(ParamContents_Fw300.MAX_TORQUE, 0, 500, "300", UiHint.None,
			ParamInfo_No0301_Name, ParamInfo_No0301_Desc));
		Add(ParamContents_Fw300.BASE_TORQUE_REF, ctx => Num(ParamContents_Fw300.BASE_TORQUE_REF, 0, 500, "100", UiHint.None,
			ParamInfo_No0302_Name, ParamInfo_No0302_Desc));
		Add(ParamContents_Fw300.DIR_TORQUE, ctx => Num(ParamContents_Fw300.DIR_TORQUE, 0, 500, "100", UiHint.None,
			ParamInfo_No0303_Name, ParamInfo_No0303_Desc));
		// BuildDinMode takes the default as a function of the context; each input passes a
		// constant here ("3", "7", "8", "0").
		Add(ParamContents_Fw300.DIN1_MODE, ctx => BuildDinMode(ctx, (int)ParamContents_Fw300.DIN1_MODE, 1, "IN1", c => "3", allIf));
		Add(ParamContents_Fw300.DIN2_MODE, ctx => BuildDinMode(ctx, (int)ParamContents_Fw300.DIN2_MODE, 2, "IN2", c => "7", allIf));
		Add(ParamContents_Fw300.DIN3_MODE, ctx => BuildDinMode(ctx, (int)ParamContents_Fw300.DIN3_MODE, 3, "IN3", c => "8", allIf));
		// IN4 defaults to "0", unlike the other three inputs.
		Add(ParamContents_Fw300.DIN4_MODE, ctx => BuildDinMode(ctx, (int)ParamContents_Fw300.DIN4_MODE, 4, "IN4", c => "0", allIf));
		// 308 exists from 303.01L, or in developer mode (ParameterSkipCatalog.IsSupportedByFirmware).
		Add(ParamContents_Fw300.DOUT1_MODE, ctx =>
			ctx.IsDeveloperMode || ctx.FirmwareMain > 303 ||
			(ctx.FirmwareMain == 303 && (ctx.FirmwareSub > 1 || (ctx.FirmwareSub == 1 && ctx.FirmwareSubChar0 >= 'L')))
				? Num(ParamContents_Fw300.DOUT1_MODE, 0, 2, "0", Reset, ParamInfo_No0308_Name, ParamInfo_No0308_Desc)
				: MakeReservedInfo((int)ParamContents_Fw300.DOUT1_MODE, ctx));
		// The four monitor channels differ only in channel number and default, "0" through "3" in
		// channel order.
		Add(ParamContents_Fw300.DAC_CH1_SEL, ctx => BuildMonitorMode(ctx, (int)ParamContents_Fw300.DAC_CH1_SEL, 1, "0", allIf));
		Add(ParamContents_Fw300.DAC_CH2_SEL, ctx => BuildMonitorMode(ctx, (int)ParamContents_Fw300.DAC_CH2_SEL, 2, "1", allIf));
		Add(ParamContents_Fw300.DAC_CH3_SEL, ctx => BuildMonitorMode(ctx, (int)ParamContents_Fw300.DAC_CH3_SEL, 3, "2", allIf));
		Add(ParamContents_Fw300.DAC_CH4_SEL, ctx => BuildMonitorMode(ctx, (int)ParamContents_Fw300.DAC_CH4_SEL, 4, "3", allIf));
		// The three scales run from 1 to 32767, the positive span of a signed 16-bit word, so 0 is
		// rejected.
		Add(ParamContents_Fw300.DIFF_SCALE, ctx => Num(ParamContents_Fw300.DIFF_SCALE, 1, 32767, "100", UiHint.None,
			ParamInfo_No0313_Name, ParamInfo_No0313_Desc));
		Add(ParamContents_Fw300.SPD_SCALE, ctx => Num(ParamContents_Fw300.SPD_SCALE, 1, 32767, "100", UiHint.None,
			ParamInfo_No0314_Name, ParamInfo_No0314_Desc));
		Add(ParamContents_Fw300.CUR_SCALE, ctx => Num(ParamContents_Fw300.CUR_SCALE, 1, 32767, "100", UiHint.None,
			ParamInfo_No0315_Name, ParamInfo_No0315_Desc));
		// 316: radio 0 = ASCII, 1 = binary; 317: radio index 0-4 = 9600-115200 bps.
		Add(ParamContents_Fw300.ENC_OUTPUT_MODE, ctx => Num(ParamContents_Fw300.ENC_OUTPUT_MODE, 0, 1, "0", Reset,
			ParamInfo_No0316_Name, ParamInfo_No0316_Desc));
		// The default "2" is a radio index within 0-4, not a bit rate.
		Add(ParamContents_Fw300.ENC_OUT_BAUDRATE, ctx => Num(ParamContents_Fw300.ENC_OUT_BAUDRATE, 0, 4, "2", Reset,
			ParamInfo_No0317_Name, ParamInfo_No0317_Desc));
		// Brake entries carry no reset hint, so they are shown as changeable without a power
		// reset.
		Add(ParamContents_Fw300.BRAKE_RELEASE_MODE, ctx => Num(ParamContents_Fw300.BRAKE_RELEASE_MODE, 0, 1, "0", UiHint.None,
			ParamInfo_No0318_Name, ParamInfo_No0318_Desc));
		// Release voltage defaults to 12 and over-excitation voltage to 24; both are capped at 48.
		Add(ParamContents_Fw300.BRAKE_RELEASEVOLTAGE, ctx => Num(ParamContents_Fw300.BRAKE_RELEASEVOLTAGE, 0, 48, "12", UiHint.None,
			ParamInfo_No0319_Name, ParamInfo_No0319_Desc));
		// Delay range 0 to 10000 with default 100.
		Add(ParamContents_Fw300.BRAKE_ON_DELAY_TIME, ctx => Num(ParamContents_Fw300.BRAKE_ON_DELAY_TIME, 0, 10000, "100", UiHint.None,
			ParamInfo_No0320_Name, ParamInfo_No0320_Desc));
		Add(ParamContents_Fw300.BRAKE_OVEREXC_VOLTAGE, ctx => Num(ParamContents_Fw300.BRAKE_OVEREXC_VOLTAGE, 0, 48, "24", UiHint.None,
			ParamInfo_No0321_Name, ParamInfo_No0321_Desc));

		// ---------- No.400-417 アラーム設定 ----------
		// 400: bits 0-6 of the alarm-setting editor.
		Add(ParamContents_Fw300.ALARM_RELATED_SETTING, ctx => Num(ParamContents_Fw300.ALARM_RELATED_SETTING, 0, 127, "0", UiHint.None,
			ParamInfo_No0400_Name, ParamInfo_No0400_Desc));
		// The four current ratings 401-404 share 0 to 99,999 and default 0; the time constant on
		// 405 is a 16-bit 0 to 65535 value.
		Add(ParamContents_Fw300.ELE_THRM_CONTINUE, ctx => Num(ParamContents_Fw300.ELE_THRM_CONTINUE, 0, 99_999, "0", UiHint.None,
			ParamInfo_No0401_Name, ParamInfo_No0401_Desc));
		Add(ParamContents_Fw300.ELE_THRM_10SEC, ctx => Num(ParamContents_Fw300.ELE_THRM_10SEC, 0, 99_999, "0", UiHint.None,
			ParamInfo_No0402_Name, ParamInfo_No0402_Desc));
		Add(ParamContents_Fw300.ELE_THRM_3SEC, ctx => Num(ParamContents_Fw300.ELE_THRM_3SEC, 0, 99_999, "0", UiHint.None,
			ParamInfo_No0403_Name, ParamInfo_No0403_Desc));
		Add(ParamContents_Fw300.ELE_THRM_100MS, ctx => Num(ParamContents_Fw300.ELE_THRM_100MS, 0, 99_999, "0", UiHint.None,
			ParamInfo_No0404_Name, ParamInfo_No0404_Desc));
		// Only the thermal time in this group uses the 16-bit range.
		Add(ParamContents_Fw300.ELE_THRM_CONTINUE_TIME, ctx => Num(ParamContents_Fw300.ELE_THRM_CONTINUE_TIME, 0, 65535, "0", UiHint.None,
			ParamInfo_No0405_Name, ParamInfo_No0405_Desc));
		// Position and in-position alarm thresholds use the eight-digit unsigned range.
		Add(ParamContents_Fw300.POSDIFF_EXCESS, ctx => Num(ParamContents_Fw300.POSDIFF_EXCESS, 0, 99_999_999, "0", UiHint.None,
			ParamInfo_No0406_Name, ParamInfo_No0406_Desc));
		// Overspeed shares the 0 to 30000 speed span of the motion block.
		Add(ParamContents_Fw300.OVER_SPEED, ctx => Num(ParamContents_Fw300.OVER_SPEED, 0, 30000, "0", UiHint.None,
			ParamInfo_No0407_Name, ParamInfo_No0407_Desc));
		Add(ParamContents_Fw300.INPOS_ALARM, ctx => Num(ParamContents_Fw300.INPOS_ALARM, 0, 99_999_999, "0", UiHint.None,
			ParamInfo_No0408_Name, ParamInfo_No0408_Desc));
		// Oscillation threshold is a 16-bit value like the in-position range of 103.
		Add(ParamContents_Fw300.OSCILATE_ALARM, ctx => Num(ParamContents_Fw300.OSCILATE_ALARM, 0, 65535, "0", UiHint.None,
			ParamInfo_No0409_Name, ParamInfo_No0409_Desc));
		// The CW/CCW limits come in pairs with identical bounds: current 0 to 99,999, position 0
		// to 99,999,999, speed 0 to 30000, acceleration 0 to 99,999,999.
		Add(ParamContents_Fw300.IQ_LIM_CW, ctx => Num(ParamContents_Fw300.IQ_LIM_CW, 0, 99_999, "0", UiHint.None,
			ParamInfo_No0410_Name, ParamInfo_No0410_Desc));
		Add(ParamContents_Fw300.IQ_LIM_CCW, ctx => Num(ParamContents_Fw300.IQ_LIM_CCW, 0, 99_999, "0", UiHint.None,
			ParamInfo_No0411_Name, ParamInfo_No0411_Desc));
		Add(ParamContents_Fw300.POS_LIM_CW, ctx => Num(ParamContents_Fw300.POS_LIM_CW, 0, 99_999_999, "0", UiHint.None,
			ParamInfo_No0412_Name, ParamInfo_No0412_Desc));
		Add(ParamContents_Fw300.POS_LIM_CCW, ctx => Num(ParamContents_Fw300.POS_LIM_CCW, 0, 99_999_999, "0", UiHint.None,
			ParamInfo_No0413_Name, ParamInfo_No0413_Desc));
		Add(ParamContents_Fw300.SPD_LIM_CW, ctx => Num(ParamContents_Fw300.SPD_LIM_CW, 0, 30000, "0", UiHint.None,
			ParamInfo_No0414_Name, ParamInfo_No0414_Desc));
		Add(ParamContents_Fw300.SPD_LIM_CCW, ctx => Num(ParamContents_Fw300.SPD_LIM_CCW, 0, 30000, "0", UiHint.None,
			ParamInfo_No0415_Name, ParamInfo_No0415_Desc));
		Add(ParamContents_Fw300.ACC_LIM_CW, ctx => Num(ParamContents_Fw300.ACC_LIM_CW, 0, 99_999_999, "0", UiHint.None,
			ParamInfo_No0416_Name, ParamInfo_No0416_Desc));
		Add(ParamContents_Fw300.ACC_LIM_CCW, ctx => Num(ParamContents_Fw300.ACC_LIM_CCW, 0, 99_999_999, "0", UiHint.None,
			ParamInfo_No0417_Name, ParamInfo_No0417_Desc));

		// ---------- No.420-430 アラーム履歴・状態 (読み取り専用) ----------
		Add(ParamContents_Fw300.ALARM_PREV, ctx => BuildAlarmHistory((int)ParamContents_Fw300.ALARM_PREV, ParamInfo_No0420_Name, false, allIf));
		// The history entries take no context, so they look the same in every mode and firmware.
		Add(ParamContents_Fw300.ALARM_2T, ctx => BuildAlarmHistory((int)ParamContents_Fw300.ALARM_2T, ParamInfo_No0421_Name, false, allIf));
		Add(ParamContents_Fw300.ALARM_3T, ctx => BuildAlarmHistory((int)ParamContents_Fw300.ALARM_3T, ParamInfo_No0422_Name, false, allIf));
		Add(ParamContents_Fw300.ALARM_4T, ctx => BuildAlarmHistory((int)ParamContents_Fw300.ALARM_4T, ParamInfo_No0423_Name, false, allIf));
		Add(ParamContents_Fw300.ALARM_5T, ctx => BuildAlarmHistory((int)ParamContents_Fw300.ALARM_5T, ParamInfo_No0424_Name, false, allIf));
		// The current alarm is the only history entry built with the flag set to true.
		Add(ParamContents_Fw300.ALARM, ctx => BuildAlarmHistory((int)ParamContents_Fw300.ALARM, ParamInfo_No0425_Name, true, allIf));
		// The status entries 426-430 all go through BuildStatusReadOnlyInfo with UiHint.None and a
		// fixed name and description.
		Add(ParamContents_Fw300.DRIVER_STS, ctx => BuildStatusReadOnlyInfo((int)ParamContents_Fw300.DRIVER_STS,
			ParamInfo_No0426_Name, ParamInfo_No0426_Desc, UiHint.None));
		Add(ParamContents_Fw300.FIRM_VERSION_NO, ctx => BuildStatusReadOnlyInfo((int)ParamContents_Fw300.FIRM_VERSION_NO,
			ParamInfo_No0427_Name, ParamInfo_No0427_Desc, UiHint.None));
		Add(ParamContents_Fw300.CHECKSUM, ctx => BuildStatusReadOnlyInfo((int)ParamContents_Fw300.CHECKSUM,
			ParamInfo_No0428_Name, ParamInfo_No0428_Desc, UiHint.None));
		Add(ParamContents_Fw300.ALARM_SUB, ctx => BuildStatusReadOnlyInfo((int)ParamContents_Fw300.ALARM_SUB,
			ParamInfo_No0429_Name, ParamInfo_No0429_Desc, UiHint.None));
		// The limit alarm closes the read-only band; 430 is its last number.
		Add(ParamContents_Fw300.LIMIT_ALARM, ctx => BuildStatusReadOnlyInfo((int)ParamContents_Fw300.LIMIT_ALARM,
			ParamInfo_No0430_Name, ParamInfo_No0430_Desc, UiHint.None));

		// ---------- No.500-502 (ドライバ Firmware コード 3030000 以降; MC300 には無い) ----------
		Add(ParamContents_Fw300.DRIVER_ID_SUB, ctx => Num(ParamContents_Fw300.DRIVER_ID_SUB, 0, 65535, "0", HintForHiddenOrNone(ctx.FirmwareMain),
			ParamInfo_No0500_Name, ParamInfo_No0500_Desc));
		// The hint depends only on FirmwareMain through HintForHiddenOrNone, not on developer
		// mode, unlike entries built with Closed.
		Add(ParamContents_Fw300.ML3_TX_BYTES, ctx => Num(ParamContents_Fw300.ML3_TX_BYTES, 16, 48, "32", HintForHiddenOrNone(ctx.FirmwareMain),
			ParamInfo_No0501_Name, ParamInfo_No0501_Desc));
		// Same bounds and default as 951 on the other interface, but without the reset highlight
		// or the CoreOnly_AllowsParameter check.
		Add(ParamContents_Fw300.ML3_SLAVE_ADDR, ctx => Num(ParamContents_Fw300.ML3_SLAVE_ADDR, 3, 239, "3", HintForHiddenOrNone(ctx.FirmwareMain),
			ParamInfo_No0502_Name, ParamInfo_No0502_Desc));

		// ---------- No.600-803 オートチューニング (開発者モード) ----------
		// CoreOnly_AllowsParameter decides each number of the band; the values are the drive's
		// raw words, signed where the name says so (stop positions, offsets).
		void AddTune(ParamContents_Fw300 key, Func<string> name, bool signed = false)
		{
			// The number is fixed once here, so each lambda captures its own value, not a shared
			// loop variable.
			var no = (int)key;
			// CoreOnly_AllowsParameter is checked on every call, so the same number can switch
			// between a full entry and the reserved one as the context changes. Ranges are signed
			// 16-bit (-32768 to 32767) or unsigned 16-bit (0 to 65535), all defaulting to "0" and
			// sharing one description.
			Add(key, ctx => CoreOnly_AllowsParameter(ctx, no)
				? Make(no, signed ? new ParamRange(-32768, 32767) : new ParamRange(0, 65535), "", "0",
					HintForHiddenOrNone(ctx.FirmwareMain), name(), ParamInfo_AutoTune_Desc, allIf)
				: MakeReservedInfo(no, ctx));
		}

		// The name is passed as a Func so the resource string is read at resolve time, and a
		// language change shows without rebuilding the table.
		AddTune(ParamContents_Fw300.AT_THEORY_SEL_J, () => ParamInfo_No0600_Name);
		AddTune(ParamContents_Fw300.AT_THEORY_AMP_J, () => ParamInfo_No0601_Name);
		AddTune(ParamContents_Fw300.AT_METHOD_SEL_R, () => ParamInfo_No0602_Name);
		AddTune(ParamContents_Fw300.AT_METHOD_SEL_LDLQ, () => ParamInfo_No0603_Name);
		AddTune(ParamContents_Fw300.AT_METHOD_SEL_PHI_F_J, () => ParamInfo_No0604_Name);
		AddTune(ParamContents_Fw300.AT_GAIN_BAND_CUR, () => ParamInfo_No0605_Name);
		AddTune(ParamContents_Fw300.AT_GAIN_BAND_SPD, () => ParamInfo_No0606_Name);
		AddTune(ParamContents_Fw300.AT_GAIN_BAND_POS, () => ParamInfo_No0607_Name);
		AddTune(ParamContents_Fw300.AT_DAMPING_CONST, () => ParamInfo_No0608_Name);
		AddTune(ParamContents_Fw300.AT_STOP_POS_CW_DEG, () => ParamInfo_No0609_Name, signed: true);
		AddTune(ParamContents_Fw300.AT_STOP_POS_CCW_DEG, () => ParamInfo_No0610_Name);
		AddTune(ParamContents_Fw300.AT_CUTOFF_CUR_IDIQ, () => ParamInfo_No0611_Name);
		AddTune(ParamContents_Fw300.AT_CUTOFF_VDC, () => ParamInfo_No0612_Name);
		AddTune(ParamContents_Fw300.AT_CUTOFF_SPD_VDQ, () => ParamInfo_No0613_Name);
		AddTune(ParamContents_Fw300.AT_CUTOFF_SPD_OMEGA, () => ParamInfo_No0614_Name);
		AddTune(ParamContents_Fw300.AT_R_APPLY_VOLT_ADD, () => ParamInfo_No0615_Name);
		AddTune(ParamContents_Fw300.AT_R_VOLT_ABNORMAL_TH, () => ParamInfo_No0616_Name);
		AddTune(ParamContents_Fw300.AT_R_IDENT_TIME, () => ParamInfo_No0617_Name);
		AddTune(ParamContents_Fw300.AT_L_HF_VOLT_AMP, () => ParamInfo_No0618_Name);
		AddTune(ParamContents_Fw300.AT_L_HF_VOLT_INIT_FREQ, () => ParamInfo_No0619_Name);
		AddTune(ParamContents_Fw300.AT_L_FREQ_VAR_INTERVAL_TIME, () => ParamInfo_No0620_Name);
		AddTune(ParamContents_Fw300.AT_L_TUNE_FREQ, () => ParamInfo_No0621_Name);
		AddTune(ParamContents_Fw300.AT_L_ABNORMAL_JUDGE_FREQ, () => ParamInfo_No0622_Name);
		AddTune(ParamContents_Fw300.AT_L_IDENT_TIME, () => ParamInfo_No0623_Name);
		AddTune(ParamContents_Fw300.AT_PHI_F_VOLT_GAIN, () => ParamInfo_No0624_Name);
		AddTune(ParamContents_Fw300.AT_PHI_F_HF_VOLT_FREQ, () => ParamInfo_No0625_Name);
		AddTune(ParamContents_Fw300.AT_PHI_F_IDENT_TIME, () => ParamInfo_No0626_Name);
		AddTune(ParamContents_Fw300.AT_J_HF_VOLT_FREQ, () => ParamInfo_No0627_Name);
		AddTune(ParamContents_Fw300.AT_J_IDENT_TIME, () => ParamInfo_No0628_Name);
		AddTune(ParamContents_Fw300.AT_J_STOP_WAIT_TIME, () => ParamInfo_No0629_Name);
		AddTune(ParamContents_Fw300.AT_J_STOP_SPEED, () => ParamInfo_No0630_Name);
		AddTune(ParamContents_Fw300.AT_J_POSERR_AMP_VOLT, () => ParamInfo_No0631_Name);
		AddTune(ParamContents_Fw300.AT_J_POSERR_JUDGE_ANGLE, () => ParamInfo_No0632_Name);
		AddTune(ParamContents_Fw300.AT_J_POSERR_DIVISOR, () => ParamInfo_No0633_Name);
		AddTune(ParamContents_Fw300.AT_ATRUN_POS_JUDGE_ENABLE, () => ParamInfo_No0634_Name);
		AddTune(ParamContents_Fw300.AT_L_INIT_APPLY_FREQ, () => ParamInfo_No0635_Name);
		AddTune(ParamContents_Fw300.AT_L_MIN_APPLY_FREQ, () => ParamInfo_No0636_Name);
		AddTune(ParamContents_Fw300.AT_L_SOFTSTART_APPLY_VOLT_INC, () => ParamInfo_No0637_Name);
		AddTune(ParamContents_Fw300.AT_L_OUTPUT_OFF_WAIT, () => ParamInfo_No0638_Name);
		AddTune(ParamContents_Fw300.AT_L_MEASURE_TIME, () => ParamInfo_No0639_Name);
		AddTune(ParamContents_Fw300.AT_L_FREQ_CHANGE_WAIT, () => ParamInfo_No0640_Name);
		AddTune(ParamContents_Fw300.AT_L_MEASURE_CURRENT_LD, () => ParamInfo_No0641_Name);
		AddTune(ParamContents_Fw300.AT_L_MEASURE_CURRENT_LQ, () => ParamInfo_No0642_Name);
		AddTune(ParamContents_Fw300.AT_L_APPLY_VOLT_RATIO, () => ParamInfo_No0643_Name);
		AddTune(ParamContents_Fw300.AT_LQ_POSITIONING_TIME, () => ParamInfo_No0644_Name);
		AddTune(ParamContents_Fw300.AT_POSITIONING_VOLT_INC, () => ParamInfo_No0645_Name);
		AddTune(ParamContents_Fw300.AT_PHI_F_STABLE_WAIT, () => ParamInfo_No0646_Name);
		AddTune(ParamContents_Fw300.AT_PHI_F_FORCED_COMM_CURRENT, () => ParamInfo_No0647_Name);
		AddTune(ParamContents_Fw300.AT_PHI_F_MODULATION, () => ParamInfo_No0648_Name);
		AddTune(ParamContents_Fw300.AT_J_FORCED_COMM_CURRENT, () => ParamInfo_No0649_Name);
		AddTune(ParamContents_Fw300.AT_J_MODULATION, () => ParamInfo_No0650_Name);
		AddTune(ParamContents_Fw300.AT_ACCEL_MULTIPLIER, () => ParamInfo_No0651_Name);
		AddTune(ParamContents_Fw300.AT_RESULT_J, () => ParamInfo_No0652_Name);
		AddTune(ParamContents_Fw300.AT_RESULT_PHI_F, () => ParamInfo_No0653_Name);
		AddTune(ParamContents_Fw300.AT_CUR_APPLY_RATE_PERCENT, () => ParamInfo_No0654_Name);
		AddTune(ParamContents_Fw300.AT_CUR_OVERSHOOT_WEIGHT, () => ParamInfo_No0655_Name);
		AddTune(ParamContents_Fw300.AT_CUR_SSE_DIVISOR, () => ParamInfo_No0656_Name);
		AddTune(ParamContents_Fw300.AT_CUR_APPLY_TIME_MS, () => ParamInfo_No0657_Name);
		AddTune(ParamContents_Fw300.AT_CUR_NEXT_WAIT_MS, () => ParamInfo_No0658_Name);
		AddTune(ParamContents_Fw300.AT_CUR_START_BAND_HZ_X0_1, () => ParamInfo_No0659_Name);
		AddTune(ParamContents_Fw300.AT_CUR_BAND_INC_HZ_X0_1, () => ParamInfo_No0660_Name);
		// One of the four signed tune entries besides 609; its value may be negative in tenths of
		// an electrical degree, per its name.
		AddTune(ParamContents_Fw300.AT_D_AXIS_OFFSET_ELEC_DEG_X0_1, () => ParamInfo_No0661_Name, signed: true);
		// No resolver is registered here for 662; the next one is 663.
		AddTune(ParamContents_Fw300.AT_SPD_ROTATE_TIME_MS, () => ParamInfo_No0663_Name);
		AddTune(ParamContents_Fw300.AT_SPD_NEXT_START_WAIT_MS, () => ParamInfo_No0664_Name);
		AddTune(ParamContents_Fw300.AT_SPD_STOP_TIME_MS, () => ParamInfo_No0665_Name);
		AddTune(ParamContents_Fw300.AT_SPD_KP_INC_DIVISOR, () => ParamInfo_No0666_Name);
		AddTune(ParamContents_Fw300.AT_SPD_KI_INC_DIVISOR, () => ParamInfo_No0667_Name);
		// No resolver is registered for 668 or 669, so the list jumps from 667 to 670.
		AddTune(ParamContents_Fw300.AT_SPD_SSE_DIVISOR, () => ParamInfo_No0670_Name);
		AddTune(ParamContents_Fw300.AT_SEARCH_SPD_POS_LIM, () => ParamInfo_No0671_Name);
		AddTune(ParamContents_Fw300.AT_SPD_OVERSHOOT_WEIGHT_KP, () => ParamInfo_No0672_Name);
		AddTune(ParamContents_Fw300.AT_SPD_OVERSHOOT_WEIGHT_KI, () => ParamInfo_No0673_Name);
		// No resolver is registered for 674 or 675.
		AddTune(ParamContents_Fw300.AT_SPD_CURRENT_LIMIT_RATE, () => ParamInfo_No0676_Name);
		AddTune(ParamContents_Fw300.AT_SPD_KP_MIN_MA_PER_RADSEC, () => ParamInfo_No0677_Name);
		AddTune(ParamContents_Fw300.AT_SPD_KI_MIN_MA_PER_RADSEC, () => ParamInfo_No0678_Name);
		AddTune(ParamContents_Fw300.AT_WAIT_CUR_TO_SPD_MS, () => ParamInfo_No0679_Name);
		AddTune(ParamContents_Fw300.AT_WAIT_SPD_TO_POS_MS, () => ParamInfo_No0680_Name);
		// The pole-estimation entries 681-688 are in the same band and go through the same
		// CoreOnly_AllowsParameter check as the tuning values.
		AddTune(ParamContents_Fw300.POLE_EST_METHOD_SEL, () => ParamInfo_No0681_Name);
		AddTune(ParamContents_Fw300.POLE_EST_D_AXIS_APPLY_TIME_MS, () => ParamInfo_No0682_Name);
		AddTune(ParamContents_Fw300.POLE_EST_STOP_TIME_MS, () => ParamInfo_No0683_Name);
		AddTune(ParamContents_Fw300.POLE_EST_JUDGE_WAIT_MS, () => ParamInfo_No0684_Name);
		AddTune(ParamContents_Fw300.POLE_EST_MAX_JUDGE_COUNT, () => ParamInfo_No0685_Name);
		AddTune(ParamContents_Fw300.POLE_EST_NEXT_WAIT_MS, () => ParamInfo_No0686_Name);
		AddTune(ParamContents_Fw300.POLE_EST_D_AXIS_CURRENT_MULT_X0_1, () => ParamInfo_No0687_Name);
		AddTune(ParamContents_Fw300.POLE_EST_MOVE_DETECT_DEG_X0_1, () => ParamInfo_No0688_Name);
		AddTune(ParamContents_Fw300.AT_POS_OVERSHOOT_WEIGHT, () => ParamInfo_No0689_Name);
		AddTune(ParamContents_Fw300.AT_POS_SSE_DIVISOR, () => ParamInfo_No0690_Name);
		// The three position points 691-693 are signed, so targets on either side of the start can
		// be entered.
		AddTune(ParamContents_Fw300.AT_POS_INIT_POINT_DEG_X0_1, () => ParamInfo_No0691_Name, signed: true);
		AddTune(ParamContents_Fw300.AT_POS_TRG1_POINT_CW_DEG_X0_1, () => ParamInfo_No0692_Name, signed: true);
		AddTune(ParamContents_Fw300.AT_POS_TRG2_POINT_CCW_DEG_X0_1, () => ParamInfo_No0693_Name, signed: true);
		AddTune(ParamContents_Fw300.AT_POS_INIT_REACH_WAIT_MS, () => ParamInfo_No0694_Name);
		AddTune(ParamContents_Fw300.AT_POS_TRG1_DRIVE_TIME_MS, () => ParamInfo_No0695_Name);
		AddTune(ParamContents_Fw300.AT_POS_TRG2_DRIVE_TIME_MS, () => ParamInfo_No0696_Name);
		AddTune(ParamContents_Fw300.AT_POS_NEXT_START_WAIT_MS, () => ParamInfo_No0697_Name);
		AddTune(ParamContents_Fw300.AT_POS_START_BAND_HZ_X0_1, () => ParamInfo_No0698_Name);
		AddTune(ParamContents_Fw300.AT_POS_BAND_INC_HZ_X0_1, () => ParamInfo_No0699_Name);
		// After 699 the tuning band continues at 800-803; 700-799 get no resolver here.
		AddTune(ParamContents_Fw300.AT_CUR_BAND_RESULT_APPLY_RATE_PERCENT, () => ParamInfo_No0800_Name);
		AddTune(ParamContents_Fw300.AT_SPD_SRC_UP_HZ_PER, () => ParamInfo_No0801_Name);
		AddTune(ParamContents_Fw300.AT_SPD_SRC_DW_HZ_PER, () => ParamInfo_No0802_Name);
		AddTune(ParamContents_Fw300.AT_SPD_SRC_TRG_PER, () => ParamInfo_No0803_Name);

		// ---------- No.900-902 USB 通信 (グラフ) ----------
		// 900: radio index 0-4 = 9600-115200 bps; 901: one of 1-100 ms; 902: nine signal bits.
		Add(ParamContents_Fw300.GRAPH_USB_BaudRate, ctx => Num(ParamContents_Fw300.GRAPH_USB_BaudRate, 0, 4, "4", Reset,
			ParamInfo_No0900_Name, ParamInfo_No0900_Desc));
		// Sampling time must be at least 1 ms; the upper bound is 100 ms and the default is 30.
		Add(ParamContents_Fw300.GRAPH_SAMPLING_TIME_MS, ctx => Num(ParamContents_Fw300.GRAPH_SAMPLING_TIME_MS, 1, 100, "30", UiHint.None,
			ParamInfo_No0901_Name, ParamInfo_No0901_Desc));
		// 0x1FF is 511, all nine signal bits set, so any combination of the nine fits and no
		// higher bit can be entered.
		Add(ParamContents_Fw300.GRAPH_OUTPUT_CONTENTS, ctx => Num(ParamContents_Fw300.GRAPH_OUTPUT_CONTENTS, 0, 0x1FF, "0", UiHint.None,
			ParamInfo_No0902_Name, ParamInfo_No0902_Desc));

		// ---------- No.950-951 (HighInterface 220, Fw302.03B-302.xx) ----------
		Add(ParamContents_Fw300.RALREVAN3_TRANSFER_BYTES, ctx => CoreOnly_AllowsParameter(ctx, (int)ParamContents_Fw300.RALREVAN3_TRANSFER_BYTES)
			? Num(ParamContents_Fw300.RALREVAN3_TRANSFER_BYTES, 16, 48, "32", Reset | HintForHiddenOrNone(ctx.FirmwareMain), ParamInfo_No0950_Name, ParamInfo_No0950_Desc)
			: MakeReservedInfo((int)ParamContents_Fw300.RALREVAN3_TRANSFER_BYTES, ctx));
		// Both 950 and 951 combine Reset with the firmware-dependent hint and fall back to the
		// reserved entry whenever CoreOnly_AllowsParameter rejects the number.
		Add(ParamContents_Fw300.RALREVAN3_SLAVE_ADDRESS, ctx => CoreOnly_AllowsParameter(ctx, (int)ParamContents_Fw300.RALREVAN3_SLAVE_ADDRESS)
			? Num(ParamContents_Fw300.RALREVAN3_SLAVE_ADDRESS, 3, 239, "3", Reset | HintForHiddenOrNone(ctx.FirmwareMain), ParamInfo_No0951_Name, ParamInfo_No0951_Desc)
			: MakeReservedInfo((int)ParamContents_Fw300.RALREVAN3_SLAVE_ADDRESS, ctx));

		// Returned through the read-only interface type. Callers only read it, and every later
		// change in output comes from the resolvers themselves.
		return d;
	}
}
