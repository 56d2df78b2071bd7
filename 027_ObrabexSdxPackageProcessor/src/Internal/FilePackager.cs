using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.PackageProcessor.Internal
{
    /// <summary>
    /// A packager class that packages a container for data encryption into file
    /// </summary>
    public class FilePackager : BasePackager
    {
        /// <summary>
        /// Adds nothing to BasePackager; all file packaging behaviour comes from the base class.
        /// </summary>
        public FilePackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism) : base(packagerServices, demMechanism) { }
    }
}
