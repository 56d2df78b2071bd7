/*
 * Extension methods that keep wrapper headers and a message id as user properties on an Outlook
 * item and read them back. Setters serialize a header with ToContentString and store it as text,
 * storing null as an empty string. Getters turn a missing, unreadable or empty property into null
 * and otherwise parse a header from the text. Add and Get release the ItemProperties COM reference
 * they receive before returning, and each other method calls at most one of them, so a reference
 * passed in may no longer be usable afterwards.
 */
using System.Runtime.InteropServices;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal static class SwitchItemProperties
    {
        #region Members

        private const string SwitchDecrypted = "Switch-Dec";
        private const string SwitchEncrypted = "Switch-Enc";
        private const string SwitchDraft = "Switch-Draft";
        private const string SwitchMessageId = "Switch-Id";

        #endregion

        #region Public Methods
        /// <summary>
        /// Calls Add for the key without checking for an existing property, then sets the yes/no
        /// value.
        /// </summary>
        public static void Add(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties, string key, bool value)
        {
            itemProperties.Add(key, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olYesNo);
            itemProperties[key].Value = value;
            if (Marshal.IsComObject(itemProperties)) Marshal.ReleaseComObject(itemProperties);
        }

        public static void Add(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties, string key, string value, bool printable = true)
        {
            try
            {
                // The property is added only when it does not exist yet. Any other failure is
                // swallowed, so the value may be left unwritten.
                object existing = null;
                // A lookup that throws is taken to mean the key is absent.
                try { existing = itemProperties[key]; } catch { }
                if (existing == null)
                    itemProperties.Add(key, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText);
                itemProperties[key].Value = value;
                // Only non-printable values go through DisablePrint; SetMessageIdentification is
                // the caller here that asks for this.
                if (printable == false)
                    DisablePrint(itemProperties[key]);
            }
            catch
            {
                // Default no-op
            }
            finally
            {
                if (Marshal.IsComObject(itemProperties)) Marshal.ReleaseComObject(itemProperties);
            }
        }

        /// <summary>
        /// Reads the state through late binding on DispID 107, clears the DirtyFlag bit and writes
        /// the result back, so a state of 5 becomes 1. A failure here lands in Add's catch after
        /// the value is already set.
        /// </summary>
        private static void DisablePrint(object customProperty)
        {
            const long DirtyFlag = 4;
            const string Property = "[DispID=107]";

            var type = customProperty.GetType();
            var propertyState = long.Parse(type.InvokeMember(Property,
                System.Reflection.BindingFlags.GetProperty, null, customProperty, null).ToString());

            propertyState &= ~DirtyFlag; // Clear dirty flag

            var parms = new object[1] { propertyState };

            type.InvokeMember(Property,
                    System.Reflection.BindingFlags.SetProperty, null, customProperty, parms);
        }

        /// <summary>
        /// A lookup or read that fails returns null rather than throwing, and so does a property
        /// whose value is null.
        /// </summary>
        public static object Get(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties, string key)
        {
            try
            {
                var property = itemProperties[key];
                return property?.Value;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (Marshal.IsComObject(itemProperties)) Marshal.ReleaseComObject(itemProperties);
            }
        }

        /// <summary>The wrapper id kept on the item, so wrapping the same item again gives the same id; null when none is stored.</summary>
        public static System.Guid? GetMessageIdentification(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties)
        {
            return System.Guid.TryParse(itemProperties.Get(SwitchMessageId)?.ToString(), out var id) ? id : (System.Guid?)null;
        }

        /// <summary>
        /// Stored as text with printable set to false, and read back by GetMessageIdentification,
        /// which parses it as a Guid.
        /// </summary>
        public static void SetMessageIdentification(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties, System.Guid id)
        {
            itemProperties.Add(SwitchMessageId, id.ToString(), false);
        }

        public static void SetSwitchDraft(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties, DraftSwitchMessge value)
        {
            // When the registry switch is set, nothing is written and the ItemProperties reference
            // is not released.
            if (Registry.DisableSwitchDraftClassification)
                return;

            // A null header writes an empty string, which GetSwitchDraft then reads back as null.
            if (value == null)
                itemProperties.Add(SwitchDraft, string.Empty);
            else
                itemProperties.Add(SwitchDraft, value.ToContentString());
        }

        public static void SetSwitchDecrypted(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties, DecryptedSwitchMessage value)
        {
            if (value == null)
                itemProperties.Add(SwitchDecrypted, string.Empty);
            else
                itemProperties.Add(SwitchDecrypted, value.ToContentString());
        }

        public static void SetSwitchEncrypted(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties, EncryptedSwitchMessage value)
        {
            if (value == null)
                itemProperties.Add(SwitchEncrypted, string.Empty);
            else
                itemProperties.Add(SwitchEncrypted, value?.ToContentString());
        }

        public static DraftSwitchMessge GetSwitchDraft(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties)
        {
            var contentString = itemProperties.Get(SwitchDraft);
            // A null value and an empty string both map to null, so a header cleared by the setter
            // reads back as null; any other text is parsed into a new header.
            return contentString != null && !contentString.ToString().IsNullOrEmpty()
                ? new DraftSwitchMessge(contentString.ToString())
                : null;
        }

        public static DecryptedSwitchMessage GetSwitchDecrypted(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties)
        {
            var contentString = itemProperties.Get(SwitchDecrypted);
            // Uses the same rule as GetSwitchDraft: missing or empty text gives null.
            return contentString != null && !contentString.ToString().IsNullOrEmpty()
                ? new DecryptedSwitchMessage(contentString.ToString())
                : null;
        }

        public static EncryptedSwitchMessage GetSwitchEncrypted(this Microsoft.Office.Interop.Outlook.ItemProperties itemProperties)
        {
            var contentString = itemProperties.Get(SwitchEncrypted);
            return contentString != null && !contentString.ToString().IsNullOrEmpty()
                ? new EncryptedSwitchMessage(contentString.ToString())
                : null;
        }
        #endregion
    }
}
