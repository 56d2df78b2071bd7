using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    /// <summary>
    /// 
    /// Used to wrap any delegates we call to protect the control flow in the plugin. 
    /// 
    /// The name is used to clarify the action that has been performed.
    /// The logger allows for the abstraction of tracing events from the execution. 
    /// 
    /// </summary>
    public interface IDelegateWrapper
    {
        /// <summary>
        /// Runs next under the given name, with the logger used for tracing.
        /// </summary>
        void Execute(string name, IDelegateLogger logger, Action next);
    }
}
