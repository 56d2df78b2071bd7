/*
 * Holds keywords, captures and a map from hashes to original values. Each starts as an empty
 * collection rather than null.
 */
using System.Collections.Generic;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.DemProcessor.Models
{
	public sealed class CapturedMatches
	{
		public IEnumerable<string> Keywords { get; set; } = new List<string>();
		public IEnumerable<Capture> Captures { get; set; } = new List<Capture>();
		public Dictionary<string, string> HashesToOriginals { get; set; } = new Dictionary<string, string>();
	}
}
