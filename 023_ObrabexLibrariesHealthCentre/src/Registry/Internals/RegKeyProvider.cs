/*
 * Opens a registry hive in a chosen view and returns it as an owned RegKey, reporting failure as a
 * BoundaryFault instead of throwing.
 */
using System;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Microsoft.Win32;

namespace Obrabex.Libraries.HealthCentre.Registry.Internals
{
    internal sealed class RegKeyProvider : IRegKeyProvider
    {
        public Result<IRegKey> OpenBaseKey(RegHive hive, RegView view)
        {
            try
            {
                // The hive is cast straight to RegistryHive and the view converts implicitly; a
                // null return is turned into a fault whose exception names the hive and view.
                if (RegistryKey.OpenBaseKey((RegistryHive)hive, view) is RegistryKey registryKey)
                {
                    return new RegKey(registryKey);
                }
                else
                {
                    return new BoundaryFault(
                        FaultSource.Create(nameof(RegistryKey.OpenBaseKey)),
                        new Exception($"{nameof(RegistryKey.OpenBaseKey)} returned <null> for hive=[{hive}] and view=[{view}]."));
                }
            }
            catch (Exception exception)
            {
                return new BoundaryFault(
                    FaultSource.Create(nameof(RegistryKey.OpenBaseKey)),
                    exception);
            }
        }
    }
}
