/*
 * Formats an exception as text: the optional message line, then the type, message and stack trace,
 * then one line with message and stack trace for each nested inner exception, and finally a blank
 * line. A null exception yields an empty string even when a message is given.
 */
using System;
using System.Text;

namespace Obrabex.Common.Diagnostics
{
    public static class ExceptionDumper
    {
        public static string Dump(Exception e)
        {
            return Dump(string.Empty, e);
        }

        public static string Dump(string message, Exception e)
        {
            if (e == null)
                return string.Empty;

            var sb = new StringBuilder();

            if (!string.IsNullOrEmpty(message))
                sb.AppendLine(message);

            sb.AppendLine("Type: " + e.GetType());
            sb.AppendLine("Message: " + e.Message);
            sb.AppendLine("StackTrace: " + e.StackTrace);

            var inner = e.InnerException;
            while (inner != null)
            {
                sb.AppendLine("InnerException : " + inner.Message + " StackTrace: " + inner.StackTrace);
                inner = inner.InnerException;
            }

            sb.AppendLine();

            return sb.ToString();
        }
    }
}
