/*
 * Builds a key-to-value map from a flat sequence in which names and values alternate, pairing each
 * name with the object that follows it.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------

    using System.Collections.Generic;

    #endregion

    internal class PdxDictionary : PdxCompoundObject
    {
        /// <summary>
        /// Holds the name that is waiting for its value; it is null when the next item must be a
        /// key.
        /// </summary>
        private PdxName _name;
        private Dictionary<string, PdxObject> _items = new Dictionary<string, PdxObject>();

        public PdxDictionary(IEnumerable<PdxObject> items)
        {
            foreach (PdxObject pdxObj in items)
            {
                Add(pdxObj);
            }
        }

        #region Public Methods -------------------------------------------------------------------------

        /// <summary>
        /// Returns null for a missing key rather than throwing.
        /// </summary>
        public PdxObject GetItem(string key)
        {
            if (_items.ContainsKey(key))
            {
                return _items[key];
            }

            return null;
        }

        public IEnumerable<PdxObject> Values
        {
            get { return _items.Values; }
        }

        protected override void OnAdd(PdxObject pdxObj)
        {
            PdxName pdxName = pdxObj as PdxName;
            if (pdxName != null)
            {
                // A name seen while no key is pending becomes the key, and a name seen while a key
                // is pending is stored as that key's value, as in /Type /Page.
                if (_name == null)
                {
                    _name = pdxName;
                }
                else
                {
                    // Dictionary.Add throws ArgumentException if the same key appears twice in one
                    // dictionary.
                    _items.Add(_name.Value, pdxObj);
                    _name = null;
                }
            }
            else
            {
                // A non-name item with no pending key breaks the alternation and is rejected,
                // while a key still pending at the end of the sequence is dropped without error.
                if (_name == null)
                {
                    throw new PdxParserException("Name expected in dictionary sequence");
                }
                else
                {
                    _items.Add(_name.Value, pdxObj);
                    _name = null;
                }
            }
        }

        #endregion
    }
}
