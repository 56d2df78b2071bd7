/*
 * Hash calculator contract. CalculateHashCaptures fills the hash-to-original map, the keywords and
 * the captures, which are then read through the properties.
 */
using System.Collections.Generic;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Rbp.Client.Models;
using Obrabex.Libraries.DemProcessor.Models;

namespace Obrabex.Libraries.DemProcessor.Utils
{
	public interface IDemParameterHashCalculator
	{
		Dictionary<string, string> HashesToOriginals { get; }
		HashSet<string> Keywords { get; }
		Dictionary<string, HashSet<string>> Captures { get; }
		void CalculateHashCaptures(DEMSelectionParameters parameters, CancellationToken cancellationToken = default(CancellationToken));
	}
}
