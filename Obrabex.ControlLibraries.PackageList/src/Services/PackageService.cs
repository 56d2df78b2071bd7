using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.ControlLibraries.PackageList.Services
{
    /// <summary>
    /// Searches the session's server with no filter and no flags, which returns the packages the user owns.
    /// </summary>
    internal sealed class PackageService : IPackageService
    {
        private readonly IRequirePackageSearch _requirePackageSearch;

        public PackageService(IRequirePackageSearch requirePackageSearch)
        {
            _requirePackageSearch = requirePackageSearch;
        }

        public IEnumerable<MediaInfo> ProvideSentPackages()
        {
            var result = _requirePackageSearch.Search(null, MediaInfoComponents.Default, MediaSearchFlags.None);
            return result?.Data ?? Enumerable.Empty<MediaInfo>();
        }
    }
}
