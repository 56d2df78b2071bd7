using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys
{
    /// <summary>
    /// Outcome of checking one expected key: the key found (if any) or the fault that stopped the check.
    /// </summary>
    public sealed class ResiliencyKeyResult
    {
        internal ResiliencyKeyResult(ResiliencyKey expectedKey, Maybe<ResiliencyKey> actualKey, Maybe<Fault> fault,
            bool valueIsPresent, bool valueHasExpectedNameTypeAndData)
        {
            ExpectedKey = expectedKey;
            ActualKey = actualKey;
            Fault = fault;
            ValueIsPresent = valueIsPresent;
            ValueHasExpectedNameTypeAndData = valueHasExpectedNameTypeAndData;
        }

        public ResiliencyKey ExpectedKey { get; }

        public Maybe<ResiliencyKey> ActualKey { get; }

        public Maybe<Fault> Fault { get; }

        public bool ValueIsPresent { get; }

        public bool ValueHasExpectedNameTypeAndData { get; }
    }
}
