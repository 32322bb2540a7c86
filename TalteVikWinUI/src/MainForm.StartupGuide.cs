/*
 * Manages the startup help bubble and main-window hit testing. HelpFlowCoordinator positions,
 * shows, restyles and hides the guide through _helpHost. It keeps three shared fields
 * (_startupGuideAutoShown, _startupGuideDismissed, _startupGuideIgnoreDismissUntilTick) that are
 * read and written with Interlocked and Volatile, so callers on any thread see one state. A click
 * reaches DismissIfAutoShown, which checks those fields before DismissOnce hides the bubble.
 * HitTestTransparenter subclasses a child control so that hit tests over the resize grip fall
 * through to the window beneath it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI
{
    // =========================================================
    // MainForm
    // =========================================================
    public partial class MainForm : Form, IThemeAware
    {


        private sealed partial class HelpFlowCoordinator
        {
            // ------------------------------------------------
            // Update bubble position (relative to the dock panel)
            // ------------------------------------------------
            private void UpdateBubblePos()
            {
                // Converts a fixed offset from the dock panel's client origin into screen
                // coordinates, so the bubble follows the panel when the form moves. It returns
                // early when there is no live handle, because PointToScreen needs one.
                var dp = _o.dockPanel1;
                if (dp == null || dp.IsDisposed || !dp.IsHandleCreated)
                {
                    return;
                }

                Point p = dp.PointToScreen(new Point(StartupGuideBubbleOffsetX, StartupGuideBubbleOffsetY));
                _helpHost.UpdateStartupPosition(p);
            }

            // ------------------------------------------------
            // Refresh supporting language/theme (if shown without closing)
            // ------------------------------------------------
            public void RefreshTextIfAny()
            {
                _helpHost.ReloadTextIfVisible();
            }

            public void RefreshThemeIfAny()
            {
                var pal = UiThemeCatalog.BuildCommon(ThemeHub.Instance.Current);
                _helpHost.ApplyThemeIfVisible(pal);
            }

            // ------------------------------------------------
            // Centered display (for manual opening)
            // ------------------------------------------------
            public void ShowHelpGuide()
            {
                // The work runs through _o.Ui. The form bounds and handle let the guide center
                // over the form, and both cultures are read inside the lambda, so the guide gets
                // the ones current when it runs.
                _o.Ui(() =>
                {
                    if (_o.IsDisposed)
                    {
                        return;
                    }

                    var pal = UiThemeCatalog.BuildCommon(ThemeHub.Instance.Current);

                    var ui = System.Globalization.CultureInfo.CurrentCulture;
                    var msg = System.Globalization.CultureInfo.CurrentUICulture;

                    _helpHost.ShowHelpCentered(_o.Bounds, _o.Handle, pal, ui, msg);
                });
            }

            // ------------------------------------------------
            // Hide at startup (core implementation)
            // ------------------------------------------------
            public void HideStartupGuideCore()
            {
                // Clears only the auto-shown flag and leaves the dismissed flag as it is, so a
                // later DismissOnce can still run.
                Interlocked.Exchange(ref _startupGuideAutoShown, 0);
                _helpHost.HideStartup();
            }

            // ------------------------------------------------
            // Hide once only
            // ------------------------------------------------
            private void DismissOnce()
            {
                // Exchange returns the old value, so only the first caller sees 0 and goes on;
                // later or racing callers return at once.
                if (Interlocked.Exchange(ref _startupGuideDismissed, 1) != 0)
                {
                    return;
                }

                Interlocked.Exchange(ref _startupGuideAutoShown, 0);

                _o.Ui(HideStartupGuideCore);
            }

            // ------------------------------------------------
            // A click elsewhere hides non-modal ones (for both startup/manual)
            // ------------------------------------------------
            public void DismissIfAutoShown()
            {
                // Double-hide prevention
                if (Volatile.Read(ref _startupGuideDismissed) != 0)
                {
                    return;
                }

                if (Volatile.Read(ref _startupGuideAutoShown) == 0)
                {
                    return;
                }

                // Clicks inside the ignore window are dropped. With a deadline of 10500, a click
                // at tick 10300 returns here and one at 10501 dismisses. Interlocked.Read reads
                // the 64-bit tick in one piece.
                if (Environment.TickCount64 <= Interlocked.Read(ref _startupGuideIgnoreDismissUntilTick))
                {
                    return;
                }

                DismissOnce();
            }
        }

        /// <summary>
        /// Subclasses the target control's window and answers WM_NCHITTEST with HTTRANSPARENT over
        /// the resize grip, so Windows passes that hit test to the window beneath on the same
        /// thread.
        /// </summary>
        private sealed class HitTestTransparenter : NativeWindow, IDisposable
        {
            private const int WM_NCHITTEST = 0x0084;
            private const int HTTRANSPARENT = -1;

            private readonly MainForm _owner;
            private readonly Control _target;


            public HitTestTransparenter(MainForm owner, Control target)
            {
                _owner = owner;
                _target = target;

                // Listening to both handle events lets the subclass follow the control across
                // handle recreation. A handle that already exists is attached at once.
                _target.HandleCreated += Target_HandleCreated;
                _target.HandleDestroyed += Target_HandleDestroyed;

                if (_target.IsHandleCreated)
                {
                    AssignHandle(_target.Handle);
                }
            }

            private void Target_HandleCreated(object sender, EventArgs e)
            {
                // A NativeWindow holds only one handle, so the old one is released before the new
                // one is attached.
                ReleaseHandle();
                if (_target.IsHandleCreated)
                {
                    AssignHandle(_target.Handle);
                }
            }

            private void Target_HandleDestroyed(object sender, EventArgs e)
            {
                ReleaseHandle();
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_NCHITTEST && _owner.WindowState == FormWindowState.Normal)
                {
                    // The LED is checked before the grip, so it keeps normal hit testing where the
                    // two areas overlap. Both checks apply only in the Normal window state.
                    if (_owner.IsOnHeaderLedFromScreen(m.LParam))
                    {
                        base.WndProc(ref m);
                        return;
                    }

                    if (_owner.IsOnResizeGripFromScreen(m.LParam))
                    {
                        m.Result = (IntPtr)HTTRANSPARENT;
                        return;
                    }
                }

                base.WndProc(ref m);
            }


            public void Dispose()
            {
                ReleaseHandle();

                _target.HandleCreated -= Target_HandleCreated;
                _target.HandleDestroyed -= Target_HandleDestroyed;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Field order must match the native layout, since Sequential layout maps each POINT onto
        /// the unmanaged struct in declaration order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }


        private enum PowerResetUiStage
        {
            None = 0,
            PendingRequest = 1,
            ResetRequested = 2,
            PowerOffDetected = 3,
            PowerOnDetected = 4,
        }
    }
}
