using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Sdx.PackageProcessor.Internal;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.PackageProcessor
{
    /// <summary>
    /// This class partners with the core packager to perform password email policy specific behavior.
    /// </summary>
    public class PlainTextEmailPackager : BasePackager
    {
        /// <summary>
        /// Services used to register the package.
        /// </summary>
        private readonly IPackagerServices _packagerServices;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlainTextEmailPackager"/> class.
        /// </summary>
        /// <param name="packagerServices">An implementation of the services the packager needs.</param>
        /// <param name="demMechanism">DEM configuration.</param>
        public PlainTextEmailPackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism)
            : base(packagerServices, demMechanism)
        {
            // Kept here because the base class keeps its copy private; this packager uses it for
            // registration.
            this._packagerServices = packagerServices;
        }

        /// <summary>
        /// Processes the specified package information.
        /// </summary>
        /// <param name="packageInfo">Specifies configuration for package operation.</param>
        /// <param name="progress">Interface implementation to receive progress feedback.</param>
        /// <param name="session">A session context on which operations against the service will be made; this can be the CurrentSession (i.e., the session that is current to thread context) or it can be a session explicitly created for this even to allow the method to execute under different circumstances.</param>
        protected override void process(IPackageInfo packageInfo, IPackagerProgress progress, IEsiSession session)
        {
            // Overrides the whole pipeline, so no container is written and no media id is
            // assigned; registration happens only when mediaset upload is enabled.
            if (this.DataExchangeMechanism.Configuration.IsMediasetUploadEnabled)
            {
                var registration = new Internal.PackageRegistration(this._packagerServices);

                // The flag passed here is always true, because this line runs only when upload is
                // enabled.
                registration.Register(packageInfo, this.DataExchangeMechanism.Configuration.IsMediasetUploadEnabled);
            }
        }

        /// <summary>
        /// Does the same work as process without the null check or progress report; it does not go
        /// through the base Process.
        /// </summary>
        public void Process(IPackageInfo packageInfo)
        {
            if (this.DataExchangeMechanism.Configuration.IsMediasetUploadEnabled)
            {
                var registration = new Internal.PackageRegistration(this._packagerServices);

                registration.Register(packageInfo, this.DataExchangeMechanism.Configuration.IsMediasetUploadEnabled);
            }
        }
    }
}
