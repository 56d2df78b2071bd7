/*
 * Read-only view of the category settings group: a color value, a disable flag and a string
 * setting, each carrying its source and name.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface ICategorySettings
    {
        ConfigurationSetting<int> OutlookCategoriesColor { get; }
        ConfigurationSetting<bool> OutlookDisableCategories { get; }
        ConfigurationSetting<string> OutlookDisableCategoriesForLabels { get; }
    }
}
