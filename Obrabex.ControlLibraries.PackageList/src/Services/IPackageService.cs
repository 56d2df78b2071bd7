using System.Collections.Generic;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.ControlLibraries.PackageList.Services
{
    /// <summary>
    /// Lists the packages the current user has sent.
    /// </summary>
    public interface IPackageService
    {
        IEnumerable<MediaInfo> ProvideSentPackages();
    }
}
