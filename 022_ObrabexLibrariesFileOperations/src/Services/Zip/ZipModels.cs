/*
 * Wraps System.IO.Compression archives and entries behind the zip interfaces, forwarding each
 * call. Entry members use null-conditional access, so a wrapper around no entry returns null from
 * Open and Name and ignores Delete.
 */
using System.IO;
using System.IO.Compression;

namespace Obrabex.Libraries.FileOperations.Services.Zip
{
    public sealed class ZippedArchiveEntry : IZippedArchiveEntry
    {
        private readonly ZipArchiveEntry _archiveEntry;

        public ZippedArchiveEntry(ZipArchiveEntry archiveEntry)
        {
            _archiveEntry = archiveEntry;
        }

        public Stream Open() => _archiveEntry?.Open();

        public void Delete()
        {
            _archiveEntry?.Delete();
        }

        public string Name => _archiveEntry?.Name;
    }

    public sealed class ZippedArchive : IZippedArchive
    {
        private readonly ZipArchive _archive;

        public ZippedArchive(ZipArchive archive)
        {
            _archive = archive;
        }

        public IZippedArchiveEntry CreateEntry(string entryName) =>
            new ZippedArchiveEntry(_archive.CreateEntry(entryName));

        public IZippedArchiveEntry GetEntry(string name) =>
            new ZippedArchiveEntry(_archive.GetEntry(name));

        public void Dispose() => 
            _archive?.Dispose();
    }
}
