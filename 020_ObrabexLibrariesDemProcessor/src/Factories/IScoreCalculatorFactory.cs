/*
 * Produces the IScoreCalculator that goes into selection parameters.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.DemProcessor.Factories
{
	public interface IScoreCalculatorFactory
	{
		IScoreCalculator Create();
	}
}
