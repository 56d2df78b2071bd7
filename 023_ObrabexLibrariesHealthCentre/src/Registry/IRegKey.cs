using System;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Registry
{
    /// <summary>
    /// Registry key interface.
    /// </summary>
    public interface IRegKey : IDisposable
    {
        /// <summary>
        /// Gets the name of the key.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Opens a sub key.
        /// </summary>
        /// <param name="path">Sub key path.</param>
        /// <returns>Result of tying to open a sub key.</returns>
        Result<Maybe<IRegKey>> OpenSubKey(string path);

        /// <summary>
        /// Gets an array of string containing the names of all the values under the current key.
        /// </summary>
        /// <returns>Value names.</returns>
        Result<string[]> GetValueNames();

        /// <summary>
        /// Gets the value kind associated with the specified name. Use this method to determine
        /// what registry data type the value with the specified name is stored as in the registry.
        /// See: https://learn.microsoft.com/en-us/dotnet/api/microsoft.win32.registryvaluekind.
        /// </summary>
        /// <param name="name">Key name.</param>
        /// <returns>Registry value kind.</returns>
        Result<RegValueKind> GetValueKind(string name);

        /// <summary>
        /// Gets the value associated with the specified name.
        /// </summary>
        /// <param name="name">Key name.</param>
        /// <returns>Registry value.</returns>
        Result<object> GetValue(string name);
    }
}
