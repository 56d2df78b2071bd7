/*
 * Runs the document viewer's parsing and container logic without its window: launch switches,
 * opening an encrypted container with the key from the command line, relative node lookup, PDX
 * object text and extension comparison. The container round trip writes through RawKey, which
 * answers every key request with one secret. It then reads through a KeyManager built from the
 * parsed /kek value, so the read succeeds only when the launch line carries that same key. Kek and
 * LaunchLine build the protected key XML and the switch list that the parsing tests feed in.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Obrabex.Applications.DocumentViewer;
using Obrabex.Applications.DocumentViewer.Internal;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;
using Xunit;

// The viewer's window and App are WPF (not loadable under Mono): these tests run the logic they hand on to.
public class ViewerTests
{
    /// <summary>
    /// Answers data and header key requests alike with a copy of one held secret, whatever
    /// container, operation, algorithm, stream or header is passed.
    /// </summary>
    class RawKey : IKeyRetrieval
    {
        readonly Secret _key;
        public RawKey(Secret key) { _key = key; }
        public Secret GetDataKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, IStreamInfo s) => _key.Copy();
        public Secret GetHeaderKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, TransactionHeader t) => _key.Copy();
    }

    /// <summary>
    /// A 32-byte container key gives a 33-byte secret. A copy is returned because the using block
    /// disposes key as the method leaves.
    /// </summary>
    static Secret Kek(byte[] containerKey)
    {
        // The launcher's key has one leading byte before the container key; it arrives protected, as XML.
        using (var key = Secret.FromByteArray(new byte[] { 1 }.Concat(containerKey).ToArray()))
        {
            key.Protect(SecretProtection.Encrypted);
            return key.Copy();
        }
    }

    /// <summary>
    /// "/Nodeid" here and "-MODES" in the first test both parse, so switch names match in any case
    /// and with either prefix.
    /// </summary>
    static string[] LaunchLine(string kekXml, params string[] more) =>
        new[] { "/file", @"C:\Temp\p.switch", "/Nodeid", "7", "/kek", kekXml, "/upn", "jo@example.org" }.Concat(more).ToArray();

    [Fact]
    public void LaunchLineIsParsed()
    {
        var args = new CommandLineArguments();
        // The quoted "pdfjs,,html" comes back as two modes, so the quotes are stripped and the
        // empty entry between the commas is dropped.
        args.Parse(LaunchLine(Kek(new byte[32]).ToXmlString(), "-MODES", "\"pdfjs,,html\""));

        Assert.Equal(@"C:\Temp\p.switch", args.Filename);
        Assert.Equal(7u, args.NodeId);
        Assert.Equal("jo@example.org", args.UserPrincipleName);
        Assert.Equal(new[] { "pdfjs", "html" }, args.Modes);
        Assert.NotNull(args.Key);
    }

    [Theory]
    [InlineData("/file", "a.switch")]                              // no node id
    [InlineData("/nodeid", "3")]                                   // no container
    [InlineData("/file", "a.switch", "/nodeid", "-1")]             // "-1" reads as a switch: no value
    [InlineData("/file", "a.switch", "/nodeid", "x")]
    [InlineData("/file", "a", "b", "/nodeid", "3")]                // two values
    [InlineData("/file", "a.switch", "/nodeid", "3", "/zoom", "2")] // unknown switch
    public void BadCommandLinesAreRefused(params string[] argv)
    {
        Assert.Throws<ArgumentException>(() => new CommandLineArguments().Parse(argv));
    }

    [Fact]
    public void DocumentNeedsNoContainer()
    {
        var args = new CommandLineArguments();
        // /doc alone parses with neither /file nor /nodeid, although a launch line missing either
        // one is refused above.
        args.Parse(new[] { "/doc", @"C:\Temp\a.docx" });
        Assert.Equal(@"C:\Temp\a.docx", args.Document);
    }

    [Fact]
    public void KeyFromLaunchLineOpensTheContainerNodeAndItsLinks()
    {
        var containerKey = Secret.FromRandomBytes(32);
        var c = ContainerFactory.Create();
        c.KeyRetrieval = new RawKey(containerKey);
        var alg = c.DefaultContentsAlgorithm;
        // The report sits in docs and "Annex A.pdf" in docs/annex, giving the lookups below a
        // parent, a child folder and a name with a space and capitals.
        var docs = c.Root.CreateSubdirectory("docs", null);
        var report = docs.CreateFile("report.pdf", true);
        report.AddStream(null, Encoding.ASCII.GetBytes("%PDF-1.4 report"), alg);
        docs.CreateSubdirectory("annex", null).CreateFile("Annex A.pdf", true).AddStream(null, Encoding.ASCII.GetBytes("annex"), alg);
        var data = new MemoryStream();
        c.Write(null, data, ContainerWriteOptions.Default);

        var args = new CommandLineArguments();
        // The container key is taken out as plain bytes and wrapped by Kek, so opening depends on
        // KeyManager recovering from that XML the key RawKey used.
        args.Parse(LaunchLine(Kek(containerKey.Unprotect().ToArray()).ToXmlString()));
        var read = ContainerFactory.Create();
        read.KeyRetrieval = new KeyManager(args.Key);
        var source = new MemoryStream(data.ToArray());
        read.Read(source, ContainerReadOptions.None);

        // The report is found by the NodeId it had when written, so node ids survive the write and
        // the read.
        var node = (IFileNode)read.Find(report.NodeId);
        using (var s = new StreamReader(node.FindStream(null).Open(source, true)))
            Assert.Equal("%PDF-1.4 report", s.ReadToEnd());

        // launch: links and .pdx folders resolve from the shown node's folder.
        Assert.Equal("Annex A.pdf", node.FindNode("annex/annex a.pdf").Name);
        // "annex a.pdf" found "Annex A.pdf", so FindNode ignores case. A missing name gives null,
        // whereas FindRelativeDirectory throws DirectoryNotFoundException for a missing folder.
        Assert.Null(node.FindNode("annex/missing.pdf"));
        // From the file in docs, ".." goes up to the root and "docs" leads back down to the same
        // folder.
        Assert.Equal("docs", node.FindNode("../docs").Name);
        Assert.Equal("annex", node.FindRelativeDirectory("./annex").Name);
        Assert.Throws<DirectoryNotFoundException>(() => node.FindRelativeDirectory("nope"));
    }

    [Fact]
    public void WrongKeyDoesNotOpenTheContainer()
    {
        var c = ContainerFactory.Create();
        c.KeyRetrieval = new RawKey(Secret.FromByteArray(new byte[32]));
        c.Root.CreateFile("a.txt", true).AddStream(null, new byte[10], c.DefaultContentsAlgorithm);
        var data = new MemoryStream();
        c.Write(null, data, ContainerWriteOptions.Default);

        var read = ContainerFactory.Create();
        // The read uses a Kek over a different 32-byte key. ThrowsAny accepts any exception type,
        // since only the failure of Read is required.
        read.KeyRetrieval = new KeyManager(Kek(Enumerable.Repeat((byte)1, 32).ToArray()));
        Assert.ThrowsAny<Exception>(() => read.Read(new MemoryStream(data.ToArray()), ContainerReadOptions.None));
    }

    [Fact]
    public void PdxTextParsesToObjects()
    {
        // "(a\\)b(c))" holds an escaped ")" and a balanced "(c)" and parses to "a)b(c)". Names
        // lose their slash, "12" becomes an integer, "-1.5" a float and "5 0 R" a reference with
        // Index 5.
        var text = "<< /Type /Index /Dirs [(docs/annex) (a\\)b(c))] /Count 12 /Scale -1.5 /Root 5 0 R >>";
        var objects = new PdxObjectParser().Parse(new Tokenizer().Tokenize(text));

        var dict = Assert.IsType<PdxDictionary>(Assert.Single(objects));
        Assert.Equal("Index", ((PdxName)dict.GetItem("Type")).Value);
        var dirs = ((PdxArray)dict.GetItem("Dirs")).GetItems().Cast<PdxStringLiteral>().Select(l => l.Value);
        Assert.Equal(new[] { "docs/annex", "a)b(c)" }, dirs);
        Assert.Equal(12, ((PdxInteger)dict.GetItem("Count")).Value);
        Assert.Equal(-1.5, ((PdxFloat)dict.GetItem("Scale")).Value);
        Assert.Equal(5, ((PdxReference)dict.GetItem("Root")).Index);
    }

    /// <summary>
    /// In order: an unclosed literal, a stray ")", a number as a dictionary key, a bare "/" before
    /// an unclosed array, and a lone "&lt;".
    /// </summary>
    [Theory]
    [InlineData("(open")]
    [InlineData(") x")]
    [InlineData("<< 1 /A >>")]
    [InlineData("/ [")]
    [InlineData("a < b")]
    public void BadPdxIsRefused(string text)
    {
        Assert.Throws<PdxParserException>(() => new PdxObjectParser().Parse(new Tokenizer().Tokenize(text)));
    }

    [Theory]
    [InlineData(".DOCX", "docx", true)]
    [InlineData("..pdf", ".Pdf", true)]
    [InlineData(".doc", ".docx", false)]
    public void ExtensionsMatchWithoutDotsOrCase(string x, string y, bool equal)
    {
        var comparer = new ExtensionComparer();
        // A true case needs both Equals and equal hash codes, so matching extensions can serve as
        // keys in hashed collections. "..pdf" against ".Pdf" shows that leading dots and case are
        // ignored.
        Assert.Equal(equal, comparer.Equals(x, y) && comparer.GetHashCode(x) == comparer.GetHashCode(y));
    }
}
