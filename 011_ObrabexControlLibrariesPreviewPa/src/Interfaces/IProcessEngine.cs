using Obrabex.Libraries.Packages.Models;

namespace Obrabex.ControlLibraries.PreviewPane.Interfaces
{
    /// <summary>
    /// Opens and decrypts a package file; <paramref name="previous"/> carries accepted policy notes or an
    /// offline password into a repeated attempt.
    /// </summary>
    public interface IProcessEngine
    {
        PackageResult Process(string pathToPackage, OpenPackageResult previous = null);
    }
}
