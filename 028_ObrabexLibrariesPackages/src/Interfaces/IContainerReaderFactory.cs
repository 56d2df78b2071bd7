/*
 * Creates readers for a package given as a stream or file path: either a header reader that needs
 * no access info, or a full container reader that uses media access info.
 */
using Obrabex.Libraries.Packages.Attachments;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.IO;

namespace Obrabex.Libraries.Packages.Interfaces
{
    public interface IContainerReaderFactory
    {
        IUnencryptedHeaderReader CreateUnencryptedHeaderReader(Stream stream);

        IContainerReader CreateContainerReader(Stream stream, MediaAccessInfo mediaAccessInfo);

        IContainerReader CreateContainerReader(string pathToPackage, MediaAccessInfo mediaAccessInfo);
    }
}
