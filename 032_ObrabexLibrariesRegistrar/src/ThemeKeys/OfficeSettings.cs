using Microsoft.Win32;

namespace Obrabex.Libraries.Registrar.ThemeKeys;

/// <summary>
/// Reads Office's "UI Theme" (DWORD, 4 = Black); a missing or other value is Colorful.
/// </summary>
public sealed class OfficeSettings : IOfficeSettings
{
    private const int BlackTheme = 4;

    public OutlookTheme OutlookThemeRegistry()
    {
        using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\Common", false))
        {
            return key?.GetValue("UI Theme") as int? == BlackTheme ? OutlookTheme.Dark : OutlookTheme.Colorful;
        }
    }
}
