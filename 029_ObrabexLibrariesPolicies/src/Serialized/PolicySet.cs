/*
 * Keeps encoded policies in a dictionary keyed by policy id, so each id is present only once. The
 * _x_Policies property exposes them as an array for XML serialisation and rebuilds the dictionary
 * when the set is deserialised. Update applies a sync delta by first removing ids, then inserting
 * or replacing policies. FindAndDecode locates a policy by type and deserialises its XML into the
 * typed policy class.
 */
namespace Obrabex.Libraries.Policies.Serialized
{
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;

    [Serializable]
    [XmlInclude(typeof(Policy))]
    public class PolicySet
    {
        private Dictionary<string, EncodedPolicy> _policies = new Dictionary<string, EncodedPolicy>();

        public PolicySet()
        {
        }

        internal PolicySet(IEnumerable<EncodedPolicy> policies)
        {
            // A null sequence gives an empty set; a duplicate id throws ArgumentException, because
            // Dictionary.Add rejects keys that already exist.
            foreach (var encodedPolicy in policies ?? new EncodedPolicy[0])
            {
                _policies.Add(encodedPolicy.Id, encodedPolicy);
            }
        }

        [XmlArray("Policies")]
        [XmlArrayItem("Policy", Type = typeof(EncodedPolicy))]
        public EncodedPolicy[] _x_Policies
        {
            get
            {
                // Returns a fresh array, so changing it does not alter the set; the order follows
                // the dictionary's enumeration.
                EncodedPolicy[] rtn = new EncodedPolicy[_policies.Count];
                _policies.Values.CopyTo(rtn, 0);
                return rtn;
            }
            set
            {
                // Replaces all contents; a duplicate id in the input throws.
                _policies.Clear();
                foreach (var encodedPolicy in value)
                {
                    _policies.Add(encodedPolicy.Id, encodedPolicy);
                }
            }
        }

        public void Update(IEnumerable<string> removeIds, EncodedPolicy[] newPolicies)
        {
            // A null removal list or a null policy array is treated as empty, and removing an id
            // that is not present is ignored.
            foreach (var removeId in removeIds ?? new string[0])
            {
                _policies.Remove(removeId);
            }

            foreach (EncodedPolicy newPolicy in newPolicies ?? new EncodedPolicy[0])
            {
                // Removing first turns Add into a replace, so a policy whose id is already present
                // is overwritten rather than rejected.
                _policies.Remove(newPolicy.Id);
                _policies.Add(newPolicy.Id, newPolicy);
            }
        }

        public string[] GetActiveIds()
        {
            string[] rtn = new string[_policies.Count];
            _policies.Keys.CopyTo(rtn, 0);
            return rtn;
        }

        public EncodedPolicy GetEncodedPolicy(string policyType)
        {
            // Linear scan; if several policies share a type, the first one the dictionary yields
            // is returned.
            foreach (EncodedPolicy encodedPolicy in _policies.Values)
            {
                if (encodedPolicy.PolicyType == policyType)
                {
                    return encodedPolicy;
                }
            }

            return null;
        }

        /// <summary>Decodes the policy of T's policy type, or returns null when there is none.</summary>
        public T FindAndDecode<T>() where T : Policy
        {
            var policyType = Policy.GetPolicyTypeFromType(typeof(T));
            // With no policy type for T, or no matching policy, the method returns null instead of
            // deserialising.
            var dom = string.IsNullOrEmpty(policyType) ? null : GetEncodedPolicy(policyType)?.MemberDOM;
            return dom == null ? null : (T)new XmlSerializer(typeof(T)).Deserialize(new XmlNodeReader(dom));
        }
    }
}
