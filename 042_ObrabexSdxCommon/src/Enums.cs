/*
 * Small value sets shared across the namespace: sign-in restriction reasons, address kinds, list
 * change kinds, connection, feed and registration states, and key kinds.
 */
namespace Obrabex.Sdx.Common
{
    public enum AccessPackageReason
    {
        UserNotSignedIn,
        UnknownRestriction
    }

    public enum AddressType
    {
        Primary,
        Secondary
    }

    public enum ChangeType
    {
        /// <summary>
        /// XmlPersistableList.OnItemChanged switches on these values.
        /// </summary>
        Add,
        Remove,
        Update
    }

    public enum ConnectionType
    {
        Unknown,
        Online,
        Offline
    }

    public enum FeedState
    {
        Enabled,
        Disabled,
        Hidden
    }

    public enum KeyType
    {
        Media,
        Container
    }

    public enum RegisterStatus
    {
        Unknown,
        Registered,
        Queue
    }
}
