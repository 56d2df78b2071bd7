using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Class used to perform variable expansion within a string. Variables are written as [[var]] and are looked up in this dictionary
    /// (or through a supplied callback); keys of the form %NAME% fall back to environment variables.
	/// 
	/// Types of replacements:
	/// [[var]]:              the value of the variable (or empty)
	/// [[var:def]]:          the value of the variable, or def if it is empty
	/// [[var?a:x|b:y|z]]:    x if the value equals a, y if it equals b, z (an entry without ':') otherwise; the value itself if nothing matches
	/// text{{ ... }}:        text followed by the expanded section; a section starting with '#' is dropped
    /// </summary>
    public class TemplateExpanderEx : Dictionary<string, string>
    {
        public delegate string ExpandFunc(string var);

		/// <summary>
		/// Ordninoral ignore case string comparer
		/// </summary>
		public TemplateExpanderEx() : this(StringComparer.OrdinalIgnoreCase)
        {
        }

        public TemplateExpanderEx(StringComparer comparer) : base(comparer)
        {
		}

		/// <summary>
		/// Gets the replacement string from within one of the directives.  I.e. string passed into this one should NOT have {{ or ]] in it
		/// </summary>
		public string GetReplacement(string v)
		{
			var key = v ?? string.Empty;
			var values = string.Empty; // i.e. last 80% of value   ?:AAA:ZZZZ
			// Only the first '?' or ':' splits; later ones stay in values, so "a:b:c" gives
			// default "b:c".
			int indexOfDirective = key.IndexOfAny(new char[] { '?', ':' }); // first iteration can be deterministic
			char directive = ' ';
			if (indexOfDirective != -1)
			{
				key = v.Substring(0, indexOfDirective);
				values = v.Substring(indexOfDirective + 1);
				directive = v[indexOfDirective];
			}


			// A key found in the dictionary is never looked up in the environment; a missing
			// %NAME% key is read once and then cached, null included.
			if (!TryGetValue(key, out var value) && (key.Length > 0 && key.StartsWith("%", StringComparison.Ordinal) && key.EndsWith("%", StringComparison.Ordinal)))
			{
				// Its an environment variable that's not set
				value = Environment.GetEnvironmentVariable(key.Trim('%'));
				// Writing during expansion changes the dictionary, so concurrent expansions on one
				// instance share this write.
				this[key] = value; //cache it
			}

			// A missing variable expands to empty, so [[x]] with no entry gives "".
			if (value == null) value = string.Empty; // if we're presented with a null base value then expand it in the "base" case

			// "Directive swtich"`
			switch (directive)
			{
				case ':':
					{
						if (!string.IsNullOrEmpty(value))
							return value; // [[foo]] becomes its value, or if its empty the ?? 
						return values; // fallthrough to ?? 
					}
				case '?':
					{
						// [[var]] == val:foo ? a:b  becomes a if var == foo else its b
						// [[var]] = ? a:b if var is not nothing then its value else | b
						var directiveParams = values.Split('|');
						foreach (var directiveParam in directiveParams)
						{
							// Limit 2 keeps later ':' in the result, so "a:x:y" maps a to "x:y".
							var directiveParts = directiveParam.Split(new char[] { ':' }, 2);
							// An entry without ':' is the default and ends the search, so entries
							// after it are never checked.
							if (directiveParts.Length == 1) return directiveParts[0]; // [[var]] ? only, return whatever we've got there (or empty string)
							// Matching uses the dictionary comparer, case-insensitive by default:
							// "YES" matches an entry "yes".
							if (Comparer.Equals(value, directiveParts[0]))
								return directiveParts[1]; // match, return right match (or empty string)
						}

						return value; // no match, return value
					}
			}

			return value; // no match, return un-translated value (or empty string)
		}

        public static string Expand(string template, ExpandFunc expandFunc)
        {
            if (template == null)
            {
                return null;
            }

            if (template.Contains("{{") && template.Contains("}}"))
            {
                // Lazy groups pair each text-before with the nearest following section; text after
                // the last }} is matched with an empty section, so its [[..]] are expanded too.
                return Regex.Replace(template, "(.*?)(?:\\{\\{(.*?)\\}\\}|\\z)", m =>
                {
					// A null from the callback keeps the raw [[..]] text in the output.
					var left = Regex.Replace(m.Groups[1].Value, @"\[\[([^\]]+)\]\]", m2 => expandFunc(m2.Groups[1].Value) ?? m2.Value);
                    var right = Regex.Replace(m.Groups[2].Value, @"\[\[([^\]]+)\]\]", m2 => expandFunc(m2.Groups[1].Value) ?? m2.Value);

                    // A section starting with '#' is dropped, only the text before it is kept
	                if (right.StartsWith("#", StringComparison.Ordinal))
                        return left;

                    return left + right; // [[prev text]]{{[[variable]] ? true : false}} // if not true, dont output text (it damn well better have been wrapped in {{ }} too
                }, RegexOptions.Singleline);
            }

            // Without a full {{ }} pair only [[..]] tokens are replaced; a name cannot hold ']'.
            return Regex.Replace(template, @"\[\[([^\]]+)\]\]", m => expandFunc(m.Groups[1].Value) ?? m.Value);
        }

        public string Expand(string template)
        {
			return Expand(template, var => GetReplacement(var));
        }

        public static string EscapeHtml(string x)
        {
            if (String.IsNullOrEmpty(x))
            {
                return x;
            }
            // Line breaks become <br /> after encoding, so the tag itself is not escaped.
            return WebUtility.HtmlEncode(x).Replace("\n", "<br />");
        }

        public string ExpandHtml(string template)
        {
			// Replacement values are HTML-escaped; template text outside [[..]] is left as
			// written.
			return Expand(template, var => EscapeHtml(GetReplacement(var) ?? string.Empty));
        }


    }
}
