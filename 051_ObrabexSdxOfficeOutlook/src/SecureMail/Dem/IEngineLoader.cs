/*
 * Loads an engine from the given file name.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal interface IEngineLoader
    {
        void Load(string filename);
    }
}
