/*
 * Extends the main window with the power-reset wizard, the flags that quiet the header and alarm
 * popups during a model apply, the header menus and navigation buttons, communication-log capture,
 * and the online/offline button groups. CacheHeaderControls fills the control arrays and
 * BuildButtonGroups fills the button sets, then WireTopButtons attaches handlers and builds the
 * File and View menus, whose labels ApplyUiText_TopMenus sets. A model apply is bracketed by
 * BeginApplyModelSuppression and EndApplyModelSuppression, and
 * UpdateApplySuppressFlagsFromProgress adjusts the alarm-popup flag from progress reports in
 * between. At most one power-reset wizard is tracked at a time, in _powerResetDialog together with
 * its reset index, and that reference is released whichever way the wizard goes away.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects;
using TalteVik.Infrastructure.Diagnostics;
using TalteVik.WinForms.Views;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TalteVik.WinUI
{
    public partial class MainForm
    {
        internal bool ConfirmServoOnIfPendingPowerReset(IWin32Window owner)
        {
            // 電源再投入が残っている場合の ServoOn 実行確認。
            if (!ShouldLightPowerResetChecker(_powerResetUiStage))
            {
                // No power-reset step is pending, so ServoOn goes ahead without asking.
                return true;
            }

            // The box is owned by the caller's window, so it stays in front of whichever screen
            // asked for ServoOn.
            var result = MessageBox.Show(
                owner,
                Domain.Language.AppText.Warn_Control_ServoOnPendingPowerReset_Confirm,
                Domain.Language.AppText.Warn_Control_ServoOnPendingPowerReset_Title,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning);

            // Only OK allows ServoOn; Cancel, or closing the box (which an OKCancel box reports as
            // Cancel), returns false.
            return result == DialogResult.OK;
        }

        // -------------------------
        // PowerReset Dialog
        // -------------------------
        private void EnsurePowerResetDialog(int resetIndex)
        {
            // 電源再投入ウィザードは同一 ResetIndex では 1 個だけ開いた状態を維持する。
            if (_powerResetDialog != null &&
                !_powerResetDialog.IsDisposed &&
                _powerResetDialogResetIndex == resetIndex)
            {
                // The wizard for this reset index is still alive, so it is reused instead of being
                // opened again.
                return;
            }

            // Any older wizard, whether for another reset index or already disposed, is closed and
            // released before a new one is created.
            ClosePowerResetDialog();

            _powerResetDialogResetIndex = resetIndex;
            // The wizard is only created and registered here; this method never shows it. TopMost
            // keeps it above the main window and the other views.
            var dlg = new PowerResetWizardForm
            {
                TopMost = true
            };
            // Both the user-dismiss event and FormClosed lead to ReleasePowerResetDialogReference,
            // so the field is cleared whichever way the wizard ends.
            dlg.UserDismissed += PowerResetDialog_UserDismissed;
            dlg.FormClosed += PowerResetDialog_FormClosed;
            _powerResetDialog = dlg;
        }

        private void PowerResetDialog_UserDismissed(object? sender, EventArgs e)
        {
            if (sender is PowerResetWizardForm dlg)
            {
                // Only a PowerResetWizardForm sender is handled. Any other sender is ignored.
                ReleasePowerResetDialogReference(dlg);
            }
        }

        private void PowerResetDialog_FormClosed(object? sender, FormClosedEventArgs e)
        {
            if (sender is PowerResetWizardForm dlg)
            {
                ReleasePowerResetDialogReference(dlg);
            }
        }

        /// <summary>
        /// Drops the tracked wizard and unhooks its handlers, but only when dlg is still the
        /// current wizard. For example, if a late event comes from a wizard that has already been
        /// replaced, this returns early and leaves the newer wizard tracked.
        /// </summary>
        private void ReleasePowerResetDialogReference(PowerResetWizardForm dlg)
        {
            if (!ReferenceEquals(_powerResetDialog, dlg))
            {
                return;
            }

            // Each unsubscribe has its own empty catch, so a failure in one still lets the other
            // run and the field still gets cleared.
            try
            {
                dlg.UserDismissed -= PowerResetDialog_UserDismissed;
            }
            catch
            {
            }

            try
            {
                dlg.FormClosed -= PowerResetDialog_FormClosed;
            }
            catch
            {
            }

            _powerResetDialog = null;
            // Zero is the "no wizard" index, the same value ClosePowerResetDialog leaves when
            // nothing is tracked.
            _powerResetDialogResetIndex = 0;
        }

        /// <summary>
        /// Closes the current wizard from code. Its reference is released first, so its own
        /// FormClosed and dismiss handlers are already unhooked and cannot run again while it
        /// closes.
        /// </summary>
        private void ClosePowerResetDialog()
        {
            var dlg = _powerResetDialog;
            if (dlg == null)
            {
                // Nothing is tracked, but the index is still reset so the next
                // EnsurePowerResetDialog call always creates a new wizard.
                _powerResetDialogResetIndex = 0;
                return;
            }

            ReleasePowerResetDialogReference(dlg);

            if (dlg.IsDisposed)
            {
                return;
            }

            try
            {
                // Marks the close as coming from code before Close runs, so the wizard can tell it
                // apart from a user dismissal.
                dlg.SuppressDismissEvent = true;
            }
            catch
            {
            }

            try
            {
                dlg.Close();
            }
            catch
            {
            }

            // Close does not dispose a form shown with ShowDialog, so the wizard is disposed here
            // if it is still alive after closing.
            if (!dlg.IsDisposed)
            {
                try
                {
                    dlg.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Does nothing when the flag is false. Otherwise it asks a live parameter view to drop its
        /// pending power-reset state and ignores any failure while doing so.
        /// </summary>
        private void ClearParameterViewPendingStateIfRequested(bool clearParameterViewPending)
        {
            if (!clearParameterViewPending)
            {
                return;
            }

            try
            {
                if (_parameterView != null && !_parameterView.IsDisposed)
                {
                    _parameterView.ClearPendingPowerResetState();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a model apply: header updates are suppressed, and alarm popups stay allowed until
        /// UpdateApplySuppressFlagsFromProgress turns them off. The body runs through Ui and does
        /// nothing once the form is disposed.
        /// </summary>
        internal void BeginApplyModelSuppression()
        {
            Ui(() =>
            {
                if (IsDisposed)
                {
                    return;
                }

                _suppressHeaderUpdateDuringApply = true;
                _suppressAlarmPopupDuringApply = false;
            });
        }

        /// <summary>
        /// Ends a model apply and always clears both flags. The header and model view are reloaded
        /// only when Begin had turned suppression on and the apply succeeded.
        /// </summary>
        internal void EndApplyModelSuppression(bool success)
        {
            Ui(() =>
            {
                if (IsDisposed)
                {
                    return;
                }

                // The old value is read before it is cleared, so an End call without a matching
                // Begin does not refresh anything.
                var wasSuppressingHeader = _suppressHeaderUpdateDuringApply;
                _suppressHeaderUpdateDuringApply = false;
                _suppressAlarmPopupDuringApply = false;

                if (wasSuppressingHeader && success)
                {
                    // Each refresh step has its own try, so a failure updating the header still
                    // lets the model view reload.
                    try
                    {
                        RefreshHeaderFromSession(_isOnline);
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The model view is reloaded from the session's latest connect result.
                        // When there is none yet, it is left as it is.
                        ConnectDriverSessionSnapshot? latestSnapshot = _conSession.CurrentConnectResult;
                        if (latestSnapshot != null)
                        {
                            _modelView?.ReloadFromSnapshot(latestSnapshot);
                        }
                    }
                    catch
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Has an effect only between Begin and EndApplyModelSuppression, because it is gated on
        /// the header-suppression flag.
        /// </summary>
        private void UpdateApplySuppressFlagsFromProgress(ApplyModelSettingsProgress progress)
        {
            // PowerReset の停止挙動はフェーズとResetIndexの組み合わせで切替える。
            if (!_suppressHeaderUpdateDuringApply)
            {
                return;
            }

            // ResetIndex=1 の電源再投入前段階が終わった時点でアラームポップアップを抑止する。
            if (progress.ResetIndex == 1)
            {
                // Any end state of the first pre-reset step counts: confirmed, cancelled, timed out or
                // out of retries. For example, ResetIndex=1 with PowerResetBeforeFirstTimeout
                // turns popups off, while ResetIndex=2 with the same phase changes nothing.
                if (progress.Phase == ApplyModelSettingsPhase.PowerResetConfirmed ||
                    progress.Phase == ApplyModelSettingsPhase.PowerResetBeforeFirstCancelled ||
                    progress.Phase == ApplyModelSettingsPhase.PowerResetBeforeFirstTimeout ||
                    progress.Phase == ApplyModelSettingsPhase.PowerResetBeforeFirstMaxRetryExceeded)
                {
                    _suppressAlarmPopupDuringApply = true;
                    return;
                }
            }

            // TransferringModel に入ったらアラーム表示のために解除する
            if (progress.Phase == ApplyModelSettingsPhase.TransferringModel)
            {
                // Once TransferringModel is reported, alarm popups are allowed again, even if a
                // ResetIndex=1 phase had turned them off earlier.
                _suppressAlarmPopupDuringApply = false;
            }
        }

        // -------------------------
        // Top Buttons
        // -------------------------
        private void WireTopButtons()
        {
            // トップボタンのフォーカス制御とクリック処理を配線する
            foreach (var b in _headerButtons)
            {
                if (b != null)
                {
                    // Header buttons never take focus by Tab. The MouseUp handler below also
                    // clears focus after a click.
                    b.TabStop = false;
                    // Removing before adding keeps a single MouseUp handler per button even if
                    // wiring runs again.
                    b.MouseUp -= HeaderBtn_MouseUpRemoveFocus;
                    b.MouseUp += HeaderBtn_MouseUpRemoveFocus;
                }
            }

            if (btnClose != null)
            {
                btnClose.Click += (_, __) => Close();
            }

            if (btnMax != null)
            {
                btnMax.Click += ToggleMaximize;
            }

            if (btnMin != null)
            {
                btnMin.Click += (_, __) => WindowState = FormWindowState.Minimized;
            }

            if (btnFile != null)
            {
                // Items are created with empty text and get their labels from ApplyUiText_TopMenus
                // at the end of this method. The label passed to CreateAsyncMenuItem is used only
                // as the error-box title.
                _fileMenu = new ContextMenuStrip();

                _miNewConn = CreateAsyncMenuItem(
                    () => _openNewSessionAsync(),
                    UiText.Menu_File_NewConnection);

                _miLoadParam = CreateAsyncMenuItem(
                    () => _paramFileIo.LoadParameterFileAsync(),
                    UiText.Menu_File_LoadParameter);

                _miSaveParam = CreateAsyncMenuItem(
                    () => _paramFileIo.SaveParameterFileAsync(),
                    UiText.Menu_File_SaveParameter);

                _miLoadProgram = CreateAsyncMenuItem(
                    () => LoadProgramFileAsync(),
                    UiText.Menu_File_LoadProgram);

                _miSaveProgram = CreateAsyncMenuItem(
                    () => SaveProgramFileAsync(),
                    UiText.Menu_File_SaveProgram);

                _miFirmUpdate = CreateAsyncMenuItem(
                    () => _firmUpdateFlow.ShowFirmUpdateFlowAsync(),
                    UiText.Menu_File_FirmUpdate);

                // Log start and stop are synchronous and not wrapped by CreateAsyncMenuItem. Start
                // catches its own errors, and Stop shows its own message when saving fails.
                _miLogStart = CreateMenuItem(() => StartCommLogCapture());
                _miLogStop = CreateMenuItem(() => StopAndSaveCommLogCapture());

                _fileMenu.Items.Add(_miNewConn);
                _fileMenu.Items.Add(new ToolStripSeparator());
                _fileMenu.Items.Add(_miLoadParam);
                _fileMenu.Items.Add(_miSaveParam);
                _fileMenu.Items.Add(new ToolStripSeparator());
                _fileMenu.Items.Add(_miLoadProgram);
                _fileMenu.Items.Add(_miSaveProgram);
                _fileMenu.Items.Add(new ToolStripSeparator());
                _fileMenu.Items.Add(_miFirmUpdate);
                _fileMenu.Items.Add(new ToolStripSeparator());
                _fileMenu.Items.Add(_miLogStart);
                _fileMenu.Items.Add(_miLogStop);

                btnFile.Click += (_, __) =>
                {
                    // Counts as online only when the flag is set and the session has both a driver
                    // port and a connect result.
                    var online = _isOnline && _conSession.CurrentDriverPort != null && _conSession.CurrentConnectResult != null;
                    var offlineMode = IsOfflineTransportSelected();

                    if (_miLoadParam != null) _miLoadParam.Enabled = true;
                    // Item states are recalculated on every click. For example, when offline, with
                    // no offline transport and no offline snapshot, both save items are disabled
                    // and both load items stay enabled.
                    if (_miSaveParam != null) _miSaveParam.Enabled = online || offlineMode || _paramFileIo.HasOfflineSnapshot;
                    if (_miLoadProgram != null) _miLoadProgram.Enabled = true;
                    if (_miSaveProgram != null) _miSaveProgram.Enabled = online || offlineMode;
                    if (_miFirmUpdate != null) _miFirmUpdate.Enabled = true;

                    var capturing = CommLogCapture.IsCapturing;
                    // Start and Stop are mutually exclusive, so only one of them is enabled
                    // depending on whether capture is running.
                    if (_miLogStart != null) _miLogStart.Enabled = !capturing;
                    if (_miLogStop != null) _miLogStop.Enabled = capturing;

                    // The bottom-left corner of the button in screen coordinates, so the menu
                    // opens just below it.
                    var p = btnFile.PointToScreen(new System.Drawing.Point(0, btnFile.Height));
                    _fileMenu.Show(p);
                };
            }

            if (btnView != null)
            {
                _viewMenu = new ContextMenuStrip();

                // These parent items start blank. Their text is built by ApplyUiText_TopMenus from
                // the current theme and language.
                _miTheme = new ToolStripMenuItem("");
                _miLight = CreateMenuItem(() => ThemeHub.Instance.Set(UiTheme.Light));
                _miDark = CreateMenuItem(() => ThemeHub.Instance.Set(UiTheme.Dark));
                _miTheme.DropDownItems.Add(_miLight);
                _miTheme.DropDownItems.Add(_miDark);

                _miLanguage = new ToolStripMenuItem("");
                _miLangJa = CreateMenuItem(() => UiLanguageHub.Instance.Set(UiLanguage.Japanese));
                _miLangEn = CreateMenuItem(() => UiLanguageHub.Instance.Set(UiLanguage.English));
                _miLanguage.DropDownItems.Add(_miLangJa);
                _miLanguage.DropDownItems.Add(_miLangEn);

                _miHelp = CreateMenuItem(() => _helpFlow.ShowHelpGuide());

                _viewMenu.Items.Add(_miTheme);
                _viewMenu.Items.Add(new ToolStripSeparator());
                _viewMenu.Items.Add(_miLanguage);
                _viewMenu.Items.Add(new ToolStripSeparator());
                _viewMenu.Items.Add(_miHelp);

                ApplyUiText_TopMenus();

                btnView.Click += (_, __) =>
                {
                    // Check marks are rebuilt on each open from ThemeHub and UiLanguageHub, so
                    // they match choices made since the menu was last shown.
                    if (_miLight != null) _miLight.Checked = false;
                    if (_miDark != null) _miDark.Checked = false;
                    if (_miLangJa != null) _miLangJa.Checked = false;
                    if (_miLangEn != null) _miLangEn.Checked = false;

                    if (_miLight != null) _miLight.Checked = ThemeHub.Instance.Current == UiTheme.Light;
                    if (_miDark != null) _miDark.Checked = ThemeHub.Instance.Current == UiTheme.Dark;

                    var lang = UiLanguageHub.Instance.Current;
                    if (_miLangJa != null) _miLangJa.Checked = lang == UiLanguage.Japanese;
                    if (_miLangEn != null) _miLangEn.Checked = lang == UiLanguage.English;

                    // Labels are reapplied before showing, so the parent items name the current
                    // theme and language.
                    ApplyUiText_TopMenus();

                    var p = btnView.PointToScreen(new System.Drawing.Point(0, btnView.Height));
                    _viewMenu.Show(p);
                };
            }

            if (btnGraph != null)
            {
                // Removing before adding prevents a second subscription of BtnGraph_Click.
                btnGraph.Click -= BtnGraph_Click;
                btnGraph.Click += BtnGraph_Click;
            }

            // NavButton Events
            if (btnModel != null)
            {
                btnModel.Click += async (_, __) => await ShowModelViewAsync(true);
            }

            if (btnCommand != null)
            {
                btnCommand.Click += (_, __) => ShowCommandView();
            }

            if (btnCom != null)
            {
                btnCom.Click += (_, __) => _connectFlow.ShowComConnectionView(false);
            }

            if (btnStatus != null)
            {
                btnStatus.Click += (_, __) => ShowStatusView();
            }

            if (btnAlarm != null)
            {
                btnAlarm.Click += (_, __) => ShowAlarmView();
            }

            if (btnControl != null)
            {
                btnControl.Click += (_, __) => ShowControlView();
            }

            if (btnProgram != null)
            {
                btnProgram.Click += (_, __) => ShowProgramView();
            }

            if (btnParameter != null)
            {
                btnParameter.Click += async (_, __) => await ShowParameterViewAsync();
            }

            if (btnAbout != null)
            {
                btnAbout.Click += (_, __) => ShowAboutView();
            }

            // This runs after the File menu is built, so its items get their labels even when no
            // View button exists.
            ApplyUiText_TopMenus();
            ApplyToolStripTheme_All();
        }

        /// <summary>
        /// Sets every header text from the current language tables. Null controls and items are
        /// skipped, so this can run before or after the menus exist.
        /// </summary>
        private void ApplyUiText_TopMenus()
        {
            if (_miNewConn != null) _miNewConn.Text = UiText.Menu_File_NewConnection;
            if (_miLoadParam != null) _miLoadParam.Text = UiText.Menu_File_LoadParameter;
            if (_miSaveParam != null) _miSaveParam.Text = UiText.Menu_File_SaveParameter;
            if (_miLoadProgram != null) _miLoadProgram.Text = UiText.Menu_File_LoadProgram;
            if (_miSaveProgram != null) _miSaveProgram.Text = UiText.Menu_File_SaveProgram;
            if (_miFirmUpdate != null) _miFirmUpdate.Text = UiText.Menu_File_FirmUpdate;
            if (_miLogStart != null) _miLogStart.Text = UiText.Menu_File_LogStart;
            if (_miLogStop != null) _miLogStop.Text = UiText.Menu_File_LogStop;

            if (_miLight != null) _miLight.Text = UiText.Menu_View_Light;
            if (_miDark != null) _miDark.Text = UiText.Menu_View_Dark;

            // Any theme other than Light is labeled Dark.
            var themeText = ThemeHub.Instance.Current == UiTheme.Light
                ? UiText.Menu_View_Light
                : UiText.Menu_View_Dark;

            if (_miTheme != null)
            {
                // The parent item shows the current choice through a format string, e.g. the theme
                // template filled with the Light or Dark label.
                _miTheme.Text = string.Format(UiText.Menu_View_Theme, themeText);
            }

            // Any language other than Japanese is labeled English.
            var langText = UiLanguageHub.Instance.Current == UiLanguage.Japanese
                ? UiText.Lang_Japanese
                : UiText.Lang_English;

            if (_miLanguage != null)
            {
                _miLanguage.Text = string.Format(UiText.Menu_View_Language, langText);
            }

            if (_miLangJa != null) _miLangJa.Text = UiText.Lang_Japanese;
            if (_miLangEn != null) _miLangEn.Text = UiText.Lang_English;

            if (_miHelp != null) _miHelp.Text = UiText.Menu_View_Help;

            if (btnFile != null) btnFile.Text = UiText.MainForm_TopBtn_File;
            if (btnCom != null) btnCom.Text = UiText.MainForm_TopBtn_Connect;
            if (btnAbout != null) btnAbout.Text = UiText.MainForm_TopBtn_About;
            if (btnView != null) btnView.Text = UiText.MainForm_TopBtn_View;

            // Navigation Buttons
            if (btnModel != null) btnModel.Text = Domain.Language.AppText.Dialog_Title_Model;
            if (btnParameter != null) btnParameter.Text = Domain.Language.AppText.Dialog_Title_Parameter;
            if (btnStatus != null) btnStatus.Text = Domain.Language.AppText.Dialog_Title_Status;
            if (btnControl != null) btnControl.Text = Domain.Language.AppText.Dialog_Title_Control;
            if (btnCommand != null) btnCommand.Text = Domain.Language.AppText.Dialog_Title_Command;
            if (btnAlarm != null) btnAlarm.Text = Domain.Language.AppText.Dialog_Title_Alarm;
            if (btnProgram != null) btnProgram.Text = Domain.Language.AppText.Dialog_Title_Program;
            if (btnGraph != null) btnGraph.Text = Domain.Language.AppText.Dialog_Title_Graph;

            UpdateNavButtonMinimumSizes();

            if (lblComTitle != null) lblComTitle.Text = UiText.MainForm_Header_ComTitle;
            if (lblBaudTitle != null) lblBaudTitle.Text = UiText.MainForm_Header_BaudRateTitle;
            if (lblMotorTitle != null) lblMotorTitle.Text = UiText.MainForm_Header_MotorTitle;
            if (lblDriverTitle != null) lblDriverTitle.Text = UiText.MainForm_Header_DriverTitle;
            if (lblVersionTitle != null) lblVersionTitle.Text = UiText.MainForm_Header_VersionTitle;
        }

        private void UpdateNavButtonMinimumSizes()
        {
        }

        /// <summary>
        /// Only a left-button release clears focus. Right or middle clicks leave focus as it is.
        /// </summary>
        private void HeaderBtn_MouseUpRemoveFocus(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            Ui(() =>
            {
                // クリック後はヘッダボタンにフォーカスを残さない。
                if (!IsDisposed)
                {
                    // With no focused header button, Space or Enter cannot click it again by
                    // accident.
                    ActiveControl = null;
                }
            });
        }

        /// <summary>
        /// async void event handler: every exception is caught here so none escapes the handler.
        /// The error box shows ex.ToString, which includes the stack trace.
        /// </summary>
        private async void BtnGraph_Click(object? sender, EventArgs e)
        {
            try
            {
                await _graphFlow.ShowGraphFlowAsync();
            }
            catch (Exception ex)
            {
                Ui(() =>
                {
                    MessageBox.Show(
                        this,
                        ex.ToString(),
                        Domain.Language.AppText.Dialog_Title_Graph,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                });
            }
        }

        /// <summary>
        /// Wraps an async action as a menu item. Any exception from the action ends in an error box
        /// titled with errorTitle, which is captured once when the item is built.
        /// </summary>
        private ToolStripMenuItem CreateAsyncMenuItem(Func<Task> action, string errorTitle)
        {
            return new ToolStripMenuItem("", null, async (_, __) =>
            {
                try
                {
                    // ConfigureAwait(true) resumes on the captured context, so the catch block
                    // runs on the thread that raised the click.
                    await action().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Ui(() =>
                    {
                        MessageBox.Show(
                            this,
                            ex.Message,
                            errorTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    });
                }
            });
        }

        /// <summary>
        /// The plain variant has no exception handling, so exceptions from action are not caught
        /// here.
        /// </summary>
        private ToolStripMenuItem CreateMenuItem(Action action)
        {
            return new ToolStripMenuItem("", null, (_, __) =>
            {
                action();
            });
        }

        private void StartCommLogCapture()
        {
            try
            {
                // The explicit cast throws if the session does not implement
                // IConnectionInfoSource. The catch below also shows that case in a message box.
                CommLogCapture.Start((IConnectionInfoSource)_conSession);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Domain.Language.AppText.Common_Button_Close,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void StopAndSaveCommLogCapture()
        {
            // Returns early when nothing is being captured, so the save dialog never opens.
            if (!CommLogCapture.IsCapturing) return;

            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = UiText.FirmUpdateView_FileDialog_Filter_LogTxt;
                sfd.DefaultExt = "txt";
                sfd.AddExtension = true;
                sfd.FileName = CommLogCapture.BuildDefaultFileName();

                var lastDir = CommLogCapture.LastSaveDir;
                // The last save folder is used only when it still exists. A folder that has been
                // deleted is left out instead of being passed to the dialog.
                if (!string.IsNullOrWhiteSpace(lastDir))
                {
                    try
                    {
                        if (Directory.Exists(lastDir))
                        {
                            sfd.InitialDirectory = lastDir;
                        }
                    }
                    catch
                    {
                    }
                }

                // Cancelling the dialog returns before SaveAndStop, so capture keeps running.
                if (sfd.ShowDialog(this) != DialogResult.OK) return;

                // Saving and stopping are a single call. A false result only brings up the error
                // box.
                var ok = CommLogCapture.SaveAndStop(sfd.FileName);
                if (!ok)
                {
                    MessageBox.Show(this, Domain.Language.AppText.Err_Driver_SaveFailed,
                        Domain.Language.AppText.View_FirmUpdate_Title,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // -------------------------
        // Cache Controls
        // -------------------------
        private void CacheHeaderControls()
        {
            // Some entries may be null when a control is absent. The code in this file that reads
            // these arrays skips nulls.
            _headerLabels = new[]
            {
                lblComTitle, lblComValue,
                lblBaudTitle, lblBaudValue,
                lblMotorTitle, lblMotorValue,
                lblDriverTitle, lblDriverValue,
                lblVersionTitle, lblVersionValue
            };

            // WireTopButtons loops over this array to add its focus handling, so this method has
            // to fill it first.
            _headerButtons = new[]
            {
                btnFile, btnCom, btnAbout, btnView,
                btnModel, btnParameter,
                btnStatus, btnControl, btnCommand, btnAlarm, btnProgram, btnGraph,
                btnClose, btnMax, btnMin
            };
        }

        // -------------------------
        // Button Groups
        // -------------------------
        private void BuildButtonGroups()
        {
            // 常時有効ボタン
            _alwaysEnabledButtons.Clear();
            // The sets are cleared first so that rebuilding them does not keep buttons from an
            // earlier build. Parameter, Graph and File are always enabled, even when offline.
            AddButtonGroup(
                _alwaysEnabledButtons,
                btnCom,
                btnView,
                btnParameter,
                btnFile,
                btnGraph,
                btnAbout);

            // オンライン時のみ有効ボタン
            _onlineOnlyButtons.Clear();
            // Buttons that are enabled only when online. These are the screens that need a live
            // driver connection.
            AddButtonGroup(
                _onlineOnlyButtons,
                btnModel,
                btnStatus,
                btnControl,
                btnCommand,
                btnAlarm,
                btnProgram);
        }

        /// <summary>
        /// Adds the buttons that are not null. HashSet.Add ignores duplicates, so listing the same
        /// button twice is harmless.
        /// </summary>
        private static void AddButtonGroup(HashSet<Button> set, params Button?[] buttons)
        {
            foreach (var b in buttons)
            {
                if (b != null)
                {
                    _ = set.Add(b);
                }
            }
        }

        // -------------------------
        // Online State
        // -------------------------
        private void UpdateOnlineButtons(bool online)
        {
            // The flag is stored before ApplyUiLockState runs. The File menu and
            // EndApplyModelSuppression read the same _isOnline field.
            _isOnline = online;
            ApplyUiLockState();
        }
    }
}
