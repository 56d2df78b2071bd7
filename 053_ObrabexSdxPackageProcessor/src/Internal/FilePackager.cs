/*
 * Adds nothing to BasePackager: the container is written to the given ContainerFile, then
 * registered.
 */
using Obrabex.Sdx.Container;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.PackageProcessor.Internal {
	class FilePackager : BasePackager {

		public FilePackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism) : base(packagerServices, demMechanism) {
		
		}
	}
}
