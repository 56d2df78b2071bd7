/*
 * Contract for a time-stamped record type T that can copy itself and take values from other T
 * records.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Common.Diagnostics.Analysis
{
    public interface IDataRecord<T> where T : class, IDataRecord<T>
    {
        DateTime Time { get; }

        T Clone();

        void CombineWith(IList<ValueAndAggregate<T>> values);

        void Set(IList<T> values, SetAggregation agg);
    }
}
