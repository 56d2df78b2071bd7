using Obrabex.Libraries.Configuration.PolicySettings;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    internal static class CategorySettingsExtension
    {
        public static Outlook.OlCategoryColor ToCategoryColor(this ICategorySettings categorySettings)
        {
            // An unset or unknown color falls back to orange.
            if (System.Enum.IsDefined(typeof(Outlook.OlCategoryColor) , categorySettings.OutlookCategoriesColor.Value))
            {
                return (Outlook.OlCategoryColor) categorySettings.OutlookCategoriesColor.Value;
            }

            return Outlook.OlCategoryColor.olCategoryColorOrange;
        }
    }
}
