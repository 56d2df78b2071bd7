/*
 * Contract for turning an exception into an auto-configuration result, with a callback that takes
 * a string.
 */
using Obrabex.ControlLibraries.Authentication.Contracts;
using System;

namespace Obrabex.ControlLibraries.Authentication.Exceptions
{
    internal interface IExceptionHandler
    {
        IAutoConfigurationResult Handle(Exception exception, Func<string, IAutoConfigurationResult> action);
    }
}
