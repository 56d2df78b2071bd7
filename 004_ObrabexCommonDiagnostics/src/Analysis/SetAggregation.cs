/*
 * Choices for how Set reduces a list of records to one.
 */
namespace Obrabex.Common.Diagnostics.Analysis
{
    public enum SetAggregation
    {
        First,
        Last,
        Max,
        Min,
        Average
    }
}
