namespace Obrabex.Sdx.Rbp.Client.Models
{
    /// <summary>
    /// Body of the ESI ticket exchange: the base64 ticket and the nonce it was issued for.
    /// </summary>
    public class TnpTokenRequest
    {
        public string EsiTicket { get; set; }
        public string Nonce { get; set; }
    }

    public class TnpAuthToken
    {
        public string TnpToken { get; set; }
        public int ExpiryInSeconds { get; set; }
    }
}
