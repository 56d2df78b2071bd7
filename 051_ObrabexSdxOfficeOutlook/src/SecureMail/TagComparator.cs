/*
 * Decides whether a request tag matches any logging tag in the logging settings. The logging tags
 * are separated by semicolons, and each is a case-insensitive pattern in which "*" stands for any
 * run of characters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Obrabex.Libraries.Configuration.PolicySettings;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    class TagComparator : ITagComparator
    {
        readonly ILoggingSettings _loggingSettings;

        public TagComparator(ILoggingSettings loggingSettings)
        {
            _loggingSettings = loggingSettings;
        }

        public bool AnyRequestTagMatchLoggingTags(string requestTag)
        {
            // The setting is cast to string, so it must hold a string or null.
            var loggingTags = (string)_loggingSettings.LoggingTags;

            if (string.IsNullOrEmpty(loggingTags) || string.IsNullOrEmpty(requestTag))
            {
                return false;
            }

            // Empty segments, such as those produced by ";;", are dropped. The first match ends
            // the search.
            return loggingTags
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList()
                .Any(loggingTag => CheckMatch(requestTag, loggingTag));
        }

        private bool CheckMatch(string messageTag, string loggingTag)
        {
            if (string.IsNullOrEmpty(loggingTag) || string.IsNullOrEmpty(messageTag))
            {
                return false;
            }
            const RegexOptions options = RegexOptions.IgnoreCase;
            // Escaping turns "*" into "\*", which is then swapped for ".*", and the anchors make
            // the pattern cover the whole tag. For example, "fin*" matches "Finance" but not
            // "prefinance".
            var regex = new Regex(
                "^" + Regex.Escape(loggingTag).Replace(@"\*", @".*") + "$",
                options);

            return regex.IsMatch(messageTag);
        }
    }
}
