/*
 * Wraps the exception that aborted add-in startup in a fixed message, keeping the original as
 * InnerException.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Exceptions
{
    internal sealed class SwitchAddinStartupException : Exception
    {
        public SwitchAddinStartupException(Exception innerException) : base("Failed to load Obrabex Switch Add-in.", innerException)
        {
        }
    }
}
