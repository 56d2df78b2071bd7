using System;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// The exception that is thrown when acquiring a storage lock has failed
    /// </summary>
    public class StorageAcquireLockException : Exception
    {
        /// <summary>
        /// Constructs a new <see cref="StorageAcquireLockException"/> instance
        /// </summary>
        /// <param name="message">The message provided by the caller</param>
        /// <param name="innerException">An optional inner exception</param>
        public StorageAcquireLockException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
        /// <summary>
        /// Constructs a new <see cref="StorageAcquireLockException"/> instance
        /// </summary>
        /// <param name="innerException">The inner exception</param>
        public StorageAcquireLockException(Exception innerException) : this("Lock could not be acquired", innerException)
        { }
    }
}
