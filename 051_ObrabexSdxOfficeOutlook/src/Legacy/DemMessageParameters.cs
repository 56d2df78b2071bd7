/*
 * Plain holder of two settable strings: text and type information.
 */
namespace Obrabex.Sdx.Office.Outlook.Legacy
{
	internal sealed class DemMessageParameters
	{
		public string Text { get; set; }
		public string TypeInfo { get; set; }
	}
}
