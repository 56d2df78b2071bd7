/*
 * Fallback package type whose Create does nothing, returned for unmatched mechanism types.
 */
using Obrabex.Sdx.PackageProcessor;
using System;

namespace Obrabex.Libraries.SwitchPackager.EmailPackageTypes
{
    internal class NoPackageHereType : IEmailPackageType
    {
        public void Create(Guid newPackageId, IPackageInfo packageInfo) { }
    }
}
