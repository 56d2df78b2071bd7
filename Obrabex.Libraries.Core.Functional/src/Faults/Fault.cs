using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Core
{
    /// <summary>
    /// A failure as a value: a numeric code, the problem text, where it was raised and an optional
    /// inner fault.
    /// </summary>
    public abstract class Fault
    {
        protected Fault(uint code, string problem, FaultSource source)
            : this(code, problem, source, Maybe<Fault>.None())
        {
        }

        protected Fault(uint code, string problem, FaultSource source, Maybe<Fault> innerFault)
        {
            Code = code;
            Problem = problem;
            Source = source;
            InnerFault = innerFault ?? Maybe<Fault>.None();
        }

        public uint Code { get; }

        public string Problem { get; }

        public FaultSource Source { get; }

        public Maybe<Fault> InnerFault { get; }
    }
}
