/*
 * Turns a resiliency key result into a registry key status, or into none when the check itself
 * failed.
 */
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Registry;
using Obrabex.Libraries.HealthCentre.ResiliencyKeys;

namespace Obrabex.Libraries.HealthCentre.Extensions.ResiliencyKeys
{
    public static class ResiliencyKeyResultExtensions
    {
        public static Maybe<RegKeyStatus> GetRegKeyStatus(this ResiliencyKeyResult resiliencyKeyResult)
        {
            // The first branch runs when a fault is present and yields no status; the second runs
            // when there is none.
            return resiliencyKeyResult
                .Fault
                .Map<Maybe<RegKeyStatus>>(
                    _ => Maybe<RegKeyStatus>.None(),
                    () =>
                    {
                        // A value with the expected name, type and data is ConfiguredAsExpected;
                        // otherwise an absent value is Missing, and a present but different one,
                        // such as a wrong data value, is Misconfigured.
                        if (resiliencyKeyResult.ValueHasExpectedNameTypeAndData is false)
                        {
                            if (resiliencyKeyResult.ValueIsPresent is false)
                            {
                                return RegKeyStatus.Missing;
                            }
                            else
                            {
                                return RegKeyStatus.Misconfigured;
                            }
                        }
                        else
                        {
                            return RegKeyStatus.ConfiguredAsExpected;
                        }
                    });
        }
    }
}
