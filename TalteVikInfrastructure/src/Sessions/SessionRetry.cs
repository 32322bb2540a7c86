/*
 * Runs an action up to five times, swallowing its exceptions and waiting 30 ms between attempts.
 * It returns once an attempt succeeds, the attempts run out or the token is cancelled, and it
 * never throws.
 */
using TalteVik.Domain.StaticValues;

namespace TalteVik.Infrastructure.Sessions;

/// <summary>瞬态异常重试统一帮手（静态）。旧实现三份漂移副本合并：
/// ① <c>Connect.RetryHelper.RetryNoThrowAsync(Func&lt;Task&gt;)</c>（生产路径，5/30ms、吞异常，供 Stop*/Drain 调用）；
/// ② <c>Connect._RetryNoThrowAsync(Func&lt;CancellationToken,Task&gt;, CancellationToken)</c>（5/30ms + ct，空 catch）；
/// ③ <c>Connect.RetryNoThrowAsync(func, maxRetries=3, delayMs=10)</c>（死代码 OCE 处理不一致，仅保留供参考，不导出）。
/// 本 public API 取 ①+② 的公共契约：5/30ms 退避、吞瞬态、尊重 ct（已取消/最后一次尝试后不再重试；OCE 仅当自身 ct 已取消才停，避免误吞内层 OCE）。
/// 安全约束约定：重试仅对**无副作用/幂等**的 Stop/Drain/Start 调用使用；StopStreamingAsync/StopGraphStreamingAsync/DrainAsync 为保持/终止/丢弃事件，
/// StartStreamingAsync/StartGraphStreamingAsync 为幂等（不重复启动租约）；WriteParameter 等**持仪末隔离**绝不入本类（瞬态异常须原样上抛）。
/// 原所在 partial 仅本方法族，故整文件下沉，无其他 partial 混搭；与 SessionRetry 语义及 API 签名整体对齐，纯存量 retry port，不改业务。</summary>
internal static class SessionRetry
{
    /// <summary>
    /// Uses CancellationToken.None, so only success or five failures end the loop; any token the
    /// action uses is handled inside the lambda.
    /// </summary>
    public static System.Threading.Tasks.Task RetryNoThrowAsync(System.Func<System.Threading.Tasks.Task> action) =>
        RetryNoThrowAsync(_ => action(), System.Threading.CancellationToken.None);

    public static async System.Threading.Tasks.Task RetryNoThrowAsync(
        System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task> action,
        System.Threading.CancellationToken ct)
    {
        const int retryCount = AppRuntimeConfig.Retry.RetryMax;
        for (var i = 0; i < retryCount; i++)
        {
            if (ct.IsCancellationRequested) return;
            try
            {
                await action(ct).ConfigureAwait(false);
                break;
            }
            catch (System.OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch
            {
                /* retry after delay */
            }

            // There is no delay after the last failure. Worst case is five attempts and four 30 ms
            // delays, about 120 ms plus the time spent in the action.
            if (i == retryCount - 1) return;
            // A cancelled delay ends the loop quietly instead of throwing.
            try { await System.Threading.Tasks.Task.Delay(AppRuntimeConfig.Retry.RetryDelayMs, ct).ConfigureAwait(false); }
            catch { break; }
        }
    }
}
