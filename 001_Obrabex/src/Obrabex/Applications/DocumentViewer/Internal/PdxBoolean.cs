/*
 * Holds a parsed boolean value, which is set once in the constructor and cannot change afterwards
 * because its setter is private.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------


    #endregion

    internal class PdxBoolean : PdxObject
    {
        public PdxBoolean(bool value)
        {
            Value = value;
        }

        #region Public Properties ----------------------------------------------------------------------

        public bool Value { get; private set; }

        #endregion
    }
}
