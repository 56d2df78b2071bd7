/*
 * MvvmLight messages with no payload: one closes the application, one reports failed command-line
 * validation.
 */
using Obrabex.Applications.SdxViewer.Models;
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Applications.SdxViewer.Messages
{
	// Common
	internal class CloseApplicationMessage : MessageBase
	{
	}

	internal sealed class CmdLineValidationFailMessage : MessageBase
	{
	}
}
