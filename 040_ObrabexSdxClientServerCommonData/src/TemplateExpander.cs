/*
 * Fills [[name]] placeholders in text from a string dictionary that is case-insensitive by
 * default, with optional defaults and value maps. The static Expand finds the placeholders and
 * calls a callback for each one. The instance Expand and ExpandHtml supply callbacks that look the
 * name up through GetReplacement, then escape the result for markdown or HTML. Text inside {{ }}
 * blocks is expanded too, but a block whose expanded content starts with '#' is dropped, and the
 * braces are removed from the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    public class TemplateExpander : Dictionary<string,string>
    {
        public TemplateExpander() : this( StringComparer.OrdinalIgnoreCase ) { }
        public TemplateExpander(StringComparer comparer ) : base( comparer) { }
        public TemplateExpander( IDictionary<string, string> dictionary ) : base( dictionary ) { }
        public TemplateExpander( IDictionary<string, string> dictionary, IEqualityComparer<string> comparer) : base( dictionary, comparer) { }
        /// <summary>
        /// The first '?' or ':' picks the mode. "name:default" gives the default when the value is
        /// missing or empty. "name?a:x|b:y|z" tries the pieces from left to right, comparing the
        /// value with the dictionary comparer; a piece without ':' is returned as it is. With
        /// status=b, "status?a:Yes|b:No|Other" gives "No", and with status=c it gives "Other". When
        /// nothing matches and there is no fallback, the raw value is returned. A null name is
        /// looked up as an empty string.
        /// </summary>
        protected virtual string GetReplacement(string e)
        {
            string replacementVariable = e ?? string.Empty;
            string defaultValue = string.Empty;
            int indexOfDefaultSeparator = replacementVariable.IndexOfAny(new[] { '?', ':' });
            char defaultSeparatorMarker = ' ';
            if (indexOfDefaultSeparator != -1)
            {
                replacementVariable = e.Substring(0, indexOfDefaultSeparator);
                defaultValue = e.Substring(indexOfDefaultSeparator + 1);
                defaultSeparatorMarker = e[indexOfDefaultSeparator];
            }

            string value;
            this.TryGetValue(replacementVariable, out value);
            value = value ?? string.Empty;
            switch (defaultSeparatorMarker)
            {
                case '?':
                    foreach (var map in defaultValue.Split('|'))
                    {
                        var bits = map.Split(new[] { ':' }, 2);
                        if (bits.Length == 1)
                            return bits[0];
                        if (Comparer.Equals(value, bits[0]))
                            return bits[1];
                    }
                    break;
                case ':':
                default:
                    if (string.IsNullOrEmpty(value))
                        value = defaultValue;
                    break;
            }
            return value;
        }
        public static string Expand( string template, ExpandFunc expandFunc)
        {
            if (template == null)
                return null;

            // The block path runs only when both markers appear; otherwise only [[ ]] placeholders
            // are replaced.
            if (template.Contains("{{") && template.Contains("}}"))
            {
                // The pattern lazily takes the text up to each {{...}} block, or up to the end of
                // the input. Singleline lets text and blocks span newlines.
                return Regex.Replace(
                    template,
                    @"(.*?)(?:\{\{(.*?)\}\}|\z)",
                    e => {
                        var text = Regex.Replace(e.Groups[1].Value, @"\[\[([^\]]+)\]\]", e2 => expandFunc(e2.Groups[1].Value) ?? e.Value);
                        var markdown = Regex.Replace(e.Groups[2].Value, @"\[\[([^\]]+)\]\]", e2 => expandFunc(e2.Groups[1].Value) ?? e.Value);
                        if (markdown.StartsWith("#"))
                            return text;
                        return text + markdown;
                    },
                    RegexOptions.Singleline );
            }
            else
            {
                // A callback that returns null leaves the placeholder text in place.
                return Regex.Replace(template, @"\[\[([^\]]+)\]\]", e => expandFunc(e.Groups[1].Value) ?? e.Value);
            }
            
        }

        public delegate string ExpandFunc(string var);
        
        public virtual string Expand(string template)
        {
            // For a template marked as markdown, each replacement is escaped before it is
            // inserted, so values cannot add formatting.
            var markdown = MarkdownHelper.HasMarkdownMark(template);
            return Expand(template, var =>
            {
                var value = GetReplacement(var);
                if (!markdown)
                    return value;
                return MarkdownHelper.MarkdownEscape(value,false);
            });
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the markdown mark is removed, the
        /// text is HTML-encoded and each newline becomes &lt;br /&gt;.
        /// </summary>
        public static string EscapeHtml( string x)
        {
            if (string.IsNullOrEmpty(x))
                return x;
            return WebUtility.HtmlEncode(MarkdownHelper.RemoveMarkdownMark(x)).Replace("\n", "<br />");
        }

        public virtual string ExpandHtml(string template)
        {
            return Expand(template, var =>
                EscapeHtml(
                GetReplacement(var) ?? String.Empty
                )
            );
        }
    }
}
