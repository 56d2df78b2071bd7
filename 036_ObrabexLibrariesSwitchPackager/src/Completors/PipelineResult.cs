/*
 * Collects per-operation results, a string-keyed data bag and any pipeline exception. Both
 * collections start empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Libraries.SwitchPackager.Completors
{
    public class PipelineResult
    {
        public IList<OperationProcessResult> OperationResults { get; set; } = new List<OperationProcessResult>();

        public IDictionary<string, object> Data { get; set; } = new Dictionary<string, object>();

        public System.Exception PipelineException { get; set; }
    }
}
