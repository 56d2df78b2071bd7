/*
 * Publishes a MarshalByRefObject type over a .NET Remoting IPC channel. Start builds and registers
 * the channel, then registers T as a well-known service at the given uri, and repeated Start calls
 * do nothing while a channel exists. Stop unregisters the channel and clears it, which lets Start
 * run again.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace Obrabex.Sdx.Common.Interfaces
{
    /// <summary>A remoting service a host publishes: an IPC channel and the type T at ipc://channelName/uri.</summary>
    public abstract class ServiceModuleBase<T> where T : MarshalByRefObject
    {
        private readonly string _channelName;
        private readonly string _uri;
        private readonly bool _ensureSecurity;
        private readonly WellKnownObjectMode _mode;
        private IpcChannel _channel;

        protected ServiceModuleBase(string channelName, string uri, bool ensureSecurity, WellKnownObjectMode mode)
        {
            _channelName = channelName;
            _uri = uri;
            _ensureSecurity = ensureSecurity;
            _mode = mode;
        }

        public void Start()
        {
            if (_channel != null)
                return;
            var properties = new Hashtable();
            properties["portName"] = _channelName;
            properties["name"] = _channelName;
            // Translates the World SID to its local account name, which differs by language, and
            // lets members of that group connect to the pipe.
            properties["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).Value;
            // Clients hand in callback objects by reference, which needs the full filter level; the channel also
            // calls out, to those callbacks.
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            _channel = new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), provider);
            // ensureSecurity is passed on to RegisterChannel as its ensureSecurity argument.
            ChannelServices.RegisterChannel(_channel, _ensureSecurity);
            // The mode decides whether each call gets a new T (SingleCall) or all calls share one
            // (Singleton).
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(T), _uri, _mode);
        }

        public void Stop()
        {
            if (_channel == null)
                return;
            ChannelServices.UnregisterChannel(_channel);
            _channel = null;
        }
    }
}
