namespace Obrabex.Libraries.SessionRequirements
{
    /// <summary>
    /// Exposes the connection and sign-in flags of the current session.
    /// </summary>
    public interface IRequireSessionStatus
    {
        bool IsConnected { get; }
        bool IsConnecting { get; }
        bool IsSignedIn { get; }
        bool IsSuspendMode { get; }
    }
}
