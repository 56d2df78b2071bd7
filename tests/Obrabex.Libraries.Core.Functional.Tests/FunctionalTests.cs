/*
 * Exercises Maybe<T>, Result<T> and OneOf<T, Fault> with the fault types: each test builds values,
 * chains them through Bind, Map, Match, Coalesce or Reduce, and asserts what comes out. Parse
 * supplies a Result<int> that succeeds for numeric text and fails with a ValidationFault
 * otherwise. Several tests pass Parse's failure into a WrapFault so they can check that the first
 * fault survives as the inner fault. The tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Faults;
using Obrabex.Libraries.Core.Extensions.Functional;
using Obrabex.Libraries.Core.Functional;
using Xunit;

namespace Obrabex.Libraries.Core.Functional.Tests
{
    public class FunctionalTests
    {
        /// <summary>
        /// Fault with a fixed code and the problem "wrapped" that keeps another fault as its inner
        /// fault, so a recovery step's output can be checked by code, problem and inner chain.
        /// </summary>
        private sealed class WrapFault : Fault
        {
            public WrapFault(FaultSource source, Fault inner) : base(0xE0300001u, "wrapped", source, inner) { }
        }

        /// <summary>
        /// Relies on implicit conversions from int and from Fault to Result&lt;int&gt;: "21" gives
        /// a success holding 21, and "x" gives a failure whose problem is "not a number".
        /// </summary>
        private static Result<int> Parse(string s) =>
            int.TryParse(s, out var i) ? i : new ValidationFault(FaultSource.Create(), "not a number");

        [Fact]
        public void SomeAndNoneFlowThroughBindMapAndMatch()
        {
            var keys = new[] { "A=1", "B=0" };
            // Trace: "A" finds "A=1", Substring(2) is "1", so the lookup yields Some(true) and
            // then "on"; "B" gives "off"; "C" finds nothing, Bind skips its lambda and Map's none
            // branch gives "absent". Substring(2) assumes a one-letter name before '='.
            Func<string, string> feature = name => keys.FirstOrNone(k => k.StartsWith(name + "="))
                .Bind(k => (k.Substring(2) == "1").ToMaybe())
                .Map(on => on ? "on" : "off", () => "absent");

            Assert.Equal(new[] { "on", "off", "absent" }, new[] { feature("A"), feature("B"), feature("C") });

            var seen = new List<string>();
            // Match runs exactly one branch: the none branch for None and the value branch for
            // Some.
            Maybe<string>.None().Match(v => seen.Add(v), () => seen.Add("none"));
            ((Maybe<string>)"x").Match(v => seen.Add(v), () => seen.Add("none"));
            // MatchSome on None runs nothing, so "never" must not reach seen.
            Maybe<string>.None().MatchSome(v => seen.Add("never"));
            Assert.Equal(new[] { "none", "x" }, seen);
        }

        [Fact]
        public void SuccessAndFailureFlowThroughBindBiBindAndMatch()
        {
            Result<int> doubled = Parse("21").Bind(i => (i * 2).ToResult());
            // Bind on a failure skips the lambda and carries the ValidationFault forward
            // unchanged.
            Result<int> failed = Parse("x").Bind(i => (i * 2).ToResult());
            // BiBind on a failure runs only the fault branch, so recovered holds a WrapFault whose
            // inner fault is the original ValidationFault.
            Result<string> recovered = failed.BiBind(i => i.ToString().ToResult(), f => new Result<string>(new WrapFault(FaultSource.Create(), f)));

            Assert.True(doubled.IsSuccess);
            Assert.Equal(42, doubled.Value);
            Assert.True(failed.IsFailure);
            Assert.Equal("not a number", failed.Fault.Problem);
            Assert.Equal("not a number", recovered.Fault.InnerFault.Value.Problem);

            string text = null;
            failed.Match(i => text = "value", f => text = f.Problem);
            Assert.Equal("not a number", text);
            // Reading Value on a failure throws instead of returning a default.
            Assert.Throws<InvalidOperationException>(() => failed.Value);
        }

        [Fact]
        public void ResultConvertsToOneOfAndBack()
        {
            OneOf<int, Fault> success = Parse("7");
            // The implicit and explicit conversions both give a OneOf; success holds 7, failure
            // holds the fault from "?".
            var failure = (OneOf<int, Fault>)Parse("?");

            // The fault branch runs here, so back is a failure carrying the WrapFault's code and
            // problem.
            Result<string> back = failure.Map(i => i.ToString().ToResult(), f => new Result<string>(new WrapFault(FaultSource.Create(), f)));

            Assert.Equal("7", success.Map(i => i.ToString(), f => f.Problem));
            Assert.Equal("wrapped", back.Fault.Problem);
            Assert.Equal(0xE0300001u, back.Fault.Code);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(3)]
        public void ReduceJoinsCollectedFaults(int count)
        {
            var faults = new List<Fault>();
            // Collect on None adds nothing, so faults ends up with exactly count entries.
            Maybe<Fault>.None().Collect(faults);
            for (var i = 0; i < count; i++)
                ((Maybe<Fault>)new ValidationFault(FaultSource.Create(), "f" + i)).Collect(faults);

            // Reduce gives None for 0 faults, the same instance for 1, and an AggregateFault
            // listing them in order for more than one.
            var reduced = faults.Reduce();

            Assert.Equal(count > 0, reduced.HasValue);
            if (count == 1)
                Assert.Same(faults[0], reduced.Value);
            if (count > 1)
                Assert.Equal(faults, ((AggregateFault)reduced.Value).Faults);
        }

        [Fact]
        public void NullBecomesNoneButStaysASuccessValue()
        {
            // Converting null gives None for Maybe, but a success holding null for Result.
            Maybe<string> fromNull = (string)null;
            Result<string> nullResult = (string)null;

            Assert.False(fromNull.HasValue);
            Assert.False(Maybe<string>.Some(null).HasValue);
            Assert.True(nullResult.IsSuccess);
            Assert.Null(nullResult.Value);
            Assert.Throws<InvalidOperationException>(() => fromNull.Value);
        }

        [Fact]
        public void CoalesceTakesTheFirstValue()
        {
            var calls = 0;
            // Trace: the first Coalesce starts from None, so its factory runs (calls = 1) and
            // returns None; the second gives "b"; the third already has a value, so its factory is
            // skipped and calls stays 1.
            Maybe<string> first = Maybe<string>.None().Coalesce(() => { calls++; return Maybe<string>.None(); }).Coalesce(() => "b").Coalesce(() => { calls++; return "c"; });

            Assert.Equal("b", first.ValueOrDefault(() => "d"));
            Assert.Equal("d", Maybe<string>.None().ValueOrDefault(() => "d"));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void BoundaryFaultKeepsCallerSourceAndMessage()
        {
            // The argument-free FaultSource.Create() is expected to record this test's member name
            // and file; the exception's message becomes the problem, and InnerFault stays None.
            var fault = new BoundaryFault(FaultSource.Create(), new InvalidOperationException("boom"));

            Assert.Equal("boom", fault.Problem);
            Assert.Equal(nameof(BoundaryFaultKeepsCallerSourceAndMessage), fault.Source.MemberName);
            Assert.EndsWith("FunctionalTests.cs", fault.Source.SourceFilePath);
            Assert.False(fault.InnerFault.HasValue);
        }
    }
}
