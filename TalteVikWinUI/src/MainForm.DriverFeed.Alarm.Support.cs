/*
 * Lazily builds the shared driver feeds and shows an alarm popup when the driver reports an alarm.
 * The graph stream feed is built first and reused by the snapshot feed, and both read
 * `_conSession` through its connection info and event interfaces. Creating the snapshot feed also
 * subscribes the alarm popup handler, once for the form's lifetime. The handler opens the alarm
 * view only when the alarm state goes from inactive to active while online. Smaller helpers track
 * the program and about views, apply the toolbar theme and toggle maximize.
 */
using System;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Infrastructure.Feeds;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;
using TalteVik.WinUI.Views;
using System.Windows.Forms;
using System.Threading;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.WinUI
{
    partial class MainForm
    {
        private void ProgramView_Disposed(object? sender, EventArgs e)
        {
            // Only the current view may clear the field, so a late Disposed from an older view
            // cannot null a newer one.
            if (sender is not ProgramView v) return;
            if (ReferenceEquals(_programView, v))
                _programView = null;
        }

        private void TryAttachProgramSnapshotFeed(ProgramViewModel vm)
        {
            try
            {
                // Creating the feed here also wires the alarm popup as a side effect.
                var feed = EnsureDriverSnapshotFeed();
                vm.AttachSnapshotFeed(feed);
            }
            catch
            {
                // ignore
            }
        }
        private void ShowAboutView()
        {
            if (IsDisposed) return;

            System.Drawing.Icon? appIcon;
            try
            {
                appIcon = this.Icon ?? System.Drawing.SystemIcons.Application;
            }
            catch
            {
                appIcon = System.Drawing.SystemIcons.Application;
            }

            if (_aboutView == null || _aboutView.IsDisposed)
            {
                // HideOnClose keeps the view alive for reuse, and the Disposed handler clears the
                // field so the next call builds a new one.
                _aboutView = new AboutView(appIcon!) { HideOnClose = true };
                _aboutView.Disposed += (_, __) => _aboutView = null;
            }

            ShowOrActivate(_aboutView);
        }
        private IGraphStreamFeed EnsureMc200GFeed()
        {
            // Built once and cached, so every caller shares one feed; the casts throw
            // InvalidCastException if `_conSession` lacks either interface.
            if (_mc200GFeed != null) return _mc200GFeed;

            _mc200GFeed = new GraphStreamFeed(
                info: (IConnectionInfoSource)_conSession,
                events: (IConnectionEventSource)_conSession);

            return _mc200GFeed;
        }

        private IDriverSnapshotFeed EnsureDriverSnapshotFeed()
        {
            if (_driverSnapshotFeed != null) return _driverSnapshotFeed;

            // The graph feed must exist first because the snapshot feed is built on top of it.
            var gfeed = EnsureMc200GFeed();

            _driverSnapshotFeed = new DriverSnapshotFeed(
                info: (IConnectionInfoSource)_conSession,
                events: (IConnectionEventSource)_conSession,
                worker: _comWorker,
                graphFeed: gfeed);

            EnsureAlarmAutoPopupWired(_driverSnapshotFeed);
            return _driverSnapshotFeed;
        }

        private void EnsureAlarmAutoPopupWired(IDriverSnapshotFeed feed)
        {
            // Exchange stores 1 and returns the old value, so only the first caller subscribes and
            // repeated calls add no duplicate handler.
            if (Interlocked.Exchange(ref _atomic.AlarmAutoWired, 1) != 0) return;
            feed.SnapshotUpdated += OnSnapshotUpdated_AutoAlarmPopup;
        }

        private void OnSnapshotUpdated_AutoAlarmPopup(Domain.ValueObjects.Drivers.DriverSnapshot snap)
        {
            if (!_isOnline) return;
            if (_suppressAlarmPopupDuringApply) return;
            var nowActive = IsAlarmActive(snap) ? 1 : 0;
            // Edge detection: for snapshots active, active, inactive, active, prev comes back 0,
            // 1, 1, 0, so only the first and fourth open a popup. The early returns above leave
            // the stored state untouched.
            var prev = Interlocked.Exchange(ref _atomic.AlarmPrevActive, nowActive);

            // 0 -> 1 时弹窗（如已有 AlarmView 打开则跳过）
            if (nowActive == 1 && prev != 1)
            {
                Ui(() =>
                {
                    // Checked inside the callback, because the form may close or an alarm view may
                    // open before it runs.
                    if (IsDisposed) return;
                    if (IsAlarmViewVisible()) return; // 已打开时不重复弹
                    ShowAlarmView();
                });
            }
        }

        private static bool IsAlarmActive(Domain.ValueObjects.Drivers.DriverSnapshot? snap)
        {
            if (snap == null) return false;
            // A null WarningOn counts as off; either flag alone makes the alarm active.
            return snap.IsAlarmActive || (snap.WarningOn ?? false);
        }

        internal static void ApplyToolStripThemeSafe(ToolStrip? ts)
        {
            if (ts == null) return;
            try
            {
                ThemeStylers.ApplyToolStripTheme(ts, ThemeHub.Instance);
            }
            catch
            {
            }
        }
        private void ToggleMaximize(object? sender, EventArgs __)
        {
            WindowState = (WindowState == FormWindowState.Maximized)
                ? FormWindowState.Normal
                : FormWindowState.Maximized;
        }
    }
}
