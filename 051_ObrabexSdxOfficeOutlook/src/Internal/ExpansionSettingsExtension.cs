/*
 * Converts the expansion timeout policy, given in seconds, into a TimeSpan. Zero or a negative
 * value yields null, meaning no timeout; a value of 30 gives 30 seconds.
 */
using Obrabex.Libraries.Configuration.PolicySettings;
using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal static class ExpansionSettingsExtension
    {
        public static TimeSpan? ExpansionTimeout(this IExpansionSettings expansionSettings)
        {
            if (expansionSettings.ExpansionTimeoutSecs.Value > 0)
                return TimeSpan.FromSeconds(expansionSettings.ExpansionTimeoutSecs.Value);
            return null;
        }
    }
}
