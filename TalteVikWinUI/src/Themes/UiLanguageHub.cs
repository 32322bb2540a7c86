/*
 * Keeps one process-wide display language, Japanese or English. At startup it takes the OS UI
 * language when that is ja or en, and otherwise the value saved in a small file. Set changes the
 * language, saves it and raises LanguageChanged. Work is posted to the first
 * SynchronizationContext captured when the call comes from another thread. Applying a language
 * sets the culture defaults, the current thread's culture and the Culture property of several text
 * classes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using TalteVik.WinUI.Services;

namespace TalteVik.WinUI.Themes
{
    /// <summary>
    /// WinUI 側の表示言語（Japanese / English）を一元管理する。
    /// </summary>
    public sealed class UiLanguageHub
    {
        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        public static UiLanguageHub Instance { get; } = new();

        /// <summary>
        /// Holds the enum's default value until InitializeFromPersist runs.
        /// </summary>
        public UiLanguage Current { get; private set; }
        public event EventHandler? LanguageChanged;
        /// <summary>
        /// Captured from whichever non-null SynchronizationContext is current on the first
        /// marshaling or raise call, and never replaced afterwards.
        /// </summary>
        private SynchronizationContext? _uiCtx;

        private UiLanguageHub()
        {
        }

        /// <summary>
        /// アプリ起動時の初期化。
        /// OS 言語が ja/en ならそれを使い、それ以外は保存済みの値を使う。
        /// </summary>
        public void InitializeFromPersist()
        {
            var detected = TryDetectSystemLanguage();
            var loaded = Persist.TryLoad();
            // The OS language wins over the saved one: OS en with file ja gives English, and OS fr
            // with file en gives English. With neither, the enum default is used.
            var init = detected ?? loaded.GetValueOrDefault();
            // forceApply makes the culture apply even when init equals the initial Current, which
            // the equality check in SetInternalCore would otherwise skip. Nothing is saved or
            // raised at startup.
            SetInternal(init, save: false, raise: false, forceApply: true);
        }

        private static UiLanguage? TryDetectSystemLanguage()
        {
            try
            {
                // A specific culture such as ja-JP reports ja here.
                var iso2 = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                if (string.Equals(iso2, "en", StringComparison.OrdinalIgnoreCase)) return UiLanguage.English;
                if (string.Equals(iso2, "ja", StringComparison.OrdinalIgnoreCase)) return UiLanguage.Japanese;
            }
            catch
            {
                // ignore
            }
            return null;
        }

        /// <summary>
        /// 表示言語を切り替える（ファイルに保存）。
        /// </summary>
        public void Set(UiLanguage lang) => SetInternal(lang, save: true, raise: true, forceApply: false);

        /// <summary>
        /// UI スレッド以外から呼ばれても UI スレッドで反映する。
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA1031:Do not catch general exception types")]
        private void SetInternal(UiLanguage lang, bool save, bool raise, bool forceApply)
        {
            // When posted, the change runs later, so the caller returns before Current is updated.
            if (TryMarshalToUi(() => SetInternalCore(lang, save, raise, forceApply))) return;
            SetInternalCore(lang, save, raise, forceApply);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA1031:Do not catch general exception types")]
        private bool TryMarshalToUi(Action runOnUi)
        {
            var cur = SynchronizationContext.Current;
            if (_uiCtx is null && cur is not null) _uiCtx = cur;
            var ui = _uiCtx;
            // With no context known, or when already on the captured one, the work runs inline on
            // the caller's thread.
            if (ui is null) return false;
            if (ReferenceEquals(ui, cur)) return false;

            try
            {
                ui.Post(_ => runOnUi(), null);
            }
            catch
            {
                // A failed Post falls back to running inline.
                return false;
            }
            return true;
        }

        private void SetInternalCore(UiLanguage lang, bool save, bool raise, bool forceApply)
        {
            // Setting the current language again is a no-op unless forced.
            if (!forceApply && lang == Current) return;
            Current = lang;

            // Culture（明示参照は ToString(.., culture) で対応しているが、念のため反映）
            ApplyCulture(GetCulture(lang));

            // Only user-driven changes through Set are written to disk.
            if (save) Persist.Save(lang);

            if (raise) RaiseLanguageChanged();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA1031:Do not catch general exception types")]
        private void RaiseLanguageChanged()
        {
            // A local copy keeps the handler from turning null between the check and the call if a
            // listener unsubscribes.
            var h = LanguageChanged;
            if (h is null) return;

            var cur = SynchronizationContext.Current;
            if (_uiCtx is null && cur is not null) _uiCtx = cur;
            var ui = _uiCtx;

            if (ui is not null && !ReferenceEquals(ui, cur))
            {
                try
                {
                    // If Post fails, the event is dropped for this change.
                    ui.Post(_ => h(this, EventArgs.Empty), null);
                }
                catch
                {
                    // ignore
                }
                return;
            }
            h(this, EventArgs.Empty);
        }

        private static CultureInfo GetCulture(UiLanguage lang)
        {
            // Any value other than English maps to Japanese, using the neutral cultures en and ja.
            return lang == UiLanguage.English ? CultureInfo.GetCultureInfo("en") : CultureInfo.GetCultureInfo("ja");
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA1031:Do not catch general exception types")]
private static void ApplyCulture(CultureInfo culture)
        {
            // 可能な範囲でプロセス全体の既定 Culture を更新する（明示参照は UI 側で culture 引数を渡す）。
            CultureInfo.DefaultThreadCurrentCulture = culture;
            // The defaults reach threads that have not set their own culture, and the assignments
            // below cover the current thread.
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            // Each assignment has its own guard so that one failure does not stop the rest.
            try { CultureInfo.CurrentCulture = culture; } catch { }
            try { CultureInfo.CurrentUICulture = culture; } catch { }

            try { Thread.CurrentThread.CurrentCulture = culture; } catch { }
            try { Thread.CurrentThread.CurrentUICulture = culture; } catch { }

            // Designer / .resx 側が Thread の CurrentUICulture に依存するケースへの保険
            try { Language.UiText.Culture = culture; } catch { }
            // Setting each text class's Culture makes its lookups follow the chosen language
            // whatever the thread culture is.
            try { TalteVik.Domain.Language.CommandText.Culture = culture; } catch { }
            try { TalteVik.Domain.Language.AppText.Culture = culture; } catch { }
            try { TalteVik.Domain.Language.ParameterInfo_Fw000.Culture = culture; } catch { }
            try { TalteVik.Domain.Language.ParameterInfo_Fw300.Culture = culture; } catch { }
        }

        private static class Persist
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA1031:Do not catch general exception types")]
            public static UiLanguage? TryLoad()
            {
                try
                {
                    // The file holds en or ja. A missing file, unreadable content or any other
                    // text gives null.
                    var path = AppDataPaths.UiLangFile;
                    if (!File.Exists(path)) return null;
                    var s = (File.ReadAllText(path) ?? "").Trim();
                    return string.Equals(s, "en", StringComparison.OrdinalIgnoreCase)
                        ? UiLanguage.English
                        : (string.Equals(s, "ja", StringComparison.OrdinalIgnoreCase) ? UiLanguage.Japanese : null);
                }
                catch
                {
                    return null;
                }
            }

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA1031:Do not catch general exception types")]
            public static void Save(UiLanguage lang)
            {
                try
                {
                    AppDataPaths.EnsureBaseDir();
                    // Write errors are discarded, so the choice just isn't remembered for the next
                    // start.
                    File.WriteAllText(AppDataPaths.UiLangFile, lang == UiLanguage.English ? "en" : "ja");
                }
                catch
                {
                    // ignore
                }
            }
        }
    }
}
