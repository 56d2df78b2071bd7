/*
 * Parsed array value that keeps its items in insertion order; items arrive through the base Add
 * path, which calls OnAdd here.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------

    using System;
    using System.Collections.Generic;

    #endregion

    internal class PdxArray : PdxCompoundObject
    {
        private List<PdxObject> _items = new List<PdxObject>();

        public PdxArray()
        {

        }

        /// <summary>
        /// Each item goes through Add rather than straight into the list, so construction uses the
        /// same OnAdd path as later additions.
        /// </summary>
        public PdxArray(IEnumerable<PdxObject> items)
        {
            foreach (PdxObject pdxObj in items)
            {
                Add(pdxObj);
            }
        }

        #region Overrides of PdxCompoundObject ---------------------------------------------------------

        protected override void OnAdd(PdxObject pdxObj)
        {
            _items.Add(pdxObj);
        }

        /// <summary>
        /// Shows only the item count, for example Array(3).
        /// </summary>
        public override string ToString()
        {
            return "Array(" + _items.Count.ToString() + ")";
        }

        /// <summary>
        /// Returns a copy, so changes a caller makes to the returned array do not alter the stored
        /// items.
        /// </summary>
        public PdxObject[] GetItems()
        {
            return _items.ToArray();
        }

        #endregion
    }
}
