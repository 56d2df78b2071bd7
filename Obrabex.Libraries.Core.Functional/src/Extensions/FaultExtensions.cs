using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Core.Extensions.Faults
{
    public static class FaultExtensions
    {
        /// <summary>Adds the fault, if there is one, to the collection.</summary>
        public static void Collect(this Maybe<Fault> maybeFault, ICollection<Fault> faults) =>
            maybeFault.MatchSome(faults.Add);

        /// <summary>None when empty, the fault itself when single, else one AggregateFault holding them all.</summary>
        public static Maybe<Fault> Reduce(this IEnumerable<Fault> faults)
        {
            var list = faults.ToList();
            switch (list.Count)
            {
                case 0:
                    return Maybe<Fault>.None();
                case 1:
                    return list[0];
                default:
                    return new AggregateFault(FaultSource.Create(), list);
            }
        }
    }
}
