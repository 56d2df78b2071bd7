/*
 * Picks the best-matching localized string for a UI culture from a collection, an array or a
 * multi-value string. Every overload hands its input to LocalizedString.FindMatching with true as
 * the second argument and the given culture, which may be null. The FindBestValue overloads return
 * the match's Value, or null when nothing matches.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Obrabex.Sdx.Server.Utilities
{
    public static class LocalizedStringExtensions
    {
        public static LocalizedString FindBest(this IReadOnlyCollection<LocalizedString> strings, CultureInfo uiCulture = null)
        {
            return LocalizedString.FindMatching(strings, true, uiCulture);
        }

        public static string FindBestValue(this IReadOnlyCollection<LocalizedString> strings, CultureInfo uiCulture = null)
        {
            var match = LocalizedString.FindMatching(strings, true, uiCulture);

            // Checking for no match here returns null instead of failing when Value is read.
            if (match == null)
            {
                return null;
            }

            return match.Value;
        }

        public static string FindBestValue(this LocalizedString[] strings, CultureInfo uiCulture = null)
        {
            var match = LocalizedString.FindMatching(strings, true, uiCulture);

            if (match == null)
            {
                return null;
            }

            return match.Value;
        }

        public static string FindBestValue(this string multiString, CultureInfo uiCulture = null)
        {
            // The string is first split into its parts by LocalizedString.Parse, then matched the
            // same way as the collection overloads.
            var match = LocalizedString.FindMatching(LocalizedString.Parse(multiString), true, uiCulture);

            if (match == null)
            {
                return null;
            }

            return match.Value;
        }
    }
}
