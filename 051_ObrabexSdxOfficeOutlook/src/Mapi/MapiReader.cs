/*
 * Reads optional values from an Outlook item's MAPI properties. Each of the three header readers
 * fetches one string property, traces it, and returns it as one header line with a fixed prefix
 * such as "References:". It returns an empty string when the property is missing, empty or
 * unreadable. The reply and forward checks compare the stored email state, which
 * MapiWriter.StoreEmailState writes as a number in text, against the EmailState codes.
 */
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using System;

namespace Obrabex.Sdx.Office.Outlook.Mapi
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    internal static class MapiReader
    {
        public static bool IsReplyPressed(this Outlook.PropertyAccessor propertyAccessor)
        {
            // Both checks read the state afresh from the item on each call.
            return propertyAccessor.RetrieveEmailState() == EmailState.IsReplyPressed;
        }

        public static bool IsForwardPressed(this Outlook.PropertyAccessor propertyAccessor)
        {
            return propertyAccessor.RetrieveEmailState() == EmailState.IsForwardPressed;
        }

        public static string ReadInReplyToHeaders(this Outlook.PropertyAccessor propertyAccessor)
        {
            try
            {
                // A property of a non-string type becomes null here, so the method returns empty
                // without the not-found trace.
                var headerText = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1042001F") as string;

                if (string.IsNullOrEmpty(headerText))
                    return string.Empty;

                Globals.SwitchAddin.Trace(AddinEventIds.InReplyToHeaders, headerText);
                return $"InReplyTo:{headerText}";
            }
            catch (Exception)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.InReplyToHeadersNotFound);
                //The property probably hasn't been set (it's an optional property) - log the error 
                // and ignore as this shouldn't stop us from sending the email:
            }
            return string.Empty;
        }

        public static string ReadReferencesHeaders(this Outlook.PropertyAccessor propertyAccessor)
        {
            try
            {
                var headerText = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1039001F") as string;

                if (string.IsNullOrEmpty(headerText))
                    return string.Empty;

                Globals.SwitchAddin.Trace(AddinEventIds.ReferencesHeaders, headerText);
                return $"References:{headerText}";
            }
            catch (Exception)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.ReferencesHeadersNotFound);
                //The property probably hasn't been set (it's an optional property) - log the error 
                // and ignore as this shouldn't stop us from sending the email:
            }

            return string.Empty;
        }

        public static string ReadAipHeaders(this Outlook.PropertyAccessor propertyAccessor)
        {
            try
            {
                var headerText = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/msip_labels/0x0000001F") as string;

                if (string.IsNullOrEmpty(headerText))
                    return string.Empty;

                Globals.SwitchAddin.Trace(AddinEventIds.AipHeaders, headerText);
                return $"Aip:{headerText}";
            }
            catch (Exception)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.AipHeadersNotFound);
                // No AIP header found, which is fine
            }

            return string.Empty;
        }

        private static int RetrieveEmailState(this Outlook.PropertyAccessor propertyAccessor)
        {
            try
            {

                // The state is stored as text, so "2" parses to 2 and makes IsForwardPressed true.
                return int.Parse((string) propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/emailstate"));
            }
            catch
            {
                // A missing property, non-numeric text, or a null accessor (whose call throws
                // inside this try) all yield 0. That matches no EmailState code, so both checks
                // return false.
                return 0; // Not found - do nothing
            }
        }
    }
}
