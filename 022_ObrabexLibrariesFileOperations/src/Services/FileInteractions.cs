/*
 * Adapts the Option-returning file service to the callback style of FileRequest. Each method calls
 * the matching service method with the request's Source, and its Parameter where used. It then
 * invokes OnSuccess with the Some value or OnException with the caught exception. Only the
 * injected service is stored, so calls are independent. The two existence checks have no exception
 * path.
 */
using System.Collections.Generic;
using System.IO;
using Obrabex.Libraries.FileOperations.Contracts;
using Obrabex.Libraries.FileOperations.Requests;
using Obrabex.Libraries.FileOperations.Services.Zip;

namespace Obrabex.Libraries.FileOperations.Services
{
    public class FileInteractions : IFileInteractions
    {
        private readonly IFileService _fileService;

        public FileInteractions(IFileService fileService)
        {
            _fileService = fileService;
        }

        public void FileExists(FileRequest<string, bool> request)
        {
            // The service returns a single-type Option; with FileService it is always Some, so
            // OnSuccess always receives the bool and OnException is never called here.
            _fileService.FileExists(request.Source)
                .MatchSome(b => request.OnSuccess(b));
        }

        public void FileOpen(FileRequest<string, Stream> request, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            _fileService.FileOpen(request.Source, fileMode, fileAccess, fileShare)
                .Match(
                    stream => request.OnSuccess(stream),
                    exception => request.OnException(exception)
                );
        }

        public void FileMove(FileRequest<string, string> request)
        {
            // The move yields only true on success, so OnSuccess, the Action<string> of this
            // request type, is called with null rather than a path.
            _fileService.FileMove(request.Source, request.Parameter)
                .Match(
                    ok => request.OnSuccess(null),
                    exception => request.OnException(exception));
        }

        public void FileDelete(FileRequest<string> interaction)
        {
            // FileRequest<string> has only the parameterless OnSuccess, so a delete reports
            // success with no value.
            _fileService.FileDelete(interaction.Source)
                .Match(
                    ok => interaction.OnSuccess(),
                    exception => interaction.OnException(exception));
        }

        public void ListDirectoryFiles(FileRequest<string, string, IEnumerable<string>> interaction)
        {
            // Here OnSuccess is the Action<IEnumerable<string>> declared by the three-type
            // request, hiding the Action<string> one; Parameter is the search pattern.
            _fileService.ListDirectoryFiles(interaction.Source, interaction.Parameter)
                .Match(
                    enumerable => interaction.OnSuccess(enumerable),
                    exception => interaction.OnException(exception));
        }

        public void CreateStreamWriterFrom(FileRequest<Stream, StreamWriter> interaction)
        {
            // Disposing the writer passed to OnSuccess also closes the source stream.
            _fileService.CreateStreamWriterFrom(interaction.Source)
                .Match(
                    writer => interaction.OnSuccess(writer),
                    exception => interaction.OnException(exception));
        }

        public void ReadFromFile(FileRequest<string, string> interaction)
        {
            _fileService.ReadFromFile(interaction.Source)
                .Match(
                    text => interaction.OnSuccess(text),
                    exception => interaction.OnException(exception));
        }

        public void WriteToFile(FileRequest<string, string> request)
        {
            // Source is the path and Parameter the text; as with FileMove, success passes null to
            // OnSuccess.
            _fileService.WriteToFile(request.Source, request.Parameter)
                .Match(
                    ok => request.OnSuccess(null),
                    exception => request.OnException(exception));
        }

        public void CreateZipArchive(FileRequest<Stream, IZippedArchive> request, System.IO.Compression.ZipArchiveMode mode, bool leaveOpen)
        {
            // The archive given to OnSuccess must be disposed by the caller; with leaveOpen false
            // that also closes Source.
            _fileService.CreateZipArchive(request.Source, mode, leaveOpen)
                .Match(
                    archive => request.OnSuccess(archive),
                    exception => request.OnException(exception));
        }

        public void DirectoryExists(FileRequest<string, bool> request)
        {
            _fileService.DirectoryExists(request.Source)
                .MatchSome(b => request.OnSuccess(b));
        }
    }
}
