/*
 * Supplies the colour sets for the light and dark themes and tracks which one is active.
 * UiThemeCatalog builds a new UiThemePalette from fixed colour values on every call.
 * UiThemeService holds the current theme and its palette, and when Set switches theme it rebuilds
 * the palette and then raises ThemeChanged. ThemeHub exposes one shared service instance, so every
 * screen that reads ThemeHub.Instance.Palette sees the same active colours. Screens that cache
 * colours must read Palette again after ThemeChanged, because the old palette object is replaced
 * rather than updated.
 */
using System.Drawing;

namespace TalteVik.WinUI.Themes;

/// <summary>
/// Theme color catalog for the light and dark UI themes.
/// </summary>
public static class UiThemeCatalog
{
    /// <summary>Main screen/common panel baseline palette.</summary>
    public static UiThemePalette BuildCommon(UiTheme theme)
        => theme == UiTheme.Dark ? Common_Dark() : Common_Light();

    /// <summary>
    /// Returns the same colour set as BuildCommon. Each call creates a new palette instance, so two
    /// callers never share one palette object.
    /// </summary>
    public static UiThemePalette BuildCommand(UiTheme theme)
        => BuildCommon(theme);

    /// <summary>
    /// This is the light colour set. It leaves Grid_DarkBack, Grid_DarkLine, Input_DarkBack and
    /// Input_DarkFore unset, so they keep default(Color), which is Color.Empty with alpha 0.
    /// Screens under this theme therefore have to read the Light-named grid and input members.
    /// </summary>
    private static UiThemePalette Common_Light() => new()
    {
        MainFormTopBack = Color.FromArgb(167, 198, 219),
        MainFormTopRow2Back = Color.FromArgb(200, 219, 233),
        MainFormWorkspace = Color.FromArgb(167, 198, 219),
        MainFormFrameBorder = Color.FromArgb(167, 198, 219),
        MainFormFooterBack = Color.FromArgb(76, 90, 100),
        ChildWorkspace = Color.FromArgb(245, 245, 245),
        DwmTitleBar_Text = Color.FromArgb(32, 32, 32),
        DwmTitleBar_Back = Color.FromArgb(200, 219, 233),
        DwmTitleBar_Border = Color.FromArgb(200, 219, 233),
        All_Fore = Color.FromArgb(32, 32, 32),
        Disabled_Fore = Color.FromArgb(160, 160, 160),
        All_BtnHoverBack = Color.FromArgb(232, 235, 237),
        All_BtnHoverBorder = Color.FromArgb(30, 57, 74),
        ToolStrip_ItemHoverBack = Color.FromArgb(232, 235, 237),
        CommandBar_Back = Color.FromArgb(247, 250, 252),
        Grid_LightBack = Color.FromArgb(247, 250, 252),
        Grid_LightSelectionBack = Color.FromArgb(204, 206, 219),
        Grid_LightLine = Color.FromArgb(210, 210, 210),
        GraphSignalColors =
        [
            Color.DimGray,
            Color.ForestGreen,
            Color.YellowGreen,
            Color.Orange,
            Color.DodgerBlue,
            Color.DarkViolet,
            Color.Red,
            Color.DeepPink,
            Color.DeepSkyBlue,
            Color.DarkMagenta,
            Color.Teal
        ],
        Input_LightBack = Color.White,
        Input_LightFore = Color.FromArgb(32, 32, 32),
        AlarmBadge_NormalBack = Color.White,
        AlarmBadge_NormalFore = Color.Black,
        AlarmBadge_ActiveBack = Color.Red,
        AlarmBadge_ActiveFore = Color.White,
        AlarmBadge_OfflineBack = Color.FromArgb(255, 255, 224),
        AlarmBadge_OfflineFore = Color.Black,
        WarningBadge_ActiveBack = Color.Orange,
        WarningBadge_ActiveFore = Color.Black,
        StatusValue_CommandFore = Color.FromArgb(16, 124, 16),
        StatusValue_CurrentFore = Color.FromArgb(0, 120, 212),
        StatusLamp_OnBack = Color.LightGreen,
        StatusLamp_OffBack = Color.FromArgb(240, 240, 240),
        StatusProgress_Green = Color.FromArgb(16, 144, 12),
        CmdBtn_EnabledBack = Color.FromArgb(247, 250, 252),
        CmdBtn_DisabledBack = Color.FromArgb(218, 221, 223),
        CmdBtn_HoverBack = Color.FromArgb(232, 235, 237),
        ParamDirty_Fore = Color.Red,
        ParamHintYellow_Back = Color.FromArgb(255, 255, 225),
        ParamReadOnly_Back = Color.FromArgb(245, 226, 196),
        ParamReserved_Back = Color.LightGray,
        ParamReserved_Fore = Color.Black,
        ParamKey_Fore = Color.FromArgb(7, 4, 150),
        KeyIcon_Fill = Color.FromArgb(238, 150, 0),
        ProgramFinish_TimeBack = Color.FromArgb(76, 90, 100),
        ProgramFinish_FinishBack = Color.LightCyan,
        ProgramFinish_Fore = Color.Black,
        ProgramFinish_TimeFore = Color.White,
    };

