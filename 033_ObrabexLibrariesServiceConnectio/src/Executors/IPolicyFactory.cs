/*
 * Declares factories for Polly async policies. Every method takes a tolerated exception count and
 * a break duration; the ingestion and acquire-state policies also take a retry interval.
 */
using System;
using Polly;

namespace Obrabex.Libraries.ServiceConnections.Executors
{
    internal interface IPolicyFactory
    {
        IAsyncPolicy IngestionPolicy(int noOfAllowableExceptions, TimeSpan durationOfBreak, TimeSpan retryInterval);
        IAsyncPolicy AcquireStatePolicy(int noOfAllowableExceptions, TimeSpan durationOfBreak, TimeSpan retryInterval);
        IAsyncPolicy OpinionPolicy(int noOfAllowableExceptions, TimeSpan durationOfBreak);

        IAsyncPolicy BaseCircuitBreakerPolicy(int noOfAllowableExceptions, TimeSpan durationOfBreak);
    }
}
