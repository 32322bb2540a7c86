/*
 * Exports the connected drive's parameters to a text file and imports such a file back into the
 * drive. Export picks the canonical parameter numbers to save, takes their values from the session
 * cache, reads the rest from the device and writes one "#physical,value" line for each after a
 * "Created:" header. Import parses such a file, maps physical numbers back to canonical ones and
 * writes only the values that differ from the cache. Every path passes values through
 * NormalizeParamValue, so blank and padded values compare and save the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;

namespace TalteVik.Domain.Logics
{
    /// <summary>
    /// Stateless helpers; every call builds its own scan context, maps and dictionaries.
    /// </summary>
    public static class ParameterTextFileIo
    {
        /// <summary>
        /// A connect snapshot and a driver port must exist, or the method throws before any device
        /// traffic. One scan context drives number selection, device reads and the
        /// canonical-to-physical mapping.
        /// </summary>
        public static async Task ExportCurrentDriverParametersToTextAsync(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            string path,
            IReadOnlyCollection<int>? restrictCanonicalNos,
            IProgress<(int, int)>? progress,
            CancellationToken ct)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            if (commands == null)
                throw new ArgumentNullException(nameof(commands));
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException(AppText.Err_Common_PathEmpty, nameof(path));

            var snap = info.CurrentConnectResult
                ?? throw new InvalidOperationException(AppText.Err_Session_NoConnectSnapshot);
            if (info.CurrentDriverPort == null)
                throw new InvalidOperationException(AppText.Err_Session_NoDriverPort);

            var scanCtx = new ParameterSkipCatalog.ScanContext(
                snap.Firmware,
                snap.Connection.HighInterface,
                info.RoutingDriverFirmCode,
                info.IsDeveloperModeEnabled,
                0);

            // A null or empty restriction exports every displayable canonical number.
            var exportCanon = BuildExportCanonicalNos(in scanCtx, restrictCanonicalNos);
            var values = new Dictionary<int, string>(exportCanon.Length);
            // Values already held by the session list fill the dictionary, and the method gets
            // back the canonical numbers still unknown.
            var missing = CollectFromSessionCache(exportCanon, info.CurrentParameterList, values);

            // The device is read only when something is missing; with a complete cache the export
            // needs no communication.
            if (missing.Count > 0)
            {
                var si = new TalteVik.Domain.Logics.ParameterEditingService(info, commands);
                var read = await si.ReadManyAsync(missing, scanCtx, progress, ct).ConfigureAwait(false);
                // Read values overwrite by key and are normalized in the same way as the cached
                // ones.
                foreach (var kv in read)
                    values[kv.Key] = NormalizeParamValue(kv.Value);
            }

            // Any canonical number still absent, such as one the read did not return, is saved as
            // "0", so each exported number gets a line.
            foreach (var c in exportCanon)
            {
                if (!values.ContainsKey(c))
                    values[c] = "0";
            }

            var lines = BuildTextLinesForSave(in scanCtx, exportCanon, values);
            // The header uses the local clock at the moment of saving.
            await SaveTextFileAsync(path, DateTime.Now, lines, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves caller-supplied number/value rows without touching the device or mapping numbers.
        /// </summary>
        public static async Task ExportDisplayNoValuesToTextAsync(
            string path,
            IReadOnlyList<(int No, string Value)>? lines,
            CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException(AppText.Err_Common_PathEmpty, nameof(path));

            // A null list gives a file with only the header line.
            lines ??= Array.Empty<(int No, string Value)>();

            var normalized = new List<(int No, string Value)>(lines.Count);
            foreach (var row in lines)
            {
                var val = (row.Value ?? "").Trim();
                if (val.Length == 0)
                    val = "0";
                normalized.Add((row.No, val));
            }

            // Negative numbers are dropped. Duplicate numbers are not merged and keep their input
            // order, because OrderBy is stable.
            var sorted = normalized
                .Where(x => x.No >= 0)
                .OrderBy(x => x.No)
                .ToList();

            await SaveTextFileAsync(path, DateTime.Now, sorted, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Only entries whose normalized value differs from the cached one are sent to the drive.
        /// The result reports how many were written, the value each one finally holds and which
        /// ones really changed.
        /// </summary>
        public static async Task<ImportResult> ImportAndWriteAsync(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            string path,
            IProgress<(int, int)>? progress,
            CancellationToken ct)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException(AppText.Err_Common_PathEmpty, nameof(path));

            var snap = info.CurrentConnectResult
                ?? throw new InvalidOperationException(AppText.Err_Session_NoConnectSnapshot);
            if (info.CurrentDriverPort == null)
                throw new InvalidOperationException(AppText.Err_Session_NoDriverPort);

            // The file is parsed first, so a missing or unreadable file throws before any device
            // work.
            var fileMap = LoadTextFilePhysNoToValue(path);
            var scanCtx = new ParameterSkipCatalog.ScanContext(
                snap.Firmware,
                snap.Connection.HighInterface,
                info.RoutingDriverFirmCode,
                info.IsDeveloperModeEnabled,
                0);

            var cache = SnapshotParameterCache(info.CurrentParameterList);
            var physToCanon = BuildPhysToCanonicalMapForWrite(in scanCtx);

            var pending = new Dictionary<int, string>();
            foreach (var kv in fileMap)
            {
                // Physical numbers that have no writable canonical number under this scan context
                // are skipped silently.
                if (!physToCanon.TryGetValue(kv.Key, out var canon))
                    continue;
                var val = NormalizeParamValue(kv.Value);
                // A value is queued when there is no cache, the canonical number is outside the
                // cache, or the ordinal text differs. Example: cache "10" and file " 10 " both
                // normalize to "10" and are skipped, but "010" against "10" is queued.
                if (cache == null || (uint)canon >= (uint)cache.Count || !string.Equals(cache[canon], val, StringComparison.Ordinal))
                    pending[canon] = val;
            }

            // Nothing to write returns an empty result without creating the editing service.
            if (pending.Count == 0)
            {
                return new ImportResult(
                    0,
                    new Dictionary<int, string>(),
                    new Dictionary<int, (string OldValue, string NewValue)>());
            }

            var edits = pending.Select(x => (x.Key, x.Value)).ToList();

            var si = new TalteVik.Domain.Logics.ParameterEditingService(info, commands);
            var writeRes = await si.WriteManyWithAppliedAsync(edits, scanCtx, progress, ct).ConfigureAwait(false);
            int written = writeRes.count;
            var applied = writeRes.Applied;
            var appliedFinal = new Dictionary<int, string>(applied.Count);
            // The final map holds the value the drive reported after the write, not the value
            // taken from the file.
            foreach (var kv in applied)
                appliedFinal[kv.Key] = NormalizeParamValue(kv.Value.After);
            var changes = BuildChangesFromApplied(applied);
            return new ImportResult(written, appliedFinal, changes);
        }

        /// <param name="path">テキストファイルパス。</param>
        /// <returns>物理番号形式の場合は true。</returns>
        public static bool LooksLikeParameterText(string path)
        {
            // Only the first non-blank line decides: it must start with an ASCII or full-width
            // '#', or with "Created:" in any letter case.
            foreach (var raw in File.ReadLines(path))
            {
                var t = (raw ?? "").Trim();
                if (t.Length == 0)
                    continue;
                return t.StartsWith("#", StringComparison.Ordinal) || t.StartsWith("＃", StringComparison.Ordinal)
                    || t.StartsWith("Created:", StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Overwrites the file as UTF-8 without a BOM. Cancellation is checked before each row, so
        /// a cancelled save leaves the header and the rows written up to that point.
        /// </summary>
        private static async Task SaveTextFileAsync(
            string path,
            DateTime createdLocal,
            IReadOnlyList<(int No, string Value)> lines,
            CancellationToken ct)
        {
            var utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
            using var sw = new StreamWriter(path, append: false, utf8NoBom);
            // Invariant culture keeps the header format the same on every system locale.
            var header = "Created: " + createdLocal.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            await sw.WriteLineAsync(header).ConfigureAwait(false);
            foreach (var row in lines)
            {
                ct.ThrowIfCancellationRequested();
                // Each row is written as '#', the number, a comma and the value, for example
                // "#12,300".
                await sw.WriteLineAsync($"#{row.No},{row.Value}").ConfigureAwait(false);
            }
        }

        /// <param name="path">テキストファイルのパス。</param>
        /// <returns>物理番号 → 値。</returns>
        public static Dictionary<int, string> LoadTextFilePhysNoToValue(string path)
        {
            // Blank lines, "Created:" headers and lines that do not start with an ASCII or
            // full-width '#' are ignored. A repeated number keeps the value from its last line.
            var map = new Dictionary<int, string>();
            foreach (var raw in File.ReadLines(path))
            {
                var t = (raw ?? "").Trim();
                if (t.Length == 0)
                    continue;
                if (t.StartsWith("Created:", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!t.StartsWith("#", StringComparison.Ordinal) && !t.StartsWith("＃", StringComparison.Ordinal))
                    continue;
                // Both '#' forms are a single UTF-16 character, so dropping one character removes
                // either. Example: "# 12 , 5" gives rest "12 , 5", comma 3, number 12 and value
                // "5".
                var rest = t[1..].Trim();
                int comma = rest.IndexOf(',');
                // Lines with no comma, or with nothing before it, are skipped.
                if (comma <= 0)
                    continue;
                var noStr = rest[..comma].Trim();
                // Only the first comma splits, so "#3,a,b" stores "a,b" for number 3.
                var valueStr = rest[(comma + 1)..].Trim();
                if (!int.TryParse(noStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var no))
                    continue;
                if (valueStr.Length == 0)
                    valueStr = "0";
                map[no] = valueStr;
            }
            return map;
        }

        /// <summary>
        /// Null, empty and whitespace-only values become "0"; anything else is trimmed.
        /// </summary>
        public static string NormalizeParamValue(string? value)
        {
            var s = (value ?? "").Trim();
            return s.Length == 0 ? "0" : s;
        }

        private static int[] BuildExportCanonicalNos(
            in ParameterSkipCatalog.ScanContext scanCtx,
            IReadOnlyCollection<int>? restrictCanonicalNos)
        {
            var all = ParameterSkipCatalog.BuildDisplayableCanonicalNos(in scanCtx);
            if (restrictCanonicalNos == null || restrictCanonicalNos.Count == 0)
                return all;

            // The result keeps the displayable list's order. Restricted numbers that are not
            // displayable are dropped.
            var set = new HashSet<int>(restrictCanonicalNos);
            // 並びは ParameterList / 一覧と同じ正本順（ソートしない）
            var list = new List<int>(Math.Min(all.Length, set.Count));
            foreach (var n in all)
            {
                if (set.Contains(n))
                    list.Add(n);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Converts canonical values to rows keyed by physical number, sorted ascending. Canonical
        /// numbers with no value or no writable physical number are left out.
        /// </summary>
        private static List<(int No, string Value)> BuildTextLinesForSave(
            in ParameterSkipCatalog.ScanContext scanCtx,
            IReadOnlyList<int> canonList,
            IReadOnlyDictionary<int, string> valuesByCanon)
        {
            var dict = new Dictionary<int, string>();
            foreach (var c in canonList)
            {
                if (!valuesByCanon.TryGetValue(c, out var v))
                    continue;
                if (!ParameterSkipCatalog.TryToPhysicalParamNoForWrite(c, in scanCtx, out var phys))
                    continue;
                var val = (v ?? "").Trim();
                if (val.Length == 0)
                    val = "0";
                // If two canonical numbers map to the same physical number, the later one in
                // canonList wins.
                dict[phys] = val;
            }

            return dict
                .OrderBy(k => k.Key)
                .Select(kv => (kv.Key, kv.Value))
                .ToList();
        }

        /// <summary>
        /// The cache is indexed by canonical number. Numbers outside it, or with a null entry, are
        /// returned as unknown, in canonList order.
        /// </summary>
        private static List<int> CollectFromSessionCache(
            IReadOnlyList<int> canonList,
            IReadOnlyList<string>? cache,
            Dictionary<int, string> outDict)
        {
            var unknown = new List<int>();
            if (cache == null || cache.Count == 0)
            {
                unknown.AddRange(canonList);
                return unknown;
            }

            foreach (var c in canonList)
            {
                // The unsigned cast also sends negative numbers to the unknown list.
                if ((uint)c < (uint)cache.Count)
                {
                    var s = cache[c];
                    if (s != null)
                    {
                        outDict[c] = NormalizeParamValue(s);
                        continue;
                    }
                }

                unknown.Add(c);
            }

            return unknown;
        }

        /// <summary>
        /// Tries every canonical number below the catalog maximum. When several map to one physical
        /// number, the highest canonical number wins.
        /// </summary>
        private static Dictionary<int, int> BuildPhysToCanonicalMapForWrite(in ParameterSkipCatalog.ScanContext scanCtx)
        {
            int max = ParameterSkipCatalog.GetMaxCanonicalExclusive();
            var map = new Dictionary<int, int>();
            for (int c = 0; c < max; c++)
            {
                if (ParameterSkipCatalog.TryToPhysicalParamNoForWrite(c, in scanCtx, out var phys))
                    map[phys] = c;
            }

            return map;
        }

        /// <summary>
        /// Makes a normalized copy, so the import compares against a fixed list, and an empty list
        /// counts as no cache.
        /// </summary>
        private static IReadOnlyList<string>? SnapshotParameterCache(IReadOnlyList<string>? src)
        {
            if (src == null || src.Count == 0)
                return null;

            var copy = new string[src.Count];
            for (int i = 0; i < copy.Length; i++)
                copy[i] = NormalizeParamValue(src[i]);
            return copy;
        }

        private static Dictionary<int, (string OldValue, string NewValue)> BuildChangesFromApplied(
            IReadOnlyDictionary<int, (string OldValue, string RealValue)> applied)
        {
            var changes = new Dictionary<int, (string OldValue, string NewValue)>();
            // Only entries whose normalized old and new values differ are reported as changes.
            if (applied == null || applied.Count == 0)
                return changes;

            foreach (var kv in applied)
            {
                var oldV = NormalizeParamValue(kv.Value.OldValue);
                var newV = NormalizeParamValue(kv.Value.RealValue);
                if (!string.Equals(oldV, newV, StringComparison.Ordinal))
                    changes[kv.Key] = (OldValue: oldV, NewValue: newV);
            }
            return changes;
        }

        /// <summary>
        /// WrittenCount comes from the editing service; both maps are keyed by canonical number.
        /// </summary>
        public sealed record ImportResult(
            int WrittenCount,
            IReadOnlyDictionary<int, string> AppliedByCanonical,
            IReadOnlyDictionary<int, (string OldValue, string NewValue)> ChangesByCanonical);
    }
}
