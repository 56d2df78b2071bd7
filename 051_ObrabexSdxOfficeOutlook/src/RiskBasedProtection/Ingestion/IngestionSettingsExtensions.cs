/*
 * Derives the V1 ingestion file names from the file suffix in the settings.
 */
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Server.Utilities;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal static class IngestionSettingsExtensions
    {
        /// <summary>
        /// With no suffix the name is the fixed default and does not pass through SecureFilename;
        /// with a suffix s it is ingestionstate.s.log passed through SecureFilename.
        /// </summary>
        public static string IngestionFilename(this IngestionSettings settings)
        {
            return string.IsNullOrEmpty(settings.IngestionFileSuffix)
                ? "ingestionstate.log"
                : $"ingestionstate.{settings.IngestionFileSuffix}.log".SecureFilename();
        }

        /// <summary>The V1 load log beside the state file: "ingestionstate.log" gives "ingestionstate.history.log".</summary>
        public static string IngestionHistoryFilename(this IngestionSettings settings)
        {
            return System.IO.Path.ChangeExtension(settings.IngestionFilename(), ".history.log");
        }
    }
}
