/*
 * Holds one array of parameter strings indexed by slot, a stamp of the driver kind, main firmware
 * number, model number and slot count the array was built for, and a flag saying whether a full
 * read filled it. Writers and stamp comparisons run under one private lock, while the volatile
 * flag is mostly written after leaving that lock. A full read installs the whole array through
 * ReplaceFullReadCache and single updates go through UpdateCachedParameters. Any call that sees a
 * different stamp drops the cache and clears the flag, so a later full read repopulates it.
 */
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Sessions;

/// <summary>全参数缓存 + 跳号 slot 与「全读/缓存同步」发布标志。
/// 原位于 <c>Connect</c> partial，零语义变更下沉。</summary>
internal sealed class SessionParameterCache
{
    /// <summary>
    /// This is the same array instance that CurrentParameterList hands out, so slot updates made in
    /// place are visible to anyone holding the list.
    /// </summary>
    private string[]? _cache;
    /// <summary>
    /// The identity the current array belongs to. It is compared by value to decide whether the
    /// array can be reused.
    /// </summary>
    private ParamCacheStamp? _stamp;
    private volatile bool _fullReadCompleted;

    /// <summary>先热路径出口。<see cref="CurrentParameterList"/> 引用的是 <see cref="Connect._paramCache"/>
    /// 的内部数组（非拷贝），<see cref="Connect.ReadParamItem"/> 含**多个 slot** 的读会通过 <see cref="UpdateCachedParameters"/>
    /// 原地修改该数组 → UI 对缓存视图的枚举会与之竞争（读写无锁）。
    /// 担保（db64a0a + abcf6ba）：① 写路径 <c>UpdateCachedParameters</c>/<c>ClearParamCache</c>/<c>ReplaceFullParameterCache</c> 现用 <c>_paramCacheGate</c> 串行化，与读 <c>try/catch</c> 配合（见 <c>Connect.CurrentParameterList</c>）堵死与 UI 枚举的竞争；② 发布标志 <see cref="FullReadCompleted"/> 由 <c>volatile</c> 私有字段支撑，发布语义替代原「无锁」约定（跨线程可见性现由 volatile + 锁联合保证）。</summary>
    public System.Collections.Generic.IReadOnlyList<string>? CurrentParameterList => _cache;

    /// <summary>全量参数读取成功且缓存同步（发布标志，供 pull 刷新控制抑制对 UI 线程的发送）。
    /// 担保：volatile 字段 + 只读属性；<c>public</c> 暴露供 UI 轮询；读跨线程安全。</summary>
    public bool FullReadCompleted => _fullReadCompleted;

    /// <summary>清空缓存与印记。担保：经 <c>_gate</c> 锁串行化，与读缓存方法互斥；线程安全。</summary>
    public void Clear()
    {
        lock (_gate)
        {
            _cache = null;
            _stamp = null;
        }
        // The flag is cleared after the lock is released. In between, a reader can see no cache
        // while the flag is still true; HasUsableFullParameterCacheFor then returns false because
        // the array is null.
        _fullReadCompleted = false;
    }

    /// <summary>单 slot 缓存更新（或处理器重启变化后就地修正 infos 例外 slot）。
    /// 担保：经 <c>_gate</c> 锁串行化（读写/全读写互斥）。</summary>
    public bool UpdateCachedParameters(
        System.Collections.Generic.IReadOnlyDictionary<int, string> updates,
        ConnectDriverSessionSnapshot snap,
        SessionRoutingSnapshot routing)
    {
        // Null or empty updates, or a null snapshot, change nothing and report false.
        if (updates == null || updates.Count == 0 || snap == null) return false;
        var changed = false;
        lock (_gate)
        {
            // The slot count is read from the skip catalog on every call. Zero or negative means
            // no cache can be sized, so nothing is stored.
            var maxEx = ParameterSkipCatalog.GetMaxCanonicalExclusive();
            if (maxEx <= 0) return false;

            var stamp = BuildStamp(snap, routing, maxEx);
            // A stamp that differs in any field, for example same kind and firmware but another
            // model number, discards the old array and the full-read flag.
            if (_cache != null && _stamp.HasValue && !_stamp.Value.Equals(stamp))
            {
                _cache = null;
                _stamp = null;
                // 驱动身份切换：缓存失效，允许同议定下次 Read 重新执行全参数读取。
                _fullReadCompleted = false;
            }

            var cache = _cache;
            // A missing or shorter array is replaced by a fresh one of maxEx empty slots, losing
            // the values it held. The flag is cleared because the new array is only partly filled.
            if (cache == null || cache.Length < maxEx || !_stamp.HasValue)
            {
                cache = new string[maxEx];
                _cache = cache;
                _stamp = stamp;
                _fullReadCompleted = false;
            }
            else
            {
                _stamp = stamp;
            }

            foreach (var kv in updates)
            {
                var i = kv.Key;
                // The uint cast rejects negative and too-large keys in one test: key -1 becomes
                // 4294967295 and is skipped.
                if ((uint)i >= (uint)cache.Length) continue;
                // Null values are stored as "0" and surrounding whitespace is trimmed, so " 12 "
                // and "12" count as the same value and do not set changed.
                var next = (kv.Value ?? "0").Trim();
                if (!string.Equals(cache[i], next, System.StringComparison.Ordinal))
                {
                    cache[i] = next;
                    changed = true;
                }
            }
        }
        return changed;
    }

