/*
 * Declares callback-style file operations. Each method takes a request whose Source carries the
 * input and whose OnSuccess or OnException delegate receives the outcome. Callers get results
 * without handling Option values or exceptions themselves. The methods return nothing, and every
 * result travels through the request.
 */
using System.Collections.Generic;
using System.IO;
using Obrabex.Libraries.FileOperations.Requests;
using Obrabex.Libraries.FileOperations.Services.Zip;

namespace Obrabex.Libraries.FileOperations.Contracts
{
    public interface IFileInteractions
    {
        void FileExists(FileRequest<string, bool> request);

        void FileOpen(FileRequest<string, Stream> request,
            FileMode fileMode,
            FileAccess fileAccess,
            FileShare fileShare);

        void FileMove(FileRequest<string, string> request);

        void FileDelete(FileRequest<string> interaction);

        void ListDirectoryFiles(FileRequest<string, string, IEnumerable<string>> interaction);

        void CreateStreamWriterFrom(FileRequest<Stream, StreamWriter> interaction);

        void ReadFromFile(FileRequest<string, string> interaction);

        void WriteToFile(FileRequest<string, string> request);

        void CreateZipArchive(FileRequest<Stream, IZippedArchive> request, System.IO.Compression.ZipArchiveMode mode, bool leaveOpen);

        void DirectoryExists(FileRequest<string, bool> request);
    }
}
