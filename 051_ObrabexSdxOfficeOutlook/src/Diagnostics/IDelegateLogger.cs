namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    /// <summary>
    /// 
    /// A TraceSource delegate for wrappers
    /// 
    /// </summary>
    public interface IDelegateLogger
    {
        /// <summary>
        /// 
        /// Log an event with the specified arguments.
        /// 
        /// </summary>
        /// <param name="addInEventId">The addin event</param>
        /// <param name="arguments">The arguments for the logging event</param>
        void Trace(AddinEventIds addInEventId, params object[] arguments);
    }
}
