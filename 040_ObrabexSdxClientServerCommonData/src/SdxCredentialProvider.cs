/*
 * Combines several credential lists into one credential source, asking each list in the order of
 * Items and returning the first non-null credential. Lists are added or reordered through the
 * exposed Items collection.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    public class SdxCredentialProvider : MarshalByRefObject, ISdxNetworkCredentials, System.Net.ICredentials, System.Net.ICredentialsByHost
    {
        /// <summary>
        /// Items hands out this same list, so callers change it in place. Any null list added to it
        /// makes every lookup throw.
        /// </summary>
        readonly List<SdxCredentialList> _items = new List<SdxCredentialList>();

        public List<SdxCredentialList> Items {
            get {
                return _items;
            }
        }

        /// <summary>
        /// Earlier lists take priority: a match in any list stops the search, even if a later list
        /// would also match.
        /// </summary>
        public SdxNetworkCredential GetSdxCredential(
           Uri uriObj,
           SdxAuthenticationType authenticationType,
           SdxCredentialsUsages usage)
        {
            foreach (var credential in _items)
            {
                var cred = credential.GetSdxCredential(uriObj, authenticationType, usage);
                if (cred != null)
                    return cred;
            }

            return null;
        }

        public System.Net.NetworkCredential GetCredential(Uri uri, string authType)
        {
            foreach (var credential in _items)
            {
                var cred = credential.GetCredential(uri, authType);
                if (cred != null)
                    return cred;
            }

            return null;
        }

        public System.Net.NetworkCredential GetCredential(string host, int port, string authenticationType)
        {
            foreach (var credential in _items)
            {
                var cred = credential.GetCredential(host, port, authenticationType);
                if (cred != null)
                    return cred;
            }

            return null;
        }
    }
}
