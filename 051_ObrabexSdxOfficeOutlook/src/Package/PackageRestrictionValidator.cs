/*
 * Accepts a package's restriction list only when each restriction is either one of the five listed
 * ids, matched ordinally ignoring case, or marked optional.
 */
using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.Office.Outlook.Package
{
    public static class PackageRestrictionValidator
    {
        static readonly string[] SupportedRestrictions = { "DependentFiles",
                                                           "CanRemoveSecurity",
                                                           "NoExtract",
                                                           "SDesktop",
                                                           "NoPrint" };
        public static bool Validate(Restriction[] packageRestriction)
        {
            // Stops at the first required unknown restriction: a non-optional "Watermark" gives
            // false, while "noprint" matches "NoPrint". An empty array gives true and a null array
            // throws.
            foreach (Restriction r in packageRestriction)
                if( ! IsSupported( r.Id) && ! r.IsOptional)
                    return false;

            return true;
        }

        private static bool IsSupported(string restriction)
        {
            foreach(string supported in SupportedRestrictions)
            {
                if(supported.Equals(restriction, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
