namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Holds the information for a lease as far as the balancer is concerned.
    /// </summary>
    public sealed class BalancerLease<K>
        where K : class
    {
        /// <param name="leaseId">The unique ID of the lease, typically a lock ID or some identifying string you can clone</param>
        /// <param name="nodeId">The node that owns the lease, this can be any string but you can use <see cref="BalancerNode{K,V}.NodeId"/> for any node instance</param>
        /// <param name="key">The key being leased, this is the item in the dictionary being monitored by the balancer</param>
        /// <param name="createdUtc">The time the lease was instantiated</param>
        /// <param name="expiresUtc">The time the lease expired, or needs to be renewed</param>
        /// <param name="status">An optional block of XML data, this can be anything and is the way users pass status information</param>
        public BalancerLease(string leaseId, string nodeId, K key, DateTime createdUtc, DateTime expiresUtc, XElement status, bool abortRequested = false)
        {
            NodeId = nodeId;
            Key = key;
            CreatedUtc = createdUtc;
            ExpirationUtc = expiresUtc;
            AbortRequested = abortRequested;
            LeaseId = leaseId;
            // Status is deep-copied so that later edits to the caller's element do not reach the
            // lease.
            Status = (status == null) ? null : new XElement(status);
        }

        /// <summary>
        /// The unique ID of the lease.
        /// </summary>
        public readonly string LeaseId;

        /// <summary>
        /// We are required to tell the balancer what nodes are participating in this system,
        /// this is usually the computer name but it can be any string.
        /// </summary>
        public readonly string NodeId;

        /// <summary>
        /// The leasing system gives us this information.
        /// </summary>
        public readonly DateTime CreatedUtc;

        /// <summary>
        /// We are required to tell the system when our lease has to renewed, expired leases may be reassigned to other nodes.
        /// </summary>
        public readonly DateTime ExpirationUtc;

        /// <summary>
        /// The key that has been assigned to this lease by us.
        /// </summary>
        public readonly K Key;

        /// <summary>
        /// Indicates whether someone would like us to abort this lease.
        /// </summary>
        public readonly bool AbortRequested;

        /// <summary>
        /// A copy of the optional status XML passed in for this lease.
        /// </summary>
        public readonly XElement Status;

        /// <summary>
        /// Helper function for clone
        /// </summary>
        public BalancerLease<K> Clone(string newId = null, DateTime? newExpiry = null, XElement newStatus = null, bool? newAbortRequested = null)
        {
            // Node, key and creation time always carry over. Only the id, expiry, status and abort
            // flag can change.
            return new BalancerLease<K>(
                newId ?? LeaseId,
                NodeId,
                Key,
                CreatedUtc,
                newExpiry ?? ExpirationUtc,
                newStatus ?? Status,
                newAbortRequested ?? AbortRequested);
        }

        public override string ToString()
        {
            return $"{LeaseId} : {Key}";
        }
    }
}
