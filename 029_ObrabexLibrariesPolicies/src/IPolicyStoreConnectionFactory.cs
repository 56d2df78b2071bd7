namespace Obrabex.Libraries.Policies
{
    /// <summary>
    /// Marker contract of PolicyStoreConnectionFactory; it declares no members.
    /// </summary>
    internal interface IPolicyStoreConnectionFactory
    {
    }
}
