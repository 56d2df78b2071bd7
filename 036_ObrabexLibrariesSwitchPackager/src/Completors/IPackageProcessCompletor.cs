/*
 * Contract for running a packager against package information once it has been set up.
 */
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.PackageProcessor.Internal;

namespace Obrabex.Libraries.SwitchPackager.Completors
{
    public interface IPackageProcessCompletor
    {
        void Process(BasePackager filePackager, IPackageInfo packageInfo);
    } 
}
