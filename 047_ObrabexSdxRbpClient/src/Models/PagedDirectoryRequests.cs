using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    /// <summary>
    /// Marked serializable so the request can also go through binary or XML serializers, not only
    /// JSON.
    /// </summary>
    [Serializable]
    public class CompleteDirectoryRequest : IRbpSoftware
    {
        /// <summary>
        /// Every property here is always written, because this class has no ShouldSerialize
        /// methods.
        /// </summary>
        public DateTime Date { get; set; }
        public string TenantId { get; set; }

        /// <summary>
        /// SDX, or whatever type of tenant they are
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The declared number of snapshots
        /// </summary>
        public int SnapshotTotal { get; set; }

        /// <summary>
        /// The generated CAS Ids of the directory
        /// </summary>
        public ICollection<string> PageIds { get; set; }

        /// <summary>
        /// A collection of directory cookies
        /// </summary>
        public ICollection<string> Cookies { get; set; }

        /// <summary>
        /// Echoed back in CompleteDirectoryResponse.ImageKey.
        /// </summary>
        public string ImageKey { get; set; }
        /// <summary>
        /// Stays null unless the caller sets it; no default instance is created.
        /// </summary>
        public RbpSoftware Software { get; set; }
    }

    [Serializable]
    public class CompleteDirectoryResponse
    {
        /// <summary>
        /// Page count for the directory after all pages and indexes have been merged
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// Carries the same key as the request's ImageKey field.
        /// </summary>
        public string ImageKey { get; set; }
    }
}
