/*
 * Creates a package stream reader over an open stream or a named file.
 */
using Obrabex.Libraries.Packages.Common;
using System.IO;

namespace Obrabex.Libraries.Packages.Providers
{
    public interface IPackageStreamReaderFactory
    {
        IPackageStreamReader Create(Stream containerStream);
        IPackageStreamReader Create(string filename);
    }
}
