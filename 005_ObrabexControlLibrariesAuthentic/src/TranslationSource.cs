/*
 * Singleton whose indexer passes each key lookup to the shared ObrabexFileReader in
 * FileReaderCache.
 */
using Obrabex.ControlLibraries.DynamicTextControl;

namespace Obrabex.ControlLibraries.Authentication
{
    internal sealed class TranslationSource
    {
        public static TranslationSource Instance { get; } = new TranslationSource();

        public string this[string key] => FileReaderCache.ObrabexFileReader[key];
    }
}
