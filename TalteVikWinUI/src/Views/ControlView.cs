/*
 * Turns button clicks and Ctrl+Shift key presses into servo driver commands on ControlViewModel,
 * and redraws the panel each time the view model raises UiStateChanged. Every command goes through
 * RunAsync, which drops most commands while the view model is busy and shows any returned error
 * text in a dialog, filtered while high speed is active. Jog works while held: BeginJog sets
 * _jogHolding and sends a start with a fresh cancellation token, and EndJog clears the flag and
 * sends a stop unless the hold checkbox keeps the motor turning. The constructor attaches an
 * application-wide key filter, and CleanupOnce must remove it when the handle is destroyed.
 */
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TalteVik.WinUI.Views;

using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.StaticValues;

/// <summary>
/// 制御パネル（ControlView）
/// - PVは完全に別Viewへ移管済み。残っているのは INPOS/ALARM インジケータのみ。
/// - 非同期で「押しっぱなし」確実停止を保証するためのラッチ補助。
/// </summary>
public class ControlView : HighSpeedFocusAwareView
{
	/// <summary>
	/// View model behind every command and indicator; it is left null only on the design-only
	/// constructor path.
	/// </summary>
	private readonly ControlViewModel _vm;

	/// <summary>
	/// Makes the alarm reset button blink from a predicate of AlarmActive and
	/// AlarmIndicatorEnabled; it is stopped when the view is hidden and disposed in CleanupOnce.
	/// </summary>
	private AlarmResetBlinker _alarmBlinker;

	// 押しっぱなし用キャンセル
	private CancellationTokenSource _jogCts;
	/// <summary>
	/// Is 1 while a jog started here may be turning, held or kept by the hold checkbox. EndJog
	/// swaps it to 0 with Interlocked.Exchange, so only the first of several release paths (mouse
	/// up, capture loss, key up, hide) sends the stop.
	/// </summary>
	private int _jogHolding; // 0/1

	/// <summary>
	/// True while ApplyVmToUi writes the text boxes, so their TextChanged handlers don't push the
	/// same value back into the view model.
	/// </summary>
	private bool _binding;
	/// <summary>
	/// Set by CleanupOnce so that a second handle destruction skips teardown.
	/// </summary>
	private bool _cleanupDone;

	/// <summary>
	/// Overlay label placed over AlarmChecker; it stays null until EnsureHighSpeedOpsOverlayBuilt
	/// succeeds.
	/// </summary>
	private Label _lblHighSpeedOpsDisabled;

	// ------------------------------------------------------------
	// ドライバオペコマンドボタンのアイコン
	// ------------------------------------------------------------
	private System.Drawing.Image _jogCwOrig;
	/// <summary>
	/// Designer images, kept so that light themes can restore them after dark theme has swapped in
	/// tinted copies.
	/// </summary>
	private System.Drawing.Image _jogCcwOrig;
	/// <summary>
	/// White copies made by MakeSolidIcon on the first dark theme and reused after that; this view
	/// owns them and disposes them in CleanupOnce.
	/// </summary>
	private System.Drawing.Image _jogCwWhite;
	private System.Drawing.Image _jogCcwWhite;

	// ------------------------------------------------------------
	// ドライバオペコマンドボタンの枠内文字サイズ自動調整用
	// ------------------------------------------------------------
	private System.Drawing.Font _servoCmdFont;
	/// <summary>
	/// Fonts passed by ref to ApplyBestFitButtonFont, which may replace them as the panel resizes;
	/// the last ones are disposed in CleanupOnce.
	/// </summary>
	private System.Drawing.Font _counterCmdFont;
	private System.Drawing.Font _alarmCmdFont;

	/// <summary>
	/// Runtime constructor; it forwards with designOnly false, so a null view model throws.
	/// </summary>
	public ControlView(ControlViewModel vm) : this(vm, false)
    {
    }

	// -----------------------------
	// 制御操作 ツールチップ（共通）
	// -----------------------------
	private readonly ToolTip _buttonHintTip =
		new ToolTip
		{
			InitialDelay=AppRuntimeConfig.UiToolTip.InitialShowDelayMs,
			ReshowDelay=AppRuntimeConfig.UiToolTip.ReshowDelayMs,
			AutoPopDelay=AppRuntimeConfig.UiToolTip.StandardVisibleMs,
			ShowAlways=true,
		};


	/// <summary>
	/// Which arrow key started the keyboard jog. None lets a new jog start, and a key up only ends
	/// the jog whose direction matches.
	/// </summary>
	private enum JogKeyDir
	{
		None=0,
		Cw=1,
		Ccw=2
	}

	private JogKeyDir _jogKeyDir;

	private ControlView(ControlViewModel vm,bool designOnly)
    {
		// Must run first, because every later step touches designer controls.
		InitializeComponent();

		// ------------------------------------------------------------
		// FormDesignerで作られた埋め込み文字や設定が不要ならここを消す
		// ------------------------------------------------------------
		JogHoldCheckBox?.SendToBack();

		// ボタンのアイコンを取得
		// （アイコンが無ければ何もしない）
		_jogCwOrig=InstructionJogCWButton?.Image;
		// Captured before any theme is applied, because ApplyThemeCore replaces Image with a
		// tinted copy in dark theme.
		_jogCcwOrig=InstructionJogCCWButton?.Image;

		// 罫線を手動で描画
		// （罫線を取るとドライバオペコマンドボタンが目立たなくなる、はみ出るのが怖い）
		InstructionTableLayoutPanel.Paint+=InstructionTableLayoutPanel_PaintGrid;
		// The grid is drawn from the current column and row sizes, so a resize must repaint it.
		InstructionTableLayoutPanel.Resize+=(sender,args) =>
		{
			InstructionTableLayoutPanel.Invalidate();
		};

		// ボタンのアイコンを更新
		// （横幅が変更されたらアイコンもリサイズ処理完了後に再描画）
		DriverStatusTableLayoutPanel.Resize+=(_,__) =>
		{
			// The command buttons fill this table's cells, so their fonts are refit whenever it
			// resizes.
			RefreshDriverCommandButtonFonts();
		};

		// In design mode the view model stays null; otherwise a null argument throws before any
		// event is wired.
		_vm=designOnly ? null : vm ?? throw new ArgumentNullException(nameof(vm));

		// Both lambdas are read by the blinker each time it runs, so it always sees the current
		// alarm state and palette.
		_alarmBlinker=new AlarmResetBlinker(AlarmResetButton,() => _vm.AlarmActive && _vm.AlarmIndicatorEnabled,() => Theme.Palette);
		// Wiring order: button and text box events, the view model subscription, the global key
		// filter, then focus hooks for existing children and for any added later.
		WireViewEvents();
		WireExternalEvents();
		AttachShortcutFilter();
		HookFocusEventsRecursively(this);
		ControlAdded+=(_,e) => HookFocusEventsRecursively(e.Control);
	}

	/// <summary>
	/// Reports the view model's high-speed flag to the base view.
	/// </summary>
	protected override bool IsHighSpeedActive => _vm.HighSpeedActive;

	/// <summary>
	/// Reapplies localized text to labels, tooltips and the overlay, then refits the command button
	/// fonts, since the new text may be wider.
	/// </summary>
	protected override void ApplyUiTextCore()
	{
		Text=TalteVik.Domain.Language.AppText.Dialog_Title_Control;
		// TabText is the docked tab caption and is kept equal to the window text.
		TabText=Text;

		if(InstructionPositionLabel!=null)
			InstructionPositionLabel.Text=UiText.ControlView_InstructionPositionLabel;

		if(InstructionSpeedLabel!=null)
			InstructionSpeedLabel.Text=UiText.ControlView_InstructionSpeedLabel;

		if(JogHoldCheckBox!=null)
		{
			JogHoldCheckBox.Text=UiText.ControlView_JogHold;
			// The hint depends on the checkbox state, so it is rebuilt together with the text.
			ApplyJogHoldHint();
		}


		// 可動NG係
		if(_lblHighSpeedOpsDisabled!=null)
			_lblHighSpeedOpsDisabled.Text=UiText.HighSpeed_DisableOperationsOverlay;

		ApplyShortcutHints();

		// ドライバオペコマンドボタンの枠内文字サイズ更新
		RefreshDriverCommandButtonFonts();
	}

	/// <summary>
	/// Picks the enabled or disabled hint from Checked, so the tooltip always describes the current
	/// hold mode; it is also called from CheckedChanged.
	/// </summary>
	private void ApplyJogHoldHint()
	{
		if(JogHoldCheckBox==null)
			return;

		string text = JogHoldCheckBox.Checked
			? UiText.ControlView_JogHold_Hint_Enabled
			: UiText.ControlView_JogHold_Hint_Disabled;

		_buttonHintTip.SetToolTip(JogHoldCheckBox,text);
	}

	/// <summary>
	/// Attaches a shortcut hint tooltip to each command button; each control is null-checked, so a
	/// missing one simply gets no hint.
	/// </summary>
	private void ApplyShortcutHints()
	{
		// -------------------------
		// 単発操作
		// -------------------------
		if(ServoButton!=null)
			_buttonHintTip.SetToolTip(ServoButton,UiText.ControlView_Shortcut_Servo);

		if(CounterClearButton!=null)
			_buttonHintTip.SetToolTip(CounterClearButton,UiText.ControlView_Shortcut_CounterClear);

		if(AlarmResetButton!=null)
			_buttonHintTip.SetToolTip(AlarmResetButton,UiText.ControlView_Shortcut_AlarmReset);

		// -------------------------
		// ジョグ
		// -------------------------
		if(InstructionJogCWButton!=null)
			_buttonHintTip.SetToolTip(InstructionJogCWButton,UiText.ControlView_Shortcut_JogCw);

		if(InstructionJogCCWButton!=null)
			_buttonHintTip.SetToolTip(InstructionJogCCWButton,UiText.ControlView_Shortcut_JogCcw);

		// -------------------------
		// ステップ
		// -------------------------
		if(InstructionStepCWButton!=null)
			_buttonHintTip.SetToolTip(InstructionStepCWButton,UiText.ControlView_Shortcut_StepCw);

		if(InstructionStepCCWButton!=null)
			_buttonHintTip.SetToolTip(InstructionStepCCWButton,UiText.ControlView_Shortcut_StepCcw);

		// -------------------------
		// 位置・原点・停止
		// -------------------------
		if(InstructionPositionButton!=null)
			_buttonHintTip.SetToolTip(InstructionPositionButton,UiText.ControlView_Shortcut_Position);

		if(InstructionZeroButton!=null)
			_buttonHintTip.SetToolTip(InstructionZeroButton,UiText.ControlView_Shortcut_Home);

		if(InstructionStopButton!=null)
			_buttonHintTip.SetToolTip(InstructionStopButton,UiText.ControlView_Shortcut_Stop);
	}

