/*
 * Report section holding every resiliency key check result as an array snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class ResiliencyKeyInformationData
    {
        internal ResiliencyKeyInformationData(IEnumerable<ResiliencyKeyResultData> items)
        {
            // Null throws ArgumentNullException; otherwise the input is enumerated once into a new
            // array.
            if (items?.ToArray() is ResiliencyKeyResultData[] resultsData)
            {
                Items = resultsData;
            }
            else
            {
                throw new ArgumentNullException(nameof(items));
            }
        }

        public IEnumerable<ResiliencyKeyResultData> Items { get; }
    }
}
