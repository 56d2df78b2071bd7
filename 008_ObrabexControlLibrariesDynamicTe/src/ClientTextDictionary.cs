/*
 * Parses key=value language text into a string dictionary. LoadFromStream reads a whole stream as
 * UTF-8 and splits it into lines. It skips comment lines and lines without '=', and stores each
 * remaining pair. Calling it again with another stream merges into the same entries, so a later
 * file's value replaces an earlier one for the same key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
namespace Obrabex.ControlLibraries.DynamicTextControl
{
    internal sealed class ClientTextDictionary : Dictionary<string, string>
    {
        /// <summary>
        /// A null stream is ignored; any other stream is disposed after reading, so callers must
        /// not use it again.
        /// </summary>
        public void LoadFromStream(Stream languageFile)
        {
            if (languageFile == null)
            {
                return;
            }

            using (languageFile)
            {
                LoadFromOpenStream(languageFile);
            }
        }

        private void LoadFromOpenStream(Stream languageFile)
        {
            // An empty stream, such as the empty MemoryStream returned for a missing file, has
            // length zero and adds nothing.
            var count = (int)languageFile.Length;
            if (count > 0)
            {
                var buffer = new byte[count];
                languageFile.Read(buffer, 0, count);
                ReadToDictionary(Encoding.UTF8.GetString(buffer, 0, count));
            }
        }

        private void ReadToDictionary(string text)
        {
            var reader = new StringReader(text);
            using (reader)
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!SkipForCommentsAndEmptyLine(line))
                    {
                        ProcessLine(line);
                    }

                }
            }
        }

        private void ProcessLine(string line)
        {
            var equalsIndex = line.IndexOf('=');
            // The key is everything before the first '='; "Title = Main" gives key "Title" and
            // value " Main", untrimmed.
            var key = line.Substring(0, equalsIndex).Trim();
            var value = line.Substring(equalsIndex + 1);
            // Duplicate keys keep the last value read, e.g. "A=1" then "A=2" leaves "2".
            if (ContainsKey(key))
            {
                this[key] = value;
                return;
            }

            Add(key, value);
        }


        private bool SkipForCommentsAndEmptyLine(string line)
        {
            // returns true for blank lines or lines starting with "//" or "#" or not containing an '='
            return line.StartsWith("//", StringComparison.Ordinal) ||
                   line.StartsWith("#", StringComparison.Ordinal) || !line.Contains('=');
        }
    }
}
