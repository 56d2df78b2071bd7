/*
 * Watches the current user's Outlook 16.0 preference value UseNewOutlook through WMI and asks the
 * dialog coordinator for the toggle warning when that value reads 1. Watch starts a single
 * ManagementEventWatcher with a RegistryValueChangeEvent query under HKEY_USERS for the user's
 * SID. Each event rereads the value on a dedicated STA thread. Dispose releases the watcher.
 */
using System;
using System.Management;
using System.Security;
using System.Security.Principal;
using System.Threading;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Microsoft.Win32;
namespace Obrabex.Sdx.Office.Outlook.Dialogs.OutlookToggle
{
    /// <summary>
    /// Class responsible for watching Outlook toggle changing events
    /// </summary>
    internal class RegistryEventWatcher : IDisposable
    {
        private readonly IDialogMessageCoordinator _messageCoordinator;
        private readonly ITraceSource<AddinEventIds> _traceSource;
        private ManagementEventWatcher _watcher;

        /// <summary>
        /// Creates a new instance of the RegistryEventWatcher
        /// </summary>
        public RegistryEventWatcher(IDialogMessageCoordinator messageCoordinator, ITraceSource<AddinEventIds> traceSource)
        {
            _messageCoordinator = messageCoordinator;
            _traceSource = traceSource;
        }

        /// <summary>
        /// Registers watcher for Outlook toggle registry event.
        /// Should be called outside STA thread where registry event fired.
        /// </summary>
        public void Watch()
        {
            // Later calls are ignored once a watcher exists. A missing SID or a failure before the
            // watcher is created leaves the field null, so a later call tries again.
            if (_watcher != null)
            {
                return;
            }

            try
            {
                var identity = WindowsIdentity.GetCurrent();
                if (identity.User == null)
                {
                    _traceSource.Trace(AddinEventIds.GenericWarning2, "Current user SID is missing");
                    return;
                }
                var userSid = identity.User.Value;

                // The WMI registry event provider addresses user keys under HKEY_USERS by SID
                // rather than through HKEY_CURRENT_USER, so the key path starts with the SID.
                var queryString = "SELECT * FROM RegistryValueChangeEvent " +
                                  "WHERE Hive = 'HKEY_USERS' " +
                                 $@"AND KeyPath = '{userSid}\\Software\\Microsoft\\Office\\16.0\\Outlook\\Preferences' " +
                                  "AND ValueName = 'UseNewOutlook'";

                var query = new WqlEventQuery(queryString);
                _watcher = new ManagementEventWatcher(query);
                _watcher.EventArrived += HandleEvent;
                // EventArrived is raised on a WMI worker thread, so HandleEvent does not run on
                // Outlook's thread.
                _watcher.Start();
            }
            catch (ManagementException ex)
            {
                _traceSource.Trace(AddinEventIds.GenericException, $"Unable to query local user for outlook toggle. Exception=[${ex}]");
            }
            catch (SecurityException ex)
            {
                _traceSource.Trace(AddinEventIds.GenericException, $"Unable to get current user from WindowsIdentity.  Exception=[${ex}]");
            }
        }

        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            var thread = new Thread(() =>
            {
                // The event carries only the hive, key path and value name, so the value is read
                // again here. A missing value yields the -1 default, and non-integer values are
                // ignored.
                var val = Registry.GetValue($@"{e.NewEvent["Hive"]}\{e.NewEvent["KeyPath"]}", e.NewEvent["ValueName"].ToString(), -1);
                if (val is int value)
                {
                    switch (value)
                    {
                        // Only the value 1 triggers the warning; 0 or any other number does
                        // nothing.
                        case 1:
                            _messageCoordinator.ShowOutlookToggleWarning();
                            break;
                    }
                }
            })
            {
                Name = "RegistryEventWatcherThread"
            };

            // The warning runs on its own STA thread, the apartment that COM and WPF UI code
            // require. Join keeps the event callback blocked until that code returns.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        public void Dispose() => _watcher?.Dispose();
    }
}
