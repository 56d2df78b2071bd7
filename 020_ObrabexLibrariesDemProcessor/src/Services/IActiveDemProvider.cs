/*
 * Provider contract. Its Option results carry either the value or the exception, so failures come
 * back as data instead of being thrown.
 */
using Optional;
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Libraries.DemProcessor.Utils;
using Obrabex.Libraries.DemProcessor.Models;

namespace Obrabex.Libraries.DemProcessor.Services
{
	public interface IActiveDemProvider
	{
		Option<CapturedMatches, Exception> ResolveCapturedMatches(DEMSelectionParameters parameters);

		CapturedMatches RetrieveCapturedMatches(DEMSelectionParameters parameters, IDemParameterHashCalculator parameterHashCalculator);
		
		Option<ActiveDEMInfo, Exception> Resolve(DEMSelectionParameters parameters);
	}
}
