/*
 * Builds one merged text table at construction and answers lookups from it. Lookups resolve
 * [[key]] links and turn the literal characters \r\n into a real line break.
 */
using System.Text.RegularExpressions;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;

namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public sealed class ObrabexFileReader : IObrabexFileReader
    {
        private readonly ClientTextDictionary _clientDictionary;

        public ObrabexFileReader(IFileLoader fileLoader)
        {
            // Load order sets precedence: the default file first, then the language-only culture
            // file, the exact culture file and the custom file, each overriding keys of those
            // before it.
            _clientDictionary = new ClientTextDictionary();
            _clientDictionary.LoadFromStream(fileLoader.LoadDefaultFileStream());
            _clientDictionary.LoadFromStream(fileLoader.LoadCultureFileStream());
            _clientDictionary.LoadFromStream(fileLoader.LoadExactCultureFileStream());
            _clientDictionary.LoadFromStream(fileLoader.LoadCustomFileStream());
        }

        public string this[string key]
        {
            get
            {
                // A key that is not found comes back as "$" plus the key, e.g. "Title" gives
                // "$Title".
                var result = "$" + key;
                var linkedRegex = new Regex($@"\[\[([\w\d_:\.-]+)\]\]");
                if (_clientDictionary.ContainsKey(key))
                {
                    result = _clientDictionary[key];
                    var matches = linkedRegex.Matches(result);
                    // Each [[key]] is replaced by that key's raw text once, without nested links
                    // or escapes resolved first; a link to an unknown key becomes "$" plus that key.
                    foreach (Match match in matches)
                    {
                        var linked = match.Groups[1].Value;
                        result = result.Replace(match.Value,
                            _clientDictionary.TryGetValue(linked, out var text) ? text : "$" + linked);
                    }
                }

                return NoEscape(result);
            }
        }

        public string ReplaceWithParameters(string resourceName, params object[] arguments)
        {
            var message = this[resourceName];
            // Formats with string.Format, e.g. text "{0} files" and argument 3 give "3 files". The
            // name comes back as is only when the looked-up text equals it.
            return resourceName == message ? resourceName : string.Format(message, arguments);
        }

        public string NoEscape(string escaped)
        {
            return escaped.Replace(@"\r\n", System.Environment.NewLine);
        }
    }
}
