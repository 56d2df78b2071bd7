/*
 * Lists the kinds of token the parser distinguishes. Reference stands for a whole matched
 * reference such as "1 0 R".
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    internal enum TokenType
    {
        WhiteSpace,
        OpenBracket,
        CloseBracket,
        OpenParentheses,
        CloseParentheses,
        BackSlash,
        ForwardSlash,
        /// <summary>
        /// '<<'
        /// </summary>
        StartDictionary,
        /// <summary>
        /// '>>'
        /// </summary>
        EndDictionary,
        String,
        Number,
        Reference,
        EndOfLine
    }
}
