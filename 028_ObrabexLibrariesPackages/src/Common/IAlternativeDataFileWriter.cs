/*
 * Marks the named file as coming from the internet zone, returning a bool.
 */
namespace Obrabex.Libraries.Packages.Common
{
    public interface IAlternativeDataFileWriter
    {
        bool CreateInternetZone(string filename);
    }
}
