using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    /// This class monitors the network interfaces on a user's machine and informs the client of any changes to them
    /// </summary>
    public static class NetworkInterfaceMonitor
    {
        /// <summary>
        /// Seeds the cache before subscribing, so the first address change is compared against a
        /// full snapshot.
        /// </summary>
        static NetworkInterfaceMonitor()
        {
            Interfaces = new Dictionary<string, NetworkInterface>();

            // Build the inital cache
            BuildCache();

            NetworkChange.NetworkAddressChanged += SystemNetworkChange_NetworkAddressChanged;
        }

        /// <summary>
        /// This event is raised whenever there is a change to the network interfaces on the system that is running the client
        /// This could be because the interface has connected (or reconnected), disconnected (or currently has no connection) or if it has been removed from the operating system
        /// NOTE: This class does not monitor local interfaces and will not raise any events for them
        /// </summary>
        public static event EventHandler<NetworkInterfaceEventArgs> InterfaceStatusChanged;

        /// <summary>
        /// A dictionary of the interfaces that the monitor has in its cache - these will only be non-local interfaces
        /// </summary>
        public static Dictionary<string, NetworkInterface> Interfaces { get; private set; }

        /// <summary>
        /// Handles changes to the system network adapters on the user's machine
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">An EventArgs object</param>
        private static void SystemNetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Exceptions are swallowed because this runs on a system event thread, where an
            // unhandled exception would end the process.
            try
            {
                CheckInterfaceChanges();
            }
            catch (Exception)
            {
                // Suppress any exceptions associated with network discovery
                return;
            }
        }

        /// <summary>
        /// This method builds the cache that the monitor will use
        /// </summary>
        private static void BuildCache()
        {
            Interfaces.Clear();

            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var currentInterface in interfaces)
            {
                // Only non-loopback interfaces with at least one gateway are tracked.
                if (currentInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback && currentInterface.GetIPProperties().GatewayAddresses.Any())
                {
                    Interfaces.Add(currentInterface.Id, currentInterface);
                }
            }
        }

        /// <summary>
        /// This method checks the network interfaces and will raise an event if there is an interface that has been added, removed or changed in some way
        /// If this event is raised for a status change, the monitor will update its internal cache - no other actions are performed by this method   
        /// </summary>
        private static void CheckInterfaceChanges()
        {
            var foundInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var foundInterface in foundInterfaces)
            {
                if (foundInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback && foundInterface.GetIPProperties().GatewayAddresses.Any())
                {
                    // Only OperationalStatus changes raise Status events; changes in addresses
                    // alone are ignored.
                    if (Interfaces.TryGetValue(foundInterface.Id, out var cachedAdapter))
                    {
                        if (cachedAdapter.OperationalStatus != foundInterface.OperationalStatus)
                        {
                            // Update the cache
                            Interfaces[foundInterface.Id] = foundInterface;

                            OnInterfaceStatusChanged(new NetworkInterfaceEventArgs(foundInterface, NetworkChangeType.Status));
                        }
                    }
                    else
                    {
                        // A new adapter has been added - add it to the cache
                        Interfaces.Add(foundInterface.Id, foundInterface);
                        OnInterfaceStatusChanged(new NetworkInterfaceEventArgs(foundInterface, NetworkChangeType.Added));
                    }
                }
            }

            // Now check for any cached adapters that haven't been found - this indicates that they have been removed
            var cachedInterfaces = new NetworkInterface[Interfaces.Count];
            Interfaces.Values.CopyTo(cachedInterfaces, 0);

            foreach (var cachedAdapter in cachedInterfaces)
            {
                // Matching uses all found interfaces, including gateway-less ones, so an adapter
                // that loses its gateway is neither reported nor removed.
                var matchingInterface = Array.Find(foundInterfaces, o => o.Id == cachedAdapter.Id);

                if (matchingInterface == null)
                {
                    Interfaces.Remove(cachedAdapter.Id);
                    OnInterfaceStatusChanged(new NetworkInterfaceEventArgs(cachedAdapter, NetworkChangeType.Removed));
                }
            }
        }

        /// <summary>
        /// Raises the InterfaceStatusChanged event
        /// </summary>
        /// <param name="args">An instance of the NetworkInterfaceEventArgs class containing the event arguments</param>
        private static void OnInterfaceStatusChanged(NetworkInterfaceEventArgs args)
        {
            // Copy the event to a temp variable in case it changes (becomes null) whilst an event is raised as this could cause an exception in the worst case or a waste of (small) system resources
            var handler = InterfaceStatusChanged;

            // The sender is null because the event is static.
            handler?.Invoke(null, args);
        }
    }

    /// <summary>
    /// EventArgs class containing the network adapter the event is associated with and the type of event
    /// </summary>
    public class NetworkInterfaceEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the NetworkInterfaceEventArgs class
        /// </summary>
        /// <param name="ni">The network interface passed back with the event</param>
        /// <param name="type">The type of event that has occured on the interface</param>
        public NetworkInterfaceEventArgs(NetworkInterface ni, NetworkChangeType type)
        {
            Interface = ni;
            Type     = type;
        }

        /// <summary>
        /// The network interface that this event is associated with
        /// </summary>
        public NetworkInterface Interface { get; }

        /// <summary>
        /// The type of event that has occured on the interface
        /// </summary>
        public NetworkChangeType Type { get; }
    }
}
