namespace TalteVik.Domain.ValueObjects
{
    /// <summary>
    /// モデル設定反映の結果（<see cref="ConnectivityServices.IDriverConnectivityService.ApplyModelSettingsAsync"/> の戻り値）。
    /// </summary>
    /// <param name="Success">ドライバー側の反映が成功したか（論理的に接続保持中であること）。</param>
    /// <param name="Message">ステータス表示用の説明（エラー要約など任意）。<see langword="null"/> のときは成功扱いの既定文。</param>
    /// <param name="After">反映完了後のドライバー側リード関連先頭量のスナップショット（UI・履歴同期用。<see cref="Success"/> が <see langword="true"/> のとき <see langword="null"/> を期待しない）。</param>
    public sealed record ApplyModelSettingsResult(bool Success, string Message, ConnectDriverSessionSnapshot After);
}
