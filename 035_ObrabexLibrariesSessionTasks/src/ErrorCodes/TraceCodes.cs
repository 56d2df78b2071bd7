using Obrabex.Common.Diagnostics;

namespace Obrabex.Libraries.SessionTasks.ErrorCodes
{
    /// <summary>
    /// trace code enums 
    /// </summary>
    public enum TraceCodes
    {        
        /// <summary>
        /// register package task failed
        /// </summary>  
        [TraceEventFormatAttribute(System.Diagnostics.TraceEventType.Error, "Register package task failed [mediaid={0}\r\n{1}", 2)]
        RegisterPackageTaskFailed2 = 15001,
    }
}
