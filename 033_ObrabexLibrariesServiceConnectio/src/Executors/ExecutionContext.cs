/*
 * Pairs a deferred service call with the interaction request whose OnSuccess and OnException
 * callbacks the executors invoke with its outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Executors
{
    public sealed class ExecutionContext<T1, T2>
    {
        public Func<Task<T2>> TaskToPerform { get; set; }
        public InteractionRequest<T1, T2> Context { get; set; }
    }
}
