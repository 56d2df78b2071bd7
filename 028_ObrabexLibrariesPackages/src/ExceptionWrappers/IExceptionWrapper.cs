/*
 * Uniform view of an error from opening a package: the denial reason, the original exception, any
 * restrictions and required policy notes, and a settable connection-point fault code.
 */
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.ClientServer.CommonData;
using System;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.Collections.Generic;

namespace Obrabex.Libraries.Packages.ExceptionWrappers
{
    public interface IExceptionWrapper
    {
        AccessDenialReason Reason { get; }

        Exception UnderlyingException { get; }

        IEnumerable<Restriction> Restrictions { get; }

        IEnumerable<string> RequiredPolicyNotes { get; }

        CPFaultCode CPFaultCode { get; set; }
    }
}
