/*
 * Matches a reference token of five characters, digit, space, digit, space and 'R', as in "1 0 R".
 * The reader state is saved with Snapshot before matching and restored with Rollback at the first
 * mismatch, so a failed attempt leaves the position unchanged.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------

    using System;
    using System.Text;

    #endregion

    internal class ReferenceTokenMatcher : ITokenMatcher
    {
        /// <summary>
        /// Each letter stands for one input character: D a digit, S a single space and R the letter
        /// R.
        /// </summary>
        private static string PATTERN = "DSDSR";
        
        public Token IsMatch(InputReader reader)
        {
            StringBuilder buffer = new StringBuilder();

            reader.Snapshot();

            for (int i = 0; i < PATTERN.Length; i++)
            {
                char expected = PATTERN[i];
                if (processChar(expected, reader.Current))
                {
                    buffer.Append(reader.Current);
                }
                else
                {
                    reader.Rollback();
                    return null;
                }

                reader.MoveNext();
            }

            // On success the reader has moved past all five characters, and the token value is the
            // matched text, for example "3 0 R".
            return new Token(TokenType.Reference, buffer.ToString());
        }

        private bool processChar(char pattern, char current)
        {
            switch (pattern)
            {
                case 'D': // Digit
                    // Char.IsNumber also accepts numeric characters other than 0 to 9.
                    return Char.IsNumber(current);

                case 'R':
                    return current == 'R';

                case 'S':
                    return current == ' ';
            }

            return false;
        }
    }
}
