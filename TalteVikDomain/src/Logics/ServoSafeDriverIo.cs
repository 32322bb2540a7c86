/*
 * Runs a driver action with the servo switched off when the inside servo-on I/O reads true, then
 * switches it back on only if the action succeeds. The servo state is read once, before the action
 * starts. SaveNeedsServoGuard decides from the main firmware version whether a save needs this
 * guard: for example, 250 or 401 needs it, while 0, 300 and 400 do not.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Logics;

/// <summary>
/// 書込・GUI領域 移動中のサーボ安全付き I/O。
/// サーボ状態は InsideServoOn の残存値（前回動作時の状態）を参照するため、
/// GUI領域移動中は毎回センサ値ではない残存値を取る点に留意。
/// </summary>
public static class ServoSafeDriverIo
{
    /// <summary>サーボが有効でなければそのまま <paramref name="action"/> を実行する。
    /// 有効であれば SERVO OFF → <paramref name="action"/> → SERVO ON を行う。<paramref name="action"/> が偽を返したら SERVO ON せず偽を返す。</summary>
    public static async Task<bool> RunWithServoSafeAsync(
        IDriverPort port, IConnectionCommandService commands, Func<CancellationToken, Task<bool>> action, CancellationToken ct)
    {
        if (port is null) throw new ArgumentNullException(nameof(port));
        if (commands is null) throw new ArgumentNullException(nameof(commands));
        if (action is null) throw new ArgumentNullException(nameof(action));

        // A null reading and a false reading both count as off, so no OFF/ON pair is sent unless
        // the read returns exactly true.
        var servoEnabled = (await commands.ReadServoOnInsideIoAsync(ct).ConfigureAwait(false)) == true;
        if (servoEnabled) await port.ServoOffAsync(ct).ConfigureAwait(false);
        // A false result, or an exception, skips the ServoOn below, so a servo that was on is left
        // off.
        if (!await action(ct).ConfigureAwait(false)) return false;
        if (servoEnabled) await port.ServoOnAsync(ct).ConfigureAwait(false);
        return true;
    }

    /// <summary>書込前にサーボOFFガードを掛けるかどうか。
    /// ドライバ版数が 0 以下、または 300〜400 の場合はガードを省略する（300〜400 は3秒ルール回避のため）。</summary>
    public static bool SaveNeedsServoGuard(FirmwareVersion fw) => fw.Main > 0 && (fw.Main < 300 || fw.Main > 400);
}
