/*
 * Holds two settable flags, Cancel and IsSendPressed, both set by the constructor.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline
{
	internal class SendFailedResult
	{
		public SendFailedResult(bool cancel, bool isSendPressed)
		{
			Cancel = cancel;
			IsSendPressed = isSendPressed;
		}

		public bool Cancel { get; set; }
		public bool IsSendPressed { get; set; }
	}
}
