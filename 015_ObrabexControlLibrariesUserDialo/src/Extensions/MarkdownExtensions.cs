/*
 * Configures a Markdig pipeline with a fixed set of extensions, and detects strings flagged as
 * markdown by a leading zero-width space.
 */
namespace Obrabex.ControlLibraries.UserDialogs.Extensions
{
    using System;
    using Markdig;

    internal static class MarkdownExtensions
    {
        /// <summary>
        /// These are the same zero-width space as a character and as an HTML numeric entity;
        /// HasMarkdownMark tests only the character form.
        /// </summary>
        public const string MarkdownMarkText = "\u200B";
        public const string MarkdownMarkEntities = "&#8203;";

        /// <summary>
        /// Uses the additional markdown extensions.
        /// </summary>
        /// <param name="pipeline">The pipeline.</param>
        /// <returns>Markdown pipeline.</returns>
        public static MarkdownPipelineBuilder UseSupportedExtensions(this MarkdownPipelineBuilder pipeline)
        {
            // A null builder is replaced by a new one, so callers always get a usable builder
            // back; a non-null builder is changed in place and returned.
            if (pipeline == null)
            {
                pipeline = new MarkdownPipelineBuilder();
            }

            // DisableHtml makes raw HTML in the source be treated as text rather than markup.
            pipeline.UseEmphasisExtras(Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Strikethrough | Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Subscript | Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Superscript | Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Marked | Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Inserted)
                    .UseGridTables()
                    .UsePipeTables()
                    .UseTaskLists()
                    .UseAutoLinks()
                    .UseSoftlineBreakAsHardlineBreak()
                    .DisableHtml();

            return pipeline;
        }

        /// <summary>
        /// Checks for the markdown mark (0x200B) in the text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>True if there's a match.</returns>
        public static bool HasMarkdownMark(this string text)
        {
            // Matches ordinally and only at the start, so a mark elsewhere in the text does not
            // count; null gives false.
            return text?.StartsWith(MarkdownMarkText, StringComparison.Ordinal) ?? false;
        }
    }
}