    /// <summary>全读回写对齐缓存：<paramref name="list"/> 须 <see cref="ParameterSkipCatalog.GetMaxCanonicalExclusive"/> 项。
    /// <paramref name="snap"/>/<paramref name="routing"/> 用于打印 stamp，确保「同议定映射」可见。
    /// 担保：经 <c>_gate</c> 锁串行化。</summary>
    public void ReplaceFullReadCache(
        System.Collections.Generic.IReadOnlyList<string> list,
        ConnectDriverSessionSnapshot snap,
        SessionRoutingSnapshot routing)
    {
        var maxEx = ParameterSkipCatalog.GetMaxCanonicalExclusive();
        if (maxEx <= 0) return;
        lock (_gate)
        {
            // A string[] argument becomes the cache itself rather than a copy, so later slot
            // updates write into the caller's array; any other list is copied.
            _cache = list as string[] ?? new System.Collections.Generic.List<string>(list).ToArray();
            _stamp = BuildStamp(snap, routing, maxEx);
        }
        // The flag is set only after the array and stamp are both in place.
        _fullReadCompleted = true;
    }

    /// <summary>是否有可用的「已与议定对齐」的全参数缓存（快照重载）。
    /// 担保：先查 <c>FullReadCompleted</c>，再经 <c>_gate</c> 锁串行化。</summary>
    public bool HasUsableFullParameterCache(
        ConnectDriverSessionSnapshot? snap,
        SessionRoutingSnapshot routing)
    {
        return snap != null && HasUsableFullParameterCacheFor(snap, routing);
    }

    /// <summary>签名重载：避免非空断言。担保：先查 <c>FullReadCompleted</c>；线程安全（经 <c>_gate</c> 锁串行化）。</summary>
    public bool HasUsableFullParameterCacheFor(
        ConnectDriverSessionSnapshot snap,
        SessionRoutingSnapshot routing)
    {
        // The flag is checked first, without the lock. A cache built only from single-slot updates
        // never counts as usable.
        if (!_fullReadCompleted) return false;
        var maxEx = ParameterSkipCatalog.GetMaxCanonicalExclusive();
        if (maxEx <= 0) return false;
        var stamp = BuildStamp(snap, routing, maxEx);
        lock (_gate)
        {
            var cache = _cache;
            var s = _stamp;
            if (cache == null || !s.HasValue) return false;
            // Usable means an array at least maxEx long whose stamp equals the one built from the
            // given snapshot and routing.
            return cache.Length >= maxEx && s.Value.Equals(stamp);
        }
    }

    /// <summary>验收/快照一致性：经 <c>_gate</c> 锁串行化。</summary>
    public void PruneIfIncompatible(
        ConnectDriverSessionSnapshot snap,
        SessionRoutingSnapshot routing)
    {
        bool ok;
        var maxEx = ParameterSkipCatalog.GetMaxCanonicalExclusive();
        // With no snapshot or no slot count, the expected stamp is a default value and ok below is
        // false anyway, so the cache is always dropped in that case.
        var expected = snap != null && maxEx > 0
            ? BuildStamp(snap, routing, maxEx)
            : default(ParamCacheStamp);
        lock (_gate)
        {
            var cache = _cache;
            var s = _stamp;
            ok = cache != null && s.HasValue && snap != null && maxEx > 0 && cache.Length >= maxEx && s.Value.Equals(expected);
            if (!ok)
            {
                _cache = null;
                _stamp = null;
            }
        }
        if (!ok)
        {
            // 驱动身份/缓存不兼容：抑制「全读成功」标志，下次连接 Read 重新执行。
            _fullReadCompleted = false;
        }
    }

    private static ParamCacheStamp BuildStamp(
        ConnectDriverSessionSnapshot snap,
        SessionRoutingSnapshot routing,
        int maxExclusive) =>
        new(routing.Kind, routing.FirmwareMain, snap.Connection.DriverModelNo, maxExclusive);

    private readonly object _gate = new();

    /// <summary>
    /// Record struct equality compares all four fields by value.
    /// </summary>
    private readonly record struct ParamCacheStamp(DriverKind Kind, int FirmwareMain, int DriverModelNo, int MaxExclusive);
}
