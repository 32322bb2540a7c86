/*
 * Decodes the driver's operation-mode number into a command source and control method, and turns
 * them into display texts. OperationModeCodec packs the pair as source times ten plus method,
 * clamped to 0..32. OperationModePolicy finds the raw value for the connected driver, first from
 * the cached parameter list and then from the connection snapshot, and decodes it according to
 * firmware generation. Its results drive the status chip texts and the check that decides whether
 * internal commands may be sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.ValueObjects
{
    /// <summary>
    /// ドライバ OperationMode 編集用の値オブジェクト（起動/指令 × 制御方式）
    /// </summary>
    public readonly record struct OperationModeSetting(
        CommandSource CommandSource,
        ControlMethod ControlMethod)
    {
        public bool IsExternalCommand => CommandSource == CommandSource.ExternalCommand;

        public bool IsCurrentControl => ControlMethod == ControlMethod.Current;
    }

    public static class OperationModeCodec
    {
        public const int Min = 0;
        public const int Max = 32;

        /// <summary>
        /// Empty text, the single characters "." and "?", non-integers and negatives fail; values
        /// above 32 still succeed because Decode clamps them.
        /// </summary>
        public static bool TryParse(string raw, out OperationModeSetting setting)
        {
            setting = default;
            if (string.IsNullOrWhiteSpace(raw)) return false;

            string t = raw.Trim();
            if (t == "." || t == "?") return false;

            if (!int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                return false;
            if (v < 0) return false;

            setting = Decode(v);
            return true;
        }

        public static int Encode(OperationModeSetting s)
        {
            CommandSource c = s.CommandSource;
            int m = (int)s.ControlMethod;
            // Taking the enums as integers, source 2 and method 1 give 21; results outside 0..32
            // are clamped rather than rejected.
            int raw = (int)c * 10 + m;
            if (raw < Min) raw = Min;
            if (raw > Max) raw = Max;
            return raw;
        }

        public static OperationModeSetting Decode(int raw)
        {
            if (raw < Min) raw = Min;
            if (raw > Max) raw = Max;

            // The tens digit is the source and the units digit the method, so 21 splits into 2 and
            // 1; a digit with no matching enum member falls back to InternalCommand or Position.
            int c = raw / 10;
            int m = raw % 10;

            CommandSource src = Enum.IsDefined(typeof(CommandSource), c) ? (CommandSource)c : CommandSource.InternalCommand;
            ControlMethod method = Enum.IsDefined(typeof(ControlMethod), m) ? (ControlMethod)m : ControlMethod.Position;

            return new OperationModeSetting(src, method);
        }

        public static string ToCommandSourceDisplayName(CommandSource s)
        {
            // Values without a case show the internal USB text, matching the fallback in Decode.
            return s switch
            {
                CommandSource.InternalCommand => ParameterInfo_Fw300.ParamEditor_CommandSource_InternalUsb,
                CommandSource.InternalProgramming_InternalTrigger => ParameterInfo_Fw300.ParamEditor_CommandSource_InternalProg_InternalTrigger,
                CommandSource.InternalProgramming_ExternalTrigger => ParameterInfo_Fw300.ParamEditor_CommandSource_InternalProg_ExternalTrigger,
                CommandSource.ExternalCommand => ParameterInfo_Fw300.ParamEditor_CommandSource_External,
                _ => ParameterInfo_Fw300.ParamEditor_CommandSource_InternalUsb,
            };
        }

        public static string ToControlMethodDisplayName(ControlMethod m)
        {
            return m switch
            {
                ControlMethod.Position => ParameterInfo_Fw300.ParamEditor_ControlMethod_Position,
                ControlMethod.Speed => ParameterInfo_Fw300.ParamEditor_ControlMethod_Speed,
                ControlMethod.Current => ParameterInfo_Fw300.ParamEditor_ControlMethod_Current,
                _ => ParameterInfo_Fw300.ParamEditor_ControlMethod_Position,
            };
        }

        /// <summary>
        /// Builds a new array on every read, in ascending numeric enum order.
        /// </summary>
        public static IReadOnlyList<string> CommandSourceItems =>
            Enum.GetValues(typeof(CommandSource)).Cast<CommandSource>().OrderBy(x => (int)x).Select(ToCommandSourceDisplayName).ToArray();

        public static IReadOnlyList<string> ControlMethodItems =>
            Enum.GetValues(typeof(ControlMethod)).Cast<ControlMethod>().OrderBy(x => (int)x).Select(ToControlMethodDisplayName).ToArray();

        public static string ToDisplayName(OperationModeSetting s)
            => ToCommandSourceDisplayName(s.CommandSource) + " / " + ToControlMethodDisplayName(s.ControlMethod);
    }

    /// <summary>
    /// OperationMode に基づく運用ルールの解決（ドライバ通信クラスに書かず Domain に集約）
    /// </summary>
    public static class OperationModePolicy
    {
        public static readonly string NotAcquiredMessage = AppText.Err_OperationMode_NotAcquired;

        /// <summary>
        /// Applies the same text rules as TryParse but accepts negatives and does no decoding.
        /// </summary>
        private static bool TryParseCacheInt(string raw, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(raw)) return false;
            string t = raw.Trim();
            if (t == "." || t == "?") return false;
            return int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private static bool TryDecode(FirmwareVersion fw, int raw, out OperationModeSetting setting)
        {
            setting = default;
            // Firmware main versions 1..299 use a two-state value: 0 means external command, any
            // other number means internal command, and control is always position. All other
            // versions go through the codec, and both paths report success.
            if (fw.Main > 0 && fw.Main < 300)
            {
                setting = new OperationModeSetting(raw == 0 ? CommandSource.ExternalCommand : CommandSource.InternalCommand, ControlMethod.Position);
                return true;
            }

            setting = OperationModeCodec.Decode(raw);
            return true;
        }

        private static bool TryGetRawFromCache(IConnectionInfoSource info, out FirmwareVersion fw, out int raw)
        {
            // The routing firmware version is used first; the connect result's firmware is used
            // only when the routing version's main number is 0 or below. Without a usable version,
            // the cached list is not read.
            fw = info.RoutingFirmwareVersion;
            raw = 0;
            var r = info.CurrentConnectResult;
            if (fw.Main <= 0 && r != null) fw = r.Firmware;

            var list = info.CurrentParameterList;
            if (list == null || list.Count == 0) return false;
            if (fw.Main <= 0) return false;

            // The operation mode sits at parameter index 60 before firmware 300 and at index 100
            // from 300 on; the uint cast rejects an index past the end of the list in one
            // comparison.
            int idx = fw.Main < 300 ? 60 : 100;
            if ((uint)idx >= (uint)list.Count) return false;

            return TryParseCacheInt(list[idx], out raw);
        }

        private static bool TryGetRawFromSnapshot(IConnectionInfoSource info, out FirmwareVersion fw, out int raw)
        {
            fw = info.RoutingFirmwareVersion;
            raw = 0;
            var r = info.CurrentConnectResult;
            if (r == null) return false;

            // Unlike the cache path, a missing connect result fails here, and the raw value comes
            // from the connection's OperationMode rather than from a parameter string.
            if (fw.Main <= 0) fw = r.Firmware;
            if (fw.Main <= 0) return false;

            raw = r.Connection.OperationMode;
            return true;
        }

        public static bool TryGetFromInfo(IConnectionInfoSource info, out OperationModeSetting setting)
        {
            setting = default;
            if (info == null) return false;

            // The cache is tried first; the snapshot is used only when the cache cannot give a
            // value, and any decoded result returns true.
            if (TryGetRawFromCache(info, out var fwc, out int rc))
                return TryDecode(fwc, rc, out setting);
            if (TryGetRawFromSnapshot(info, out var fws, out int rs))
                return TryDecode(fws, rs, out setting);

            return false;
        }

        /// <summary>
        /// キャッシュ（現在条件値）からのみ取得する。
        /// </summary>
        public static bool TryGetFromCache(IConnectionInfoSource info, out OperationModeSetting setting)
        {
            setting = default;
            if (info == null) return false;

            if (!TryGetRawFromCache(info, out var fw, out int raw)) return false;
            return TryDecode(fw, raw, out setting);
        }

        /// <summary>
        /// Both internal-programming sources show the internal chip; only ExternalCommand shows the
        /// external one.
        /// </summary>
        public static string GetStatusCommandChipText(OperationModeSetting setting)
            => setting.CommandSource == CommandSource.ExternalCommand
                ? AppText.StatusView_DriverChip_External
                : AppText.StatusView_DriverChip_Internal;

        public static string GetStatusControlChipText(OperationModeSetting setting)
            => setting.ControlMethod switch
            {
                ControlMethod.Position => AppText.StatusView_DriverChip_Position,
                ControlMethod.Speed => AppText.StatusView_DriverChip_Speed,
                ControlMethod.Current => AppText.StatusView_DriverChip_Current,
                _ => AppText.StatusView_DriverChip_Position,
            };

        public static bool IsHighInterfaceLockedToInternal(int operationModeRaw)
        {
            // Decodes with the codec regardless of firmware, so the pre-300 two-state rule does
            // not apply here.
            return OperationModeCodec.Decode(operationModeRaw).CommandSource == CommandSource.InternalCommand;
        }

        public static bool TryEnsureInternalCommandAllowed(IConnectionInfoSource info, out string message)
        {
            message = "";

            // Fails with the not-acquired message when neither the cache nor the snapshot yields a
            // mode; the message stays empty on success.
            if (!TryGetFromInfo(info, out var modeSetting))
            {
                message = NotAcquiredMessage;
                return false;
            }

            // Internal-programming sources and speed or current control are all refused with the
            // external-input message.
            if (modeSetting.CommandSource != CommandSource.InternalCommand
                || modeSetting.ControlMethod != ControlMethod.Position)
            {
                message = AppText.Err_Control_ExternalInputMode;
                return false;
            }

            return true;
        }
    }
}
