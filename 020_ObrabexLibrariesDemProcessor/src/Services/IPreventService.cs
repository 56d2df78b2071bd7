/*
 * Asks for opinion tags for the parameters within the given timeout.
 */
using System;
using Obrabex.Libraries.DemProcessor.Requests;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.DemProcessor.Services
{
	public interface IPreventService
	{
		void RequestOpinionTags(InteractionOpinionRequest interaction, DEMSelectionParameters parameters, TimeSpan opinionRequestTimeout);
	}
}
