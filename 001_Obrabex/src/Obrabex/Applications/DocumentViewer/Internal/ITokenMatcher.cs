/*
 * Contract for matchers that try to read one token at the reader's position and return null when
 * nothing matches.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    internal interface ITokenMatcher
    {
        Token IsMatch(InputReader reader);
    }
}
