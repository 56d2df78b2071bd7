/*
 * Groups three Outlook category settings, an int, a bool and a string, behind get-only properties
 * read through ICategorySettings. Only this assembly can construct it, and the logging decorator
 * traces all three values.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class CategorySettings : IConfigurationGroup, ICategorySettings
    {

        internal CategorySettings(
            ConfigurationSetting<int> outlookCategoriesColor,
            ConfigurationSetting<bool> outlookDisableCategories,
            ConfigurationSetting<string> outlookDisableCategoriesForLabels)
        {
            OutlookCategoriesColor = outlookCategoriesColor;
            OutlookDisableCategories = outlookDisableCategories;
            OutlookDisableCategoriesForLabels = outlookDisableCategoriesForLabels;
        }

        #region Properties

        public ConfigurationSetting<int> OutlookCategoriesColor { get; }

        public ConfigurationSetting<bool> OutlookDisableCategories { get; }

        public ConfigurationSetting<string> OutlookDisableCategoriesForLabels { get; }

        #endregion
    }
}
