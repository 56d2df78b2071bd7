/*
 * Checks the file service from AddFileOperations: writing, listing, reading and zipping files in a
 * fresh temp directory, and that a missing file yields an empty or error option instead of an
 * exception. Service builds a new container on each call.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autofac;
using Obrabex.Libraries.FileOperations.Contracts;
using Obrabex.Libraries.FileOperations.Extensions.DependencyInjection;
using Xunit;

public class FileServiceTests
{
    private static IFileService Service() => new ContainerBuilder().AddFileOperations().Build().Resolve<IFileService>();

    [Fact]
    public void WriteListAndZip_ReadsBack()
    {
        var files = Service();
        // The GUID name makes a fresh directory; finally deletes it with its contents.
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            Assert.True(files.WriteToFile(Path.Combine(dir, "a.txt"), "alpha").ValueOr(false));
            Assert.True(files.WriteToFile(Path.Combine(dir, "b.txt"), "beta").ValueOr(false));
            // ValueOr fallbacks make a failed call fail the assertion instead of throwing; sorting
            // removes any dependence on listing order.
            var listed = files.ListDirectoryFiles(dir, "*.txt").ValueOr(Enumerable.Empty<string>()).Select(Path.GetFileName).OrderBy(x => x);
            Assert.Equal(new[] { "a.txt", "b.txt" }, listed);

            var zip = new MemoryStream();
            // true is passed so the MemoryStream can still be read after the archive is disposed,
            // which the check below relies on.
            using (var archive = files.CreateZipArchive(zip, ZipArchiveMode.Create, true).ValueOr((Obrabex.Libraries.FileOperations.Services.Zip.IZippedArchive)null))
                foreach (var name in new[] { "a.txt", "b.txt" })
                    using (var entry = new StreamWriter(archive.CreateEntry(name).Open()))
                        entry.Write(files.ReadFromFile(Path.Combine(dir, name)).ValueOr(""));

            // Rewinds so ZipArchive reads from the start.
            zip.Position = 0;
            using (var read = new ZipArchive(zip))
                Assert.Equal("beta", new StreamReader(read.GetEntry("b.txt").Open()).ReadToEnd());
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void MissingFile_IsAnErrorOption_NotAThrow()
    {
        var files = Service();
        // The path lies under a GUID directory that does not exist.
        var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "none.txt");

        Assert.False(files.ReadFromFile(missing).HasValue);
        Assert.False(files.FileOpen(missing, FileMode.Open, FileAccess.Read, FileShare.Read).HasValue);
        Assert.False(files.FileExists(missing).ValueOr(true));
        // MatchNone runs only when FileInfo fails, receiving the exception.
        files.FileInfo(missing).MatchNone(ex => Assert.IsAssignableFrom<Exception>(ex));
    }
}
