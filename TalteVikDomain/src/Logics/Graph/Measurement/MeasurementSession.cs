/*
 * Keeps measurement pairs in the order they were registered, plus a state machine (Idle,
 * AwaitingStart, AwaitingEnd) that decides what a new point does. Each set is an immutable record,
 * so every edit replaces the list entry with a with-copy, and references taken earlier become
 * stale. Ids and colour indices only grow until Clear. An epoch counter lets a suspended session
 * find out that the graph data changed while it was away, and drop its sets when it is
 * reactivated.
 */
using System.Collections.Generic;

namespace TalteVik.Domain.Logics.Graph.Measurement;

/// <summary>計測点（スナップ済み。Sig はスナップした信号。Y は描画時スケーリング済みの Y 座標）。</summary>
/// <param name="Sig">-1..13（-1=t、0..12=NetSi(n) N0..N12）。</param>
/// <param name="TimeMs">Xサーバ値換算の時刻[ms]（旧 TX）。</param>
/// <param name="Y">スケーリング済み Y 座標（旧 TY）。</param>
public readonly record struct MeasurePoint(int Sig, double TimeMs, double Y);

/// <summary>計測の1組（開始点+終了点）。ラベル位置・色のメタデータを保持する。</summary>
/// <param name="Id">識別子（再計算の整合のため付番）。</param>
/// <param name="ColorIndex">パレット色インデックス（描画側で変換）。</param>
/// <param name="Start">開始点。</param>
/// <param name="End">終了点（AwaitingEnd の間は null）。</param>
/// <param name="LabelTimeMs">経過時間ラベルの配置X（ドラッグ補正可）。</param>
/// <param name="LabelY">ラベルの配置Y（ドラッグ補正可）。</param>
public sealed record MeasurementSet(
    int Id,
    int ColorIndex,
    MeasurePoint Start,
    MeasurePoint? End,
    double? LabelTimeMs = null,
    double? LabelY = null)
{
    /// <summary>経過時間[ms]（終点-始点。旧 ctTimeLabel。AwaitingEnd の間は null）。</summary>
    public double? ElapsedMs => End.HasValue ? End.Value.TimeMs - Start.TimeMs : null;
}

/// <summary>
/// 計測セッション（旧 ctMeasureTime/ctTimeLabel/ctLabel 配列、Count、ctLabelX/Y、ClickNo=0/1 の集約）。
/// </summary>
public sealed class MeasurementSession
{
    private readonly List<MeasurementSet> _sets = new();
    /// <summary>
    /// Ids are not reused after a removal and are reset only by Clear, so an Id still finds its set
    /// after earlier sets are removed.
    /// </summary>
    private int _nextId = 1;
    /// <summary>
    /// Grows by one with each new set and is never decreased on removal.
    /// </summary>
    private int _nextColorIndex;
    private int _graphDataEpoch;
    /// <summary>
    /// Holds the epoch captured by SuspendForReentry; null means the session is not suspended.
    /// </summary>
    private int? _suspendedAtEpoch;

    /// <summary>現在の計測状態。</summary>
    public MeasurementState CurrentState { get; private set; }

    /// <summary>登録済みの組（登録順）。</summary>
    public IReadOnlyList<MeasurementSet> Sets => _sets;

    /// <summary>登録済みの組数。</summary>
    public int Count => _sets.Count;

    /// <summary>終了点待ち（AwaitingEnd）かどうか（旧 ClickNo=1。終了点反映・自動スクロール判定の対象）。</summary>
    public bool IsAwaitingEnd => CurrentState == MeasurementState.AwaitingEnd;

    /// <summary>新しい組を開始する準備（Idle なら開始点待ちへ遷移。それ以外では何もしない）。</summary>
    public void BeginNewSet()
    {
        // While AwaitingEnd, this does nothing, so the open set keeps waiting for its end point.
        if (CurrentState == MeasurementState.Idle)
            CurrentState = MeasurementState.AwaitingStart;
    }

    /// <summary>計測点を投入する（旧 Cre_Graph_TimePoint 相当）。
    /// AwaitingEnd の間は現在組の終了点を設定し、AwaitingStart（または組なしの待機状態）では組を新規追加する。</summary>
    /// <returns>投入後の現在の組。受理できない状態（組ありの Idle）は null。</returns>
    public MeasurementSet? AddPoint(MeasurePoint p)
    {
        // The open set is always the last entry, because only the append branch below enters
        // AwaitingEnd.
        if (CurrentState == MeasurementState.AwaitingEnd)
        {
            var current = _sets[^1] with { End = p };
            _sets[^1] = current;
            CurrentState = MeasurementState.Idle;
            return current;
        }

        // An empty list in Idle also accepts a point, so the first click works without
        // BeginNewSet. Once sets exist, Idle rejects points until BeginNewSet is called.
        if ((_sets.Count == 0 && CurrentState == MeasurementState.Idle) || CurrentState == MeasurementState.AwaitingStart)
        {
            // On a fresh session, the first set gets Id 1 and colour 0, and the second gets Id 2
            // and colour 1.
            var set = new MeasurementSet(_nextId++, _nextColorIndex++, p, End: null);
            _sets.Add(set);
            CurrentState = MeasurementState.AwaitingEnd;
            return set;
        }

        return null;
    }

