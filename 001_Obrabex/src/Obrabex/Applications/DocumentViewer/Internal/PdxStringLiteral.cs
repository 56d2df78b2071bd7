/*
 * Collects the text of a parenthesised literal. The parser appends characters and strings to it
 * directly, and Add appends the ToString of each child.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------

    using System.Text;

    #endregion

    internal class PdxStringLiteral : PdxCompoundObject
    {
        private StringBuilder _buffer = new StringBuilder();

        #region Public Methods --------------------------------------------------------------------

        public void Append(char c)
        {
            _buffer.Append(c);
        }

        public void Append(string value)
        {
            _buffer.Append(value);
        }

        /// <summary>
        /// Every child added through Add or AddRange ends up here, and the text of its ToString
        /// becomes part of the literal.
        /// </summary>
        protected override void OnAdd(PdxObject pdxObj)
        {
            _buffer.Append(pdxObj.ToString());
        }

        /// <summary>
        /// Value gives the raw text, while ToString wraps it in double quotes, so the text ab shows
        /// as "ab".
        /// </summary>
        public override string ToString()
        {
            return "\"" + Value + "\"";
        }

        public string Value
        {
            get { return _buffer.ToString(); }
        }

        #endregion
    }
}
