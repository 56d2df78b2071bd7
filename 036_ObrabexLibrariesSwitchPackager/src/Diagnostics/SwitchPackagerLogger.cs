/*
 * Logging definition that binds the SwitchPackagerTraceCodes enum to the same source name used for
 * the trace source registered in AddSwitchPackager.
 */
using Obrabex.Libraries.Diagnostics.Contracts;
using Obrabex.Libraries.Diagnostics.Logging;
using System;

namespace Obrabex.Libraries.SwitchPackager.Diagnostics
{
    public class SwitchPackagerLogger : DoLogging
    {
        public override Type OfType => typeof(SwitchPackagerTraceCodes);

        public override string SourceName => "Obrabex.Libraries.SwitchPackager";       
    }
}
