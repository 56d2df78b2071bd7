/*
 * Strips one leading status prefix, such as "error:", from a message string. Matching ignores
 * case, and the first listed prefix that matches wins.
 */
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    internal static class DemMessageTokenizer
    {
        private static readonly List<string> InfoStateList = new List<string>
        {
            "info:",
            "information:",
            "error:",
            "warning:",
            "warn:",
            "question:",
            "tick:"
        };

        public static string Tokenize(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                foreach (var pfix in InfoStateList)
                {
                    if (message.StartsWith(pfix, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only the prefix is cut, so "Warning: disk full" becomes " disk full"
                        // with the space after the colon kept.
                        return message.Substring(pfix.Length, message.Length - (pfix.Length));
                    }
                }
            }
            // Null becomes an empty string, and text without a listed prefix is returned
            // unchanged.
            return message ?? string.Empty;
        }
    }
}
