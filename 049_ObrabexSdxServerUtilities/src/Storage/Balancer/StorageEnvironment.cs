/*
 * Stores balancer leases as IStorage values whose key names encode the whole lease, so a listing
 * alone gives the node, item id, times and abort state. Each value also holds an XML lock
 * document, which is read when one lease is fetched or renewed. Creating a lease writes a new key.
 * Renewing writes a key with the new expiry, copies any abort marker to it, then deletes the old
 * key and its marker. Abort requests are empty sibling values whose names end in "_abort".
 * ListLeasesAsync folds these back onto the matching leases and removes them when they are expired
 * or duplicated.
 */
namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>Simple storage document, which is the storage equivalent of the <see cref="BalancerLease{K}"/> class</summary>
    public class LeaseLockDocument
    {
        /// <summary>
        /// A null Id is written as "#" in the key and gives a lease with no key, which pass
        /// contexts count as a node's presence.
        /// </summary>
        public string Id;
        public string LockId;
        public string LockedBy;
        public DateTime LockTimeUtc;
        public DateTime LockExpirationUtc;
        public bool AbortRequested;
        /// <summary>
        /// Holds item.ToString() and is stored as the element's text.
        /// </summary>
        public string Value;
        public XElement Status;

        public XElement ToXElement()
        {
            // XElement skips null content, so a missing Id, Status or Value is left out of the
            // document.
            return new XElement("directoryLock",
                Id == null ? null : new XAttribute("id", Id),
                new XAttribute("lockId", LockId),
                new XAttribute("lockedBy", LockedBy),
                new XAttribute("lockTimeUtc", LockTimeUtc),
                new XAttribute("lockExpirationUtc", LockExpirationUtc),
                new XAttribute("abort", AbortRequested),
                Status == null ? null : new XElement("status", Status),
                Value == null ? null : new XText(Value));
        }

        public static LeaseLockDocument FromXElement(XElement x)
        {
            // Returns null for null input or for any root other than directoryLock.
            if (x?.Name?.LocalName != "directoryLock") { return null; }

            // A missing abort attribute reads as false, and Status is the first child of the
            // status wrapper that ToXElement adds.
            return new LeaseLockDocument
            {
                Id = (string) x.Attribute("id"),
                LockId = (string) x.Attribute("lockId"),
                LockedBy = (string) x.Attribute("lockedBy"),
                LockTimeUtc = (DateTime) x.Attribute("lockTimeUtc"),
                LockExpirationUtc = (DateTime) x.Attribute("lockExpirationUtc"),
                AbortRequested = (bool?) x.Attribute("abort") ?? false,
                Status = x.Element("status")?.Elements().FirstOrDefault(),
                Value = x.Value
            };
        }

        /// <summary>
        /// Maps LockId to LeaseId, LockedBy to NodeId and Id to the lease key.
        /// </summary>
        public BalancerLease<string> ToLease() { return new BalancerLease<string>(LockId, LockedBy, Id, LockTimeUtc, LockExpirationUtc, Status, AbortRequested); }

        public Stream ToStream()
        {
            var result = new MemoryStream();
            ToXElement().Save(result);
            // Rewinds the stream so the caller reads the XML from the start.
            result.Position = 0;
            return result;
        }

        public static LeaseLockDocument FromStream(Stream stream, CancellationToken cancel)
        {
            // A null stream gives a null document.
            if (stream == null) { return null; }

            return FromXElement(XElement.Load(stream));
        }
    }


    /// <summary>A balancer environment that uses <see cref="IStorage"/> for lease management</summary>
    public class StorageEnvironment<T> : BalancerEnvironmentBase<string, T>
        where T : class
    {
        readonly IStorage _storage;
        readonly StorageValueType _type;
        /// <summary>
        /// Turns an item into the Id that is written into both the key name and the document.
        /// </summary>
        readonly Func<T, string> _idFunc;

        public StorageEnvironment(IStorage storage, StorageValueType type, Func<T, string> idFunc) : base(StringComparer.OrdinalIgnoreCase)
        {
            _type = type;
            _idFunc = idFunc;
            _storage = storage;
        }


        /// <summary>
        /// The storage key name encodes the whole lease, so leases can be listed without reading
        /// their content. Fields are joined with '_', "#" stands for a null id, times are file-time
        /// hex, and "_abort" is added last. A '_' inside the node id or the id is written as "!."
        /// (and a '!' as "!!"), so the fields stay apart when parsed.
        /// </summary>
        private StorageKey createKey(LeaseLockDocument lease) { return new StorageKey($"{escapeField(lease.LockedBy)}_{(lease.Id == null ? "#" : escapeField(lease.Id))}_{lease.LockTimeUtc.ToFileTimeUtc():x}_{lease.LockExpirationUtc.ToFileTimeUtc():x}_{lease.LockId}" + (lease.AbortRequested ? "_abort" : ""), _type); }

        /// <summary>
        /// Uses the lease id as the key name unchanged. Ids from CreateLeaseAsync,
        /// ExtendExpirationAsync and ListLeasesAsync are full key names, so they map straight back
        /// to the stored value.
        /// </summary>
        private StorageKey getKey(string leaseId) { return new StorageKey(leaseId, _type); }

        /// <summary>
        /// Escapes '!' first so the '!' added for '_' is not doubled. For example, "a_b!" becomes
        /// "a_b!!" and then "a!.b!!".
        /// </summary>
        private static string escapeField(string field) { return field.Replace("!", "!!").Replace("_", "!."); }

        /// <summary>
        /// Undoes escapeField in one left-to-right pass: "a!.b!!" gives back "a_b!".
        /// </summary>
        private static string unescapeField(string field) { return Regex.Replace(field, "!([!.])", m => m.Groups[1].Value == "." ? "_" : "!"); }

        private static BalancerLease<string> fromKey(StorageKey x)
        {
            if (string.IsNullOrEmpty(x?.Name)) { return null; }

            // Escaping leaves no '_' inside a field, so the parts are node, id, created, expiry,
            // lock id and an optional "abort".
            var parts = x.Name.Split('_');
            // Names with fewer than four parts are not leases and give null.
            if (parts.Length < 4) { return null; }

            // LeaseId is the full key name, including any "_abort" suffix. Status is null because
            // the XML content is not read here. Times are parsed as hex file times.
            return new BalancerLease<string>(x.Name, unescapeField(parts[0]), parts[1] == "#" ? null : unescapeField(parts[1]), DateTime.FromFileTimeUtc(long.Parse(parts[2], NumberStyles.HexNumber)), DateTime.FromFileTimeUtc(long.Parse(parts[3], NumberStyles.HexNumber)), null, parts.Length > 5 && parts[5] == "abort");
        }

        public override Task<BalancerLease<string>[]> ListLeasesAsync(CancellationToken cancellation)
        {
            var results = new List<BalancerLease<string>>();
            var abortList = new Dictionary<string, StorageKey>(StringComparer.OrdinalIgnoreCase);
            var deleteList = new List<StorageKey>();

            var now = NowUtc;

            // Only values of this environment's type are used. The forward pass below depends on
            // NaturalOrder putting the earliest requests first.
            foreach (var v in _storage.List(StorageListOptions.NaturalOrder))
            {
                if (v.Key.Type.Equals(_type))
                {
                    var lease = fromKey(v.Key);

                    if (lease != null)
                    {
                        // Node plus item id identifies an item's lease across renewals, because
                        // each renewal changes the key name.
                        var uniqueKey = lease.NodeId + "|" + lease.Key;
                        // Expired markers are deleted. Among the live markers for the same node
                        // and item, only the one with the latest expiry is kept, and the others
                        // are deleted.
                        if (lease.AbortRequested)
                        {
                            // this lease from a previous node didn't shut down properly
                            // we need to clean it up, we'll do it when we check the non-abort keys next
                            if (lease.ExpirationUtc < now) { deleteList.Add(v.Key); }
                            else if (abortList.TryGetValue(uniqueKey, out var last))
                            {
                                var existing = fromKey(last);
                                if (existing.ExpirationUtc < lease.ExpirationUtc)
                                {
                                    abortList[uniqueKey] = v.Key;
                                    deleteList.Add(last);
                                }
                                else
                                {
                                    deleteList.Add(v.Key);
                                }
                            }
                            else 
                            {
                                abortList.Add(uniqueKey, v.Key);
                            }
                        }
                        else
                        {
                            // Lease values that are not markers are returned whether or not they
                            // have expired.
                            results.Add(lease);
                        }
                    }
                }
            }

            // if someone has already requested a cancel we need to ensure cancels are seen by everyone
            // since we sort by date order, we know the original cancel request is the first one created
            // so we just need to go forwards
            for (var i = 0; i < results.Count; i++)
            {
                var uniqueKey = results[i].NodeId + "|" + results[i].Key;
                // Any live marker for the same node and item flags the lease, including a marker
                // written beside an earlier key of that lease.
                if (abortList.ContainsKey(uniqueKey))
                {
                    results[i] = results[i].Clone(newAbortRequested: true);
                }
            }

            // we need to use the delete list for *all* files to be deleted *anyway*
            // so we can cleanup abort requests, no need to set the _abort flag.
            if (deleteList.Any())
            {
                // The errors that Delete returns are not checked here.
                _storage.Delete(deleteList.ToArray(), StorageDeleteOptions.Quiet);
            }

            return Task.FromResult(results.ToArray());
        }

        public override Task<BalancerLease<string>> GetLeaseAsync(BalancerLease<string> lease, CancellationToken cancellation)
        {
            BalancerLease<string> result = null;

            try
            {
                // Reads the stored XML by key. A missing value throws FileNotFoundException, which
                // leaves the result null.
                using (var stream = _storage.OpenRead(getKey(lease.LeaseId)))
                {
                    // Status comes from the document here, unlike leases parsed from key names.
                    result = LeaseLockDocument.FromStream(stream, cancellation).ToLease();
                }
            }
            catch (FileNotFoundException)
            {
                // buggy on metadata storage
            }

            return Task.FromResult(result);
        }

        public override Task<BalancerLease<string>> CreateLeaseAsync(string nodeId, T item, XElement status, TimeSpan leasePeriod, CancellationToken cancellation)
        {
            // LockId is the first 16 hex digits of a new GUID, so it never contains '_' and cannot
            // break the key split.
            var lease = new LeaseLockDocument
            {
                Id = (item == null) ? null : _idFunc(item),
                LockedBy = nodeId,
                LockExpirationUtc = NowUtc.Add(leasePeriod),
                LockTimeUtc = NowUtc,
                AbortRequested = false,
                LockId = Guid.NewGuid().ToString("n").Substring(0, 16),
                Status = status,
                Value = item?.ToString()
            };

            using (var content = lease.ToStream())
            {
                var key = createKey(lease);

                _storage.Create(key, content, true);
                // LeaseId is replaced with the key name so that later calls can find the value
                // through getKey.
                return Task.FromResult(lease.ToLease().Clone(key.Name));
            }
        }

        public override Task<int> DeleteLeasesAsync(ICollection<BalancerLease<string>> leases, CancellationToken cancellation)
        {
            return Task.FromResult(deleteLeases(leases));
        }

        private int deleteLeases(ICollection<BalancerLease<string>> leases)
        {
            var keys = new List<StorageKey>();
            foreach (var lease in leases)
            {
                var key = getKey(lease.LeaseId);
                keys.Add(key);
                // For a normal lease, its sibling "_abort" marker is deleted as well. A marker
                // lease's id already ends in "_abort".
                if (!key.Name.EndsWith("_abort", StringComparison.OrdinalIgnoreCase))
                {
                    keys.Add(new StorageKey($"{key.Name}_abort", key.Type));
                }
            }

            var errors = _storage.Delete(keys.ToArray(), StorageDeleteOptions.None);

            // A null result counts every key as deleted; otherwise the count is the number of null
            // entries, with markers counted as keys too.
            if (errors == null) { return keys.Count; }

            return errors.Count(x => x == null);
        }

        public override Task RequestLeaseAbortAsync(BalancerLease<string> lease, CancellationToken cancellation)
        {
            try
            {
                var key = getKey(lease.LeaseId);
                // A lease that is already flagged gets no new marker.
                if (!lease.AbortRequested)
                {
                    // An empty value at the key name plus "_abort" is the abort request, and
                    // ListLeasesAsync picks it up.
                    _storage.Create(new StorageKey(key.Name + "_abort", key.Type), Stream.Null, true);
                }
            }
            catch (FileNotFoundException)
            {
                // we don't currently in fact need to make a copy
            }

            return Task.CompletedTask;
        }

        public override Task<BalancerLease<string>> ExtendExpirationAsync(BalancerLease<string> lease, DateTime expirationUtc, XElement status, CancellationToken cancellation)
        {
            // Set only after the renewed key is written, so the old key is deleted only once its
            // replacement exists.
            var found = false;
            BalancerLease<string> result;
            try
            {
                var old = getKey(lease.LeaseId);
                using (var stream = _storage.OpenRead(old))
                {
                    var doc = LeaseLockDocument.FromStream(stream, cancellation);

                    // If the expiry is unchanged, nothing is written and the given lease is
                    // returned as is.
                    if (doc.LockExpirationUtc == expirationUtc)
                    {
                        result = lease;
                    }
                    else
                    {
                        doc.LockExpirationUtc = expirationUtc;
                        // A null status keeps the stored status.
                        if (status != null) { doc.Status = status; }
                        using (var content = doc.ToStream())
                        {
                            // A new expiry changes the key name, so renewal writes a new value
                            // instead of updating the old one.
                            var key = createKey(doc);

                            _storage.Create(key, content, true);
                            found = true;
                            result = doc.ToLease().Clone(key.Name);
                            // The abort request follows the lease to its new key.
                            if (hasAbortMarker(old, lease))
                            {
                                _storage.Create(new StorageKey(key.Name + "_abort", key.Type), Stream.Null, true);
                                result = result.Clone(newAbortRequested: true);
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // A missing old value gives null, and nothing is deleted.
                result = null;
            }
            finally
            {
                if (found)
                {
                    // Deleting the old lease also removes its abort marker; a pending abort
                    // request was already copied to the renewed key above.
                    deleteLeases(new[] { lease });
                }
            }

            return Task.FromResult(result);
        }

        private bool hasAbortMarker(StorageKey key, BalancerLease<string> lease)
        {
            // A lease that is already flagged skips the storage read.
            if (lease.AbortRequested) { return true; }
            try
            {
                // Opening the marker key tests whether it exists. A missing marker throws
                // FileNotFoundException, which is read as false, and a null stream also counts as
                // false.
                using (var stream = _storage.OpenRead(new StorageKey(key.Name + "_abort", key.Type))) { return stream != null; }
            }
            catch (FileNotFoundException) { return false; }
        }

        public override string ToString() { return $"StorageEnvironment({_storage})"; }
    }
}
