/*
 * Validate returns false at the first required (non-optional) restriction whose Id is not in the
 * fixed supported list, compared case-insensitively. Optional restrictions never fail it, and an
 * empty array passes.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.Common
{
    public static class PackageRestrictionValidator
    {
        private static readonly string[] SupportedRestrictions = { "DependentFiles", "CanRemoveSecurity", "NoExtract", "SDesktop", "NoPrint" };

        public static bool Validate(Restriction[] packageRestriction)
        {
            foreach (Restriction restriction in packageRestriction)
            {
                if (!restriction.IsOptional && !IsSupported(restriction.Id))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsSupported(string restriction)
        {
            foreach (string supported in SupportedRestrictions)
            {
                if (supported.Equals(restriction, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
