/*
 * Loads, saves, compares and clears XML state for each stream id, and is disposable.
 */
using System;
using System.Xml.Linq;

namespace Obrabex.Sdx.Server.Utilities
{
	public interface IStatePersistence : IDisposable
	{
		XElement Load(string streamId);
		void Save(string streamId, XElement state);
		/// <summary>
		/// Because the parameter is passed by ref, the implementation can replace the caller's
		/// XElement reference.
		/// </summary>
		bool HasChangedFrom(string streamId, ref XElement previousState);
		void Clear(string streamId);
	}
}
