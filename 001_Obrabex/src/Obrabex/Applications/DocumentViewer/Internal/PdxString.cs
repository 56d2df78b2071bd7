/*
 * Holds the text of a String token unchanged; ToString returns that raw text, which is what
 * PdxStringLiteral appends when a PdxString is added to it.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------


    #endregion

    internal class PdxString : PdxObject
    {
        public PdxString(string value)
        {
            Value = value;
        }

        #region Public Methods --------------------------------------------------------------------

        public override string ToString()
        {
            return Value;
        }

        public string Value { get; private set; }

        #endregion
    }
}