	/// <summary>
	/// Swaps the jog icons for white tinted copies in dark theme and back to the designer images
	/// otherwise. It then recomputes enabled state, servo colors and lamp colors from the view
	/// model, so the new palette takes effect at once.
	/// </summary>
	public override void ApplyThemeCore(TalteVik.WinUI.Themes.UiThemePalette p)
	{
		base.ApplyThemeCore(p);

		// ドライバオペコマンドボタンのアイコン
		if(Theme.Current==TalteVik.WinUI.Themes.UiTheme.Dark)
		{
			// ??= builds each tinted copy only once. If the original is null, MakeSolidIcon
			// returns null, the field stays null and the next dark theme call tries again.
			_jogCwWhite??=MakeSolidIcon(_jogCwOrig,System.Drawing.Color.White);
			_jogCcwWhite??=MakeSolidIcon(_jogCcwOrig,System.Drawing.Color.White);

			if(InstructionJogCWButton!=null) InstructionJogCWButton.Image=_jogCwWhite;
			if(InstructionJogCCWButton!=null) InstructionJogCCWButton.Image=_jogCcwWhite;

		} else
		{
			if(InstructionJogCWButton!=null) InstructionJogCWButton.Image=_jogCwOrig;
			if(InstructionJogCCWButton!=null) InstructionJogCCWButton.Image=_jogCcwOrig;
		}

		// ★ランプ色は VM の PV状態で再計算する（onlyIndicators:false）
		if(!IsInDesignMode)
			ApplyVmToUiCore(onlyIndicators: false);
	}

	/// <summary>
	/// Header label that shows the connection text; SetHeaderConnectionText writes it.
	/// </summary>
	private System.Windows.Forms.Label lblConn;

	/// <summary>
	/// Click handlers are async lambdas, so each command is awaited without blocking the UI. The
	/// jog buttons use mouse down and up instead of Click so that they act while held.
	/// </summary>
	private void WireViewEvents()
	{
		ServoButton.Click+=async (_,__) => await DoServoToggle();
		CounterClearButton.Click+=async (_,__) => await DoCounterClear();
		AlarmResetButton.Click+=async (_,__) => await DoAlarmReset();

		InstructionStopButton.Click+=async (_,__) => await DoStop();
		InstructionZeroButton.Click+=async (_,__) => await DoHome();
		InstructionPositionButton.Click+=async (_,__) => await DoPositionMove();

		InstructionStepCWButton.Click+=async (_,__) => await DoStepCw();
		InstructionStepCCWButton.Click+=async (_,__) => await DoStepCcw();

		// ジョグ押下継続
		if(InstructionJogCWButton!=null)
			WireJogButton(InstructionJogCWButton,cw: true);

		if(InstructionJogCCWButton!=null)
			WireJogButton(InstructionJogCCWButton,cw: false);

		if(JogHoldCheckBox!=null)
		{
			JogHoldCheckBox.CheckedChanged+=(_,__) =>
			{
				ApplyJogHoldHint();
			};
		}

		// TextBoxを見て「VM→UI」が動いて入力が壊れないようガード
		InstructionPositionTextBox.TextChanged+=(_,__) =>
		{
			// Ignores changes caused by ApplyVmToUi writing the box.
			if(_binding) return;
			// Uses the same "0" fallback as ApplyVmToUi, so both directions agree when a value is
			// missing.
			_vm.Position=InstructionPositionTextBox.Text??"0";
		};

		PercentSpeedTextBox.TextChanged+=(_,__) =>
		{
			if(_binding) return;
			// Speed falls back to "1", the same as the designer default and ApplyVmToUi.
			_vm.SpeedPercent=PercentSpeedTextBox.Text??"1";
		};

	}


	/// <summary>
	/// A left button down starts a jog and a left button up ends it. Losing mouse capture also ends
	/// it, which covers releases the MouseUp handler never sees. The Interlocked flag in EndJog
	/// means that only the first of these calls sends a stop.
	/// </summary>
	private void WireJogButton(Control btn,bool cw)
	{
		btn.MouseDown+=(_,e) =>
		{
			if(e.Button!=MouseButtons.Left)
				return;

			BeginJog(cw,btn);
		};

		btn.MouseUp+=(_,e) =>
		{
			if(e.Button!=MouseButtons.Left)
				return;

			EndJog();
		};

		btn.MouseCaptureChanged+=(_,__) =>
		{
			// BeginJog sets Capture; when capture is lost, this still ends the jog even if no
			// MouseUp arrived.
			if(!btn.Capture)
				EndJog();
		};
	}

	/// <summary>
	/// Asks the view model whether jog and step are allowed, and shows its error text in a dialog
	/// when they are not; callers return on false.
	/// </summary>
	private bool EnsureCanUseJogStep()
	{
		if(_vm.CanUseJogStep(out string? error))
			return true;

		MessageBox.Show(this,error,TalteVik.Domain.Language.AppText.Dialog_Title_Control,MessageBoxButtons.OK,MessageBoxIcon.Error);
		return false;
	}

	private void WireExternalEvents()
	{
		_vm.UiStateChanged+=Vm_UiStateChanged;
	}

