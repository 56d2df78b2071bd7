using System;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.ClientServer.CSLib
{
    /// <summary>
    /// The start, duration and server time of the last call to a CP.  Can be used for debug display purposes,
    /// but also for system diagnostics.
    /// </summary>
    [Serializable]
    public class LastCallInformation
    {
        public DateTime StartedTime;
        public TimeSpan Duration;
        public DateTime? ServerTimeUtc;
    }
}
