/*
 * Drives a single pipeline run. WithConfiguredContext builds the PipelineContext, and
 * EnrichContext fills it. RunPipelineOperation then keeps asking the orchestrator for the next
 * operation, runs that operation's validators and, if they pass, executes it and records its
 * result in a PipelineResultBuilder. The loop ends when the orchestrator returns a completion,
 * when an executed operation does not finish successfully, or when an exception is caught; the
 * last two cases produce a CancelResult. The executor also gives itself to the orchestrator as
 * IProvidePipelineData, which exposes the context's Resolve.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Optional;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public class PipelineOperationExecutor : IPipelineOperationExecutor, IProvidePipelineData
    {
        private readonly ITraceSource<SwitchPackagerTraceCodes> _trace;
        /// <summary>
        /// Not readonly, because RunPipelineOperation replaces it with the instance that Start
        /// returns.
        /// </summary>
        private IPipelineOrchestrator _orchestrator;
        private readonly IOperationCompleteFinisher _finisher;
        private IPipelineContext _context;

        public PipelineOperationExecutor(ITraceSource<SwitchPackagerTraceCodes> trace, IPipelineOrchestrator orchestrator, IOperationCompleteFinisher finisher)
        {
            _trace = trace;
            _orchestrator = orchestrator;
            _finisher = finisher;
        }

        /// <summary>
        /// Must run before EnrichContext, RunPipelineOperation or Resolve, since all of them use
        /// _context.
        /// </summary>
        public void WithConfiguredContext(IMailComposeContext mailComposeContext) {
            _context = new PipelineContext(_trace, _finisher, mailComposeContext.MailItem, mailComposeContext.MailCompositionContainer);
        }

        /// <summary>
        /// Appends straight to the context. A later item of the same type shadows earlier ones for
        /// Resolve.
        /// </summary>
        public void EnrichContext<T>(T enrichWith)
        {
            _context.Add(enrichWith);
        }

        /// <summary>
        /// Runs the enrichers in list order. The first exception stops the rest, is traced, and
        /// makes the call return false, while earlier enrichments stay in the context.
        /// </summary>
        public bool EnrichContext(IList<IPipelineEnricher> enrichers)
        {
            try
            {
                foreach (var enricher in enrichers)
                {
                    enricher.Enrich(_context);
                }

                return true;
            }
            catch (System.Exception ex)
            {
                _trace.Trace(SwitchPackagerTraceCodes.FailedRunPipelineOperation, ex);
                return false;
            }
        }

        public Option<SuccessResult, CancelResult> RunPipelineOperation()
        {
            var builder = PipelineResultBuilder.Create();
            try
            {
                // Start builds the first queue and hands this executor to the queue factory as its
                // data provider. It also shares this builder, so success results include every
                // recorded operation result.
                _orchestrator = _orchestrator.Start(this, builder);
                var shouldContinue = true;
                do
                {
                    IPipelineOperation operation = null;
                    OrchestrationCompletion completion = null;
                    // The Match below sets exactly one of operation and completion.
                    var result = _orchestrator.NextOperation();
                    result.Match(
                        pipelineOperation =>
                        {
                            operation = pipelineOperation;
                        },
                        orchestrationCompletion =>
                        {
                            completion = orchestrationCompletion;
                        }
                    );

                    // A completion from a final queue ends the run with its stored success or
                    // cancel result and skips the summary after the loop.
                    if (completion != null)
                    {
                        return completion.Result;
                    }

                    // If validation fails, the operation is skipped and shouldContinue keeps its
                    // true value, so the loop asks for the next operation.
                    if (operation.ExecuteValidators(_context))
                    {
                        shouldContinue = ExecuteOperation(operation, builder);
                    }
                }
                while (shouldContinue);
            }
            catch (System.Exception ex) when (ex is PipelineOperationException || ex is SystemException)
            {
                // PipelineOperationException and exceptions derived from SystemException are
                // traced as a failed operation. Both catch branches return a cancel dialog with
                // the title key ErrorSending and the exception message.
                _trace.Trace(SwitchPackagerTraceCodes.FailedRunPipelineOperation, ex);
                return Option.None<SuccessResult, CancelResult>(new CancelResult(new ErrorDialogResult("ErrorSending", ex.Message)));
            }
            catch (System.Exception ex)
            {
                // Any other exception is traced under the failed-pipeline code rather than the
                // failed-operation code.
                _trace.Trace(SwitchPackagerTraceCodes.FailedRunPipeline, ex);
                return Option.None<SuccessResult, CancelResult>(new CancelResult(new ErrorDialogResult("ErrorSending", ex.Message)));
            }

            // Reached only after an executed operation returns FinishedSuccessfully false. The
            // first recorded CompletionException state supplies the message for the error dialog.
            var completionStateException = builder.Build().OperationResults
                .Where(x => x.CompletionState.Code == OperationCompletionState.CompletionException)
                .Select(e => e.CompletionState)
                .OfType<OperationCompletionStateException>()
                .FirstOrDefault();

            // If no such exception state exists, the result is a plain cancel carrying a reason
            // string instead of an error dialog.
            return Option.None<SuccessResult, CancelResult>(completionStateException != null ? new CancelResult(new ErrorDialogResult("ErrorSending", completionStateException.Exception.Message)) : new CancelResult("Pipeline was exited without completing"));
        }

        private bool ExecuteOperation(IPipelineOperation operation, PipelineResultBuilder resultBuilder)
        {
            _trace.Trace(SwitchPackagerTraceCodes.PipelineOperationStarted, operation.Name);

            var result = operation.ExecuteOperation(_context);
            resultBuilder.WithOperationProcessResult(result);

            _trace.Trace(SwitchPackagerTraceCodes.PipelineOperationCompleted, operation.Name, result.ElapsedMilliseconds);
            // This flag decides whether the run loop keeps going. The result is added to the
            // builder before the elapsed time is traced.
            return result.FinishedSuccessfully;
        }

        /// <summary>
        /// Delegates to the context, so it throws PipelineContextException when no item of type T
        /// was added.
        /// </summary>
        public T Resolve<T>() where T : class
        {
            return _context.Resolve<T>();
        }
    }

}
