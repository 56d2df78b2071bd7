/*
 * Checks SecretStream in each write mode and protection, the paged encrypted stream's seeking,
 * rewriting, reopening and tamper check, and MemoryBlockStream forks. Write disposes the
 * SecretStream before taking the bytes, so all its output is in the MemoryStream, whose ToArray
 * still works once closed. Read copies a whole stream back out.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Obrabex.Common.Crypto.Streams;
using Xunit;

public class StreamTests
{
    /// <summary>
    /// 100000 bytes whose pattern repeats every 251 bytes, a length that divides neither a
    /// 4096-byte page nor a 16-byte block.
    /// </summary>
    static readonly byte[] Data = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7 % 251)).ToArray();

    static byte[] Write(SecretStreamMode mode, SecretProtection p, Secret key, byte[] data)
    {
        var ms = new MemoryStream();
        using (var ss = new SecretStream(ms, mode, p, key))
            ss.Write(data, 0, data.Length);
        return ms.ToArray();
    }

    static byte[] Read(byte[] file, SecretProtection p, Secret key)
    {
        using (var ss = new SecretStream(new MemoryStream(file), SecretStreamMode.Read, p, key))
        using (var outp = new MemoryStream())
        {
            ss.CopyTo(outp);
            return outp.ToArray();
        }
    }

    [Fact]
    public void KeyCacheWrittenAsCurrentUserReadsBackAsMachineKey()
    {
        var file = Write(SecretStreamMode.WriteCompressed, SecretProtection.CurrentUser, null, Data);
        // Written as CurrentUser with compression and read back asking for MachineKey.
        Assert.Equal(Data, Read(file, SecretProtection.MachineKey, null));
    }

    [Theory]
    [InlineData(SecretStreamMode.Write)]
    [InlineData(SecretStreamMode.Compress)]
    [InlineData(SecretStreamMode.WritePaged)]
    public void EveryWriteModeReadsBackWithTheKey(SecretStreamMode mode)
    {
        var key = Secret.FromRandomBytes(32);
        var file = Write(mode, SecretProtection.Any, key, Data);
        // Read passes none with the key, so the protection is taken from the file. A different
        // random key must raise CryptographicException.
        Assert.Equal(Data, Read(file, SecretProtection.none, key));
        Assert.Throws<CryptographicException>(() => Read(file, SecretProtection.Any, Secret.FromRandomBytes(32)));
    }

    [Fact]
    public void ReaderRejectsOtherProtectionAndForeignData()
    {
        var file = Write(SecretStreamMode.Write, SecretProtection.Xml, null, Data);
        // Xml-protected output read as Local is refused, and so are 64 bytes that SecretStream
        // never wrote. None for writing without a key is out of range.
        Assert.Throws<CryptographicException>(() => Read(file, SecretProtection.Local, null));
        Assert.Throws<CryptographicException>(() => Read(new byte[64], SecretProtection.none, null));
        Assert.Throws<ArgumentOutOfRangeException>(() => new SecretStream(new MemoryStream(), SecretStreamMode.Write, SecretProtection.None));
    }

    [Fact]
    public void PagedStreamSeeksRewritesAndDetectsTampering()
    {
        var key = Secret.FromRandomBytes(32);
        // 100000 bytes in 4096-byte pages are 24 full pages plus 1696 bytes. Position 5000 lies in
        // the second page (4096 to 8191), so the overwrite rewrites that page.
        var conf = new EncryptedPagedStreamConfig { PageSize = 4096, Integrity = true };
        var ms = new MemoryStream();
        using (var ps = new EncryptedPagedStream(ms, true, SecretProtection.AES256, key, conf))
        {
            ps.Write(Data, 0, Data.Length);
            ps.Position = 5000;
            ps.Write(new byte[] { 1, 2, 3 }, 0, 3);
        }
        var expected = (byte[])Data.Clone();
        expected[5000] = 1; expected[5001] = 2; expected[5002] = 3;

        // No config is passed on reopening, so the page size and the integrity setting must come
        // from the stored data.
        using (var ps = new EncryptedPagedStream(new MemoryStream(ms.ToArray()), false, SecretProtection.AES256, key))
        {
            Assert.Equal(Data.Length, ps.Length);
            ps.Seek(4999, SeekOrigin.Begin);
            var buf = new byte[5];
            // Bytes 4999 to 5003 span the overwrite: one original byte, the three written ones,
            // then another original byte.
            Assert.Equal(5, ps.Read(buf, 0, 5));
            Assert.Equal(expected.Skip(4999).Take(5), buf);
            ps.Position = 0;
            var all = new MemoryStream();
            ps.CopyTo(all);
            Assert.Equal(expected, all.ToArray());
        }

        var tampered = ms.ToArray();
        // Flipping a bit 100 bytes before the end lands in the last page's stored data. Opening
        // still succeeds, and the CryptographicException shows only while reading.
        tampered[tampered.Length - 100] ^= 1;
        using (var ps = new EncryptedPagedStream(new MemoryStream(tampered), false, SecretProtection.AES256, key))
            Assert.Throws<CryptographicException>(() => ps.CopyTo(new MemoryStream()));
    }

    // A file opened again (its mode taken from the content, as CanWrite does) and written in
    // part keeps the rest of its first page and reads back what was written.
    [Fact]
    public void PagedFileReopenedForWritingKeepsItsContent()
    {
        var key = Secret.FromRandomBytes(32);
        var ms = new MemoryStream();
        using (var ps = new EncryptedPagedStream(ms, true, SecretProtection.AES256, key, new EncryptedPagedStreamConfig { PageSize = 4096 }))
            ps.Write(Data, 0, Data.Length);
        var expected = (byte[])Data.Clone();
        expected[0] = 1; expected[1] = 2; expected[2] = 3;

        // Rewound so that the reopened stream sees the file from its start.
        ms.Position = 0;
        using (var ps = new EncryptedPagedStream(ms, true, SecretProtection.AES256, key))
        {
            Assert.True(ps.CanWrite);
            ps.Write(expected, 0, 3);
            // Flush comes before reading back. The later read-only pass over a copy shows that
            // byte 3 onward of the first page and the other pages are unchanged.
            ps.Flush();
            ps.Position = 0;
            var buf = new byte[8];
            Assert.Equal(8, ps.Read(buf, 0, 8));
            Assert.Equal(expected.Take(8), buf);
        }
        using (var ps = new EncryptedPagedStream(new MemoryStream(ms.ToArray()), false, SecretProtection.AES256, key))
        {
            var all = new MemoryStream();
            ps.CopyTo(all);
            Assert.Equal(expected, all.ToArray());
        }
    }

    [Fact]
    public void CompressedStreamFinishedByFlushFinalBlockReadsBack()
    {
        var key = Secret.FromRandomBytes(32);
        var ms = new MemoryStream();
        using (var ss = new SecretStream(ms, SecretStreamMode.WriteCompressed, SecretProtection.Any, key))
        {
            ss.Write(Data, 0, Data.Length);
            // FlushFinalBlock runs before dispose, and the dispose that follows must leave the
            // output readable.
            ss.FlushFinalBlock();
        }
        Assert.Equal(Data, Read(ms.ToArray(), SecretProtection.none, key));
    }

    [Fact]
    public void MemoryBlockStreamForksAndLimitsCopies()
    {
        var src = MemoryBlockStream.CopyToMemory(new MemoryStream(Data), Data.Length);
        // The fork keeps its own position: moving src to its end leaves the fork reading from the
        // start.
        var fork = src.Fork();
        src.Seek(0, SeekOrigin.End);
        var copy = new MemoryStream();
        fork.CopyTo(copy);
        Assert.Equal(Data, copy.ToArray());
        // A limit one byte below the source length raises InvalidDataException.
        Assert.Throws<InvalidDataException>(() => MemoryBlockStream.CopyToMemory(new MemoryStream(Data), Data.Length - 1));
    }
}
