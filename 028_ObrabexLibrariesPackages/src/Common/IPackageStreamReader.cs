/*
 * Low-level package access: it builds the container from the encrypted or unencrypted header,
 * finds and copies entry streams, names output files, and closes.
 */
using System.IO;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.Packages.Common
{
    public interface IPackageStreamReader
    {
        string Filename(string directory, INode node);

        IContainer CreateFromEncryptedHeader(Secret key);
        IContainer CreateFromUnencryptedHeader();

        void Copy(Stream sourceStream, Stream destinationStream);

        Stream FindStream(INode node);

        void Close();
    }
}
