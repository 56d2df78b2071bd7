/*
 * Internal contract whose loader returns the same interface, allowing chained calls.
 */
using Obrabex.Libraries.Registrar.Contract;

namespace Obrabex.Libraries.Registrar.Users;

internal interface IUsersSwitchKey
{
    IUsersSwitchKey RegistryValues(IObrabexKeys keys);
}
