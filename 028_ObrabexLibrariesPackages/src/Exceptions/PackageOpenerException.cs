/*
 * Defines the exception that package opening reports, which carries a PackageOpenExceptionReason
 * beside its message.
 */
namespace Obrabex.Libraries.Packages.Exceptions
{
    /// <summary>
    /// Reason tells callers how to react; constructors without a reason use Unknown.
    /// </summary>
    public class PackageOpenerException : Exception
    {
        public PackageOpenerException(PackageOpenExceptionReason reason, string message, Exception innerException)
            : base(message, innerException)
        {
            Reason = reason;
        }

        public PackageOpenerException(string message, Exception innerException)
            : this(PackageOpenExceptionReason.Unknown, message, innerException)
        {
        }

        public PackageOpenerException(string message)
            : this(PackageOpenExceptionReason.Unknown, message)
        {
        }

        /// <summary>
        /// Every overload ends in the three-argument constructor, so Reason is set in one place;
        /// this overload passes a null inner exception.
        /// </summary>
        public PackageOpenerException(PackageOpenExceptionReason reason, string message)
            : this(reason, message, null)
        {
        }

        /// <summary>
        /// The private setter means the reason cannot change after construction.
        /// </summary>
        public PackageOpenExceptionReason Reason { get; private set; }
    }
}
