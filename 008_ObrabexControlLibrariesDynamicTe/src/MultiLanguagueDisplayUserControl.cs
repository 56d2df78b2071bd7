/*
 * UserControl base whose indexer returns translated text for a key from the shared reader.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public class MultiLanguagueDisplayUserControl : UserControl
    {
        public string this[string key] => FileReaderCache.ObrabexFileReader[key];
    }
}
