/*
 * Turns an LftStorage location string into raw storage by parsing it as a Uri and passing it to
 * StorageUtil with a new Keychain.
 */
using Obrabex.Common.Crypto;
using Obrabex.Libraries.ProtectCore.ComponentExtensions;
using Obrabex.Sdx.Server.Utilities;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    internal class RawStorageFactory : IRawStorageFactory
    {
        public IRawStorage CreateStorage(string lftStorage)
        {
            return StorageUtil.Create(new Uri(lftStorage), new Keychain()) as IRawStorage;
        }
    }
}
