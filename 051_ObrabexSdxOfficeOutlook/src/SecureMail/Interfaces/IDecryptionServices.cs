/*
 * Produces a decrypted header string from a container reader, HTML or not.
 */
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces
{
    internal interface IDecryptionServices
    {
        string GetDecryptedHeader(IContainerReader containerReader, bool html, bool isMessage);
    }
}
