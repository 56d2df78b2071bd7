/*
 * Extension helpers for the Outlook add-in: null-to-empty defaults for strings and arrays, checks
 * on whether a protected container may be decrypted for good, readers of the KeepEncrypted policy
 * value, trimming of a structured header's text, flattening of nested recipient lists, and mapping
 * of Outlook recipient types. CanPermanentlyDecrypt builds on IsOutlookRestricted and
 * IsAutomaticDecrypt. The two flatten methods differ only in how they treat a list that has its
 * own SMTP address.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.PackageProcessor;
using Microsoft.Office.Interop.Outlook;
using Recipient = Obrabex.Sdx.Office.Outlook.DataContracts.Recipient;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal static class OutlookExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Returns string.Empty for both null and empty input, otherwise the input itself.
        /// </summary>
        public static string EmptyIfNull(this string s)
        {
            return s.IsNullOrEmpty() ? string.Empty : s;
        }

        /// <summary>
        /// A null array becomes the shared empty array of T, so callers can enumerate without a
        /// null check.
        /// </summary>
        public static T[] EmptyIfNull<T>(this T[] z)
        {
            return z ?? Array.Empty<T>();
        }

        public static bool IsOutlookRestricted(this IContainerReader reader)
        {
            return reader.HasRestriction("NoPrint") || reader.HasRestriction("SDesktop");
        }

        /// <summary>
        /// Checks run in order and the first failing one returns false: restricted (NoPrint or
        /// SDesktop), complex structure, missing CanRemoveSecurity, then the automatic-decrypt
        /// policy; the service locator is consulted only once the reader checks pass.
        /// </summary>
        public static bool CanPermanentlyDecrypt(this IContainerReader reader)
        {
            if (reader.IsOutlookRestricted())
            {
                return false;
            }

            if (reader.IsComplexStructure())
            {
                return false;
            }

            if (!reader.HasRestriction("CanRemoveSecurity"))
            {
                return false;
            }

            // If automatic decrypt then we wont give the permanent decryption option 
            var emailReadSettings = ServiceLocator.Current.GetInstance<IEmailReadSettings>();
            if (emailReadSettings.IsAutomaticDecrypt())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when KeepEncrypted equals IsFalseTrue.True; IsPermanentDecrypt below tests for
        /// IsFalseTrue.Never instead, so at most one of them holds.
        /// </summary>
        public static bool IsAutomaticDecrypt(this IEmailReadSettings emailReadSettings)
        {
            var keepEncrypted = emailReadSettings.KeepEncrypted.Value;
            return keepEncrypted == (int) IsFalseTrue.True;
        }

        public static bool IsPermanentDecrypt(this IEmailReadSettings emailReadSettings)
        {
            var keepEncrypted = emailReadSettings.KeepEncrypted.Value;
            return keepEncrypted == (int)IsFalseTrue.Never;
        }

        public static string ToContentString(this StructuredHeader header)
        {
            string s = header.ToString();
            // Drops the first two characters and the last one: a 10-character string keeps indexes
            // 2 through 8, a 3-character string gives an empty string, and anything shorter makes
            // Substring throw ArgumentOutOfRangeException.
            var stringBuilder = s.Substring(2, s.Length - 3);
            return stringBuilder;
        }

        /// <summary>
        /// Depth-first: a recipient with an SMTP address is added and its Members are still
        /// expanded, so a list L with an address and members A and B yields L, A, B; a null array
        /// yields nothing.
        /// </summary>
        public static IEnumerable<Recipient> Flatten(this Recipient[] recipients)
        {
            var recipientsList = new List<Recipient>();
            foreach (var recipient in recipients ?? new Recipient[0])
            {
                if (!string.IsNullOrEmpty(recipient.Smtp))
                {
                    recipientsList.Add(recipient);
                }

                recipientsList.AddRange(Flatten(recipient.Members));
            }

            return recipientsList;
        }

        /// <summary>
        /// Unlike Flatten, a recipient with an SMTP address is kept whole and its members are
        /// skipped, so the same L yields only L; only recipients without an address are expanded.
        /// </summary>
        public static IEnumerable<Recipient> FlattenForMime(this Recipient[] recipients)
        {
            var recipientsList = new List<Recipient>();
            foreach (var recipient in recipients ?? new Recipient[0])
            {
                if (!string.IsNullOrEmpty(recipient.Smtp))
                {
                    recipientsList.Add(recipient);
                    continue;
                }

                if (recipient.Members.Length > 0)
                {
                    // A Distribution list without a primary SMTP address
                    // Recursively add its members
                    recipientsList.AddRange(FlattenForMime(recipient.Members));
                }
            }

            return recipientsList;
        }

        public static RecipientType ToRecipientType(this OlMailRecipientType type)
        {
            switch (type)
            {
                case OlMailRecipientType.olOriginator:
                    return RecipientType.Sender;
                case OlMailRecipientType.olTo:
                    return RecipientType.To;
                case OlMailRecipientType.olCC:
                    return RecipientType.Cc;
                case OlMailRecipientType.olBCC:
                    return RecipientType.Bcc;
                // Any other Outlook recipient type maps to Unknown rather than throwing.
                default:
                    return RecipientType.Unknown;
            }
        }
    }
}
