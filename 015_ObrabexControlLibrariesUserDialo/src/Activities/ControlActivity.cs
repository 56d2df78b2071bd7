/*
 * Represents one activity record made up of a message, a fixed source label and an optional
 * exception. Callers create it only through its two factories: one wraps an exception and takes
 * its message, the other carries plain text.
 */
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Activities
{
    public sealed class ControlActivity
    {
        private ControlActivity(string message, string source)
        {
            Message = message;
            Source = source;
        }

        /// <summary>
        /// A null exception throws here, because exception.Message is read before the body runs.
        /// </summary>
        private ControlActivity(Exception exception) : this(exception.Message, "Obrabex.ControlLibraries.UserDialogs")
        {
            Exception = exception;
        }

        public string Source { get; }
        public string Message { get; }
        public Exception Exception { get; set; }
        /// <summary>
        /// True for Exceptional records; Informational ones stay false unless Exception is set
        /// later through its public setter.
        /// </summary>
        public bool HasException => Exception != null;

        public static ControlActivity Exceptional(Exception exception) => new ControlActivity(exception);
        public static ControlActivity Informational(string information) => new ControlActivity(information, "Obrabex.ControlLibraries.UserDialogs");
    }
}
