/*
 * Flashes a button between alarm-badge and normal colours on a 500 ms UI timer while the blink
 * predicate holds. Update() starts the timer, or stops it and restores the normal colours. Each
 * tick re-checks the predicate and flips the phase. The palette and the enabled state are read
 * fresh on every call, so theme changes apply on the next tick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views;

/// <summary>
/// Small blinker controller for the AlarmResetBTN.
/// Call Update() whenever the blink condition or enabled state changes.
/// Call Dispose() when the blinker is no longer needed.
/// </summary>
internal sealed class AlarmResetBlinker : IDisposable
{
    private readonly Button _button;
    /// <summary>
    /// At 500 ms per tick, badge colours show for half a second and normal colours for the next
    /// half, one flash per second.
    /// </summary>
    private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 500 };
    private readonly Func<bool> _shouldBlink;
    private readonly Func<UiThemePalette> _palette;

    private bool _blink;

    public AlarmResetBlinker(Button button, Func<bool> shouldBlink, Func<UiThemePalette> palette)
    {
        _button = button ?? throw new ArgumentNullException(nameof(button));
        _shouldBlink = shouldBlink ?? throw new ArgumentNullException(nameof(shouldBlink));
        _palette = palette ?? throw new ArgumentNullException(nameof(palette));

        // The Windows Forms timer raises Tick on the UI thread, so Tick can set the button's
        // colours directly.
        _timer.Tick += delegate { Tick(); };
    }

    public bool IsRunning => _timer.Enabled;

    public void Update()
    {
        if (_button.IsDisposed)
            return;

        if (_shouldBlink())
        {
            if (!_timer.Enabled)
                _timer.Start();
            // Colours are left as they are here; the next tick sets them.
            return;
        }

        if (_timer.Enabled)
            _timer.Stop();

        // Clearing the phase makes a later restart show badge colours on its first tick.
        _blink = false;
        ApplyNormalColors();
    }

    public void Stop()
    {
        if (_timer.Enabled)
            _timer.Stop();
    }

    private void Tick()
    {
        if (_button.IsDisposed)
            return;

        // Defensive: if conditions changed without Update() being called.
        if (!_shouldBlink())
        {
            _blink = false;
            ApplyNormalColors();
            return;
        }

        _blink = !_blink;

        var pal = _palette();
        var (normalBack, normalFore) = NormalColors(pal);

        // Attention colors = badge colors
        SetColors(
            _blink ? pal.AlarmBadge_ActiveBack : normalBack,
            _blink ? pal.AlarmBadge_ActiveFore : normalFore);
    }

    private void ApplyNormalColors()
    {
        var pal = _palette();
        var (back, fore) = NormalColors(pal);
        SetColors(back, fore);
    }

    /// <summary>
    /// A disabled button gets the disabled pair, so the colours between flashes follow its current
    /// enabled state.
    /// </summary>
    private (Color back, Color fore) NormalColors(UiThemePalette pal)
    {
        if (!_button.Enabled)
            return (pal.CmdBtn_DisabledBack, pal.Disabled_Fore);

        return (pal.CmdBtn_EnabledBack, pal.All_Fore);
    }

    private void SetColors(Color back, Color fore)
    {
        if (_button.BackColor != back) _button.BackColor = back;
        if (_button.ForeColor != fore) _button.ForeColor = fore;
    }

    public void Dispose()
    {
        try
        {
            _timer.Stop();
            _timer.Dispose();
        }
        catch
        {
            // ignore
        }
    }
}
