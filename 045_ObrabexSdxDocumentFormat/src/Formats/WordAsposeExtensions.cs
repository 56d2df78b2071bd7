using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    internal class WordAsposeExtensions
    {
        /// <summary>
        /// The word processor extensions of WordAspose's load formats; txt, ini, log and xml are
        /// taken by plain text, which the factory tries first.
        /// </summary>
        private static readonly HashSet<string> s_knownExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "docx", "docm", "doc", "dot", "dotm", "dotx", "odt", "ott", "rtf", "mht", "mhtml", "htm", "html",
        };

        public const Capabilities SupportedCapabilities = Capabilities.Classification;

        public static bool IsSupported(string filename, Capabilities capabilities)
        {
            var ext = Utils.GetLowercaseExtension(filename).Trim('.');
            return s_knownExtensions.Contains(ext) && (capabilities & ~SupportedCapabilities) == 0;
        }
    }
}
