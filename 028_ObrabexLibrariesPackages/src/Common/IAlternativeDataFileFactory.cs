/*
 * Creates writers that mark files as coming from the internet zone.
 */
namespace Obrabex.Libraries.Packages.Common
{
    public interface IAlternativeDataFileFactory
    {
        IAlternativeDataFileWriter Create();
    }
}
