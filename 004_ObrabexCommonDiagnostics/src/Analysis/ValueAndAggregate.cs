namespace Obrabex.Common.Diagnostics.Analysis
{
    /// <summary>
    /// A record paired with the aggregation to apply when it is combined into another.
    /// </summary>
    public class ValueAndAggregate<T>
    {
        public T Value;

        public SetAggregation Aggregation;
    }
}
