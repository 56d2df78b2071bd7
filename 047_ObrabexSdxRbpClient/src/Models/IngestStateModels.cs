using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    /// <summary>
    /// State for ingesting RBP analytics data events and messages
    /// </summary>
    public class IngestState
    {
        /// <summary>
        /// Creates the dictionary on first use and overwrites any existing value for the key. A
        /// null key throws from the dictionary.
        /// </summary>
        public void SetMetadata(string key, string value)
        {
            if (Metadata == null)
            {
                Metadata = new Dictionary<string, string>();
            }
            Metadata[key] = value;
        }

        /// <summary>
        /// Returns null both when the key is missing and when there is no dictionary at all.
        /// </summary>
        public string GetMetadata(string key)
        {
            if (Metadata == null || !Metadata.TryGetValue(key, out var value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// The cursor for continuously recent event ingestion
        /// </summary>
        public DateTime? CurrentCursorUtc { get; set; }
        
        /// <summary>
        /// The backwards-moving cursor for ingesting historical events
        /// </summary>
        public DateTime? HistoricalCursorUtc { get; set; }

        /// <summary>
        /// Statistics for the current task
        /// </summary>
        public IngestStateStats CurrentStats { get; set; }

        /// <summary>
        /// Statistics for the historical task
        /// </summary>
        public IngestStateStats HistoricalStats { get; set; }
        
        /// <summary>
        /// Which instance last updated this state
        /// </summary>
        public string LastUpdatedBy { get; set; }
        
        /// <summary>
        /// Returns either the UTC expiration of the lease or the timestamp of the last update
        /// </summary>
        public DateTime? LastUpdatedUtc { get; set; }

        /// <summary>
        /// Generic metadata
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; }

        /// <summary>
        /// Each nullable part of the state is left out when null, so a partial update sends only
        /// the fields that were set.
        /// </summary>
        public bool ShouldSerializeCurrentCursorUtc()
        {
            return CurrentCursorUtc != null;
        }

        public bool ShouldSerializeHistoricalCursorUtc()
        {
            return HistoricalCursorUtc != null;
        }

        public bool ShouldSerializeHistoricalStats()
        {
            return HistoricalStats != null;
        }

        public bool ShouldSerializeCurrentStats()
        {
            return CurrentStats != null;
        }

        public bool ShouldSerializeLastUpdatedBy()
        {
            return LastUpdatedBy != null;
        }

        public bool ShouldSerializeLastUpdatedUtc()
        {
            return LastUpdatedUtc != null;
        }

        public bool ShouldSerializeMetadata()
        {
            // An empty dictionary is not written. This is stricter than the null-only checks
            // above, so empty and missing metadata read back the same way.
            return Metadata?.Count > 0;
        }

        /// <summary>
        /// Removes every double space from the formatted text. A null cursor formats as an empty
        /// string, and null stats do the same.
        /// </summary>
        public override string ToString()
        {
            return $"Current: {CurrentCursorUtc:yyyy-MM-ddTHH:mm:ssK} ({CurrentStats}); Historical: {HistoricalCursorUtc:yyyy-MM-ddTHH:mm:ssK} ({HistoricalStats})".Replace("  ", "");
        }
    }

    /// <summary>
    /// The lease length is written only when set. Leaving it out lets the other side apply its own
    /// default.
    /// </summary>
    public class AcquireIngestStateRequest : IRbpSoftware
    {
        /// <summary>
        /// Initial lease time in seconds (default 5 minutes)
        /// </summary>
        public int? LeaseSeconds { get; set; }
        /// <summary>
        /// Software is always written, even when null.
        /// </summary>
        public RbpSoftware Software { get; set; }

        public bool ShouldSerializeLeaseSeconds()
        {
            return LeaseSeconds != null;
        }
    }
    
    /// <summary>
    /// Needs the LeaseToken from an acquire response. State may be null so that a request can only
    /// renew the lease.
    /// </summary>
    public class UpdateIngestStateRequest : IRbpSoftware
    {
        /// <summary>
        /// Provided by an acquire response
        /// </summary>
        public string LeaseToken { get; set; }

        /// <summary>
        /// New state
        /// </summary>
        public IngestState State { get; set; }

        /// <summary>
        /// Lease time in seconds to request on renewal (default 5 minutes)
        /// </summary>
        public int? LeaseSeconds { get; set; }
        public RbpSoftware Software { get; set; }

        public bool ShouldSerializeState()
        {
            return State != null;
        }

        public bool ShouldSerializeLeaseSeconds()
        {
            return LeaseSeconds != null;
        }
    }
    
    /// <summary>
    /// A read-only view of one job's state and lease expiry. It carries no lease token.
    /// </summary>
    public class GetIngestStateResponse : IIngestStateResponse
    {
        public IngestState State { get; set; }
        public IngestJobDefinition Job { get; set; }
        public DateTime? ExpirationUtc { get; set; }

        public bool ShouldSerializeJob()
        {
            return Job != null;
        }

        public bool ShouldSerializeState()
        {
            return State != null;
        }

        public bool ShouldSerializeExpirationUtc()
        {
            return ExpirationUtc != null;
        }
    }

    // Allows member access of instance ids
    public class GetIngestStatesResponse : Dictionary<string, GetIngestStateResponse>
    {
    }

    /// <summary>
    /// ExpirationUtc is non-nullable, so it is always written. Job is often null, because it comes
    /// back only once or after its configuration changes.
    /// </summary>
    public class AcquireIngestStateResponse : IIngestStateResponse
    {
        /// <summary>
        /// Used to renew the lease
        /// </summary>
        public string LeaseToken { get; set; }
        public DateTime ExpirationUtc { get; set; }
        public IngestState State { get; set; }

        /// <summary>
        /// The job is returned once or when its configuration changes
        /// </summary>
        public IngestJobDefinition Job { get; set; }

        public bool ShouldSerializeLeaseToken()
        {
            return LeaseToken != null;
        }

        public bool ShouldSerializeJob()
        {
            return Job != null;
        }

        public bool ShouldSerializeState()
        {
            return State != null;
        }
    }
    
    /// <summary>
    /// LeaseToken is written only when it has a value. A null token means no new lease was granted.
    /// </summary>
    public class UpdateIngestStateResponse
    {
        /// <summary>
        /// Will be set if an acquire or requested lease duration extension was successful
        /// </summary>
        public string LeaseToken { get; set; }
        public DateTime ExpirationUtc { get; set; }

        public bool ShouldSerializeLeaseToken()
        {
            return LeaseToken != null;
        }
    }
}
