/*
 * The tests round-trip a ClassificationStamp through its serialized string, embedded in
 * surrounding text, and check the identifier, details, issuer and equivalence that read back. A
 * stamp whose last binary byte has one bit flipped must be refused by FromBinary. Text that has
 * the start marker but no tail is neither detected nor parsed, and parsing it throws
 * InvalidDataException.
 */
using System;
using System.IO;
using Obrabex.Sdx.ClassificationCore;
using Xunit;

public class ClassificationStampTests
{
    private static ClassificationStamp NewStamp() => new ClassificationStamp
    {
        SetupId = Guid.NewGuid(),
        TimeUtc = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc),
        Issuer = new ClassificationStampIssuer { User = "alice@example.com", PolicyId = "p1" },
        Details = new ClassificationDetails { ClassificationId = "c-secret", ClassificationName = "Secret", Sensitivity = 3, Tags = new[] { "a", "b" } },
        Content = new ContentReference { ContentHash = new byte[] { 1, 2, 3 }, ContentLength = 3 }
    };

    [Fact]
    public void SerializedString_ReadsBack()
    {
        var stamp = NewStamp();
        // Surrounding text checks that the stamp is found inside a longer string, not only when it
        // stands alone.
        var text = "before " + stamp.ToSerializedString() + " after";

        Assert.True(ClassificationStamp.ContainsSerializedString(text));
        var read = ClassificationStamp.FromSerializedString(text);

        Assert.Equal(stamp.Id, read.Id);
        Assert.Equal("Secret", read.Details.ClassificationName);
        Assert.Equal(new[] { "a", "b" }, read.Details.Tags);
        Assert.Equal("alice@example.com", read.Issuer.User);
        Assert.True(ClassificationStamp.IsEquivalent(stamp, read));
    }

    [Fact]
    public void TamperedStamp_IsRefused()
    {
        var bytes = NewStamp().ToBinary();
        // Flips the lowest bit of the final byte.
        bytes[bytes.Length - 1] ^= 0x01;

        Assert.ThrowsAny<Exception>(() => ClassificationStamp.FromBinary(bytes));
    }

    [Fact]
    public void MissingTail_IsInvalidFormat()
    {
        Assert.False(ClassificationStamp.ContainsSerializedString("{!{CSTAMP}abc"));
        Assert.Throws<InvalidDataException>(() => ClassificationStamp.FromSerializedString("{!{CSTAMP}abc"));
    }
}
