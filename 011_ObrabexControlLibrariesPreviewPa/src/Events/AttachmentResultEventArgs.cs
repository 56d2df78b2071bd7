using System.Windows;
using Obrabex.Libraries.Packages.Interfaces;

namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	/// <summary>
	/// Event args carrying the result of a failed open or copy of an attachment.
	/// </summary>
	public sealed class AttachmentResultEventArgs : RoutedEventArgs
	{
		public AttachmentResultEventArgs(RoutedEvent routedEvent, IResultType result)
			: base(routedEvent)
		{
			Result = result;
		}

		public IResultType Result { get; }
	}
}
