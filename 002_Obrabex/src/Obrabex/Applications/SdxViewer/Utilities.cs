/*
 * Static helpers that turn sizes, media contents, statuses and security labels into display text,
 * and answer yes/no checks on restrictions and receipts. Display strings are looked up by key in
 * FileReaderCache.ObrabexFileReader. Labels may hold a backslash: text before the first backslash
 * is a prefix and text after it is the display name. The only shared state is the read-only suffix
 * table.
 */
namespace Obrabex.Applications.SdxViewer
{
    using Obrabex.ControlLibraries.DynamicTextControl;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Utilities.
    /// </summary>
    static class Utilities
    {
        /// <summary>
        /// Sizes.
        /// </summary>
        private static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        /// <summary>
        /// Size suffix.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns></returns>
        public static string SizeSuffix(Int64 value)
        {
            // Negative sizes reuse the positive path, with a minus sign in front.
            if (value < 0)
            {
                return "-" + SizeSuffix(-value);
            }
           
            if (value == 0)
            {
                return "0 bytes";
            }

            // Gives the floor of the base-1024 logarithm, which indexes SizeSuffixes. For example,
            // 1536 gives about 1.06, so mag is 1.
            int mag = (int)Math.Log(value, 1024);
            // Shifting by mag*10 bits divides by 1024^mag. For example, 1536 / 1024 = 1.5, which
            // prints as "1.5 KB".
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));
            return $"{adjustedSize:n1} {SizeSuffixes[mag]}";
        }

        /// <summary>
        /// Formats contents summary.
        /// </summary>
        /// <param name="contents">Contents.</param>
        /// <returns></returns>
        public static string FormatContentsSummary(this MediaContents contents)
        {
            // Returns null when contents is null or when it has neither a count nor a size.
            if (contents != null && (contents.FilesCount != null || contents.TotalSize != null))
            {
                var displayText = new StringBuilder();

                if (contents.TotalSize != null)
                {
                    displayText.Append(SizeSuffix((long)contents.TotalSize));
                }

                if (contents.FilesCount != null)
                {
                    // The "ToolsIn" separator is added only when a size was already written, so a
                    // count-only summary has no leading separator.
                    if (displayText.Length > 0)
                    {
                        displayText.Append(" " + FileReaderCache.ObrabexFileReader["ToolsIn"] + " ");
                    }
                    // The format string gets the count and a plural suffix: empty for exactly 1,
                    // "s" for any other count.
                    displayText.AppendFormat(
                        FileReaderCache.ObrabexFileReader["ToolsFile2"],
                        (int)contents.FilesCount,
                        (int)contents.FilesCount == 1 ? string.Empty : "s");
                }

                return displayText.ToString();
            }

            return null;
        }

        /// <summary>
        /// Media status to display.
        /// </summary>
        /// <param name="status">Status.</param>
        /// <returns></returns>
        public static string MediaStatusToDisplay(MediaStatus status)
        {
            // The lookup key is "MediaStatus" followed by the enum value's name.
            var statusTextId = $"MediaStatus{status}";
            return FileReaderCache.ObrabexFileReader[statusTextId];
        }

        /// <summary>
        /// Determines whether [has restriction] [the specified restriction identifier].
        /// </summary>
        /// <param name="restrictionId">The restriction identifier.</param>
        /// <param name="accessInfo">The access information.</param>
        /// <returns>
        ///   <c>true</c> if [has restriction] [the specified restriction identifier]; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasRestriction(string restrictionId, MediaAccessInfo accessInfo)
        {
            // A missing list counts as empty. Only the first entry with a matching Id is checked.
            var restriction = (accessInfo.RestrictionList ?? new Restriction[0])
                .FirstOrDefault(x => x.Id == restrictionId);
            // A restriction is active only when its Value is exactly "1".
            return restriction != null && restriction.Value.Equals("1");
        }

        /// <summary>
        /// Gets the formatted label.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Name</returns>
        public static string GetFormattedLabel(this string name)
        {
            // For example, "A\B" becomes "A (B)". Only the first backslash splits the label. A
            // null or backslash-free name is returned unchanged.
            int index = (name ?? string.Empty).IndexOf('\\');
            if (index < 0)
            {
                return name;
            }

            return name != null ? name.Substring(0, index) + " (" + name.Substring(index + 1) + ")" : string.Empty;
        }

        public static bool IsRootLabel(this SecurityLabel classification)
        {
            // A label is root when its name is empty or nothing follows its first backslash. For
            // example, "Top\" is root.
            return classification.Name != null && string.IsNullOrEmpty(GetDisplayName(classification.Name));
        }

        public static string GetDisplayName(this string name)
        {
            // For example, "A\B" gives "B".
            int index = (name ?? string.Empty).IndexOf('\\');
            if (name != null && index >= 0)
            {
                return name.Substring(index + 1);
            }

            return name;
        }

        public static bool IsReceiptFor(this MediaReceipt receipt, RecipientInfo recipientInfo)
        {
            // Checks the on-behalf-of user before the receipt's own user. Both comparisons with
            // recipientInfo.Filter ignore case.
            if (receipt.OnBehalfOf != null &&
                receipt.OnBehalfOf.UserPrincipalName.Equals(recipientInfo.Filter, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return (receipt.UserInfo != null &&
                receipt.UserInfo.UserPrincipalName.Equals(recipientInfo.Filter, StringComparison.OrdinalIgnoreCase));
        }
    }
}
