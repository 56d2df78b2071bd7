/*
 * Supplies the folder in which language files are looked up.
 */
namespace Obrabex.ControlLibraries.DynamicTextControl.Contract
{
    public interface IFolderFinderFactory
    {
        string LanguageFileFolder();
    }
}
