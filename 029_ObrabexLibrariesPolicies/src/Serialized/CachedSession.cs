/*
 * Per-user session persisted to cache storage as XML under the root userConfiguration, holding the
 * policy set, billing and account data, and the sync version.
 */
namespace Obrabex.Libraries.Policies.Serialized
{
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using System.Xml.Serialization;

    [XmlRoot("userConfiguration")]
    public class CachedSession
    {
        public PolicySet Policies { get; set; }

        public BillingInfo BillingInfo { get; set; }

        public UserAccountInfo UserAccountInformation { get; set; }

        public SynchronisationVersion Version { get; set; }

        public byte[] EncryptedEntropy { get; set; }
    }
}
