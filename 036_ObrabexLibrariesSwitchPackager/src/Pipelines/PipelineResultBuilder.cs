/*
 * Builds up one PipelineResult through chained calls: operation results are appended, data is
 * added by key, and an exception can be set. Build returns that same instance each time, so calls
 * made after Build still change a result already handed out.
 */
using Obrabex.Libraries.SwitchPackager.Completors;
using System;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public class PipelineResultBuilder
    {
        private readonly PipelineResult _result;

        private PipelineResultBuilder()
        {
            _result = new PipelineResult();
        }

        public static PipelineResultBuilder Create()
        {
            return new PipelineResultBuilder();
        }

        public PipelineResultBuilder WithOperationProcessResult(OperationProcessResult result)
        {
            _result.OperationResults.Add(result);
            return this;
        }

        public PipelineResultBuilder WithData(string key, Object value)
        {
            _result.Data.Add(key, value);
            return this;
        }

        public PipelineResultBuilder WithException(System.Exception exception)
        {
            _result.PipelineException = exception;
            return this;
        }

        public PipelineResult Build()
        {
            return _result;
        }

        /// <summary>
        /// Lets a builder be passed wherever a PipelineResult is expected, with the same effect as
        /// calling Build.
        /// </summary>
        public static implicit operator PipelineResult(PipelineResultBuilder builder)
        {
            return builder.Build();
        }
    }
}
