/*
 * Checks StorageUtil.Create with file URIs under a temporary directory for each test, which
 * Dispose deletes. xUnit makes a new instance for each test, so every test gets its own directory.
 * The tests cover raw storage, keyed storage built from a keychain entry, and rejection of other
 * URI schemes.
 */
using System;
using System.IO;
using System.Text;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Server.Utilities;
using Xunit;

public class StorageTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "sdxstor-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    [Fact]
    public void FileUri_GivesRawStorage_ThatKeepsWhatIsWritten()
    {
        // As 051's RawStorageFactory joins it.
        var raw = StorageUtil.Create(new Uri(_dir), new Keychain()) as IRawStorage;
        Assert.NotNull(raw);
        raw.RawCreate("a/b.bin", "application/octet-stream", new MemoryStream(Encoding.UTF8.GetBytes("hello")), null, null);

        Assert.True(raw.RawExists("a/b.bin"));
        using (var r = new StreamReader(raw.RawOpenRead("a/b.bin")))
            Assert.Equal("hello", r.ReadToEnd());
    }

    [Fact]
    public void EncryptedType_RoundTrips_AndFindReportsNormal()
    {
        var keychain = new Keychain();
        // Seed 1 gives the same 32 bytes on every run, and the bytes go into the keychain entry
        // "Storage", version 1.
        var k = new byte[32];
        new Random(1).NextBytes(k);
        keychain.Add(new KeychainEntry("Storage", 1, Secret.FromByteArray(k)));
        var storage = StorageUtil.Create(new Uri(_dir), keychain);
        var key = storage.CreateKey("item.dat");
        Assert.True(storage.Create(key, new MemoryStream(new byte[] { 1, 2, 3 }), false));
        // The stored file is not 3 bytes long, so the content is not written as plain bytes.
        Assert.NotEqual(3, new FileInfo(Directory.GetFiles(_dir, "item.dat", SearchOption.AllDirectories)[0]).Length);
        // Creating again on an existing key with false returns false.
        Assert.False(storage.Create(key, new MemoryStream(new byte[] { 9 }), false));

        var info = storage.Find(key);
        Assert.Equal(StorageValueStatus.Normal, info.Status);
        using (var s = storage.OpenRead(key))
        {
            var buf = new byte[8];
            // Reading back gives exactly the 3 bytes written.
            Assert.Equal(3, s.Read(buf, 0, 8));
        }
    }

    [Fact]
    public void NonFileUri_IsRejected()
    {
        // Any scheme other than file throws NotSupportedException.
        Assert.Throws<NotSupportedException>(() => StorageUtil.Create(new Uri("s3://bucket/x"), new Keychain()));
    }
}
