/*
 * Sends sync notifications and lets callers attach or detach event handlers by event name; Notify
 * reports its outcome as a bool.
 */
using System;

namespace Obrabex.Sdx.Server.Utilities
{
	public interface ISyncClient
	{
		bool Notify(SyncNotification notification);
		void RegisterNotification(string eventName, EventHandler<SyncNotificationEventArgs> notificationReceiver);
		void UnregisterNotification(string eventName, EventHandler<SyncNotificationEventArgs> notificationReceiver);
	}
}
