/*
 * String and ribbon helpers for security labels, plus a media-contents summary and receipt
 * matching. Label names carry a hierarchy as "parent\child", split at the first backslash.
 * GetTopLevelName, GetDisplayName and GetFormattedLabel take its parts, IsRootLabel relies on
 * GetDisplayName, and the ribbon XML builders use them for captions. A ribbon control id is "l"
 * plus the label id, with "Parent" appended for non-root dynamic menus; GetRootID strips both to
 * recover the label id.
 */
using System;
using System.Linq;
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.ControlLibraries.SecureMail.Windows;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Microsoft.Office.Core;
using System.Xml.Linq;
using Obrabex.ControlLibraries.DynamicTextControl;
using Path = System.IO.Path;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    static class OtherExtensions
    {
        

        /// <summary>
        /// Removes "\\something" from the end of a string
        /// </summary>
        public static string GetTopLevelName(this string name)
        {
            // Splits at the first backslash only: "Secret\Internal" gives "Secret" and "A\B\C"
            // gives "A". With no backslash the input is returned as is, null included.
            int index = (name ?? "").IndexOf('\\');
            return index < 0 ? name : name.Substring(0, index);
        }

        /// <summary>
        /// Removes "something\\" from the start of a string
        /// </summary>
        public static string GetDisplayName(this string name)
        {
            // "Secret\Internal" gives "Internal" and "A\B\C" gives "B\C". "Secret\" gives an empty
            // string, which IsRootLabel treats as a root.
            int index = (name ?? "").IndexOf('\\');
            return index < 0 ? name : name.Substring(index + 1);
        }

        public static string GetFormattedLabel(this string name)
        {
            // "Secret\Internal" becomes "Secret (Internal)", and "A\B\C" becomes "A (B\C)". Names
            // without a backslash, and null, are returned unchanged.
            int index = (name ?? "").IndexOf('\\');
            if (index < 0) return name;

            string root = name.Substring(0, index);
            string child = name.Substring(index + 1);

            return root + " (" + child + ")";
        }

        public static XElement ToDropdownButton(this SecurityLabel label, XNamespace xn)
        {
            // The button label shows only the part after the first backslash, and falls back to
            // the label Id when Name is blank. The supertip uses the label's Description, or a
            // localized default when it is empty. The callback attributes name ribbon handler
            // methods, so they must match those method names.
            return
                new XElement(xn + "button",
                             new XAttribute("id", "l" + label.Id),
                             new XAttribute("label", (!string.IsNullOrWhiteSpace(label.Name) ? label.Name : label.Id).GetDisplayName()),
                             new XAttribute("getDescription", "OnClassificationsDropDownMenuGetItemDescription"),
                             new XAttribute("getImage", "OnClassificationsDropDownMenuGetItemImage"),
                             new XAttribute("getScreentip", "GetClassificationsDropDownScreenTip"),
                             new XAttribute("supertip", label.Description.IsNullOrEmpty() ? FileReaderCache.ObrabexFileReader["RibbonDocumentClassificationDropDownMenuSuperTip"] : label.Description),
                             new XAttribute("onAction", "OnClassificationsDropDownMenuItemClick"));
        }

        public static XElement ToDynamicMenu(this SecurityLabel label, XNamespace xn)
        {
            string postscript = "";
            // Non-root labels get "Parent" appended to the menu id, which GetRootID removes again.
            // For Id 42 with a non-root name the id is "l42Parent"; for a root label it is "l42".
            if (!label.IsRootLabel())
                postscript = "Parent";
            return
                new XElement(xn + "dynamicMenu",
                             new XAttribute("id", "l" + label.Id + postscript),
                             new XAttribute("label", (!string.IsNullOrWhiteSpace(label.Name) ? label.Name : label.Id).GetTopLevelName()),
                             new XAttribute("tag", label.Name.GetTopLevelName()),
                             new XAttribute("getContent", "GetClassificationsSubMenuContent"),
                             new XAttribute("getImage", "OnClassificationsDropDownMenuGetItemImage"),
                             new XAttribute("getDescription", "OnClassificationsDropDownMenuGetItemDescription"),
                             new XAttribute("getScreentip", "GetClassificationsDropDownScreenTip"),
                             new XAttribute("supertip", label.Description.IsNullOrEmpty() ? FileReaderCache.ObrabexFileReader["RibbonDocumentClassificationDropDownMenuSuperTip"] : label.Description));
        }
        
        public static string RemoveFromEnd(this string s, string suffix)
        {
            // Removes the suffix case-sensitively; a string without the suffix is returned
            // unchanged.
            return s.EndsWith(suffix) ? s.Substring(0, s.Length - suffix.Length) : s;        
        }

        /// <summary>
        /// A sub menu has a "Parent" after the ID, this removed it
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static string GetRootID(this IRibbonControl control)
        {
            // Drops the first character, which is the "l" prefix the ribbon builders add, then any
            // trailing "Parent". Both "l42Parent" and "l42" give "42".
            string id = control.Id.Substring(1);
            if (id.EndsWith("Parent"))
                id = id.RemoveFromEnd("Parent");
            return id;
        }

        public static bool IsRootLabel(this SecurityLabel classification)
        {
            // True only for a non-null name whose part after the first backslash is empty, such as
            // "Secret\" or the empty string. A name with no backslash, such as "Secret", is not a
            // root, because GetDisplayName returns it whole.
            return classification.Name != null && classification.Name.GetDisplayName().IsNullOrEmpty();
        }

        /// <summary>
        /// Creates a bespoke string representing a file and media folder contents object, containing the total size
        /// and file count in the specific format.
        /// </summary>
        /// <returns>The string representation of the contents count.</returns>
        public static string FormatContentsSummary(this MediaContents contents)
        {
            // Returns null when contents is null or when neither size nor count is set. Otherwise
            // the size comes first, and the localized connective is added only when a size
            // precedes the count.
            if (contents != null && (contents.FilesCount != null || contents.TotalSize != null))
            {
                var sb = new System.Text.StringBuilder();

                if (contents.TotalSize != null)
                {
                    sb.Append(Utilities.SizeSuffix(contents.TotalSize));
                }
                if (contents.FilesCount != null)
                {
                    if (sb.Length > 0) sb.Append(" " + FileReaderCache.ObrabexFileReader["ToolsIn"] + " ");
                    // The second format argument is the plural suffix: a count of 1 gets an empty
                    // string, and any other count, 0 included, gets "s".
                    sb.AppendFormat(FileReaderCache.ObrabexFileReader["ToolsFile2"], contents.FilesCount, (contents.FilesCount == 1 ? string.Empty : "s"));
                }

                return sb.ToString();
            }
            return null;
        }

        public static bool IsReceiptFor(this MediaReceipt receipt, RecipientInfo recipientInfo)
        {
            // The on-behalf-of user is checked before the receipt's own user. A match between
            // either principal name and the recipient filter counts, ignoring case.
            if (receipt.OnBehalfOf != null && receipt.OnBehalfOf.UserPrincipalName.Equals(recipientInfo.Filter, StringComparison.OrdinalIgnoreCase))
                return true;

            if (receipt.UserInfo != null && receipt.UserInfo.UserPrincipalName.Equals(recipientInfo.Filter, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }
    }
}
