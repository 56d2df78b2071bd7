/*
 * MvvmLight message that carries the PackageResult of a decrypted package to subscribers; the
 * result is set once at construction.
 */
using Obrabex.Libraries.Packages.Models;
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Applications.SdxViewer.Messages
{
    internal sealed class PackageDecryptedMessage : MessageBase
    {
        public PackageResult PackageResult { get; }

        public PackageDecryptedMessage(PackageResult packageResult)
        {
            PackageResult = packageResult;
        }
    }
}
