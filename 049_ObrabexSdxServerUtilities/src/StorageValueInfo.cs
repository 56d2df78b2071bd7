/*
 * Plain serializable records that describe a stored value: its key, optional length and write
 * time, status and hash. A variant also carries the underlying file's name, modification time,
 * size and ETag.
 */
using System;

namespace Obrabex.Sdx.Server.Utilities
{
    [Serializable]
    public class StorageValueInfo
    {
        public StorageKey Key;
        public long? Length;
        public DateTime? LastWriteAtUtc;

        public StorageValueStatus Status;
        public byte[] Hash;

        public override string ToString()
        {
            return string.Format("{0} (len:{1}, modified:{2}, status:{3})", Key, Length, LastWriteAtUtc, Status);
        }
    }

    [Serializable]
    public class StorageValueInfoRaw : StorageValueInfo
    {
        public RawFileInfo RawFileInfo;
    }


    [Serializable]
    public class RawFileInfo
    {
        public string Name { get; set; }
        public DateTime Modified { get; set; }
        public long Size { get; set; }

        public string Etag { get; set; }
    }
}
