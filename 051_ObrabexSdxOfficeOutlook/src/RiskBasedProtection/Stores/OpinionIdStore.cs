/*
 * Keeps opinion ids in memory per email identifier, with at most one container for each
 * identifier. Add only creates a container for a new identifier. Update merges ids into an
 * existing container and throws if there is none, and Delete removes it. Every operation and each
 * existence check locks the list, and each change is traced.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores.Data;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores
{
    /// <summary>Stores OpinionIds for delivered messages.</summary>
    internal sealed class OpinionIdStore : IOpinionIdStore
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;
        private readonly List<OpinionContainer> _containers = new List<OpinionContainer>();

        public OpinionIdStore(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        /// <inheritdoc />
        public void Add(string emailIdentifier, IEnumerable<string> opinionIds)
        {
            lock (_containers)
            {
                // A repeated Add for the same identifier is ignored, so the first ids stay until
                // Update or Delete.
                if (ContainerExists(emailIdentifier)) return;
                _containers.Add(new OpinionContainer(emailIdentifier, opinionIds));
                _traceSource.Trace(AddinEventIds.InitializedOpinionContainer, emailIdentifier, _containers.Count);
            }
        }

        /// <summary>
        /// Both lookups run only inside Update's lock, after it has checked that the container
        /// exists.
        /// </summary>
        private OpinionContainer GetContainerFor(string emailIdentifier)
        {
            return _containers.First((x) => (x.EmailIdentifier == emailIdentifier));
        }

        private int GetIndexFor(string emailIdentifier)
        {
            return _containers.FindIndex((x) => (x.EmailIdentifier == emailIdentifier));
        }

        /// <inheritdoc />
        public OpinionContainer Update(string emailIdentifier, IEnumerable<string> opinionIds)
        {
            lock (_containers)
            {
                if (!ContainerExists(emailIdentifier))
                {
                    throw new System.Exception("OpinionContainer should not be null");
                }
                int index = GetIndexFor(emailIdentifier);
                // Union keeps order and drops duplicates, and null new ids count as empty:
                // existing [a, b] with [b, c] gives [a, b, c].
                List<string> newList = GetContainerFor(emailIdentifier).OpinionIds.Union(opinionIds ?? Enumerable.Empty<string>()).ToList();
                // A new container replaces the old one at the same index instead of changing it.
                _containers[index] = new OpinionContainer(emailIdentifier, newList);
                _traceSource.Trace(AddinEventIds.UpdatedOpinionContainer, emailIdentifier, newList.Count(), opinionIds?.Count());
                return _containers[index];
            }
        }

        /// <inheritdoc />
        public void Delete(string emailIdentifier)
        {
            lock (_containers)
            {
                // Removing an unknown identifier changes nothing but still traces the count.
                _containers.RemoveAll(x => x.EmailIdentifier == emailIdentifier);
                _traceSource.Trace(AddinEventIds.RemovedOpinionContainer, emailIdentifier, _containers.Count);
            }
        }

        /// <inheritdoc />
        public bool ContainerExists(string emailIdentifier)
        {
            lock (_containers)
            {
                return _containers.Exists(x => x.EmailIdentifier == emailIdentifier);
            }
        }
    }
}
