/*
 * Parses a list of address patterns and decides whether an email address matches it. Each entry is
 * one of these: an exact address, a case-insensitive regex (built from * and ?, or given raw with
 * ^ or $), a [null] marker for a missing address, a named macro resolved at parse time, or a {…}
 * expansion resolved at match time by a caller-supplied function. Matching walks the list in
 * order, and the first entry whose pattern hits decides; the result is false if that entry is
 * negated with !. Expansion results are optimized and cached in a MatchContext under their
 * expansion text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Obrabex.Sdx.ClientServer.CommonData.Linked
{
    [Serializable]
    internal sealed class SmtpAddressWildcard
    {
        /// <summary>
        /// Anchored pattern: a local part of word characters and a few symbols, optionally in
        /// dot-separated pieces, then @, then domain labels each ending in a dot, then a final
        /// label of at least two letters, digits or hyphens. The doubled braces are
        /// interpolated-string escapes and become single braces in the pattern.
        /// </summary>
        private static readonly Regex s_emailRegex = new Regex($@"^[-'`\w_%&={{}}+#]+(\.[-'`\w_%&={{}}+#/]+)*@([a-zA-Z0-9][a-zA-Z0-9\-]*\.)+[a-zA-Z0-9-]{{2,}}$", RegexOptions.Compiled);

        /// <summary>
        /// Null, empty or over-long input fails before matching. The length is taken before
        /// trimming, so surrounding spaces count toward maxLength.
        /// </summary>
        public static bool IsValidEmailAddress(string s, int maxLength = 200)
        {
            if (string.IsNullOrEmpty(s) || s.Length > maxLength)
                return false;

            s = s?.Trim();

            return s_emailRegex.IsMatch(s);
        }


        /// <summary>
        /// _not turns a hit into a rejection, _null marks the form that matches a missing address,
        /// and _expand marks an entry whose _text is handed to the expand function.
        /// </summary>
        private bool _not = false;
        private bool _null = false;
        private bool _expand = false;

        /// <summary>
        /// Set only by optimize, which moves _exactMatch into a case-insensitive set and clears it,
        /// so at most one of the two is non-null.
        /// </summary>
        private HashSet<string> _exactMatchHash;    //большинство пользователей будет в одном файле со множеством адресов одного домена; в этом случае сначала делаем поиск по хэшу.
        private string _exactMatch;
        private Regex _regexMatch;
        /// <summary>
        /// Stays null for every form except a macro reference; an entry with no pattern ends with a
        /// null _macro, and the list check returns true for a null list.
        /// </summary>
        private SmtpAddressWildcard[] _macro;
        private string _text; //для дебага
        static private char[] s_wildcard = new char[] { '?', '*' };

        /// <summary>
        /// Runs of * collapse to one and become a lazy .*?, ? becomes any single character, the
        /// listed metacharacters are escaped, and the result is anchored at both ends. For example
        /// a?c** becomes ^a.c.*?$.
        /// </summary>
        public static string ToRegex(string wildcard)
        {
            if (wildcard == null) return null;
            while (wildcard.Contains("**"))
                wildcard = wildcard.Replace("**", "*");
            StringBuilder sb = new StringBuilder(wildcard.Length);
            sb.Append('^');
            foreach (char ch in wildcard) switch (ch)
                {
                    case '*':
                        sb.Append(".*?");
                        break;
                    case '?':
                        sb.Append('.');
                        break;
                    case '\\':
                    case '^':
                    case '$':
                    case '.':
                    case '[':
                    case ']':
                    case '|':
                    case '(':
                    case ')':
                    case '{':
                    case '}':
                    case '+':
                    case '<':
                    case '>':
                    case '#':
                        sb.Append('\\');
                        sb.Append(ch);
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }

            sb.Append('$');
            return sb.ToString();
        }


        public SmtpAddressWildcard(string text) : this(text, null) { }
        /// <summary>
        /// Prefixes are stripped in order: a leading ! first, then enclosing braces, so !{x} is a
        /// negated expansion but {!x} is not negated. Text starting with ^ or ending with $ is then
        /// taken as a raw regex, before the null keywords and the expansion check.
        /// </summary>
        public SmtpAddressWildcard(string text, IReadOnlyDictionary<string, SmtpAddressWildcard[]> macros)
        {
            if (text.StartsWith("!"))
            {
                _not = true;
                text = text.Substring(1);
            }

            if (text.StartsWith("{") && text.EndsWith("}"))
            {
                _expand = true;
                text = text.Substring(1, text.Length - 2);
            }

            if (text.StartsWith("^") || text.EndsWith("$"))
            {
                _regexMatch = new Regex(text, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                _text = text;
                return;
            }


            if (text.Equals("[null]", StringComparison.OrdinalIgnoreCase) ||
                text.Equals("[nil]", StringComparison.OrdinalIgnoreCase) ||
                text.Equals("[none]", StringComparison.OrdinalIgnoreCase) ||
                text.Equals("null@null", StringComparison.OrdinalIgnoreCase))
            {
                _null = true;
                return;
            }

            if (_expand)
            {
                _text = text;
                return;
            }

            // A bare domain means any mailbox in it: host.test becomes *@host.test.
            if (!text.Contains("@"))
                text = "*@" + text;

            // With a macro table, *@ followed by text starting with _ or [ and ending with _ or ]
            // is a macro name, trimmed of those marks and blanks. For example [staff] becomes
            // *@[staff] and looks up staff. An unknown name yields an empty array, which matches
            // nothing.
            if (macros != null && text.StartsWith("*@") && text.Length > 3 && (text[2] == '_' || text[2] == '[') && (text[text.Length - 1] == '_' || text[text.Length - 1] == ']'))
            {
                var name = text.Substring(3, text.Length - 4).Trim('_', '[', ']', ' ', '\t');
                if (!macros.TryGetValue(name, out _macro))
                    _macro = new SmtpAddressWildcard[0]; //null - макро есть но оно не найдено
                return;
            }
            else if (text.IndexOfAny(s_wildcard) == -1)
                _exactMatch = text;
            else
                _regexMatch = new Regex(ToRegex(text), RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            _text = text;
        }

        /// <summary>
        /// Builds a readable form, not the input. Hash sets show at most three addresses plus a
        /// count of the rest. A macro is shown in parentheses unless it has exactly one member. An
        /// entry with no pattern prints *@*.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (_not) sb.Append('!');
            if (_expand) sb.Append('{');

            if (_null) sb.Append("[null]");
            else if (_exactMatchHash != null)
            {
                if (_exactMatchHash.Count <= 3) sb.Append("[" + string.Join(";", _exactMatchHash.ToArray()) + "]");
                else sb.Append("[" + string.Join(";", _exactMatchHash.Take(3).ToArray()) + " (and " + (_exactMatchHash.Count - 3).ToString() + " more)]");
            }
            else if (_exactMatch != null) sb.Append(_exactMatch);
            else if (_regexMatch != null) sb.Append(_text);
            else if (_macro != null)
            {
                if (_macro.Length != 1) sb.Append('(');
                for (int i = 0; i < _macro.Length; i++)
                {
                    if (i != 0) sb.Append(';');
                    sb.Append(_macro[i].ToString());
                }
                if (_macro.Length != 1) sb.Append(')');
            }
            else sb.Append("*@*"); //all

            if (_expand) sb.Append('}');

            return sb.ToString();
        }

        public string Text { get { return _text; } }

        /// <summary>
        /// A null or empty address matches a [null] entry directly, and other entries test it as
        /// null@null. An expansion is resolved once per context and matched one level deeper. With
        /// no function, a null result or level 5, the entry falls through to the list check with a
        /// null _macro and returns true. A macro list is matched without raising the level.
        /// </summary>
        private bool isMatch(string test, Func<string, SmtpAddressWildcard[]> expandFunc, int level, MatchContext context)
        {
            if (string.IsNullOrEmpty(test))
            {   //name appearing as email when replyto name missing.
                if (_null) return true; //wildcard [null] is a special case. This states that the address is missing.
                test = "null@null"; //note this code is a workaround to customer requiring the ability to refer to a missing ReplyTo address.
            }

            if (expandFunc != null && _expand)
            {   //effective address: {macro/ldap/..query..}
                SmtpAddressWildcard[] effective;
                if (!context.ExpandCache.TryGetValue(_text, out effective))
                {
                    effective = expandFunc(_text);
                    effective = optimize(effective);
                    // Null results are cached as well, so a failed lookup is not repeated within
                    // the same context.
                    context.ExpandCache[_text] = effective;
                }

                if (effective != null && level < 5)
                    return isMatch(effective, test, expandFunc, level + 1, context); //protection against wildcard loop as user might define wildcard {mm/at}, then macro mm could reference at, and at referencing mm.
            }

            if (_exactMatchHash != null) return _exactMatchHash.Contains(test);
            if (_exactMatch != null) return _exactMatch.Equals(test, StringComparison.OrdinalIgnoreCase);
            if (_regexMatch != null) return _regexMatch.IsMatch(test);
            if (_null) return false;
            return isMatch(_macro, test, expandFunc, level, context);
        }

        /// <summary>
        /// Same steps as isMatch, but it awaits the expand function and sends the resolved list
        /// back through the static async overload.
        /// </summary>
        private async Task<bool> isMatchAsync(string test, Func<string, Task<SmtpAddressWildcard[]>> expandFuncAsync, int level, MatchContext context)
        {
            if (string.IsNullOrEmpty(test))
            {   //name appearing as email when replyto name missing.
                if (_null) return true; //wildcard [null] is a special case. This states that the address is missing.
                test = "null@null"; //note this code is a workaround to customer requiring the ability to refer to a missing ReplyTo address.
            }

            if (expandFuncAsync != null && _expand)
            {   //effective address: {macro/ldap/..query..}
                SmtpAddressWildcard[] effective;
                if (!context.ExpandCache.TryGetValue(_text, out effective))
                {
                    effective = await expandFuncAsync(_text).ConfigureAwait(false);
                    effective = optimize(effective);
                    context.ExpandCache[_text] = effective;
                }

                if (effective != null && level < 5)
                    return await isMatchAsync(effective, test, expandFuncAsync, level + 1, context).ConfigureAwait(false); //protection against wildcard loop as user might define wildcard {mm/at}, then macro mm could reference at, and at referencing mm.
            }

            if (_exactMatchHash != null) return _exactMatchHash.Contains(test);
            if (_exactMatch != null) return _exactMatch.Equals(test, StringComparison.OrdinalIgnoreCase);
            if (_regexMatch != null) return _regexMatch.IsMatch(test);
            if (_null) return false;
            return await isMatchAsync(_macro, test, expandFuncAsync, level, context).ConfigureAwait(false);
        }

        /// <summary>
        /// Passing one context to many calls resolves each expansion text once across them. Two
        /// callers that miss the same key at the same time may both run the expansion.
        /// </summary>
        public class MatchContext //performance context - we want to avoid repeated trips macro-to-directory.
        {
            public ConcurrentDictionary<string, SmtpAddressWildcard[]> ExpandCache = new ConcurrentDictionary<string, SmtpAddressWildcard[]>();
        }

        public static Task<bool> IsMatchAsync(SmtpAddressWildcard[] wildcards, string email, Func<string, Task<SmtpAddressWildcard[]>> expandFuncAsync, MatchContext context = null)
        {
            return isMatchAsync(wildcards, email, expandFuncAsync, 0, context ?? new MatchContext());
        }

        /// <summary>
        /// Without an async expand function this defers to the synchronous list match. A null list
        /// accepts every address; an empty list accepts none.
        /// </summary>
        private static async Task<bool> isMatchAsync(SmtpAddressWildcard[] wildcards, string email, Func<string, Task<SmtpAddressWildcard[]>> expandFuncAsync, int level, MatchContext context)
        {
            if (expandFuncAsync == null) return isMatch(wildcards, email, null, level, context);
            if (wildcards == null) return true;
            foreach (var w in wildcards)
            {
                bool match = await w.isMatchAsync(email, expandFuncAsync, level, context).ConfigureAwait(false);
                if (match) return match ^ w._not;
            }
            return false;
        }

        private static SmtpAddressWildcard[] optimize(SmtpAddressWildcard[] exp)
        {
            if (exp == null || exp.Length < 4) return exp;
            List<SmtpAddressWildcard> list = new List<SmtpAddressWildcard>();
            SmtpAddressWildcard lastExact = null;

            for (int i = 0; i < exp.Length; i++)
            {
                if (exp[i]._exactMatch != null && !exp[i]._not && !exp[i]._null)
                {
                    if (lastExact != null)
                    {
                        if (lastExact._exactMatchHash == null)
                        { lastExact._exactMatchHash = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { lastExact._exactMatch }; lastExact._exactMatch = null; }
                        lastExact._exactMatchHash.Add(exp[i]._exactMatch);
                    }
                    else list.Add(lastExact = exp[i]);
                }
                else
                {
                    lastExact = null;
                    list.Add(exp[i]);
                }
            }

            if (list.Count < exp.Length) return list.ToArray();
            return exp;
        }

        public static bool IsMatch(SmtpAddressWildcard[] wildcards, string email, MatchContext context = null)
        {
            return isMatch(wildcards, email, null, 0, context ?? new MatchContext());
        }

        public static bool IsMatch(SmtpAddressWildcard[] wildcards, string email, Func<string, SmtpAddressWildcard[]> expandFunc, MatchContext context = null)
        {
            return isMatch(wildcards, email, expandFunc, 0, context ?? new MatchContext());
        }

        /// <summary>
        /// The first entry whose pattern hits returns true, or false if that entry carries !. An
        /// address that no entry hits is rejected.
        /// </summary>
        private static bool isMatch(SmtpAddressWildcard[] wildcards, string email, Func<string, SmtpAddressWildcard[]> expandFunc, int level, MatchContext context)
        {
            if (wildcards == null) return true;

            foreach (var w in wildcards)
            {
                bool match = w.isMatch(email, expandFunc, level, context);
                if (match) return match ^ w._not;
            }
            return false;
        }

        public static SmtpAddressWildcard[] ParseList(string list)
        {
            return ParseList(list, null);
        }

        public static SmtpAddressWildcard[] ParseList(string list, IReadOnlyDictionary<string, SmtpAddressWildcard[]> macros)
        {
            List<SmtpAddressWildcard> res = new List<SmtpAddressWildcard>();

            if (list == null) return null;

            bool notOnly = true;
            foreach (var w in list.Split(new char[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var wt = w.Trim();
                if (!string.IsNullOrEmpty(wt))
                {
                    var sw = new SmtpAddressWildcard(wt, macros);
                    res.Add(sw);
                    if (!sw.IsNegative) notOnly = false;
                }
            }

            if (res.Count > 0 & notOnly) //if it ends with !, append *
                res.Add(new SmtpAddressWildcard("*@*"));

            return optimize(res.ToArray());
        }


        /// <summary>
        /// Checks this entry and, recursively, its macro members, so callers can tell whether an
        /// expand function is needed.
        /// </summary>
        public bool IsExpand { get { return _expand || (_macro != null && _macro.Any(x => x.IsExpand)); } }
        public bool IsNegative { get { return _not; } }
    }

    /// <summary>
    /// Forward to the static methods; a null context gives each call a fresh cache.
    /// </summary>
    internal static class SmtpAddressWildcardExtensions
    {
        public static bool IsExpand(this SmtpAddressWildcard[] wildcards)
        {
            return wildcards != null && wildcards.Any(x => x.IsExpand);
        }

        public static bool IsMatch(this SmtpAddressWildcard[] wildcards, string email)
        {
            return SmtpAddressWildcard.IsMatch(wildcards, email, null);
        }

        public static bool IsMatch(this SmtpAddressWildcard[] wildcards, string email, Func<string, SmtpAddressWildcard[]> expandFunc)
        {
            return SmtpAddressWildcard.IsMatch(wildcards, email, expandFunc, null);
        }

        public static bool IsMatch(this SmtpAddressWildcard[] wildcards, string email, Func<string, SmtpAddressWildcard[]> expandFunc, SmtpAddressWildcard.MatchContext context)
        {
            return SmtpAddressWildcard.IsMatch(wildcards, email, expandFunc, context);
        }

        public static Task<bool> IsMatchAsync(this SmtpAddressWildcard[] wildcards, string email, Func<string, Task<SmtpAddressWildcard[]>> expandFuncAsync)
        {
            return SmtpAddressWildcard.IsMatchAsync(wildcards, email, expandFuncAsync, null);
        }

        public static Task<bool> IsMatchAsync(this SmtpAddressWildcard[] wildcards, string email, Func<string, Task<SmtpAddressWildcard[]>> expandFuncAsync, SmtpAddressWildcard.MatchContext context)
        {
            return SmtpAddressWildcard.IsMatchAsync(wildcards, email, expandFuncAsync, context);
        }
    }
}
