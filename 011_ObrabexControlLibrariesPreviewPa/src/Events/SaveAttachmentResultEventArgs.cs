using System.Windows;
using Obrabex.Libraries.Packages.Interfaces;

namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	/// <summary>
	/// Represent the event args for saving attachment result.
	/// </summary>
	public sealed class SaveAttachmentResultEventArgs : RoutedEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SaveAttachmentResultEventArgs"/>.
		/// </summary>
		/// <param name="result">The result of the save attachment operation.</param>
		public SaveAttachmentResultEventArgs(RoutedEvent routedEvent, IResultType result)
			: base(routedEvent)
		{
			// The result is passed through unchanged; handlers read it from the routed event.
			Result = result;
		}

		/// <summary>
		/// The Result of the save attachment request.
		/// </summary>
		public IResultType Result { get; }
	}
}
