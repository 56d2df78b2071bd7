/*
 * Builds a size predicate that ignores its argument and compares only the two captured sizes.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    internal static class CompletionPredicates
    {
        public static Predicate<bool> ExceedsRegistryMaxSize(long minimumSizeKB, long messageSizeTotalSizeKb)
        {
            return obj => minimumSizeKB > messageSizeTotalSizeKb;
        }
    }
}
