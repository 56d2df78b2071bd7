/*
 * Shares items evenly across known nodes. A node's share is the item count divided by the node
 * count, rounded up and capped at MaxJobs. PickUnassignedAsync returns the unassigned keys this
 * node should take to fill its own share. PickToCancelAsync returns other nodes' oldest live
 * leases above the share so those leases can be released. Both methods read one shared pass
 * context, do no I/O and return completed tasks.
 */
namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Simples strategy that will try and allocate each node roughly the same number of items.
    /// </summary>
    public class FairBalancerStrategy<K, V> : IBalancerStrategy<K, V>
        where K : class
        where V : class
    {
        readonly BalancerPassContext<K, V> _context;

        public int MaxJobs = Int32.MaxValue;

        public FairBalancerStrategy(BalancerPassContext<K, V> context)
        {
            _context = context;
        }

        public virtual Task<List<K>> PickUnassignedAsync(CancellationToken cancellationToken)
        {
            // Ceiling division: 10 items over 3 nodes gives (10 + 2) / 3 = 4. Nodes always
            // contains this node, so the divisor is at least 1.
            var allocation = (_context.Items.Count + _context.Nodes.Count - 1) / _context.Nodes.Count;
            if (allocation > MaxJobs)
            {
                allocation = MaxJobs;
            }

            var sid = _context.Node.NodeId;
            // Only keyed leases count here, because keyless leases only mark that a node is
            // present.
            var myLeases = _context.Leases.Count(x => x.NodeId == sid && x.Key != null);

            // If this node already holds its share or more, Take gets zero or a negative count and
            // returns nothing.
            return Task.FromResult(_context.Node.Shuffle(_context.Unassigned).Take(allocation - myLeases).Select(x => x.Key).ToList());
        }

        public virtual Task<List<BalancerLease<K>>> PickToCancelAsync(CancellationToken cancellationToken)
        {
            // figure out who has more leases than the allocation, and then pick their oldest leases above it
            // if it's our node, we ignore that node
            var allocation = (_context.Items.Count + _context.Nodes.Count - 1) / _context.Nodes.Count;
            if (allocation > MaxJobs)
            {
                allocation = MaxJobs;
            }

            var now = _context.Node.System.NowUtc;
            // Skips this node's leases, keyless node markers and leases that have already expired.
            var groups = _context.Leases
                .Where(x => ! x.NodeId.EqualsOrdinalNoCase(_context.Node.NodeId) && x.Key != null && x.ExpirationUtc > now)
                .GroupBy(x => x.NodeId, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(x => x.Count()).ToArray();

            var cancelList = new List<BalancerLease<K>>();
            foreach (var group in groups)
            {
                if (group.Count() > allocation)
                {
                    // Oldest first: a node with 6 live leases and a share of 4 gives up its two
                    // oldest. Leases already marked for abort are then dropped, so the list can be
                    // shorter than the excess.
                    cancelList.AddRange(@group.OrderBy(x => x.CreatedUtc).Take(group.Count() - allocation).Where(n => ! n.AbortRequested));
                }
            }

            return Task.FromResult(cancelList);
        }
    }
}
