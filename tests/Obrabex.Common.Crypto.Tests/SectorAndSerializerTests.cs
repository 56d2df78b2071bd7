/*
 * Checks sector encryption and secret serialization. The CBC provider runs per sector address, and
 * the XTS pair is checked against a fixed expected value and on a sector that is not a whole
 * number of blocks. The three XML wrappers go through XmlSerializer, ToBinary runs inside and
 * outside a key context, and a keyring encrypts, signs and decrypts placeholders in a
 * configuration string.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Xunit;

public class SectorTests
{
    [Theory]
    [InlineData(SectorEncryptionAlgorithm.Default)]
    [InlineData(SectorEncryptionAlgorithm.Aes128_1key_CBC)]
    public void CbcSectorsRoundTripPerAddress(SectorEncryptionAlgorithm alg)
    {
#pragma warning disable CS0618
        // CS0618 is the warning for obsolete members, suppressed only around creating the
        // provider.
        var prov = new SectorEncryptionProvider();
#pragma warning restore CS0618
        var key = prov.GenerateKey(alg);
        Assert.True(prov.IsKeyValid(key));
        var plain = Enumerable.Range(0, 512).Select(i => (byte)i).ToArray();
        var s1 = (byte[])plain.Clone();
        var s2 = (byte[])plain.Clone();
        // The same 512 bytes at addresses 1 and 2 give different ciphertexts, so the address
        // enters the transform. Decrypting at address 1 restores the first sector.
        using (var enc = prov.CreateEncryptor(key)) { enc.Transform(1, s1); enc.Transform(2, s2); }
        Assert.NotEqual(s1, s2);
        using (var dec = prov.CreateDecryptor(key)) dec.Transform(1, s1);
        Assert.Equal(plain, s1);
        // A 3-byte secret is rejected as a key.
        Assert.False(prov.IsKeyValid(Secret.FromByteArray(new byte[] { 9, 1, 2 })));
    }

    /// <summary>
    /// k1 transforms the data in the chosen direction, while k2 always gets an encryptor, because
    /// the tweak is encrypted on both paths. ECB without padding and a null IV leave all chaining
    /// to the XTS classes.
    /// </summary>
    static ISectorTransformer Xts(bool encrypt, byte[] k1, byte[] k2)
    {
        var aes = Aes.Create();
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.None;
        var data = encrypt ? aes.CreateEncryptor(k1, null) : aes.CreateDecryptor(k1, null);
        return encrypt ? new XtsSectorEncryptor(aes, data, aes.CreateEncryptor(k2, null)) : (ISectorTransformer)new XtsSectorDecryptor(aes, data, aes.CreateEncryptor(k2, null));
    }

    [Fact]
    public void XtsMatchesIeee1619AndStealsCiphertext()
    {
        var sector = new byte[32];
        Xts(true, new byte[16], new byte[16]).Transform(0, sector);
        Assert.Equal("917cf69ebd68b2ec9b9fe9a3eadda692cd43d2f59598ed858c02c2652fbf922e", CryptoUtil.ToHex(sector));

        var k1 = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        // 40 bytes are two 16-byte blocks plus 8, so the last partial block needs ciphertext
        // stealing. The sector keeps its length and decrypts in place with the same keys and
        // address 7.
        var plain = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
        var odd = (byte[])plain.Clone();
        Xts(true, k1, k1.Reverse().ToArray()).Transform(7, odd);
        Assert.NotEqual(plain, odd);
        Xts(false, k1, k1.Reverse().ToArray()).Transform(7, odd);
        Assert.Equal(plain, odd);
    }
}

public class SerializerTests
{
    /// <summary>
    /// XmlSerializer needs a public type with public members, hence the public nested class and
    /// fields.
    /// </summary>
    public class Holder
    {
        public SecretSerializerXmlString Password;
        public SecretSerializerProtected Key;
        public SecretSerializerUnprotectedBase64 Plain;
    }

    [Fact]
    public void SecretsRoundTripThroughXml()
    {
        var h = new Holder
        {
            Password = new SecretSerializerXmlString(Secret.FromString("QUJD"), SecretProtection.None),
            Key = new SecretSerializerProtected(Secret.FromByteArray(new byte[] { 1, 2, 3 })),
            Plain = new SecretSerializerUnprotectedBase64(Secret.FromByteArray(new byte[] { 4 }).Protect()),
        };
        var xs = new XmlSerializer(typeof(Holder));
        var sw = new StringWriter();
        xs.Serialize(sw, h);
        Assert.Contains("str:QUJD", sw.ToString());
        // Plain is written as the base64 of its single byte 4 although the secret was protected,
        // and Password as a "str:" string with its text visible.
        Assert.Contains("<Plain>BA==</Plain>", sw.ToString());
        var back = (Holder)xs.Deserialize(new StringReader(sw.ToString()));
        Assert.Equal("QUJD", back.Password.Secret.Copy().Unprotect().ToUnprotectedString());
        Assert.Equal(new byte[] { 1, 2, 3 }, back.Key.Secret.Copy().Unprotect().ToArray());
        Assert.Equal(new byte[] { 4 }, back.Plain.Secret.Copy().Unprotect().ToArray());
    }

    [Fact]
    public void ToBinaryWrapsWithTheContextKeyOnlyInContext()
    {
        var key = new SecretSerializerProtected(Secret.FromByteArray(new byte[] { 5, 6, 7 }).Protect());
        // Outside any context ToBinary returns the plain bytes.
        Assert.Equal(new byte[] { 5, 6, 7 }, SecretSerializerXmlContext.ToBinary(key, SecretProtection.ProtectedMemory));
        var ctxKey = Secret.FromRandomBytes(32);
        byte[] wrapped;
        // The context gets a copy of ctxKey, and the original is kept to unwrap the result at the
        // end. InContext is true only until the using block disposes the context.
        using (new SecretSerializerXmlContext(ctxKey.Copy(), true))
        {
            Assert.True(SecretSerializerXmlContext.InContext);
            wrapped = SecretSerializerXmlContext.ToBinary(key, SecretProtection.ProtectedMemory);
        }
        Assert.False(SecretSerializerXmlContext.InContext);
        Assert.Equal(new byte[] { 5, 6, 7 }, Secret.FromByteArray(wrapped, SecretProtection.aesEncrypt).Unprotect(ctxKey).ToArray());
    }

    [Fact]
    public void KeyringEncryptsSignsAndDecryptsConfigSubstrings()
    {
        var chain = new Keychain();
        chain.Add(new KeychainEntry("db", 1, Secret.FromRandomBytes(32)));
        chain.Add(new KeychainEntry("db", 2, Secret.FromRandomBytes(32)));
        var ring = chain.CreateKeyring("db");
        // With ids 1 and 2 under "db", the ring defaults to id 2.
        Assert.Equal(2, ring.DefaultKeyId);
        var encr = ring.Encrypt(new byte[] { 0x70, 0x77 }, 0, 2);
        Assert.True(ring.Verify(encr, 0, encr.Length, ring.Sign(encr)));
        encr[encr.Length - 1] ^= 1;
        // The buffer with its last byte flipped is checked against a signature of another buffer
        // and must fail. The byte is flipped back before the text is built.
        Assert.False(ring.Verify(encr, 0, encr.Length, ring.Sign(new byte[1])));
        encr[encr.Length - 1] ^= 1;
        // A {crypt:db:base64} placeholder is replaced by its decrypted text passed through the
        // callback, which here wraps it in quotes.
        var text = "Server=x;Password={crypt:db:" + System.Convert.ToBase64String(encr) + "}";
        Assert.Equal("Server=x;Password='pw'", chain.DecryptSubstrings(text, s => "'" + s + "'"));
    }
}
