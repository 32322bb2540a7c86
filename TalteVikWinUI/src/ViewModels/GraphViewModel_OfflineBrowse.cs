/*
 * Shows saved captures with no connection: it uses the base constructor that takes only the
 * display converter and signal names, so start always answers OFFLINE and stop only records the
 * stopped state.
 */
using TalteVik.Domain.Repositories.Sessions;

namespace TalteVik.WinUI.ViewModels
{
    /// <summary>
    /// 接続セッションなしで保存済みデータを閲覧するためのグラフ ビューモデル。取得の開始は行わない。
    /// </summary>
    public sealed class GraphViewModel_OfflineBrowse : GraphViewModelBase
    {
        public GraphViewModel_OfflineBrowse(
            Func<int, long, double> toDisplay,
            string[] sigNames)
            : base(toDisplay, sigNames)
        {
        }

        // オフライン閲覧では取得を開始せず、常に "OFFLINE" を返す。
        public override Task<string> StartAsync(int mask902, int[] csvCols, CancellationToken ct)
            => Task.FromResult("OFFLINE");

        // 停止状態を記録するのみで、ドライバへの送信は行わない。
        public override Task<string> StopAsync(CancellationToken ct)
        {
            MarkStopped();
            return Task.FromResult("OK");
        }
    }
}
