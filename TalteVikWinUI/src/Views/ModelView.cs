/*
 * A docked Windows Forms view for editing the drive and motor model settings, which are held in a
 * ModelViewModel's working snapshot, and for applying them to the connected drive. The constructor
 * builds the controls, creates the view model and wires each control to a commit call on it. It
 * also subscribes to connection snapshot updates. Those updates are collapsed to the latest value
 * and replayed on the UI thread through the view model into the controls. The apply flow asks its
 * options through message boxes and may export to a file first. It then runs the view model's
 * apply, forwards progress to the main form and the ApplyUi event, and closes the view on success.
 * Every close is routed through CloseModelViewAsync, which resumes streaming after the form has
 * closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

using TalteVik.Domain;
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// 政策：View 只做「狀態 -> UI」與「使用者事件 -> ViewModel」。
    /// </summary>
    public partial class ModelView
        : DockChildBase
    {
        /// <summary>
        /// Created in the constructor after InitializeComponent. Every UI handler commits into it,
        /// and snapshot reloads refresh it before the controls are redrawn from it.
        /// </summary>
        private readonly ModelViewModel _vm;
        /// <summary>
        /// Kept so that OnFormClosed can unsubscribe Session_ConnectSnapshotUpdated. Without this,
        /// the event source would keep calling into a closed view.
        /// </summary>
        private readonly IConnectionEventSource _events;

        /// <summary>
        /// VM 寫回控制項進行中的旗標。
        /// </summary>
        private bool _isApplyingVmToControls;

        /// <summary>
        /// 最新連線快照的寄存槽（每次只保留「最新值」）。
        /// - 連線事件寫入 (Session_ConnectSnapshotUpdated)
        /// - UI 工作中取出並清空
        /// </summary>
        private ConnectDriverSessionSnapshot _pendingSnap;

        /// <summary>
        /// Set with Interlocked.Exchange while ExecuteApplyAsync runs, and read through
        /// Interlocked.CompareExchange(ref _applyRunning, 0, 0) as an
        /// atomic read. While it is 1, snapshot updates are dropped, closing is cancelled and
        /// PreventConnectionRebuild is true.
        /// </summary>
        private int _applyRunning; // 0/1
        /// <summary>
        /// Set to 1 with Interlocked.Exchange at the start of CloseModelViewAsync and reset to 0 at
        /// its end. OnFormClosing reads a 1 as a close started by that method and lets it through.
        /// </summary>
        private int _closingRunning; // 0/1
        /// <summary>
        /// Is 1 while a focus change is queued with BeginInvoke. It is cleared at the start of the
        /// queued action, or at once if BeginInvoke throws.
        /// </summary>
        private int _defocusScheduled; // 避免重覆排程 defocus sink

        // ============================================================
        // 0) 控制項樹 / Disposable 容器
        // ============================================================
        private System.ComponentModel.IContainer components;

        // 用來稍後主動設定 ActiveControl，避免首次開啟時「選取」狀態殘留
        private System.Windows.Forms.Button btnFocusSink;

        // ============================================================
        // 1) Header / 連線狀態
        // ============================================================
        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.Label lblConn;

        // ============================================================
        // 2) Layout 容器（整體骨架）
        // ============================================================
        private System.Windows.Forms.TableLayoutPanel layoutRoot;

        // ============================================================
        // 3) 左側：驅動器設定區（Driver Settings）
        // ============================================================
        private System.Windows.Forms.GroupBox grpDriverSettings;
        private System.Windows.Forms.TableLayoutPanel layoutDriver;

        // ============================================================
        // 4) 左側下方：馬達設定區（Motor Settings）
        // ============================================================
        private System.Windows.Forms.GroupBox grpMotorSettings;

        // ============================================================
        // 4.5) 參數分類標籤頁（馬達規格 / 增益 / 限制 / 溫升電流）
        // ============================================================
        private System.Windows.Forms.TabControl tabParameterGroups;

        private System.Windows.Forms.TabPage tabMotorSpec;
        private System.Windows.Forms.TabPage tabGain;

        // ---- Driver Setting / Driver Type（下拉）----
        private System.Windows.Forms.ComboBox cmbDriverModel;
        private System.Windows.Forms.Label lblDriverModel;

        private System.Windows.Forms.ComboBox cmbDriverInterface;
        private System.Windows.Forms.Label lblDriverSpec;

        private System.Windows.Forms.Label lblDriverTypeTitle;
        private System.Windows.Forms.Label lblDriverType;

        private System.Windows.Forms.ComboBox cmbDriverInterface3;
        private System.Windows.Forms.ComboBox cmbDriverInterface2;

        // ---- Motor Settings（下拉 + 自動帶入欄位）----
        private System.Windows.Forms.TableLayoutPanel layoutMotor;

        private System.Windows.Forms.Label lblMotorModel;

        private System.Windows.Forms.ComboBox cmbMotorsize;

        private System.Windows.Forms.ComboBox cmbMotor;

        // 編碼器解析度「數值」直接輸入（必要時）
        private System.Windows.Forms.Label lblEncoderResolution;
        private System.Windows.Forms.TextBox txtEncoderResolution;
        private System.Windows.Forms.CheckBox chkboxResolutionUnit;

        private System.Windows.Forms.Label lblMotorTypeTitle;
        private System.Windows.Forms.Label lblMotorType;
        private System.Windows.Forms.Label lblEncoderType;

        private System.Windows.Forms.Label lblMotorManufacturer;

        private System.Windows.Forms.Panel panelEncoderType;
        private System.Windows.Forms.RadioButton rdoEncoderAbsolute;
        private System.Windows.Forms.RadioButton rdoEncoderIncremental;

        private System.Windows.Forms.TableLayoutPanel layoutApplyMode;

        private System.Windows.Forms.ComboBox cmbMotorManufacturer;

        // ============================================================
        // 7) 下方：操作按鈕列（Apply / No Change）
        // ============================================================
        private System.Windows.Forms.TableLayoutPanel layoutBottom;

        private System.Windows.Forms.Button btnStartApply;
        private System.Windows.Forms.Button btnNoChange;
        private System.Windows.Forms.Label lblNoChangeHint;

        private System.Windows.Forms.Label lblApplyParameterMode;
        private System.Windows.Forms.RadioButton rdoApplyAllParameters;
        private System.Windows.Forms.RadioButton rdoApplyAboveAndBasic;

        private System.Windows.Forms.TabPage tabLimits;

        private System.Windows.Forms.TabPage tabThermal;
        private System.Windows.Forms.TableLayoutPanel layoutMotorSpec;
        private System.Windows.Forms.TextBox txtFluxLinkage;
        private System.Windows.Forms.Label lblPhaseResistanceUnit;
        private System.Windows.Forms.Label lblPhaseResistance;
        private System.Windows.Forms.TextBox txtPhaseResistance;
        private System.Windows.Forms.Label lblFluxLinkage;
        private System.Windows.Forms.TextBox txtRotorInertia;
        private System.Windows.Forms.TextBox txtTorqueConstant;
        private System.Windows.Forms.TextBox txtRatedCurrent;
        private System.Windows.Forms.Label lblFluxLinkageUnit;
        private System.Windows.Forms.Label lblRatedCurrent;
        private System.Windows.Forms.Label lblRatedCurrentUnit;
        private System.Windows.Forms.Label lblTorqueConstant;
        private System.Windows.Forms.Label lblTorqueConstantUnit;
        private System.Windows.Forms.Label lblRotorInertia;
        private System.Windows.Forms.TextBox txtPoleCount;
        private System.Windows.Forms.TextBox txtQAxisInductance;
        private System.Windows.Forms.TextBox txtDAxisInductance;
        private System.Windows.Forms.Label lblRotorInertiaUnit;
        private System.Windows.Forms.Label lblDAxisInductance;
        private System.Windows.Forms.Label lblDAxisInductanceUnit;
        private System.Windows.Forms.Label lblQAxisInductance;
        private System.Windows.Forms.Label lblQAxisInductanceUnit;
        private System.Windows.Forms.Label lblPoleCount;
        private System.Windows.Forms.Label lblPoleCountUnit;
        private System.Windows.Forms.Label lblMaxCurrent;
        private System.Windows.Forms.TextBox txtMaxCurrent;
        private System.Windows.Forms.Label lblMaxCurrentUnit;
        private System.Windows.Forms.TableLayoutPanel layoutGain;
        private System.Windows.Forms.CheckBox chkCurrentProportionalGain;
        private System.Windows.Forms.TextBox txtCurrentProportionalGain;
        private System.Windows.Forms.TextBox txtInertiaRatio;
        private System.Windows.Forms.TextBox txtPositionLoopBandwidth;
        private System.Windows.Forms.TextBox txtVelocityLoopBandwidth;
        private System.Windows.Forms.TextBox txtCurrentLoopBandwidth;
        private System.Windows.Forms.TextBox txtPositionProportionalGain;
        private System.Windows.Forms.TextBox txtVelocityIntegralGain;
        private System.Windows.Forms.TextBox txtVelocityProportionalGain;
        private System.Windows.Forms.TextBox txtCurrentIntegralGain;
        private System.Windows.Forms.Label lblCurrentProportionalGainUnit;
        private System.Windows.Forms.CheckBox chkCurrentIntegralGain;
        private System.Windows.Forms.Label lblVelocityProportionalGainUnit;
        private System.Windows.Forms.CheckBox chkVelocityProportionalGain;
        private System.Windows.Forms.Label lblCurrentIntegralGainUnit;
        private System.Windows.Forms.CheckBox chkVelocityIntegralGain;
        private System.Windows.Forms.Label lblVelocityIntegralGainUnit;
        private System.Windows.Forms.CheckBox chkPositionProportionalGain;
        private System.Windows.Forms.Label lblPositionProportionalGainUnit;
        private System.Windows.Forms.Label lblCurrentLoopBandwidth;
        private System.Windows.Forms.Label lblPositionLoopBandwidth;
        private System.Windows.Forms.Label lblVelocityLoopBandwidthUnit;
        private System.Windows.Forms.Label lblVelocityLoopBandwidth;
        private System.Windows.Forms.Label lblCurrentLoopBandwidthUnit;
        private System.Windows.Forms.Label lblPositionLoopBandwidthUnit;
        private System.Windows.Forms.Label lblInertiaRatio;
        private System.Windows.Forms.Label lblInertiaRatioUnit;
        private System.Windows.Forms.TableLayoutPanel layoutLimits;
        private System.Windows.Forms.Label lblSpeedLimitUnit;
        private System.Windows.Forms.Label lblCurrentLimitUnit;
        private System.Windows.Forms.Label lblCriticalSpeedUnit;
        private System.Windows.Forms.TextBox txtSpeedLimit;
        private System.Windows.Forms.TextBox txtCurrentLimit;
        private System.Windows.Forms.TextBox txtCriticalSpeed;
        private System.Windows.Forms.Label lblMaximumOperatingSpeedUnit;
        private System.Windows.Forms.TextBox txtMaximumOperatingSpeed;
        private System.Windows.Forms.Label lblMaximumOperatingSpeed;
        private System.Windows.Forms.Label lblCriticalSpeed;
        private System.Windows.Forms.Label lblCurrentLimit;
        private System.Windows.Forms.Label lblSpeedLimit;
        private System.Windows.Forms.TableLayoutPanel layoutThermal;
        private System.Windows.Forms.Label lblInstantaneousPeakCurrentUnit;
        private System.Windows.Forms.Label lblThreeSecondRatingCurrentUnit;
        private System.Windows.Forms.Label lblTenSecondRatingCurrentUnit;
        private System.Windows.Forms.TextBox txtInstantaneousPeakCurrent;
        private System.Windows.Forms.TextBox txtThreeSecondRatingCurrent;
        private System.Windows.Forms.TextBox txtTenSecondRatingCurrent;
        private System.Windows.Forms.Label lblContinuousRatingCurrentUnit;
        private System.Windows.Forms.TextBox txtContinuousRatingCurrent;
        private System.Windows.Forms.Label lblContinuousRatingCurrent;
        private System.Windows.Forms.Label lblTenSecondRatingCurrent;
        private System.Windows.Forms.Label lblThreeSecondRatingCurrent;
        private System.Windows.Forms.Label lblInstantaneousPeakCurrent;
        private System.Windows.Forms.Label lblOverloadDetectionTimeUnit;
        private System.Windows.Forms.TextBox txtOverloadDetectionTime;
        private System.Windows.Forms.Label lblOverloadDetectionTime;
        private bool _cultureLayoutInitialized;

        private System.Windows.Forms.Padding _phaseResistanceMarginDefault;
        private string _lastUiLang;
        /// <summary>
        /// 將解析度單位切換鈕固定為按鈕外觀，並套用目前主題配色。
        /// </summary>
        /// <remarks>
        /// <list type="number">
        /// <item>Tag 含 "theme:border=always" 時顯示邊框。</item>
        /// <item>勾選 / 按下 / 滑過時的背景色依主題設定。</item>
        /// </list>
        /// </remarks>
        private void CaptureAndFixResolutionUnitButtonStyle()
        {
            // The control may be missing after designer changes, so styling is skipped rather than
            // throwing.
            if (chkboxResolutionUnit == null) return;

            var p = ThemeHub.Instance.Palette;

            chkboxResolutionUnit.Appearance = Appearance.Button;
            chkboxResolutionUnit.FlatStyle = FlatStyle.Flat;
            // Visual-style back color must be off, or the BackColor assigned next would not be
            // used for painting.
            chkboxResolutionUnit.UseVisualStyleBackColor = false;
            chkboxResolutionUnit.BackColor = p.CmdBtn_EnabledBack;
            chkboxResolutionUnit.ForeColor = p.All_Fore;

            // A null or non-string Tag counts as having no marker, so the border width stays 0.
            // The marker is matched case-insensitively anywhere in the Tag text.
            bool always = (chkboxResolutionUnit.Tag as string ?? "")
                .IndexOf("theme:border=always", StringComparison.OrdinalIgnoreCase) >= 0;

            chkboxResolutionUnit.FlatAppearance.BorderSize = always ? 1 : 0;
            chkboxResolutionUnit.FlatAppearance.BorderColor = p.All_BtnHoverBorder;
            // The checked and pressed states keep the normal enabled back color, so only hovering
            // changes the background of this toggle.
            chkboxResolutionUnit.FlatAppearance.CheckedBackColor = p.CmdBtn_EnabledBack;
            chkboxResolutionUnit.FlatAppearance.MouseDownBackColor = p.CmdBtn_EnabledBack;
            chkboxResolutionUnit.FlatAppearance.MouseOverBackColor = p.CmdBtn_HoverBack;
        }
        /// <summary>
        /// 依據開發者模式的啟用狀態，調整製造商欄位與下拉選單的可見性。
        /// - 非開發者模式時隱藏製造商欄位
        /// </summary>
        private void ApplyDeveloperModeUiVisibility()
        {
            // The flag is read when this method runs. The constructor calls it right after
            // InitializeComponent, so the manufacturer field follows the mode in force when the
            // view is built.
            bool dev = DeveloperModeContext.IsEnabled;
            if (lblMotorManufacturer != null) lblMotorManufacturer.Visible = dev;
            if (cmbMotorManufacturer != null) cmbMotorManufacturer.Visible = dev;
        }

        /// <summary>
        /// 統一把所有 UI 事件接上「薄而穩定」的入口。
        /// 這裡不放大量業務邏輯，讓 View 保持可讀與可測試。
        /// </summary>
        private void WireUiEvents()
        {
            // (a) 執行/取消
            if (btnStartApply != null)
                btnStartApply.Click += OnApplyButtonClickAsync;

            // Leaves without applying. Streaming is resumed inside CloseModelViewAsync, not here.
            if (btnNoChange != null)
                btnNoChange.Click += OnButtonCloseClickAsync;

            // (b) 連動（容錯：某些控制項可能因設計器變更而存在/不存在）
            // The handlers live in ModelView.Wiring.cs; each pushes the control into _vm through its
            // Set*FromUi call and redraws through ApplyVmToUi, which also refills the series and
            // size combos from the view model's catalog lists.
            if (cmbDriverModel != null)
                cmbDriverModel.SelectedIndexChanged += OnCmbDriverModelSelectionChanged;
            // Both interface combos commit through the same handler. cmbDriverInterface2 stays
            // hidden and is not bound.
            WireIntegratedDriverModelCommandCombo(cmbDriverInterface, OnCmbDriverInterfaceHardwareOrModbusComChanged);
            WireIntegratedDriverModelCommandCombo(cmbDriverInterface3, OnCmbDriverInterfaceHardwareOrModbusComChanged);

            // 製造商/系列/尺寸直接吃目錄
            if (cmbMotorManufacturer != null)
                cmbMotorManufacturer.SelectedIndexChanged += OnCmbMotorManufacturerChanged;
            if (cmbMotor != null)
                cmbMotor.SelectedIndexChanged += OnCmbMotorChanged;
            if (cmbMotorsize != null)
                cmbMotorsize.SelectedIndexChanged += OnCmbMotorsizeChanged;

            // --- Encoder：種別 / 單位 / 解析度 ---
            if (rdoEncoderAbsolute != null)
                rdoEncoderAbsolute.CheckedChanged += OnRdoEncoderAbsoluteCheckedChanged;
            if (rdoEncoderIncremental != null)
                rdoEncoderIncremental.CheckedChanged += OnRdoEncoderIncrementalCheckedChanged;
            if (chkboxResolutionUnit != null)
                chkboxResolutionUnit.CheckedChanged += OnChkboxResolutionUnitCheckedChanged;
            if (txtEncoderResolution != null)
            {
                txtEncoderResolution.TextChanged += OnTxtEncoderResolutionTextChanged;
                // 使用者離開欄位才重算（避免 parse過程覆寫 UI）
                txtEncoderResolution.LostFocus += OnTxtEncoderResolutionLostFocus;
            }

            // ---------------- Bandwidth / Inertia ----------------
            WireGainInputTextChangedHandler(txtCurrentLoopBandwidth, OnGainInputsChanged);
            WireGainInputTextChangedHandler(txtVelocityLoopBandwidth, OnGainInputsChanged);
            WireGainInputTextChangedHandler(txtPositionLoopBandwidth, OnGainInputsChanged);
            WireGainInputTextChangedHandler(txtInertiaRatio, OnGainInputsChanged);

            // ---------------- Gain (Auto checkbox + numbers) ----------------
            WireGainCheckboxCheckedChanged(chkCurrentProportionalGain, OnGainAutoFlagsChanged);
            WireGainCheckboxCheckedChanged(chkCurrentIntegralGain, OnGainAutoFlagsChanged);
            WireGainCheckboxCheckedChanged(chkVelocityProportionalGain, OnGainAutoFlagsChanged);
            WireGainCheckboxCheckedChanged(chkVelocityIntegralGain, OnGainAutoFlagsChanged);
            WireGainCheckboxCheckedChanged(chkPositionProportionalGain, OnGainAutoFlagsChanged);

            WireManualGainLostFocusHandler(txtCurrentProportionalGain, OnManualGainTextsLeave);
            WireManualGainLostFocusHandler(txtCurrentIntegralGain, OnManualGainTextsLeave);
            WireManualGainLostFocusHandler(txtVelocityProportionalGain, OnManualGainTextsLeave);
            WireManualGainLostFocusHandler(txtVelocityIntegralGain, OnManualGainTextsLeave);
            WireManualGainLostFocusHandler(txtPositionProportionalGain, OnManualGainTextsLeave);
        }

        // ============================================================
        // A) 使用者事件 handlers（以 async Task 執行，讓 UI 不卡死）
        // ============================================================

        // Left out of the build: the apply flow is built once, from ModelView.Wiring.cs (it uses
        // ApplyOptions(DoInit, ExportExternal) and the main form's apply suppression); this older
        // copy names ApplyOptions members and an ApplyModelSettingsAction that do not exist.
#if MODELVIEW_OLD_APPLY_FLOW
        private async Task RunApplyFlowAsync()
        {
            // A null result means the user declined the first confirmation, so nothing is exported
            // or applied.
            var opt = AskApplyOptions();
            if (opt == null)
                return;

            // Export and initialize consent are exclusive branches. If export is chosen, the
            // consent flags below are not set even when the user also agreed to initialize, yet
            // that choice is still passed to ExecuteApplyAsync.
            if (opt.ExportExternalFile)
                await ExportAllParametersAsync();
            else if (opt.InitializeModelParameters)
            {
                // These are static members of ApplyModelSettingsAction, so they hold for the whole
                // process. They are set before the apply starts.
                TalteVik.Domain.Logics.ApplyModelSettingsAction.ConfirmInitializeConfirmedInThisApply = true;
                TalteVik.Domain.Logics.ApplyModelSettingsAction.ClearInitializeFirstSessionConsentOverride();
            }

            var ok = await ExecuteApplyAsync(opt.InitializeModelParameters);
            if (ok)
                return;

            // After a failed or skipped apply, all three consent states are cleared, so a later
            // run starts without consent carried over from this one. A successful apply returns
            // above and leaves them as they are.
            TalteVik.Domain.Logics.ApplyModelSettingsAction.ResetInitializeFirstSessionConsent();
            TalteVik.Domain.Logics.ApplyModelSettingsAction.ClearInitializeFirstSessionConsentOverride();
            TalteVik.Domain.Logics.ApplyModelSettingsAction.ResetInitializeConfirmedInThisApply();
        }
#endif

        /// <summary>
        /// 詢問使用者執行參數套用的選項
        /// </summary>
        private ApplyOptions AskApplyOptions()
        {
            // Answering No or dismissing the dialog cancels the whole flow.
            var r1 = MessageBox.Show(this, AppText.Dialog_AskApplyConfirm, AppText.Dialog_Title_Model, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (r1 != DialogResult.Yes)
                return null;

            // The export question is always asked once the apply is confirmed, and its answer is
            // kept for the result.
            var r2 = MessageBox.Show(this, AppText.Dialog_AskExportExternal, AppText.Dialog_Title_Model, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            bool doInit = false;
            // The initialize question appears only when 'apply all parameters' is selected. With
            // the other mode selected, the user sees two dialogs and the result is
            // ApplyOptions(false, export answer).
            if (rdoApplyAllParameters != null && rdoApplyAllParameters.Checked)
            {
                var r3 = MessageBox.Show(this, AppText.Dialog_AskInit, AppText.Dialog_Title_Model, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                doInit = (r3 == DialogResult.Yes);
            }

            // The first argument is the initialize choice and the second is the export choice.
            return new ApplyOptions(doInit, r2 == DialogResult.Yes);
        }

        /// <summary>
        /// 執行儲存參數套用檔流程，處理對話框、背景任務與錯誤回饋。
        /// </summary>
        /// <remarks>使用共用匯出流程：由本頁回報進度，並以 <c>false</c> 避免自動聚焦 Results。</remarks>
        private Task ExportAllParametersAsync()
        {
            return ParameterFileSaveFlow.RunAsync(
                this,
                (_, busy, pct) =>
                {
                    // The first callback argument is ignored. Busy and percent are forwarded with
                    // no connection state.
                    RaiseUi(busy, pct, null);
                },
                (path, progress, ct) =>
                {
                    return _vm.ExportParametersToFileAsync(path, progress, ct);
                },
                _loadCts.Token,
                false);
        }

        private async Task<bool> ExecuteApplyAsync(bool doInit)
        {
            // If the view is closed or cancelled, this returns false without touching the UI. The
            // caller then clears the consent flags.
            if (_loadCts.IsCancellationRequested || IsDisposed)
                return false;

            // The wait cursor goes on and both buttons are disabled before the apply starts, so
            // the user cannot apply twice or close midway.
            Ui(() =>
            {
                UseWaitCursor = true;
                SetApplyUiEnabled(false);
            });

            bool closed = false;

            try
            {
                Interlocked.Exchange(ref _applyRunning, 1);

                // Progress<T> captures the synchronization context current at construction, the UI
                // thread when this starts from a click. Its callback therefore runs on the UI
                // thread and Ui executes inline.
                var progress = new Progress<ApplyModelSettingsProgress>(p =>
                {
                    Ui(() =>
                    {
                        // A failure while updating the main form's power-reset display is
                        // swallowed, so progress still reaches the ApplyUi event.
                        try { TryGetMainForm()?.ApplyPowerResetProgressToUi(p, this); } catch { }

                        // A PowerResetRequest popup always reports 0%. For example, a report with
                        // ProgressPercent 80 and that popup kind raises 0.
                        int? pct = p.PopupKind == ApplyModelPopupKind.PowerResetRequest
                            ? 0
                            : p.ProgressPercent;

                        RaiseUi(p.Busy, pct, p.ConnectionOnline);
                    });
                });

                var (success, errorMsg) =
                    await _vm.RunApplyAsync(doInit, progress, _loadCts.Token);

                // On failure the error text from the view model is shown and false is returned.
                // Because closed stays false, the finally block resumes streaming.
                if (!success)
                {
                    Ui(() =>
                    {
                        MessageBox.Show(
                            this,
                            errorMsg,
                            AppText.Dialog_Title_Model,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    });

                    return false;
                }

                // On success, the main form is asked for a full read once this view has closed,
                // and then the view closes.
                RequestEnsureFullReadWhenModelViewClosed();
                await CloseModelViewAsync();
                closed = true;
                return true;
            }
            finally
            {
                // CloseModelViewAsync already resumes streaming, so resuming here only when the
                // close did not happen avoids doing it twice.
                if (!closed)
                    await _vm.ResumeStreamingAsync();

                Interlocked.Exchange(ref _applyRunning, 0);

                // This re-enables the buttons and clears the busy state on every exit path. Ui
                // skips it once the view is disposed.
                Ui(() =>
                {
                    SetApplyUiEnabled(true);
                    UseWaitCursor = false;
                    RaiseUi(false, 0, null);
                });
            }
        }

        /// <summary>
        /// 設定套用流程相關的 UI 元件可用狀態
        /// </summary>
        private void SetApplyUiEnabled(bool enabled)
        {
            // Each button is null-checked so the view still works if one is missing.
            if (btnStartApply != null) btnStartApply.Enabled = enabled;
            if (btnNoChange != null) btnNoChange.Enabled = enabled;
        }

        /// <summary>
        /// 關閉 ModelView 視窗。
        /// </summary>
        /// <remarks>
        /// 1. 關閉視窗後恢復串流。
        /// </remarks>
        private async Task CloseModelViewAsync()
        {
            // Exchange returns the previous value. A second close request made while one is
            // running returns at once.
            if (Interlocked.Exchange(ref _closingRunning, 1) == 1)
                return;

            try
            {
                Ui(() =>
                {
                    UseWaitCursor = true;
                    SetApplyUiEnabled(false);
                });

                // Mono drops a Close while a modal box (the power-reset confirmation shown as the
                // apply ends) keeps this window disabled, so the close waits for it to go.
                while (!Enabled && !IsDisposed) await Task.Delay(100);
                // Close runs synchronously through Invoke when off the UI thread. With the flag
                // already 1, OnFormClosing lets this close go through instead of rerouting it.
                UiSync(() => Close());
            }
            finally
            {
                // Streaming resumes after Close even if Close throws. The cursor and buttons are
                // restored afterwards, unless Ui finds the view disposed.
                await _vm.ResumeStreamingAsync();
                Ui(() =>
                {
                    UseWaitCursor = false;
                    SetApplyUiEnabled(true);
                });
                // The guard is cleared last, so another close can start only after streaming has
                // resumed.
                Interlocked.Exchange(ref _closingRunning, 0);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // CompareExchange with equal values reads the flag atomically without changing it. A 1
            // means this close came from CloseModelViewAsync.
            if (Interlocked.CompareExchange(ref _closingRunning, 0, 0) == 1)
            {
                base.OnFormClosing(e);
                return;
            }

            // A close requested while an apply is marked as running is refused.
            if (Interlocked.CompareExchange(ref _applyRunning, 0, 0) == 1)
            {
                e.Cancel = true;
                return;
            }

            // Any other close, such as the window button or the dock panel, is cancelled and
            // reissued through CloseModelViewAsync. That call sets the flag and closes again,
            // which then passes the first branch, so streaming still resumes.
            e.Cancel = true;
            base.BeginInvoke(new Action(async () =>
            {
                await CloseModelViewAsync();
            }));

            // The base handler runs with Cancel already set to true.
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // Each cleanup step has its own try, so one failure does not skip the rest.
            // Unsubscribing comes first so that no more snapshot callbacks arrive.
            try { _events.ConnectSnapshotUpdated -= Session_ConnectSnapshotUpdated; } catch { }

            // Cancelling the token stops any running export or apply that uses it. The source is
            // then disposed.
            try { _loadCts.Cancel(); } catch { }
            try { _loadCts.Dispose(); } catch { }

            try
            {
                // The main form's power-reset display is cleared when the view goes away.
                TryGetMainForm()?.ResetPowerResetUi(null, false);
            }
            catch
            {
                // UI 清理不影響正常關閉流程
            }
        }

        /// <summary>
        /// Both flags are read atomically. The value is true while an apply or a close is marked in
        /// progress.
        /// </summary>
        protected internal override bool PreventConnectionRebuild
            => Interlocked.CompareExchange(ref _applyRunning, 0, 0) == 1
               || Interlocked.CompareExchange(ref _closingRunning, 0, 0) == 1;

        /// <summary>
        /// Raised through RaiseUi with the busy state, an optional percent and an optional
        /// connection state. Handlers run on the raising thread.
        /// </summary>
        public event EventHandler<ApplyUiEventArgs> ApplyUi;

        public override void SetHeaderConnectionText(string text)
        {
            if (IsDisposed)
                return;

            // The label is set directly with no thread check, so callers must be on the UI thread.
            lblConn.Text = ConnectionHeaderText.Normalize(text);
        }

        /// <summary>
        /// Owned by this view and passed to the export and apply flows. It is cancelled and then
        /// disposed in OnFormClosed.
        /// </summary>
        private readonly CancellationTokenSource _loadCts = new CancellationTokenSource();
        private IReadOnlyList<string> _lastMotorSeriesItems = Array.Empty<string>();
        private IReadOnlyList<string> _lastMotorSizeItems = Array.Empty<string>();
        private string _staticItemsLangKey = "";
        // ============================================================
        // 2) 建構：初始化 VM / 套用主題 / 再接事件
        // ============================================================

        /// <summary>
        /// 建構 ModelView。
        /// 重點：在 InitializeComponent() 與初始設定完成後才訂閱事件，
        /// 避免設計階段或初始化中觸發導致「控制項重寫回去」。
        /// </summary>
        public ModelView(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            IConnectionEventSource events,
            IConnectionStreamingWorker worker,
            ConnectDriverSessionSnapshot initialSession)
        {
            // Controls are created before the arguments are checked. A null argument therefore
            // throws after InitializeComponent has run.
            InitializeComponent();

            // Motor Settings 三個下拉強制 DropDownList：只能從清單選取
            ApplyStrictComboStyles();
            ApplyDeveloperModeUiVisibility();

            if (info == null) throw new ArgumentNullException(nameof(info));
            if (commands == null) throw new ArgumentNullException(nameof(commands));
            _events = events ?? throw new ArgumentNullException(nameof(events));
            if (worker == null) throw new ArgumentNullException(nameof(worker));
            // initialSession is passed to the view model without a null check here.
            _vm = new ModelViewModel(info, commands, worker, initialSession);

            // 預設：套用全部參數
            if (rdoApplyAllParameters != null)
                rdoApplyAllParameters.Checked = true;

            ApplyCatalogReadOnlyUiState();
            WireUiEvents();
            WireComboDropDownAutoWidth();
            ApplyTabTheme();

            // Subscribing last means a snapshot update cannot reach the view before the view model
            // and handlers exist.
            _events.ConnectSnapshotUpdated += Session_ConnectSnapshotUpdated;
            // Activation and switching to floating both schedule the defocus. The schedule flag
            // turns repeated triggers into one queued call.
            Activated += (_, __) => ScheduleDefocusToSink();
            DockStateChanged += (_, __) =>
            {
                if (DockState == DockState.Float)
                    ScheduleDefocusToSink();
            };
        }
        /// <summary>
        /// 將馬達製造商 / 系列 / 尺寸下拉設為 DropDownList 嚴格模式。
        /// </summary>
        private void ApplyStrictComboStyles()
        {
            // cmbMotor holds the motor series, between manufacturer and size.
            SetStrictDropDownList(cmbMotorManufacturer);
            SetStrictDropDownList(cmbMotor);
            SetStrictDropDownList(cmbMotorsize);
        }

        private static void SetStrictDropDownList(ComboBox combo)
        {
            if (combo == null) return;

            // DropDownList forbids typed text, so only catalog entries can be chosen. Autocomplete
            // is turned off to match.
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.AutoCompleteMode = AutoCompleteMode.None;
            combo.AutoCompleteSource = AutoCompleteSource.None;
        }
        /// <summary>
        /// 處理連線快照更新事件：只保留最新快照並排入 UI 工作。
        /// </summary>

        private void Session_ConnectSnapshotUpdated(object sender, ConnectDriverSessionSnapshot snap)
        {
            // An update that arrives while the view is hidden or disposed is dropped, not saved
            // for later.
            if (snap == null || IsDisposed || Disposing || !Visible)
                return;

            // While an apply is marked as running, updates are ignored, so the controls are not
            // redrawn in the middle of it.
            if (Interlocked.CompareExchange(ref _applyRunning, 0, 0) == 1)
                return;

            // Each event overwrites the slot and queues a work item. If S1, S2 and S3 arrive
            // before the UI runs, the first item takes S3 and clears the slot. The later items
            // find null and return.
            _pendingSnap = snap; // overwrite：只保留最新

            RequestUiWork(() =>
            {
                var snapLocal = Interlocked.Exchange(ref _pendingSnap, null);

                if (snapLocal == null || IsDisposed || Disposing || !Visible)
                    return;

                _vm.ReloadFromSnapshot(snapLocal);
                ApplyVmToUi();
            });
        }
        /// <summary>
        /// Unlike the event path, this public entry reloads the given snapshot with no coalescing,
        /// visibility check or apply check.
        /// </summary>
        public void ReloadFromSnapshot(ConnectDriverSessionSnapshot snapshot)
        {
            if (snapshot == null || IsDisposed || Disposing)
                return;

            RequestUiWork(() =>
            {
                if (IsDisposed || Disposing)
                    return;

                _vm.ReloadFromSnapshot(snapshot);
                ApplyVmToUi();
            });
        }
        /// <summary>
        /// 排程將焦點轉移到焦點接收物件（btnFocusSink）。
        /// </summary>
        /// <remarks>
        /// <list type="number">
        /// <item>防止重複排程。</item>
        /// <item>確認視窗狀態與控件可用性。</item>
        /// <item>設定焦點並處理例外以確保穩定。</item>
        /// </list>
        /// </remarks>
        private void ScheduleDefocusToSink()
        {
            // BeginInvoke needs a window handle, so scheduling is skipped until one exists.
            if (IsDisposed || Disposing || !IsHandleCreated)
                return;

            // Exchange sets the flag and returns its old value. If a focus change is already
            // queued, this one is dropped.
            if (Interlocked.Exchange(ref _defocusScheduled, 1) == 1)
                return;

            try
            {
                BeginInvoke(new Action(() =>
                {
                    // The flag is cleared before the checks below, so a later activation can
                    // schedule again even if this run returns early.
                    Interlocked.Exchange(ref _defocusScheduled, 0);

                    if (IsDisposed || Disposing || !Visible)
                        return;

                    if (btnFocusSink == null || btnFocusSink.IsDisposed)
                        return;

                    try
                    {
                        ActiveControl = btnFocusSink;
                        btnFocusSink.Focus();
                    }
                    catch
                    {
                        // focus 失敗不影響功能
                    }
                }));
            }
            catch
            {
                // 若 BeginInvoke 失敗，恢復 defocus 排程旗標
                Interlocked.Exchange(ref _defocusScheduled, 0);
            }
        }
        /// <summary>
        /// Off the UI thread the action is queued with BeginInvoke and this returns at once. If
        /// queuing fails, the action is silently dropped. On the UI thread it runs inline.
        /// </summary>
        private void Ui(Action action)
        {
            if (IsDisposed || Disposing)
                return;

            if (InvokeRequired)
            {
                try { BeginInvoke(action); } catch { }
                return;
            }

            action();
        }
        /// <summary>
        /// The blocking counterpart of Ui: Invoke waits for the action on the UI thread, and any
        /// exception from the cross-thread call is swallowed.
        /// </summary>
        private void UiSync(Action action)
        {
            if (IsDisposed || Disposing)
                return;

            if (InvokeRequired)
            {
                try { Invoke(action); } catch { }
                return;
            }

            action();
        }
        /// <summary>
        /// The base theme is applied first, so the resolution toggle style and the tab colors set
        /// here are the last ones applied.
        /// </summary>
        public override void ApplyThemeCore(UiThemePalette p)
        {
            base.ApplyThemeCore(p);
            CaptureAndFixResolutionUnitButtonStyle();
            ApplyTabTheme();
        }
        private void RaiseUi(bool busy, int? progress = null, bool? connectionOnline = null)
        {
            // The event arguments are built from the same three values, with null meaning 'not
            // reported'.
            ApplyUi?.Invoke(this, new ApplyUiEventArgs(busy, progress, connectionOnline));
        }
        private void ApplyTabTheme()
        {
            if (tabParameterGroups == null)
                return;

            // The base class's Theme palette is used here, while the resolution toggle reads
            // ThemeHub.Instance.Palette.
            var p = Theme.Palette;

            tabParameterGroups.BackColor = p.ChildWorkspace;
            tabParameterGroups.ForeColor = p.All_Fore;

            foreach (System.Windows.Forms.TabPage tp in tabParameterGroups.TabPages)
            {
                tp.BackColor = p.ChildWorkspace;
                tp.ForeColor = p.All_Fore;
            }

            // The tab control is repainted so the headers take the new colors.
            tabParameterGroups.Invalidate();
        }
        private void RequestEnsureFullReadWhenModelViewClosed()
        {
            // If no main form is found, nothing is requested.
            TryGetMainForm()?.RequestEnsureFullReadWhenModelViewClosed();
        }

        /// <summary>
        /// If called from the finalizer (disposing false), only the base runs and managed
        /// components are left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }

            // Called off the UI thread with a live handle, disposal is queued to the UI thread and
            // this call returns before it happens.
            if (!IsInDesignMode
                && IsHandleCreated
                && InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            components?.Dispose();
                            base.Dispose(true);
                        }
                        catch
                        {
                            // Dispose 階段若有跨執行緒控制項釋放問題，吞掉例外避免造成殘留。
                        }
                    }));
                }
                catch
                {
                    // 視窗句柄已不可用時略過，避免重複處理。
                }

                // Returning here keeps the components from also being disposed on the calling
                // thread.
                return;
            }

            // On the UI thread, or when no handle exists, the components and the base are disposed
            // directly.
            if (components != null)
                components.Dispose();

            base.Dispose(true);
        }
    }
}
