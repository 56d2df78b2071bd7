/*
 * Result of expanding recipients. TimeOut and Failed each set a parameter flag.
 */
namespace Obrabex.Libraries.DemProcessor.Factories
{
	public enum RecipientExpansionState
	{
		Complete,
		Cancelled,
		TimeOut,
		Failed
	}
}
