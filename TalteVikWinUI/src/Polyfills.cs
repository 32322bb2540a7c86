/*
 * Members that net48 / Mono's framework and Mono's Windows Forms lack, added as C# 14 extension
 * members so the call sites stay as written: the base-library ones of .NET Core, and the control
 * members (DeviceDpi, PlaceholderText; LogicalToDeviceUnits on the dock panels below) that Mono's
 * Windows Forms does not have. DeviceDpi is read from the control's Graphics; PlaceholderText is
 * kept per text box and drawn in grey while the box is empty and unfocused.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TalteVik
{
    internal static class Polyfills
    {
        extension(Environment)
        {
            /// <summary>Milliseconds of a monotonic clock (Stopwatch), like .NET's TickCount64.</summary>
            public static long TickCount64 => (long)(Stopwatch.GetTimestamp() * (1000.0 / Stopwatch.Frequency));

            /// <summary>Path of the started executable (under Mono the entry assembly, not the mono binary).</summary>
            public static string? ProcessPath =>
                Assembly.GetEntryAssembly()?.Location is { Length: > 0 } path ? path : Application.ExecutablePath;
        }

        extension(ValueTask)
        {
            public static ValueTask CompletedTask => default;
        }

        extension(Control control)
        {
            /// <summary>The DPI of the display the control is on (96 when it cannot be read).</summary>
            public int DeviceDpi => DpiOf(control);
        }

        internal static int DpiOf(Control control)
        {
            try
            {
                using var g = control.CreateGraphics();
                return g.DpiX > 0 ? (int)Math.Round(g.DpiX) : 96;
            }
            catch
            {
                return 96;
            }
        }

        internal static int ScaleToDpi(Control control, int value) => (int)Math.Round(value * DpiOf(control) / 96.0);

        private static readonly ConditionalWeakTable<TextBox, string> s_placeholders = new();

        extension(TextBox box)
        {
            /// <summary>Grey hint shown while the box is empty and has no focus.</summary>
            public string PlaceholderText
            {
                get => s_placeholders.TryGetValue(box, out var text) ? text : "";
                set
                {
                    bool first = !s_placeholders.TryGetValue(box, out _);
                    s_placeholders.Remove(box);
                    s_placeholders.Add(box, value ?? "");
                    if (first)
                    {
                        // A TextBox does not raise Paint, so the hint is drawn by a small label laid
                        // over the box's client area, shown only while the box is empty and unfocused.
                        var hint = new Label
                        {
                            AutoSize = false,
                            BackColor = Color.Transparent,
                            ForeColor = SystemColors.GrayText,
                            TextAlign = ContentAlignment.MiddleLeft,
                            // Inset, so the box's own border (drawn in its client area under Mono) stays visible.
                            Bounds = Rectangle.Inflate(box.ClientRectangle, -2, -2),
                            Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom,
                            Cursor = Cursors.IBeam,
                        };
                        hint.Click += (_, _) => box.Focus();
                        void Sync()
                        {
                            hint.Text = box.PlaceholderText;
                            hint.Font = box.Font;
                            hint.Visible = box.TextLength == 0 && !box.Focused;
                        }
                        // Mono leaves a child's old window mapped over the box when the box's handle is
                        // recreated (the theme sets BorderStyle right after creation), and that window then
                        // takes the clicks and keys; so the hint joins the box after the creating message.
                        void Attach()
                        {
                            if (box.IsDisposed || hint.Parent != null) return;
                            hint.Bounds = Rectangle.Inflate(box.ClientRectangle, -2, -2);
                            box.Controls.Add(hint);
                            Sync();
                        }
                        if (box.IsHandleCreated) box.BeginInvoke((Action)Attach);
                        box.HandleCreated += (_, _) => box.BeginInvoke((Action)Attach);
                        box.TextChanged += (_, _) => Sync();
                        box.GotFocus += (_, _) => Sync();
                        box.LostFocus += (_, _) => Sync();
                        box.FontChanged += (_, _) => Sync();
                        Sync();
                    }
                    else
                    {
                        foreach (Control c in box.Controls)
                            if (c is Label l) l.Text = box.PlaceholderText;
                    }
                }
            }
        }
    }
}

namespace TalteVik.WinUI.Themes
{
    /// <summary>
    /// Panels read DeviceDpi and call LogicalToDeviceUnits by their simple names, which an
    /// extension member cannot answer, so the dock panel base class carries them.
    /// </summary>
    public partial class DockChildBase
    {
        public int DeviceDpi => Polyfills.DpiOf(this);

        public int LogicalToDeviceUnits(int value) => Polyfills.ScaleToDpi(this, value);
    }
}
