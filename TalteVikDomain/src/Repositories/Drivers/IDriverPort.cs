/*
 * Sets the boundary through which upper layers operate a servo driver: firmware, parameter and
 * status reads, parameter writes and saves, graph streaming, digital inputs, absolute-check
 * control, motion and raw console commands. The read, parameter and streaming members must be
 * implemented. Most motion and console members have default bodies that throw
 * NotSupportedException, so they work only on implementations that override them. Some defaults
 * chain to one another, so overriding a base member also changes the overloads built on it. The
 * console path ends in SendRawCommandAsync, which ExecuteConsoleCommandAsync forwards to, and
 * ShouldRefreshDriverStatusAfterConsoleCommand returns false unless overridden.
 */
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Repositories.Drivers;

/// <summary>
/// 上位ドメインから見たドライバ操作の境界。
/// 具体実装（201E系シリアル）はInfra側で差し替える。
/// </summary>
public interface IDriverPort
{
    // ---------------------------------------------------------------------
    // Read
    // ---------------------------------------------------------------------
    Task<FirmwareVersion> ReadFirmwareAsync(CancellationToken ct);
    Task<string> ReadFirmwareRawAsync(CancellationToken ct);

    // Read整形済み値（表示や保存はApp/UIで行う）
    Task<string> ReadParameterAsync(int paramNo, CancellationToken ct);

    // ---------------------------------------------------------------------
    // Param / Session
    // ---------------------------------------------------------------------
    Task<bool> WriteParameterAsync(int paramNo, string value, CancellationToken ct);
    Task<bool> InitializeParametersAsync(CancellationToken ct);
    Task<bool> SaveParametersAsync(CancellationToken ct);

    // ---------------------------------------------------------------------
    // Status / Streaming
    // ---------------------------------------------------------------------
    Task<string> ReadDriverStatusAsync(CancellationToken ct);
    Task StartGraphStreamingAsync(CancellationToken ct);
    Task StopGraphStreamingAsync(CancellationToken ct);

    Task<bool> SetDigitalInputAsync(int dinNo, int dinValue, CancellationToken ct);
    Task<bool> StartAbsChkAsync(CancellationToken ct);
    Task<bool> CancelAbsChkAsync(CancellationToken ct);
    Task<string> ReadAbsChkStatusAsync(CancellationToken ct);

    // ---------------------------------------------------------------------
    // Motion
    // ---------------------------------------------------------------------

    /// <summary>
    /// FW 3.02 専用の GL 開始（201E プロトコル解釈はInfraへ委譲）。
    /// インターフェース変更を避けるため、既定実装は NotSupported。
    /// 3.02を扱う実装（例: Infra側シリアルドライバ）でオーバーライドして使用する。
    /// </summary>
    Task<bool> StartGraphStreamingLegacyFw302Async(CancellationToken ct)
        => throw new System.NotSupportedException(nameof(StartGraphStreamingLegacyFw302Async));

    /// <summary>
    /// Each of these defaults throws NotSupportedException carrying the member name, so a caller
    /// can tell which operation the implementation lacks.
    /// </summary>
    Task ServoOnAsync(CancellationToken ct) => throw new System.NotSupportedException(nameof(ServoOnAsync));
    Task ServoOffAsync(CancellationToken ct) => throw new System.NotSupportedException(nameof(ServoOffAsync));
    Task AlarmResetAsync(CancellationToken ct) => throw new System.NotSupportedException(nameof(AlarmResetAsync));
    Task CounterClearAsync(CancellationToken ct) => throw new System.NotSupportedException(nameof(CounterClearAsync));
    Task StopAsync(CancellationToken ct) => throw new System.NotSupportedException(nameof(StopAsync));
    Task HomeAsync(CancellationToken ct) => throw new System.NotSupportedException(nameof(HomeAsync));
    /// <summary>
    /// The fw-aware overload that follows defaults to calling this form, and it discards fw and
    /// commandParamLoad155. An implementation that overrides only this form therefore serves both
    /// overloads; if neither is overridden, both throw NotSupportedException.
    /// </summary>
    Task JogStartAsync(bool cw, int speedPercent, CancellationToken ct) => throw new System.NotSupportedException(nameof(JogStartAsync));

    /// <summary>JOG開始: N153設定(0.1/0.05/0.01)→JCW/JCCW。不要ならcommandParamLoad155=0。drain済み前提。送信のみ。</summary>
    Task JogStartAsync(FirmwareVersion fw, bool cw, int speedPercent, int commandParamLoad155, CancellationToken ct)
        => JogStartAsync(cw, speedPercent, ct); // 既定: 155非対応FW用（ST0完了以降想定）

    /// <summary>
    /// The default ignores fw and delegates to StopAsync, whose own default throws, so this throws
    /// too unless one of the two is overridden.
    /// </summary>
    Task JogStopAsync(FirmwareVersion fw, CancellationToken ct)
        => StopAsync(ct); // 既定: ST0

    Task StepMoveAsync(long pos, int speed, CancellationToken ct) => throw new System.NotSupportedException(nameof(StepMoveAsync));
    Task PositionMoveAsync(long pos, int speed, CancellationToken ct) => throw new System.NotSupportedException(nameof(PositionMoveAsync));

    /// <summary>注文書: 送信し、可能なら直後の1行を返す（通常タブからの手動コマンド用）。</summary>
    Task<string> SendRawCommandAsync(string line, CancellationToken ct) => throw new System.NotSupportedException(nameof(SendRawCommandAsync));

    /// <summary>
    /// 手動コンソール送信直後に1回 RST を行うかどうか（既定は行わない）。
    /// </summary>
    bool ShouldRefreshDriverStatusAfterConsoleCommand(string line) => false;

    /// <summary>注文書: 手動コンソールとドメイン判定が一致するよう、<see cref="SendRawCommandAsync"/> と同等のエイリアス（実装は委譲）。</summary>
    Task<string> ExecuteConsoleCommandAsync(string line, CancellationToken ct) => SendRawCommandAsync(line, ct);
}
