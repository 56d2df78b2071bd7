/*
 * Two theme values. Colorful comes first, so it is the default zero value.
 */
namespace Obrabex.Libraries.Registrar.ThemeKeys;

public enum OutlookTheme
{
    Colorful,
    Dark
}
