/*
 * Maps a security label to an Outlook category named with the fixed prefix plus the label name,
 * creates that category in the session when it is absent, and attaches it to an item's Categories
 * string. SetSwitchLabelCategory finds the item's label in the classification policy and honours
 * the settings that turn categories off globally or for certain label ids. It leaves one prefixed
 * category on the item and gives non-plain mail items an icon index. Failures are traced, not
 * thrown. DeleteObrabexCategories removes every prefixed category from the session.
 */
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using CommonServiceLocator;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Contains ItemCategory utility methods for Outlook Emails and Calendar Events.
    /// </summary>
    internal sealed class ItemCategories
    {
        /// <summary>
        /// Label ids containing any of these words, ignoring case, count as plain; for example, an
        /// id of "Corp-Public" contains "public". Plain labels get an uncoloured category and no
        /// icon change.
        /// </summary>
        private const string PlainLabels = "public;plain;unencrypted";
        private const string ObrabexPrefix = "Obrabex Switch: ";

        /// <summary>
        /// Returns an existing category whose name matches ignoring case, and otherwise adds one.
        /// The colour, taken from the category settings or set to none for plain labels, applies
        /// only when the category is created, so an existing category keeps its colour.
        /// </summary>
        public static Category CreateCategory(SecurityLabel label)
        {
            OlCategoryColor categoryColor = ServiceLocator.Current.GetInstance<ICategorySettings>().ToCategoryColor();

            string name = ObrabexPrefix + label.Name;

            // Make the category for the "plain" labels grey
            if (PlainLabels.Split(';').Any(l => label.Id.IndexOf(l, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                categoryColor = OlCategoryColor.olCategoryColorNone;
            }

            foreach (Category item in Globals.SwitchAddin.Application.Session.Categories)
            {
                if (item.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            return Globals.SwitchAddin.Application.Session.Categories.Add(name, categoryColor, OlCategoryShortcutKey.olCategoryShortcutKeyNone);
        }

        public static void SetSwitchLabelCategory(ClassificationPolicy classificationPolicy, ISdxItemWrapperAbstraction wrapper)
        {
            try
            {
                // The setting is cast straight to bool. An exception from that cast or from any
                // later step lands in the outer catch and is traced.
                if ((bool)ServiceLocator.Current.GetInstance<ICategorySettings>().OutlookDisableCategories)
                {
                    Globals.SwitchAddin.Trace(AddinEventIds.CategoriesDisabled);
                    return;
                }

                // Exact, case-sensitive id match. If the policy has no label for the item's
                // classification, the item is left unchanged.
                SecurityLabel label = classificationPolicy.Labels.FirstOrDefault(l => l.Id == wrapper.ClassificationId);

                if (label != null)
                {
                    string disabledLabels = (string)ServiceLocator.Current.GetInstance<ICategorySettings>().OutlookDisableCategoriesForLabels;

                    // The disabled list is semicolon-separated and matched as substrings of the
                    // label id. Empty entries from a trailing ';' are skipped and never
                    // matched.
                    if (!string.IsNullOrEmpty(disabledLabels) && disabledLabels.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Any(l => label.Id.IndexOf(l, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        Globals.SwitchAddin.Trace(AddinEventIds.CategoriesDisabledForLabel, label.Id);
                        return;
                    }

                    Category category = CreateCategory(label);

                    // Categories is a semicolon-separated string, and each branch leaves the new
                    // name followed by ';'. If the name is already present as a substring, nothing
                    // changes.
                    if (wrapper.UnderlyingWrapper.Categories == null)
                    {
                        wrapper.UnderlyingWrapper.Categories = category.Name + ";";
                    }
                    else if (!wrapper.UnderlyingWrapper.Categories.Contains(category.Name))
                    {
                        // Contains is a substring test on the whole string. With no prefixed
                        // category present, the new one is appended and the other categories are
                        // kept. With one present, the whole string is replaced, so every other
                        // category on the item is dropped as well.
                        if (!wrapper.UnderlyingWrapper.Categories.Contains(ObrabexPrefix))
                        {
                            // Add category to end of list
                            wrapper.UnderlyingWrapper.Categories += category.Name + ";";
                        }
                        else
                        {
                            // Overwrite current classifications
                            wrapper.UnderlyingWrapper.Categories = category.Name + ";";
                        }
                    }

                    // Plain labels stop here after the category is set, so their mail items keep
                    // the default icon.
                    if (PlainLabels.Split(';').Any(l => label.Id.IndexOf(l, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        return;
                    }

                    // Only mail items get the icon index; for other items the cast yields null and
                    // nothing is set. A failure to set the property is ignored, so the category
                    // already set stays.
                    try
                    {
                        ((wrapper.UnderlyingWrapper.Item as MailItem))?.PropertyAccessor.SetProperty(Mapi.MapiPropertyTags.PR_ICON_INDEX, 272);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception e)
            {
                // Failures are traced with the full exception dump and not rethrown, so exceptions
                // from the body do not reach callers.
                Globals.SwitchAddin.Trace(AddinEventIds.FailedToSetCategory1, Obrabex.Common.Diagnostics.ExceptionDumper.Dump(e));
            }
        }

        /// <summary>
        /// Walks the 1-based Categories collection by index and re-reads Count on each pass. After
        /// Remove(i) the following categories shift down, so i-- revisits the same index. The
        /// prefix test here is case-sensitive, unlike the name lookup in CreateCategory.
        /// </summary>
        public static void DeleteObrabexCategories()
        {
            for (int i = 1; i <= Globals.SwitchAddin.Application.Session.Categories.Count; i++)
            {
                if (Globals.SwitchAddin.Application.Session.Categories[i].Name.StartsWith(ObrabexPrefix))
                {
                    Globals.SwitchAddin.Application.Session.Categories.Remove(i);
                    i--;
                }
            }
        }
    }
}
