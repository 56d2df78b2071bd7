using System;
using System.IO;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals
{
    /// <summary>
    /// The cache lives in the local application data folder under "obrabex", one file per user id,
    /// for example "&lt;LocalAppData&gt;\obrabex\&lt;userId&gt;.cache".
    /// </summary>
    internal static class ExpansionCacheUtils
    {
        internal static string GetExpansionCacheFilePath(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentException("'userId' cannot be null or empty.", "userId");
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "obrabex", userId + ".cache");
        }
    }
}
