/*
 * Traces an exception's type name and message, then recurses into each inner exception, so a chain
 * of three exceptions writes three GenericException entries, outermost first.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using System;

namespace Obrabex.Sdx.Office.Outlook.Extensions.Logging
{
    internal static class TraceSourceExtensions
    {
        internal static void TraceException( this ITraceSource<AddinEventIds> traceSource, Exception exception )
        {
            traceSource.Trace( AddinEventIds.GenericException, exception.GetType().Name, exception.Message );

            if ( exception.InnerException != null )
            {
                TraceException( traceSource, exception.InnerException );
            }
        }
    }
}
