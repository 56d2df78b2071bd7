/*
 * Pins the document-format layer's behaviour. This covers format choice by extension and
 * capability, text extraction, MinHash fingerprinting and its configuration parsing, and LSH
 * banding. It also covers the prebuffered stream, PNG and property stamps, HTML-to-text
 * conversion, OLE naming, nested-extraction options and the resource-loading filter. Each test
 * builds its inputs as in-memory streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Obrabex.Sdx.ClassificationCore;
using Obrabex.Sdx.DocumentFormat;
using Obrabex.Sdx.DocumentFormat.Formats;
using Obrabex.Sdx.DocumentFormat.Hashing;
using Aspose.Words.Loading;
using Xunit;

public class DocumentFormatTests
{
    /// <summary>
    /// With an explicit encoding, that encoding's preamble precedes the bytes, so Encoding.Unicode
    /// gives a UTF-16 LE stream with its BOM. Without one, the preamble of a BOM-less UTF8Encoding
    /// is empty, so Text("x") is the single byte for x.
    /// </summary>
    static MemoryStream Text(string s, Encoding e = null) => new MemoryStream((e ?? new UTF8Encoding(false)).GetPreamble().Concat((e ?? Encoding.UTF8).GetBytes(s)).ToArray());

    [Fact]
    public void Factory_loads_a_text_file_and_extracts_its_text()
    {
        // The input is UTF-16 with a BOM, and extraction must return the original string with its
        // CRLF and the ö intact.
        using (var doc = DocumentFormatFactory.CreateAndLoad("notes.txt", Text("hello\r\nwörld", Encoding.Unicode)))
        {
            Assert.IsType<PlainText>(doc);
            var w = new StringWriter();
            // Extract accepts null options here.
            doc.Extract(w, null, CancellationToken.None);
            Assert.Equal("hello\r\nwörld", w.ToString());
            // Plain text yields neither a classifier nor any metadata entry.
            Assert.Null(doc.GetClassifier());
            Assert.Empty(doc.GetMetadata());
        }
    }

    /// <summary>
    /// Extension matching ignores case, and a name without an extension counts as text. Text, .vsdx
    /// and .msg support reading but not classification, while .docx and .pptx support both. An
    /// unknown extension supports nothing.
    /// </summary>
    [Theory]
    [InlineData("a.TXT", Capabilities.None, true)]
    [InlineData("README", Capabilities.None, true)]
    [InlineData("a.txt", Capabilities.Classification, false)]
    [InlineData("a.docx", Capabilities.Classification, true)]
    [InlineData("a.pptx", Capabilities.Classification, true)]
    [InlineData("a.vsdx", Capabilities.None, true)]
    [InlineData("a.vsdx", Capabilities.Classification, false)]
    [InlineData("a.msg", Capabilities.Classification, false)]
    [InlineData("a.xyz", Capabilities.None, false)]
    public void Factory_picks_formats_by_extension_and_capabilities(string name, Capabilities caps, bool supported)
        => Assert.Equal(supported, DocumentFormatFactory.IsSupported(name, caps));

    [Fact]
    public void Unknown_files_give_null_unless_text_fallback_is_asked()
    {
        // An unrecognised extension yields null rather than throwing. With nofail, the content is
        // read as plain text instead.
        Assert.Null(DocumentFormatFactory.CreateAndLoad("a.xyz", Text("x")));
        Assert.IsType<PlainText>(DocumentFormatFactory.CreateAndLoad("a.xyz", Text("x"), nofail: true));
    }

    [Fact]
    public void Extracted_text_is_fingerprinted_including_an_unterminated_last_line()
    {
        // A fixed SipHash key, parsed from the hex value in K, and L=16 give a 16-value MinHash
        // that the comparisons below can check.
        var config = new MinHasherConfiguration("S=2;K=0123456789abcdef0123456789abcdef;L=16");
        MinHashingResult Hash(string text)
        {
            using (var doc = DocumentFormatFactory.CreateAndLoad("a.txt", Text(text)))
            {
                // The extracted text is written through the hashing writer, and GetHashingResult
                // is read only after Extract has finished.
                var w = new MinHashingWriter(config, new StringWriter(), true);
                doc.Extract(w, new TextExtractionOptions(), CancellationToken.None);
                return w.GetHashingResult();
            }
        }
        // "hello  world" has 12 characters and "second line" has 11, so ContentLength is 12 + 1 +
        // 11 = 24 raw characters. The SHA-256, however, covers the normalised text: the double
        // space collapses, the newline is dropped, and the string is UTF-16 LE.
        var r = Hash("hello  world\nsecond line");
        using (var sha = SHA256.Create())
            Assert.Equal(sha.ComputeHash(Encoding.Unicode.GetBytes("hello world" + "second line")), r.ContentHash);
        Assert.Equal(24, r.ContentLength);
        Assert.Equal(16, r.MinHash.Length);
        Assert.Equal(config.ToString(), r.MinHashVersion);
        // Because spacing is normalised, the single-space input hashes identically. One extra
        // character in the unterminated last line changes the MinHash, so that line is hashed too.
        Assert.Equal(r.MinHash, Hash("hello world\nsecond line").MinHash);
        Assert.NotEqual(r.MinHash, Hash("hello world\nsecond lines").MinHash);
        // ToByteArray and FromByteArray must be exact inverses for stored fingerprints to compare
        // equal.
        Assert.Equal(r.MinHash, MinHasher.FromByteArray(MinHasher.ToByteArray(r.MinHash)));
    }

    [Fact]
    public void Prebuffered_stream_reports_and_seeks_from_its_logical_position()
    {
        var data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
        // Byte i of the data holds the value i, so a byte read shows where the stream was
        // positioned.
        var s = new PrebufferStream(new MemoryStream(data), true, 40);
        Assert.Equal(0, s.Position);
        var buf = new byte[10];
        s.Read(buf, 0, 10);
        // Position is the logical position, 10 after one read. Seek counts from it: 10 + 5 = 15,
        // and the next byte read is 15.
        Assert.Equal(10, s.Position);
        Assert.Equal(15, s.Seek(5, SeekOrigin.Current));
        s.Read(buf, 0, 1);
        Assert.Equal(15, buf[0]);
    }

    [Theory]
    [InlineData("S=5;K=00000000000000000000000000000001;L=100;M=7", true)]
    [InlineData("S=5;M=x", true)]
    [InlineData("S=30", false)]
    [InlineData("L=8192", false)]
    [InlineData("K=nope", false)]
    public void Hashing_configuration_parse_rules(string text, bool ok)
    {
        // S=30, L=8192 and a non-hex K fail to parse, while an unparsable M value does not fail.
        Assert.Equal(ok, MinHasherConfiguration.TryParse(text, out var c));
        // Where TryParse succeeds, the constructor must parse the same key from the same text.
        if (ok) Assert.Equal(c.SipHashKey, new MinHasherConfiguration(text).SipHashKey);
    }

    [Fact]
    public void Lsh_puts_the_band_index_in_the_top_bits()
    {
        // Twenty values come back for three inputs. Shifting each right by 25 as unsigned leaves
        // its top 7 bits, which must read 0 to 19 in order.
        var lsh = new LshShifted(20, 5).Calculate(new[] { 1, 2, 3 });
        Assert.Equal(Enumerable.Range(0, 20), lsh.Select(v => (int)((uint)v >> 25)));
        // An empty input gives null rather than an empty array.
        Assert.Null(new LshShifted(20, 5).Calculate(new int[0]));
    }

    [Fact]
    public void Png_stamp_round_trips_and_a_damaged_chunk_is_rejected()
    {
        // The stamp text is embedded in the PNG, whose header must still be detected as image/png.
        var png = Utils.CreatePngStamp("STAMP-123");
        Assert.Equal("image/png", Utils.DetectContentTypeFromHeader(png));
        Assert.Equal("STAMP-123", Utils.GetStampFromPngStream(png));
        // ASCII decoding maps each byte to exactly one character, so the string index is also the
        // byte offset of the stamp text.
        var i = Encoding.ASCII.GetString(png).IndexOf("STAMP-123", StringComparison.Ordinal);
        // Flipping one bit inside the stamp's chunk must make reading fail with null rather than
        // return altered text.
        png[i] ^= 1;
        Assert.Null(Utils.GetStampFromPngStream(png));
    }

    [Fact]
    public void Html_is_converted_to_plain_text()
    {
        // The title and script are dropped, list items get their number and a tab, and a link
        // becomes its text followed by the href in angle brackets.
        var text = Utils.ConvertToPlainText("<html><head><title>T</title></head><body><p>Hi <b>there</b></p><ol><li>one</li><li>two</li></ol><script>var z;</script><a href='http://x'>link</a></body></html>", CancellationToken.None);
        Assert.Contains("Hi there", text);
        Assert.Contains("1.\tone", text);
        Assert.Contains("2.\ttwo", text);
        Assert.Contains("link<http://x>", text);
        Assert.DoesNotContain("var z", text);
        // The title's text "T" must not appear anywhere in the output.
        Assert.DoesNotContain("T", text.Replace("there", ""));
    }

    /// <summary>
    /// A minimal stamp with a fresh OrgId on each call, so round-trip checks compare against values
    /// unique to the test.
    /// </summary>
    static ClassificationStamp Stamp() => new ClassificationStamp
    {
        TimeUtc = DateTime.UtcNow,
        Issuer = new ClassificationStampIssuer { OrgId = Guid.NewGuid(), User = "u" },
        Details = new ClassificationDetails { ClassificationId = "C1", ClassificationName = "Secret" },
    };

    [Fact]
    public void Stamp_split_over_properties_and_legacy_metadata_read_back()
    {
        var stamp = Stamp();
        var serialized = stamp.ToSerializedString();
        // A piece length of Length / 12 + 1 gives at most twelve pieces. For example, 300
        // characters make 26-character pieces, 12 in all. The assertion requires more than ten.
        var pieces = serialized.SplitLength("SW-CLASSIFY-STAMP", serialized.Length / 12 + 1).ToList();
        Assert.True(pieces.Count > 10);
        // The pieces are passed in reverse and must still reassemble, so order has to be recovered
        // from the pieces themselves.
        Assert.Equal(serialized, Utils.GetStampFromProperties(pieces.AsEnumerable().Reverse()));

        // A legacy metadata entry named sw-meta-data is written from the stamp and read back into
        // a serialized stamp that must keep the id, name and organisation.
        var legacy = Utils.GetStampFromLegacyMetadata(new[] { new KeyValuePair<string, string>("sw-meta-data", Utils.GetLegacyMetadataString(stamp)) });
        var back = ClassificationStamp.FromSerializedString(legacy);
        Assert.Equal("C1", back.Details.ClassificationId);
        Assert.Equal("Secret", back.Details.ClassificationName);
        Assert.Equal(stamp.Issuer.OrgId, back.Issuer.OrgId);
    }

    /// <summary>
    /// A null ProgId keeps the file name. A recognised ProgId overrides it with Unknown plus the
    /// matching extension. An unrecognised ProgId yields null even when a file name is given.
    /// </summary>
    [Theory]
    [InlineData(null, "a.txt", "a.txt")]
    [InlineData("Excel.Sheet.12", "blob.bin", "Unknown.xlsx")]
    [InlineData("Word.Document.8", null, "Unknown.docx")]
    [InlineData("Paint.Picture", "x.bmp", null)]
    public void Embedded_objects_are_named_by_file_or_progid(string progId, string file, string expected)
        => Assert.Equal(expected, Utils.GetOleFilename(progId, file));

    [Fact]
    public void Nested_extraction_depth_goes_down_on_a_copy()
    {
        var o = new TextExtractionOptions { MaxNested = 1 };
        // The result is a copy with MaxNested one lower, and the original is left unchanged.
        var nested = Utils.CloneOptionsReduceNesting(o);
        Assert.Equal(0, nested.MaxNested);
        Assert.Equal(1, o.MaxNested);
        // At MaxNested 0 the same instance comes back, so the depth never goes below zero.
        Assert.Same(nested, Utils.CloneOptionsReduceNesting(nested));
    }

    /// <summary>
    /// Only cid: references and data: URIs holding images are loaded, and the scheme is matched
    /// without regard to case. Other data: content and remote URLs are skipped.
    /// </summary>
    [Theory]
    [InlineData("cid:part1", ResourceLoadingAction.Default)]
    [InlineData("DATA:image/png;base64,AA", ResourceLoadingAction.Default)]
    [InlineData("data:text/html,x", ResourceLoadingAction.Skip)]
    [InlineData("http://example.invalid/a.png", ResourceLoadingAction.Skip)]
    public void Only_embedded_images_are_loaded(string uri, ResourceLoadingAction expected)
        => Assert.Equal(expected, new SafeResouceLoadingCallback().ResourceLoading(new ResourceLoadingArgs(uri)));
}
