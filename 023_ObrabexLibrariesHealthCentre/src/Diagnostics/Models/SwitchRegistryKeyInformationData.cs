/*
 * Report section splitting switch registry entries into expected and unexpected arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class SwitchRegistryKeyInformationData
    {
        internal SwitchRegistryKeyInformationData(
            IEnumerable<SwitchRegistryKeyData> expectedItems,
            IEnumerable<SwitchRegistryKeyData> unexpectedItems)
        {
            // Each input is copied into a new array once, so later changes to the source do not
            // show here.
            if (expectedItems?.ToArray() is SwitchRegistryKeyData[] expectedSwitchKeysData)
            {
                ExpectedItems = expectedSwitchKeysData;
            }
            else
            {
                throw new ArgumentNullException(nameof(expectedItems));
            }

            // Checked after the expected list, so if both are null the exception names
            // expectedItems.
            if (unexpectedItems?.ToArray() is SwitchRegistryKeyData[] unexpectedSwitchKeysData)
            {
                UnexpectedItems = unexpectedSwitchKeysData;
            }
            else
            {
                throw new ArgumentNullException(nameof(unexpectedItems));
            }
        }

        public IEnumerable<SwitchRegistryKeyData> ExpectedItems { get; }

        public IEnumerable<SwitchRegistryKeyData> UnexpectedItems { get; }
    }
}
