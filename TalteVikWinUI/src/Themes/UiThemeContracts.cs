/*
 * The theme and language selectors and the two contracts the screens share: IUiThemeService is
 * what ThemeHub.Instance exposes (current theme, its palette, a change event and a setter), and
 * IThemeAware marks a control that colours its own subtree, so DockChildBase's recursive walk
 * hands it the palette instead of descending into it.
 */
namespace TalteVik.WinUI.Themes
{
    /// <summary>The application starts in Light.</summary>
    public enum UiTheme
    {
        Light,
        Dark,
    }

    /// <summary>Japanese is the default value, used when neither the OS nor the saved file gives ja or en.</summary>
    public enum UiLanguage
    {
        Japanese,
        English,
    }

    public interface IUiThemeService
    {
        UiTheme Current { get; }
        UiThemePalette Palette { get; }
        event EventHandler? ThemeChanged;
        void Set(UiTheme theme);
    }

    public interface IThemeAware
    {
        void ApplyThemeCore(UiThemePalette p);
    }
}
