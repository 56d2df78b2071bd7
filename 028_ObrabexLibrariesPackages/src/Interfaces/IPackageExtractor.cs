/*
 * Reads message information from a package stream under a DEM policy for a user principal name,
 * optionally given an existing OpenPackageResult.
 */
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System.IO;

namespace Obrabex.Libraries.Packages.Interfaces
{
    public interface IPackageExtractor
    {
        PackageResult MessageInformation(Stream dataStream, DEMPolicy demPolicy, string upn);

        PackageResult MessageInformation(Stream dataStream, DEMPolicy demPolicy, string upn, OpenPackageResult openPackageResult);
    }
}
