/*
 * Exception type with a message and optional inner exception, derived from ApplicationException.
 */
using System;


namespace Obrabex.Applications.DocumentViewer
{
	internal class ScriptException : ApplicationException
	{
		public ScriptException(string message, Exception ex) : base(message, ex) { }
		public ScriptException(string message) : this(message, null) { }
	}
}
