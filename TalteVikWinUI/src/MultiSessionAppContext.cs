/*
 * Hosts every connection window of the app in one ApplicationContext: the constructor creates the
 * first pooled session and its window, and each window opened later gets its own session from the
 * same pool. Closing a window removes its session, hands MainForm to another open window, and when
 * none are left disposes the pool and ends the message loop. After the first window is shown, one
 * update check runs; its result is posted to the UI thread, filtered by the stored skip or remind
 * state, and shown in a custom dialog whose buttons write that state to a small key=value file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Reflection;
using AutoUpdaterDotNET;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Services;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;

namespace TalteVik.WinUI
{
	/// <summary>
	/// 複数セッションをホストする ApplicationContext。
	/// Exit は全セッション破棄後に行う。
	/// </summary>
	public sealed class MultiSessionAppContext : ApplicationContext
	{
		/// <summary>
		/// Shared by all windows; each window's session is added before the window is built and
		/// removed after it closes.
		/// </summary>
		private readonly ConnectionSessionPool _fleet;
		/// <summary>
		/// Update callbacks and continuations after ConfigureAwait(false) run off the UI thread, so
		/// their UI work is posted here.
		/// </summary>
		private readonly SynchronizationContext _uiCtx;
		/// <summary>
		/// Windows created and not yet through close handling; changed only with Interlocked
		/// because the decrement runs on a pool thread.
		/// </summary>
		private int _openMainCount;

		// AutoUpdater（アプリ全体1回のみ）
		private const string UpdateXmlUrl = "https://updates.example/releases/latest/download/update.xml";

		public MultiSessionAppContext()
		{
			// Falls back to a new WinForms context when none is installed yet on this thread.
			_uiCtx = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();

			_fleet = new ConnectionSessionPool(createSession: () =>
				new ConnectionSession(new SystemSerialPortDiscovery()));

			// The first window keeps its COM dialog flags false, unlike windows opened through
			// OpenNewSessionAsync.
			var sid = _fleet.AddDetached();
			var main = CreateMainForm(sid, openModelOnShown: false, closeSelfIfComCancelled: false, excludePortsInUseOnComDialog: false);

			// OnMainFormClosed is overridden empty, so closing this form alone does not end the
			// message loop.
			MainForm = main;
			main.Shown += OnMainFormShown;
			main.Show();
		}

		private void OnMainFormShown(object? sender, EventArgs e)
		{
			var form = sender as Form;
			if (form == null)
			{
				return;
			}

			// Unsubscribed first so the update check starts at most once for this form.
			form.Shown -= OnMainFormShown;

			// 表示後にアップデート確認（起動直後だと親が弱く、ダイアログが落ちることがある）
			AutoUpdater.SetOwner(form);
			AutoUpdater.RunUpdateAsAdmin = false;
			AutoUpdater.ReportErrors = false;
			AutoUpdater.ShowSkipButton = true;
			AutoUpdater.ShowRemindLaterButton = true;
			// Removing before adding keeps a single subscription if this handler ever runs again.
			AutoUpdater.CheckForUpdateEvent -= OnAutoUpdaterCheckForUpdate;
			AutoUpdater.CheckForUpdateEvent += OnAutoUpdaterCheckForUpdate;
			AutoUpdater.Start(UpdateXmlUrl);
		}

		private void OnAutoUpdaterCheckForUpdate(UpdateInfoEventArgs args)
		{
			// Each check below returns without a dialog; only an available, non-empty,
			// non-suppressed version reaches the dialog.
			_uiCtx.Post(_ =>
			{
				try
				{
					if (args == null)
					{
						return;
					}

					if (args.Error != null)
					{
						// ネットワーク失敗・XML不正などはサイレント（検索Ver=0.0.0.0 ダイアログを出さない）
						return;
					}

					if (!args.IsUpdateAvailable)
					{
						return;
					}

					// Skip and remind state is keyed by this string, so a blank version could not
					// be recorded.
					if (string.IsNullOrWhiteSpace(args.CurrentVersion))
					{
						return;
					}

					if (UpdateNoticeState.ShouldSuppress(args.CurrentVersion))
					{
						return;
					}

					ShowSafeUpdateDialog(args);
				}
				catch
				{
					// 通知側の UI 失敗はアプリ起動を阻害しない
				}
			}, null);
		}

		/// <summary>
		/// Each callback captures args, so Skip and Remind later record the exact version the
		/// dialog advertised.
		/// </summary>
		private void ShowSafeUpdateDialog(UpdateInfoEventArgs args)
		{
			var owner = GetBestOwner();

			using (var dlg = new SafeUpdateDialog(
				args: args,
				onUpdate: () => StartUpdateNow(args),
				onSkip: () => UpdateNoticeState.SetSkip(args.CurrentVersion),
				onRemindLater: (amount, unit) => UpdateNoticeState.SetRemindLater(args.CurrentVersion, amount, unit)
			))
			{
				// The owner may be disposed between lookup and display; then the dialog opens
				// without one.
				if (owner != null && !owner.IsDisposed)
				{
					dlg.ShowDialog(owner);
				}
				else
				{
					dlg.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Returns the first visible, undisposed form in Application.OpenForms order, or null if
		/// there is none or enumeration throws.
		/// </summary>
		private static Form? GetBestOwner()
		{
			try
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form == null)
					{
						continue;
					}

					if (form.IsDisposed)
					{
						continue;
					}

					if (!form.Visible)
					{
						continue;
					}

					return form;
				}
			}
			catch
			{
				// Ignore
			}

			return null;
		}

		private static void StartUpdateNow(UpdateInfoEventArgs args)
		{
			try
			{
				// Clearing first means any earlier skip or remind choice no longer applies once an
				// update is attempted.
				UpdateNoticeState.Clear();

				// When DownloadUpdate returns false the app simply keeps running; an exception
				// shows the warning box instead.
				if (AutoUpdater.DownloadUpdate(args))
				{
					ExitApplicationForUpdate();
				}
			}
			catch
			{
				MessageBox.Show(
					UiText.UpdateDialog_StartFailed_Text ?? "アップデートの開始に失敗しました。",
					UiText.UpdateDialog_StartFailed_Title ?? "アップデート",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Tries the library's non-public static Exit method through reflection; if it is missing
		/// or throws, Application.Exit is used, and Environment.Exit(0) if that throws too.
		/// </summary>
		private static void ExitApplicationForUpdate()
		{
			try
			{
				var mi = typeof(AutoUpdater).GetMethod("Exit", BindingFlags.Static | BindingFlags.NonPublic);
				if (mi != null)
				{
					mi.Invoke(null, null);
					return;
				}
			}
			catch
			{
				// reflection 失敗時はフォールバックへ
			}

			try
			{
				Application.Exit();
			}
			catch
			{
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Every window made here is counted and hooked for cleanup; openNewSession lets a window
		/// open sibling sessions.
		/// </summary>
		private MainForm CreateMainForm(
			Guid sessionId,
			bool openModelOnShown,
			bool closeSelfIfComCancelled = false,
			bool excludePortsInUseOnComDialog = false)
		{
			var form = new MainForm(
				openNewSessionAsync: () => OpenNewSessionAsync(),
				fleet: _fleet,
				sessionId: sessionId,
				openModelOnShown: openModelOnShown,
				closeSelfIfComCancelled: closeSelfIfComCancelled,
				excludePortsInUseOnComDialog: excludePortsInUseOnComDialog);

			Interlocked.Increment(ref _openMainCount);

			// The task is discarded; failures inside it are caught there.
			form.FormClosed += (_, __) => { _ = OnMainFormClosedAsync(form); };
			return form;
		}

		/// <summary>
		/// Left empty to stop the base class from ending the message loop when MainForm closes;
		/// OnMainFormClosedAsync decides that after counting.
		/// </summary>
		protected override void OnMainFormClosed(object? sender, EventArgs e)
		{
		}

		private async Task OnMainFormClosedAsync(MainForm form)
		{
			var sid = form.SessionId;
			try
			{
				// ConfigureAwait(false) means the rest runs on a pool thread, which is why the UI
				// work below is posted.
				await _fleet.RemoveAsync(sid).ConfigureAwait(false);
			}
			catch
			{
			}

			// Example: two windows give a count of 2; closing one leaves 1, so MainForm moves to
			// the other; closing that leaves 0, so the pool is disposed and the loop ends.
			if (Interlocked.Decrement(ref _openMainCount) > 0)
			{
				_uiCtx.Post(_ =>
				{
					// The closing form is skipped by reference because it can still be listed in
					// OpenForms.
					foreach (var f in Application.OpenForms)
					{
						if (f is MainForm mf && !mf.IsDisposed && !ReferenceEquals(mf, form))
						{
							MainForm = mf;
							break;
						}
					}
				}, null);
				return;
			}

			try
			{
				await _fleet.DisposeAsync().ConfigureAwait(false);
			}
			catch
			{
			}

			// MainForm still names the closed window; it is cleared first because Mono posts the
			// quit message to MainForm's window, which no longer exists.
			_uiCtx.Post(_ => { MainForm = null; ExitThread(); }, null);
		}

		public Task OpenNewSessionAsync()
		{
			var sid = _fleet.AddDetached();
			// Later windows close themselves if the COM dialog is cancelled and hide ports already
			// in use.
			var form = CreateMainForm(sid, openModelOnShown: false, closeSelfIfComCancelled: true, excludePortsInUseOnComDialog: true);
			try
			{
				form.Show();
			}
			catch
			{
			}

			// Works synchronously; the completed task just fits the openNewSession delegate.
			return Task.CompletedTask;
		}

		/// <summary>
		/// Modal update prompt with Update, optional Skip and Remind later, and Close; each button
		/// runs its callback before closing.
		/// </summary>
		private sealed class SafeUpdateDialog : Form
		{
			private readonly UpdateInfoEventArgs _args;
			private readonly Action _onUpdate;
			private readonly Action _onSkip;
			private readonly Action<int, RemindLaterUnit> _onRemindLater;

			/// <summary>
			/// Set only when the remind-later row is built; the click handler's fallbacks cover
			/// them being null.
			/// </summary>
			private NumericUpDown? _numLater;
			private ComboBox? _cmbLater;

			public SafeUpdateDialog(
				UpdateInfoEventArgs args,
				Action onUpdate,
				Action onSkip,
				Action<int, RemindLaterUnit> onRemindLater)
			{
				_args = args;
				_onUpdate = onUpdate;
				_onSkip = onSkip;
				_onRemindLater = onRemindLater;

				StartPosition = FormStartPosition.CenterParent;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				MinimizeBox = false;
				MaximizeBox = false;
				ShowInTaskbar = false;

				AutoScaleMode = AutoScaleMode.Font;
				Width = 560;
				Height = 360;
				MinimumSize = new System.Drawing.Size(560, 360);

				Text = UiText.UpdateDialog_Title ?? "アップデート";
				BuildUi();
			}

			private void BuildUi()
			{
				var root = new TableLayoutPanel
				{
					Dock = DockStyle.Fill,
					ColumnCount = 1,
					RowCount = 4,
					Padding = new Padding(14)
				};
				// Rows are title, version lines, a body that takes the remaining height, and the
				// close button.
				root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
				root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				Controls.Add(root);

				var title = new Label
				{
					AutoSize = true,
					Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold),
					Text = string.Format(UiText.UpdateDialog_NewVersionPrompt_Format ?? "新しいバージョン {0} があります。アップデートしますか？", _args.CurrentVersion)
				};
				root.Controls.Add(title, 0, 0);

				var verInfo = new Label
				{
					AutoSize = true,
					Margin = new Padding(0, 10, 0, 10),
					Text =
						string.Format(UiText.UpdateDialog_CurrentVersion_Format ?? "現在のバージョン: {0}", _args.InstalledVersion)
						+ "\r\n"
						+ string.Format(UiText.UpdateDialog_NewVersion_Format ?? "新しいバージョン: {0}", _args.CurrentVersion)
				};
				root.Controls.Add(verInfo, 0, 1);

				var bodyPanel = new TableLayoutPanel
				{
					Dock = DockStyle.Fill,
					ColumnCount = 3,
					RowCount = 3,
					Margin = Padding.Empty,
					Padding = Padding.Empty
				};
				// Equal percent columns around an auto-size column center the button rows
				// horizontally.
				bodyPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
				bodyPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
				bodyPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
				bodyPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				bodyPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				bodyPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
				root.Controls.Add(bodyPanel, 0, 2);

				var pnlToolbar = new FlowLayoutPanel
				{
					AutoSize = true,
					WrapContents = false,
					FlowDirection = FlowDirection.LeftToRight,
					Margin = new Padding(0, 8, 0, 0),
					Anchor = AnchorStyles.None
				};

				var btnUpdate = NewButton(UiText.UpdateDialog_Button_Update ?? "アップデート");
				btnUpdate.Click += (_, __) =>
				{
					_onUpdate();
					DialogResult = DialogResult.OK;
					Close();
				};
				pnlToolbar.Controls.Add(btnUpdate);

				// Both button flags are read from the static AutoUpdater settings set in
				// OnMainFormShown.
				if (AutoUpdater.ShowSkipButton)
				{
					var btnSkip = NewButton(UiText.UpdateDialog_Button_SkipVersion ?? "この版をスキップ");
					btnSkip.Click += (_, __) =>
					{
						_onSkip();
						DialogResult = DialogResult.Cancel;
						Close();
					};
					pnlToolbar.Controls.Add(btnSkip);
				}

				bodyPanel.Controls.Add(pnlToolbar, 1, 0);

				if (AutoUpdater.ShowRemindLaterButton)
				{
					var pnlBottom = new FlowLayoutPanel
					{
						AutoSize = true,
						WrapContents = false,
						FlowDirection = FlowDirection.LeftToRight,
						Margin = new Padding(0, 14, 0, 0),
						Anchor = AnchorStyles.None
					};

					var btnLater = NewButton(UiText.UpdateDialog_Button_Later ?? "あとで通知");
					btnLater.Click += (_, __) =>
					{
						// Example: 3 and Days gives a reminder three days from now; the fallbacks
						// of 1 and Hours match the controls' defaults.
						int amount = (int)(_numLater?.Value ?? 1);
						var unit = (_cmbLater?.SelectedItem as RemindLaterComboItem)?.Unit ?? RemindLaterUnit.Hours;
						_onRemindLater(amount, unit);
						DialogResult = DialogResult.Cancel;
						Close();
					};
					pnlBottom.Controls.Add(btnLater);

					// Limits the remind amount to 1 through 365.
					_numLater = new NumericUpDown
					{
						Minimum = 1,
						Maximum = 365,
						Value = 1,
						Width = 64,
						Margin = new Padding(8, 6, 8, 0)
					};
					pnlBottom.Controls.Add(_numLater);

					_cmbLater = new ComboBox
					{
						DropDownStyle = ComboBoxStyle.DropDownList,
						Width = 92,
						Margin = new Padding(0, 4, 0, 0)
					};
					_cmbLater.Items.Add(new RemindLaterComboItem(RemindLaterUnit.Minutes, UiText.UpdateDialog_RemindLater_Minutes ?? "分後"));
					_cmbLater.Items.Add(new RemindLaterComboItem(RemindLaterUnit.Hours, UiText.UpdateDialog_RemindLater_Hours ?? "時間後"));
					_cmbLater.Items.Add(new RemindLaterComboItem(RemindLaterUnit.Days, UiText.UpdateDialog_RemindLater_Days ?? "日後"));
					// Index 1 selects Hours as the default unit.
					_cmbLater.SelectedIndex = 1;
					pnlBottom.Controls.Add(_cmbLater);

					bodyPanel.Controls.Add(pnlBottom, 1, 1);
				}

				var pnlActions = new FlowLayoutPanel
				{
					Dock = DockStyle.Top,
					FlowDirection = FlowDirection.RightToLeft,
					AutoSize = true
				};
				root.Controls.Add(pnlActions, 0, 3);

				var btnClose = NewButton(UiText.UpdateDialog_Button_Close ?? "閉じる");
				btnClose.Click += (_, __) =>
				{
					DialogResult = DialogResult.Cancel;
					Close();
				};
				pnlActions.Controls.Add(btnClose);

				// Enter triggers Update; Esc closes without recording any choice, so the prompt
				// appears again next check.
				AcceptButton = btnUpdate;
				CancelButton = btnClose;
			}

			private static Button NewButton(string text)
			{
				return new Button
				{
					AutoSize = true,
					Padding = new Padding(12, 6, 12, 6),
					Margin = new Padding(0, 0, 8, 8),
					Text = text
				};
			}

			/// <summary>
			/// ToString supplies the text the combo box displays, while Unit carries the value.
			/// </summary>
			private sealed class RemindLaterComboItem
			{
				private readonly string _text;

				public RemindLaterComboItem(RemindLaterUnit unit, string text)
				{
					Unit = unit;
					_text = text;
				}

				public RemindLaterUnit Unit { get; }

				public override string ToString()
				{
					return _text;
				}
			}
		}
	}

	internal enum RemindLaterUnit
	{
		Minutes,
		Hours,
		Days
	}

	/// <summary>
	/// Keeps the skip or remind choice in a three-line key=value file; the setters leave only one
	/// of the two active, and every public method swallows its failures.
	/// </summary>
	internal static class UpdateNoticeState
	{
		private static string StateFilePath => AppDataPaths.UpdateNoticeStateFile;

		/// <summary>
		/// Suppresses when the skipped version matches ignoring case, or the remind version matches
		/// and its deadline is still ahead. Example: remind for 2.1 until ten minutes from now
		/// gives true; after that it gives false and the dialog returns.
		/// </summary>
		public static bool ShouldSuppress(string currentVersion)
		{
			try
			{
				var state = Load();
				if (state == null)
				{
					return false;
				}

				if (!string.IsNullOrWhiteSpace(state.SkipVersion))
				{
					if (string.Equals(state.SkipVersion, currentVersion, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}

				if (!string.IsNullOrWhiteSpace(state.RemindVersion))
				{
					if (state.RemindUntilUtc.HasValue)
					{
						if (string.Equals(state.RemindVersion, currentVersion, StringComparison.OrdinalIgnoreCase))
						{
							if (state.RemindUntilUtc.Value > DateTime.UtcNow)
							{
								return true;
							}
						}
					}
				}
			}
			catch
			{
				// 無視
			}

			return false;
		}

		public static void SetSkip(string currentVersion)
		{
			try
			{
				var state = Load() ?? new UpdateNoticeStateModel();
				state.SkipVersion = currentVersion;
				state.RemindVersion = null;
				state.RemindUntilUtc = null;
				Save(state);
			}
			catch
			{
				// 無視
			}
		}

		/// <summary>
		/// Amounts below 1 become 1, and an unknown unit counts as days; any exception, such as
		/// date overflow, is swallowed.
		/// </summary>
		public static void SetRemindLater(string currentVersion, int amount, RemindLaterUnit unit)
		{
			try
			{
				if (amount < 1)
				{
					amount = 1;
				}

				DateTime remindUntilUtc;
				switch (unit)
				{
					case RemindLaterUnit.Minutes:
						remindUntilUtc = DateTime.UtcNow.AddMinutes(amount);
						break;

					case RemindLaterUnit.Hours:
						remindUntilUtc = DateTime.UtcNow.AddHours(amount);
						break;

					case RemindLaterUnit.Days:
						remindUntilUtc = DateTime.UtcNow.AddDays(amount);
						break;

					default:
						remindUntilUtc = DateTime.UtcNow.AddDays(amount);
						break;
				}

				var state = Load() ?? new UpdateNoticeStateModel();
				state.SkipVersion = null;
				state.RemindVersion = currentVersion;
				state.RemindUntilUtc = remindUntilUtc;
				Save(state);
			}
			catch
			{
				// 無視
			}
		}

		/// <summary>
		/// Deleting the file removes both skip and remind state at once.
		/// </summary>
		public static void Clear()
		{
			try
			{
				if (System.IO.File.Exists(StateFilePath))
				{
					System.IO.File.Delete(StateFilePath);
				}
			}
			catch
			{
				// 無視
			}
		}

		/// <summary>
		/// A missing file gives null; unknown lines are ignored, an empty value yields an empty
		/// string that ShouldSuppress treats as unset, and read errors reach the caller's catch.
		/// </summary>
		private static UpdateNoticeStateModel? Load()
		{
			if (!System.IO.File.Exists(StateFilePath))
			{
				return null;
			}

			var lines = System.IO.File.ReadAllLines(StateFilePath, System.Text.Encoding.UTF8);
			var model = new UpdateNoticeStateModel();

			foreach (var line in lines)
			{
				if (line.StartsWith("SkipVersion=", StringComparison.Ordinal))
				{
					model.SkipVersion = line.Substring("SkipVersion=".Length);
					continue;
				}

				if (line.StartsWith("RemindVersion=", StringComparison.Ordinal))
				{
					model.RemindVersion = line.Substring("RemindVersion=".Length);
					continue;
				}

				if (line.StartsWith("RemindUntilUtc=", StringComparison.Ordinal))
				{
					var raw = line.Substring("RemindUntilUtc=".Length);
					DateTime dt;
					// RoundtripKind keeps the UTC marker written by the "O" format; an unparseable
					// value leaves the deadline null.
					if (DateTime.TryParse(raw, null, System.Globalization.DateTimeStyles.RoundtripKind, out dt))
					{
						model.RemindUntilUtc = dt.ToUniversalTime();
					}

					continue;
				}
			}

			return model;
		}

		/// <summary>
		/// All three keys are always written; a null value leaves the key with empty text.
		/// </summary>
		private static void Save(UpdateNoticeStateModel state)
		{
			AppDataPaths.EnsureBaseDir();

			var lines = new System.Collections.Generic.List<string>
			{
				"SkipVersion=" + state.SkipVersion,
				"RemindVersion=" + state.RemindVersion,
				"RemindUntilUtc=" + (state.RemindUntilUtc.HasValue ? state.RemindUntilUtc.Value.ToString("O") : null)
			};

			System.IO.File.WriteAllLines(StateFilePath, lines, System.Text.Encoding.UTF8);
		}

		private sealed class UpdateNoticeStateModel
		{
			public string? SkipVersion { get; set; }
			public string? RemindVersion { get; set; }
			public DateTime? RemindUntilUtc { get; set; }
		}
	}
}
