/*
 * Handles file input and output for the main window and shows the startup help bubble. Parameter
 * files go one of two ways. When a driver session is connected they are exported from or written
 * to the driver. Otherwise they go through _offlinePhysSnapshot, a number-to-value dictionary that
 * outlives the parameter view. Program files are read and written as Shift_JIS text. The last path
 * and the last program text are also kept as UTF-8 app-data files, and the lazily created view
 * model is seeded from them once. The help coordinator shows its guide only for online sessions,
 * using interlocked int flags that are re-armed on each new online session.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.WinUI.Services;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;
using TalteVik.WinUI.Views;
using TalteVik.WinForms.Views;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TransportKind = TalteVik.Domain.ValueObjects.Transports.TransportKind;

namespace TalteVik.WinUI
{
    public partial class MainForm : Form, IThemeAware
    {
        // =========================================================
        // Parameter file I/O (online: driver transfer / offline: local snapshot)
        // =========================================================
        private sealed partial class ParameterFileIoCoordinator
        {
            /// <summary>
            /// Reports whether a change set touched any parameter that the catalog marks
            /// IsHighlightYellow, and the load flow feeds the result to the power-reset indicator.
            /// Each entry's canonical number is resolved against the catalog for the connected
            /// firmware. Its before and after values are normalized the same way and compared
            /// ordinally, and the method returns true at the first real difference. A null or empty
            /// set returns false before the session is queried.
            /// </summary>
            private bool HasPendingPowerResetChanges(IReadOnlyDictionary<int, (string, string)> changes)
            {
                if (changes == null || changes.Count == 0)
                    return false;

                ParameterSkipCatalog.ScanContext scan = default;
                ParameterInfoCatalog_Fw300.ParameterInfoContext info = default;
                DriverKind driver = default;
                // The three contexts start as defaults and are filled by reference; scan.Firmware
                // then selects the catalog below.
                _o._conSession.BuildParameterCatalogContexts(out driver, out scan, out info);

                foreach (var kv in changes)
                {
                    var canon = kv.Key;
                    // Firmware main below 300 uses the Fw000 catalog, for example 250 picks Fw000
                    // while 300 or higher picks Fw300.
                    var def = scan.Firmware.Main < 300
                        ? ParameterInfoCatalog_Fw000.ResolveOrReserved(canon, info)
                        : ParameterInfoCatalog_Fw300.ResolveOrReserved(canon, info);
                    if (!def.IsHighlightYellow)
                        continue;

                    // Both sides pass through the same normalization, so only differences that
                    // survive it count as a change.
                    var before = NormalizeTransferredValue(kv.Value.Item1);
                    var after = NormalizeTransferredValue(kv.Value.Item2);
                    if (!string.Equals(before, after, StringComparison.Ordinal))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Exports the parameters to a text file. Online, values come straight from the driver.
            /// Offline, they come from a snapshot of the open view, or else from the cached
            /// dictionary. The online flag is captured once at entry and also decides which writer
            /// the save flow later calls.
            /// </summary>
            public async Task SaveParameterFileAsync()
            {
                // Online needs all three: the online flag, a driver port and a connect result; any
                // missing piece takes the offline path.
                var online = _o._isOnline
                    && _o._conSession.CurrentDriverPort is not null
                    && _o._conSession.CurrentConnectResult != null;

                IReadOnlyList<(int, string)>? offlineLines = null;
                int[]? restrictCanon = null;

                if (!online)
                {
                    var view = _o._parameterView;
                    if (view != null && !view.IsDisposed)
                    {
                        // If the view cannot list its canonical numbers, restrictCanon stays null
                        // and the snapshot is taken with no restriction.
                        try { restrictCanon = view.TryGetAllCanonicalNosForFileIo(); } catch { }

                        var snapshot = view.SnapshotDisplayNoValuesForFileIo(restrictCanon);
                        offlineLines = snapshot;

                        // Rebuilds the cache from the fresh snapshot. Negative numbers are
                        // skipped, null values become empty strings, and a repeated number keeps
                        // its last value.
                        var phys = new Dictionary<int, string>();
                        foreach (var (no, value) in snapshot)
                        {
                            if (no >= 0)
                                phys[no] = value ?? "";
                        }
                        // Replacing the cache here lets a later save or load still find offline
                        // data after the view is closed.
                        _offlinePhysSnapshot = phys;
                    }
                    else if (_offlinePhysSnapshot != null && _offlinePhysSnapshot.Count > 0)
                    {
                        // With no usable view, the cached dictionary from an earlier save or
                        // offline load becomes the line list, in dictionary enumeration order.
                        var cached = _offlinePhysSnapshot;
                        var lines = new List<(int, string)>(cached.Count);
                        foreach (var kv in cached)
                            lines.Add((kv.Key, kv.Value ?? ""));
                        offlineLines = lines;
                    }
                    else
                    {
                        // No view and no cache means there is nothing to write, so the user is
                        // told and nothing is saved.
                        _o.Ui(() => MessageBox.Show(_o, AppText.Msg_OfflineParamDataMissing, AppText.Dialog_Title_SaveParameter, MessageBoxButtons.OK, MessageBoxIcon.Information));
                        return;
                    }
                }
                else
                {
                    var view = _o._parameterView;
                    if (view != null && !view.IsDisposed)
                    {
                        // Online, the view's canonical number list, when available, limits which
                        // parameters the driver export includes.
                        try { restrictCanon = view.TryGetAllCanonicalNosForFileIo(); } catch { }
                    }
                }

                // Guards the offline branch so the writer below never runs without lines.
                if (!online && offlineLines == null)
                    return;

                // The flow receives the footer reporter and a writer delegate;
                // CancellationToken.None means nothing in this method can cancel it.
                await ParameterFileSaveFlow.RunAsync(
                    _o,
                    (text, busy, pct) => ReportFooter(text, busy, pct),
                    async (path, progress, ct) =>
                    {
                        // The branch uses the online flag captured at entry, not the live state at
                        // write time.
                        if (online)
                            await ParameterTextFileIo.ExportCurrentDriverParametersToTextAsync(_o._conSession, _o._conSession, path, restrictCanon, progress, ct).ConfigureAwait(false);
                        else
                            await ParameterTextFileIo.ExportDisplayNoValuesToTextAsync(path, offlineLines!, ct).ConfigureAwait(false);
                    },
                    CancellationToken.None,
                    true);
            }

            /// <summary>
            /// Loads a parameter text file in a fixed order: pick the file, check its format, parse
            /// it, then confirm with the user. Only after that is it transferred to the driver or
            /// applied offline. Every failure before the confirmation shows an error and returns
            /// with nothing changed.
            /// </summary>
            public async Task LoadParameterFileAsync()
            {
                // Online state is evaluated before the dialog opens, so a connection change while
                // the dialog is up does not switch branches.
                var online = _o._isOnline
                    && _o._conSession.CurrentDriverPort is not null
                    && _o._conSession.CurrentConnectResult != null;

                using var ofd = new OpenFileDialog
                {
                    Title = AppText.Dialog_Title_LoadParameter,
                    Filter = AppText.Dialog_Filter_TextFiles,
                    Multiselect = false,
                };

                if (ofd.ShowDialog(_o) != DialogResult.OK)
                    return;

                void ShowLoadError(string message) =>
                    _o.Ui(() => MessageBox.Show(_o, message, AppText.Dialog_Title_LoadParameter, MessageBoxButtons.OK, MessageBoxIcon.Error));

                try
                {
                    // The format check reads the file by path, so I/O errors surface through the
                    // catch below as their message.
                    if (!ParameterTextFileIo.LooksLikeParameterText(ofd.FileName))
                    {
                        ShowLoadError(AppText.Dialog_Msg_ParameterFile_WrongFormat);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ShowLoadError(ex.Message);
                    return;
                }

                Dictionary<int, string> loaded;
                try
                {
                    // Parsing happens in both modes. Online, the import call re-reads the file by
                    // path, so this dictionary then only proves that the file parses before the
                    // user is asked.
                    loaded = ParameterTextFileIo.LoadTextFilePhysNoToValue(ofd.FileName);
                }
                catch (Exception ex)
                {
                    ShowLoadError(ex.Message);
                    return;
                }

                // Cancelling the confirmation leaves the driver, the view and the snapshot
                // untouched.
                var ask = string.Format(CultureInfo.CurrentCulture, AppText.Dialog_AskTransferParameterFile_Format, ofd.FileName);
                if (MessageBox.Show(_o, ask, AppText.Dialog_Title_LoadParameter, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                    return;

                if (online)
                {
                    ReportFooter(() => AppText.Footer_ParameterTransferInProgress, true, 0);
                    try
                    {
                        // Progress arrives as (done, total); for example 45 of 180 gives 25
                        // percent, and Math.Max keeps a zero total from dividing by zero.
                        var progress = new Progress<(int, int)>(p =>
                        {
                            var pct = (int)(p.Item1 * 100d / Math.Max(1, p.Item2));
                            ReportFooter(() => AppText.Footer_ParameterTransferInProgress, true, pct);
                        });

                        var result = await ParameterTextFileIo.ImportAndWriteAsync(_o._conSession, _o._conSession, ofd.FileName, progress, CancellationToken.None);
                        var changes = result.ChangesByCanonical;

                        // The open view takes the change set first. If it is closed or throws,
                        // applied stays false and the indicator is set here from
                        // HasPendingPowerResetChanges instead.
                        var applied = false;
                        var view = _o._parameterView;
                        if (view != null && !view.IsDisposed)
                        {
                            try
                            {
                                view.ApplyExternalParameterTransferApplied(changes);
                                applied = true;
                            }
                            catch { }
                        }

                        if (!applied)
                            _o.SetPowerResetIndicatorState(null, HasPendingPowerResetChanges(changes), false);

                        ReportFooter(() => AppText.Footer_ParameterTransferCompleted, false, 0);
                        _o.Ui(() => MessageBox.Show(_o, AppText.Footer_ParameterTransferCompleted, AppText.Dialog_Title_LoadParameter, MessageBoxButtons.OK, MessageBoxIcon.Information));
                    }
                    catch (Exception ex)
                    {
                        ReportFooter(() => AppText.Footer_ParameterTransferFailed, false, 0);
                        ShowLoadError(ex.Message);
                    }
                    finally
                    {
                        // Re-publishes the session's current status after success or failure,
                        // replacing the transfer messages shown during the run.
                        _o._conSession.ReportStatus(_o._conSession.CurrentStatus);
                    }
                    // Returning here keeps the offline branch below from also running after a
                    // transfer to the driver.
                    return;
                }

                // The cache is a separate copy taken before the view applies the data, so offline
                // data is kept even when no view is open or the view throws.
                _offlinePhysSnapshot = new Dictionary<int, string>(loaded);

                var target = _o._parameterView;
                if (target != null && !target.IsDisposed)
                {
                    try
                    {
                        // If applying fails, the error is shown and the completion message is
                        // skipped, but the snapshot has already been replaced.
                        target.ApplyParameterFileOffline(loaded);
                    }
                    catch (Exception ex)
                    {
                        ShowLoadError(ex.Message);
                        return;
                    }
                }

                // The completion message is also shown when no view was open and only the cache
                // was updated.
                _o.Ui(() => MessageBox.Show(_o, AppText.Msg_ParameterLoadCompleted_Offline, AppText.Dialog_Title_LoadParameter, MessageBoxButtons.OK, MessageBoxIcon.Information));
            }
        }

        // =========================================================
        // Program file I/O (Shift_JIS text) + last path / last program persistence
        // =========================================================
        private sealed class ProgramFileIoCoordinator
        {
            private readonly MainForm _o;
            private ProgramView? _view;
            private ProgramViewModel? _vm;
            /// <summary>
            /// One-shot guard so the persisted program seeds the view model only once per
            /// coordinator.
            /// </summary>
            private bool _initialProgramLoaded;
            /// <summary>
            /// Starts from the persisted last path and is updated after every successful program
            /// load or save.
            /// </summary>
            private string? _lastPath;

            /// <summary>
            /// Resolved lazily because the code-page provider must be registered before shift_jis
            /// can be looked up.
            /// </summary>
            private static Encoding? _shiftJis;

            private static Encoding ShiftJis
            {
                get
                {
                    if (_shiftJis != null)
                        return _shiftJis;

                    // .NET does not expose code-page encodings such as shift_jis until
                    // CodePagesEncodingProvider is registered.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    _shiftJis = Encoding.GetEncoding("shift_jis");
                    return _shiftJis;
                }
            }

            public ProgramFileIoCoordinator(MainForm owner)
            {
                _o = owner;
                _lastPath = Persist.TryLoadLastPath();
            }

            /// <summary>
            /// Creates the view model on first use and returns the same instance afterwards. The
            /// run engine is built only if the owner has none, and is stored on the owner so both
            /// share it. The new view model is then seeded with the last program.
            /// </summary>
            public ProgramViewModel EnsureVm()
            {
                if (_vm != null)
                    return _vm;

                IDriverSnapshotFeed feed = _o.EnsureDriverSnapshotFeed();
                if (_o._programEngine == null)
                    _o._programEngine = new ProgramRunEngine(_o._conSession, _o._conSession, _o._conSession, feed);

                _vm = new ProgramViewModel(_o._conSession, _o._conSession, _o._conSession, _o._programEngine, feed);
                TryLoadInitialProgramIntoVm(_vm);
                return _vm;
            }

            /// <summary>
            /// Returns the program view, first making sure the view model exists. An undisposed
            /// view is reused after its header text and theme are refreshed. A new view gets
            /// HideOnClose, so closing its dock content hides it instead of disposing it.
            /// </summary>
            public ProgramView EnsureView(string headerText)
            {
                var vm = EnsureVm();
                if (_view != null && !_view.IsDisposed)
                {
                    _view.SetHeaderConnectionText(headerText);
                    _view.ApplyThemeCore(UiThemeCatalog.BuildCommon(ThemeHub.Instance.Current));
                    return _view;
                }

                _view = new ProgramView(vm) { HideOnClose = true };
                _view.ApplyThemeCore(UiThemeCatalog.BuildCommon(ThemeHub.Instance.Current));
                _view.SetHeaderConnectionText(headerText);
                // Clearing the field on dispose makes the next call build a fresh view instead of
                // returning a dead one.
                _view.Disposed += (_, _) => _view = null;
                return _view;
            }

            /// <summary>
            /// Seeds the view model from the last persisted program text. Blank text or a parse
            /// failure falls back to an empty 200-line program, so the view model always gets a
            /// program.
            /// </summary>
            private void TryLoadInitialProgramIntoVm(ProgramViewModel vm)
            {
                if (_initialProgramLoaded)
                    return;
                _initialProgramLoaded = true;

                var text = Persist.TryLoadLastProgramText();
                ProgramDefinition program;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    try
                    {
                        program = ProgramTextFileIo.Parse(text);
                    }
                    catch
                    {
                        program = CreateFallbackProgram();
                    }
                }
                else
                {
                    program = CreateFallbackProgram();
                }
                vm.ReplaceProgram(program);
            }

            /// <summary>
            /// Reads the chosen file as Shift_JIS, checks and parses it, and swaps it into the view
            /// model. The path and the raw text are persisted only after a successful parse, so a
            /// rejected or broken file never replaces the remembered program.
            /// </summary>
            public async Task LoadProgramFileAsync()
            {
                using var ofd = new OpenFileDialog
                {
                    Title = AppText.Dialog_Title_LoadProgram,
                    Filter = AppText.Dialog_Filter_ProgramFiles,
                    Multiselect = false,
                };

                ApplyLastPathToOpenDialog(ofd);
                if (ofd.ShowDialog(_o) != DialogResult.OK)
                    return;

                try
                {
                    var text = await File.ReadAllTextAsync(ofd.FileName, ShiftJis);
                    if (!ProgramTextFileIo.LooksLikeProgramText(text))
                    {
                        _o.Ui(() => MessageBox.Show(_o, AppText.Dialog_Msg_ProgramFile_WrongFormat, AppText.Dialog_Title_LoadProgram, MessageBoxButtons.OK, MessageBoxIcon.Error));
                        return;
                    }

                    // A parse exception goes to the catch below, leaving the current program and
                    // the persisted data unchanged.
                    var program = ProgramTextFileIo.Parse(text);
                    EnsureVm().ReplaceProgram(program);

                    _lastPath = ofd.FileName;
                    Persist.SaveLastPath(_lastPath);
                    Persist.SaveLastProgramText(text);

                    _o.Ui(() => MessageBox.Show(_o, AppText.Msg_ProgramLoadCompleted, AppText.Dialog_Title_LoadProgram, MessageBoxButtons.OK, MessageBoxIcon.Information));
                }
                catch (Exception ex)
                {
                    _o.Ui(() => MessageBox.Show(_o, ex.Message, "Load Program", MessageBoxButtons.OK, MessageBoxIcon.Error));
                }
            }

            /// <summary>
            /// The program is snapshotted and formatted before the dialog opens, so the text
            /// written is the state at the moment Save was chosen.
            /// </summary>
            public async Task SaveProgramFileAsync()
            {
                var program = EnsureVm().SnapshotProgramDefinition();
                var text = ProgramTextFileIo.Format(program);

                using var sfd = new SaveFileDialog
                {
                    Title = AppText.Dialog_Title_SaveProgram,
                    Filter = AppText.Dialog_Filter_ProgramFiles,
                    DefaultExt = "txt",
                    AddExtension = true,
                    FileName = DefaultFileName(),
                };

                ApplyLastPathToSaveDialog(sfd);
                if (sfd.ShowDialog(_o) != DialogResult.OK)
                    return;

                try
                {
                    // The file itself is Shift_JIS, while the copy kept by Persist is written as
                    // UTF-8.
                    await File.WriteAllTextAsync(sfd.FileName, text, ShiftJis);

                    // Path and text are persisted only after the write succeeded.
                    _lastPath = sfd.FileName;
                    Persist.SaveLastPath(_lastPath);
                    Persist.SaveLastProgramText(text);

                    _o.Ui(() => MessageBox.Show(_o, AppText.Msg_ProgramSaveCompleted, AppText.Dialog_Title_SaveProgram, MessageBoxButtons.OK, MessageBoxIcon.Information));
                }
                catch (Exception ex)
                {
                    _o.Ui(() => MessageBox.Show(_o, ex.Message, "Save Program", MessageBoxButtons.OK, MessageBoxIcon.Error));
                }
            }

            /// <summary>
            /// Prefills the open dialog from the last path. The directory is used only if it still
            /// exists, and the file name is used even if the file itself is gone. Any path parsing
            /// exception is ignored and leaves the dialog defaults.
            /// </summary>
            private void ApplyLastPathToOpenDialog(OpenFileDialog ofd)
            {
                if (string.IsNullOrWhiteSpace(_lastPath))
                    return;

                try
                {
                    var dir = Path.GetDirectoryName(_lastPath);
                    if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
                        ofd.InitialDirectory = dir;

                    var name = Path.GetFileName(_lastPath);
                    if (!string.IsNullOrWhiteSpace(name))
                        ofd.FileName = name;
                }
                catch { }
            }

            /// <summary>
            /// Only the directory is reused, so the save dialog keeps the timestamped default name.
            /// </summary>
            private void ApplyLastPathToSaveDialog(SaveFileDialog sfd)
            {
                if (string.IsNullOrWhiteSpace(_lastPath))
                    return;

                try
                {
                    var dir = Path.GetDirectoryName(_lastPath);
                    if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
                        sfd.InitialDirectory = dir;
                }
                catch { }
            }

            /// <summary>
            /// The name carries the current local time down to the minute, in
            /// year-month-day_hour-minute order.
            /// </summary>
            private static string DefaultFileName() => $"program_{DateTime.Now:yyyyMMdd_HHmm}.txt";

            /// <summary>
            /// Builds a 200-line program numbered 1 to 200, each line with default modes and empty
            /// text fields.
            /// </summary>
            private static ProgramDefinition CreateFallbackProgram()
            {
                var lines = new ProgramLine[ProgramDefinition.MaxLines];
                for (int i = 0; i < lines.Length; i++)
                    lines[i] = new ProgramLine(i + 1, default(ProgramLineMode), "", "", default(ProgramFinishMode));

                return new ProgramDefinition(1, 2, 0, 0, false, ProgramSpeedUnit.Rpm, lines);
            }

            /// <summary>
            /// Best-effort persistence: every exception is swallowed, and the loaders return null
            /// for a missing, blank or unreadable file.
            /// </summary>
            private static class Persist
            {
                public static string? TryLoadLastPath()
                {
                    try
                    {
                        var path = AppDataPaths.ProgramLastPathFile;
                        if (!File.Exists(path))
                            return null;

                        // Surrounding whitespace is trimmed, and an empty result counts as no
                        // stored path.
                        var text = (File.ReadAllText(path, Encoding.UTF8) ?? "").Trim();
                        return text.Length == 0 ? null : text;
                    }
                    catch
                    {
                        return null;
                    }
                }

                public static void SaveLastPath(string? path)
                {
                    try
                    {
                        // A null path is written as an empty file, which TryLoadLastPath then
                        // reads back as null.
                        var text = (path ?? "").Trim();
                        AppDataPaths.EnsureBaseDir();
                        File.WriteAllText(AppDataPaths.ProgramLastPathFile, text, Encoding.UTF8);
                    }
                    catch { }
                }

                public static string? TryLoadLastProgramText()
                {
                    try
                    {
                        var path = AppDataPaths.ProgramLastSavedFile;
                        if (!File.Exists(path))
                            return null;

                        var text = File.ReadAllText(path, Encoding.UTF8);
                        // Whitespace-only text counts as nothing stored, so the seeding falls back
                        // to the empty program.
                        return string.IsNullOrWhiteSpace(text) ? null : text;
                    }
                    catch
                    {
                        return null;
                    }
                }

                public static void SaveLastProgramText(string? text)
                {
                    try
                    {
                        AppDataPaths.EnsureBaseDir();
                        File.WriteAllText(AppDataPaths.ProgramLastSavedFile, text ?? "", Encoding.UTF8);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Int fields so they can be used with Interlocked and Volatile as 0/1 gates;
        /// ModelViewShowInProgress is read here to hold back the startup guide.
        /// </summary>
        private sealed class MainFormAtomicState
        {
            public int UiDeferredWired;
            public int StartupComShownGate;
            public int StartupModelShownGate;
            public int ConnectWizardOpening;
            public int ModelViewShowInProgress;
            public int AlarmPrevActive;
            public int AlarmAutoWired;
            public IAsyncDisposable? FwScope;
        }

        #region Help

        private sealed partial class HelpFlowCoordinator
        {
            private readonly MainForm _o;

            private const int StartupGuideBubbleOffsetX = 14;
            private const int StartupGuideBubbleOffsetY = 26;
            private const int StartupGuideIgnoreDismissAfterConnectMs = 700;

            /// <summary>
            /// Set just before the bubble is shown, so header-button clicks can tell an auto-shown
            /// guide apart.
            /// </summary>
            private int _startupGuideAutoShown; // 1=auto guide bubble visible
            /// <summary>
            /// Interlocked gate that attaches the header click handlers only once.
            /// </summary>
            private int _startupGuideDismissByHeaderWired;
            /// <summary>
            /// Guards WireFollowOnce so the move and resize handlers are attached only once.
            /// </summary>
            private bool _startupGuideDismissWired = false;

            // ユーザーが指導パネル(吹き出し/同梱Help)を手動操作したら完全停止する（新規操作頭で即時）。
            // 起動直後は誤停止を避けるため短い猶予を付ける。
            private long _startupGuideIgnoreDismissUntilTick = 0;

            /// <summary>
            /// Every show of the guide bubble goes through this host.
            /// </summary>
            private readonly HelpViewStaHost _helpHost = new HelpViewStaHost();

            // 起動直後の指導こま（同梱Help自動検索結果）を「1回で止める」ための状態
            private int _startupGuideDismissed = 1; // 0=表示中/表示予定, 1=停止済み

            public HelpFlowCoordinator(MainForm owner)
            {
                _o = owner;
            }

            /// <summary>
            /// The interlocked exchange makes repeat calls no-ops. Each non-null header button then
            /// calls DismissIfAutoShown when clicked.
            /// </summary>
            public void WireDismissByHeaderButtonsOnce()
            {
                if (Interlocked.Exchange(ref _startupGuideDismissByHeaderWired, 1) != 0) return;
                foreach (var b in _o._headerButtons)
                    if (b != null) b.Click += (_, _) => DismissIfAutoShown();
            }

            /// <summary>
            /// Arms the guide for a new online session by marking it not dismissed and clearing any
            /// dismissal grace period.
            /// </summary>
            public void ResetForNewOnlineSession()
            {
                Interlocked.Exchange(ref _startupGuideDismissed, 0);
                Interlocked.Exchange(ref _startupGuideIgnoreDismissUntilTick, 0);
            }

            /// <summary>
            /// For example, a connect at tick 10000 ignores auto dismissals until tick 10700.
            /// </summary>
            public void IgnoreAutoDismissJustAfterConnect()
            {
                // 起動直後の指導パネル表示(主に自動表示)を誤停止しない。
                Interlocked.Exchange(ref _startupGuideIgnoreDismissUntilTick, Environment.TickCount64 + StartupGuideIgnoreDismissAfterConnectMs);
            }

            /// <summary>
            /// 指導パネル表示要求。Offline中は絶対に出さない。
            /// </summary>
            public void RequestShowStartupGuideIfNeeded()
            {
                // The core check is always run through the owner's Ui helper.
                _o.Ui(RequestShowStartupGuideIfNeededCore);
            }

            /// <summary>
            /// Shows the guide only after every gate passes in order. The form must be alive and
            /// the session eligible and online. The guide must not be dismissed, and no model view
            /// may be open or opening. The dock panel must exist.
            /// </summary>
            private void RequestShowStartupGuideIfNeededCore()
            {
                if (_o.IsDisposed) return;

                if (!IsEligibleOnline()) return;

                // The field starts at 1, so nothing is shown until ResetForNewOnlineSession sets
                // it to 0.
                if (Volatile.Read(ref _startupGuideDismissed) != 0) return;

                if (_o.IsModelViewOpen()) return;
                if (Volatile.Read(ref _o._atomic.ModelViewShowInProgress) != 0) return;

                var dock = _o.dockPanel1;
                if (dock == null || dock.IsDisposed) return;

                if (!dock.IsHandleCreated)
                {
                    // Asks the owner to prepare the dock panel. If it still has no handle, the
                    // whole check is posted back through BeginInvoke instead of running now.
                    _o.EnsureDockPanelReady();
                    // Retry once on the UI thread if the dock panel still has no handle.
                    if (!dock.IsHandleCreated)
                    {
                        try { _o.BeginInvoke(new Action(RequestShowStartupGuideIfNeededCore)); } catch { }
                        return;
                    }
                }

                // The bubble is anchored 14 by 26 pixels from the dock panel's top-left corner,
                // converted to screen coordinates.
                var screen = dock.PointToScreen(new Point(StartupGuideBubbleOffsetX, StartupGuideBubbleOffsetY));
                var theme = UiThemeCatalog.BuildCommon(ThemeHub.Instance.Current);
                var culture = CultureInfo.CurrentCulture;
                var uiCulture = CultureInfo.CurrentUICulture;
                // The flag is set before showing, so a dismissal raised while the bubble appears
                // already sees it as auto-shown.
                Interlocked.Exchange(ref _startupGuideAutoShown, 1);
                // DismissOnce is passed as the host's callback, so a dismissal from the bubble
                // goes back to this coordinator.
                _helpHost.ShowStartup(screen, _o.Handle, theme, culture, uiCulture, DismissOnce);
                WireFollowOnce();
            }

            /// <summary>
            /// Eligible only when the selected transport is not Offline and either the worker or
            /// the form reports online.
            /// </summary>
            private bool IsEligibleOnline()
            {
                if (_o._selectedTransport == TransportKind.Offline) return false;
                return _o._lastWorkerOnline || _o._isOnline;
            }

            /// <summary>
            /// Keeps the bubble following the form. Handlers are attached on the first show only
            /// and stay attached for later shows.
            /// </summary>
            private void WireFollowOnce()
            {
                if (_startupGuideDismissWired) return;
                _startupGuideDismissWired = true;
                _o.LocationChanged += (_, _) => UpdateBubblePos();
                _o.SizeChanged += (_, _) => UpdateBubblePos();
            }
        }

        #endregion Help
    }
}
