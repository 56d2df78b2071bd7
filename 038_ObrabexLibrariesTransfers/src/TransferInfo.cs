namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Describes one file to upload through IConnection.Upload (no caller reads members yet).
    /// </summary>
    public sealed class TransferInfo
    {
    }
}
