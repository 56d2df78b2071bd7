/*
 * Contract returning the Outlook theme as one of the two OutlookTheme values.
 */
namespace Obrabex.Libraries.Registrar.ThemeKeys;

public interface IOfficeSettings
{
    OutlookTheme OutlookThemeRegistry();
}