    /// <summary>
    /// This is the dark colour set, the mirror of the light one. It leaves the Grid_Light* and
    /// Input_Light* members unset, so they hold Color.Empty here, and Grid_LightSelectionBack has
    /// no dark counterpart. The alarm and warning badge colours and KeyIcon_Fill have the same
    /// values as in the light set, so those elements look the same in both themes.
    /// </summary>
    private static UiThemePalette Common_Dark() => new()
    {
        MainFormTopBack = Color.FromArgb(15, 43, 72),
        MainFormTopRow2Back = Color.FromArgb(10, 30, 50),
        MainFormWorkspace = Color.FromArgb(15, 43, 72),
        MainFormFrameBorder = Color.FromArgb(35, 96, 232),
        MainFormFooterBack = Color.FromArgb(10, 30, 50),
        ChildWorkspace = Color.FromArgb(31, 31, 31),
        DwmTitleBar_Back = Color.FromArgb(36, 39, 43),
        DwmTitleBar_Text = Color.White,
        DwmTitleBar_Border = Color.FromArgb(137, 182, 230),
        All_Fore = Color.White,
        Disabled_Fore = Color.FromArgb(160, 160, 160),
        All_BtnHoverBack = Color.FromArgb(61, 61, 61),
        All_BtnHoverBorder = Color.FromArgb(137, 182, 230),
        ToolStrip_ItemHoverBack = Color.FromArgb(53, 53, 53),
        CommandBar_Back = Color.FromArgb(49, 52, 55),
        Grid_DarkBack = Color.FromArgb(46, 46, 46),
        Grid_DarkLine = Color.FromArgb(75, 75, 75),
        GraphSignalColors =
        [
            Color.FromArgb(210, 215, 224),
            Color.FromArgb(84, 214, 126),
            Color.FromArgb(190, 255, 92),
            Color.FromArgb(255, 184, 77),
            Color.FromArgb(92, 182, 255),
            Color.FromArgb(186, 142, 255),
            Color.FromArgb(255, 107, 107),
            Color.FromArgb(255, 120, 214),
            Color.FromArgb(102, 224, 255),
            Color.FromArgb(224, 156, 255),
            Color.FromArgb(255, 215, 0)
        ],
        Input_DarkBack = Color.FromArgb(46, 46, 46),
        Input_DarkFore = Color.White,
        AlarmBadge_NormalBack = Color.White,
        AlarmBadge_NormalFore = Color.Black,
        AlarmBadge_ActiveBack = Color.Red,
        AlarmBadge_ActiveFore = Color.White,
        AlarmBadge_OfflineBack = Color.FromArgb(255, 255, 224),
        AlarmBadge_OfflineFore = Color.Black,
        WarningBadge_ActiveBack = Color.Orange,
        WarningBadge_ActiveFore = Color.Black,
        StatusValue_CommandFore = Color.LightGreen,
        StatusValue_CurrentFore = Color.LightSkyBlue,
        StatusLamp_OnBack = Color.LightGreen,
        StatusLamp_OffBack = Color.FromArgb(46, 46, 46),
        StatusProgress_Green = Color.LightGreen,
        CmdBtn_EnabledBack = Color.FromArgb(46, 46, 46),
        CmdBtn_DisabledBack = Color.FromArgb(31, 31, 31),
        CmdBtn_HoverBack = Color.FromArgb(61, 61, 61),
        ParamDirty_Fore = Color.FromArgb(255, 255, 0),
        ParamHintYellow_Back = Color.FromArgb(40, 40, 80),
        ParamReadOnly_Back = Color.FromArgb(141, 97, 30),
        ParamReserved_Back = Color.FromArgb(60, 60, 60),
        ParamReserved_Fore = Color.FromArgb(160, 160, 160),
        ParamKey_Fore = Color.White,
        KeyIcon_Fill = Color.FromArgb(238, 150, 0),
        ProgramFinish_TimeBack = Color.FromArgb(35, 96, 232),
        ProgramFinish_FinishBack = Color.FromArgb(40, 40, 80),
        ProgramFinish_Fore = Color.White,
        ProgramFinish_TimeFore = Color.White,
    };
}

