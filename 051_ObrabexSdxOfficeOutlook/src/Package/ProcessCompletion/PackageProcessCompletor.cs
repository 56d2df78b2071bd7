/*
 * Runs a packager over a package, passing itself as the progress sink together with the session
 * given at construction.
 */
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.PackageProcessor.Internal;

namespace Obrabex.Sdx.Office.Outlook.Package.ProcessCompletion
{
    internal class PackageProcessCompletor : IPackageProcessCompletor, IPackagerProgress
    {
        private readonly IEsiSession _session;

        public PackageProcessCompletor(IEsiSession session)
        {
            _session = session;
        }

        public void Process(BasePackager filePackager, IPackageInfo packageInfo)
        {
            filePackager.Process(packageInfo, this, _session);
        }

        /// <summary>
        /// Ignores the reported state and counts and always answers false.
        /// </summary>
        public bool UpdateProgress(PackageState state, long? total, long? done)
        {
            return false;
        }
    }
}
