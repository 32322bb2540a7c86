/*
 * The power-reset wizard shown during a model apply: it asks the operator to switch the driver
 * off and on again, with a running bar while the apply polls the driver for the power cycle. The
 * main window opens and closes it from the apply's progress reports. It is modeless, so the
 * apply's later reports keep arriving while it is open. Closing it by hand raises UserDismissed,
 * unless the close comes from code with SuppressDismissEvent set.
 */
using TalteVik.Domain.Language;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinForms.Views
{
    public sealed class PowerResetWizardForm : Form
    {
        private readonly Label _message;
        private readonly ProgressBar _wait;
        private readonly Button _close;

        /// <summary>Raised when the operator closes the wizard (button or window close).</summary>
        public event EventHandler? UserDismissed;

        /// <summary>Set before closing from code, so that close is not reported as the operator's.</summary>
        public bool SuppressDismissEvent { get; set; }

        public PowerResetWizardForm()
        {
            Text = AppText.Dialog_Title_PowerReset;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(440, 170);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(16) };
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            _message = new Label { Dock = DockStyle.Fill, Text = AppText.Dialog_PowerResetPlease, TextAlign = ContentAlignment.MiddleLeft };
            _wait = new ProgressBar { Dock = DockStyle.Top, Style = ProgressBarStyle.Marquee, Height = 14 };
            _close = new Button { Text = AppText.Common_Button_Close, AutoSize = true, Anchor = AnchorStyles.Right, Margin = new Padding(0, 10, 0, 0) };
            _close.Click += (_, __) => Close();

            layout.Controls.Add(_message, 0, 0);
            layout.Controls.Add(_wait, 0, 1);
            layout.Controls.Add(_close, 0, 2);
            Controls.Add(layout);
            CancelButton = _close;

            var p = ThemeHub.Instance.Palette;
            BackColor = p.ChildWorkspace;
            ForeColor = p.All_Fore;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (!SuppressDismissEvent)
                UserDismissed?.Invoke(this, EventArgs.Empty);
        }
    }
}
