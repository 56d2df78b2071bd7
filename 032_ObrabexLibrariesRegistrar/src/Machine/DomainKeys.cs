/*
 * Reads the switch key's domain values once, at construction, into a private collection that later
 * queries search.
 */
using Obrabex.Libraries.Registrar.Models;
using System.Linq;

namespace Obrabex.Libraries.Registrar.Machine 
{
    public class DomainKeys
    {
        /// <summary>
        /// The name match ignores case; a missing server entry and one with a null or empty value
        /// both give false.
        /// </summary>
        public bool ServerKeyExists => !string.IsNullOrEmpty(_domainKeys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("server", System.StringComparison.OrdinalIgnoreCase))?.Value);

        private readonly ObrabexKeys _domainKeys = new ObrabexKeys();

        internal DomainKeys(ILocalMachineSwitchKey switchKey)
        {
            switchKey.RegistryDomainValues(_domainKeys);
        }
    }
}
