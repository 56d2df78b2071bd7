/*
 * Builds an IExceptionWrapper for each kind of access failure. Only access denials carry a reason,
 * restrictions and policy notes. Connection point failures carry just their fault code, and web
 * and other exceptions carry only the exception itself.
 */
using System.Net;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.Packages.ExceptionWrappers;

/// <summary>
/// Maps each access failure to its wrapper.
/// </summary>
public sealed class ExceptionWrapperFactory : IExceptionWrapperFactory
{
    public IExceptionWrapper ToWrapper(AccessDeniedException ex) => new GenericExceptionWrapper(ex)
    {
        Reason = ex.Reason,
        Restrictions = ex.RestrictionList,
        RequiredPolicyNotes = ex.RequiredPolicyNotes,
        CPFaultCode = ex.CPFaultCode
    };

    public IExceptionWrapper ToWrapper(WebException ex) => new GenericExceptionWrapper(ex);

    public IExceptionWrapper ToWrapper(ConnectionPointException ex) => new GenericExceptionWrapper(ex) { CPFaultCode = ex.CPFaultCode };

    /// <summary>
    /// Overloads are chosen at compile time, so an AccessDeniedException or
    /// ConnectionPointException passed through an Exception-typed variable lands here and loses its
    /// extra details.
    /// </summary>
    public IExceptionWrapper ToWrapper(Exception ex) => new GenericExceptionWrapper(ex);
}

/// <summary>
/// Wraps any exception; the access-denial details stay empty unless the factory fills them.
/// </summary>
public sealed class GenericExceptionWrapper : IExceptionWrapper
{
    public GenericExceptionWrapper(Exception exception)
    {
        UnderlyingException = exception;
    }

    /// <summary>
    /// The internal setters let the factory fill in the denial details while outside code can only
    /// read them; only CPFaultCode stays publicly settable.
    /// </summary>
    public AccessDenialReason Reason { get; internal set; }
    public Exception UnderlyingException { get; }
    public IEnumerable<Restriction> Restrictions { get; internal set; }
    public IEnumerable<string> RequiredPolicyNotes { get; internal set; }
    public CPFaultCode CPFaultCode { get; set; }
}
