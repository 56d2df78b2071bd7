/*
 * Stores refresh tokens at the path the token store supplies. On load it fills in a missing
 * renewal time and writes the token back, so later loads find RenewAt already set.
 */
namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
    public class PersistentRefreshTokenFactory : IPersistentRefreshTokenFactory
    {
        public PersistentRefreshTokenFactory(ITokenStore tokenStore)
        {
            TokenStore = tokenStore;
        }

        public ITokenStore TokenStore { get; set; }

        public void Delete()
        {
            TokenStore.Delete();
        }

        public void Save(PersistentRefreshToken token)
        {
            token.Save(TokenStore.TokenPath());
        }

        /// <summary>
        /// Returns null when nothing loads. The file is rewritten only when the loaded token had no
        /// RenewAt.
        /// </summary>
        public PersistentRefreshToken Load()
        {
            var path = TokenStore.TokenPath();
            var gtoken = PersistentRefreshToken.Load(path);

            if (gtoken != null)
            {
                if (!gtoken.RenewAt.HasValue)
                {
                    gtoken?.CalculateRenewAt();
                    gtoken?.Save(path);
                }
            }

            return gtoken;
        }
    }
}
