/*
 * Reads a reference written as index, space, generation, space, R. Index comes from the first
 * character and Generation from the third, so "1 0 R" gives Index 1 and Generation 0.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------

    using System;

    #endregion

    internal class PdxReference : PdxObject
    {
        public PdxReference(string value)
        {
            Index      = int.Parse(value.Substring(0, 1));
            Generation = int.Parse(value.Substring(2, 1));
        }

        #region Public Properties ----------------------------------------------------------------------

        public int Index { get; private set; }

        public int Generation { get; private set; }

        #endregion
    }
}
