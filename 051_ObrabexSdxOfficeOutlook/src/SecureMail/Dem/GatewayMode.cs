namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    /// <summary>The processed flag the switch header carries: ForceOn when the client did the work, Automatic when the gateway must.</summary>
    internal static class GatewayMode
    {
        public const int Automatic = 0;
        public const int ForceOn = 1;
    }
}
