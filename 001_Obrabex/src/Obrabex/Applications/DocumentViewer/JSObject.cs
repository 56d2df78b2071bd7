/*
 * Exposes a COM-visible object whose public methods pass trace messages on to the application
 * trace, keep a private in-memory key/value store, and forward page count and current page to the
 * viewer given at construction.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Collections.Generic;

namespace Obrabex.Applications.DocumentViewer
{
    [ComVisible(true)]
    public class JSObject
    {
        private readonly IViewer _viewer;
        /// <summary>
        /// Lives only as long as this instance; nothing written here is persisted.
        /// </summary>
        readonly Dictionary<string, string> _storage = new Dictionary<string, string>();

        public JSObject(IViewer viewer)
        {
            _viewer = viewer;
        }

        public void Trace(string message)
        {
            App.Trace(EventIds.JSTraceEvent1, message);
        }

        //writes to some storage apart from the cookie storage
        public void WriteToStorage(string key, string value) {
            _storage[key] = value;
        }
         
        //reads from that storage
        public string ReadFromStorage(string key){
            if (_storage.ContainsKey(key))
            {
                return _storage[key];
            }
            return null;
        }

        public void SetPageCount(int count) {
            _viewer.SetTotalPages(count);
        }


        public void SetCurrentPage(int page) {
            _viewer.SetCurrentPage(page);
        }
    }
}
