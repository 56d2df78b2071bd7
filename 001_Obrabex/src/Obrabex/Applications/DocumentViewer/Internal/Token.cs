/*
 * Immutable pair of a token type and optional text, produced by the matchers and consumed by the
 * parser.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------

    using System;

    #endregion

    internal class Token
    {
        public Token(TokenType type) : this(type, null)
        {
        }

        public Token(TokenType type, string value)
        {
            Type  = type;
            Value = value;
        }

        #region Public Methods --------------------------------------------------------------------

        /// <summary>
        /// Shows just the type when there is no text, and otherwise the type followed by the quoted
        /// text, for example Number '12'.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Value))
            {
                return Type.ToString();
            }
            else
            {
                return string.Format("{0} '{1}'", Type.ToString(), Value);
            }
        }

        #endregion

        #region Public Properties -----------------------------------------------------------------

        public TokenType Type { get; private set; }

        public string Value { get; private set; }

        #endregion
    }
}