	/// <summary>
	/// Common path for every command. When allowWhenBusy is false and the view model is busy, the
	/// call is dropped. Otherwise the command is awaited, and a non-blank result counts as an
	/// error. While high speed is active, only errors that pass ShouldShowErrorDialogInHighSpeed
	/// get a dialog; the rest are dropped silently.
	/// </summary>
	private async Task RunAsync(Func<Task<string?>> action,bool allowWhenBusy)
	{
		if(action==null) return;

		// busyで落とすのは基本系（servo/dir等）のみ
		if(!allowWhenBusy && _vm.IsBusy)
			return;

		// Exceptions thrown by the action propagate to whoever awaits RunAsync.
		var err = await action();
		if(!string.IsNullOrWhiteSpace(err))
		{
			// 高速配置中は、通常操作系のエラーダイアログを出さないが，システム的なエラーとアラームは表示する
			if(!_vm.HighSpeedActive||ShouldShowErrorDialogInHighSpeed(err))
			
				MessageBox.Show(this,err,TalteVik.Domain.Language.AppText.Dialog_Title_Control,MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Returns true when the error contains, ignoring case, any of three AppText substrings (not
	/// connected, servo off, servo status unknown); blank input gives false. For example, while
	/// high speed is active, an error containing the servo-off substring still shows a dialog, and
	/// any other error is suppressed.
	/// </summary>
	private static bool ShouldShowErrorDialogInHighSpeed(string? err)
	{
		if(string.IsNullOrWhiteSpace(err))
			return false;

		// ここに出していい文言（部分一致）を入れていく
		// ※ServoOnは「SERVO OFF」を含むので対象
		// 「モータを回す目的に反する」エラーは表示しない。
		return
			wl(err,TalteVik.Domain.Language.AppText.Err_Control_NotConnected_Substring)||
			wl(err,TalteVik.Domain.Language.AppText.Err_Control_ServoOff_Substring)||
			wl(err,TalteVik.Domain.Language.AppText.Err_Control_ServoStatusUnknown_Substring);

	}



	/// <summary>
	/// Hands the refresh to RequestUiWork; after ApplyVmToUi, FocusWarning reacts to the high-speed
	/// flag and to whether this view holds focus.
	/// </summary>
	private void Vm_UiStateChanged(object? sender,EventArgs e)
	{
		RequestUiWork(() =>
		{
			ApplyVmToUi();
			FocusWarning.HandleStateChanged(_vm.HighSpeedActive,ContainsFocus,this);
		});
	}

	/// <summary>
	/// Copies the position and speed strings into the text boxes only when they differ, so
	/// identical writes don't reset the caret or selection. It then refreshes the buttons and lamps
	/// and updates the alarm blinker.
	/// </summary>
	private void ApplyVmToUi()
	{
		if(IsDisposed) return;

		// _binding is cleared in finally, so an exception can't leave later user edits ignored.
		_binding=true;
		try
		{
			string pos = _vm.Position??"0";
			if(InstructionPositionTextBox.Text!=pos)
				InstructionPositionTextBox.Text=pos;

			string pct = _vm.SpeedPercent??"1";
			if(PercentSpeedTextBox.Text!=pct)
				PercentSpeedTextBox.Text=pct;
		} finally
		{
			_binding=false;
		}

		// コマンドコントロールの処理
		ApplyVmToUiCore(false);
		// The blinker reads the same view model state the lamps have just used.
		_alarmBlinker.Update();
	}

	/// <summary>
	/// With onlyIndicators false, it sets enabled state. Servo, counter clear, alarm reset, both
	/// text boxes and STOP need only a connection. Jog, step, position and home also need no
	/// program running. Servo text and color, the overlay and the lamp colors are always refreshed.
	/// For example, when connected with a program running, STOP stays enabled and jog is disabled.
	/// </summary>
	private void ApplyVmToUiCore(bool onlyIndicators)
	{
		if(IsDisposed) return;

		bool connectedReady = _vm.Connected;

		// PVは別Viewだから ControlView側はここを参照しない
		bool programRunning = _vm.ProgramRunning;

		// ボタン類（enabled）は onlyIndicators のとき触らない
		if(!onlyIndicators)
		{
			DockChildBase.SetEnabledIfChanged(ServoButton,connectedReady);
			DockChildBase.SetEnabledIfChanged(CounterClearButton,connectedReady);
			DockChildBase.SetEnabledIfChanged(AlarmResetButton,connectedReady);

			// 位置決め命令値・指令速度値の有効を制御
			if(InstructionPositionTextBox!=null)
				DockChildBase.SetEnabledIfChanged(InstructionPositionTextBox,connectedReady);
			if(PercentSpeedTextBox!=null)
				DockChildBase.SetEnabledIfChanged(PercentSpeedTextBox,connectedReady);

			// ★JOG/STEP/POSI は「接続中」かつ「実行中JOBがない」時だけ許可
			bool canJogStep = connectedReady&&!programRunning;
			DockChildBase.SetEnabledIfChanged(InstructionJogCWButton,canJogStep);
			DockChildBase.SetEnabledIfChanged(InstructionJogCCWButton,canJogStep);
			bool canStep = connectedReady&&!programRunning;
			DockChildBase.SetEnabledIfChanged(InstructionStepCWButton,canStep);
			DockChildBase.SetEnabledIfChanged(InstructionStepCCWButton,canStep);
			DockChildBase.SetEnabledIfChanged(InstructionPositionButton,canJogStep);
			DockChildBase.SetEnabledIfChanged(InstructionZeroButton,canJogStep);

			// STOPだけ接続中なら有効（連携モードでも止めたいだろうから）
			DockChildBase.SetEnabledIfChanged(InstructionStopButton,connectedReady);
		}

		// ServoButton 表示（ボタン表示でON/OFFを共通化）
		// - ON  : Fore = Command
		// - OFF : Fore = Current
		if(_vm.ServoOn)
		{
			DockChildBase.SetTextIfChanged(ServoButton,UiText.Common_On);
			DockChildBase.SetForeColorIfChanged(ServoButton,Theme.Palette.StatusValue_CommandFore);
		} else
		{
			DockChildBase.SetTextIfChanged(ServoButton,UiText.Common_Off);
			DockChildBase.SetForeColorIfChanged(ServoButton,Theme.Palette.StatusValue_CurrentFore);
		}

		// 高速配置中の無効表示（オーバーレイが先頭に来ることを保証）
		UpdateOverlaysVisibilityAndBounds();

		// ★状態が変わったら lamp色を再適用
		ApplyIndicatorLampColors();
	}

	/// <summary>
	/// INPOS is lit only when its indicator is enabled and in position. ALARM uses the badge back
	/// and fore colors only when its indicator is enabled and an alarm is active. Otherwise both
	/// lamps show the off back color. Each color is written only when it changes, which avoids
	/// needless repaints.
	/// </summary>
	private void ApplyIndicatorLampColors()
	{
		var p = Theme.Palette;

		// True=明るい(OK) / False=暗い(NG)（未接続時も同じ）
		var offBack = p.StatusLamp_OffBack;

		// INPOS：完全一致がONの時だけ明るい（VM側は連携モードならtrue固定）
		// 副機能（表示OFF）なら消灯色で出す
		var inposBack = (_vm.InPosIndicatorEnabled && _vm.InPosition)
			? p.StatusLamp_OnBack
			: offBack;

		// ALARM：アラーム中だけ明るい
		// 副機能（表示OFF）なら消灯色で出す
		bool alarmVisible = _vm.AlarmIndicatorEnabled && _vm.AlarmActive;
		var alarmBack = alarmVisible
			? p.AlarmBadge_ActiveBack
			: offBack;

		if(InpositionChecker.BackColor!=inposBack)
			InpositionChecker.BackColor=inposBack;

		if(AlarmChecker.BackColor!=alarmBack)
			AlarmChecker.BackColor=alarmBack;

		var alarmFore = alarmVisible
			? p.AlarmBadge_ActiveFore
			: p.Input_LightFore;

		if(AlarmChecker.ForeColor!=alarmFore)
			AlarmChecker.ForeColor=alarmFore;
	}

	/// <summary>
	/// Normalizes the text through ConnectionHeaderText and writes it only if it differs from the
	/// current label text.
	/// </summary>
	public override void SetHeaderConnectionText(string text)
	{
		if(IsDisposed) return;

		string normalized = ConnectionHeaderText.Normalize(text);

		if(lblConn.Text!=normalized)
			lblConn.Text=normalized;
	}

	/// <summary>
	/// Both helpers forward to FocusWarning and swallow any exception, so opening the view never
	/// fails because of them.
	/// </summary>
	public void ArmExplicitOpenSuppress()
	{
		try { FocusWarning.ArmExplicitOpenSuppress(); }
		catch { }
	}

	public void NotifyOpenedByExplicitRequest()
	{
		try { FocusWarning.ShowOnExplicitOpen(_vm.HighSpeedActive,this); }
		catch { }
	}
	/// <summary>
	/// When shown, it refreshes from the view model unless the blinker is already running. When
	/// hidden, it force-ends any jog and stops the blinker. It does nothing at design time or after
	/// dispose, and any exception is swallowed.
	/// </summary>
	protected override void OnVisibleChanged(EventArgs e)
	{
		base.OnVisibleChanged(e);

		// ★Designer中は絶対に触らない
		if(LicenseManager.UsageMode==LicenseUsageMode.Designtime)
			return;

		if(IsDisposed)
			return;

		try
		{
			if(Visible)
			{
				// 可視化だけ。Blinker開始など走らせない（無限ループ回避）
				// ただし既に走っているなら触らない
				if(!_alarmBlinker.IsRunning)
				{
					ApplyVmToUi();
				}
			} else
			{
				// ★表示されてない時に「撃つ」可能性があるものを必ず止める
				// 表示OFFでは押しっぱなしを必ず停止する
				EndJog(true);

				// The next ApplyVmToUi calls Update on it again.
				_alarmBlinker.Stop();
			}
		} catch
		{
		}
	}


	/// <summary>
	/// Teardown runs before the base handler, while the controls still exist.
	/// </summary>
	protected override void OnHandleDestroyed(EventArgs e)
	{
		CleanupOnce();
		base.OnHandleDestroyed(e);
	}

	/// <summary>
	/// Order matters. The key filter goes first, so no shortcut reaches a half-torn-down view. Then
	/// come the jog stop and any pending start token, the blinker and tooltip, the view model
	/// subscription and the view model itself, and finally the owned icons and fonts. Each step has
	/// its own try, so one failure doesn't skip the rest.
	/// </summary>
	private void CleanupOnce()
	{
		if(_cleanupDone)
			return;

		// Set before any step, so a re-entrant call returns at once.
		_cleanupDone=true;

		// フィルタは最優先で切る（ここが残ると次ですれ違い発生）
		try { DetachShortcutFilter(); } catch { }

		// ジョグ停止（必ず）
		try { EndJog(true); } catch { }

		// 予約済みの開始も潰す
		try{CancelJogStart_NoThrow();}catch{}

		// タイマー停止
		try { _alarmBlinker.Dispose(); } catch { }

		try { _buttonHintTip.Dispose(); } catch { }

		// 最後に配管解除
		try { _vm.UiStateChanged-=Vm_UiStateChanged; } catch { }

		// Runtime側の監視停止 + PVタイマー停止
		try { _vm.DisposeAsync(); } catch { }

		// アイコン
		try { _jogCwWhite?.Dispose(); } catch { }
		try { _jogCcwWhite?.Dispose(); } catch { }

		// ドライバオペコマンドボタンの枠内文字サイズ
		try { _servoCmdFont?.Dispose(); } catch { }
		try { _counterCmdFont?.Dispose(); } catch { }
		try { _alarmCmdFont?.Dispose(); } catch { }
	}

	/// <summary>
	/// Draws the outer frame, one line under the label row, and the column dividers. Dividers 1 and
	/// 3 fall inside the JOG and STEP labels, which span two columns each, so they start at the
	/// bottom of row 0; the others run full height. Example: seven 65 px columns starting at 0 give
	/// xEdges 0,65,130,195,260,325,390,455, and only x=65 and x=195 get the short lines.
	/// </summary>
	private void InstructionTableLayoutPanel_PaintGrid(object sender,PaintEventArgs e)
	{
		// 「表の境界線」だけ引く（セル枠線は使わない方針）
		// 色は「親と同じにして見えなくする」が、今回は行罫線だけ見えるように薄い線色を使う

		var table = InstructionTableLayoutPanel;
		if(table==null || table.IsDisposed) return;

		var lineColor = table.Parent?.BackColor ?? table.BackColor;
		// A fully transparent color gives no usable base for ControlPaint.Dark, so it falls back
		// to the system control color.
		if(lineColor.A==0) lineColor=SystemColors.Control;

		using var pen = new Pen(ControlPaint.Dark(lineColor),1f);

		// Paddingを含めた描画領域（Client領域）
		var bounds = new Rectangle(
			table.Padding.Left,
			table.Padding.Top,
			table.ClientSize.Width-table.Padding.Horizontal,
			table.ClientSize.Height-table.Padding.Vertical
		);

		// Too small to hold a frame, so nothing is drawn.
		if(bounds.Width<=2||bounds.Height<=2) return;

		// 各列/行のサイズを取得
		var colW = table.GetColumnWidths();
		var rowH = table.GetRowHeights();

		int cols = table.ColumnCount;
		int rows = table.RowCount;

		// The size arrays can be shorter than ColumnCount or RowCount; the paint is skipped
		// instead of indexing past their end.
		if(colW.Length<cols||rowH.Length<rows) return;

		// 境界線のX座標（左端からの積み上げ）
		var xEdges = new int[cols+1];
		int x = bounds.Left;
		xEdges[0]=x;
		for(int i = 0;i<cols;i++)
		{
			x+=colW[i];
			xEdges[i+1]=x;
		}

		// 境界線のY座標（上端からの積み上げ）
		var yEdges = new int[rows+1];
		int y = bounds.Top;
		yEdges[0]=y;
		for(int r = 0;r<rows;r++)
		{
			y+=rowH[r];
			yEdges[r+1]=y;
		}

		// 外枠（パネル全体）
		e.Graphics.DrawRectangle(pen,
			bounds.Left,bounds.Top,
			bounds.Width-1,bounds.Height-1);

		// 横線：ラベル行(row0)とボタン行(row1)の境界だけ引く
		if(rows>=2)
		{
			int yBetween = yEdges[1]; // row0の下
			e.Graphics.DrawLine(pen,
				bounds.Left,yBetween,
				bounds.Right-1,yBetween);
		}

		// 縦線
		// - col0|col1、col2|col3 は JOG/STEP ラベルが2列結合なので下段(row1)だけ
		// - それ以外は全段
		for(int c = 1;c<cols;c++)
		{
			int xEdge = xEdges[c];

			if(c==1||c==3)
			{
				// row0の境界線から下へ伸ばす
				if(rows>=2)
				{
					int lineStartY = yEdges[1]; // row0の下
					e.Graphics.DrawLine(pen,xEdge,lineStartY,xEdge,bounds.Bottom-1);
				}
				continue;
			}

			// それ以外は全段
			e.Graphics.DrawLine(pen,xEdge,bounds.Top,xEdge,bounds.Bottom-1);
		}
	}

	// ------------------------------------------------------------
	// C# 10 / .NET 8/9/10 対応
	//  - Style系は廃止
	//  - Overlayはラベル1枚（Hide/ShowはVisibleのみ）
	//  - 探索は Controls.Find を使わず、この画面に紐づく “型参照” で参照する
	// ------------------------------------------------------------

	private void UpdateOverlaysVisibilityAndBounds()
	{
		// Builds the overlay on first use and keeps AlarmChecker visible. The overlay is shown
		// over AlarmChecker exactly when AlarmIndicatorEnabled is false, and its text and bounds
		// are refreshed each time it is shown.
		EnsureHighSpeedOpsOverlayBuilt();
		// アラーム表示は副機能スイッチで進入する
		if(AlarmChecker!=null && !AlarmChecker.Visible)
			AlarmChecker.Visible=true;

			if(_lblHighSpeedOpsDisabled!=null)
			{
				bool show = !_vm.AlarmIndicatorEnabled;

				// 文言は毎回最新に合わせる
				_lblHighSpeedOpsDisabled.Text=UiText.HighSpeed_DisableOperationsOverlay;

				if(_lblHighSpeedOpsDisabled.Visible!=show)
					_lblHighSpeedOpsDisabled.Visible=show;

				// 表示の時は毎回最新に合わせる
				if(show) SyncOverlayBounds(_lblHighSpeedOpsDisabled);
			}
	}

	/// <summary>
	/// “高速操作禁止” オーバーレイを構築（D型：1枚）
	/// </summary>
	private void EnsureHighSpeedOpsOverlayBuilt()
	{
		// Built once; later calls return here.
		if(_lblHighSpeedOpsDisabled!=null)
			return;

		// Without both lamps no label is created, and the next call tries again.
		if(AlarmChecker==null||InpositionChecker==null)
			return;

		var parent = AlarmChecker.Parent??this;

		// The font is 2 pt below the system default but never under 6 pt; for example, a 9 pt
		// default gives 7 pt and a 7 pt default gives 6 pt.
		var lbl = new Label
		{
			Name="lblHighSpeedOpsDisabled",
			Text=UiText.HighSpeed_DisableOperationsOverlay,
			AutoSize=false,
			AutoEllipsis=true,
			BackColor=Color.Transparent,
			Enabled=true,     // 見た目だけ抑制したいので enabled は true
			Visible=false,    // 既定は非表示、必要時だけ出す
			TextAlign=ContentAlignment.MiddleCenter,
			Font=new Font(SystemFonts.DefaultFont.FontFamily,
					  Math.Max(6f,SystemFonts.DefaultFont.Size-2f),
					  FontStyle.Regular)
		};

		lbl.Parent=parent;
		// Brought above its siblings so that it covers AlarmChecker.
		lbl.BringToFront();

		_lblHighSpeedOpsDisabled=lbl;
	}

	/// <summary>
	/// Moves the label to AlarmChecker's parent if needed, copies AlarmChecker's bounds, applies
	/// the disabled fore color from the current palette and brings the label to the front. Hidden
	/// labels are left untouched.
	/// </summary>
	private void SyncOverlayBounds(Label? lbl)
	{
		if(lbl==null || AlarmChecker==null)
			return;

		// 可視でない場合は触る必要がない（UI安全のため）
		if(!lbl.Visible)
			return;

		var parent = AlarmChecker.Parent;
		if(parent==null)
			return;

		if(!ReferenceEquals(lbl.Parent,parent))
			lbl.Parent=parent;

		// AlarmChecker の位置に完全一致させる
		if(lbl.Bounds!=AlarmChecker.Bounds)
			lbl.Bounds=AlarmChecker.Bounds;

		// パレットは毎回最新を反映
		lbl.ForeColor=Theme.Palette.Disabled_Fore;

		lbl.BringToFront();
	}



	/// <summary>
	/// Interlocked.Exchange takes the token source out of the field first, so two callers never
	/// cancel or dispose the same instance. A null field means no start is pending.
	/// </summary>
	private void CancelJogStart_NoThrow()
	{
		try
		{
			var cts = Interlocked.Exchange(ref _jogCts,null);
			if(cts!=null)
			{
				try { cts.Cancel(); } catch { }
				try { cts.Dispose(); } catch { }
			}
		} catch { 
		}
	}

	/// <summary>
	/// If the view model forbids jog, it shows a dialog and stops. Otherwise it cancels any earlier
	/// start, sets the holding flag, captures the mouse on the pressed button and fires the start
	/// without awaiting it. RunAsync drops the start while busy, but _jogHolding stays 1, so the
	/// release still sends a stop.
	/// </summary>
	private void BeginJog(bool cw,Control? senderButton = null)
	{
		if(IsDisposed) return;

		if(!_vm.CanUseJogStep(out string? error))
		{
			MessageBox.Show(this,error,TalteVik.Domain.Language.AppText.Dialog_Title_Control,MessageBoxButtons.OK,MessageBoxIcon.Error);
			return;
		}

		// A new start always replaces the old token, so at most one start can be cancelled at a
		// time.
		CancelJogStart_NoThrow();

		_jogCts=new CancellationTokenSource();
		Interlocked.Exchange(ref _jogHolding,1);

		var token = _jogCts.Token;

		// マウスキャプチャを取って、離しを確実に拾う
		if(senderButton!=null)
		{
			try
			{
				// Capture keeps MouseUp and capture-change events coming to this button even after
				// the pointer leaves it.
				senderButton.Capture=true;
			} catch { }
		}

		// 開始は busy 中なら送らない
		_ = RunAsync(() => cw
			? _vm.JogStartCwAsync(token)
			: _vm.JogStartCcwAsync(token)
		,allowWhenBusy: false);
	}

	/// <summary>
	/// Always cancels a pending start. With hold checked, a normal release leaves the motor turning
	/// and _jogHolding at 1, so a later forced stop (hide, close) still sends the stop. Otherwise a
	/// stop is sent only if _jogHolding was 1. Example: with hold unchecked, a release swaps the
	/// flag from 1 to 0 and sends a stop, and a second call finds 0 and sends nothing.
	/// </summary>
	private void EndJog(bool forceStop = false)
	{
		if(IsDisposed) return;

		CancelJogStart_NoThrow();

		// forceStop=true: フォーカス喪失/起動時/フォーム停止時など「戻る保証」
		// forceStop=false: 通常の離し/キーアップ（維持中は送らず、フラグも残す）
		if(!forceStop && (JogHoldCheckBox?.Checked??false))
			return;

		if(Interlocked.Exchange(ref _jogHolding,0)!=0)
		{
			// 停止は busy でも飛ばす（押しっぱなし解除が最優先）
			_ = RunAsync(() => _vm.JogStopAsync(CancellationToken.None),allowWhenBusy: true);
		}
	}

	// ------------------------------------------------------------
	// ドライバオペコマンドボタンの枠内文字サイズ自動調整用
	// ------------------------------------------------------------
	private void RefreshDriverCommandButtonFonts()
	{
		// Servoは ON/OFF どっちの表示でも入る幅に合わせる
		DockChildBase.ApplyBestFitButtonFont(
			ServoButton,
			ref _servoCmdFont,
			maxPt: 18f,
			style: FontStyle.Bold,
			samples: new[] { UiText.Common_On,UiText.Common_Off,ServoButton?.Text });

		// Each fit is sampled on the fixed label text and on the current text, so the chosen size
		// suits whichever is wider; maxPt matches the designer's 18 pt bold.
		DockChildBase.ApplyBestFitButtonFont(
			CounterClearButton,
			ref _counterCmdFont,
			maxPt: 18f,
			style: FontStyle.Bold,
			samples: new[] { "CLR",CounterClearButton?.Text });

		DockChildBase.ApplyBestFitButtonFont(
			AlarmResetButton,
			ref _alarmCmdFont,
			maxPt: 18f,
			style: FontStyle.Bold,
			samples: new[] { "RST",AlarmResetButton?.Text });
	}

	/// <summary>
	/// Returns a new 32bpp ARGB bitmap in which every non-transparent pixel takes the given color
	/// but keeps its own alpha, so soft edges stay soft. A null or empty source gives null, and the
	/// caller owns the result.
	/// </summary>
	private static System.Drawing.Image? MakeSolidIcon(System.Drawing.Image? src,System.Drawing.Color color)
	{
		if(src==null) return null;
		int w = src.Width;
		int h = src.Height;
		if(w<=0||h<=0) return null;

		// 元画像を32bppARGBに正規化（透明維持）
		using var tmp = new System.Drawing.Bitmap(w,h,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		// Drawing into a 32bpp ARGB bitmap first gives a known 4-byte BGRA layout, whatever the
		// source format.
		using(var g = System.Drawing.Graphics.FromImage(tmp))
		{
			g.Clear(System.Drawing.Color.Transparent);
			g.DrawImage(src,0,0,w,h);
		}

		var dst = new System.Drawing.Bitmap(w,h,System.Drawing.Imaging.PixelFormat.Format32bppArgb);

		var rect = new System.Drawing.Rectangle(0,0,w,h);
		var s1 = tmp.LockBits(rect,System.Drawing.Imaging.ImageLockMode.ReadOnly,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		var d1 = dst.LockBits(rect,System.Drawing.Imaging.ImageLockMode.WriteOnly,System.Drawing.Imaging.PixelFormat.Format32bppArgb);

		try
		{
			// Stride times height covers every row; for example, a 24×24 icon has a stride of 96
			// and needs 2304 bytes.
			int bytes = Math.Abs(s1.Stride)*h;
			var buf = new byte[bytes];
			var outBuf = new byte[bytes];

			System.Runtime.InteropServices.Marshal.Copy(s1.Scan0,buf,0,bytes);

			// BGRA配列前提で「色だけ差し替え、アルファは維持」
			for(int i = 0;i<bytes;i+=4)
			{
				byte a = buf[i+3];
				// Fully transparent pixels stay all-zero in outBuf.
				if(a==0) continue;

				outBuf[i+0]=color.B;
				outBuf[i+1]=color.G;
				outBuf[i+2]=color.R;
				outBuf[i+3]=a;
			}

			System.Runtime.InteropServices.Marshal.Copy(outBuf,0,d1.Scan0,bytes);
		}
		finally
		{
			// Both bitmaps are unlocked in finally, so they remain usable even if a copy throws.
			tmp.UnlockBits(s1);
			dst.UnlockBits(d1);
		}

		return dst;
	}

	/// <summary>
	/// Disposes only the designer components; the rest of teardown is in CleanupOnce, which
	/// OnHandleDestroyed calls.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if(disposing)
		{
			components?.Dispose();
		}
		base.Dispose(disposing);
	}

	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Panel pnlHeader;
	private System.Windows.Forms.Label InstructionSpeedLabel;
	private System.Windows.Forms.TextBox PercentSpeedTextBox;
	private System.Windows.Forms.Label InstructionSpeedUnitLabel;
	private System.Windows.Forms.Label InstructionPositionLabel;
	private System.Windows.Forms.TextBox InstructionPositionTextBox;
	private System.Windows.Forms.Label InstructionPositionUnitLabel;
	private System.Windows.Forms.TableLayoutPanel DriverStatusTableLayoutPanel;
	private System.Windows.Forms.Label InstructionServoLabel;
	private System.Windows.Forms.Button ServoButton;
	private System.Windows.Forms.Label InstructionCounterClearLabel;
	private System.Windows.Forms.Button CounterClearButton;
	private System.Windows.Forms.Label InstructionAlarmResetLabel;
	private System.Windows.Forms.Button AlarmResetButton;
	private System.Windows.Forms.Label InpositionChecker;
	private System.Windows.Forms.Label AlarmChecker;
	private System.Windows.Forms.CheckBox JogHoldCheckBox;
	private System.Windows.Forms.TableLayoutPanel InstructionTableLayoutPanel;
	private System.Windows.Forms.Label InstructionJogLabel;
	private System.Windows.Forms.Button InstructionJogCCWButton;
	private System.Windows.Forms.Button InstructionJogCWButton;
	private System.Windows.Forms.Label InstructionStepLabel;
	private System.Windows.Forms.Button InstructionStepCCWButton;
	private System.Windows.Forms.Button InstructionStepCWButton;
	private System.Windows.Forms.Label InstructionPosiLabel;
	private System.Windows.Forms.Button InstructionPositionButton;
	private System.Windows.Forms.Label InstructionZeroLabel;
	private System.Windows.Forms.Button InstructionZeroButton;
	private System.Windows.Forms.Label InstructionStopLabel;
	private System.Windows.Forms.Button InstructionStopButton;

	/// <summary>
	/// Designer layout: a header, position and speed inputs, a 3×2 table for servo, counter clear
	/// and alarm reset, two lamps, the hold checkbox, and a 7×2 command table whose JOG and STEP
	/// labels each span two columns.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlView));
		pnlHeader=new System.Windows.Forms.Panel();
		lblConn=new System.Windows.Forms.Label();
		InstructionSpeedLabel=new System.Windows.Forms.Label();
		PercentSpeedTextBox=new System.Windows.Forms.TextBox();
		InstructionSpeedUnitLabel=new System.Windows.Forms.Label();
		InstructionPositionLabel=new System.Windows.Forms.Label();
		InstructionPositionTextBox=new System.Windows.Forms.TextBox();
		InstructionPositionUnitLabel=new System.Windows.Forms.Label();
		DriverStatusTableLayoutPanel=new System.Windows.Forms.TableLayoutPanel();
		InstructionServoLabel=new System.Windows.Forms.Label();
		InstructionCounterClearLabel=new System.Windows.Forms.Label();
		InstructionAlarmResetLabel=new System.Windows.Forms.Label();
		ServoButton=new System.Windows.Forms.Button();
		CounterClearButton=new System.Windows.Forms.Button();
		AlarmResetButton=new System.Windows.Forms.Button();
		InpositionChecker=new System.Windows.Forms.Label();
		AlarmChecker=new System.Windows.Forms.Label();
		JogHoldCheckBox=new System.Windows.Forms.CheckBox();
		InstructionTableLayoutPanel=new System.Windows.Forms.TableLayoutPanel();
		InstructionJogLabel=new System.Windows.Forms.Label();
		InstructionStepLabel=new System.Windows.Forms.Label();
		InstructionPosiLabel=new System.Windows.Forms.Label();
		InstructionZeroLabel=new System.Windows.Forms.Label();
		InstructionStopLabel=new System.Windows.Forms.Label();
		InstructionJogCCWButton=new System.Windows.Forms.Button();
		InstructionJogCWButton=new System.Windows.Forms.Button();
		InstructionStepCCWButton=new System.Windows.Forms.Button();
		InstructionStepCWButton=new System.Windows.Forms.Button();
		InstructionPositionButton=new System.Windows.Forms.Button();
		InstructionZeroButton=new System.Windows.Forms.Button();
		InstructionStopButton=new System.Windows.Forms.Button();
		pnlHeader.SuspendLayout();
		DriverStatusTableLayoutPanel.SuspendLayout();
		InstructionTableLayoutPanel.SuspendLayout();
		SuspendLayout();
		// 
		// pnlHeader
		// 
		pnlHeader.BackColor=System.Drawing.Color.FromArgb(245,245,245);
		pnlHeader.Controls.Add(lblConn);
		pnlHeader.Dock=System.Windows.Forms.DockStyle.Top;
		pnlHeader.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		pnlHeader.Location=new System.Drawing.Point(0,0);
		pnlHeader.Name="pnlHeader";
		pnlHeader.Padding=new System.Windows.Forms.Padding(8,4,8,4);
		pnlHeader.Size=new System.Drawing.Size(490,29);
		pnlHeader.TabIndex=10;
		pnlHeader.Tag="bar:header";
		// 
		// lblConn
		// 
		lblConn.BackColor=System.Drawing.Color.Transparent;
		lblConn.Dock=System.Windows.Forms.DockStyle.Fill;
		lblConn.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		lblConn.Location=new System.Drawing.Point(8,4);
		lblConn.Name="lblConn";
		lblConn.Size=new System.Drawing.Size(474,21);
		lblConn.TabIndex=0;
		lblConn.Tag="bar:header role:conn";
		lblConn.Text="-";
		lblConn.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// InstructionSpeedLabel
		// 
		InstructionSpeedLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionSpeedLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionSpeedLabel.Location=new System.Drawing.Point(10,60);
		InstructionSpeedLabel.Name="InstructionSpeedLabel";
		InstructionSpeedLabel.Size=new System.Drawing.Size(70,21);
		InstructionSpeedLabel.TabIndex=9;
		InstructionSpeedLabel.Text="速度：";
		InstructionSpeedLabel.TextAlign=System.Drawing.ContentAlignment.MiddleRight;
		// 
		// PercentSpeedTextBox
		// 
		PercentSpeedTextBox.BackColor=System.Drawing.Color.White;
		PercentSpeedTextBox.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		PercentSpeedTextBox.Location=new System.Drawing.Point(83,60);
		PercentSpeedTextBox.Name="PercentSpeedTextBox";
		PercentSpeedTextBox.Size=new System.Drawing.Size(35,25);
		PercentSpeedTextBox.TabIndex=8;
		PercentSpeedTextBox.Text="1";
		PercentSpeedTextBox.TextAlign=System.Windows.Forms.HorizontalAlignment.Right;
		// 
		// InstructionSpeedUnitLabel
		// 
		InstructionSpeedUnitLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionSpeedUnitLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionSpeedUnitLabel.Location=new System.Drawing.Point(121,60);
		InstructionSpeedUnitLabel.Name="InstructionSpeedUnitLabel";
		InstructionSpeedUnitLabel.Size=new System.Drawing.Size(30,21);
		InstructionSpeedUnitLabel.TabIndex=7;
		InstructionSpeedUnitLabel.Text="%";
		InstructionSpeedUnitLabel.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// InstructionPositionLabel
		// 
		InstructionPositionLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionPositionLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionPositionLabel.Location=new System.Drawing.Point(10,36);
		InstructionPositionLabel.Name="InstructionPositionLabel";
		InstructionPositionLabel.Size=new System.Drawing.Size(70,21);
		InstructionPositionLabel.TabIndex=6;
		InstructionPositionLabel.Text="位置：";
		InstructionPositionLabel.TextAlign=System.Drawing.ContentAlignment.MiddleRight;
		// 
		// InstructionPositionTextBox
		// 
		InstructionPositionTextBox.BackColor=System.Drawing.Color.White;
		InstructionPositionTextBox.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionPositionTextBox.Location=new System.Drawing.Point(83,36);
		InstructionPositionTextBox.Name="InstructionPositionTextBox";
		InstructionPositionTextBox.Size=new System.Drawing.Size(108,25);
		InstructionPositionTextBox.TabIndex=5;
		InstructionPositionTextBox.Text="0";
		InstructionPositionTextBox.TextAlign=System.Windows.Forms.HorizontalAlignment.Right;
		// 
		// InstructionPositionUnitLabel
		// 
		InstructionPositionUnitLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionPositionUnitLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionPositionUnitLabel.Location=new System.Drawing.Point(196,36);
		InstructionPositionUnitLabel.Name="InstructionPositionUnitLabel";
		InstructionPositionUnitLabel.Size=new System.Drawing.Size(50,21);
		InstructionPositionUnitLabel.TabIndex=4;
		InstructionPositionUnitLabel.Text="pulse";
		InstructionPositionUnitLabel.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// DriverStatusTableLayoutPanel
		// 
		DriverStatusTableLayoutPanel.Anchor=System.Windows.Forms.AnchorStyles.Top|System.Windows.Forms.AnchorStyles.Right;
		DriverStatusTableLayoutPanel.BackColor=System.Drawing.Color.FromArgb(245,245,245);
		DriverStatusTableLayoutPanel.CellBorderStyle=System.Windows.Forms.TableLayoutPanelCellBorderStyle.Inset;
		DriverStatusTableLayoutPanel.ColumnCount=3;
		DriverStatusTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,33.3333f));
		DriverStatusTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,33.3333f));
		DriverStatusTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,33.3333f));
		DriverStatusTableLayoutPanel.Controls.Add(InstructionServoLabel,0,0);
		DriverStatusTableLayoutPanel.Controls.Add(InstructionCounterClearLabel,1,0);
		DriverStatusTableLayoutPanel.Controls.Add(InstructionAlarmResetLabel,2,0);
		DriverStatusTableLayoutPanel.Controls.Add(ServoButton,0,1);
		DriverStatusTableLayoutPanel.Controls.Add(CounterClearButton,1,1);
		DriverStatusTableLayoutPanel.Controls.Add(AlarmResetButton,2,1);
		DriverStatusTableLayoutPanel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		DriverStatusTableLayoutPanel.Location=new System.Drawing.Point(250,36);
		DriverStatusTableLayoutPanel.Name="DriverStatusTableLayoutPanel";
		DriverStatusTableLayoutPanel.RowCount=2;
		DriverStatusTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent,22.5f));
		DriverStatusTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent,77.5f));
		DriverStatusTableLayoutPanel.Size=new System.Drawing.Size(220,78);
		DriverStatusTableLayoutPanel.TabIndex=3;
		// 
		// InstructionServoLabel
		// 
		InstructionServoLabel.AutoSize=true;
		InstructionServoLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionServoLabel.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionServoLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionServoLabel.Location=new System.Drawing.Point(5,2);
		InstructionServoLabel.Name="InstructionServoLabel";
		InstructionServoLabel.Size=new System.Drawing.Size(64,16);
		InstructionServoLabel.TabIndex=0;
		InstructionServoLabel.Text="SERVO";
		InstructionServoLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// InstructionCounterClearLabel
		// 
		InstructionCounterClearLabel.AutoSize=true;
		InstructionCounterClearLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionCounterClearLabel.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionCounterClearLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionCounterClearLabel.Location=new System.Drawing.Point(77,2);
		InstructionCounterClearLabel.Name="InstructionCounterClearLabel";
		InstructionCounterClearLabel.Size=new System.Drawing.Size(64,16);
		InstructionCounterClearLabel.TabIndex=1;
		InstructionCounterClearLabel.Text="COUNT";
		InstructionCounterClearLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// InstructionAlarmResetLabel
		// 
		InstructionAlarmResetLabel.AutoSize=true;
		InstructionAlarmResetLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionAlarmResetLabel.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionAlarmResetLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionAlarmResetLabel.Location=new System.Drawing.Point(149,2);
		InstructionAlarmResetLabel.Name="InstructionAlarmResetLabel";
		InstructionAlarmResetLabel.Size=new System.Drawing.Size(66,16);
		InstructionAlarmResetLabel.TabIndex=2;
		InstructionAlarmResetLabel.Text="ALARM";
		InstructionAlarmResetLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// ServoButton
		// 
		ServoButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		ServoButton.Dock=System.Windows.Forms.DockStyle.Fill;
		ServoButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		ServoButton.FlatAppearance.BorderSize=0;
		ServoButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		ServoButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		ServoButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		ServoButton.Font=new System.Drawing.Font("Tahoma",18f,System.Drawing.FontStyle.Bold);
		ServoButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		ServoButton.Location=new System.Drawing.Point(2,20);
		ServoButton.Margin=new System.Windows.Forms.Padding(0);
		ServoButton.Name="ServoButton";
		ServoButton.Size=new System.Drawing.Size(70,56);
		ServoButton.TabIndex=3;
		ServoButton.Tag="";
		ServoButton.Text="OFF";
		ServoButton.UseVisualStyleBackColor=false;
		// 
		// CounterClearButton
		// 
		CounterClearButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		CounterClearButton.Dock=System.Windows.Forms.DockStyle.Fill;
		CounterClearButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		CounterClearButton.FlatAppearance.BorderSize=0;
		CounterClearButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		CounterClearButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		CounterClearButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		CounterClearButton.Font=new System.Drawing.Font("Tahoma",18f,System.Drawing.FontStyle.Bold);
		CounterClearButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		CounterClearButton.Location=new System.Drawing.Point(74,20);
		CounterClearButton.Margin=new System.Windows.Forms.Padding(0);
		CounterClearButton.Name="CounterClearButton";
		CounterClearButton.Size=new System.Drawing.Size(70,56);
		CounterClearButton.TabIndex=4;
		CounterClearButton.Tag="";
		CounterClearButton.Text="CLR";
		CounterClearButton.UseVisualStyleBackColor=false;
		// 
		// AlarmResetButton
		// 
		AlarmResetButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		AlarmResetButton.Dock=System.Windows.Forms.DockStyle.Fill;
		AlarmResetButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		AlarmResetButton.FlatAppearance.BorderSize=0;
		AlarmResetButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		AlarmResetButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		AlarmResetButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		AlarmResetButton.Font=new System.Drawing.Font("Tahoma",18f,System.Drawing.FontStyle.Bold);
		AlarmResetButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		AlarmResetButton.Location=new System.Drawing.Point(146,20);
		AlarmResetButton.Margin=new System.Windows.Forms.Padding(0);
		AlarmResetButton.Name="AlarmResetButton";
		AlarmResetButton.Size=new System.Drawing.Size(72,56);
		AlarmResetButton.TabIndex=5;
		AlarmResetButton.Tag="";
		AlarmResetButton.Text="RST";
		AlarmResetButton.UseVisualStyleBackColor=false;
		// 
		// InpositionChecker
		// 
		InpositionChecker.BackColor=System.Drawing.Color.Transparent;
		InpositionChecker.BorderStyle=System.Windows.Forms.BorderStyle.FixedSingle;
		InpositionChecker.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InpositionChecker.Location=new System.Drawing.Point(130,90);
		InpositionChecker.Name="InpositionChecker";
		InpositionChecker.Size=new System.Drawing.Size(54,24);
		InpositionChecker.TabIndex=2;
		InpositionChecker.Tag="theme:fore=lamp-text theme:border=always";
		InpositionChecker.Text="INPOS";
		InpositionChecker.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// AlarmChecker
		// 
		AlarmChecker.BackColor=System.Drawing.Color.Transparent;
		AlarmChecker.BorderStyle=System.Windows.Forms.BorderStyle.FixedSingle;
		AlarmChecker.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		AlarmChecker.Location=new System.Drawing.Point(188,90);
		AlarmChecker.Name="AlarmChecker";
		AlarmChecker.Size=new System.Drawing.Size(54,24);
		AlarmChecker.TabIndex=1;
		AlarmChecker.Tag="theme:fore=lamp-text theme:border=always";
		AlarmChecker.Text="ALARM";
		AlarmChecker.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// JogHoldCheckBox
		// 
		JogHoldCheckBox.AutoSize=true;
		JogHoldCheckBox.BackColor=System.Drawing.Color.Transparent;
		JogHoldCheckBox.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		JogHoldCheckBox.Location=new System.Drawing.Point(13,93);
		JogHoldCheckBox.Name="JogHoldCheckBox";
		JogHoldCheckBox.TabIndex=12;
		JogHoldCheckBox.Text="JOG回転維持";
		JogHoldCheckBox.UseVisualStyleBackColor=false;
		// 
		// InstructionTableLayoutPanel
		// 
		InstructionTableLayoutPanel.Anchor=System.Windows.Forms.AnchorStyles.Top|System.Windows.Forms.AnchorStyles.Left|System.Windows.Forms.AnchorStyles.Right;
		InstructionTableLayoutPanel.BackColor=System.Drawing.Color.FromArgb(245,245,245);
		InstructionTableLayoutPanel.ColumnCount=7;
		InstructionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,14.28571f));
		InstructionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,14.28571f));
		InstructionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,14.28571f));
		InstructionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,14.28571f));
		InstructionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,14.28571f));
		InstructionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,14.28571f));
		InstructionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,14.28574f));
		InstructionTableLayoutPanel.Controls.Add(InstructionJogLabel,0,0);
		InstructionTableLayoutPanel.Controls.Add(InstructionStepLabel,2,0);
		InstructionTableLayoutPanel.Controls.Add(InstructionPosiLabel,4,0);
		InstructionTableLayoutPanel.Controls.Add(InstructionZeroLabel,5,0);
		InstructionTableLayoutPanel.Controls.Add(InstructionStopLabel,6,0);
		InstructionTableLayoutPanel.Controls.Add(InstructionJogCCWButton,0,1);
		InstructionTableLayoutPanel.Controls.Add(InstructionJogCWButton,1,1);
		InstructionTableLayoutPanel.Controls.Add(InstructionStepCCWButton,2,1);
		InstructionTableLayoutPanel.Controls.Add(InstructionStepCWButton,3,1);
		InstructionTableLayoutPanel.Controls.Add(InstructionPositionButton,4,1);
		InstructionTableLayoutPanel.Controls.Add(InstructionZeroButton,5,1);
		InstructionTableLayoutPanel.Controls.Add(InstructionStopButton,6,1);
		InstructionTableLayoutPanel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionTableLayoutPanel.Location=new System.Drawing.Point(10,120);
		InstructionTableLayoutPanel.Name="InstructionTableLayoutPanel";
		InstructionTableLayoutPanel.RowCount=2;
		InstructionTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent,22.5f));
		InstructionTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent,77.5f));
		InstructionTableLayoutPanel.Size=new System.Drawing.Size(460,82);
		InstructionTableLayoutPanel.TabIndex=0;
		// 
		// InstructionJogLabel
		// 
		InstructionJogLabel.AutoSize=true;
		InstructionJogLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionTableLayoutPanel.SetColumnSpan(InstructionJogLabel,2);
		InstructionJogLabel.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionJogLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionJogLabel.Location=new System.Drawing.Point(3,0);
		InstructionJogLabel.Name="InstructionJogLabel";
		InstructionJogLabel.Size=new System.Drawing.Size(124,18);
		InstructionJogLabel.TabIndex=0;
		InstructionJogLabel.Text="JOG";
		InstructionJogLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// InstructionStepLabel
		// 
		InstructionStepLabel.AutoSize=true;
		InstructionStepLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionTableLayoutPanel.SetColumnSpan(InstructionStepLabel,2);
		InstructionStepLabel.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionStepLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionStepLabel.Location=new System.Drawing.Point(133,0);
		InstructionStepLabel.Name="InstructionStepLabel";
		InstructionStepLabel.Size=new System.Drawing.Size(124,18);
		InstructionStepLabel.TabIndex=1;
		InstructionStepLabel.Text="STEP";
		InstructionStepLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// InstructionPosiLabel
		// 
		InstructionPosiLabel.AutoSize=true;
		InstructionPosiLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionPosiLabel.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionPosiLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionPosiLabel.Location=new System.Drawing.Point(263,0);
		InstructionPosiLabel.Name="InstructionPosiLabel";
		InstructionPosiLabel.Size=new System.Drawing.Size(59,18);
		InstructionPosiLabel.TabIndex=2;
		InstructionPosiLabel.Text="POSI";
		InstructionPosiLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// InstructionZeroLabel
		// 
		InstructionZeroLabel.AutoSize=true;
		InstructionZeroLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionZeroLabel.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionZeroLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionZeroLabel.Location=new System.Drawing.Point(328,0);
		InstructionZeroLabel.Name="InstructionZeroLabel";
		InstructionZeroLabel.Size=new System.Drawing.Size(59,18);
		InstructionZeroLabel.TabIndex=3;
		InstructionZeroLabel.Text="HOME";
		InstructionZeroLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// InstructionStopLabel
		// 
		InstructionStopLabel.AutoSize=true;
		InstructionStopLabel.BackColor=System.Drawing.Color.Transparent;
		InstructionStopLabel.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionStopLabel.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionStopLabel.Location=new System.Drawing.Point(393,0);
		InstructionStopLabel.Name="InstructionStopLabel";
		InstructionStopLabel.Size=new System.Drawing.Size(64,18);
		InstructionStopLabel.TabIndex=4;
		InstructionStopLabel.Text="STOP";
		InstructionStopLabel.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
		// 
		// InstructionJogCCWButton
		// 
		InstructionJogCCWButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		InstructionJogCCWButton.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionJogCCWButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		InstructionJogCCWButton.FlatAppearance.BorderSize=0;
		InstructionJogCCWButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionJogCCWButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionJogCCWButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		InstructionJogCCWButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionJogCCWButton.Image=(System.Drawing.Image)resources.GetObject("InstructionJogCCWButton.Image");
		InstructionJogCCWButton.ImageAlign=System.Drawing.ContentAlignment.TopCenter;
		InstructionJogCCWButton.Location=new System.Drawing.Point(3,21);
		InstructionJogCCWButton.Name="InstructionJogCCWButton";
		InstructionJogCCWButton.Size=new System.Drawing.Size(59,58);
		InstructionJogCCWButton.TabIndex=5;
		InstructionJogCCWButton.Tag="";
		InstructionJogCCWButton.Text="CCW";
		InstructionJogCCWButton.TextAlign=System.Drawing.ContentAlignment.BottomLeft;
		InstructionJogCCWButton.TextImageRelation=System.Windows.Forms.TextImageRelation.ImageAboveText;
		InstructionJogCCWButton.UseVisualStyleBackColor=false;
		// 
		// InstructionJogCWButton
		// 
		InstructionJogCWButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		InstructionJogCWButton.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionJogCWButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		InstructionJogCWButton.FlatAppearance.BorderSize=0;
		InstructionJogCWButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionJogCWButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionJogCWButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		InstructionJogCWButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionJogCWButton.Image=(System.Drawing.Image)resources.GetObject("InstructionJogCWButton.Image");
		InstructionJogCWButton.ImageAlign=System.Drawing.ContentAlignment.TopCenter;
		InstructionJogCWButton.Location=new System.Drawing.Point(68,21);
		InstructionJogCWButton.Name="InstructionJogCWButton";
		InstructionJogCWButton.Size=new System.Drawing.Size(59,58);
		InstructionJogCWButton.TabIndex=6;
		InstructionJogCWButton.Tag="";
		InstructionJogCWButton.Text="CW";
		InstructionJogCWButton.TextAlign=System.Drawing.ContentAlignment.BottomRight;
		InstructionJogCWButton.TextImageRelation=System.Windows.Forms.TextImageRelation.ImageAboveText;
		InstructionJogCWButton.UseVisualStyleBackColor=false;
		// 
		// InstructionStepCCWButton
		// 
		InstructionStepCCWButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		InstructionStepCCWButton.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionStepCCWButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		InstructionStepCCWButton.FlatAppearance.BorderSize=0;
		InstructionStepCCWButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionStepCCWButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionStepCCWButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		InstructionStepCCWButton.Font=new System.Drawing.Font("Yu Gothic UI",20f,System.Drawing.FontStyle.Bold);
		InstructionStepCCWButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionStepCCWButton.Location=new System.Drawing.Point(133,21);
		InstructionStepCCWButton.Name="InstructionStepCCWButton";
		InstructionStepCCWButton.Size=new System.Drawing.Size(59,58);
		InstructionStepCCWButton.TabIndex=7;
		InstructionStepCCWButton.Tag="";
		InstructionStepCCWButton.Text="－";
		InstructionStepCCWButton.UseVisualStyleBackColor=false;
		// 
		// InstructionStepCWButton
		// 
		InstructionStepCWButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		InstructionStepCWButton.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionStepCWButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		InstructionStepCWButton.FlatAppearance.BorderSize=0;
		InstructionStepCWButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionStepCWButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionStepCWButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		InstructionStepCWButton.Font=new System.Drawing.Font("Yu Gothic UI",20f,System.Drawing.FontStyle.Bold);
		InstructionStepCWButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionStepCWButton.Location=new System.Drawing.Point(198,21);
		InstructionStepCWButton.Name="InstructionStepCWButton";
		InstructionStepCWButton.Size=new System.Drawing.Size(59,58);
		InstructionStepCWButton.TabIndex=8;
		InstructionStepCWButton.Tag="";
		InstructionStepCWButton.Text="＋";
		InstructionStepCWButton.UseVisualStyleBackColor=false;
		// 
		// InstructionPositionButton
		// 
		InstructionPositionButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		InstructionPositionButton.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionPositionButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		InstructionPositionButton.FlatAppearance.BorderSize=0;
		InstructionPositionButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionPositionButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionPositionButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		InstructionPositionButton.Font=new System.Drawing.Font("Yu Gothic UI",20f);
		InstructionPositionButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionPositionButton.Location=new System.Drawing.Point(263,21);
		InstructionPositionButton.Name="InstructionPositionButton";
		InstructionPositionButton.Size=new System.Drawing.Size(59,58);
		InstructionPositionButton.TabIndex=9;
		InstructionPositionButton.Tag="";
		InstructionPositionButton.Text="●";
		InstructionPositionButton.UseVisualStyleBackColor=false;
		// 
		// InstructionZeroButton
		// 
		InstructionZeroButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		InstructionZeroButton.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionZeroButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		InstructionZeroButton.FlatAppearance.BorderSize=0;
		InstructionZeroButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionZeroButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionZeroButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		InstructionZeroButton.Font=new System.Drawing.Font("Consolas",20f,System.Drawing.FontStyle.Bold);
		InstructionZeroButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionZeroButton.Location=new System.Drawing.Point(328,21);
		InstructionZeroButton.Name="InstructionZeroButton";
		InstructionZeroButton.Size=new System.Drawing.Size(59,58);
		InstructionZeroButton.TabIndex=10;
		InstructionZeroButton.Tag="";
		InstructionZeroButton.Text="0";
		InstructionZeroButton.UseVisualStyleBackColor=false;
		// 
		// InstructionStopButton
		// 
		InstructionStopButton.BackColor=System.Drawing.Color.FromArgb(247,250,252);
		InstructionStopButton.Dock=System.Windows.Forms.DockStyle.Fill;
		InstructionStopButton.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(30,57,74);
		InstructionStopButton.FlatAppearance.BorderSize=0;
		InstructionStopButton.FlatAppearance.MouseDownBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionStopButton.FlatAppearance.MouseOverBackColor=System.Drawing.Color.FromArgb(232,235,237);
		InstructionStopButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
		InstructionStopButton.Font=new System.Drawing.Font("Yu Gothic UI",20f);
		InstructionStopButton.ForeColor=System.Drawing.Color.FromArgb(32,32,32);
		InstructionStopButton.Location=new System.Drawing.Point(393,21);
		InstructionStopButton.Name="InstructionStopButton";
		InstructionStopButton.Size=new System.Drawing.Size(64,58);
		InstructionStopButton.TabIndex=11;
		InstructionStopButton.Tag="";
		InstructionStopButton.Text="■";
		InstructionStopButton.UseVisualStyleBackColor=false;
		// 
		// ControlView
		// 
		AutoScaleDimensions=new System.Drawing.SizeF(96f,96f);
		AutoScaleMode=System.Windows.Forms.AutoScaleMode.Dpi;
		BackColor=System.Drawing.Color.FromArgb(245,245,245);
		ClientSize=new System.Drawing.Size(490,210);
		Controls.Add(InstructionTableLayoutPanel);
		Controls.Add(JogHoldCheckBox);
		Controls.Add(AlarmChecker);
		Controls.Add(InpositionChecker);
		Controls.Add(DriverStatusTableLayoutPanel);
		Controls.Add(InstructionPositionUnitLabel);
		Controls.Add(InstructionPositionTextBox);
		Controls.Add(InstructionPositionLabel);
		Controls.Add(InstructionSpeedUnitLabel);
		Controls.Add(PercentSpeedTextBox);
		Controls.Add(InstructionSpeedLabel);
		Controls.Add(pnlHeader);
		FormBorderStyle=System.Windows.Forms.FormBorderStyle.None;
		MinimumSize=new System.Drawing.Size(490,210);
		Name="ControlView";
		TabText="Control";
		Text="Control";
		pnlHeader.ResumeLayout(false);
		DriverStatusTableLayoutPanel.ResumeLayout(false);
		DriverStatusTableLayoutPanel.PerformLayout();
		InstructionTableLayoutPanel.ResumeLayout(false);
		InstructionTableLayoutPanel.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}

	/// <summary>
	/// Application-wide message filter. Key down and key up messages, including the system-key
	/// variants, go to the view's handlers, and their return value decides whether the message is
	/// swallowed; all other messages pass through.
	/// </summary>
	private sealed class ShortcutFilter : IMessageFilter
	{
		/// <summary>
		/// Standard Win32 keyboard message ids.
		/// </summary>
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_KEYUP = 0x0101;
		private const int WM_SYSKEYDOWN = 0x0104;
		private const int WM_SYSKEYUP = 0x0105;

		/// <summary>
		/// Strong reference to the view; Application keeps the filter, and through it the view,
		/// until CleanupOnce removes it.
		/// </summary>
		private readonly ControlView _view;

		public ShortcutFilter(ControlView view)
		{
			_view=view;
		}

		public bool PreFilterMessage(ref Message m)
		{
			switch(m.Msg)
			{
				case WM_KEYDOWN:
				case WM_SYSKEYDOWN:
					return _view.HandleShortcutKeyDown(m);

				case WM_KEYUP:
				case WM_SYSKEYUP:
					return _view.HandleShortcutKeyUp(m);

				default:
					return false;
			}
		}
	}

	/// <summary>
	/// Non-null while registered; attach and detach both return early when there is nothing to do.
	/// </summary>
	private ShortcutFilter _shortcutFilter;

	private void AttachShortcutFilter()
	{
		if(_shortcutFilter!=null)
			return;

		_shortcutFilter=new ShortcutFilter(this);
		// The filter sees keyboard messages for every window this thread's message loop pumps, so
		// shortcuts work even when focus is elsewhere in the application.
		System.Windows.Forms.Application.AddMessageFilter(_shortcutFilter);
	}

	private void DetachShortcutFilter()
	{
		if(_shortcutFilter==null)
			return;

		try
		{
			System.Windows.Forms.Application.RemoveMessageFilter(_shortcutFilter);
		} catch
		{
		}

		_shortcutFilter=null;
	}
	/// <summary>
	/// On key down, only Ctrl+Shift+Left and Ctrl+Shift+Right act. Each starts a CCW or CW jog if
	/// its button is enabled, servo is on, no key jog is active and the message is not an
	/// auto-repeat. Both arrows return true under Ctrl+Shift, so repeats are swallowed too; other
	/// keys pass on.
	/// </summary>
	private bool HandleShortcutKeyDown(Message m)
	{
		if(IsDisposed)
			return false;

		// The low 16 bits of wParam hold the virtual-key code, which matches the Keys enum values.
		var keys = (Keys)(int)(m.WParam.ToInt64()&0xFFFF);

		// Ctrl+Shift のときだけ反応
		const Keys requiredModifiers = Keys.Control|Keys.Shift;
		if((ModifierKeys&requiredModifiers)!=requiredModifiers)
			return false;

		// キーリピートは無視
		// Mono sets bit 30 on every key down, so there a held key is kept from restarting the jog by _jogKeyDir alone.
		bool isRepeat = (m.LParam.ToInt64()&0x40000000)!=0 && Type.GetType("Mono.Runtime")==null;

		// isRepeat reads bit 30 of lParam, the previous key state, which is set on auto-repeat.
		switch(keys)
		{
			case Keys.Left:
				if(!isRepeat && _jogKeyDir==JogKeyDir.None)
				{
					if(InstructionJogCCWButton?.Enabled==true)
					{
						// Checked before _jogKeyDir is set, so a refused start leaves the key
						// state free.
						if(BlockedByServoOff())
							return true;

						_jogKeyDir=JogKeyDir.Ccw;
						// No button is passed, so there is no mouse capture; the matching key up
						// ends this jog.
						BeginJog(cw: false);
					}
				}
				return true;

			case Keys.Right:
				if(!isRepeat && _jogKeyDir==JogKeyDir.None)
				{
					if(InstructionJogCWButton?.Enabled==true)
					{
						if(BlockedByServoOff())
							return true;

						_jogKeyDir=JogKeyDir.Cw;
						BeginJog(cw: true);
					}
				}
				return true;
		}

		return false;
	}

	/// <summary>
	/// An arrow key up ends the keyboard jog of the same direction whatever the modifiers, so
	/// releasing Ctrl or Shift first still stops the motor. The other commands fire on key up and
	/// need Ctrl+Shift: S stop, O servo on, F servo off, C counter clear, R alarm reset, P
	/// position, Z home, plus and minus for steps. Each is gated on its button's Enabled state.
	/// </summary>
	private bool HandleShortcutKeyUp(Message m)
	{
		if(IsDisposed)
			return false;

		var keys = (Keys)(int)(m.WParam.ToInt64()&0xFFFF);

		// ジョグは修飾キーに関係なく停止させる
		switch(keys)
		{
			case Keys.Left:
				// A mismatched arrow falls through, so it can't end the other direction's jog.
				if(_jogKeyDir==JogKeyDir.Ccw)
				{
					_jogKeyDir=JogKeyDir.None;
					EndJog();
					return true;
				}
				break;

			case Keys.Right:
				if(_jogKeyDir==JogKeyDir.Cw)
				{
					_jogKeyDir=JogKeyDir.None;
					EndJog();
					return true;
				}
				break;
		}

		// 以降は従来どおり Ctrl+Shift 必須
		const Keys requiredModifiers = Keys.Control|Keys.Shift;
		if((ModifierKeys&requiredModifiers)!=requiredModifiers)
			return false;

		switch(keys)
		{
			case Keys.S:
				FireStopShortcut();
				return true;

			case Keys.O:
				if(ServoButton?.Enabled==true)
					DoServoOnShortcut();
				return true;

			case Keys.F:
				if(ServoButton?.Enabled==true)
					DoServoOffShortcut();
				return true;

			case Keys.C:
				if(CounterClearButton?.Enabled==true)
					_ = DoCounterClear();
				return true;

			case Keys.R:
				if(AlarmResetButton?.Enabled==true)
					_ = DoAlarmReset();
				return true;

			// These shortcuts also check the servo state here and show a dialog when servo is off.
			case Keys.P:
				if(InstructionPositionButton?.Enabled==true && !BlockedByServoOff())
					_ = DoPositionMove();
				return true;

			case Keys.Z:
				if(InstructionZeroButton?.Enabled==true && !BlockedByServoOff())
					_ = DoHome();
				return true;

			case Keys.Oemplus:
			case Keys.Add:
				if(InstructionStepCWButton?.Enabled==true && !BlockedByServoOff())
					_ = DoStepCw();
				return true;

			case Keys.OemMinus:
			case Keys.Subtract:
				if(InstructionStepCCWButton?.Enabled==true && !BlockedByServoOff())
					_ = DoStepCcw();
				return true;
		}

		return false;
	}

	/// <summary>
	/// Returns false when servo is on; otherwise it shows the servo-off error dialog and returns
	/// true.
	/// </summary>
	private bool BlockedByServoOff()
	{
		if(_vm.ServoOn)
			return false;

		MessageBox.Show(
			this,
			TalteVik.Domain.Language.AppText.Err_Control_ServoOff,
			TalteVik.Domain.Language.AppText.Dialog_Title_Control,
			MessageBoxButtons.OK,
			MessageBoxIcon.Error);

		return true;
	}
	/// <summary>
	/// Ends any keyboard jog with a forced stop first, then sends STOP if its button is enabled;
	/// the jog stop goes out even when STOP is disabled.
	/// </summary>
	private void FireStopShortcut()
	{
		// ショートカットのSTOPは「止める」意図なので、ジョグ押下中なら即 STOP に統合する
		if(_jogKeyDir!=JogKeyDir.None)
		{
			_jogKeyDir=JogKeyDir.None;
			EndJog(forceStop: true);
		}

		if(InstructionStopButton?.Enabled!=true)
			return;

		_ = DoStop();
	}

	/// <summary>
	/// ConfirmServoOnGate receives the current servo state and can cancel the toggle before
	/// anything is sent.
	/// </summary>
	private async Task DoServoToggle()
	{
		if(!ConfirmServoOnGate(_vm.ServoOn))
			return;

		await RunAsync(() => _vm.ToggleServoAsync(),allowWhenBusy: false);
	}

	/// <summary>
	/// The O and F shortcuts toggle only when the state differs, so pressing O with servo already
	/// on does nothing.
	/// </summary>
	private Task DoServoOnShortcut()
	{
		if(!_vm.ServoOn)
			return DoServoToggle();

		return Task.CompletedTask;
	}

	private Task DoServoOffShortcut()
	{
		if(_vm.ServoOn)
			return DoServoToggle();

		return Task.CompletedTask;
	}

	/// <summary>
	/// Of these commands, only STOP runs while the view model is busy.
	/// </summary>
	private Task DoCounterClear() => RunAsync(() => _vm.CounterClearAsync(),allowWhenBusy: false);

	private Task DoAlarmReset() => RunAsync(() => _vm.AlarmResetThenServoOffIfActiveAsync(),allowWhenBusy: false);

	private Task DoStop() => RunAsync(() => _vm.StopAsync(),allowWhenBusy: true);

	private Task DoHome() => RunAsync(() => _vm.HomeAsync(),allowWhenBusy: false);

	private Task DoPositionMove() => RunAsync(() => _vm.PositionMoveAsync(),allowWhenBusy: false);

	/// <summary>
	/// Step commands check jog and step permission first and show the view model's error text if
	/// refused.
	/// </summary>
	private async Task DoStepCw()
	{
		if(!EnsureCanUseJogStep())
			return;

		await RunAsync(() => _vm.StepCwAsync(),allowWhenBusy: false);
	}

	private async Task DoStepCcw()
	{
		if(!EnsureCanUseJogStep())
			return;

		await RunAsync(() => _vm.StepCcwAsync(),allowWhenBusy: false);
	}

	/// <summary>
	/// Returns true when token is non-blank and occurs in s, ignoring case; a blank token returns
	/// false.
	/// </summary>
	internal static bool wl(string s,string token)
	{
		if(string.IsNullOrWhiteSpace(token))
			return false;

		return s.Contains(token,StringComparison.OrdinalIgnoreCase);
	}

}
