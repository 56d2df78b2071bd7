/*
 * Extends the encrypted header with one numeric sensitivity field and adds no other state.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Headers
{
    internal sealed class DecryptedSwitchMessage : EncryptedSwitchMessage
    {
        private const string SensitivityField = "sensitivity";

        public DecryptedSwitchMessage()
            : base(string.Empty)
        {
        }

        public DecryptedSwitchMessage(string body)
            : base(body)
        {
        }

        /// <summary>
        /// Any exception from GetFieldAsLong is swallowed and turned into null, so callers see only
        /// a value or null and never the cause.
        /// </summary>
        public long? Sensitivity
        {
            get
            {
                try
                {
                    return GetFieldAsLong(SensitivityField);
                }
                catch
                {
                    // Default Value
                }

                return null;
            }
            set { SetField(SensitivityField, value); }
        }
    }
}
