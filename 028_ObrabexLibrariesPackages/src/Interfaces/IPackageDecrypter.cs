/*
 * Opens a package container from a stream, optionally given an existing OpenPackageResult.
 */
using Obrabex.Libraries.Packages.Models;
using System.IO;

namespace Obrabex.Libraries.Packages.Interfaces
{
    public interface IPackageDecrypter
    {
        OpenPackageResult OpenContainer(Stream containerStream);

        OpenPackageResult OpenContainer(Stream containerStream, OpenPackageResult openPackageResult);
    }
}
