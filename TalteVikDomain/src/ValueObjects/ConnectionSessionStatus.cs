/*
 * Holds immutable status for connection work: display text, busy flag, progress percent and a
 * full-read UI lock. Text is either fixed or produced by a factory each time Text is read. Both
 * constructors clamp progress to 0–100 and force it to 0 whenever Busy is false. WithProgress
 * rebuilds through the matching constructor, so those rules reapply and the text source is kept.
 */
using System;

namespace TalteVik.Domain.ValueObjects;

/// <summary>
/// <see cref="TalteVik.Domain.ServiceInterfaces.IConnectionSessionCoordinator"/> が保持する接続・通信処理中の共有ステータス
/// （アプリケーション層が単一の真実として参照する値オブジェクト）。
/// </summary>
public readonly struct ConnectionSessionStatus
{
    /// <summary>
    /// A default-initialized struct skips the constructors, leaving both fields null, so its Text
    /// is null.
    /// </summary>
    private readonly string _text;
    /// <summary>
    /// Takes precedence over _text when set; if the factory returns null, Text falls back to _text,
    /// which is empty for factory-built instances.
    /// </summary>
    private readonly Func<string>? _textFactory;

    /// <summary>HUD や UI 通知へ渡すユーザー向け文言。</summary>
    public string Text => _textFactory?.Invoke() ?? _text;

    /// <summary>長時間の通信（応答待ちなど）処理中なら <see langword="true"/>。</summary>
    public bool Busy { get; }

    /// <summary>
    /// <see cref="Busy"/> が <see langword="true"/> の間のみ有効な進捗 %（0-100）。それ以外は 0。
    /// </summary>
    public int ProgressPercent { get; }

    /// <summary>
    /// 「全項目リード」実行中で、WPFコマンドの新規実行をアプリケーション層が拒否する状態なら
    /// <see langword="true"/>（Busy の有無に依存しない。<see cref="Busy"/> が <see langword="false"/> のままの
    /// 進捗緩和ステートなど、空のステータス表示でもコントロールがロックされ続けるように）。
    /// </summary>
    public bool UiLockedByFullRead { get; }

    /// <summary>
    /// <see langword="false"/> when the work is busy with no percentage to show (e.g. waiting for a
    /// power reset); fixed-text statuses always show it.
    /// </summary>
    public bool ProgressVisible { get; }

    /// <param name="text">HUD および UI 通知に表示する文言。</param>
    /// <param name="busy">真文脈＝接続や通信が処理中。</param>
    /// <param name="uiLockedByFullRead">「全項目リード」の排他期間中か（<see langword="true"/>）。</param>
    public ConnectionSessionStatus(string text, bool busy, bool uiLockedByFullRead)
        : this(text, busy, 0, uiLockedByFullRead)
    {
    }

    /// <param name="text">HUD および UI 通知に表示する文言。</param>
    /// <param name="busy">真文脈＝接続や通信が処理中。</param>
    /// <param name="progressPercent">進捗 0～100（未指定時は 0）。<paramref name="busy"/> が <see langword="false"/> のときは内部的に 0 に正規化。</param>
    /// <param name="uiLockedByFullRead">「全項目リード」の排他期間中か（<see langword="true"/>）。</param>
    public ConnectionSessionStatus(string text, bool busy, int progressPercent = 0, bool uiLockedByFullRead = false)
    {
        // A null text is stored as empty, so Text is never null for instances built here.
        _text = text ?? string.Empty;
        _textFactory = null;
        Busy = busy;

        var p = progressPercent;
        // Clamps out-of-range input, e.g. 150 gives 100 and -5 gives 0.
        if (p < 0) p = 0;
        if (p > 100) p = 100;

        // With busy false, even a requested 80 is stored as 0.
        ProgressPercent = busy ? p : 0;
        UiLockedByFullRead = uiLockedByFullRead;
        ProgressVisible = true;
    }

    /// <summary>
    /// 最終的な UI 表示用テキストを、コンストラクタ取得時点ではなく <see cref="Text"/> の評価時に生成するためのコンストラクタ。
    /// </summary>
    /// <param name="textFactory"><see cref="Text"/> 呼び出し都度評価される文言生成処理。</param>
    /// <param name="busy">真文脈＝接続や通信が処理中。</param>
    /// <param name="progressPercent">進捗 0～100（未指定時は 0）。</param>
    /// <param name="uiLockedByFullRead">「全項目リード」の排他期間中か（<see langword="true"/>）。</param>
    /// <param name="progressVisible">Whether a percentage is shown while busy (default <see langword="true"/>).</param>
    public ConnectionSessionStatus(Func<string> textFactory, bool busy, int progressPercent = 0, bool uiLockedByFullRead = false, bool progressVisible = true)
    {
        // A null factory throws here instead of falling back to fixed text.
        _textFactory = textFactory ?? throw new ArgumentNullException(nameof(textFactory));
        _text = string.Empty;
        Busy = busy;

        var p = progressPercent;
        if (p < 0) p = 0;
        if (p > 100) p = 100;

        ProgressPercent = busy ? p : 0;
        UiLockedByFullRead = uiLockedByFullRead;
        ProgressVisible = progressVisible;
    }

    /// <summary>
    /// 進捗％のみを差し替えた新インスタンス（<see cref="Text"/> / <see cref="Busy"/> / <see cref="UiLockedByFullRead"/> は変更しない）。
    /// </summary>
    public ConnectionSessionStatus WithProgress(int progressPercent)
    {
        // Keeps whichever text source the instance was built with, so factory text stays lazily
        // evaluated; with Busy false the new progress still ends up 0.
        if (_textFactory is null)
            return new ConnectionSessionStatus(_text, Busy, progressPercent, UiLockedByFullRead);

        return new ConnectionSessionStatus(_textFactory, Busy, progressPercent, UiLockedByFullRead, ProgressVisible);
    }
}
