/*
 * An ordered list of network credentials that is XML-serialisable and answers lookups for SDX,
 * System.Net by URI and System.Net by host. Each lookup asks the entries in list order and returns
 * the first non-null result, so order decides which credential wins. Push adds at the front to
 * take priority, and Add appends at the end as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    [Serializable]
    [XmlType(Namespace = Constants.Namespace.UrlPolicy)]
    public class SdxCredentialList : MarshalByRefObject, ISdxNetworkCredentials, System.Net.ICredentials, System.Net.ICredentialsByHost
    {
        /// <summary>
        /// Public and settable, so it can be replaced or set to null; every lookup checks for null
        /// before iterating.
        /// </summary>
        [XmlArray("Credentials")]
        public List<SdxNetworkCredential> Items = new List<SdxNetworkCredential>();

        /// <summary>
        /// Inserting at index 0 makes this credential the first one consulted by every lookup.
        /// </summary>
        public void Push(SdxNetworkCredential credential)
        {
            Items.Insert(0, credential);
        }

        public void Add(SdxNetworkCredential credential)
        {
            Items.Add(credential);
        }

        /// <summary>
        /// Removes the first entry equal to the argument, if there is one.
        /// </summary>
        public void Remove(SdxNetworkCredential credential)
        {
            Items.Remove(credential);
        }

        /// <summary>
        /// Each entry applies its own auth-type, usage and server checks. The first entry that
        /// accepts wins, and null is returned when none does.
        /// </summary>
        public SdxNetworkCredential GetSdxCredential(
            Uri uriObj,
            SdxAuthenticationType authenticationType,
            SdxCredentialsUsages usage)
        {
            if (Items != null)
            {
                foreach (var credential in Items)
                {
                    if (credential != null)
                    {
                        var cred = credential.GetSdxCredential(uriObj, authenticationType, usage);
                        if (cred != null)
                            return cred;
                    }
                }
            }

            return null;
        }

        public System.Net.NetworkCredential GetCredential(Uri uri, string authType)
        {
            if (Items != null)
            {
                foreach (var credential in Items)
                {
                    // As in GetSdxCredential, null entries are skipped here and in the host
                    // overload.
                    var cred = credential != null ? credential.GetCredential(uri, authType) : null;
                    if (cred != null)
                        return cred;
                }
            }

            return null;
        }

        public System.Net.NetworkCredential GetCredential(string host, int port, string authenticationType)
        {
            if (Items != null)
            {
                foreach (var credential in Items)
                {
                    var cred = credential != null ? credential.GetCredential(host, port, authenticationType) : null;
                    if (cred != null)
                        return cred;
                }
            }

            return null;
        }
    }
}
