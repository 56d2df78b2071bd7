namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class BalancerPassContext<K, V>
        where K : class
        where V : class
    {
        /// <summary>
        /// The node set is built from null-key leases, which act as node presence markers. The
        /// current node is always added, so the set is never empty.
        /// </summary>
        public BalancerPassContext(BalancerNode<K, V> node, BalancerLease<K>[] leases, IReadOnlyDictionary<K, V> items, IReadOnlyDictionary<K, V> unassigned)
        {
            Node = node;
            // Node ids are compared case-insensitively here, matching the grouping used by the
            // fair strategy.
            Nodes = new HashSet<string>(leases.Where(x => x.Key == null).Select(x => x.NodeId), StringComparer.OrdinalIgnoreCase) { node.NodeId };
            Leases = leases;
            Items = items;
            Unassigned = unassigned;
        }

        /// <summary>Holder for the node we are currently balancing tasks within</summary>
        public BalancerNode<K, V> Node { get; }

        /// <summary>Current collection of leases</summary>
        public IReadOnlyList<BalancerLease<K>> Leases { get; }

        /// <summary>Current set of known nodes</summary>
        public IReadOnlyCollection<String> Nodes { get; }

        /// <summary>The current set of all items in the dictionary</summary>
        public IReadOnlyDictionary<K, V> Items { get; }

        /// <summary>the set of unassigned items in the dictionary</summary>
        public IReadOnlyDictionary<K, V> Unassigned { get; }
    }
}
