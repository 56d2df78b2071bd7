namespace Obrabex.Sdx.PackageProcessor
{
    using System;

    /// <summary>
    /// An exception thrown when a problem occurs while packaging a file set.
    /// </summary>
    public class PackageException : Exception
    {
        /// <inheritdoc />
        public PackageException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
