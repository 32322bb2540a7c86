using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

using TalteVik.Domain.Language;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Properties;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views
{
    public class AboutView : DockChildBase
    {
        /// <summary>
        /// These three are set only in the constructor, so running ApplyUiTextCore again changes
        /// only the localized parts around them.
        /// </summary>
        private readonly string _productTitle;
        private readonly string _productVersion;
        private readonly string _productCopyright;

        public AboutView(Icon appIcon)
        {
            // This must come first, because the lines below use picIcon and btnOk, which it
            // creates.
            InitializeComponent();

            // Float is the only allowed area, and the user cannot drag the view to dock it, so it
            // stays in its own float window.
            DockAreas = DockAreas.Float;
            ShowHint = DockState.Float;
            DockHandler.AllowEndUserDocking = false;

            (_productTitle, _productVersion, _productCopyright) = ReadStaticInfo();

            // ------------------------------------------------
            // About に表示される情報は単一の情報源を使用する
            // ------------------------------------------------
            
            picIcon.SizeMode = PictureBoxSizeMode.Zoom;
            // A null icon falls back to the system application icon, so BuildStaticIconImage never
            // calls ToBitmap on null; Dispose disposes the resulting image.
            picIcon.Image = BuildStaticIconImage(appIcon ?? SystemIcons.Application);


            // ------------------------------------------------
            // OK クリック
            // ------------------------------------------------
            btnOk.Click += (_, __) => { Close(); };
        }


        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // PrepareFloatWindow returns quietly when there is no float window, so this call is
            // harmless if the view is not floating.
            PrepareFloatWindow();
        }

        protected override void OnDockStateChanged(EventArgs e)
        {
            base.OnDockStateChanged(e);
            if (DockState != DockState.Float)
            {
                return;
            }

            // Restyling on every change back to Float, and not only at first show, covers
            // whichever float window holds the view at that moment.
            PrepareFloatWindow();
        }

        protected override void ApplyUiTextCore()
        {
            btnOk.Text = AppText.Common_Button_OK;

            lblTitle.Text = _productTitle;
            lblVersion.Text = string.Format(System.Globalization.CultureInfo.CurrentUICulture, UiText.AboutView_Version_Format, _productVersion);
            lblCopyright.Text = _productCopyright;
            lblDescription.Text = UiText.AboutView_Description;

            Text = UiText.AboutView_WindowTitle;
        }

        private void PrepareFloatWindow()
        {
            // If any link in the chain is missing, fw is null and styling is skipped.
            var fw = DockHandler?.FloatPane?.FloatWindow;
            if (fw == null || fw.IsDisposed)
            {
                return;
            }

            // Hiding the maximize and minimize boxes, fixing the border and hiding the grip
            // together stop the user from resizing the float window.
            fw.MaximizeBox = false;
            fw.MinimizeBox = false;
            fw.FormBorderStyle = FormBorderStyle.FixedSingle;
            fw.SizeGripStyle = SizeGripStyle.Hide;

            // The title bar is themed only when the float window already has a handle; otherwise
            // that step waits for the next call.
            if (fw.IsHandleCreated)
            {
                var theme = ThemeHub.Instance;
                DwmTitleBar.Apply(fw.Handle, theme.Current, theme.Palette);
            }
        }

        // ------------------------------------------------
        // バージョン情報/アプリ名/著作権は単一の情報源を使用し、About 側の資産（文字列/リソース）を持たない
        // ------------------------------------------------
        private static (string Title, string Version, string Copyright) ReadStaticInfo()
        {
            // ProcessPath can be null or empty, so Application.ExecutablePath is the fallback. If
            // reading version info throws, v stays null and every field below falls back to
            // Application values or an empty string.
            string exePath = Environment.ProcessPath;
            if (string.IsNullOrWhiteSpace(exePath))
            {
                exePath = Application.ExecutablePath;
            }

            System.Diagnostics.FileVersionInfo v = null;
            if (!string.IsNullOrWhiteSpace(exePath))
            {
                try
                {
                    v = System.Diagnostics.FileVersionInfo.GetVersionInfo(exePath);
                }
                catch
                {
                    // ignore
                }
            }

            string title = string.IsNullOrWhiteSpace(v?.ProductName) ? (Application.ProductName ?? "") : v.ProductName;
            // The file version is preferred over Application.ProductVersion, and an empty string
            // is the last fallback, so version is never null.
            string rawVersion = string.IsNullOrWhiteSpace(v?.FileVersion) ? (Application.ProductVersion ?? "") : v.FileVersion;

            string version = rawVersion;
            version = TrimTrailingZeros(version);

            // Example: legal "(c) X" with company "X" gives only the legal text, because it
            // already contains the company. With company "Y", the two are joined by a full-width
            // space.
            string legal = v?.LegalCopyright ?? "";
            string company = v?.CompanyName ?? "";
            string copyright;
            if (string.IsNullOrWhiteSpace(legal))
            {
                copyright = company.Trim();
            }
            else if (string.IsNullOrWhiteSpace(company))
            {
                copyright = legal.Trim();
            }
            else if (legal.Contains(company, StringComparison.OrdinalIgnoreCase))
            {
                copyright = legal.Trim();
            }
            else
            {
                copyright = legal.Trim() + "　" + company.Trim();
            }

            return (title, version, copyright);
        }

        private static string TrimTrailingZeros(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return s;
            }

            // Counting the dots lets the loop keep at least two version parts.
            int c = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '.')
                {
                    c++;
                }
            }

            while (c > 1 && s.EndsWith(".0", StringComparison.Ordinal))
            {
                s = s.Substring(0, s.Length - 2);
                c--;
            }

            return s;
        }

        private static Image BuildStaticIconImage(Icon appIcon)
        {
            try
            {
                // A bitmap named "icon" in the project resources takes priority over the passed
                // icon. Lookup errors are ignored, and the passed icon is converted instead.
                if (Resources.ResourceManager.GetObject("icon") is Bitmap bmp)
                {
                    return bmp;
                }
            }
            catch
            {
                // ignore
            }

            // This is reached when no "icon" bitmap is found or when the lookup throws.
            return appIcon.ToBitmap();
        }
        protected override void Dispose(bool disposing)
        {
            // On the finalizer path, managed controls and the image are not touched; only the base
            // cleanup runs.
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }

            // ------------------------------------------------
            // UI スレッド以外で Dispose された場合は UI スレッドへ委譲
            // ------------------------------------------------
            if (!IsInDesignMode && IsHandleCreated && InvokeRequired)
            {
                // Off the UI thread, disposal is posted with BeginInvoke and this call returns
                // before it runs. Exceptions from posting or from the posted disposal are
                // swallowed.
                try
                {
                    BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // The order matches the inline path below: components, then the icon
                            // image, then the base form.
                            components?.Dispose();
                            picIcon?.Image?.Dispose();
                            base.Dispose(true);
                        }
                        catch
                        {
                        }
                    }));
                }
                catch
                {
                }

                return;
            }

            // ------------------------------------------------
            // UI スレッドでの破棄処理
            // ------------------------------------------------
            components?.Dispose();
            picIcon?.Image?.Dispose();
            base.Dispose(true);
        }
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel layoutRoot;
        private PictureBox picIcon;
        private Label lblTitle;
        private Label lblVersion;
        private Label lblCopyright;
        private Label lblDescription;
        private FlowLayoutPanel pnlButtons;
        private Button btnOk;



        /// <summary>
        /// Two-column table: the icon spans the first four rows, and the percent row gives the
        /// description the leftover height, with an ellipsis if the text overflows. The OK button
        /// flows right to left in the last row.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutView));
            this.layoutRoot = new TableLayoutPanel();
            this.picIcon = new PictureBox();
            this.lblTitle = new Label();
            this.lblVersion = new Label();
            this.lblCopyright = new Label();
            this.lblDescription = new Label();
            this.pnlButtons = new FlowLayoutPanel();
            this.btnOk = new Button();
            this.layoutRoot.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutRoot
            // 
            this.layoutRoot.BackColor = Color.FromArgb(245, 245, 245);
            this.layoutRoot.ColumnCount = 2;
            this.layoutRoot.ColumnStyles.Add(new ColumnStyle());
            this.layoutRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.layoutRoot.Controls.Add(this.picIcon, 0, 0);
            this.layoutRoot.Controls.Add(this.lblTitle, 1, 0);
            this.layoutRoot.Controls.Add(this.lblVersion, 1, 1);
            this.layoutRoot.Controls.Add(this.lblCopyright, 1, 2);
            this.layoutRoot.Controls.Add(this.lblDescription, 1, 3);
            this.layoutRoot.Controls.Add(this.pnlButtons, 1, 4);
            this.layoutRoot.Dock = DockStyle.Fill;
            this.layoutRoot.ForeColor = Color.FromArgb(32, 32, 32);
            this.layoutRoot.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
            this.layoutRoot.Location = new Point(0, 0);
            this.layoutRoot.Name = "layoutRoot";
            this.layoutRoot.Padding = new Padding(12);
            this.layoutRoot.RowCount = 5;
            this.layoutRoot.RowStyles.Add(new RowStyle());
            this.layoutRoot.RowStyles.Add(new RowStyle());
            this.layoutRoot.RowStyles.Add(new RowStyle());
            this.layoutRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.layoutRoot.RowStyles.Add(new RowStyle());
            this.layoutRoot.Size = new Size(500, 220);
            this.layoutRoot.TabIndex = 0;
            // 
            // picIcon
            // 
            this.picIcon.Dock = DockStyle.Fill;
            this.picIcon.ForeColor = Color.FromArgb(32, 32, 32);
            this.picIcon.Location = new Point(12, 12);
            this.picIcon.Margin = new Padding(0, 0, 12, 0);
            this.picIcon.MinimumSize = new Size(72, 72);
            this.picIcon.Name = "picIcon";
            this.layoutRoot.SetRowSpan(this.picIcon, 4);
            this.picIcon.Size = new Size(100, 152);
            this.picIcon.SizeMode = PictureBoxSizeMode.Zoom;
            this.picIcon.TabIndex = 0;
            this.picIcon.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.BackColor = Color.Transparent;
            this.lblTitle.Dock = DockStyle.Fill;
            this.lblTitle.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.FromArgb(32, 32, 32);
            this.lblTitle.Location = new Point(124, 12);
            this.lblTitle.Margin = new Padding(0, 0, 0, 4);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(364, 25);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.BackColor = Color.Transparent;
            this.lblVersion.Dock = DockStyle.Fill;
            this.lblVersion.ForeColor = Color.FromArgb(32, 32, 32);
            this.lblVersion.Location = new Point(124, 41);
            this.lblVersion.Margin = new Padding(0, 0, 0, 2);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(364, 20);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblCopyright
            // 
            this.lblCopyright.AutoSize = true;
            this.lblCopyright.BackColor = Color.Transparent;
            this.lblCopyright.Dock = DockStyle.Fill;
            this.lblCopyright.ForeColor = Color.FromArgb(32, 32, 32);
            this.lblCopyright.Location = new Point(124, 63);
            this.lblCopyright.Margin = new Padding(0, 0, 0, 4);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new Size(364, 20);
            this.lblCopyright.TabIndex = 3;
            this.lblCopyright.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblDescription
            // 
			this.lblDescription.AutoEllipsis = true;
            this.lblDescription.BackColor = Color.Transparent;
            this.lblDescription.Dock = DockStyle.Fill;
            this.lblDescription.ForeColor = Color.FromArgb(32, 32, 32);
            this.lblDescription.Location = new Point(124, 91);
            this.lblDescription.Margin = new Padding(0, 4, 0, 0);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(364, 73);
            this.lblDescription.TabIndex = 4;
            // 
            // pnlButtons
            // 
            this.pnlButtons.AutoSize = true;
            this.pnlButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pnlButtons.Controls.Add(this.btnOk);
            this.pnlButtons.Dock = DockStyle.Fill;
            this.pnlButtons.FlowDirection = FlowDirection.RightToLeft;
            this.pnlButtons.Location = new Point(124, 172);
            this.pnlButtons.Margin = new Padding(0, 8, 0, 0);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new Size(364, 36);
            this.pnlButtons.TabIndex = 5;
            this.pnlButtons.WrapContents = false;
            // 
            // btnOk
            // 
            this.btnOk.AutoSize = true;
            this.btnOk.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnOk.BackColor = Color.FromArgb(247, 250, 252);
            this.btnOk.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            this.btnOk.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            this.btnOk.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            this.btnOk.FlatStyle = FlatStyle.Flat;
            this.btnOk.ForeColor = Color.FromArgb(32, 32, 32);
            this.btnOk.Location = new Point(299, 0);
            this.btnOk.Margin = new Padding(0);
            this.btnOk.Name = "btnOk";
            this.btnOk.Padding = new Padding(12, 2, 12, 2);
            this.btnOk.Size = new Size(65, 36);
            this.btnOk.TabIndex = 0;
            this.btnOk.Tag = "theme:border=always";
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = false;
            // 
            // AboutView
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(500, 220);
            this.Controls.Add(this.layoutRoot);
            this.Font = new Font("Segoe UI", 11F);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "AboutView";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.layoutRoot.ResumeLayout(false);
            this.layoutRoot.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
