/*
 * Wraps exceptions as IExceptionWrapper, with overloads for access-denied, web, connection-point
 * and general exceptions; the overload chosen depends on the static type passed.
 */
using Obrabex.Sdx.ClientServer.CSLib;
using System;
using System.Net;

namespace Obrabex.Libraries.Packages.ExceptionWrappers
{
    public interface IExceptionWrapperFactory
    {
        IExceptionWrapper ToWrapper(AccessDeniedException ex);
        IExceptionWrapper ToWrapper(WebException ex);
        IExceptionWrapper ToWrapper(ConnectionPointException ex);
        IExceptionWrapper ToWrapper(Exception ex);
    }
}
