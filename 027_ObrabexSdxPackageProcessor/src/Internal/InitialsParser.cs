using System;
using System.Linq;
using System.Text.RegularExpressions;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor.Internal
{
    /// <summary>
    /// This class parses initials from the display and full name of a user account.
    /// </summary>
    internal static class InitialsParser
    {
        /// <summary>
        /// This attempts to derive the initials by parsing the first letter of each word in the DisplayName.
        /// This first removes punctuation and suffixes and then takes the first letter of each word.
        /// This approach can fail on names like Apenzeller and Vonwiller, for example.
        /// </summary>
        /// <param name="userAccountInfo">UserAccountInfo to parse the initials from.</param>
        /// <returns>Initials for the UserRegistration if they exist.</returns>
        internal static Maybe<string> ExtractFromDisplayName(UserAccountInfo userAccountInfo)
        {
            if (!string.IsNullOrEmpty(userAccountInfo?.DisplayName))
            {
                // Suffixes are removed before banners; for example "Doe, John Jr." becomes "Doe,
                // John" and then the initials are "JD".
                string name = RemoveSuffixes(userAccountInfo.DisplayName);
                name = RemoveBanners(name);

                // If the cleanup leaves nothing, the result is None rather than an empty string.
                if (!string.IsNullOrEmpty(name))
                {
                    name = ResolveNameOrder(name);

                    // Takes the first character of each space-separated word; several spaces in a
                    // row do not produce empty words.
                    string initials = string.Join(string.Empty, name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x[0]));

                    return initials;
                }
            }

            return Maybe<string>.None();
        }

        /// <summary>
        /// This extracts the initials using the first letter of the given, middle, and surname of the user account.
        /// </summary>
        /// <param name="userAccountInfo">UserAccountInfo to parse the initials from.</param>
        /// <returns>Initials for the UserRegistration if they exist.</returns>
        internal static Maybe<string> ExtractFromFullName(UserAccountInfo userAccountInfo)
        {
            if (!string.IsNullOrEmpty(userAccountInfo?.GivenName))
            {
                var sb = new System.Text.StringBuilder();

                // With no given name the result is None even if a surname exists; middle name and
                // surname are each optional.
                sb.Append(userAccountInfo.GivenName[0]);

                if (!string.IsNullOrEmpty(userAccountInfo.MiddleName))
                {
                    sb.Append(userAccountInfo.MiddleName[0]);
                }

                if (!string.IsNullOrEmpty(userAccountInfo.Surname))
                {
                    sb.Append(userAccountInfo.Surname[0]);
                }

                return sb.ToString();
            }

            return Maybe<string>.None();
        }

        /// <summary>
        /// Removes known common suffixes from the display name: eg. Senior, Junior, Esq., etc.
        /// </summary>
        /// <param name="name">Display name of the user account.</param>
        /// <returns>New name without the suffixes found.</returns>
        private static string RemoveSuffixes(string name)
        {
            // Removes "Jr."/"Sr."/"Snr." forms, "Esq." and Roman-numeral words such as "III",
            // together with a leading ", " when there is one.
            return Regex.Replace(name, @"(?:,\s)?\b([JS]{1}n?r\.|Esq\.|[IVX]+\b)", string.Empty);
        }

        /// <summary>
        /// Removes the banner line that can be accidentally picked up from some environments.
        /// </summary>
        /// <param name="name">Display name of the user account.</param>
        /// <returns>New name without the banner found.</returns>
        private static string RemoveBanners(string name)
        {
            // Cuts everything from the first whitespace that is followed by a punctuation mark to
            // the end of the text.
            return Regex.Replace(name, @"\s+\p{P}.+", string.Empty);
        }

        /// <summary>
        /// Checks just for the first instance of a comma in the display name and assumes
        /// LastName, FirstName ordering.  It corrects the order just for initial calculation.
        /// </summary>
        /// <param name="name">Display name of the user account.</param>
        /// <returns>Name with first and last names in the correct order.</returns>
        private static string ResolveNameOrder(string name)
        {
            if (name.Any(c => c == ','))
            {
                // Splits only at the first comma: "Doe, John" becomes " John Doe", and the leading
                // space is dropped later by RemoveEmptyEntries.
                return string.Join(" ", name.Split(new[] { ',' }, 2).Reverse());
            }

            return name;
        }
    }
}
