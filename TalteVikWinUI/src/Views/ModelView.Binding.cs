/*
 * Keeps the servo model screen in step with its view model and the current UI language.
 * ApplyUiTextCore handles a language change: it relabels the controls, has the view model refresh
 * its localized strings, pushes every value through ApplyVmToUi, and then refills the
 * control-method list. ApplyVmToUi is the central push. It rebinds the static item lists only when
 * the culture name changes, then selects combos by display name in the order manufacturer, series,
 * size, and fills text boxes without touching one the user is editing. The shared flag
 * _isApplyingVmToControls is held true during each push, and OnLayout applies small layout tweaks
 * only when the two-letter language changes.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TalteVik.WinUI.Views
{
    partial class ModelView
    {
        /// <summary>
        /// The title is set before the early return, so it is updated even while disposing or in
        /// the designer, where the rest of the work is skipped.
        /// </summary>
        protected override void ApplyUiTextCore()
        {
            // ModelView 自体のタイトル
            this.Text = UiText.ModelView_Title;

            if (IsDisposed || Disposing || IsInDesignMode)
                return;

            // The order matters: static labels first, then the view model's localized strings,
            // then ApplyVmToUi. That last step overwrites lblDriverType and lblMotorType with
            // their dynamic names, so the plain labels set here do not survive.
            ApplyUiTextToControls();
            _vm.RefreshLocalizedDisplayStrings();
            ApplyVmToUi();
            FixDriverInterfaceComboLocalizedItems();
        }

        /// <summary>
        /// Each control is null-checked on its own, so a control that does not exist is skipped and
        /// the remaining labels are still applied.
        /// </summary>
        private void ApplyUiTextToControls()
        {
            // 適用ボタン・適用モード
            if (btnStartApply != null) btnStartApply.Text = UiText.ModelView_Btn_StartApply;
            if (btnNoChange != null) btnNoChange.Text = UiText.ModelView_Btn_NoChange;
            if (lblNoChangeHint != null) lblNoChangeHint.Text = UiText.ModelView_Hint_NoChange;
            if (lblApplyParameterMode != null) lblApplyParameterMode.Text = UiText.ModelView_Label_ApplyParameterMode;
            if (rdoApplyAllParameters != null) rdoApplyAllParameters.Text = UiText.ModelView_Rdo_ApplyAllParameters;
            if (rdoApplyAboveAndBasic != null) rdoApplyAboveAndBasic.Text = UiText.ModelView_Rdo_ApplyAboveAndBasic;

            // グループ・項目ラベル
            if (grpDriverSettings != null) grpDriverSettings.Text = UiText.ModelView_Grp_DriverSettings;
            if (lblDriverModel != null) lblDriverModel.Text = UiText.ModelView_Label_DriverModel;
            if (lblDriverSpec != null) lblDriverSpec.Text = UiText.ModelView_Label_DriverSpec;
            if (lblDriverTypeTitle != null) lblDriverTypeTitle.Text = UiText.ModelView_Label_Model;
            // This placeholder is replaced by _vm.DriverTypeLabelText when ApplyVmToUi runs right
            // after this method.
            if (lblDriverType != null) lblDriverType.Text = UiText.ModelView_Label_Model;

            if (grpMotorSettings != null) grpMotorSettings.Text = UiText.ModelView_Grp_MotorSettings;
            if (lblMotorModel != null) lblMotorModel.Text = UiText.ModelView_Label_Motor;
            if (lblEncoderResolution != null) lblEncoderResolution.Text = UiText.ModelView_Label_Resolution;
            if (lblEncoderType != null) lblEncoderType.Text = UiText.ModelView_Label_Type;
            if (lblMotorManufacturer != null) lblMotorManufacturer.Text = UiText.ModelView_Label_Manufacturer;
            if (lblMotorTypeTitle != null) lblMotorTypeTitle.Text = UiText.ModelView_Label_Model;
            // The same applies here: ApplyVmToUi replaces this with _vm.MotorTypeLabelText.
            if (lblMotorType != null) lblMotorType.Text = UiText.ModelView_Label_Model;

            // エンコーダー種別ラジオボタン
            if (rdoEncoderAbsolute != null) rdoEncoderAbsolute.Text = UiText.ModelView_Rdo_EncoderAbsolute;
            if (rdoEncoderIncremental != null) rdoEncoderIncremental.Text = UiText.ModelView_Rdo_EncoderIncremental;

            // タブ
            if (tabMotorSpec != null) tabMotorSpec.Text = UiText.ModelView_Tab_MotorSpec;
            if (tabGain != null) tabGain.Text = UiText.ModelView_Tab_Gain;
            if (tabLimits != null) tabLimits.Text = UiText.ModelView_Tab_Limits;
            if (tabThermal != null) tabThermal.Text = UiText.ModelView_Tab_Thermal;

            // モータースペックタブ以下のラベル
            if (lblPhaseResistance != null) lblPhaseResistance.Text = UiText.ModelView_MotorSpec_PhaseResistance;
            if (lblFluxLinkage != null) lblFluxLinkage.Text = UiText.ModelView_MotorSpec_FluxLinkage;
            if (lblRatedCurrent != null) lblRatedCurrent.Text = UiText.ModelView_MotorSpec_RatedCurrent;
            if (lblTorqueConstant != null) lblTorqueConstant.Text = UiText.ModelView_MotorSpec_TorqueConstant;
            if (lblRotorInertia != null) lblRotorInertia.Text = UiText.ModelView_MotorSpec_RotorInertia;
            if (lblDAxisInductance != null) lblDAxisInductance.Text = UiText.ModelView_MotorSpec_DAxisInductance;
            if (lblQAxisInductance != null) lblQAxisInductance.Text = UiText.ModelView_MotorSpec_QAxisInductance;
            if (lblPoleCount != null) lblPoleCount.Text = UiText.ModelView_MotorSpec_PoleCount;
            if (lblMaxCurrent != null) lblMaxCurrent.Text = UiText.ModelView_MotorSpec_MaxCurrent;

            // ゲインタブのラベル
            if (lblCurrentLoopBandwidth != null) lblCurrentLoopBandwidth.Text = UiText.ModelView_Gain_CurrentLoopBandwidth;
            if (lblVelocityLoopBandwidth != null) lblVelocityLoopBandwidth.Text = UiText.ModelView_Gain_VelocityLoopBandwidth;
            if (lblPositionLoopBandwidth != null) lblPositionLoopBandwidth.Text = UiText.ModelView_Gain_PositionLoopBandwidth;
            if (chkCurrentProportionalGain != null) chkCurrentProportionalGain.Text = UiText.ModelView_Gain_CurrentP;
            if (chkCurrentIntegralGain != null) chkCurrentIntegralGain.Text = UiText.ModelView_Gain_CurrentI;
            if (chkVelocityProportionalGain != null) chkVelocityProportionalGain.Text = UiText.ModelView_Gain_VelocityP;
            if (chkVelocityIntegralGain != null) chkVelocityIntegralGain.Text = UiText.ModelView_Gain_VelocityI;
            if (chkPositionProportionalGain != null) chkPositionProportionalGain.Text = UiText.ModelView_Gain_PositionP;
            if (lblInertiaRatio != null) lblInertiaRatio.Text = UiText.ModelView_Gain_InertiaRatio;
            if (lblInertiaRatioUnit != null) lblInertiaRatioUnit.Text = UiText.ModelView_Gain_InertiaRatioUnit;

            // リミットタブのラベル
            if (lblMaximumOperatingSpeed != null) lblMaximumOperatingSpeed.Text = UiText.ModelView_Limits_MaxOperatingSpeed;
            if (lblCriticalSpeed != null) lblCriticalSpeed.Text = UiText.ModelView_Limits_CriticalSpeed;
            if (lblCurrentLimit != null) lblCurrentLimit.Text = UiText.ModelView_Limits_CurrentLimit;
            if (lblSpeedLimit != null) lblSpeedLimit.Text = UiText.ModelView_Limits_SpeedLimit;

            // サーマルタブのラベル
            if (lblContinuousRatingCurrent != null) lblContinuousRatingCurrent.Text = UiText.ModelView_Thermal_ContinuousRating;
            if (lblTenSecondRatingCurrent != null) lblTenSecondRatingCurrent.Text = UiText.ModelView_Thermal_TenSecondRating;
            if (lblThreeSecondRatingCurrent != null) lblThreeSecondRatingCurrent.Text = UiText.ModelView_Thermal_ThreeSecondRating;
            // instantaneousPeakは lblInstantaneousPeakCurrent で操作
            if (lblInstantaneousPeakCurrent != null) lblInstantaneousPeakCurrent.Text = UiText.ModelView_Thermal_InstantaneousPeak;
            if (lblOverloadDetectionTime != null) lblOverloadDetectionTime.Text = UiText.ModelView_Thermal_OverloadTripTimePrefix;
            if (lblOverloadDetectionTimeUnit != null) lblOverloadDetectionTimeUnit.Text = UiText.ModelView_Thermal_OverloadTripTimeUnitSuffix;
        }

        /// <summary>
        /// Runs after ApplyVmToUi on every text refresh, so the control-method entries show in the
        /// new language while the already chosen index stays the same.
        /// </summary>
        private void FixDriverInterfaceComboLocalizedItems()
        {
            if (IsDisposed || Disposing) return;

            // The flag is cleared in finally, so an exception during the replacement cannot leave
            // it stuck at true. Note that it is set to false, not restored to its previous value.
            _isApplyingVmToControls = true;
            try
            {
                // index を維持したまま中身を差し替える
                ReplaceComboItemsPreserveIndex(
                    cmbDriverInterface3,
                    OperationModeCodec.ControlMethodItems);
            }
            finally
            {
                _isApplyingVmToControls = false;
            }
        }

        /// <summary>
        /// Layout events fire often, so the language check below keeps the culture tweak to once
        /// per language change.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // 言語が変わったときだけ処理
            string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // The comparison uses the two-letter code. "en-US" and "en-GB" both give "en" and do
            // not retrigger, while switching to "ja-JP" gives "ja" and does.
            if (_lastUiLang == lang) return;
            _lastUiLang = lang;

            ApplyCultureSensitiveLayout(lang == "ja");
        }

        /// <summary>
        /// The designer margin is captured on the first call, so switching from Japanese back to
        /// another language restores the original spacing instead of keeping the widened one.
        /// </summary>
        private void ApplyCultureSensitiveLayout(bool isJapanese)
        {
            // デザイン時の値を初回のみ保存
            if (!_cultureLayoutInitialized)
            {
                _phaseResistanceMarginDefault = this.lblPhaseResistance.Margin;
                _cultureLayoutInitialized = true;
            }

            lblEncoderResolution.TextAlign = isJapanese ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleRight;

            // In Japanese only the right margin is forced to 20 and the other three sides keep
            // their designer values. Any other language gets the saved margin back unchanged.
            this.lblPhaseResistance.Margin = isJapanese
                ? new Padding(_phaseResistanceMarginDefault.Left, _phaseResistanceMarginDefault.Top, 20, _phaseResistanceMarginDefault.Bottom)
                : _phaseResistanceMarginDefault;
        }

        /// <summary>
        /// Only the interface and control-method combos widen their drop-down. Each call adds
        /// another handler, so this is meant to be wired once.
        /// </summary>
        private void WireComboDropDownAutoWidth()
        {
            cmbDriverInterface.DropDown += Combo_DropDownAutoWidth;
            cmbDriverInterface3.DropDown += Combo_DropDownAutoWidth;
        }

        /// <summary>
        /// The width is recomputed each time the list opens, so it follows the current, possibly
        /// re-localized, items.
        /// </summary>
        private void Combo_DropDownAutoWidth(object sender, EventArgs e)
        {
            if (sender is not ComboBox cb) return;
            cb.DropDownWidth = CalcDropDownWidth(cb);
        }

        /// <summary>
        /// The result is never narrower than the combo itself. Example: with a combo 120 wide, a
        /// longest item measuring 150 and a scroll bar width of 17, the result is 150 + 17 + 8 =
        /// 175. The scroll bar width is added whether or not a scroll bar appears.
        /// </summary>
        private static int CalcDropDownWidth(ComboBox cb)
        {
            int desired = cb.Width;

            // The Graphics object is disposed at the end of the method. Measuring uses the combo's
            // own font, so the widths match what the list draws.
            using var g = cb.CreateGraphics();
            foreach (object item in cb.Items)
            {
                string text = cb.GetItemText(item);
                // Items that render as null or empty text add nothing to the width.
                if (string.IsNullOrEmpty(text)) continue;

                int w = TextRenderer.MeasureText(g, text, cb.Font).Width;
                if (w > desired) desired = w;
            }

            // スクロールバー分 + 左右余白
            desired += SystemInformation.VerticalScrollBarWidth + 8;
            return desired;
        }

        /// <summary>
        /// The key is the full culture name, taken from AppText.Culture with the current UI culture
        /// as fallback. "en-US" to "en-GB" therefore rebinds the lists, even though OnLayout treats
        /// both as "en".
        /// </summary>
        private void EnsureStaticItemsBoundOnce()
        {
            string key = (AppText.Culture ?? CultureInfo.CurrentUICulture).Name;
            if (string.Equals(_staticItemsLangKey, key, StringComparison.Ordinal))
                return;

            // The key is stored before binding, so the lists are not rebuilt again until the
            // culture name changes, even if binding below fails.
            _staticItemsLangKey = key;

            // The previous flag value is restored afterwards instead of forced to false, so a
            // caller that already raised the flag keeps it raised.
            bool prev = _isApplyingVmToControls;
            _isApplyingVmToControls = true;
            try
            {
                BindDriverModelItems();
                BindInterfaceProfileItems();
                BindInterface23Items();
                // Manufacturers are merged with keepExisting true. The series and size lists are
                // not rebound here; they are refreshed in ApplyVmToUi from the view model's
                // current lists.
                BindMotorManufacturerItems(keepExisting: true);
            }
            finally
            {
                _isApplyingVmToControls = prev;
            }
        }

        /// <summary>
        /// Item lists must be in place before any selection, because the combos are selected by
        /// matching display text against their items.
        /// </summary>
        private void ApplyVmToUi()
        {
            if (IsDisposed) return;

            // 言語が変わった場合のみ（静的）アイテムを繋ぎ直す
            EnsureStaticItemsBoundOnce();

            // The flag is raised only after static binding, which manages the flag on its own, and
            // it stays up until layout has resumed.
            _isApplyingVmToControls = true;

            // Layout / Draw 停止
            this.SuspendLayout();
            // Redraw is suspended on each combo, and EndUpdate in finally reverses the same set in
            // reverse order, so painting resumes even if a step throws.
            cmbDriverModel?.BeginUpdate();
            cmbDriverInterface?.BeginUpdate();
            cmbDriverInterface3?.BeginUpdate();
            cmbMotorManufacturer?.BeginUpdate();
            cmbMotor?.BeginUpdate();
            cmbMotorsize?.BeginUpdate();

            try
            {
                // Items は作らず Combo の表示だけ
                SetComboDisplayText(cmbDriverModel, _vm.DriverModelDisplayName);

                // ラベルは名称が動的になっているため、lblDriverType へ反映
                if (lblDriverType != null) lblDriverType.Text = _vm.DriverTypeLabelText;

                SetComboDisplayText(cmbDriverInterface, _vm.DriverInterfaceDisplayName);

                // オペレーションモードから制御方式を選択
                OperationModeSetting oms = OperationModeCodec.Decode(_vm.OperationMode100);

                // An empty list is skipped, because the clamp's upper bound would become -1.
                if (cmbDriverInterface3 is not null && cmbDriverInterface3.Items.Count > 0)
                {
                    // An out-of-range decoded method is pulled into the list range. Example: with
                    // 3 items, a ControlMethod of 5 selects index 2 and a negative value selects
                    // 0.
                    int sel = Math.Clamp(
                        (int)oms.ControlMethod,
                        0,
                        cmbDriverInterface3.Items.Count - 1);

                    cmbDriverInterface3.SelectedIndex = sel;
                }

                // モーター選択
                SetComboDisplayText(cmbMotorManufacturer, _vm.MotorManufacturerSelected);
                // The cascade order matters. The series list must follow the chosen manufacturer
                // before a series can be matched, and the same holds for size after series.
                // keepExisting false allows stale entries to be dropped.
                BindMotorSeriesItemsIfChanged(keepExisting: false);
                SetComboDisplayText(cmbMotor, _vm.MotorSeriesSelected);
                BindMotorSizeItemsIfChanged(keepExisting: false);
                SetComboDisplayText(cmbMotorsize, _vm.MotorSizeSelected);

                // ラベルは名称が動的になっているため、lblMotorType へ反映
                if (lblMotorType != null) lblMotorType.Text = _vm.MotorTypeLabelText;

                // エンコーダー切り替え
                if (rdoEncoderAbsolute != null)
                    rdoEncoderAbsolute.Checked = (_vm.SensorType == SensorType.Absolute);

                // Every sensor type other than Absolute shows as incremental, so exactly one of
                // the two radios ends up checked.
                if (rdoEncoderIncremental != null)
                    rdoEncoderIncremental.Checked = (_vm.SensorType != SensorType.Absolute);

                if (chkboxResolutionUnit != null)
                {
                    chkboxResolutionUnit.Checked = _vm.ResolutionUnitIsBit;

                    chkboxResolutionUnit.Text = _vm.ResolutionUnitButtonText;
                }

                // Values the user is typing are left untouched. A focused box keeps its text until
                // a later push happens while it is not focused.
                SetTextIfNotFocused(txtEncoderResolution, _vm.EncoderResolutionText);


                // Catalog values are written directly, without the focus check, because these
                // boxes are kept read-only and have no user edit to protect.
                ApplyCatalogTheoreticalToControls();

                SetTextIfNotFocused(txtCurrentLoopBandwidth, _vm.CurrentLoopBandwidthText);
                SetTextIfNotFocused(txtVelocityLoopBandwidth, _vm.VelocityLoopBandwidthText);
                SetTextIfNotFocused(txtPositionLoopBandwidth, _vm.PositionLoopBandwidthText);
                SetTextIfNotFocused(txtInertiaRatio, _vm.InertiaRatioText);


                if (chkCurrentProportionalGain != null) chkCurrentProportionalGain.Checked = _vm.AutoCurrentKp;
                if (chkCurrentIntegralGain != null) chkCurrentIntegralGain.Checked = _vm.AutoCurrentKi;
                if (chkVelocityProportionalGain != null) chkVelocityProportionalGain.Checked = _vm.AutoVelocityKp;
                if (chkVelocityIntegralGain != null) chkVelocityIntegralGain.Checked = _vm.AutoVelocityKi;
                if (chkPositionProportionalGain != null) chkPositionProportionalGain.Checked = _vm.AutoPositionKp;


                // Gain text is written before the read-only state is set, and both follow the auto
                // flags that were just applied to the check boxes.
                ApplyGainTextValues();


                ApplyGainEditableState();

                // This runs last, after the interface display name has been applied, so the
                // visibility of the control-method combo matches the selected interface.
                ApplyDriverInterfaceVisibility();
            }
            finally
            {
                cmbMotorsize?.EndUpdate();
                cmbMotor?.EndUpdate();
                cmbMotorManufacturer?.EndUpdate();
                cmbDriverInterface3?.EndUpdate();
                cmbDriverInterface?.EndUpdate();
                cmbDriverModel?.EndUpdate();

                // Layout is performed while the flag is still up, so layout-time changes are also
                // covered by it.
                this.ResumeLayout(performLayout: true);

                _isApplyingVmToControls = false;
            }

            // Runs after the flag is cleared and layout has resumed, outside the try block.
            CaptureAndFixResolutionUnitButtonStyle();
        }

        /// <summary>
        /// A lighter refresh for motor-derived values. It leaves the combos, radios and layout
        /// suspension alone and rewrites only the type label, catalog values, gain text and gain
        /// read-only state.
        /// </summary>
        private void ApplyMotorDerivedToControlsOnly()
        {
            if (IsDisposed) return;

            _isApplyingVmToControls = true;
            try
            {
                if (lblMotorType != null) lblMotorType.Text = _vm.MotorTypeLabelText;

                ApplyCatalogTheoreticalToControls();
                ApplyGainTextValues();
                ApplyGainEditableState();

            }
            finally
            {
                _isApplyingVmToControls = false;
            }
        }

        /// <summary>
        /// Every box and unit label is overwritten unconditionally. This is only safe because the
        /// boxes are read-only, so a user cannot be typing in them.
        /// </summary>
        private void ApplyCatalogTheoreticalToControls()
        {
            if (txtPoleCount != null) txtPoleCount.Text = _vm.PoleCountText;
            if (lblPoleCountUnit != null) lblPoleCountUnit.Text = _vm.PoleCountUnitText;

            if (txtPhaseResistance != null) txtPhaseResistance.Text = _vm.PhaseResistanceDisplay;
            if (txtDAxisInductance != null) txtDAxisInductance.Text = _vm.InductanceDDisplay;
            if (txtQAxisInductance != null) txtQAxisInductance.Text = _vm.InductanceQDisplay;
            if (txtFluxLinkage != null) txtFluxLinkage.Text = _vm.FluxLinkageDisplay;
            if (txtRatedCurrent != null) txtRatedCurrent.Text = _vm.RatedCurrentDisplay;
            if (txtMaxCurrent != null) txtMaxCurrent.Text = _vm.MaxCurrentDisplay;
            if (txtTorqueConstant != null) txtTorqueConstant.Text = _vm.TorqueConstantDisplay;
            if (txtRotorInertia != null) txtRotorInertia.Text = _vm.RotorInertiaDisplay;

            if (txtMaximumOperatingSpeed != null)
                txtMaximumOperatingSpeed.Text = _vm.MaximumOperatingSpeedText;

            if (lblMaximumOperatingSpeedUnit != null)
                lblMaximumOperatingSpeedUnit.Text = _vm.MaximumOperatingSpeedUnitText;

            if (txtCriticalSpeed != null)
                txtCriticalSpeed.Text = _vm.CriticalSpeedText;

            if (lblCriticalSpeedUnit != null)
                lblCriticalSpeedUnit.Text = _vm.CriticalSpeedUnitText;

            if (txtCurrentLimit != null)
                txtCurrentLimit.Text = _vm.CurrentLimitText;

            if (txtSpeedLimit != null)
                txtSpeedLimit.Text = _vm.SpeedLimitText;

            if (txtContinuousRatingCurrent != null) txtContinuousRatingCurrent.Text = _vm.ContinuousRatingCurrentText;
            if (txtTenSecondRatingCurrent != null) txtTenSecondRatingCurrent.Text = _vm.TenSecondRatingCurrentText;
            if (txtThreeSecondRatingCurrent != null) txtThreeSecondRatingCurrent.Text = _vm.ThreeSecondRatingCurrentText;
            if (txtInstantaneousPeakCurrent != null) txtInstantaneousPeakCurrent.Text = _vm.InstantaneousPeakCurrentText;


            if (txtOverloadDetectionTime != null) txtOverloadDetectionTime.Text = _vm.OverloadDetectionTimeText;

        }

        /// <summary>
        /// A gain box the user has focused keeps its text. The others show the view model's current
        /// value.
        /// </summary>
        private void ApplyGainTextValues()
        {
            SetTextIfNotFocused(txtCurrentProportionalGain, _vm.CurrentProportionalGainText);
            SetTextIfNotFocused(txtCurrentIntegralGain, _vm.CurrentIntegralGainText);
            SetTextIfNotFocused(txtVelocityProportionalGain, _vm.VelocityProportionalGainText);
            SetTextIfNotFocused(txtVelocityIntegralGain, _vm.VelocityIntegralGainText);
            SetTextIfNotFocused(txtPositionProportionalGain, _vm.PositionProportionalGainText);
        }

        /// <summary>
        /// A gain that is computed automatically gets a read-only box, and a manual gain gets an
        /// editable one.
        /// </summary>
        private void ApplyGainEditableState()
        {
            ApplyGainTextBoxState(txtCurrentProportionalGain, _vm.AutoCurrentKp);
            ApplyGainTextBoxState(txtCurrentIntegralGain, _vm.AutoCurrentKi);
            ApplyGainTextBoxState(txtVelocityProportionalGain, _vm.AutoVelocityKp);
            ApplyGainTextBoxState(txtVelocityIntegralGain, _vm.AutoVelocityKi);
            ApplyGainTextBoxState(txtPositionProportionalGain, _vm.AutoPositionKp);
        }

        /// <summary>
        /// ReadOnly is used instead of Enabled, so a focused box keeps its caret and its text stays
        /// selectable while locked.
        /// </summary>
        private static void ApplyGainTextBoxState(TextBox tb, bool readOnly)
        {
            if (tb is null) return;

            // Focus（カーソル）を維持したいので Enabled は触らない
            tb!.ReadOnly = readOnly;
        }

        /// <summary>
        /// Enabled is forced on so the text stays selectable and copyable, ReadOnly blocks edits,
        /// and TabStop keeps these display-only boxes out of the tab order.
        /// </summary>
        private void ApplyCatalogReadOnlyUiState()
        {
            // 「カタログ値表示」テキストボックスは常に読み取り専用（フォーカスは維持）
            var catalogBoxes = new[]
            {
                txtPhaseResistance,
                txtDAxisInductance,
                txtQAxisInductance,
                txtFluxLinkage,
                txtRatedCurrent,
                txtMaxCurrent,
                txtTorqueConstant,
                txtRotorInertia,
                txtMaximumOperatingSpeed,
                txtCriticalSpeed,
                txtCurrentLimit,
                txtSpeedLimit,
                txtContinuousRatingCurrent,
                txtTenSecondRatingCurrent,
                txtThreeSecondRatingCurrent,
                txtInstantaneousPeakCurrent,
                txtOverloadDetectionTime,
                txtPoleCount,
            };

            foreach (var tb in catalogBoxes)
            {
                if (tb == null) continue;
                tb!.Enabled = true;        // カーソルが消えない
                tb!.ReadOnly = true;       // 編集不可
                tb!.TabStop = false;       // Tab で入らない
            }
        }

        /// <summary>
        /// The control-method combo is shown only for a known interface profile that does not lock
        /// command and method. A null or unknown display name hides it.
        /// </summary>
        private void ApplyDriverInterfaceVisibility()
        {
            bool show23 =
                DriverInterfaceProfileCatalog.TryGetProfileByDisplayName(
                    _vm.DriverInterfaceDisplayName ?? "",
                    out var p) && !p.LockCommandAndMethod;

            // cmbDriverInterface2 は常に隠す
            if (cmbDriverInterface2 != null)
            {
                // cmbDriverInterface2 is hidden on every call, and removing its tab stop keeps
                // keyboard focus from landing on a hidden control.
                cmbDriverInterface2.Visible = false;
                cmbDriverInterface2.TabStop = false;   // フォーカスにも来させない
            }

            // cmbDriverInterface3 だけを条件で切り替える
            if (cmbDriverInterface3 != null)
            {
                // Visibility and tab stop move together, so a hidden combo is never reached by
                // Tab.
                cmbDriverInterface3.Visible = show23;
                cmbDriverInterface3.TabStop = show23;
            }
        }

        #region BindItems 群

        // 各 controls ごとの Items を Catalog / VM から取得して充填する
        private void BindDriverModelItems()
        {
            if (cmbDriverModel is null) return;

            // The item set depends on DeveloperModeContext.IsEnabled at bind time, and the list is
            // rebuilt only when the culture key changes.
            var items = DriverModelCatalog.GetDisplayItems(
            DeveloperModeContext.IsEnabled);

            cmbDriverModel.BeginUpdate();
            try
            {
                // Clearing the list also drops the current selection. ApplyVmToUi re-selects the
                // driver model by display name after binding.
                cmbDriverModel.Items.Clear();
                foreach (var x in items)
                    cmbDriverModel.Items.Add(x);


            }
            finally
            {
                cmbDriverModel.EndUpdate();
            }
        }

        private void BindInterfaceProfileItems()
        {
            if (cmbDriverInterface is null) return;

            // The visible profiles depend on developer mode and on _vm.RoutingDriverFirmCode at
            // the moment of binding.
            var items = DriverInterfaceProfileCatalog.GetVisibleProfileItems(
            DeveloperModeContext.IsEnabled,
            _vm.RoutingDriverFirmCode);

            cmbDriverInterface.BeginUpdate();
            try
            {
                cmbDriverInterface.Items.Clear();
                foreach (var x in items)
                    cmbDriverInterface.Items.Add(x);



            }
            finally
            {
                cmbDriverInterface.EndUpdate();
            }
        }

        /// <summary>
        /// The same replacement as in FixDriverInterfaceComboLocalizedItems, done here without
        /// managing the flag, because the caller already holds it.
        /// </summary>
        private void BindInterface23Items()
        {
            // index を維持したまま中身を差し替える
            ReplaceComboItemsPreserveIndex(
                cmbDriverInterface3,
                OperationModeCodec.ControlMethodItems);
        }

        /// <summary>
        /// keepExisting is passed straight through to RebindUnion, which merges the view model's
        /// manufacturer list into the combo.
        /// </summary>
        private void BindMotorManufacturerItems(bool keepExisting)
        {
            if (cmbMotorManufacturer is null) return;
            RebindUnion(cmbMotorManufacturer, _vm.MotorManufacturerItems, keepExisting);
        }

        private void BindMotorSeriesItemsIfChanged(bool keepExisting)
        {
            if (cmbMotor is null) return;

            // A rebind is skipped when the view model returns the same list instance, or an equal
            // list. The count check short-circuits so SequenceEqual runs only on lists of the same
            // length. _lastMotorSeriesItems must not be null, because its Count is read.
            if (ReferenceEquals(_lastMotorSeriesItems, _vm.MotorSeriesItems)
                || (_lastMotorSeriesItems.Count == _vm.MotorSeriesItems.Count
                    && _lastMotorSeriesItems.SequenceEqual(_vm.MotorSeriesItems)))
            {
                return;
            }

            // The reference is stored, not a copy. If the view model later changes this same list
            // in place, ReferenceEquals matches and no rebind happens, so a new list is needed to
            // trigger one.
            _lastMotorSeriesItems = _vm.MotorSeriesItems;
            RebindUnion(cmbMotor, _vm.MotorSeriesItems, keepExisting);
        }

        private void BindMotorSizeItemsIfChanged(bool keepExisting)
        {
            if (cmbMotorsize is null) return;

            // The same skip rule as for series: the same instance, or the same count and the same
            // items in order, leaves the combo alone. _lastMotorSizeItems must not be null.
            if (ReferenceEquals(_lastMotorSizeItems, _vm.MotorSizeItems)
                || (_lastMotorSizeItems.Count == _vm.MotorSizeItems.Count
                    && _lastMotorSizeItems.SequenceEqual(_vm.MotorSizeItems)))
            {
                return;
            }

            _lastMotorSizeItems = _vm.MotorSizeItems;
            RebindUnion(cmbMotorsize, _vm.MotorSizeItems, keepExisting);
        }
        #endregion
        #region UI にフォーカスがある場合には上書きしない
        /// <summary>
        /// This is used for every editable value box, so a push from the view model never
        /// overwrites text the user is typing.
        /// </summary>
        private static void SetTextIfNotFocused(TextBox tb, string? text)
        {
            if (tb is null) return;

            // ユーザーが編集中は絶対に上書きしない
            if (tb!.Focused) return;

            // Null is shown as an empty box, and the Text is assigned only when it differs by
            // ordinal comparison, so an unchanged value causes no redundant assignment.
            string s = text ?? "";
            if (!string.Equals(tb!.Text, s, StringComparison.Ordinal))
                tb!.Text = s;
        }

        /// <summary>
        /// Selects an item by its display name without rebuilding Items.
        /// </summary>
        private static void SetComboDisplayText(ComboBox cb, string? text)
        {
            if (cb is null) return;

            // null は emptyに
            if (text == null) text = "";

            // DropDownList は「表示名の文字列」では SelectedText は落ちることがある。
            // 表示名一致で SelectedIndex を決めるのが確実。
            if (cb.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                // FindStringExact returns -1 when no item matches. For example, a name missing
                // from the list sets SelectedIndex to -1, which leaves the combo with no
                // selection.
                cb.SelectedIndex = cb.FindStringExact(text);
                return;
            }

            // DropDown / Simple は Text を直接
            if (!string.Equals(cb.Text, text, StringComparison.Ordinal))
                cb.Text = text;

            // フォーカス中は選択を解除してキャレットを末尾へ
            if (cb.Focused)
            {
                // Any exception from adjusting the selection is swallowed, so moving the caret to
                // the end cannot abort the caller's refresh.
                try
                {
                    cb.SelectionLength = 0;
                    cb.SelectionStart = cb.Text?.Length ?? 0;
                }
                catch { }
            }
        }

        #endregion
    }
}
