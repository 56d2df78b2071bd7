/*
 * Outcome of checking one resiliency key: the expected key, the key actually found if any, a fault
 * if the check failed, and a status label.
 */
using System;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class ResiliencyKeyResultData
    {
        internal ResiliencyKeyResultData(
            ResiliencyKeyData expectedKey,
            Maybe<ResiliencyKeyData> actualKey,
            Maybe<Fault> fault,
            string status)
        {
            // Status is validated first, so an empty status throws before a null key is reported.
            if (string.IsNullOrEmpty(status))
            {
                throw new ArgumentException($"'{nameof(status)}' cannot be null or empty.", nameof(status));
            }

            ExpectedKey = expectedKey ?? throw new ArgumentNullException(nameof(expectedKey));
            // Absence is expressed by an empty Maybe; the Maybe objects themselves must be
            // non-null.
            ActualKey = actualKey ?? throw new ArgumentNullException(nameof(actualKey));
            Fault = fault ?? throw new ArgumentNullException(nameof(fault));
            Status = status;
        }

        public ResiliencyKeyData ExpectedKey { get; }

        public Maybe<ResiliencyKeyData> ActualKey { get; }

        public Maybe<Fault> Fault { get; }

        public string Status { get; }
    }
}
