/*
 * Values readable from a package's unencrypted header: the extension handler, media label and SDX
 * parameters.
 */
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.Packages.Interfaces
{
    public interface IUnencryptedHeaderReader
    {
        IExtensionHandler ExtensionHandler { get; }
        string MediaLabel { get; }
        SDXParameters SDXParameters { get; }
    }
}
