using System.Diagnostics;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Libraries.MachineEnvironments.ErrorCodes
{
    /// <summary>
    /// Provides codes for trace messaging in the environments.
    /// </summary>
    public enum TraceCodes
    {
        /// <summary>
        /// An error occurred writing a cached item
        /// </summary>
        /// <param name="T">The item type</param>
        /// <param name="Error">The error message</param>
        [TraceEventFormat(TraceEventType.Warning, "Failed To Write CacheItem Type: {0} Error: {1}", 2)]
        FailedToWriteCacheItem = 30001,

        /// <summary>
        /// An error occurred reading a cached item
        /// </summary>
        /// <param name="T">The item type</param>
        /// <param name="Error">The error message</param>
        [TraceEventFormat(TraceEventType.Warning, "Failed To Read CacheItem Type: {0} Error: {1}", 2)]
        FailedToReadCacheItem = 30002,

        /// <summary>
        /// An error occurred deleting a cached item
        /// </summary>
        /// <param name="T">The item type</param>
        /// <param name="Error">The error message</param>
        [TraceEventFormat(TraceEventType.Warning, "Failed To Delete CacheItem Type: {0} Error: {1}", 2)]
        FailedToDeleteCacheItem = 30003,

        /// <summary>
        /// Using the factory we are retrieving its value 
        /// </summary>
        /// <param name="FactoryPath">The path requested</param>
        [TraceEventFormat(TraceEventType.Information, "Retrieved path from factory: {0} ", 1)]
        FactoryPathValue = 30004,
    }
}
