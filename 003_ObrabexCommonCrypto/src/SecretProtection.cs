namespace Obrabex.Common.Crypto
{
    /// <summary>
    /// How a Secret is protected; stored as one byte in stream headers. The capitalised names are
    /// the names callers use for the same values.
    /// </summary>
    public enum SecretProtection : byte
    {
        none = 0,
        process = 1,
        user = 2,
        machine = 3,
        aesEncrypt = 4,
        aesKeyWrap = 5,
        userPersistent = 6,
        machinePersistent = 7,

        None = none,
        Unprotected = none,
        ScopeNone = none,
        Memory = process,
        ProtectedMemory = process,
        Logon = user,
        Encrypted = user,
        SecureMemoryApi = user,
        Xml = userPersistent,
        CurrentUser = userPersistent,
        ScopeUser = userPersistent,
        WindowsUser = userPersistent,
        AppendSid = userPersistent,
        // The "keycache" item is written with CurrentUser and read with MachineKey: one value.
        MachineKey = userPersistent,
        DPAPI_LocalMachine = machinePersistent,
        LocalMachine = machinePersistent,
        Local = machinePersistent,
        AppendComputer = machinePersistent,
        AES256 = aesEncrypt,
        Any = aesEncrypt,
        WindowsDataProtectionApi = aesKeyWrap,
    }

    public enum SecretStreamMode
    {
        Read,
        Write,
        WriteCompressed,
        WritePaged,
        Compress = WriteCompressed,
    }

    public enum SectorEncryptionAlgorithm : byte
    {
        Default = 0,
        Aes256_1key_CBC = 1,
        Aes128_1key_CBC = 2,
    }

    public interface ISecretStreamKeyProtection
    {
        SecretProtection Protection { get; set; }
        byte[] EncryptKey(Secret key);
        Secret DecryptKey(byte[] encryptedKey);
    }

    public interface ISectorTransformer : System.IDisposable
    {
        void Transform(ulong sectorAddress, byte[] sector);
    }

    public class EncryptedPagedStreamConfig
    {
        public int PageSize { get; set; } = 65536;
        public bool Integrity { get; set; }
        public int AlignHeader { get; set; }
        /// <summary>Bytes a page takes on disk beyond its data: the IV, plus the HMAC with Integrity.</summary>
        public int PageOverheadBytes => EncryptedPagedStream.IvSize + (Integrity ? EncryptedPagedStream.HmacSize : 0);

        public EncryptedPagedStreamConfig Clone() => (EncryptedPagedStreamConfig)MemberwiseClone();
    }
}
