/*
 * Holds the one reader that the display controls and TranslationSource read through a static
 * property. Start, which Autofac calls on container build, fills it; until then it is null.
 */
using Autofac;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;

namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public class FileReaderCache : IStartable
    {
        private readonly IObrabexFileReader _reader;
        public FileReaderCache(IObrabexFileReader reader)
        {
            _reader = reader;
        }

        public static void LoadAndCache(IObrabexFileReader reader)
        {
            ObrabexFileReader = reader;

        }

        public void Start()
        {
            LoadAndCache(_reader);
        }

        public static IObrabexFileReader ObrabexFileReader { get; set; }
    }
}
