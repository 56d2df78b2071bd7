/*
 * Builds decrypted header text from a container reader, as HTML or plain, for messages or not.
 */
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces
{
    internal interface IDecryptionTextServices
    {
        string GetDecryptedHeader(IContainerReader containerReader, bool html, bool isMessage);
    }
}
