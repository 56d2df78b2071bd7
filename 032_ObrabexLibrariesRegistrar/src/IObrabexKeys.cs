/*
 * Requires implementers to expose a replaceable, read-write list of registry keys.
 */
namespace Obrabex.Libraries.Registrar
{
    using System.Collections.Generic;

    public interface IObrabexKeys
    {
        List<ObrabexRegistryKey> SwitchKeys { get; set; }
    }
}
