/*
 * Opens language files from the folder supplied at construction. File names come from the
 * LanguageFile setting, with an optional culture part inserted before the extension. A missing
 * file yields an empty MemoryStream rather than null, which the dictionary then reads as empty.
 */
using System.IO;
using System.Threading;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.DynamicTextControl.Properties;


namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public sealed class ObrabexFileLoader : IFileLoader
    {
        private readonly string _workingFolder;

        public ObrabexFileLoader(IFolderFinderFactory folderDirectory)
        {
            _workingFolder = folderDirectory.LanguageFileFolder();
        }

        private Stream LoadFileStream(string fileName)
        {
            var path = Path.Combine(_workingFolder, fileName);
            if (!File.Exists(path))
            {
                return new MemoryStream();
            }

            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public Stream LoadCultureFileStream()
        {
            var culture = Thread.CurrentThread.CurrentUICulture.Name;
            // For UI culture "de-DE" only "de" is used; a name without a dash, such as "de" or the
            // invariant "", loads nothing here.
            var dash = culture.IndexOf('-');
            if (dash >= 0)
            {
                return LoadFileStream(Path.Combine(_workingFolder,
                    GetCultureFileName(Settings.Default.LanguageFile, culture.Substring(0, dash))));
            }

            return new MemoryStream();
        }

        public Stream LoadExactCultureFileStream()
        {
            // The full culture name is inserted as is, e.g. "de-DE" turns a LanguageFile of
            // "Texts.txt" into "Texts.de-DE.txt".
            var culture = Thread.CurrentThread.CurrentUICulture.Name;
            {
                return LoadFileStream(Path.Combine(_workingFolder,
                    GetCultureFileName(Settings.Default.LanguageFile, culture)));
            }
        }

        public Stream LoadCustomFileStream()
        {
            return LoadFileStream(Path.Combine(_workingFolder, GetCultureFileName(Settings.Default.LanguageFile, "custom")));
        }

        public Stream LoadDefaultFileStream()
        {
            return LoadFileStream(Settings.Default.LanguageFile);
        }

        private static string GetCultureFileName(string fileName, string cultureName)
        {
            // Inserts the culture part between name and extension, e.g. "Texts.txt" with "custom"
            // gives "Texts.custom.txt".
            return $"{Path.GetFileNameWithoutExtension(fileName)}.{cultureName}{Path.GetExtension(fileName)}";
        }
    }
}
