using System;

namespace Obrabex.Applications.SdxViewer.Models
{
    //This is a class that will be exposed to the viewModel, so that we can bind to the selections key/value pair
    public class Selection
    {
        /// <summary>
        /// An empty key is rejected as well as a null one.
        /// </summary>
        public Selection(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public object Value { get; set; }
    }
}
