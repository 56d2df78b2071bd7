/*
 * Opinion interaction that records its outcome. A success stores the response and sets Completed,
 * while an exception sets ExceptionThrown. The three callbacks default to no-ops, so they can be
 * invoked without assignment.
 */
using System;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Rbp.Client.Models;
using Obrabex.Libraries.DemProcessor.Models;

namespace Obrabex.Libraries.DemProcessor.Requests
{
	public sealed class InteractionOpinionRequest : InteractionRequest<GetOpinionRequest, GetOpinionResponse>
	{
		public bool Completed { get; private set; }
		public bool ExceptionThrown { get; private set; }
		public GetOpinionResponse Response { get; private set; }

		public Action<CapturedMatches, DEMSelectionParameters, InteractionOpinionRequest> OnScoreRulesComplete { get; set; } = 
			(matches, parameters, arg3) => { };

		internal Action<CapturedMatches, DEMSelectionParameters, InteractionOpinionRequest, GetOpinionResponse> OnComplete { get; set; } = 
			(matches, parameters, arg3, arg4) => { };

		internal Action<DEMSelectionParameters, InteractionOpinionRequest, Exception> OnFailure { get; set; } =
			(parameters, b, arg3) => { };

		/// <summary>
		/// Handlers are attached to the base request's events at construction. Response is assigned
		/// before Completed becomes true.
		/// </summary>
		public InteractionOpinionRequest(GetOpinionRequest request) : base(request)
		{
			OnException += exception =>
			{
				ExceptionThrown = true;
			};

			OnSuccess += response =>
			{
				Response = response;
				Completed = true;
			};
		}
	}
}
