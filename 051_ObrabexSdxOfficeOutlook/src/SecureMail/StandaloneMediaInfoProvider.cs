/*
 * Runs media lookups, status changes and property updates over a service connection that the
 * caller supplies. History searches and the event format policy go through the session given at
 * construction instead.
 */
using System;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
	internal sealed class StandaloneMediaInfoProvider : IMediaInfoProvider
	{
		private readonly IEsiSession _esiSession;

		public StandaloneMediaInfoProvider(IEsiSession esiSession)
		{
			_esiSession = esiSession;
		}

		/// <summary>
		/// Forwards to the connection without disposing it, unlike UpdateProperties; by default
		/// aliases are ignored.
		/// </summary>
		public MediaInfo FindMedia(MediaId id, MediaInfoComponents components, IServiceConnection serviceConnection, MediaSearchFlags flags = MediaSearchFlags.IgnoreAliases)
		{
			return serviceConnection.FindMedia(id, components, flags);
		}

		public MediaInfo UpdateProperties(MediaId id, MediaProperties properties, Guid[] requestsToDelete, IServiceConnection serviceConnection)
		{
			// Trims the description in the caller's own properties object to 200 characters, so
			// 250 characters become the first 200; a null or empty description passes unchanged.
			if (string.IsNullOrEmpty(properties.Description) == false)
			{
				var maxLength = 200;
				properties.Description = properties.Description.Substring(0, properties.Description.Length > maxLength ? maxLength : properties.Description.Length);
			}

			// The using disposes the caller's connection once the update returns.
			using(serviceConnection)
			{
				return serviceConnection.UpdateProperties(id, properties, requestsToDelete);
			}
		}

		public MediaInfo SetStatus(MediaId id, MediaStatus status, IServiceConnection serviceConnection)
		{
			return serviceConnection.SetMediaStatus(id, status);
		}

		public MediaSearchHistoryResult SearchMediaHistory(MediaId id, Query filter, MediaSearchFlags flags)
		{
			return _esiSession.Services().SearchMediaHistory(id, filter, flags);
		}

		public EventFormatStringsPolicy EventFormatStringsPolicy => _esiSession.Policies().GetEventFormatStringsPolicy();
	}
}
