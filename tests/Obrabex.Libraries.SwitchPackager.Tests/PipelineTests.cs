/*
 * These tests drive a PipelineOperationExecutor through hand-built queues and operations. Run
 * wires the executor to a queue factory mock that always returns the given queue, an orchestrator
 * holding the given operations, and a finisher resolved from the Fixture scope. It then configures
 * and enriches the context before running. Operations made by Record append their name to _ran,
 * which the tests read to see which operations actually ran. The last two tests check
 * OperationCompletion and PipelineContext on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Moq;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Optional;
using Xunit;

namespace Obrabex.Libraries.SwitchPackager.Tests
{
    public class PipelineTests
    {
        /// <summary>
        /// Operation whose name and body come from constructor arguments; the validators given to
        /// the constructor are only attached to the base Validators list when Validated is called.
        /// </summary>
        sealed class Op(string name, Action<IPipelineContext> process, params IPipelineValidator[] validators) : PipelineOperation
        {
            public override string Name => name;
            public override void Process(IPipelineContext c) => process(c);
            public Op Validated() { foreach (var v in validators) Validators.Add(v); return this; }
        }

        /// <summary>
        /// Queue that hands out its names in order and, once they run out, answers None carrying
        /// next so the executor moves on to that queue.
        /// </summary>
        sealed class Queue(PipelineQueue next, params string[] names) : PipelineQueue
        {
            readonly Queue<string> _names = new Queue<string>(names);
            public override Option<string, IOperationQueue> NextOperation() =>
                _names.Count > 0 ? Option.Some<string, IOperationQueue>(_names.Dequeue()) : Option.None<string, IOperationQueue>(next);
            protected override IOperationQueue SwitchQueue() => next;
        }

        /// <summary>
        /// Names of Record operations in the order they ran, plus the "skipped" operation's own
        /// entry if it ever ran.
        /// </summary>
        readonly List<string> _ran = new List<string>();

        /// <summary>
        /// Builds the executor and runs it once. Enrichment must report success before running, so
        /// a failing enricher stops the test here instead of producing a misleading pipeline
        /// result.
        /// </summary>
        Option<SuccessResult, CancelResult> Run(PipelineQueue queue, IEnumerable<IPipelineEnricher> enrichers, params Op[] ops)
        {
            var scope = Fixture.Build(new Mock<Completors.IPackageProcessCompletor>().Object);
            var factory = new Mock<IPipelineQueueFactory>();
            factory.Setup(f => f.CreateQueue(It.IsAny<IProvidePipelineData>())).Returns(queue);
            var executor = new PipelineOperationExecutor(Fixture.Trace, new PipelineOrchestrator(factory.Object).WithOperations(ops), Autofac.ResolutionExtensions.Resolve<IOperationCompleteFinisher>(scope));
            var compose = new Mock<IMailComposeContext>();
            compose.Setup(c => c.MailItem).Returns(new Mock<IPipelineMailItem>().Object);
            executor.WithConfiguredContext(compose.Object);
            Assert.True(executor.EnrichContext((IList<IPipelineEnricher>)enrichers.ToList()));
            return executor.RunPipelineOperation();
        }

        /// <summary>
        /// The optional state function lets an operation finish itself (discard, cancel,
        /// exception); a null function or null state leaves completion to the executor.
        /// </summary>
        Op Record(string name, Func<IPipelineContext, OperationCompletionState> state = null) =>
            new Op(name, c => { _ran.Add(name); state?.Invoke(c)?.OperationComplete(); });

        [Fact]
        public void RunPipeline_EnrichesContext_SkipsInvalidOperations_AndCompletesWithDemInfo()
        {
            // The enricher adds the string "enriched" to the context, which the first operation
            // later resolves.
            var enricher = new Mock<IPipelineEnricher>();
            enricher.Setup(e => e.Enrich(It.IsAny<IPipelineContext>())).Callback<IPipelineContext>(c => c.Add("enriched"));
            // Mock with no setups, so it answers with default values; the test expects this to
            // make the "skipped" operation be left out.
            var never = new Mock<IPipelineValidator>();
            var dem = new ActiveDEMInfo();
            string seen = null;

            // The outer queue yields "first", then switches to the inner queue for "second" and
            // "skipped", and that queue ends in a CompleteQueue carrying dem.
            var result = Run(new Queue(new Queue(new CompleteQueue(dem), "second", "skipped"), "first"), new[] { enricher.Object },
                new Op("first", c => seen = c.Resolve<string>()),
                Record("second", c => c.Finisher.Discard("second")),
                new Op("skipped", c => _ran.Add("skipped"), never.Object).Validated());

            // Fails the test if the pipeline cancelled instead of succeeding.
            var success = result.ValueOr(() => throw new Xunit.Sdk.XunitException("cancelled"));
            Assert.Equal("enriched", seen);
            Assert.Equal(new[] { "second" }, _ran);
            Assert.Same(dem, success.PipelineResult.Data["DemInfo"]);
            // Only "first" and "second" leave results: code 0 for first, which finished without an
            // explicit state, and 300 for second's Discard.
            Assert.Equal(new[] { 0, 300 }, success.PipelineResult.OperationResults.Select(r => r.CompletionState.Code));
        }

        [Theory]
        [InlineData("exception", "ErrorSending", "boom")]
        [InlineData("throw", "ErrorSending", "thrown")]
        [InlineData("cancel", null, null)]
        [InlineData("failedQueue", "Title", "Description")]
        public void RunPipeline_StopsAtFirstUnfinishedOperation_AndCancels(string outcome, string title, string description)
        {
            // Each case gives "first" a different ending. It can report an exception, throw
            // directly, or report a user cancel; the "failedQueue" case lets it finish normally,
            // so the failure comes from the end queue instead.
            var first = outcome switch
            {
                "exception" => Record("first", c => c.Finisher.Exception("first", new PipelineOperationException("first", "boom"))),
                "throw" => new Op("first", c => throw new InvalidOperationException("thrown")),
                "cancel" => Record("first", c => c.Finisher.UserCancelled("first", "no")),
                _ => Record("first"),
            };
            PipelineQueue end = outcome == "failedQueue" ? new CompleteFailedQueue("Title", "Description") : new CompleteQueue();

            var result = Run(new Queue(end, "first", "second"), Enumerable.Empty<IPipelineEnricher>(), first, Record("second"));

            // Success maps to null, so a succeeded pipeline fails the NotNull check below.
            var cancel = result.Match(s => null, c => c);
            Assert.NotNull(cancel);
            // "second" only runs when "first" finished; in the other three cases the pipeline
            // stops at "first".
            Assert.Equal(outcome == "failedQueue", _ran.Contains("second"));
            // Both an exception reported to the finisher and one thrown out of Process end up as
            // an "ErrorSending" dialog carrying the exception's message; a user cancel has no
            // dialog at all.
            Assert.Equal(title, cancel.ErrorDialogResult?.Title);
            Assert.Equal(description, cancel.ErrorDialogResult?.Description);
            if (outcome == "cancel") Assert.Equal("Pipeline was exited without completing", cancel.Reason);
        }

        [Fact]
        public void OperationCompletions_KeepTheirOwnState()
        {
            // Two completions started side by side: cancelling outer must not change inner, which
            // still reports success and has no state set.
            var outer = OperationCompletion.Start("outer");
            var inner = OperationCompletion.Start("inner");
            outer.OperationComplete(OperationCompletionStateUserCancelled.Create("outer", "no"));

            Assert.True(inner.Done().FinishedSuccessfully);
            Assert.Equal(100, outer.Done().CompletionState.Code);
        }

        [Fact]
        public void Context_ResolvesLatestItem_AndThrowsWhenMissing()
        {
            // A context with a trace and no other collaborators is enough to exercise Add and
            // Resolve.
            var context = new PipelineContext(Fixture.Trace, null, null, null);
            context.Add("one");
            context.Add("two");

            // With two strings added, Resolve returns the one added last.
            Assert.Equal("two", context.Resolve<string>());
            Assert.False(context.ResolveOptional<Version>().Map(v => true, () => false));
            // The exception names the type that could not be resolved.
            Assert.Equal(typeof(Version), Assert.Throws<PipelineContextException>(() => context.Resolve<Version>()).ContextItem);
        }
    }
}
