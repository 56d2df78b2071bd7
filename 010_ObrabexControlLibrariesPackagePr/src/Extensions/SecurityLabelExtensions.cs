/*
 * Helpers for security label names that may hold a backslash. Text before the first backslash is a
 * prefix, and text after it is the display part.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.ControlLibraries.PackageProperties.Extensions
{
    internal static class SecurityLabelExtensions
    {
        public static string GetFormattedLabel(this string name)
        {
            // "A\B" becomes "A (B)". Only the first backslash splits the name, so "A\B\C" becomes
            // "A (B\C)". Null comes back as null.
            var index = (name ?? string.Empty).IndexOf('\\');
            if (index < 0)
            {
                return name;
            }

            if (name != null)
            {
                return name.Substring(0, index) + @" (" + name.Substring(index + 1) + @")";
            }

            return string.Empty;
        }

        public static bool IsRootLabel(this SecurityLabel classification)
        {
            // True for "" or for a name like "Top\" that has nothing after its first backslash.
            // Null names are never root.
            return classification.Name != null && string.IsNullOrEmpty(GetDisplayName(classification.Name));
        }

        public static string GetDisplayName(string name)
        {
            var index = (name ?? string.Empty).IndexOf('\\');
            // Returns the text after the first backslash, or the whole name when there is none.
            return name != null && index >= 0 ? name.Substring(index + 1) : name;
        }
    }
}
