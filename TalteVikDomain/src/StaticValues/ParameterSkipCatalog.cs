/*
 * Decides, per firmware family, which catalog (logical) setting numbers may be read or written,
 * and converts them to the physical numbers sent to the drive. TryResolvePhysical chains every
 * check in a fixed order: debug policy, firmware version gates, info-catalog visibility (reads
 * only), catalog bands, mapping, then the device's physical range. Scans walk canonical numbers
 * upward to an exclusive maximum, and a per-family cursor normalizer jumps over gaps. Accepted
 * canonical/physical pairs are then packed into batches of consecutive physical numbers.
 * Firmware.Main selects the family (1–299, 300–399, 400 and up), and a Main of zero or below turns
 * most filtering off. No state is shared beyond constant tables and the immutable ScanContext
 * passed in.
 */
using TalteVik.Domain.ValueObjects.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalteVik.Domain.StaticValues
{
    /// <summary>
    /// Stateless helpers only; every decision depends on the canonical number and the ScanContext
    /// given to each call.
    /// </summary>
    public static class ParameterSkipCatalog
    {
        /// <summary>
        /// RALREVANBackgroundService: <c>ProtocolDrvFirmCode ≥ 3030000</c> 일 때만 EXTRA_PARAM(600→644) 노출. «개발자 모드» 단독으로는 미포함.
        /// </summary>
        public const int ExtraParamMinDrvFirmCode = 3030000;

        /// <summary>
        /// RALREVANBackgroundService.TakeMotorPositionAverage 기본 창(MT-DPM 등 스캔 시).
        /// </summary>
        public const int DefaultPositionAverageWindow = 5;

        /// <summary>
        /// Inclusive bounds, consulted only for firmware Main 300–399; a number inside needs
        /// developer mode. 600–644 overlap the first range but are caught earlier by
        /// DebugAndExtraRanges.
        /// </summary>
        private static readonly (int, int)[] DebugOnlyRanges =
        [
            (600, 661),
            (663, 667),
            (670, 673),
            (676, 803)
        ];

        /// <summary>
        /// Checked before DebugOnlyRanges, so 600–644 need IsExtraParamVisible (developer mode plus
        /// a drive firm code at or above ExtraParamMinDrvFirmCode), not developer mode alone.
        /// </summary>
        private static readonly (int, int)[] DebugAndExtraRanges =
        [
            (600, 644)
        ];

        /// <summary>
        /// Both bounds inclusive: 661 matches (600, 661), while 662 matches no entry of
        /// DebugOnlyRanges; an empty array gives false.
        /// </summary>
        private static bool InRanges(int n, (int, int)[] ranges)
        {
            foreach (var (a, b) in ranges)
            {
                if (n >= a && n <= b)
                    return true;
            }

            return false;
        }

        // 카탈로그 번호 수정 절대 금지.
        private static bool IsBlockedByDebugPolicy(int canonicalNo, in ScanContext ctx)
        {
            if (canonicalNo < 0)
                return false;
            // Only the 300–399 family has a debug policy; other families are never blocked here.
            if (ctx.Firmware.Main < 300 || ctx.Firmware.Main >= 400)
                return false;

            // 600~644: perm(IsPermittedIndex) + 30_300_000 이상일 때만. 개발자 모드 단독으로는 스킵 유지.
            if (InRanges(canonicalNo, DebugAndExtraRanges))
                return !ctx.IsExtraParamVisible;

            // With developer mode on but a firm code below the threshold, 650 is allowed while 640
            // stays blocked.
            if (InRanges(canonicalNo, DebugOnlyRanges))
                return !ctx.IsDeveloperMode;

            // IsSupportedByFirmware further limits 950/951 to Main 302, so both checks must pass.
            if (canonicalNo == 950 || canonicalNo == 951)
                return !ctx.IsDeveloperMode;

            return false;
        }

        /// <summary>
        /// 스캔/테스트/일괄로그에서 CommunicationService.Read_Driver에 넘기는 카탈로그(논리) 번호 → 드라이버 물리(POS) 번호.
        /// MC-300 맵 구간에서만 적용. 음수는 그대로 반환.
        /// </summary>
        public static int ToDisplayParamNo(int canonicalNo, in ScanContext ctx)
        {
            // Only Main 400+ with canonical 900–909 changes: 905 becomes 55. Unlike
            // TryMapCanonicalToPhysical, the 901/902 remap for Main below 300 is not applied here.
            if (canonicalNo < 0)
                return canonicalNo;
            if (ctx.Firmware.Main >= 400
                && Mc300Map.TryCanonicalToPhysical(canonicalNo, out var phys))
            {
                return phys;
            }

            return canonicalNo;
        }

        /// <summary>
        /// 드라이버에 전송된 물리(POS) 번호 → 카탈로그(논리) 번호. 미해석 구간은 <paramref name="physicalNo"/> 그대로, 음수면 -1.
        /// </summary>
        public static int ToCanonicalParamNo(int physicalNo, in ScanContext ctx)
        {
            // A negative input gives -1, whereas ToDisplayParamNo passes negatives through
            // unchanged.
            if (physicalNo < 0)
                return -1;
            // Inverse of ToDisplayParamNo for the mapped band: physical 52 becomes 902 when Main
            // is 400+, and any other number is returned as given.
            if (ctx.Firmware.Main >= 400
                && Mc300Map.TryPhysicalToCanonical(physicalNo, out var canon))
            {
                return canon;
            }

            return physicalNo;
        }

        /// <summary>
        /// Main of zero or below, or 400+, counts as readable without consulting a catalog;
        /// otherwise an entry marked IsHiddenForUiList counts as unreadable.
        /// </summary>
        private static bool IsReadableByInfoCatalogForRead(int canonicalNo, in ScanContext ctx)
        {
            if (canonicalNo < 0)
                return false;

            if (ctx.Firmware.Main <= 0 || ctx.Firmware.Main >= 400)
                return true;

            var infoCtx = new ParameterInfoCatalog_Fw300.ParameterInfoContext(
                DriverFirmCode: ctx.DriverFirmCode,
                DriverModelNo: ctx.DriverModelNo,
                Firmware: ctx.Firmware,
                HighInterface: ctx.HighInterface,
                isDeveloperMode: ctx.IsDeveloperMode);

            // 300–399 consult the Fw300 catalog; 1–299 fall through to the Fw000 catalog.
            if (ctx.Firmware.Main >= 300)
                return !ParameterInfoCatalog_Fw300.ResolveOrReserved(canonicalNo, infoCtx).IsHiddenForUiList;

            return !ParameterInfoCatalog_Fw000.ResolveOrReserved(canonicalNo, infoCtx).IsHiddenForUiList;
        }

        private static bool TryResolvePhysical(int canonicalNo, in ScanContext ctx, bool enforceMaxCanonical, out int physicalNo)
        {
            // physicalNo stays -1 whenever any check fails.
            physicalNo = -1;
            if (canonicalNo < 0)
                return false;

            // The read path caps canonical numbers below GetMaxCanonicalExclusive and applies
            // info-catalog visibility; the write path skips both, so it can accept numbers of 1000
            // and above or UI-hidden entries.
            if (enforceMaxCanonical)
            {
                var max = GetMaxCanonicalExclusive();
                if (canonicalNo >= max)
                    return false;
            }

            if (IsBlockedByDebugPolicy(canonicalNo, in ctx))
                return false;
            if (!IsSupportedByFirmware(canonicalNo, in ctx))
                return false;
            if (enforceMaxCanonical && ctx.Firmware.Main > 0 && ctx.Firmware.Main < 400
                && !IsReadableByInfoCatalogForRead(canonicalNo, in ctx))
                return false;
            if (!IsCanonicalParamSupported(canonicalNo, in ctx))
                return false;
            // For a non-negative number the mapping always succeeds, so this only exchanges the
            // canonical number for the physical one.
            if (!TryMapCanonicalToPhysical(canonicalNo, in ctx, out var mapped))
                return false;
            // The range check uses the mapped number: on Main 200, canonical 901 maps to 121 and
            // passes the 0–149 limit.
            if (!IsPhysicalParamSupportedOnDevice(mapped, in ctx))
                return false;

            physicalNo = mapped;
            return true;
        }

        /// <summary>
        /// 펌웨어별 인덱스 검증(펌웨어 배열의 >= 300 / < 300, 26~100 등) + 물리 노출 범위.
        /// 스캔 최대치 검사와 무관하게 내부/테스트 경로에서 재사용 가능합니다.
        /// </summary>
        public static bool TryToPhysicalParamNoForWrite(int canonicalNo, in ScanContext ctx, out int physicalNo)
        {
            // Write path: no scan maximum and no info-catalog visibility check.
            return TryResolvePhysical(canonicalNo, in ctx, false, out physicalNo);
        }

        public static bool TryToPhysicalParamNoForRead(int canonicalNo, in ScanContext ctx, out int physicalNo)
        {
            // Read path: the same chain used by scans, batches and GetNumbers.
            return TryResolvePhysical(canonicalNo, in ctx, true, out physicalNo);
        }

        /// <summary>
        /// Each field is the physical read number of a key setting, or -1 when it is not readable
        /// in this context or has no entry in this family's enum.
        /// </summary>
        public static Numbers GetNumbers(in ScanContext ctx)
        {
            // Main 1–299 use the Fw000 enum, which has no pulse, driver model, high interface or
            // baud entries.
            if (ctx.Firmware.Main > 0 && ctx.Firmware.Main < 300)
            {
                return new Numbers(
                    MotorSensorType: ii(in ctx, DefList.ParamContents_Fw000.SENSOR_TYPE),
                    MotorModelNo: ii(in ctx, DefList.ParamContents_Fw000.MODEL_NO),
                    PulseSingleValue: -1,
                    EncoderResolutionUpper: ii(in ctx, DefList.ParamContents_Fw000.ENC_RES_UPPER),
                    EncoderResolutionLower: ii(in ctx, DefList.ParamContents_Fw000.ENC_RES_LOWER),
                    Pole: ii(in ctx, DefList.ParamContents_Fw000.MOTOR_POLES),
                    DriverModelNo: -1,
                    OperationMode: ii(in ctx, DefList.ParamContents_Fw000.ACTION_MODE),
                    HighInterface: -1,
                    AbsBaudrate: -1);
            }

            // Main of zero or below and 300+ use the Fw300 enum, where the encoder upper/lower
            // fields do not exist.
            return new Numbers(
                MotorSensorType: ih(in ctx, DefList.ParamContents_Fw300.SENSOR_TYPE),
                MotorModelNo: ih(in ctx, DefList.ParamContents_Fw300.MOTOR_MODEL_NO),
                PulseSingleValue: ih(in ctx, DefList.ParamContents_Fw300.PULSE_SINGLE_VALUE),
                EncoderResolutionUpper: -1,
                EncoderResolutionLower: -1,
                Pole: ih(in ctx, DefList.ParamContents_Fw300.POLE_VALUE),
                DriverModelNo: ih(in ctx, DefList.ParamContents_Fw300.DRIVER_MODEL_NO),
                OperationMode: ih(in ctx, DefList.ParamContents_Fw300.OPE_MODE),
                HighInterface: ih(in ctx, DefList.ParamContents_Fw300.HIGH_INTERFACE),
                AbsBaudrate: ih(in ctx, DefList.ParamContents_Fw300.ABS_BAUDRATE)
            );
        }

        /// <summary>
        /// Immutable and passed by in; all derived flags are fixed when the constructor runs.
        /// </summary>
        public readonly record struct ScanContext
        {
            public FirmwareVersion Firmware { get; }

            public int HighInterface { get; }

            public int DriverFirmCode { get; }

            public int DriverModelNo { get; }

            public int HighInterfaceModelNo => HighInterface;

            public bool IsDeveloperMode { get; }

            public bool HasExtraParamSupport { get; }

            public bool IsExtraParamVisible { get; }

            public ScanContext(
                FirmwareVersion firmware,
                int highInterface,
                int driverFirmCode,
                bool isDeveloperMode,
                int driverModelNo = 0)
            {
                // A null firmware is replaced so later Firmware.Main and Firmware.Sub reads need
                // no null checks.
                Firmware = firmware ?? FirmwareVersion.Default;
                HighInterface = highInterface;
                DriverFirmCode = driverFirmCode;
                DriverModelNo = driverModelNo;
                IsDeveloperMode = isDeveloperMode;
                // E.g. firm code 3030000 with developer mode gives visible; 3029999, or developer
                // mode off, never does.
                HasExtraParamSupport = DriverFirmCode >= ExtraParamMinDrvFirmCode;
                IsExtraParamVisible = IsDeveloperMode && HasExtraParamSupport;
            }
        }

        /// <summary>
        /// Lazy iterator that yields every visited number, accepted or not; rejected items carry
        /// Physical -1.
        /// </summary>
        private static IEnumerable<ScanItem> EnumerateScanItems(int maxExclusive, ScanContext ctx,
            bool enforceMaxCanonical)
        {
            if (maxExclusive < 0)
                yield break;

            var canonical = 0;
            while (canonical < maxExclusive)
            {
                // The normalizer may jump forward over a gap; a result at or past maxExclusive
                // (1000 is the end marker) stops the scan.
                canonical = NormalizeScanCursor(canonical, in ctx);
                if (canonical >= maxExclusive)
                    yield break;

                if (TryResolvePhysical(canonical, in ctx, enforceMaxCanonical, out var physical))
                    yield return new ScanItem(canonical, true, physical);
                else
                    yield return new ScanItem(canonical, false, -1);

                // Incrementing after normalization visits each scannable number once: on Main
                // 400+, cursor 25 becomes 100, then 101 follows.
                canonical++;
            }
        }

        public static IReadOnlyList<ReadBatch> BuildReadBatches(
            int maxExclusive,
            in ScanContext ctx,
            int maxBatchSize,
            out int totalToRead)
        {
            // Clamping to zero makes the scan yield nothing, giving an empty list and totalToRead
            // 0.
            if (maxExclusive < 0)
                maxExclusive = 0;

            var pairs = new List<(int Canonical, int Physical)>();

            foreach (var item in EnumerateScanItems(maxExclusive, ctx, enforceMaxCanonical: true))
            {
                if (item.Ok)
                    pairs.Add((item.Canonical, item.Physical));
            }

            return BuildBatchesFromPairs(pairs, maxBatchSize, out totalToRead);
        }

        /// <summary>
        /// Canonical 0~999 중 <see cref="BuildDisplayableCanonicalNos"/>에 포함된 항목을 물리 번호로 변환한 뒤 배치를 만든다.
        /// 제외: 물리 번호로 변환할 수 없거나 장치의 물리 범위 밖인 항목.
        /// </summary>
        public static IReadOnlyList<ReadBatch> BuildDisplayableReadBatches(
            in ScanContext ctx,
            int maxBatchSize,
            out int totalToRead)
        {
            // Debug policy and firmware version gates are not applied on this path; only
            // displayability, mapping and device range filter the list.
            var canonicalsForLog = BuildDisplayableCanonicalNos(in ctx);
            var pairs = new List<(int Canonical, int Physical)>(canonicalsForLog.Length);
            for (var i = 0; i < canonicalsForLog.Length; i++)
            {
                var canonical = canonicalsForLog[i];
                if (!TryMapCanonicalToPhysical(canonical, in ctx, out var physical))
                    continue;
                if (!IsPhysicalParamSupportedOnDevice(physical, in ctx))
                    continue;
                pairs.Add((canonical, physical));
            }

            return BuildBatchesFromPairs(pairs, maxBatchSize, out totalToRead);
        }

        private static IReadOnlyList<ReadBatch> BuildBatchesFromPairs(
            IReadOnlyList<(int Canonical, int Physical)> pairs,
            int maxBatchSize,
            out int totalToRead)
        {
            // A non-positive size becomes 1, so every pair gets its own batch.
            if (maxBatchSize <= 0)
                maxBatchSize = 1;

            var result = new List<ReadBatch>();
            totalToRead = 0;

            var runStartCanonical = -1;
            var runStartPhysical = -1;
            var runCount = 0;
            // int.MinValue is a sentinel: no physical number equals it plus one, so the next pair
            // starts a new run.
            var prevPhysical = int.MinValue;

            // Local function sharing the run variables; it resets them so the next pair opens a
            // fresh run.
            void FlushRun()
            {
                // Guards against the first flush, made before any run has started.
                if (runStartCanonical >= 0 && runCount > 0)
                    result.Add(new ReadBatch(runStartCanonical, runCount) { PhysicalStartInclusive = runStartPhysical });

                runStartCanonical = -1;
                runStartPhysical = -1;
                runCount = 0;
            }

            for (var i = 0; i < pairs.Count; i++)
            {
                var (canonical, physical) = pairs[i];

                // Contiguity is judged on physical numbers only, in the order given. E.g. with
                // maxBatchSize 3, physicals 10,11,12,13,20 give batches (10,3),(13,1),(20,1) and
                // totalToRead 5; the 12→13 step splits because the first run was full.
                var continuous = runStartCanonical >= 0
                    && physical == prevPhysical + 1
                    && runCount < maxBatchSize;

                if (!continuous)
                {
                    FlushRun();
                    runStartCanonical = canonical;
                    runStartPhysical = physical;
                    runCount = 1;
                }
                else
                {
                    runCount++;
                }

                prevPhysical = physical;
                totalToRead++;

                // A full run is flushed at once and the sentinel restored, so the next pair cannot
                // join it.
                if (runCount >= maxBatchSize)
                {
                    FlushRun();
                    prevPhysical = int.MinValue;
                }
            }

            // Emits the trailing run left open by the loop.
            FlushRun();
            return result;
        }

        /// <summary>읽기 배치에 들어갈 카탈로그(논리) 번호 Canonical 배열(PRM_MAX 구간). Send 경로에서 물리는 이와 동일 순서.</summary>
        public static int[] BuildReadableCanonicalNos(in ScanContext ctx)
        {
            // Same filter as BuildReadBatches with the 1000 bound, returning canonical numbers
            // only, in ascending scan order.
            var maxExclusive = GetMaxCanonicalExclusive();
            var list = new List<int>(Math.Max(0, maxExclusive));
            foreach (var item in EnumerateScanItems(maxExclusive, ctx, enforceMaxCanonical: true))
            {
                if (item.Ok)
                    list.Add(item.Canonical);
            }

            return list.ToArray();
        }

        /// <summary>
        /// [RPRPRM] 로그 전용: 0~999 Canonical 중 카탈로그 지원(IsCanonicalParamSupported)이고,
        /// 펌웨어 Main 1~399에서는 카탈로그 정보상 읽기 가능(IsReadableByInfoCatalogForRead)인 항목만.
        /// </summary>
        public static int[] BuildDisplayableCanonicalNos(in ScanContext ctx)
        {
            // Visits every number 0–999 without cursor jumps, and applies neither debug policy nor
            // firmware version gates.
            var maxExclusive = GetMaxCanonicalExclusive();
            var list = new List<int>(Math.Max(0, maxExclusive));
            for (var n = 0; n < maxExclusive; n++)
            {
                if (!IsCanonicalParamSupported(n, in ctx))
                    continue;
                if (ctx.Firmware.Main > 0 && ctx.Firmware.Main < 400)
                {
                    if (!IsReadableByInfoCatalogForRead(n, in ctx))
                        continue;
                }

                list.Add(n);
            }

            return list.ToArray();
        }

        // X. 펌웨어 지원 여부
        internal static bool IsSupportedByFirmware(int canonicalMc200No, in ScanContext ctx)
        {
            // Only Main 300–399 have version gates; every other family accepts all numbers.
            if (ctx.Firmware.Main <= 0)
                return true;

            var m = ctx.Firmware.Main;
            if (m < 300 || m >= 400)
                return true;

            // Here Sub is called mainVersion and SubChar0 subVersion; letter comparisons use char
            // ordering.
            var mainVersion = ctx.Firmware.Sub;
            var subVersion = ctx.Firmware.SubChar0;

            bool fwGe303V02() =>
                m > 303 || (m == 303 && mainVersion >= 2);

            // 645–657 need Main 303 or later, whatever the sub version.
            if (canonicalMc200No >= 645 && canonicalMc200No <= 657)
            {
                return m >= 303;
            }

            switch (canonicalMc200No)
            {
                case 209:
                case 234:
                case 259:
                    // E.g. Main 300, Sub 2: SubChar0 'E' or '@' passes, 'D' fails; Sub 3 always
                    // passes, and Main 301+ always passes.
                    return m > 300 || (m == 300 && (mainVersion > 2 || (mainVersion == 2 && (subVersion == '@' || subVersion >= 'E'))));
                case 210:
                case 211:
                case 212:
                case 235:
                case 236:
                case 237:
                case 260:
                case 261:
                case 262:
                    return m > 303 || (m == 303 && mainVersion >= 1);
                case 308:
                    // Developer mode unlocks 308 on any Main 300–399.
                    return ctx.IsDeveloperMode || m > 303 || (m == 303 && (mainVersion > 1 || (mainVersion == 1 && subVersion >= 'L')));
                case 501:
                case 502:
                    // Main 303 needs Sub 2 or developer mode; Main 304+ always passes.
                    return fwGe303V02() || (ctx.IsDeveloperMode && m >= 303);
                case 500:
                    // Main 300–302 never pass; 303 needs developer mode or Sub 1+; 304+ always
                    // pass.
                    return m == 303 ? (ctx.IsDeveloperMode || mainVersion >= 1) : m >= 304;
                case 902:
                    return m >= 301 || (m == 300 && (mainVersion >= 4 || (mainVersion == 3 && (subVersion == '@' || subVersion >= 'G'))));
                case 950:
                case 951:
                    // Only Main 302 qualifies: Sub 4+ passes, Sub 3 needs SubChar0 'B' or later,
                    // and 303 fails.
                    return m == 302 && (mainVersion >= 4 || (mainVersion == 3 && subVersion >= 'B'));
                default:
                    return true;
            }
        }

        // Y. 물리 번호 변환
        // 카탈로그(PRM_MAX) 번호를 드라이버 POS에 쓰는 물리 번호로 변환한다.
        // 펌웨어 < 300은 901/902를 121/120으로, >= 400은 900~909를 50~59로 매핑하고, 그 외는 번호를 그대로 쓴다.
        private static bool TryMapCanonicalToPhysical(int canonicalMc200No, in ScanContext ctx, out int physicalNo)
        {
            // physicalNo is overwritten on every path that returns true; -1 remains only for
            // negative input.
            physicalNo = -1;
            if (canonicalMc200No < 0)
                return false;

            // The 901/902 remap applies only to Main 1–299.
            if (ctx.Firmware.Main > 0 && ctx.Firmware.Main < 300)
            {
                if (canonicalMc200No == 901)
                {
                    physicalNo = 121;
                    return true;
                }

                if (canonicalMc200No == 902)
                {
                    physicalNo = 120;
                    return true;
                }
            }

            if (ctx.Firmware.Main >= 400
                && Mc300Map.TryCanonicalToPhysical(canonicalMc200No, out var mc300Physical))
            {
                physicalNo = mc300Physical;
                return true;
            }

            // Main of zero or below, 300–399, and unmapped numbers keep their own number.
            physicalNo = canonicalMc200No;
            return true;
        }

        private static bool IsCanonicalParamSupported(int canonicalMc200No, in ScanContext ctx)
        {
            if (canonicalMc200No < 0)
                return false;

            // Only Main 400+ restricts by catalog band; other families accept any non-negative
            // number.
            if (ctx.Firmware.Main >= 400)
                return IsCanonicalParamSupportedMc300(canonicalMc200No);

            return true;
        }

        /// <summary>MC-300 카탈로그(전송 0~1000): 구간 내만 배치에 포함; 그 사이는 스킵.</summary>
        private static bool IsCanonicalParamSupportedMc300(int canonicalNo)
        {
            // Inclusive bands: 24 passes, 25 fails, 909 passes, 910 fails.
            if (canonicalNo <= 24)
                return true;
            if (canonicalNo >= 100 && canonicalNo <= 119)
                return true;
            if (canonicalNo >= 200 && canonicalNo <= 284)
                return true;
            if (canonicalNo >= 300 && canonicalNo <= 324)
                return true;
            if (canonicalNo >= 400 && canonicalNo <= 434)
                return true;
            if (canonicalNo >= 900 && canonicalNo <= 909)
                return true;
            return false;
        }

        /// <summary>
        /// Fixed offset both ways; only numbers inside the mapped band convert, everything else
        /// reports false with -1.
        /// </summary>
        private static class Mc300Map
        {
            // 카탈로그 900~909 → 물리 50~59
            public const int CanonicalStart = 900;
            public const int CanonicalEnd = 909;
            public const int Offset = 850;
            public const int PhysicalStart = 50;
            public const int PhysicalEnd = 59;

            public static bool IsMappedCanonical(int canonical) =>
                canonical >= CanonicalStart && canonical <= CanonicalEnd;

            public static bool IsMappedPhysical(int physical) =>
                physical >= PhysicalStart && physical <= PhysicalEnd;

            public static bool TryCanonicalToPhysical(int canonical, out int physical)
            {
                physical = -1;
                if (!IsMappedCanonical(canonical))
                    return false;
                // E.g. 903 − 850 = 53.
                physical = canonical - Offset;
                return true;
            }

            public static bool TryPhysicalToCanonical(int physical, out int canonical)
            {
                canonical = -1;
                if (!IsMappedPhysical(physical))
                    return false;
                // E.g. 59 + 850 = 909.
                canonical = physical + Offset;
                return true;
            }
        }

        private static bool IsPhysicalParamSupportedOnDevice(int physicalNo, in ScanContext ctx)
        {
            if (physicalNo < 0)
                return false;

            // Main of zero or below and 300–399 accept any non-negative physical number.
            var fw = ctx.Firmware.Main;
            if (fw > 0 && fw < 300)
            {
                // d_max: >= 220 → 0~199, >= 210 → 0~150, 그 외 → 0~149
                var dMax = fw >= 220 ? 199 : fw >= 210 ? 150 : 149;
                // E.g. Main 215 gives dMax 150, so 150 passes and 151 fails.
                return physicalNo <= dMax;
            }

            // MC-300: 물리 번호는 0~499만 허용.
            if (fw >= 400 && physicalNo >= 500)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the next scannable number at or above the cursor; Main of zero or below leaves
        /// it unchanged.
        /// </summary>
        private static int NormalizeScanCursor(int canonical, in ScanContext ctx)
        {
            if (canonical < 0)
                return canonical;

            if (ctx.Firmware.Main >= 400)
            {
                return NormalizeScanCursorMc300(canonical);
            }

            if (ctx.Firmware.Main >= 300)
            {
                return NormalizeScanCursorMc200(canonical, in ctx);
            }

            if (ctx.Firmware.Main > 0 && ctx.Firmware.Main < 300)
            {
                return NormalizeScanCursorMc110(canonical, in ctx);
            }
            return canonical;
        }

        private static int NormalizeScanCursorMc110(int canonical, in ScanContext ctx)
        {
            if (canonical < 0)
                return canonical;

            var fw = ctx.Firmware.Main;
            // Main 220+ jumps 200–999 to 1000, so the scan ends after 199, matching that family's
            // device limit in IsPhysicalParamSupportedOnDevice.
            if (fw >= 220)
            {
                if (canonical < 200 || canonical > 999)
                    return canonical;

                return 1000;
            }

            // Main 210–219 end after 150; lower versions end after 149.
            if (fw >= 210)
            {
                if (canonical < 151 || canonical > 999)
                    return canonical;

                return 1000;
            }

            if (canonical < 150 || canonical > 999)
                return canonical;

            return 1000;
        }

        private static int NormalizeScanCursorMc300(int canonical)
        {
            if (canonical < 0)
                return canonical;

            // MC-300 스캔 구간: 0~24, 100~119, 200~284, 300~324, 400~434, 900~902
            // 구간 안의 값은 그대로 두고, 갭에 걸리면 다음 구간 시작으로 이동한다.
            if (canonical <= 24)
                return canonical; // 0~24
            // E.g. 25 jumps to 100, 435 jumps to 900, and 903 jumps to 1000, ending the scan.
            if (canonical <= 99)
                return 100;
            if (canonical <= 119)
                return canonical; // 100~119
            if (canonical <= 199)
                return 200;
            if (canonical <= 284)
                return canonical; // 200~284
            if (canonical <= 299)
                return 300;
            if (canonical <= 324)
                return canonical;
            if (canonical <= 399)
                return 400;
            if (canonical <= 434)
                return canonical;
            if (canonical <= 899)
                return 900;
            if (canonical <= 902)
                return canonical; // 900~902
            return 1000;
        }

        private static int NormalizeScanCursorMc200(int canonical, in ScanContext ctx)
        {
            // ▼ MC-200 정상 구간 직전(갭)이면 구간 시작으로 계속 이동
            if (canonical >= 25 && canonical <= 99)
                return 100;
            if (canonical >= 120 && canonical <= 199)
                return 200;
            if (canonical >= 285 && canonical <= 299)
                return 300;
            if (canonical >= 325 && canonical <= 399)
                return 400;
            if (canonical >= 903 && canonical <= 949)
            {
                // Jumps to 950 only if 950 itself resolves for read; otherwise the scan ends.
                // TryResolvePhysical never calls a normalizer, so this cannot recurse back here.
                if (!TryToPhysicalParamNoForRead(950, in ctx, out _))
                    return 1000;
                return 950;
            }


            // ▼ 952~999: 스캔 종료
            if (canonical >= 952 && canonical <= 999)
                return 1000;

            // 950 and 951 come back unchanged and are still checked one by one by
            // TryResolvePhysical.
            return canonical;
        }

        /// <summary>
        /// The enum value is the canonical number itself.
        /// </summary>
        public static int CanonicalNoOf(DefList.ParamContents_Fw300 p) => (int)p;

        /// <summary>
        /// Used both as the scan bound and, by the cursor normalizers, as the end marker.
        /// </summary>
        public static int GetMaxCanonicalExclusive() => 1000;

        /// <summary>
        /// Physical read number for an Fw300 enum member, or -1 when the read path rejects it.
        /// </summary>
        internal static int ih(in ScanContext ctx, DefList.ParamContents_Fw300 p) =>
            TryToPhysicalParamNoForRead(CanonicalNoOf(p), in ctx, out var n) ? n : -1;

        /// <summary>
        /// Same as ih for an Fw000 enum member.
        /// </summary>
        internal static int ii(in ScanContext ctx, DefList.ParamContents_Fw000 p) =>
            TryToPhysicalParamNoForRead((int)p, in ctx, out var n) ? n : -1;

        /// <summary>
        /// Any field may be -1, meaning unavailable for this context or family.
        /// </summary>
        public readonly record struct Numbers(
            int MotorSensorType,
            int MotorModelNo,
            int PulseSingleValue,
            int EncoderResolutionUpper,
            int EncoderResolutionLower,
            int Pole,
            int DriverModelNo,
            int OperationMode,
            int HighInterface,
            int AbsBaudrate);

        /// <summary>
        /// StartInclusive is the canonical number of the first pair; the Count entries have
        /// consecutive physical numbers from PhysicalStartInclusive, which BuildBatchesFromPairs
        /// always sets.
        /// </summary>
        public readonly record struct ReadBatch(int StartInclusive, int Count)
        {
            public int CanonicalStartInclusive => StartInclusive;

            public int PhysicalStartInclusive { get; init; }
        }

        /// <summary>
        /// Physical is -1 whenever Ok is false.
        /// </summary>
        private readonly record struct ScanItem(int Canonical, bool Ok, int Physical);
    }
}
