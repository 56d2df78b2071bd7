/*
 * Carries a storage key and an optional key id to an event handler, which fills in EncryptionKey.
 */
using Obrabex.Common.Crypto;
using System;

namespace Obrabex.Sdx.Server.Utilities
{
    public class StorageGetEncryptionKeyArgs : EventArgs
    {
        public StorageKey StorageKey { get; set; }
        public Int32? EncryptionKeyId { get; set; }
        // defined by the event handler:
        public Secret EncryptionKey { get; set; }
    }
}
