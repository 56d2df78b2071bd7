/*
 * Holds a parsed name as its text; the parser builds one from the string token that follows a
 * forward slash, and dictionaries use names as keys.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------


    #endregion

    internal class PdxName : PdxObject
    {
        public PdxName(string value)
        {
            Value = value;
        }

        #region Public Properties ----------------------------------------------------------------------

        public string Value { get; private set; }

        #endregion
    }
}
