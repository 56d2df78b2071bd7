/*
 * Progress sink; BasePackager treats a true result during Writing as cancel.
 */
namespace Obrabex.Sdx.PackageProcessor
{
    public interface IPackagerProgress
    {
        bool UpdateProgress(PackageState state, long? total, long? done);
    }
}
