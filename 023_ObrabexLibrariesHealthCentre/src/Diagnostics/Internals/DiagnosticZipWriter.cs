/*
 * Writes a zip archive at a given path with one entry for each listed file, named by the file's
 * name alone. Files are opened for reading through IFileInteractions, and each one opened is
 * passed to AddEntry. AddEntry opens an archive over the same output stream in Update mode and
 * copies the file into a new entry. An exception thrown in WriteDiagnosticZip is returned as a
 * BoundaryFault instead of propagating.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.FileOperations.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals
{
    internal sealed class DiagnosticZipWriter : IDiagnosticZipWriter
    {
        private readonly IFileInteractions _fileInteractions;

        public DiagnosticZipWriter(IFileInteractions fileInteractions)
        {
            _fileInteractions = fileInteractions;
        }

        public Maybe<Fault> WriteDiagnosticZip(string location, IEnumerable<string> files)
        {
            try
            {
                // FileMode.Create replaces any file already at location. The stream stays open
                // until every file has been handled.
                using (var archiveStream = new FileStream(location, FileMode.Create))
                {
                    // FileShare.ReadWrite lets a file be read while another process holds it open
                    // for writing.
                    foreach (var file in files)
                    {
                        var fileOpenRequest = new DiagnosticZipFileRequest<string, Stream>(file)
                        {
                            OnSuccess = stream =>
                            {
                                // Only the file name is kept, so files with the same name in
                                // different folders give entries with the same name. The ?? turns
                                // a null name into an empty one.
                                AddEntry(Path.GetFileName(file) ?? "", stream, archiveStream);
                            }
                        };

                        _fileInteractions.FileOpen(fileOpenRequest, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }
                }
                // No fault means the archive stream was created and the loop over the files
                // finished.
                return Maybe<Fault>.None();
            }
            catch (Exception ex)
            {
                // Failures from creating the archive file or from a file open call that throws end
                // up here; entries added before the failure remain in the file.
                return new BoundaryFault(FaultSource.Create(), ex);
            }
        }

        /// <summary>
        /// Each call opens an archive over archiveStream, adds one entry and disposes that archive
        /// before returning.
        /// </summary>
        private void AddEntry(string entryName, Stream source, Stream archiveStream)
        {
            // entryName is never null when called from WriteDiagnosticZip, because of the ??
            // there; a null source adds nothing.
            if (entryName is null || source is null) return;

            var createZipArchiveRequest = new DiagnosticZipFileRequest<Stream, FileOperations.Services.Zip.IZippedArchive>(archiveStream)
            {
                OnSuccess = result =>
                {
                    // The archive is disposed when this callback ends.
                    using (result)
                    {
                        var entry = result.CreateEntry(entryName);
                        try
                        {
                            using (var entryStream = entry.Open())
                            {
                                var forEachStreamSourceEntryRequest = new DiagnosticZipFileRequest<Stream, StreamWriter>(entryStream)
                                {
                                    OnSuccess = writer =>
                                    {
                                        // Copies source from its current position to the end into
                                        // the entry's stream.
                                        source.CopyTo(writer.BaseStream);
                                    },
                                    OnException = ex =>
                                    {
                                        // The rethrow is meant to reach the catch below, so a
                                        // failed copy leads to the entry being removed.
                                        throw ex;
                                    }
                                };
                                _fileInteractions.CreateStreamWriterFrom(forEachStreamSourceEntryRequest);
                            }
                        }
                        catch
                        {
                            // Removes the partly written entry and swallows the error, so one
                            // failed file does not stop the rest from being added.
                            result.GetEntry(entryName)?.Delete();
                        }
                    }
                }
            };
            _fileInteractions.CreateZipArchive(createZipArchiveRequest, ZipArchiveMode.Update, true);

        }
    }
}
