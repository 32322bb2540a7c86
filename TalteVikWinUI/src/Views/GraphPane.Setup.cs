/*
 * Builds the chart pane for one dock window: a top strip, a right-hand settings overlay and a
 * chart. It also wires the mouse and drag-drop handlers that let one pane be dropped on another to
 * ask the host for a swap. The constructor builds every control while relayout is suppressed, so
 * chart resizes during construction never reach Relayout. Checking a list item defers
 * ApplySelectionFromUi through BeginInvoke, and the _uiUpdating flag stops list edits made by code
 * from re-entering that path. The item for signal index 9, treated as the alarm, can be detached
 * from the list and later reinserted at its old position with its old check state. ApplyUiText
 * re-reads names and resource texts after a language change.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics.Graph.Measurement;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Label = System.Windows.Forms.Label;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// 그래프 패널(DockContent)의 UI/차트 조작을 담당하는 UserControl
    /// - Dock, 채널 설정 UI(체크리스트/X범위), Chart 구성 및 Relayout(단위별 패널 분할)
    /// </summary>
    /// <remarks> 컨트롤 계층 - DockChildForm ⊃ DockContent(GraphDockForm) ⊃ GraphSignalSelectGraphPane> </remarks>
    public sealed partial class GraphPane : UserControl, IThemeAware
    {
        // ================================
        // [Fields]
        private bool _showAlarmText = true;
        /// <summary>
        /// Ordinal comparison, so keys match only by their exact characters, with no culture or
        /// case folding.
        /// </summary>
        private readonly HashSet<string> _alarmKeys = new HashSet<string>(StringComparer.Ordinal);
        // 단위 패널 재리레이아웃 성능을 위한 상태
        // - unitMap(unit -> 채널/시리즈/패널) 재조립 여부
        // - unit 생성 순서(Slot) 고정(중간 해제/재선택 시 패널 재배치 방지)
        // - Relayout 전에도 설정패널에서 선택 목록을 접근할 수 있도록 보관
        private bool _unitMapDirty = true;
        /// <summary>
        /// The capacity of four only sizes the first allocation; the list grows if more units
        /// appear.
        /// </summary>
        private readonly List<string> _unitOrder = new List<string>(4);
        /// <summary>
        /// Each unit key maps to a list of ints. Ordinal comparison means unit strings that differ
        /// only in case form separate groups.
        /// </summary>
        private readonly Dictionary<string, List<int>> _unitMembers = new Dictionary<string, List<int>>(StringComparer.Ordinal);
        /// <summary>
        /// Uses the same ordinal key rule as _unitMembers, so one unit string resolves to the same
        /// slot in both maps.
        /// </summary>
        private readonly Dictionary<string, int> _unitSlotByKey = new Dictionary<string, int>(StringComparer.Ordinal);

        /// <summary>
        /// UpdateActiveSelectionText puts the full selection text here, because _lblActive uses
        /// AutoEllipsis and may cut the text short.
        /// </summary>
        private readonly ToolTip _tip = new ToolTip();

        /// <summary>
        /// Starts at -1, a value no list position can take.
        /// </summary>
        private int _dragIndex = -1;
        private Point _dragStart = Point.Empty;

        private readonly Panel _root = new Panel();
        private readonly Panel _top = new Panel();
        private readonly Button _btnSetting = new Button();
        private readonly Label _lblActive = new Label();

        private readonly Panel _setting = new Panel();
        private readonly Label _lblHelp = new Label();
        private readonly CheckedListBox _clb = new CheckedListBox();
        private readonly Label _lblWindow = new Label();
        private readonly NumericUpDownEx _nudWindow = new NumericUpDownEx();
        private readonly Button _btnClose = new Button();

        private readonly Chart _chart = new Chart();

        /// <summary>
        /// Signal indices currently selected, in order. UpdateActiveSelectionText reads it.
        /// SetAlarmSelectable replaces it with a filtered copy instead of editing it in place.
        /// </summary>
        private List<int> _sel = new List<int>();
        /// <summary>
        /// Visible time span in milliseconds. The default of 15000 seeds _nudWindow, which keeps
        /// later values between 100 and 600000.
        /// </summary>
        private int _windowMs = DefaultWindowMs;

        // Auto-follow 윈도우(ms)
        // - _windowMs는 Auto-follow 중 pane간 동기화/표시 기준으로 사용됨
        private int _userWindowMs = DefaultWindowMs;
        private bool _drawXAxis = true;

        /// <summary>
        /// Keyed by signal index, which is the same number stored in Item.Index.
        /// </summary>
        private readonly Dictionary<int, Series> _seriesBySig = new Dictionary<int, Series>();

        // ------------------------------
        // 브라우징 R&D (GraphPane 전용, GraphDockForm에서 제어)
        //  - Measure Mode: 포인트/샘플 기준 거리·시간 측정
        //  - Show All: 최근(PACKET_STORE_CAPACITY) 윈도우/홈 우 확장
        // ------------------------------
        private int _focusSig = -1;


        /// <summary>
        /// Mouse-down point in the client coordinates of the control that was pressed.
        /// PaneSwap_MouseMove measures the drag threshold from it.
        /// </summary>
        private Point _paneSwapStart = Point.Empty;

        // 단위패널별 Y축 사용자 범위(Yellow box 선택)
        // key: unitKey (단위 문자열, 비어있으면 UiText.Common_NoUnit 취급)
        private readonly Dictionary<string, (double Min, double Max)> _userYRangeByArea
            = new Dictionary<string, (double Min, double Max)>(StringComparer.Ordinal);
        private readonly Dictionary<string, (double Min, double Max)> _panStartYRangeByArea
            = new Dictionary<string, (double Min, double Max)>(StringComparer.Ordinal);

        // ------------------------------
        // 측정(3cm Rule) 상태
        // ------------------------------
        private readonly MeasurementSession _session = new MeasurementSession();
        private int _dragSetId = -1;
        private int _dragLabelSetId = -1;

        // Auto-follow 성능 최적화를 위한 "신호별 NaN/Uncertain 시간갭" 캐시/상태
        private readonly Dictionary<int, PlotGapState> _plotStateBySig = new Dictionary<int, PlotGapState>();
        private readonly Dictionary<string, (double Min, double Max)> _liveRangeByArea = new Dictionary<string, (double Min, double Max)>(StringComparer.Ordinal);
        private bool _liveRangesDirty = true;

        private long _lastAuxiliaryRefreshTickMs = long.MinValue;
        private long _lastPaintTickMs = long.MinValue;

        // ------------------------------
        // Range Info (우측 상단) UI
        // ------------------------------
        private readonly List<RangeRow> _rangeRows = new List<RangeRow>(4);
        /// <summary>
        /// When false, SetAlarmSelectable and ApplyAlarmSelectableFilterToSettingList take the
        /// index 9 item out of _clb.
        /// </summary>
        private bool _alarmSelectable = true;   // alarm 신호 선택 가능 여부(Learn/Scope 제어)

        // 임시 Detach된 알람 Item의 재삽입 인덱스
        private int _alarmItemIndexDetached = -1;

        // ================================
        // [Constructor]
        public GraphPane(Func<int> getMaxUnitCountVisible, Action requestRelayout, string[] sigNames, Func<int, long, double> toDisplay)
        {
            // null안된다는 보장아래 사용
            _getMaxUnitCountVisible = getMaxUnitCountVisible ?? throw new ArgumentNullException(nameof(getMaxUnitCountVisible));
            _requestRelayout = requestRelayout ?? throw new ArgumentNullException(nameof(requestRelayout));
            // The array is kept by reference. ApplyUiText later replaces it with a new one when
            // the language changes.
            _sigNames = sigNames ?? throw new ArgumentNullException(nameof(sigNames));

            var pal = ThemeHub.Instance.Palette;
            Color[] pc = pal.GraphSignalColors;
            // The palette array is cloned, so later changes to it do not alter this pane's colors.
            // A null or empty palette gives an empty array.
            _sigColors = (pc != null && pc.Length > 0) ? (Color[])pc.Clone() : Array.Empty<Color>();

            _toDisplay = toDisplay ?? throw new ArgumentNullException(nameof(toDisplay));
            _sigAvailMask = BuildFullMask(_sigNames.Length);

            // Chart Resize events raised while controls are built return early on this flag. It is
            // cleared as the constructor's last step.
            _suspendRelayout = true;

            // 차트 Pane은 child docking(Fill) 영역에 properly dock
            Dock = DockStyle.Fill;

            // content container
            _root.Dock = DockStyle.Fill;
            Controls.Add(_root);

            // -------------------
            // top toolbar
            _top.Dock = DockStyle.Top;
            // The strip height also drives the vertical centring of the Setting button and the
            // active label below.
            _top.Height = RangeDetailToggleStripHeight;
            _root.Controls.Add(_top);

            // right overlay setting panel
            _setting.Dock = DockStyle.Right;
            _setting.Width = 260;
            // The overlay stays hidden until the Setting button toggles it.
            _setting.Visible = false; // only open when user clicks Setting
            _setting.Padding = new Padding(8);
            _root.Controls.Add(_setting);

            // -------------------
            // chart
            _chart.Dock = DockStyle.Fill;
            _chart.Margin = new Padding(0);
            _chart.BackColor = ThemeHub.Instance.Palette.ChildWorkspace;
            _chart.AntiAliasing = AntiAliasingStyles.All;
            _chart.TextAntiAliasingQuality = TextAntiAliasingQuality.Normal;
            _chart.BorderSkin.SkinStyle = BorderSkinStyle.None;
            _chart.BorderlineWidth = 0;
            _chart.BorderlineDashStyle = ChartDashStyle.NotSet;
            // Extra drawing happens in Chart_PostPaint, after the chart has painted itself.
            _chart.PostPaint += Chart_PostPaint;
            _chart.Resize += (s, e) =>
            {
                // Skipping Relayout here avoids laying out a chart whose panes and settings are
                // still being built.
                if (_suspendRelayout)
                    return;

                Relayout();
            };
            _root.Controls.Add(_chart);

            // -------------------
            // Signal selection (설정 버튼)
            _btnSetting.Size = new Size(120, RangeDetailButtonHeight);
            // The top is centred in the strip. For example, a 32-pixel strip and a 24-pixel button
            // give y = 4.
            _btnSetting.Location = new Point(8, (_top.Height - _btnSetting.Height) / 2);
            _btnSetting.Tag = "role:cmd-send theme:border=always";
            _btnSetting.FlatStyle = FlatStyle.Flat;
            _btnSetting.UseVisualStyleBackColor = false;
            _btnSetting.Text = UiText.GraphPane_SignalSelect_Button_Setting;
            _btnSetting.TextAlign = ContentAlignment.MiddleCenter;
            _btnSetting.UseCompatibleTextRendering = true;
            _btnSetting.Click += (s, e) =>
            {
                // 설정 패널(Right Overlay Panel) 열고 닫기
                _setting.Visible = !_setting.Visible;
                // BringToFront keeps the overlay above the chart. _requestRelayout then lets the
                // host redo the layout, because the space left for the chart has changed.
                _setting.BringToFront();
                _requestRelayout();
            };
            _top.Controls.Add(_btnSetting);

            _lblActive.AutoSize = false;
            // At construction the label height of 20 is used for centring; the Resize handler
            // later uses the label's actual Height.
            _lblActive.Location = new Point(_btnSetting.Right + 10, (_top.Height - 20) / 2);
            _lblActive.Height = 20;
            // The label takes the rest of the strip, less an 8-pixel right margin, and is never
            // narrower than 10. For example, a 400-wide strip with the button ending at 128 gives
            // left 138 and width 400 - 138 - 8 = 254.
            _lblActive.Width = Math.Max(10, _top.Width - _lblActive.Left - 8);
            _lblActive.TextAlign = ContentAlignment.MiddleLeft;
            _lblActive.AutoEllipsis = true;
            _top.Controls.Add(_lblActive);

            _top.Resize += (s, e) =>
            {
                try
                {
                    // The same placement rules as the constructor are recomputed on every strip
                    // resize, so the label keeps filling the width.
                    _btnSetting.Location = new Point(8, (_top.Height - _btnSetting.Height) / 2);
                    _lblActive.Location = new Point(_btnSetting.Right + 10, (_top.Height - _lblActive.Height) / 2);
                    _lblActive.Width = Math.Max(10, _top.Width - _lblActive.Left - 8);
                }
                catch { }
            };

            // -------------------
            // Signal selection
            _lblHelp.AutoSize = false;
            _lblHelp.Text = UiText.GraphPane_SignalSelect_Help;
            _lblHelp.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            _setting.Controls.Add(_lblHelp);

            _clb.SelectionMode = SelectionMode.One;
            _clb.CheckOnClick = false;
            _clb.IntegralHeight = false;
            // Drops are enabled so the list's own drag handlers can receive items dragged within
            // the list.
            _clb.AllowDrop = true;
            _clb.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            _clb.MouseDown += Clb_MouseDown;
            _clb.MouseMove += Clb_MouseMove;
            _clb.DragOver += Clb_DragOver;
            _clb.DragDrop += Clb_DragDrop;

            // 체크 토글 즉시 반영
            _clb.ItemCheck += (s, e) =>
            {
                // Code-driven SetItemChecked calls also raise ItemCheck. Returning here keeps
                // those from scheduling ApplySelectionFromUi.
                if (_uiUpdating)
                    return;

                int idx = e.Index;

                // Focus 우선: 체크 변경이 발생한 신호를 최근 선택으로 기록
                try
                {
                    if (idx >= 0 && idx < _clb.Items.Count)
                    {
                        if (_clb.Items[idx] is Item it)
                        {
                            // For an unavailable signal, copying CurrentValue into NewValue
                            // cancels the toggle. The return also skips the focus update and the
                            // deferred apply.
                            if (!IsSigAvailable(it.Index))
                            {
                                e.NewValue = e.CurrentValue;
                                return;
                            }
                            // The signal whose check just changed becomes the focused signal.
                            _focusSig = it.Index;
                        }
                    }
                }
                catch { }

                // 체크 상태 반영 후 SelectionChanged 신호 처리
                _clb.BeginInvoke(new Action(() =>
                {
                    // ItemCheck fires before the new check state is stored, so this work is posted
                    // with BeginInvoke to run afterwards. The bounds test guards against the list
                    // having changed before the post runs.
                    try
                    {
                        if (idx >= 0 && idx < _clb.Items.Count)
                            _clb.SelectedIndex = idx;
                    }
                    catch { }

                    // The selection is rebuilt from the list only after the check state is final.
                    ApplySelectionFromUi();
                }));
            };

            _setting.Controls.Add(_clb);

            // -------------------
            // X-Range 설정
            _lblWindow.AutoSize = true;
            _lblWindow.Text = UiText.GraphPane_SignalSelect_Label_XRangeMs;
            _setting.Controls.Add(_lblWindow);

            // The allowed span runs from 100 ms to 600000 ms, which is ten minutes.
            _nudWindow.Minimum = 100;
            _nudWindow.Maximum = 600000;
            _nudWindow.Value = _windowMs;
            _nudWindow.Size = new Size(90, 23);
            _nudWindow.ValueChanged += (s, e) =>
            {
                if (_uiUpdating)
                    return;

                // Editing only stores the value; the chart range is not redrawn until Enter is
                // pressed.
                _windowMs = (int)_nudWindow.Value;
                // Keeps the user's span equal to the value just entered.
                _userWindowMs = _windowMs;
                // Enter(commit) 입력 시 적용, 재정렬 불필요
            };

            _nudWindow.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter)
                    return;

                // UI의 typed-text를 Value로 확정
                try { _nudWindow.CommitEditText(); } catch { }

                // CommitEditText has already moved the typed text into Value. During a code-driven
                // update, Enter is swallowed without being applied.
                if (_uiUpdating)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }

                try
                {
                    _windowMs = (int)_nudWindow.Value;
                    _userWindowMs = _windowMs;
                }
                catch { }

                // Only the Enter path pushes the new span onto the chart axes.
                ApplyXAxisRangeToCurrentView();

                // Marking the key handled keeps Enter from being passed on any further.
                e.Handled = true;
                e.SuppressKeyPress = true;
            };
            _setting.Controls.Add(_nudWindow);

            // Called once here and again after the Close button and the Resize hook are added, so
            // the final placement includes the Close button.
            LayoutSettingPanel();

            _btnClose.Size = new Size(120, 26);
            _btnClose.Tag = "role:cmd-send theme:border=always";
            _btnClose.FlatStyle = FlatStyle.Flat;
            _btnClose.UseVisualStyleBackColor = false;
            _btnClose.Text = AppText.Common_Button_Close;
            _btnClose.Click += (s, e) =>
            {
                _setting.Visible = false;
                _requestRelayout();
            };
            _btnClose.Anchor = AnchorStyles.None; // 위치는 LayoutSettingPanel에서 수동 배치
            _setting.Controls.Add(_btnClose);

            // Every resize of the overlay re-places its children by hand.
            _setting.Resize += (s, e) => LayoutSettingPanel();

            LayoutSettingPanel();

            // Both calls run while relayout is still suppressed.
            WirePaneSwapDragDrop();
            EnsureRangeDetailUi();

            // From here on, chart resizes trigger Relayout.
            _suspendRelayout = false;
        }

        // 신호 패널 스왑을 위한 드래그 앤 드롭 이벤트 연결
        // 상단 헤더에서 "마우스 다운 → 드래그" 제스처로 pane swap을 시작한다.
        // - pane root / header / Chart / 설정 패널을 모두 "표준 Drag & Drop" 타겟으로 등록한다.
        private void WirePaneSwapDragDrop()
        {
            try
            {
                // ✅ DoDragDrop 기반 표준 Drag & Drop 타겟(배치 + DragOver/Drop)
                var dnd = new Control[] { this, _root, _top, _lblActive, _chart, _setting };
                // Every area of the pane accepts the drop, so a pane dragged anywhere over this
                // one can land.
                foreach (var c in dnd)
                {
                    if (c == null)
                        continue;

                    try { c.AllowDrop = true; } catch { }

                    // Removing the handlers before adding them means repeated calls never attach
                    // the same handler twice.
                    c.DragEnter -= PaneSwap_DragOver;
                    c.DragOver -= PaneSwap_DragOver;
                    c.DragDrop -= PaneSwap_DragDrop;

                    // DragEnter shares the DragOver handler, so the drop effect is set as soon as
                    // the cursor enters.
                    c.DragEnter += PaneSwap_DragOver;
                    c.DragOver += PaneSwap_DragOver;
                    c.DragDrop += PaneSwap_DragDrop;
                }

                // ✅ 제스처 시작용 마우스 핸들러(상단/헤더)
                var mouse = new Control[] { _top, _lblActive };
                // Only the top strip and the active label start the gesture; mouse input on the
                // chart does not start a swap.
                foreach (var c in mouse)
                {
                    if (c == null)
                        continue;

                    c.MouseDown -= PaneSwap_MouseDown;
                    c.MouseMove -= PaneSwap_MouseMove;
                    c.MouseUp -= PaneSwap_MouseUp;

                    c.MouseDown += PaneSwap_MouseDown;
                    c.MouseMove += PaneSwap_MouseMove;
                    c.MouseUp += PaneSwap_MouseUp;

                    // The move cursor marks the strip and label as the handles for dragging.
                    try { c.Cursor = Cursors.SizeAll; } catch { }
                }
            }
            catch { }
        }

        private void PaneSwap_MouseDown(object sender, MouseEventArgs e)
        {
            // While swapping is disabled, a press never arms a drag.
            if (!_paneSwapEnabled)
                return;

            // Only the left button arms the gesture.
            if (e.Button != MouseButtons.Left)
                return;

            // Armed means a press was seen but no drag has started yet.
            _paneSwapArmed = true;
            _paneSwapStart = e.Location;
        }

        private void PaneSwap_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_paneSwapEnabled)
                return;
            if (!_paneSwapArmed)
                return;

            // 왼쪽 버튼이 눌려있지 않은 상태로 move가 들어오면 DoDragDrop가 바로 끝나기 쉬움
            if ((Control.MouseButtons & MouseButtons.Left) == 0)
            {
                // The gesture is dropped if the left button was released without a MouseUp being
                // seen.
                _paneSwapArmed = false;
                return;
            }

            // A drag starts only once the pointer moves at least 4 pixels on either axis. For
            // example, 3 right and 2 down stays armed, while 5 right starts the drag.
            int dx = Math.Abs(e.X - _paneSwapStart.X);
            int dy = Math.Abs(e.Y - _paneSwapStart.Y);
            if (dx < 4 && dy < 4)
                return;

            // The flag is cleared first because DoDragDrop blocks until the drop ends, and a stale
            // flag would start a second drag.
            _paneSwapArmed = false;
            try
            {
                // The payload is this pane itself, so targets detect it by the GraphPane type.
                DoDragDrop(this, DragDropEffects.Move);
            }
            catch
            {
            }
        }

        private void PaneSwap_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the button ends any armed gesture that had not yet become a drag.
            _paneSwapArmed = false;
        }

        private void PaneSwap_DragOver(object sender, DragEventArgs e)
        {
            // With swapping disabled, the cursor shows that no drop is allowed.
            if (!_paneSwapEnabled)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if (e.Data == null)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Only a dragged GraphPane is accepted; any other data shows no drop effect.
            if (e.Data.GetDataPresent(typeof(GraphPane)))
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }

        private void PaneSwap_DragDrop(object sender, DragEventArgs e)
        {
            if (!_paneSwapEnabled)
                return;

            if (e.Data == null)
                return;

            if (!e.Data.GetDataPresent(typeof(GraphPane)))
                return;

            // The 'as' cast yields null for an unexpected payload, and that case returns.
            var src = e.Data.GetData(typeof(GraphPane)) as GraphPane;
            if (src == null)
                return;

            // Dropping a pane onto itself is ignored. Otherwise the event is raised with the
            // dragged pane first and this pane second.
            if (ReferenceEquals(src, this))
                return;

            // 상위(GraphDockForm)에서 실제 DockPane 스왑 처리
            PaneSwapRequested?.Invoke(src, this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Removing the handler stops the trigger from holding on to and calling into a
                    // disposed pane.
                    if (_trigger != null && _triggerChangedHandler != null)
                        _trigger.Changed -= _triggerChangedHandler;
                }
                catch { }

                // Each cleanup step is wrapped on its own, so one failure does not stop the steps
                // after it.
                try { DetachOwnerSubscriptions(); } catch { }
                try { _rangeDetailForm?.Close(); } catch { }
                try { _rangeDetailForm?.Dispose(); } catch { }
                // The field is cleared so no later call can reach the closed form.
                _rangeDetailForm = null;
                try { _tip.Dispose(); } catch { }
            }

            base.Dispose(disposing);
        }

        // ================================
        // [Public Methods]
        private void ApplyAlarmSelectableFilterToSettingList()
        {
            // 알람 비허용(오실로스코프 등)에서는 선택 목록에서 아예 숨김
            if (_alarmSelectable)
                return;

            // The item is found by its signal index, 9, not by its list position, because items
            // can sit at other positions.
            int idx = -1;
            try
            {
                for (int i = 0; i < _clb.Items.Count; i++)
                {
                    if (_clb.Items[i] is Item it && it.Index == AlarmSigIndex)
                    {
                        idx = i;
                        break;
                    }
                }
            }
            catch { }

            // Nothing to hide if the list no longer holds the item.
            if (idx < 0)
                return;

            // The flag keeps the ItemCheck raised by the uncheck below from scheduling
            // ApplySelectionFromUi.
            _uiUpdating = true;
            try
            {
                // The item is unchecked and deselected before removal. This path does not record
                // it in _alarmItemDetached.
                try { if (_clb.GetItemChecked(idx)) _clb.SetItemChecked(idx, false); } catch { }
                try { if (_clb.SelectedIndex == idx) _clb.ClearSelected(); } catch { }
                try { _clb.Items.RemoveAt(idx); } catch { }
            }
            finally
            {
                _uiUpdating = false;
            }
        }

        public void SetAlarmSelectable(bool enabled)
        {
            // Repeating the current setting does nothing, so the detached state is never
            // overwritten by a second call.
            if (_alarmSelectable == enabled)
                return;

            _alarmSelectable = enabled;

            // 현재 설정 리스트에서 알람 항목 위치 탐색
            int idx = -1;
            // The item object is kept alongside its position so it can be reinserted later.
            Item row = null;
            try
            {
                for (int i = 0; i < _clb.Items.Count; i++)
                {
                    if (_clb.Items[i] is Item it && it.Index == AlarmSigIndex)
                    {
                        idx = i;
                        row = it;
                        break;
                    }
                }
            }
            catch { /* ignore */ }

            // ---------------------------
            // false: 리스트에서 임시 숨김 (표시/선택/툴팁 모두 제외)
            // ---------------------------
            if (!enabled)
            {
                bool changed = false;

                // 선택(_sel)에 포함되어 있으면 우선 제거
                try
                {
                    // A filtered copy replaces _sel, so any list already handed out is not
                    // changed.
                    if (_sel != null && _sel.Contains(AlarmSigIndex))
                    {
                        _sel = _sel.Where(i => i != AlarmSigIndex).ToList();
                        changed = true;
                    }
                }
                catch { /* ignore */ }

                if (idx >= 0 && row != null)
                {
                    // CheckedListBox에서 항목 체크 상태 저장 후 리스트에서 제거
                    // (알람은 표시선택에서 제외, GraphSignalSelectGraphPane 신호리스트에서 임시 숨김)
                    try { _alarmItemCheckedDetached = _clb.GetItemChecked(idx); }
                    catch { _alarmItemCheckedDetached = false; }

                    // The item, its position and its check state are stored so that enabling can
                    // restore the list as it was.
                    _alarmItemDetached = row;
                    _alarmItemIndexDetached = idx;

                    // Removal happens under _uiUpdating, so the list change does not trigger
                    // ApplySelectionFromUi.
                    _uiUpdating = true;
                    try
                    {
                        _clb.Items.RemoveAt(idx);
                    }
                    catch
                    {
                        // ignore
                    }
                    finally
                    {
                        _uiUpdating = false;
                    }

                    changed = true;
                }

                // Observers are notified only when the selection or the list really changed.
                if (changed)
                {
                    UpdateActiveSelectionText();
                    ResetSession();
                    // If RemoveAt above failed, this call tries the removal again; otherwise it
                    // finds no index 9 item and returns.
                    ApplyAlarmSelectableFilterToSettingList();
                    SelectionChanged?.Invoke();
                }
                return;
            }

            // true: 리스트에 재노출 (GraphSignalSelectGraphPane에서 다시 표시)
            if (idx < 0)
            {
                // 이전에 분리해둔 row를 재삽입
                var it = _alarmItemDetached ?? new Item
                {
                    Index = AlarmSigIndex,
                    Text = AlarmSigIndex < _sigNames.Length ? _sigNames[AlarmSigIndex] : UiText.GraphPane_Signal_Alarm
                };

                // Enabling does nothing to the list while the item is still present. Otherwise the
                // stored position is reused when it is still valid. For example, 3 works for a
                // 4-item list, while a list that shrank to 2 items, or a -1 for a fresh item built
                // from _sigNames, appends at the end.
                int insertAt = _alarmItemIndexDetached;
                if (insertAt < 0 || insertAt > _clb.Items.Count)
                    insertAt = _clb.Items.Count;

                _uiUpdating = true;
                try
                {
                    _clb.Items.Insert(insertAt, it);

                    // ✅ 재삽입 시 체크 상태 재적용
                    if (_alarmItemCheckedDetached)
                    {
                        // Restores the checked state the item had when it was detached.
                        try { _clb.SetItemChecked(insertAt, true); } catch { /* ignore */ }
                    }
                }
                catch
                {
                    // ignore
                }
                finally
                {
                    _uiUpdating = false;
                }

                // The detached state is reset so a later disable starts fresh.
                _alarmItemDetached = null;
                _alarmItemIndexDetached = -1;
                _alarmItemCheckedDetached = false;

                // 체크 상태 재적용 + 표시 갱신
                ApplySelectionFromUi();
            }
        }

        // pane swap(드래그) 허용 여부
        public void SetPaneSwapEnabled(bool enabled)
        {
            // All pane-swap handlers read this flag. When it is off, drags are never started and
            // drops show no effect and are ignored.
            _paneSwapEnabled = enabled;
        }

        public void HideSettingPanel()
        {
            // Hides the overlay without calling _requestRelayout, unlike the Close button.
            _setting.Visible = false;
        }

        // GraphSignalSelectGraphPane UI 텍스트(리소스 기반) 즉시 갱신
        // - 언어 변경 이벤트에서 호출됨
        public void ApplyUiText(string[] sigNames)
        {
            // Returns at once on a disposed pane so no control is touched after disposal.
            if (IsDisposed)
                return;

            // null 또는 설정값 오류 방어
            _sigNames = sigNames ?? Array.Empty<string>();

            // 설정 컨트롤
            try { _btnSetting.Text = UiText.GraphPane_SignalSelect_Button_Setting; } catch { }
            try { _lblHelp.Text = UiText.GraphPane_SignalSelect_Help; } catch { }
            try { _lblWindow.Text = UiText.GraphPane_SignalSelect_Label_XRangeMs; } catch { }

            try
            {
                // 리스트에서 분리된 알람 항목의 텍스트도 갱신
                if (_alarmItemDetached != null)
                {
                    // The detached alarm item is not in _clb, so the loop below would not rename
                    // it.
                    int sig = _alarmItemDetached.Index;
                    if (sig >= 0 && sig < _sigNames.Length)
                        _alarmItemDetached.Text = _sigNames[sig];
                }

                // BeginUpdate pauses list painting during the loop. EndUpdate runs in finally, so
                // painting resumes even if an item fails.
                _uiUpdating = true;
                try
                {
                    _clb.BeginUpdate();

                    for (int i = 0; i < _clb.Items.Count; i++)
                    {
                        if (!(_clb.Items[i] is Item it))
                            continue;

                        int sig = it.Index;
                        // A signal index outside the new name array gets an empty name.
                        string name = (sig >= 0 && sig < _sigNames.Length) ? _sigNames[sig] : string.Empty;
                        bool ok = IsSigAvailable(sig);

                        it.Text = name;

                        // 비가용 신호는 체크를 강제 해제
                        if (!ok)
                        {
                            try
                            {
                                bool wasChecked = _clb.GetItemChecked(i);
                                if (wasChecked)
                                    _clb.SetItemChecked(i, false);
                            }
                            catch { }
                        }
                    }
                }
                finally
                {
                    try { _clb.EndUpdate(); } catch { }
                    _uiUpdating = false;
                }
            }
            catch { }

            // 액티브 라벨은 리소스로 재구성
            try { UpdateActiveSelectionText(); } catch { }

            // 번역 길이 변화 대응
            try { LayoutSettingPanel(); } catch { }
            // Passing true also repaints the overlay's child controls.
            try { _setting.Invalidate(true); } catch { }

            // 우클릭 ContextMenu 텍스트도 리소스로 갱신
            try { ApplyUiTextToContextMenu(); } catch { }
            try { ApplyUiTextToRangeDetail(); } catch { }

            // The chart is repainted so text it draws picks up the new language.
            try { _chart.Invalidate(); } catch { }
        }

        private void ApplyUiTextToContextMenu()
        {
            // Each menu item may be null before the menu is built, so each one is checked
            // separately.
            if (_miShowAll != null)
                _miShowAll.Text = UiText.GraphPane_Browse_ShowAllSamples;

            if (_miExitShowAll != null)
                _miExitShowAll.Text = UiText.GraphPane_Browse_ExitShowAll;

            if (_miSaveImagePng != null)
                _miSaveImagePng.Text = UiText.GraphPane_Context_SaveImagePng;

            if(_miAlarmText != null)
                _miAlarmText.Text = UiText.GraphPane_Context_AlarmText_Show;

            // The toggle text names the action that the next click performs, based on the current
            // _measureMode.
            if (_miMeasureToggle != null)
                _miMeasureToggle.Text = _measureMode ? UiText.GraphPane_Browse_Measure_Disable : UiText.GraphPane_Browse_Measure_Enable;

            if (_miMeasureClear != null)
                _miMeasureClear.Text = UiText.GraphPane_Browse_Measure_Clear;
        }

        public void LockEditing(bool locked)
        {
            // locked=true : edit disable
            // - Setting 버튼 자체는 항상 허용(패널 열기) : 내부 Close 버튼으로 닫기
            // - 열린 상태에서 편집만 금지
            _btnSetting.Enabled = true;

            // Locking disables only list editing and the span box. Both buttons stay enabled, so
            // the overlay can still be opened and closed.
            _clb.Enabled = !locked;
            _nudWindow.Enabled = !locked;

            // Close는 항상 허용(패널 닫기)
            _btnClose.Enabled = true;

            // running 중 Range 상세는 toggle 버튼 비활성화와 동시에 상세 창도 닫는다.
            try
            {
                // The range-detail toggle follows the lock the same way.
                if (_btnRangeDetailToggle != null)
                    _btnRangeDetailToggle.Enabled = !locked;
            }
            catch { }

            // Only locking closes the detail panel; unlocking does not reopen it.
            if (locked)
            {
                try { CloseRangeDetailPanel(); } catch { }
            }
        }

        // 선택된 신호 목록을 라벨/툴팁에 표시
        private void UpdateActiveSelectionText()
        {
            // A null or empty selection shows the resource text for no selection.
            if (_sel == null || _sel.Count == 0)
            {
                string emptyText = UiText.GraphPane_SignalSelect_SelectedNone;
                _lblActive.Text = emptyText;
                _tip.SetToolTip(_lblActive, emptyText);
                return;
            }

            // 로컬라이즈된 신호 명칭 사용 (_sigNames)
            var names = _sel.Where(i => i >= 0 && i < _sigNames.Length).Select(i => _sigNames[i]).ToArray();

            // Names follow the order in _sel, and indices outside _sigNames are dropped. For
            // example, _sel [2, 0] with names A, B, C and the separator ", " gives the prefix
            // followed by "C, A".
            string text = UiText.GraphPane_SignalSelect_SelectedPrefix + string.Join(UiText.Common_ListSeparator, names);
            _lblActive.Text = text;
            // The tooltip carries the full text when AutoEllipsis cuts the label short.
            _tip.SetToolTip(_lblActive, text);
        }
    }
}
