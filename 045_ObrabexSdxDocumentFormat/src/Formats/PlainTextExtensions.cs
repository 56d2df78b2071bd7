/*
 * Decides by file extension alone whether a file is handled as plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    internal class PlainTextExtensions
    {
        /// <summary>
        /// Matching ignores case, and the empty entry admits names without an extension.
        /// </summary>
        private static readonly HashSet<string> s_knownExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "",
            "txt", "md", "ini", "log", "csv","tsv", "xml",
            "cs", "cpp", "h", "hpp", "py", "php", "c", "pl", "js", "json",
            "bat", "config", "cmd", "ps1",
        };

        public static bool IsSupported(string filename, Capabilities capabilities)
        {
            // we don't support any capabilities.
            var ext = Utils.GetLowercaseExtension(filename);
            // Trim('.') lets ".txt" and "txt" match the same entry.
            return capabilities == Capabilities.None && s_knownExtensions.Contains(ext.Trim('.'));
        }
    }
}
