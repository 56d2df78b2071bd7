/*
 * Window base whose indexer looks up translated text through the shared reader.
 */
using System.Windows;

namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public class MultiLanguagueDisplayWindow : Window
    {
        public string this[string key] => FileReaderCache.ObrabexFileReader[key];
    }
}
