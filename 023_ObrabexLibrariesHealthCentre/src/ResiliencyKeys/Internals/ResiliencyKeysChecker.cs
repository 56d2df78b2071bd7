/*
 * Compares the registry with the resiliency values the provider expects for an Office version. For
 * each expected key it asks the provider for the actual value in the same registry view and turns
 * that lookup into a ResiliencyKeyResult. A key counts as present when a value came back, and as
 * expected when its name, kind and data also match. Lookup faults are stored in the results rather
 * than thrown.
 */
using System;
using System.Collections;
using System.Linq;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Registry;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys.Internals
{
    internal sealed class ResiliencyKeysChecker : IResiliencyKeysChecker
    {
        private readonly IResiliencyKeysProvider _resiliencyKeysProvider;

        public ResiliencyKeysChecker(IResiliencyKeysProvider resiliencyKeysProvider)
        {
            _resiliencyKeysProvider = resiliencyKeysProvider;
        }

        /// <summary>
        /// One result per expected key, in the provider's order. A failed lookup keeps its fault and
        /// counts as neither present nor as expected.
        /// </summary>
        public ResiliencyKeyResult[] CheckResiliencyKeys(RegView registryView, OfficeVersion officeVersion)
        {
            // The expected list is taken once and mapped in order, and ToArray runs every lookup
            // before the method returns.
            return _resiliencyKeysProvider
                .GetExpectedResiliencyKeys(officeVersion, registryView)
                .Select(expectedKey => _resiliencyKeysProvider
                    .GetActualResiliencyKey(registryView, expectedKey.Location, expectedKey.Name)
                    .Map(
                        actualKey => new ResiliencyKeyResult(expectedKey, actualKey, Maybe<Fault>.None(),
                            actualKey.HasValue,
                            actualKey.Map(x => HasExpectedNameTypeAndData(expectedKey, x), () => false)),
                        fault => new ResiliencyKeyResult(expectedKey, Maybe<ResiliencyKey>.None(), fault, false, false)))
                .ToArray();
        }

        /// <summary>
        /// The name is matched ignoring case and the kind with Equals. The data is compared
        /// structurally, so two byte arrays with the same contents are equal, while int 1 and
        /// string "1" are not.
        /// </summary>
        private static bool HasExpectedNameTypeAndData(ResiliencyKey expected, ResiliencyKey actual)
        {
            return string.Equals(expected.Name, actual.Name, StringComparison.OrdinalIgnoreCase)
                && expected.Kind.Equals(actual.Kind)
                && StructuralComparisons.StructuralEqualityComparer.Equals(expected.Data, actual.Data);
        }
    }
}
