/*
 * Base for parsed values that are built from a sequence of child values: Add and AddRange pass
 * each child, in order, to the subclass's OnAdd, which decides how to store it.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------

    using System.Collections.Generic;

    #endregion

    internal abstract class PdxCompoundObject : PdxObject
    {
        protected abstract void OnAdd(PdxObject pdxObj);

        public void Add(PdxObject pdxObj)
        {
            OnAdd(pdxObj);
        }

        public void AddRange(IEnumerable<PdxObject> items)
        {
            foreach (PdxObject pdxObj in items)
            {
                Add(pdxObj);
            }
        }
    }
}
