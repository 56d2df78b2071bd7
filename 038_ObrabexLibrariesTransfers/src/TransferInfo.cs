namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Describes one file to upload through IConnection.Upload.
    /// </summary>
    public sealed class TransferInfo
    {
        /// <summary>The local file to upload.</summary>
        public string SourceFile { get; set; }

        /// <summary>The file's name at the location, as the location's PackageFilenameTemplate gives it.</summary>
        public string DestinationName { get; set; }
    }
}
