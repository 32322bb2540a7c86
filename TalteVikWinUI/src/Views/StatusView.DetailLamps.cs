/*
 * Builds, fills and lays out pairs of square lamp labels and text labels inside the alarm and
 * limit-alarm group boxes, one pair per catalog definition that passes the filter for the view
 * model's firmware branch. Build is lazy. Updates that arrive while the lamps are not built
 * trigger the build only when `_detailVisible` is set. Both update entry points first compare the
 * current branch with `_lastBuiltBranch` and tear everything down on a mismatch, so the next
 * update rebuilds for the new branch. Lamp state comes from ANDing each definition's `Bit` with
 * the incoming masks. Layout places the first N items in a left column and the rest in a right
 * column, with every pixel size scaled from 96 DPI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq; // LINQ 확장 (Where, Sum 등)
using System.Windows.Forms;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;
using System.Threading; // Timer
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;
using TalteVik.Domain.StaticValues;
namespace TalteVik.WinUI.Views
{
    /// <summary>물리현재 상태_350(FormStatus350)과 동일한 패널 배치·알람 램프·수치 표시.</summary>
    public sealed partial class StatusView : DockChildBase
    {
        /// <summary>
        /// Detaches every lamp and text label from its parent, skipping null slots. It then resets
        /// the arrays and definition lists to empty, so any later loop bounded by their lengths
        /// does nothing. Clearing `_detailUiBuilt` lets `EnsureDetailUiBuilt` rebuild on the next
        /// update.
        /// </summary>
        private void TearDownDetailUi()
        {
            foreach (var c in _alarmChk)
            {
                c?.Parent?.Controls.Remove(c);
                c?.Dispose();
            }
            foreach (var t in _alarmTxt)
            {
                t?.Parent?.Controls.Remove(t);
                t?.Dispose();
            }
            foreach (var c in _limitChk)
            {
                c?.Parent?.Controls.Remove(c);
                c?.Dispose();
            }
            foreach (var t in _limitTxt)
            {
                t?.Parent?.Controls.Remove(t);
                t?.Dispose();
            }

            _alarmChk = Array.Empty<System.Windows.Forms.Label>();
            _alarmTxt = Array.Empty<System.Windows.Forms.Label>();
            _limitChk = Array.Empty<System.Windows.Forms.Label>();
            _limitTxt = Array.Empty<System.Windows.Forms.Label>();

            _activeAlarmDefs = Array.Empty<AlarmDefinitionCatalog.Def>();
            _activeLimitDefs = Array.Empty<AlarmDefinitionCatalog.Def>();

            _detailUiBuilt = false;
        }

        /// <summary>
        /// Tears down only when the UI is built, a view model exists, and its branch differs from
        /// the one recorded at build time.
        /// </summary>
        private void MaybeInvalidateForBranchChange()
        {
            if (!_detailUiBuilt)
                return;

            if (_vm == null)
                return;

            if (_vm.Branch == _lastBuiltBranch)
                return;

            TearDownDetailUi();
        }

        internal void EnsureDetailUiBuilt()
        {
            // Returns without building if the UI is already built or the group boxes do not exist
            // yet. In the second case `_detailUiBuilt` stays false, so a later update tries again.
            if (_detailUiBuilt)
                return;

            if (AlarmGroupBox == null || LimitAlarmGroupBox == null)
                return;

            // With no view model the filter runs for `Unknown`.
            var branch = _vm?.Branch ?? DriverFirmwareBranch.Unknown;

            _activeAlarmDefs = FilterDefsForBranch(
                AlarmDefinitionCatalog.AlarmDefsForStatusDetail,
                AlarmDefinitionCatalog.DefKind.Alarm,
                branch);

            _activeLimitDefs = FilterDefsForBranch(
                AlarmDefinitionCatalog.LimitDefsForStatusDetail,
                AlarmDefinitionCatalog.DefKind.Limit,
                branch);

            // Records the branch that `MaybeInvalidateForBranchChange` compares against.
            _lastBuiltBranch = branch;

            _alarmChk = new System.Windows.Forms.Label[_activeAlarmDefs.Length];
            _alarmTxt = new System.Windows.Forms.Label[_activeAlarmDefs.Length];
            _limitChk = new System.Windows.Forms.Label[_activeLimitDefs.Length];
            _limitTxt = new System.Windows.Forms.Label[_activeLimitDefs.Length];

            var pal = ThemeHub.Instance.Palette;

            AlarmGroupBox.SuspendLayout();
            LimitAlarmGroupBox.SuspendLayout();
            try
            {
                BuildDetailControls(AlarmGroupBox, _alarmChk, _alarmTxt, pal);
                BuildDetailControls(LimitAlarmGroupBox, _limitChk, _limitTxt, pal);

                // `RelayoutDetailUi` itself sets these boxes' heights, which raises `SizeChanged`
                // again; `_relayoutDetailUiBusy` stops that nested call.
                AlarmGroupBox.SizeChanged += (_, __) => RelayoutDetailUi();
                LimitAlarmGroupBox.SizeChanged += (_, __) => RelayoutDetailUi();

                // The flag is set before the calls below because each of them returns early while
                // it is false.
                _detailUiBuilt = true;
            }
            finally
            {
                AlarmGroupBox.ResumeLayout(false);
                LimitAlarmGroupBox.ResumeLayout(false);
            }

            // Order is texts, then bounds, then lamp colours from the view model's current masks.
            RefreshDetailUiTextIfBuilt();
            RelayoutDetailUi();
            ApplyAlarmLimitBits(_vm.AlarmBits, _vm.LimitBits);
        }

        /// <summary>
        /// Creates one lamp and one text label per slot, up to the shorter array, and adds both to
        /// the host. Their bounds are set later by `RelayoutOne`.
        /// </summary>
        private static void BuildDetailControls(
            GroupBox host,
            System.Windows.Forms.Label[] chkArr,
            System.Windows.Forms.Label[] txtArr,
            UiThemePalette pal)
        {
            int n = Math.Min(chkArr.Length, txtArr.Length);

            for (int i = 0; i < n; i++)
            {
                var chk = new System.Windows.Forms.Label
                {
                    AutoSize = false,
                    BorderStyle = BorderStyle.FixedSingle,
                    Size = new Size(16, 18),
                    BackColor = pal.ChildWorkspace,
                    Margin = Padding.Empty,
                };

                var txt = new System.Windows.Forms.Label
                {
                    AutoSize = false,
                    AutoEllipsis = true,
                    TextAlign = ContentAlignment.MiddleLeft,
                    BackColor = Color.Transparent,
                    Margin = Padding.Empty,
                };

                chkArr[i] = chk;
                txtArr[i] = txt;

                host.Controls.Add(chk);
                host.Controls.Add(txt);
            }
        }

        internal void ApplyAlarmLimitBits(uint alarmBits, uint limitBits)
        {
            // Checks for a branch change first, so a stale layout is never painted with the new
            // branch's bits.
            MaybeInvalidateForBranchChange();

            if (!_detailUiBuilt)
            {
                if (!_detailVisible)
                    return;

                EnsureDetailUiBuilt();
                if (!_detailUiBuilt)
                    return;
            }

            var pal = ThemeHub.Instance.Palette;

            int n = Math.Min(_alarmChk.Length, _activeAlarmDefs.Length);
            for (int i = 0; i < n; i++)
            {
                // A lamp is on when any bit of its definition's mask is set. For example, mask 0x4
                // is on for alarmBits 0x5 and off for 0x3.
                bool on = (alarmBits & _activeAlarmDefs[i].Bit) != 0;
                SetLamp(_alarmChk[i], on, pal);
            }

            int m = Math.Min(_limitChk.Length, _activeLimitDefs.Length);
            for (int i = 0; i < m; i++)
            {
                bool on = (limitBits & _activeLimitDefs[i].Bit) != 0;
                SetLamp(_limitChk[i], on, pal);
            }
        }

        private static readonly Color ServoOffMutedForeColor = Color.FromArgb(160, 160, 160);

        /// <summary>
        /// Red marks an active bit; inactive lamps use the theme's `ChildWorkspace` colour. The
        /// colour is only assigned when it differs from the current one.
        /// </summary>
        private static void SetLamp(Label lamp, bool on, UiThemePalette p)
        {
            if (lamp == null)
                return;

            var want = on ? Color.Red : p.ChildWorkspace;
            if (lamp.BackColor != want)
                lamp.BackColor = want;
        }

        internal void RefreshDetailUiTextIfBuilt()
        {
            MaybeInvalidateForBranchChange();

            if (!_detailUiBuilt)
                return;

            ApplyDetailTexts(
                _alarmTxt,
                _activeAlarmDefs,
                AlarmDefinitionCatalog.Text.GetAlarmShortText,
                no => AlarmDefinitionCatalog.Text.GetAlarmText(no, 0));

            ApplyDetailTexts(
                _limitTxt,
                _activeLimitDefs,
                AlarmDefinitionCatalog.Text.GetLimitAlarmShortText,
                AlarmDefinitionCatalog.Text.GetLimitAlarmText);
        }

        private static readonly Font EnglishMetricTitleFont =
            new Font("Tahoma", 16f, FontStyle.Bold, GraphicsUnit.Point);

        internal void RelayoutDetailUi()
        {
            if (!_detailUiBuilt)
                return;

            if (_relayoutDetailUiBusy)
                return;

            if (AlarmGroupBox == null || LimitAlarmGroupBox == null)
                return;

            _relayoutDetailUiBusy = true;

            try
            {
                int alarmItems = Math.Min(_alarmChk.Length, _alarmTxt.Length);
                int limitItems = Math.Min(_limitChk.Length, _limitTxt.Length);

                // The alarm box puts 9 items in its left column and the limit box 4. Both boxes
                // get the taller of the two heights so they stay level.
                int hAlarm = CalcGroupBoxHeight(alarmItems, leftCount: 9);
                int hLimit = CalcGroupBoxHeight(limitItems, leftCount: 4);
                int hBox = Math.Max(hAlarm, hLimit);

                if (AlarmGroupBox.Height != hBox)
                    AlarmGroupBox.Height = hBox;

                if (LimitAlarmGroupBox.Height != hBox)
                    LimitAlarmGroupBox.Height = hBox;

                RelayoutOne(AlarmGroupBox, _alarmChk, _alarmTxt, leftCount: 9);
                RelayoutOne(LimitAlarmGroupBox, _limitChk, _limitTxt, leftCount: 4);
            }
            finally
            {
                _relayoutDetailUiBusy = false;
            }
        }

        /// <summary>
        /// Height fits the longer column. The right column is not capped, so overflow past
        /// `leftCount` lengthens it. At 96 DPI, 20 items with `leftCount` 9 give 9 rows on the left
        /// and 11 on the right: 25 + 25*10 + 18 + 12 = 305. Zero items still give one row: 55.
        /// </summary>
        private int CalcGroupBoxHeight(int itemCount, int leftCount)
        {
            int topMargin = ScalePx(25);
            int pitch = ScalePx(25);
            int rowH = ScalePx(18);
            int bottomPad = ScalePx(12);

            int n = Math.Max(0, itemCount);
            int leftN = Math.Min(leftCount, n);
            int rightN = Math.Max(0, n - leftCount);
            int rows = Math.Max(leftN, rightN);

            if (rows <= 0)
                rows = 1;

            return topMargin + pitch * (rows - 1) + rowH + bottomPad;
        }

        /// <summary>
        /// Scales a 96-DPI size to the control's DPI. It stays at 96 until the handle exists, and
        /// also if reading `DeviceDpi` throws. At 144 DPI, 25 becomes 37.5, which `Math.Round`
        /// makes 38. The result is never below 1.
        /// </summary>
        private int ScalePx(int logicalPx)
        {
            float dpi = 96f;

            try
            {
                if (IsHandleCreated && DeviceDpi > 0)
                    dpi = DeviceDpi;
            }
            catch { }

            return Math.Max(1, (int)Math.Round(logicalPx * dpi / 96.0f));
        }

        /// <summary>
        /// Items below `leftCount` fill the left column and the rest start again at the top of the
        /// right column. At 96 DPI with client width 300: innerW 280, colW (280-12)/2 = 134, and
        /// the right lamps sit at x 156. Item 10 with `leftCount` 9 goes to the right column, row
        /// 1, y 50. Its text starts at 156+16+7 = 179 with width 290-179 = 111.
        /// </summary>
        private void RelayoutOne(
            Control group,
            Label[] chkArr,
            Label[] txtArr,
            int leftCount)
        {
            int n = Math.Min(chkArr.Length, txtArr.Length);
            if (n <= 0)
                return;

            int topMargin = ScalePx(25);
            int pitch = ScalePx(25);
            int rowH = ScalePx(18);
            int margin = ScalePx(10);
            int centerGap = ScalePx(12);
            int chkW = ScalePx(16);
            int chkToTxtGap = ScalePx(7);
            int rightEdgePad = ScalePx(2);

            int gw = Math.Max(1, group.ClientSize.Width);
            int innerW = Math.Max(1, gw - margin * 2);
            int colW = Math.Max(ScalePx(10), (innerW - centerGap) / 2);

            int leftChkX = margin;
            int rightChkX = margin + colW + centerGap;
            int leftTxtRightEdge = margin + colW;
            int rightTxtRightEdge = margin + innerW;

            for (int i = 0; i < n; i++)
            {
                bool isLeft = i < leftCount;
                int groupIdx = isLeft ? i : (i - leftCount);

                int chkX = isLeft ? leftChkX : rightChkX;
                int txtRightEdge = isLeft ? leftTxtRightEdge : rightTxtRightEdge;

                int chkLeft = chkX;
                int txtLeft = chkX + chkW + chkToTxtGap;
                int y = topMargin + pitch * groupIdx;

                var chk = chkArr[i];
                var txt = txtArr[i];

                chk.Bounds = new Rectangle(chkLeft, y, chkW, rowH);

                int w = Math.Max(ScalePx(10), txtRightEdge - txtLeft);
                // The text label is placed `rightEdgePad` pixels below the lamp's top.
                txt.Bounds = new Rectangle(txtLeft, y + rightEdgePad, w, rowH);
            }
        }
    }
}
