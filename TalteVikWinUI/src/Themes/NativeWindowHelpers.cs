/*
 * Small native-window helpers shared by the main form and the dock panels. DwmTitleBar colours a
 * window's own title bar and border through DWM attributes (dark mode flag, caption, text and
 * border colours from the palette's DwmTitleBar_* entries). NativeUser32 wraps the user32 calls
 * used to start a caption drag from a header control, and RedrawScope freezes a window's painting
 * (WM_SETREDRAW) around a bulk update, then repaints it. DoubleBufferHelper turns on double
 * buffering for a control tree. Where the native library is absent (as under Mono), DwmTitleBar
 * and RedrawScope leave the window as it is; the drag calls throw to their callers, which catch.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace TalteVik.WinUI.Themes
{
    public static class DwmTitleBar
    {
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        private const int DWMWA_BORDER_COLOR = 34;
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

        /// <summary>
        /// Called from theme passes that do not catch, so a missing DWM leaves the title bar as it is.
        /// </summary>
        public static void Apply(IntPtr hwnd, UiTheme theme, UiThemePalette palette)
        {
            if (hwnd == IntPtr.Zero || palette == null) return;
            try
            {
                int dark = theme == UiTheme.Dark ? 1 : 0;
                DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref dark, sizeof(int));
                int caption = ColorTranslator.ToWin32(palette.DwmTitleBar_Back);
                DwmSetWindowAttribute(hwnd, DWMWA_CAPTION_COLOR, ref caption, sizeof(int));
                int text = ColorTranslator.ToWin32(palette.DwmTitleBar_Text);
                DwmSetWindowAttribute(hwnd, DWMWA_TEXT_COLOR, ref text, sizeof(int));
                int border = ColorTranslator.ToWin32(palette.DwmTitleBar_Border);
                DwmSetWindowAttribute(hwnd, DWMWA_BORDER_COLOR, ref border, sizeof(int));
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
        }
    }

    public static class NativeUser32
    {
        private const int WM_SETREDRAW = 0x000B;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Stops the target from painting until disposed; then painting is turned back on and the
        /// whole target, children included, is repainted once.
        /// </summary>
        public sealed class RedrawScope : IDisposable
        {
            private readonly Control? _target;
            private readonly bool _frozen;

            public RedrawScope(Control target)
            {
                _target = target;
                if (target == null || target.IsDisposed || !target.IsHandleCreated) return;
                try
                {
                    SendMessage(target.Handle, WM_SETREDRAW, 0, 0);
                    _frozen = true;
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                }
            }

            public void Dispose()
            {
                var t = _target;
                if (t == null || t.IsDisposed || !t.IsHandleCreated) return;
                if (_frozen)
                {
                    try { SendMessage(t.Handle, WM_SETREDRAW, 1, 0); }
                    catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) { }
                }
                t.Invalidate(true);
            }
        }
    }

    public static class DoubleBufferHelper
    {
        private static readonly PropertyInfo? s_doubleBuffered =
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Sets the protected DoubleBuffered flag on root and every control below it.</summary>
        public static void EnableRecursive(Control root)
        {
            if (root == null || s_doubleBuffered == null) return;
            s_doubleBuffered.SetValue(root, true, null);
            foreach (Control c in root.Controls)
                EnableRecursive(c);
        }
    }
}
