/*
 * Checks Secret's protection modes, its XML and hex forms, key wrapping against a fixed expected
 * value, the user-and-password entropy cryptor and ASCII folding. Key returns random secrets of a
 * chosen length.
 */
using System;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Xunit;

public class SecretTests
{
    static Secret Key(int len) => Secret.FromRandomBytes(len);

    [Fact]
    public void ProtectedSecretSurvivesXmlAndHexForms()
    {
        var s = Secret.FromString("p@ss wörd").Protect(SecretProtection.CurrentUser);
        var back = Secret.FromXmlString(s.ToXmlString());
        Assert.True(back.IsProtected);
        Assert.Equal("p@ss wörd", back.Unprotect().ToUnprotectedString());
        // The hex input is upper case, while ToHex output is compared in lower case elsewhere.
        Assert.Equal(new byte[] { 0xab, 0x01 }, Secret.FromHexString("AB01", SecretProtection.none).ToArray());
    }

    [Theory]
    [InlineData(SecretProtection.process, false)]
    [InlineData(SecretProtection.user, false)]
    [InlineData(SecretProtection.machine, false)]
    [InlineData(SecretProtection.userPersistent, false)]
    [InlineData(SecretProtection.machinePersistent, false)]
    [InlineData(SecretProtection.aesEncrypt, true)]
    public void EveryProtectionRoundTrips(SecretProtection p, bool withKey)
    {
        var data = new byte[] { 1, 2, 3, 4, 5, 6, 7 };
        var key = withKey ? Key(32) : null;
        // Only aesEncrypt takes a key here; the other modes get null for both Protect and
        // Unprotect.
        var s = Secret.FromByteArray(data).Protect(p, key);
        Assert.NotEqual(data, s.ToArray());
        Assert.Equal(data, s.Unprotect(key).ToArray());
    }

    [Fact]
    public void AesKeyWrapMatchesRfc3394AndRejectsWrongKek()
    {
        var kek = Secret.FromHexString("00CF3BA3E3CC6CC2887CA4115725F521", SecretProtection.none);
        // Wrapping a 16-byte secret under a 16-byte kek gives 24 bytes, eight more than the input.
        // The failed unwrap runs on a copy, so s is still wrapped for the last check.
        var s = Secret.FromHexString("00112233445566778899AABBCCDDEEFF", SecretProtection.none).Protect(SecretProtection.aesKeyWrap, kek);
        Assert.Equal("1fa68b0a8112b447aef34bd8fb5a7b829d3e862371d2cfe5", CryptoUtil.ToHex(s.ToArray()));
        Assert.Throws<CryptographicException>(() => s.Copy().Unprotect(Key(16)));
        Assert.Throws<ArgumentNullException>(() => Secret.FromString("x").Protect(SecretProtection.aesEncrypt));
        Assert.Equal("00112233445566778899aabbccddeeff", CryptoUtil.ToHex(s.Unprotect(kek).ToArray()));
    }

    [Fact]
    public void UserEntropyCryptorWrapsEntropyForUserAndPassword()
    {
        var entropy = Secret.FromByteArray(new byte[] { 9, 8, 7, 6 });
        UserEntropyCryptor.Encrypt("alice", Secret.FromString("pw"), entropy, out var version, out var ee);
        // Decrypting as "ALICE" recovers entropy written for "alice", so the user name ignores
        // case. A wrong password yields null rather than an exception.
        Assert.Equal(new byte[] { 9, 8, 7, 6 }, UserEntropyCryptor.Decrypt("ALICE", Secret.FromString("pw"), ee).Unprotect().ToArray());
        Assert.True(UserEntropyCryptor.IsSameVersion("alice", Secret.FromString("pw"), entropy, version));
        Assert.Null(UserEntropyCryptor.Decrypt("alice", Secret.FromString("wrong"), ee));
        Assert.False(UserEntropyCryptor.IsSameVersion("alice", Secret.FromString("wrong"), entropy, version));
    }

    [Theory]
    [InlineData("Crème brûlée", "Creme brulee")]
    [InlineData("日本", "??")]
    [InlineData(null, null)]
    public void AsciifyFoldsToAscii(string input, string expected) => Assert.Equal(expected, CryptoUtil.Asciify(input));
}
