namespace Obrabex.Sdx.Mail.Streams
{
    /// <summary>
    /// Mode to open stream
    /// </summary>
    internal enum StreamMode
    {
        /// <summary>
        /// allow read operations
        /// </summary>
        Read,
        /// <summary>
        /// allow write operation (overwrites content if exists)
        /// </summary>
        Write
    }
}
