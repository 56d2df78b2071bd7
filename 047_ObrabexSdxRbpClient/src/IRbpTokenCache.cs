namespace Obrabex.Sdx.Rbp.Client
{
    /// <summary>
    /// Keyed by user name alone, so each account holds at most one token. Saving again for the same
    /// user name replaces the earlier token.
    /// </summary>
    public interface IRbpTokenCache
    {
        /// <summary>
        /// Try to get a token for the given <paramref name="userName"/>.
        /// </summary>
        /// <param name="userName">The account associated with the token to try to get.</param>
        /// <param name="token">The corresponding <see cref="RbpAccessToken"/> for the associated <paramref name="userName"/>.</param>
        /// <returns>True if a token was found; otherwise, false.</returns>
        bool TryGetToken(string userName, out RbpAccessToken token);

        /// <summary>
        /// Save the <see cref="RbpAccessToken"/> given to the cache, using <paramref name="userName"/> as the key
        /// for storing/updating.
        /// </summary>
        /// <param name="userName">The identifier to cache the token under.</param>
        /// <param name="token">The token to save.</param>
        void SaveToken(string userName, RbpAccessToken token);
    }
}
