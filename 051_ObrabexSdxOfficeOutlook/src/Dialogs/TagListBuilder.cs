/*
 * Turns answers to tag requests into name=value tags appended to DEM selection parameters. The
 * three Build methods differ in where the value comes from: the first option's answer, a chosen
 * classification's Id, or a free-text answer. Each resolves the tag name, formats the pair and
 * replaces TagList with a new array holding the old tags plus the new one.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.ControlLibraries.UserDialogs.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    internal class TagListBuilder
    {
        public static void BuildSingleOptionResult(Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.RequestTagDetails details, Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMSelectionParameters parameters)
        {
            // With no options both result and item are null, so a null answer is formatted.
            var result = details.Options.FirstOrDefault();
            var item = result?.Answer;
            var tagName = BuildTagName(details.TagName, details);
            var tag = FormatTag(tagName, item);

            // Existing tags keep their order and the new tag goes last; duplicates are not
            // checked.
            var tagList = new List<string>(parameters.TagList ?? new string[0]) { tag };
            parameters.TagList = tagList.ToArray();
        }

        public static void BuildMultipleOptionResult(Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.RequestTagDetails details, Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMSelectionParameters parameters, ClassificationItem classification)
        {
            var tagName = BuildTagName(details.TagName, details);
            var tag = FormatTag(tagName, classification.Id);

            var tagList = new List<string>(parameters.TagList ?? new string[0]) { tag };
            parameters.TagList = tagList.ToArray();
        }

        public static void BuildQuestionAnsAnswerResult(Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.RequestTagDetails details, Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMSelectionParameters parameters, string question, string answer)
        {
            // The name is built from the question passed in, not from details.Question.
            var tagName = BuildTagName(details.TagName, question);
            var tag = FormatTag(tagName, answer);

            var tagList = new List<string>(parameters.TagList ?? new string[0]) { tag };
            parameters.TagList = tagList.ToArray();
        }

        public static string BuildTagName( string tagName, Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.RequestTagDetails details )
        {
            // A star is replaced by the question, trimmed of spaces, ? and : and then filtered.
            // Example: name Dept-* with question Department? gives Dept- followed by
            // FilterTag(Department).
            if ( tagName.Contains( "*" ) )
            {
                tagName = tagName.Replace( "*", PackageUtilities.FilterTag( details.Question.Trim( ' ', '?', ':' ) ) );
            }

            return tagName;
        }

        public static string BuildTagName( string tagName, string question )
        {
            // Same substitution as above, but the question text is passed in directly.
            if ( tagName.Contains( "*" ) )
            {
                tagName = tagName.Replace( "*", PackageUtilities.FilterTag( question.Trim( ' ', '?', ':' ) ) );
            }

            return tagName;
        }

        public static string FormatTag( string tagName, string answer )
        {
            // Only the answer is filtered here; the name's question part was filtered when the
            // name was built.
            return $"{tagName}={PackageUtilities.FilterTag( answer )}";
        }
    }
}
