/*
 * Consumes a run of whitespace at the reader's position and returns it as one WhiteSpace token. It
 * returns null when the current character is not whitespace, and in that case the reader has not
 * moved.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    using System.Text;

    internal class WhiteSpaceMatcher : ITokenMatcher
    {
        /// <summary>
        /// Six characters count as whitespace: NUL, tab, line feed, form feed, carriage return and
        /// space.
        /// </summary>
        private static char[] s_whitespace = new[] { '\u0000', '\t', '\n', '\f', '\r', ' ' };

        public static bool IsWhiteSpace(char c)
        {
            foreach (var ch in s_whitespace)
            {
                if (ch == c)
                {
                    return true;
                }
            }
            return false;
        }

        public Token IsMatch(InputReader reader)
        {
            var buffer = new StringBuilder();

            // Checking IsEnd first stops the loop at the end of the input, before Current is read.
            while (!reader.IsEnd)
            {
                if (!IsWhiteSpace(reader.Current))
                {
                    break;
                }
                buffer.Append(reader.Current);
                reader.MoveNext();
            }

            if (buffer.Length > 0)
            {
                return new Token(TokenType.WhiteSpace, buffer.ToString());
            }
            else
            {
                return null;
            }
        }
    }
}