    /// <summary>指定組を削除する（旧 ctMeasureTime/ctTimeLabel/ctLabel の再確保削除）。</summary>
    /// <returns>指定組が見つかり削除できた場合 true。</returns>
    public bool RemoveSet(int setId)
    {
        int index = IndexOfId(setId);
        if (index < 0)
            return false;
        bool removesOpenSet = index == _sets.Count - 1;
        _sets.RemoveAt(index);
        // The state becomes Idle unless an earlier set was removed while the last set still waits
        // for its end point, so the next AddPoint then needs BeginNewSet unless the list is now empty.
        if (CurrentState != MeasurementState.AwaitingEnd || removesOpenSet)
            CurrentState = MeasurementState.Idle;
        return true;
    }

    /// <summary>直近の組を取消す（旧 計測取り消しメニュー）。</summary>
    /// <returns>組があり取消せた場合 true。</returns>
    public bool RemoveLast()
    {
        if (_sets.Count == 0)
            return false;
        _sets.RemoveAt(_sets.Count - 1);
        // Same as RemoveSet: the state becomes Idle even if the removed set was still waiting for
        // its end point.
        CurrentState = MeasurementState.Idle;
        return true;
    }

    /// <summary>指定組の開始点/終了点を置き換える（移動ポイント指定の補正。旧 GetCareful 相当）。</summary>
    /// <returns>組が見つかり更新できた場合 true。</returns>
    public bool MovePoint(int setId, MeasurementRole role, MeasurePoint snapped)
    {
        int index = IndexOfId(setId);
        if (index < 0)
            return false;

        var set = _sets[index];
        if (role == MeasurementRole.Start)
        {
            _sets[index] = set with { Start = snapped };
            return true;
        }

        // An open set has no end point yet, so a request to move End is refused.
        if (set.End is null)
            return false;
        _sets[index] = set with { End = snapped };
        return true;
    }

    /// <summary>指定組の経過時間ラベルの配置（LabelTimeMs/LabelY）を置き換える（ラベル=テキストボックスドラッグ補正）。</summary>
    public bool MoveLabel(int setId, double labelTimeMs, double labelY)
    {
        int index = IndexOfId(setId);
        if (index < 0)
            return false;
        _sets[index] = _sets[index] with { LabelTimeMs = labelTimeMs, LabelY = labelY };
        return true;
    }

    /// <summary>指定 setId の組の登録順インデックスを返す（見つからなければ -1）。</summary>
    public int IndexOfId(int setId)
    {
        // A linear scan; Ids are unique until Clear, so the first match is the only one.
        for (int i = 0; i < _sets.Count; i++)
        {
            if (_sets[i].Id == setId)
                return i;
        }

        return -1;
    }

    /// <summary>計測情報を全消去する（旧 Clear_Measure）。</summary>
    public void Clear()
    {
        _sets.Clear();
        // Numbering restarts here, so Ids issued before the clear can be issued again.
        _nextId = 1;
        _nextColorIndex = 0;
        CurrentState = MeasurementState.Idle;
    }

    /// <summary>グラフデータ系の新規読込・クリアでエポックを進める。</summary>
    public void BeginGraphDataEpoch() => _graphDataEpoch++;

    /// <summary>他画面へ退出し戻り待ちにする。再入場時にエポック比較で判定する。</summary>
    public void SuspendForReentry() => _suspendedAtEpoch = _graphDataEpoch;

    /// <summary>再入場時に呼ぶ。退出後にエポックが進んでいたら計測を空クリアして false、
    /// それ以外（進んでいない・退出していない）は持ち越して true。</summary>
    public bool ReactivateOrRefresh()
    {
        // For example, if the session was suspended at epoch 2 and BeginGraphDataEpoch then ran
        // once, 2 != 3 and the sets are cleared. With no suspension, expired is false.
        var expired = _suspendedAtEpoch.HasValue && _suspendedAtEpoch.Value != _graphDataEpoch;
        // The mark is reset on every call, so a later call without a new suspension always carries
        // the sets over.
        _suspendedAtEpoch = null;
        if (expired)
        {
            Clear();
            return false;
        }

        return true;
    }
}
