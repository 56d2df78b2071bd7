/*
 * A WPF control whose string indexer returns translated text for a key from the reader published
 * by FileReaderCache.
 */
using System.Windows;
using System.Windows.Controls;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;

namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public class MultiLanguagueDisplayControl : Control
    {
        public string this[string key] => FileReaderCache.ObrabexFileReader[key];
    }
}