/// <summary>
/// Plain holder of named colours. Most members are init-only, so they stay fixed once the catalog's
/// object initializer has run. Any member a catalog method does not assign keeps default(Color),
/// which is Color.Empty.
/// </summary>
public sealed class UiThemePalette
{
    public Color MainFormTopBack { get; init; }
    public Color MainFormTopRow2Back { get; init; }
    public Color MainFormWorkspace { get; init; }
    public Color MainFormFrameBorder { get; init; }
    public Color MainFormFooterBack { get; init; }
    public Color ChildWorkspace { get; init; }

    public Color All_Fore { get; init; }
    public Color Disabled_Fore { get; init; }
    public Color All_BtnHoverBack { get; init; }
    public Color All_BtnHoverBorder { get; init; }
    public Color ToolStrip_ItemHoverBack { get; init; }
    public Color DwmTitleBar_Back { get; init; }
    public Color DwmTitleBar_Text { get; init; }
    public Color DwmTitleBar_Border { get; init; }

    public Color CommandBar_Back { get; init; }
    public Color Input_LightBack { get; init; }
    public Color Input_LightFore { get; init; }
    public Color Input_DarkBack { get; init; }
    public Color Input_DarkFore { get; init; }

    public Color Grid_LightBack { get; init; }
    public Color Grid_LightSelectionBack { get; init; }
    public Color Grid_LightLine { get; init; }
    public Color Grid_DarkBack { get; init; }
    public Color Grid_DarkLine { get; init; }

    public Color AlarmBadge_NormalBack { get; init; }
    public Color AlarmBadge_NormalFore { get; init; }
    public Color AlarmBadge_ActiveBack { get; init; }
    public Color AlarmBadge_ActiveFore { get; init; }
    public Color AlarmBadge_OfflineBack { get; init; }
    public Color AlarmBadge_OfflineFore { get; init; }
    public Color WarningBadge_ActiveBack { get; init; }
    public Color WarningBadge_ActiveFore { get; init; }
    public Color StatusValue_CommandFore { get; init; }
    public Color StatusValue_CurrentFore { get; init; }
    public Color StatusLamp_OnBack { get; init; }
    public Color StatusLamp_OffBack { get; init; }
    public Color StatusProgress_Green { get; init; }

    public Color CmdBtn_EnabledBack { get; init; }
    public Color CmdBtn_DisabledBack { get; init; }
    public Color CmdBtn_HoverBack { get; init; }
    public Color ParamDirty_Fore { get; init; }
    public Color ParamHintYellow_Back { get; init; }
    public Color ParamReadOnly_Back { get; init; }
    public Color ParamReserved_Back { get; init; }
    public Color ParamReserved_Fore { get; init; }
    public Color ParamKey_Fore { get; init; }
    /// <summary>
    /// Unlike most members, this one has a public setter, so code holding a palette can change it
    /// after it is built. Because every build returns a new object, the change affects only that
    /// instance. That includes the one held by UiThemeService, until the next theme switch replaces
    /// it.
    /// </summary>
    public Color KeyIcon_Fill { get; set; }

    /// <summary>Program-finish time background.</summary>
    public Color ProgramFinish_TimeBack { get; set; }

    /// <summary>
    /// Defaults to an empty array rather than null, so a palette built without it can still be
    /// enumerated or have its Length read. Both catalog palettes fill it with 11 colours.
    /// </summary>
    public Color[] GraphSignalColors { get; init; } = Array.Empty<Color>();

    public Color ProgramFinish_FinishBack { get; init; }
    public Color ProgramFinish_Fore { get; init; }
    public Color ProgramFinish_TimeFore { get; init; }
    public Color ProgramGrid_EmptyRowBack { get; init; }
}

/// <summary>
/// Holds one process-wide service, created when the type is first used, which starts in the light
/// theme.
/// </summary>
public static class ThemeHub
{
    public static readonly IUiThemeService Instance = new UiThemeService();
}

public sealed class UiThemeService : IUiThemeService
{
    public UiTheme Current { get; private set; } = UiTheme.Light;
    /// <summary>
    /// Starts out matched to the Light value of Current, so Palette can be used before Set is ever
    /// called.
    /// </summary>
    public UiThemePalette Palette { get; private set; } = UiThemeCatalog.BuildCommon(UiTheme.Light);
    /// <summary>
    /// Raised synchronously on the thread that calls Set, after Current and Palette already hold
    /// the new values.
    /// </summary>
    public event EventHandler? ThemeChanged;

    public void Set(UiTheme theme)
    {
        // Setting the theme that is already current does nothing: no palette is rebuilt and no
        // handler runs.
        if (theme == Current) return;
        Current = theme;
        Palette = UiThemeCatalog.BuildCommon(theme);
        ThemeChanged?.Invoke(this, EventArgs.Empty);
    }
}
