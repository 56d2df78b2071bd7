namespace Obrabex.ControlLibraries.Authentication.Models
{
    /// <summary>
    /// Failure types for losing user's token.
    /// </summary>
    public static class TokenResultFailedTypes
    {
        /// <summary>
        /// Unkown failed.
        /// </summary>
        public static readonly TokenResultFailedType Unknown = TokenResultFailedType.Create(nameof(Unknown));

        /// <summary>
        /// Authentication failed.
        /// </summary>
        public static readonly TokenResultFailedType AuthenticationFailed = TokenResultFailedType.Create(nameof(AuthenticationFailed));
    }
}
