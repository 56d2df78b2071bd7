/*
 * Declares a narrow, disposable view of a zip archive and its entries so callers need not depend
 * on ZipArchive directly.
 */
using System;
using System.IO;

namespace Obrabex.Libraries.FileOperations.Services.Zip
{
    public interface IZippedArchive : IDisposable
    {
        IZippedArchiveEntry CreateEntry(string entryName);

        IZippedArchiveEntry GetEntry(string name);
    }

    public interface IZippedArchiveEntry
    {
        Stream Open();

        void Delete();

        string Name { get; }
    }
}
