/*
 * Routed event arguments carrying a validation error message, fixed at construction and exposed
 * read-only to handlers.
 */
using System.Windows;

namespace Obrabex.ControlLibraries.Authentication.Events
{
    public sealed class ValidationFailedEventArgs : RoutedEventArgs
    {
        public string ErrorMessage { get; }

		public ValidationFailedEventArgs(RoutedEvent routedEvent, string errorMessage) : base(routedEvent)
        {
            ErrorMessage = errorMessage;
        }
	}
}
