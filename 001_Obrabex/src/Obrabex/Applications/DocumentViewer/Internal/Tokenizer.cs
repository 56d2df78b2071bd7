/*
 * Turns PDX text into a token array for PdxObjectParser by offering one shared InputReader to each
 * matcher in turn. A matcher either returns a token after moving the reader past it, or returns
 * null with the reader where it started. That is why NumberMatcher and the dictionary branch of
 * SymbolMatcher roll back to their snapshot. InputReader keeps one snapshot only, so a matcher
 * cannot rely on a snapshot taken by another. IsDelimiter is the shared boundary test that ends
 * number and string runs.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Splits PDX text into tokens; the matchers are tried in order and the first match wins.
    /// </summary>
    internal class Tokenizer
    {
        /// <summary>
        /// Order breaks ties: numbers are tried before strings, so "42" is a Number and "42x" a
        /// String. The matchers shown keep no state, so one static set serves every call.
        /// </summary>
        private static readonly ITokenMatcher[] s_matchers =
        {
            new WhiteSpaceMatcher(),
            new ReferenceTokenMatcher(),
            new SymbolMatcher(),
            new NumberMatcher(),
            new StringMatcher(),
        };

        public Token[] Tokenize(string input)
        {
            var reader = new InputReader(input);
            var tokens = new List<Token>();

            // Each token returned must consume input; a matcher returning a token without moving
            // would loop here forever.
            while (!reader.IsEnd)
            {
                Token token = null;
                foreach (var matcher in s_matchers)
                    if ((token = matcher.IsMatch(reader)) != null)
                        break;

                // For example, a lone '<' is refused by SymbolMatcher and, being a delimiter, also
                // by StringMatcher.
                if (token == null)
                    throw new PdxParserException("Unexpected character '" + reader.Current + "' in input string");
                tokens.Add(token);
            }

            return tokens.ToArray();
        }

        /// <summary>Characters that end a number or string run.</summary>
        internal static bool IsDelimiter(char c)
        {
            // '{', '}', '%', '+' and '-' are not delimiters, so "a-b" stays one string run.
            return "[]()\\/<>".IndexOf(c) >= 0 || WhiteSpaceMatcher.IsWhiteSpace(c);
        }
    }

    /// <summary>Matches [ ] ( ) \ / and the dictionary markers &lt;&lt; &gt;&gt;.</summary>
    internal class SymbolMatcher : ITokenMatcher
    {
        public Token IsMatch(InputReader reader)
        {
            TokenType type;
            switch (reader.Current)
            {
                case '[': type = TokenType.OpenBracket; break;
                case ']': type = TokenType.CloseBracket; break;
                case '(': type = TokenType.OpenParentheses; break;
                case ')': type = TokenType.CloseParentheses; break;
                case '\\': type = TokenType.BackSlash; break;
                case '/': type = TokenType.ForwardSlash; break;
                case '<':
                case '>':
                    {
                        // Rolling back to this snapshot puts a single '<' or '>' back, leaving it
                        // for the next matcher.
                        char c = reader.Current;
                        reader.Snapshot();
                        reader.MoveNext();
                        if (reader.Current != c)
                        {
                            reader.Rollback();
                            return null;
                        }
                        reader.MoveNext();
                        // "<<" becomes StartDictionary and ">>" becomes EndDictionary, each with
                        // its two characters as text.
                        return new Token(c == '<' ? TokenType.StartDictionary : TokenType.EndDictionary, new string(c, 2));
                    }
                default:
                    return null;
            }

            // Single-character symbols use that character as the token text.
            var token = new Token(type, reader.Current.ToString());
            reader.MoveNext();
            return token;
        }
    }

    /// <summary>Matches an optionally signed number with digits and '.', ending at a delimiter or the input end.</summary>
    internal class NumberMatcher : ITokenMatcher
    {
        public Token IsMatch(InputReader reader)
        {
            var buffer = new StringBuilder();
            reader.Snapshot();

            // The sign is kept only if digits follow; otherwise the rollback below returns it to
            // the input.
            if (reader.Current == '+' || reader.Current == '-')
            {
                buffer.Append(reader.Current);
                reader.MoveNext();
            }

            bool digits = false;
            // Dots may appear anywhere in the run, so ".5" and "5." both qualify.
            while (!reader.IsEnd && (char.IsDigit(reader.Current) || reader.Current == '.'))
            {
                digits |= char.IsDigit(reader.Current);
                buffer.Append(reader.Current);
                reader.MoveNext();
            }

            // "12abc" is a string, not a number followed by a string.
            if (!digits || !(reader.IsEnd || Tokenizer.IsDelimiter(reader.Current)))
            {
                // A lone "-" or "." has no digit, so it is rolled back here and ends up as a
                // String token.
                reader.Rollback();
                return null;
            }

            return new Token(TokenType.Number, buffer.ToString());
        }
    }

    /// <summary>Matches a run of characters up to the next delimiter.</summary>
    internal class StringMatcher : ITokenMatcher
    {
        public Token IsMatch(InputReader reader)
        {
            var buffer = new StringBuilder();
            while (!reader.IsEnd && !Tokenizer.IsDelimiter(reader.Current))
            {
                buffer.Append(reader.Current);
                reader.MoveNext();
            }

            // An empty run returns null without moving, so an unmatched delimiter reaches the
            // error in Tokenize.
            return buffer.Length > 0 ? new Token(TokenType.String, buffer.ToString()) : null;
        }
    }
}
