/*
 * Tests LargeFileMode against the values 0 (off), 1 (drag and drop) and 2 (full side bar), one
 * predicate per value. Any other value makes all three predicates return false.
 */
using Obrabex.Libraries.Configuration.PolicySettings;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Contains Large File Transfer (LFT) Settings enum extension methods.
    /// </summary>
    internal static class LftSettingsExtension
    {
        public static bool IsLftModeOff(this ILftSettings lftSettings)
        {
            return lftSettings.LargeFileMode.Value == 0;
        }

        public static bool IsLftModeDragAndDrop(this ILftSettings lftSettings)
        {
            return lftSettings.LargeFileMode.Value == 1;
        }

        public static bool IsLftModeFullSideBar(this ILftSettings lftSettings)
        {
            return lftSettings.LargeFileMode.Value == 2;
        }
    }
}
