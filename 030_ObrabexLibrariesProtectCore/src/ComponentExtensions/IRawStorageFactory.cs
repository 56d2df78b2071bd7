/*
 * Creates an IRawStorage instance from a single string argument.
 */
using Obrabex.Sdx.Server.Utilities;

namespace Obrabex.Libraries.ProtectCore.ComponentExtensions
{
    public interface IRawStorageFactory
    {
        IRawStorage CreateStorage(string lftStorage);
    }
}
