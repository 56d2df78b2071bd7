/*
 * Loads an engine for the attachment with the given file name.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal interface IDemEngineLoader
    {
        void LoadEngineForAttachment(string attachmentFilename);
    }
}
