/*
 * Single shared binding source whose indexer forwards key lookups to the cached reader.
 */
namespace Obrabex.ControlLibraries.DynamicTextControl
{
    internal class TranslationSource
    {
        public static TranslationSource Instance { get; } = new TranslationSource();
        public string this[string key] => FileReaderCache.ObrabexFileReader[key];
    }
}
