/*
 * Loads the command list from a JSON resource embedded in the assembly, parses it once and caches
 * it for the process. Every call returns a fresh copy of the list and its items, so callers can
 * edit them without touching the cache. The parse reads only Display and Key from each entry; the
 * other CommandCatalogItem properties keep their defaults.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.StaticValues;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace TalteVik.Domain.Logics;

/// <summary>
/// コマンドカタログ（CommandCatalog.json）のロード・キャッシュ。
/// </summary>
public static class CommandCatalogGenerator
{
    public const string ResourceName = "TalteVik.Domain.StaticValues.Command.CommandCatalog.json";
    /// <summary>
    /// Guards s_cache only. The resource read and parse run outside the lock, so concurrent first
    /// calls may each parse, and the last one to store wins with the same content.
    /// </summary>
    private static readonly object s_lock = new();
    private static List<CommandCatalogItem>? s_cache;

    public static List<CommandCatalogItem> Load()
    {
        lock (s_lock)
        {
            if (s_cache != null)
                return Clone(s_cache);
        }

        using Stream? stream = typeof(CommandCatalogGenerator).Assembly.GetManifestResourceStream(ResourceName);
        // A resource name that does not match surfaces here as FileNotFoundException instead of an
        // empty list.
        if (stream == null)
        {
            throw new FileNotFoundException(string.Format(AppText.Err_CommandCatalog_EmbeddedResourceNotFound_Format, ResourceName));
        }

        using StreamReader reader = new StreamReader(stream, Encoding.UTF8);
        var json = reader.ReadToEnd();
        var list = LoadFromJsonString(json);
        lock (s_lock)
        {
            // The stored list is itself a copy, and a further copy is returned, so the caller's
            // list does not alias the cache.
            s_cache = Clone(list);
            return Clone(s_cache);
        }
    }

    private static List<CommandCatalogItem> Clone(List<CommandCatalogItem> source)
    {
        var list = new List<CommandCatalogItem>(source.Count);
        for (int i = 0; i < source.Count; i++)
        {
            CommandCatalogItem x = source[i];
            list.Add(new CommandCatalogItem
            {
                Display = x.Display,
                Key = x.Key,
                Name = x.Name,
                Send = x.Send,
                Receive = x.Receive,
                Overview = x.Overview,
            });
        }

        return list;
    }

    private static List<CommandCatalogItem> LoadFromJsonString(string json)
    {
        // Comments are skipped and trailing commas are accepted; any other malformed JSON makes
        // JsonDocument.Parse throw JsonException.
        var options = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };
        using JsonDocument doc = JsonDocument.Parse(json, options);
        if (doc.RootElement.ValueKind != JsonValueKind.Array)
        {
            throw new FormatException(AppText.Err_CommandCatalog_RootKindInvalid);
        }

        var list = new List<CommandCatalogItem>();
        // Any non-object element or bad field aborts the whole load before anything is stored, so
        // a partial list is never cached.
        foreach (JsonElement el in doc.RootElement.EnumerateArray())
        {
            if (el.ValueKind != JsonValueKind.Object)
            {
                throw new FormatException("CommandCatalog.json element must be object.");
            }

            string display = GetRequiredString(el, "Display");
            string key = GetRequiredString(el, "Key");
            list.Add(new CommandCatalogItem
            {
                Display = display,
                Key = key,
            });
        }

        return list;
    }

    private static string GetRequiredString(JsonElement el, string name)
    {
        if (!el.TryGetProperty(name, out var v) || v.ValueKind != JsonValueKind.String)
        {
            throw new FormatException($"CommandCatalog.json property '{name}' is missing or invalid.");
        }

        // Values are trimmed before the emptiness check, so "  " is rejected and " ST0 " is stored
        // as "ST0".
        string s = v.GetString()?.Trim() ?? string.Empty;
        if (s.Length == 0)
        {
            throw new FormatException($"CommandCatalog.json property '{name}' is empty.");
        }

        return s;
    }
}
