/*
 * Pairs an RbpException with a sequence of requests of type T, and writes and restores both
 * alongside the base exception data when the object is serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Obrabex.Sdx.Rbp.Client;

namespace Obrabex.Libraries.ServiceConnections.Models
{
    [Serializable]
    public sealed class IngestionRequestException<T> : Exception
    {
        public RbpException RbpException { get; }
        public IEnumerable<T> Requests { get; }

        /// <summary>
        /// No message or inner exception is passed to the base Exception, so Message is the default
        /// text and the RBP error is only reachable through RbpException.
        /// </summary>
        public IngestionRequestException(RbpException rbpException, IEnumerable<T> requests)
        {
            RbpException = rbpException;
            Requests = requests;
        }

        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        private IngestionRequestException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These keys must match the ones written in GetObjectData, or GetValue throws during
            // deserialization.
            RbpException = (RbpException)info.GetValue("RbpException", typeof(RbpException));
            Requests = (IEnumerable<T>)info.GetValue("Requests", typeof(IEnumerable<T>));
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("RbpException", RbpException);
            // The sequence object itself is stored, so its concrete type must be serializable.
            info.AddValue("Requests", Requests);
        }
    }
}
