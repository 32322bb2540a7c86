/*
 * Turns a text key of the parameter view's FW300 lists (category names such as
 * "ParamCategory_IO") into the text of the current UI language. The keys live in the domain's
 * AppText resources, UI-only keys in UiText; a key found in neither is shown as it is.
 */
using TalteVik.Domain.Language;
using TalteVik.WinUI.Language;

namespace TalteVik.WinForms.Views;

internal static class UiResourceResolver
{
    public static string Resolve(string key)
    {
        var k = (key ?? "").Trim();
        if (k.Length == 0)
            return "";

        try
        {
            var text = AppText.ResourceManager.GetString(k, AppText.Culture);
            if (!string.IsNullOrEmpty(text))
                return text;

            text = UiText.ResourceManager.GetString(k, UiText.Culture);
            if (!string.IsNullOrEmpty(text))
                return text;
        }
        catch
        {
            // A missing resource set leaves the key visible instead of breaking the combo.
        }

        return k;
    }
}
