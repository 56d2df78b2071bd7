/*
 * Exception carrying a TaskAction alongside its message and optional inner exception.
 */
using System;

namespace Obrabex.Libraries.TaskManager
{
	public sealed class TaskException : Exception
	{
		public TaskAction Action { get; }

		/// <summary>
		/// Delegates to the three-argument constructor, passing null as the inner exception.
		/// </summary>
		public TaskException(TaskAction action, string message) : this(action, message, null)
		{
		}

		public TaskException(TaskAction action, string message, Exception inner) : base(message, inner)
			=> Action = action;
	}
}
