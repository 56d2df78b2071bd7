namespace Obrabex.Sdx.Server.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    // This is an IStorage that doesn't mess with extentions in paths.
    // Don't use these extra methods unless you absolutely need to.
    // Things will be simpler and better if you leave extensions alone.
    // If you _need_ a folder path, this is the way to do it.
    public interface IRawStorage
    {
        /// <summary>
        /// Returns one entry per path, in the manner of IStorage.Delete.
        /// </summary>
        Exception[] RawDelete(string[] rawPaths, StorageDeleteOptions options);

        Stream RawOpenRead(string rawPath);

        bool RawExists(string rawPath);

        /// <summary>
        /// The progress callback and the MD5 hash are passed straight through with the raw path.
        /// </summary>
        void RawCreate(string rawPath, string contentType, Stream input, System.Action<IStorageCreateProgress> progressFunc, byte[] md5Hash);

        IEnumerable<RawFileInfo> RawList();

        string GetRawUrl(string rawPath);
    }
}
