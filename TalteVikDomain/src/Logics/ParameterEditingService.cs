/*
 * Moves general-tab parameter values between the UI and the connected drive.
 * ParameterEditingService opens an IO scope through the command service, maps each list number to
 * a physical number through ParameterSkipCatalog, reads or writes through the session's current
 * driver port, and then pushes the results into the command service's display cache.
 * ParameterReader does the single reads and turns each raw response line into an integer. It also
 * reads the whole list in batches and builds the connection-time snapshot. Unreadable values
 * become defaults, while session-level failures surface as InvalidOperationException carrying
 * displayable text.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using System.Globalization;
using static TalteVik.Domain.StaticValues.ParameterSkipCatalog;

namespace TalteVik.Domain.Logics;

/// <summary>
/// 一般タブの表示用パラメータ（文字列）を、セッションのドライバーポートから読み、書き、一括保存に使う。
/// UI のボタンから非同期メソッドを呼ぶ。失敗時は InvalidOperationException（表示可能な例外）を送出する。
/// </summary>
public sealed class ParameterEditingService
{
    /// <summary>
    /// Supplies the current driver port, parameter list and firmware version, which are read at
    /// each use rather than stored here.
    /// </summary>
    private readonly IConnectionInfoSource _info;
    /// <summary>
    /// Provides the IO scope, the display cache update and the servo-state read that the public
    /// operations go through.
    /// </summary>
    private readonly IConnectionCommandService _commands;

    public ParameterEditingService(
        IConnectionInfoSource info,
        IConnectionCommandService commands)
    {
        _info = info ?? throw new ArgumentNullException(nameof(info));
        _commands = commands ?? throw new ArgumentNullException(nameof(commands));
    }

    /// <summary>
    /// The port is looked up at call time inside the IO scope, so a session without a port gives a
    /// displayable error.
    /// </summary>
    private IDriverPort PortOrThrow()
        => _info.CurrentDriverPort
            ?? throw new InvalidOperationException(AppText.Err_Session_NoDriverPort);

    /// <summary>
    /// 対象番号の現在値をドライバーから読み、一覧番号と表示文字列（整数表記）の辞書を返す。
    /// 読み取り対象外の番号は辞書に入れない。読めなかった値は 0 とする。IO を排他して読み、
    /// 読み終えたら表示キャッシュを更新する。
    /// </summary>
    public async Task<Dictionary<int, string>> ReadManyAsync(
        IReadOnlyList<int> canonicalNos,
        ScanContext scanCtx,
        IProgress<(int done, int total)>? progress,
        CancellationToken ct
    )
    {
        // Null or empty input returns a new empty dictionary without entering the IO scope or
        // touching the cache.
        if (canonicalNos == null || canonicalNos.Count == 0)
        {
            return [];
        }

        // Duplicates are dropped so each number is read once, and progress counts distinct
        // numbers: [3, 3, 7] reports out of 2.
        var targets = canonicalNos.Distinct().ToArray();
        var total = targets.Length;
        var done = 0;
        var dict = new Dictionary<int, string>(targets.Length);

        // The IO scope is held for the whole loop, and await using releases it even when
        // cancellation or a port error ends the loop early.
        await using (await _commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
        {
            var port = PortOrThrow();
            var reader = new ParameterReader(port);
            foreach (var canonical in targets)
            {
                ct.ThrowIfCancellationRequested();
                // A number the catalog rejects for this scan context still advances progress, so
                // done reaches total, but it gets no dictionary entry.
                if (!ParameterSkipCatalog.TryToPhysicalParamNoForRead(canonical, scanCtx, out var phys))
                {
                    done++;
                    progress?.Report((done, total));
                    continue;
                }

                // A failed or unparsable read is stored as "0", the same text that a real zero
                // produces.
                var n = await reader.ReadIntOrDefaultAsync(phys, 0, ct).ConfigureAwait(false);
                dict[canonical] = n.ToString(CultureInfo.InvariantCulture);
                done++;
                progress?.Report((done, total));
            }
        }

        // Runs after the scope is released and only when every number was processed, so a
        // cancelled or failed loop leaves the cache unchanged.
        _commands.UpdateCachedParameters(dict);
        return dict;
    }

    /// <summary>
    /// 編集した値を順にドライバーへ書き込む。戻り値は書き込みに成功した件数と、成功した行の（変更前, 変更後）。
    /// 書き込み対象外の番号は飛ばす。成功した行が 1 件以上あれば
    /// <see cref="TalteVik.Domain.Repositories.Sessions.IConnectionCommandService.UpdateCachedParameters"/>で表示キャッシュを成功値で更新する。
    /// </summary>
    public async Task<(int count, Dictionary<int, (string Before, string After)> Applied)> WriteManyWithAppliedAsync(
        IReadOnlyList<(int canonicalNo, string valueText)>? items,
        ScanContext scanCtx,
        IProgress<(int done, int total)>? progress,
        CancellationToken ct
    )
    {
        // Null or empty input returns zero and an empty map without entering the IO scope.
        if (items == null || items.Count == 0)
        {
            return (0, new Dictionary<int, (string, string)>());
        }

        var total = items.Count;
        var done = 0;
        var ok = 0;
        // Keyed by list number, so a number given twice keeps only the later successful write
        // here, while ok counts both.
        var applied = new Dictionary<int, (string Before, string After)>(items.Count);

        await using (await _commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
        {
            var port = PortOrThrow();
            foreach (var (canonicalNo, valueText) in items)
            {
                ct.ThrowIfCancellationRequested();
                // Rejected numbers still advance progress but are neither written nor counted.
                if (!ParameterSkipCatalog.TryToPhysicalParamNoForWrite(canonicalNo, scanCtx, out var phys))
                {
                    done++;
                    progress?.Report((done, total));
                    continue;
                }

                // Taken from the session's parameter list before writing and kept as the Before
                // text; a number outside the list gives an empty string.
                var before = ParameterAt(canonicalNo);
                // Null text becomes an empty string, and the trimmed text is both sent and
                // recorded as the After value.
                var valueTrim = (valueText ?? "").Trim();
                // A false result leaves the row out of ok and applied but still advances progress;
                // an exception from the port propagates and skips the cache update below.
                if (await port.WriteParameterAsync(phys, valueTrim, ct).ConfigureAwait(false))
                {
                    ok++;
                    applied[canonicalNo] = (before, valueTrim);
                }

                done++;
                progress?.Report((done, total));
            }
        }

        // Only successful rows reach the cache, each carrying the exact text that was written.
        if (applied.Count > 0)
        {
            var byCanonical = new Dictionary<int, string>(applied.Count);
            foreach (var kv in applied)
            {
                byCanonical[kv.Key] = kv.Value.After;
            }

            _commands.UpdateCachedParameters(byCanonical);
        }

        return (ok, applied);
    }

    /// <summary>
    /// ドライバーのパラメータを初期化する。失敗した場合は<c>InvalidOperationException</c>。
    /// </summary>
    public async Task InitializeParametersAsync(CancellationToken ct)
    {
        // The IO scope is held across the whole initialize call, and a false result becomes a
        // displayable error.
        await using (await _commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
        {
            if (!await PortOrThrow().InitializeParametersAsync(ct).ConfigureAwait(false))
            {
                throw new InvalidOperationException(AppText.Err_Driver_InitFailed);
            }
        }
    }

    /// <summary>
    /// ドライバーの全パラメータを保存する。ファーム 400 以上でサーボ ON 中なら保存しない。
    /// 失敗した場合は<c>InvalidOperationException</c>。
    /// </summary>
    public async Task SaveParametersAsync(CancellationToken ct)
    {
        await using (await _commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
        {
            var port = PortOrThrow();
            // Only the main firmware number is compared: at 400 and above the servo state is read
            // before saving, and below 400 it is never read.
            if (_info.RoutingFirmwareVersion.Main >= 400)
            {
                // ファーム 400 帯の「全パラメータ Save」は、サーボ ON 中は危険。
                // 判定はドライバーから都度読み取る。
                var servoOn = await _commands.ReadServoOnInsideIoAsync(ct).ConfigureAwait(false);
                // Only a definite true blocks the save; false or null both go on to save.
                if (servoOn == true)
                {
                    throw new InvalidOperationException(AppText.Err_Parameter_ServoOnSaveForbidden);
                }
            }
            // Runs in the same IO scope as the servo read, and a false result becomes a
            // displayable error.
            if (!await port.SaveParametersAsync(ct).ConfigureAwait(false))
            {
                throw new InvalidOperationException(AppText.Err_Driver_SaveFailed);
            }
        }
    }

    /// <summary>
    /// Returns the current display text for a list number, or an empty string when there is no
    /// list, the slot is null or the number is out of range.
    /// </summary>
    private string ParameterAt(int canonical)
    {
        var p = _info.CurrentParameterList;
        if (p == null)
        {
            return "";
        }

        // The unsigned cast folds negative numbers into the range check: -1 becomes 4294967295,
        // which is never below Count.
        return (uint)canonical < p.Count
            ? p[canonical] ?? ""
            : "";
    }

}

/// <summary>
/// 物理番号のパラメータを順にドライバーから読む。
/// 一般タブのパラメータ一覧の表示用文字列（整数表記）を作る。
/// </summary>
public sealed class ParameterReader
{
    /// <summary>
    /// Matches the first run of digits with an optional sign, so "abc-12x" gives "-12". It is
    /// compiled once and shared by all instances.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex s_firstInt = new(
        @"[-+]?\d+",
        System.Text.RegularExpressions.RegexOptions.Compiled);
    private static readonly CultureInfo s_inv = CultureInfo.InvariantCulture;
    private readonly IDriverPort _port;

    public ParameterReader(IDriverPort port)
    {
        _port = port ?? throw new ArgumentNullException(nameof(port));
    }

    /// <summary>
    /// 1 件読み。応答<c>番号=値</c>なら右辺、それ以外は先頭の整数。応答が取れない・整数でないときは<paramref name="fallback"/>。
    /// </summary>
    public async Task<int> ReadIntOrDefaultAsync(int physicalParamNo, int fallback = 0, CancellationToken ct = default)
    {
        // A negative number returns the fallback without touching the port.
        if (physicalParamNo < 0)
        {
            return fallback;
        }

        try
        {
            var raw = await _port.ReadParameterAsync(physicalParamNo, ct).ConfigureAwait(false);
            var picked = TryParseIntFromDriverResponse(raw, out var v);
            return picked ? v : fallback;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so callers can stop; any other exception from the port
            // becomes the fallback.
            throw;
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>
    /// 表示対象のパラメータをバッチごとに読み、一覧番号の位置に文字列で詰める。読めなかった値は<c>null</c>。
    /// 進捗は百分率（0～100）で通知する。
    /// </summary>
    public async Task<IReadOnlyList<string>> ReadAllParameterAsync(
        ScanContext ctx,
        int maxExclusive,
        int maxBatchSize,
        IProgress<int>? progress,
        CancellationToken ct
    )
    {
        // A negative bound gives an empty result array, and a batch size of zero or less is raised
        // to one.
        if (maxExclusive < 0)
        {
            maxExclusive = 0;
        }

        if (maxBatchSize <= 0)
        {
            maxBatchSize = 1;
        }

        var result = new string[maxExclusive];

        // The catalog decides which numbers can be displayed and how they are grouped; totalToRead
        // is its count and serves as the progress denominator.
        var batches = ParameterSkipCatalog.BuildDisplayableReadBatches(
            ctx,
            maxBatchSize,
            out var totalToRead
        );
        var done = 0;
        // Reports 0% before any IO so the progress display starts from zero.
        Report(0);

        foreach (var b in batches)
        {
            ct.ThrowIfCancellationRequested();
            // Each batch reads consecutive physical numbers from PhysicalStartInclusive but stores
            // the values from list number StartInclusive, so the two numberings line up only
            // through the batch.
            var chunk = await ReadRangeAsStringAsync(b.PhysicalStartInclusive, b.Count, ct).ConfigureAwait(false);
            for (var k = 0; k < b.Count; k++)
            {
                var el = b.StartInclusive + k;
                // Positions at or beyond maxExclusive are dropped, and positions that no batch
                // covers keep null.
                if ((uint)el < (uint)result.Length)
                {
                    result[el] = chunk[k];
                }
            }

            done += b.Count;
            Report(done);
        }

        return result;

        void Report(in int current)
        {
            // The percent is current*100/total in long arithmetic, so 100 of 250 gives 40; a zero
            // total reports 100, and the result is clamped to 0..100.
            var percent = totalToRead <= 0
                ? 100
                : (int)((long)current * 100 / totalToRead);
            if (percent < 0)
            {
                percent = 0;
            }

            if (percent > 100)
            {
                percent = 100;
            }

            progress?.Report(percent);
        }
    }

    /// <summary>
    /// ファームに応じた番号で接続時のパラメータ値をドライバーから読み、<see cref="ConnectDriverSessionSnapshot"/>に詰める。
    /// ファーム 300 未満はエンコーダ分解能（上位・下位）からパルス値を組み立てる。
    /// </summary>
    /// <remarks>
    /// 読めなかった値は<c>0</c>とする。
    /// </remarks>
    public async Task<ConnectDriverSessionSnapshot> ReadInitialParameterAsync(
        FirmwareVersion fw,
        CancellationToken ct)
    {
        if (fw is null)
        {
            throw new ArgumentNullException(nameof(fw));
        }

        if (fw.Main <= 0)
        {
            throw new ArgumentException("FirmwareVersion.Main must be > 0", nameof(fw));
        }

        var main = fw.Main;
        // Only firmware 300 and above gets a driver firm code; below that the scan context uses 0.
        var firmCode = main >= 300 ? fw.ToDriverFirmCode() : 0;
        var ctx = new ScanContext(fw, 0, firmCode, DeveloperModeContext.IsEnabled, 0);
        // The number set comes from the scan context, so the same field can sit at a different
        // physical number on each firmware.
        var nu = ParameterSkipCatalog.GetNumbers(ctx);
        var kind = FirmwareVersion.ResolveDriverKind(fw.Main);

        var motorModelNo = await ReadIntOrDefaultAsync(nu.MotorModelNo, 0, ct).ConfigureAwait(false);
        var operationMode = await ReadIntOrDefaultAsync(nu.OperationMode, 0, ct).ConfigureAwait(false);

        // Below 300 the pulse value is built from two reads: upper 2 and lower 5000 give
        // 2*10000+5000 = 25000. The driver model, interface and baud rate are reported as 0.
        if (main < 300)
        {
            var sensorRaw = await ReadIntOrDefaultAsync(nu.MotorSensorType, 0, ct).ConfigureAwait(false);
            var encU = await ReadIntOrDefaultAsync(nu.EncoderResolutionUpper, 0, ct).ConfigureAwait(false);
            var encL = await ReadIntOrDefaultAsync(nu.EncoderResolutionLower, 0, ct).ConfigureAwait(false);
            var pulseRefRead = (encU * 10_000) + encL;
            return new ConnectDriverSessionSnapshot(
                kind,
                fw,
                new DriverConnectionSnapshot(
                    0,
                    motorModelNo,
                    pulseRefRead,
                    MotorSensorTypeSetting.FromFw000SensorType38(sensorRaw),
                    operationMode,
                    0,
                    0
                )
            );
        }

        // The driver model number is read only for 301 and above, so firmware exactly 300 reports
        // 0.
        var driverModelNo = main >= 301
            ? await ReadIntOrDefaultAsync(nu.DriverModelNo, 0, ct).ConfigureAwait(false)
            : 0;
        var pulseSingleValue = await ReadIntOrDefaultAsync(nu.PulseSingleValue, 0, ct).ConfigureAwait(false);
        var sensor0Raw = await ReadIntOrDefaultAsync(nu.MotorSensorType, 0, ct).ConfigureAwait(false);
        var accIf = await ReadIntOrDefaultAsync(nu.HighInterface, 0, ct).ConfigureAwait(false);
        int absBaud;
        // A negative number means this firmware has no such parameter, so no read is made and 0 is
        // used.
        if (nu.AbsBaudrate >= 0)
        {
            absBaud = await ReadIntOrDefaultAsync(nu.AbsBaudrate, 0, ct).ConfigureAwait(false);
        }
        else
        {
            absBaud = 0;
        }

        return new ConnectDriverSessionSnapshot(
            kind,
            fw,
            new DriverConnectionSnapshot(
                driverModelNo,
                motorModelNo,
                pulseSingleValue,
                MotorSensorTypeSetting.FromDriverCode(sensor0Raw),
                operationMode,
                accIf,
                absBaud
            )
        );
    }

    /// <summary>
    /// 連続した物理番号を順に読み、整数表記の文字列に詰める。読めなかった値は<c>null</c>。
    /// </summary>
    private async Task<string[]> ReadRangeAsStringAsync(
        int startInclusivePhysical,
        int count,
        CancellationToken ct)
    {
        // Both arguments are checked before allocating, and a zero count returns an empty array
        // without reading.
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count));
        }

        if (startInclusivePhysical < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(startInclusivePhysical));
        }

        var list = new string[count];
        for (var i = 0; i < count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var phys = startInclusivePhysical + i;
            // Reads one number at a time in order; a failed read leaves null in its slot and does
            // not stop the batch.
            list[i] = await ReadOneAsStringOrNullAsync(phys, ct).ConfigureAwait(false);
        }

        return list;
    }

    /// <summary>
    /// ドライバー値の読み一本
    /// </summary>
    private async Task<string> ReadOneAsStringOrNullAsync(int physicalParamNo, CancellationToken ct)
    {
        if (physicalParamNo < 0)
        {
            return null!;
        }

        try
        {
            var raw = await _port.ReadParameterAsync(physicalParamNo, ct).ConfigureAwait(false);
            return TryParseIntFromDriverResponse(raw, out var v)
                ? v.ToString(s_inv)
                : null!;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            return null!;
        }
    }

    /// <param name="raw">受信1行（例: <c>番号=値</c> または <c>?</c>）。</param>
    private static bool TryParseIntFromDriverResponse(string raw, out int value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(raw))
        {
            return false;
        }

        var t = raw.Trim();
        // 「番号=値」形式なら右辺を読む。
        var eq = t.LastIndexOf('=');
        // Uses the text after the last '=', so "12=-345" gives -345. When nothing follows, or the
        // right side holds no integer, the response counts as unreadable, so "12="
        // fails.
        if (eq >= 0)
        {
            if (TryPickFirstInt(t.Substring(eq + 1).Trim(), out value))
            {
                return true;
            }

            return false;
        }

        // A bare "?" has no digits and fails here.
        return TryPickFirstInt(t, out value);
    }

    private static bool TryPickFirstInt(string s, out int value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(s))
        {
            return false;
        }

        var m = s_firstInt.Match(s);
        if (!m.Success)
        {
            return false;
        }

        // Digits that overflow int, such as "99999999999", match the pattern but fail TryParse and
        // count as unreadable.
        return int.TryParse(m.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

}
