/*
 * Callback contract for DEM resolution: it can adjust the parameters and receives either the
 * result or an exception.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.DemProcessor.Handlers
{
	public interface IResolveDemHandler
	{
		void OnSuccess(ActiveDEMInfo activeDemInfo);

		void OnException(Exception ex);

		void ConfigureDemParameters(DEMSelectionParameters demSelectionParameters);
	}
}
