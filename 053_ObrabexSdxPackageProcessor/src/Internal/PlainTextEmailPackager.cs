/*
 * Overriding process skips preProcess, container writing and all progress reports; it registers
 * the package only when mediaset upload is enabled, using the services passed to its constructor.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.PackageProcessor.Internal {
	class PlainTextEmailPackager : BasePackager {

		private readonly IPackagerServices _packagerServices;

		public PlainTextEmailPackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism) : base(packagerServices, demMechanism) {
			this._packagerServices = packagerServices;
		}

		protected override void process(PackageInfo packageInfo, IPackagerProgress progress, Libraries.SessionManagement.IEsiSession session) {

			if(this.DataExchangeMechanism.Configuration.IsMediasetUploadEnabled) {
				var registration = new PackageRegistration(this._packagerServices);
				// Inside this branch the includeFileInfo argument is always true.
				registration.Register(packageInfo, this.DataExchangeMechanism.Configuration.IsMediasetUploadEnabled);
			}
		}
	}
}
