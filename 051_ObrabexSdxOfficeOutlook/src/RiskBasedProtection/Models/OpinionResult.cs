/*
 * Pairs an RBP opinion reply with the exception its request ended in; the opinion id and tags read
 * through to the reply.
 */
using System;
using System.Collections.Generic;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Models
{
    /// <summary>An RBP opinion reply, or the exception the request ended with.</summary>
    public sealed class OpinionResult
    {
        public OpinionResult(GetOpinionResponse response, Exception exception)
        {
            Response = response;
            Exception = exception;
        }

        public GetOpinionResponse Response { get; }

        public Exception Exception { get; }

        /// <summary>
        /// Both read-through properties give null when Response is null, as when only an exception
        /// was kept.
        /// </summary>
        public string OpinionId => Response?.OpinionId;

        public ICollection<OpinionTag> Tags => Response?.Tags;
    }
}
