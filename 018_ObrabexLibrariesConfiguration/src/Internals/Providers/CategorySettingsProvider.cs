/*
 * Reads three Outlook category values through the setting factory and packs them into
 * CategorySettings. Each lookup enables both the current-user and the local-machine registry
 * accessors.
 */
using Obrabex.Libraries.Configuration.PolicySettings;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    /// <summary>
    /// Builds the category settings group; each value may be set per user or per machine.
    /// </summary>
    internal sealed class CategorySettingsProvider : IConfigurationGroupProvider<CategorySettings>
    {
        public CategorySettings Get(IConfigurationSettingFactory settingFactory)
        {
            // The defaults apply when no source has a value: -1 for the colour, false for the flag
            // and an empty string for the label list.
            var outlookCategoriesColor = settingFactory.GetInt("OutlookCategoriesColor", -1, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            var outlookDisableCategories = settingFactory.GetBool("OutlookDisableCategories", false, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            var outlookDisableCategoriesForLabels = settingFactory.GetString("OutlookDisableCategoriesForLabels", string.Empty, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());

            // Constructor arguments are positional, so this order must match CategorySettings.
            return new CategorySettings(outlookCategoriesColor, outlookDisableCategories, outlookDisableCategoriesForLabels);
        }
    }
}
