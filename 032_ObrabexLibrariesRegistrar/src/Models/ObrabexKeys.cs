/*
 * Holds the registry values read as switches and starts empty rather than null.
 */
using System.Collections.Generic;

namespace Obrabex.Libraries.Registrar.Models
{
    public sealed class ObrabexKeys : IObrabexKeys
    {
        public List<ObrabexRegistryKey> SwitchKeys { get; set; } = new List<ObrabexRegistryKey>();
    }
}
