/*
 * A request to write one registry value, either a string or a DWORD, with three callbacks for
 * success, access denied and other failures. The constructor used fixes the kind of value.
 */
using System;

namespace Obrabex.Libraries.Registrar.Requests
{
    /// <summary>
    /// One value to write (a string or a DWORD) and the callbacks that report how the write went.
    /// </summary>
    public sealed class RequestKeyChange
    {
        private readonly Action _onSuccess;
        private readonly Action<Exception> _onAccessDenied;
        private readonly Action<Exception> _onException;

        public string KeyToChange { get; }
        public string ChangeTo { get; }
        public uint ChangeToDword { get; }
        public bool IsString { get; }
        /// <summary>
        /// This flag is derived rather than stored: any request not built by the string constructor
        /// is a DWORD, so exactly one of the two flags is true.
        /// </summary>
        public bool IsDword => !IsString;

        public RequestKeyChange(string keyToChange, string changeTo, Action onSuccess, Action<Exception> onAccessDenied, Action<Exception> onException)
            : this(keyToChange, onSuccess, onAccessDenied, onException)
        {
            ChangeTo = changeTo;
            IsString = true;
        }

        public RequestKeyChange(string keyToChange, uint changeToDword, Action onSuccess, Action<Exception> onAccessDenied, Action<Exception> onException)
            : this(keyToChange, onSuccess, onAccessDenied, onException)
        {
            // Here ChangeTo stays null and IsString stays false; for a string request,
            // ChangeToDword stays 0.
            ChangeToDword = changeToDword;
        }

        private RequestKeyChange(string keyToChange, Action onSuccess, Action<Exception> onAccessDenied, Action<Exception> onException)
        {
            KeyToChange = keyToChange;
            _onSuccess = onSuccess;
            _onAccessDenied = onAccessDenied;
            _onException = onException;
        }

        /// <summary>
        /// A null callback is skipped, so callers pass only the ones they need.
        /// </summary>
        public void OnSuccess() => _onSuccess?.Invoke();
        public void OnAccessDenied(Exception exception) => _onAccessDenied?.Invoke(exception);
        public void OnException(Exception exception) => _onException?.Invoke(exception);
    }
}
