/*
 * Caches client policies keyed by policy id, together with the next refresh time, the server
 * synchronisation version and the account information. XmlSerializer cannot write a Dictionary, so
 * the Policies map is ignored and serialised through the _x_Policies array instead. Update applies
 * a server synchronisation update in this order: removals, additions or replacements, refresh
 * time, version, then account info. It returns whether anything changed. Find and FindAndDecode
 * look up the first policy whose type string matches a Policy subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.ClientServer.CSLib
{
    [Serializable]
    [XmlInclude(typeof (Policy))]
    public class PolicyCache
    {
        /// <summary>
        /// RefreshAfterUtc is set to the current time, so a new cache is already due for refresh.
        /// </summary>
        public PolicyCache() {
            RefreshAfterUtc = DateTime.UtcNow;
            Version = new SynchronisationVersion {SettingsVersion = "~"};
        }

        public DateTime RefreshAfterUtc { get; set; }
        public SynchronisationVersion Version { get; set; }
        public UserAccountInfo AccountInformation { get; set; }

        [XmlArray("Policies")]
        [XmlArrayItem("Policy", typeof (EncodedPolicy))]
        public EncodedPolicy[] _x_Policies {
            get {
                // The getter returns a snapshot array in dictionary enumeration order.
                var p = new EncodedPolicy[Policies.Count];
                Policies.Values.CopyTo(p, 0);
                return p;
            }
            set {
                // The setter replaces the whole map. A duplicate Id in the array makes
                // Dictionary.Add throw.
                Policies.Clear();
                foreach (var p in value)
                    Policies.Add(p.Id, p);
            }
        }

        /// <summary>
        /// Returns true if something has changed.
        /// </summary>
        public bool Update(SynchronisationUpdate update) {
            var changed = false;
            // deal with removals
            if (update.RemovePolicyIds != null && update.RemovePolicyIds.Length > 0) {
                // The result of Remove is not checked, so any listed id, even one not cached, sets
                // changed.
                foreach (var id in update.RemovePolicyIds) {
                    Policies.Remove(id);
                    changed = true;
                }
            }
            // deal with additions/alterations
            if (update.NewPolicies != null && update.NewPolicies.Length > 0) {
                foreach (var p in update.NewPolicies) {
                    // Remove followed by Add replaces an existing entry with the same Id. Every
                    // supplied policy counts as a change, even one identical to the cached copy.
                    Policies.Remove(p.Id);
                    Policies.Add(p.Id, p);
                    changed = true;
                }
            }

            // set to next update time.
            var lastRefreshAfter = RefreshAfterUtc;
            // The server's time is clamped to at least one minute ahead. For example, at 12:00:00
            // a server value of 11:59:50 becomes 12:01:00.
            RefreshAfterUtc = update.RefreshAfterUtc;
            // refresh no sooner than one minute from now
            if (RefreshAfterUtc < DateTime.UtcNow.AddMinutes(1)) {
                RefreshAfterUtc = DateTime.UtcNow.AddMinutes(1);
            }

            // compare ignoring the DateTime kind, since deserialised values and received ones
            // may differ in kind.
            var delta = toUnspecifiedUtc(lastRefreshAfter).Subtract(toUnspecifiedUtc(RefreshAfterUtc)).TotalSeconds;
            // Moves of one second or less are ignored. For example, a previous value of 12:01:00
            // with a clamped new value of 12:01:30 gives a delta of -30 seconds, which counts as
            // changed.
            if (Math.Abs(delta) > 1)
                changed = true;
            // update server version
            if (Version.PoliciesVersion != update.Version.PoliciesVersion || Version != update.Version) {
                changed = true;
            }
            // Version is always replaced. Account information is replaced only when the update
            // supplies it, so null keeps the old value.
            Version = update.Version;
            if (update.AccountInformation != null) {
                AccountInformation = update.AccountInformation;
            }
            return changed;
        }

        /// <summary>
        /// Converts a DateTime to have an unspecified 'kind' property, converting it to UTC first
        /// unless its kind is already unspecified.
        /// </summary>
        private static DateTime toUnspecifiedUtc(DateTime dateToChange) {
            // Unspecified values are taken as already UTC, and Local or Utc values are converted.
            // Ticks below one millisecond are dropped.
            var baseDate = dateToChange.Kind == DateTimeKind.Unspecified ? dateToChange : dateToChange.ToUniversalTime();
            return new DateTime(baseDate.Year, baseDate.Month, baseDate.Day, baseDate.Hour, baseDate.Minute, baseDate.Second, baseDate.Millisecond, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// A null or empty type string yields null. Otherwise the first matching policy's MemberDOM
        /// is deserialised as T. Because of FirstOrDefault, only that first match is deserialised.
        /// The result is null when nothing matches or when the output is not a T.
        /// </summary>
        public T FindAndDecode<T>() where T : Policy {
            var pt = Policy.GetPolicyTypeFromType(typeof (T));
            if (!String.IsNullOrEmpty(pt))
                return
                    Policies.Values.Where(p => p.PolicyType == pt)
                        .Select(p => new {ep = p, ser = new XmlSerializer(typeof (T))})
                        .Select(a => a.ser.Deserialize(a.ep.MemberDOM.CreateNavigator().ReadSubtree()) as T)
                        .FirstOrDefault();
            return null;
        }

        /// <summary>
        /// Same lookup as FindAndDecode, but it returns the encoded policy without deserialising
        /// it.
        /// </summary>
        public EncodedPolicy Find<T>() where T : Policy {            
            var pt = Policy.GetPolicyTypeFromType(typeof(T));
            if (!String.IsNullOrEmpty(pt))
                return Policies.Values.Where(p => p.PolicyType == pt).FirstOrDefault();
            return null;
        }

        /// <summary>
        /// This is the live map used by the other members, keyed by EncodedPolicy.Id.
        /// </summary>
        [XmlIgnore] public Dictionary<string, EncodedPolicy> Policies = new Dictionary<string, EncodedPolicy>();

        public string[] GetActiveIds()
        {
            // Returns a copy of the current policy ids, so later changes to the cache do not alter
            // it.
            var ids = new string[Policies.Count];
            Policies.Keys.CopyTo(ids, 0);
            return ids;
        }
    }
}
