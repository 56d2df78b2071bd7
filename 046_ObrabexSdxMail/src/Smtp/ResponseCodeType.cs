namespace Obrabex.Sdx.Mail.Smtp
{
    /// <summary>
    /// the type of response code given
    /// </summary>
    public enum ResponseCodeType
    {
        /// <summary>
        /// the operation succeeded
        /// </summary>
        Success,
        /// <summary>
        /// the operation was not accepted, but try again later
        /// </summary>
        Transient,
        /// <summary>
        /// the operation has failed, do not try again
        /// </summary>
        Failure
    }
}
