/*
 * Runs at container start-up and uses the device id setting to decide where the cookie comes from
 * before passing it to the server profile. "profile" selects the file store and "registry" the
 * current-user switch, both compared ignoring case, while a value starting with "$" is itself the
 * cookie. Any other value, including null or empty, leaves the profile untouched. The file and
 * registry paths create and save a new GUID only when their store is empty, so later starts reuse
 * it.
 */
using Autofac;
using System;

namespace Obrabex.ControlLibraries.Authentication.Cookies

{ 
    internal class RegisterDeviceCookie : IStartable
    {
        private readonly ICookieFileWriter _cookieFileWriter;
        private readonly ICookieRegistrar _cookieRegistrar;
        private readonly ICookieServerProfile _cookieServerProfile;
        private readonly IDeviceIdProvider _deviceIdProvider;

        public RegisterDeviceCookie(ICookieFileWriter cookieFileWriter, ICookieRegistrar cookieRegistrar,
            ICookieServerProfile cookieServerProfile, IDeviceIdProvider deviceIdProvider)
        {
            _cookieFileWriter = cookieFileWriter;
            _cookieRegistrar = cookieRegistrar;
            _cookieServerProfile = cookieServerProfile;
            _deviceIdProvider = deviceIdProvider;
        }

        public void Start()
        {
            var deviceId = _deviceIdProvider.GetDeviceId();

            if (string.IsNullOrEmpty(deviceId))
            {
                return;
            }
            // Example: "Registry" still reaches the registry branch, while "files" matches no
            // branch and nothing is configured.
            if (deviceId.Equals("profile", StringComparison.OrdinalIgnoreCase))
            {
                ConfigureFromProfile();
            }
            else if (deviceId.Equals("registry", StringComparison.OrdinalIgnoreCase))
            {
                ConfigureFromRegistry();
            }
            else if (deviceId.StartsWith("$"))
            {
                // The whole id, "$" included, becomes the cookie: "$abc" configures "$abc".
                ConfigureForValue(deviceId);
            }
        }

        private void ConfigureFromProfile()
        {
            // Read cookie from file, if not exists, create new cookie value and save it to file
            var value = _cookieFileWriter.Read();
            if (string.IsNullOrEmpty(value))
            {
                value = _deviceIdProvider.Create();
                // Saving the new value here is what lets the next start read back the same cookie.
                _cookieFileWriter.Write(value);
            }
            _cookieServerProfile.Configure(value);
        }

        private void ConfigureFromRegistry()
        {
            // Read cookie from registry, if not exists, create new cookie value and save it to registry
            var value = _cookieRegistrar.Read();
            if (string.IsNullOrEmpty(value))
            {
                value = _deviceIdProvider.Create();
                _cookieRegistrar.Write(value);
            }

            _cookieServerProfile.Configure(value);
        }

        private void ConfigureForValue(string value)
        {
            _cookieServerProfile.Configure(value);
        }
    }
}
