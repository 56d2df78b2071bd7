/*
 * Supplies web page addresses. Most are relative paths joined with a slash to the current
 * authentication server's UI address, which is read again on each access; the privacy, support and
 * download addresses are fixed strings.
 */
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.Sdx.Common
{
    public static class SwitchUrlHandler
    {
        public static string BuildUrl(string url)
        {
            return string.Format("{0}/{1}", BaseURL, url);
        }


        public static string BaseURL
        {

            get { return AuthServerProfile.Current.AuthenticationServerUI; }
        }

        public static string RegistrationURL
        {
            get { return BuildUrl(@"registration/AccountCreate.aspx"); }
        }

        public static string PrivacyStatmentURL
        {
            // These fixed addresses use no base address, and all except the download address lack
            // a scheme.
            get { return "www.vendor.example/legal"; }
        }

        public static string SupportURL
        {
            get { return "www.vendor.example/support"; }
        }

        public static string DownloadNowUrl
        {
            get { return "http://www.vendor.example/downloadnow"; }
        }

        public static string ResetPasswordURL
        {
            get { return BuildUrl(@"registration/ResetPassword.aspx"); }
        }

        public static string ManageAccountURL
        {
            get { return BuildUrl(@"admin/PersonalDetails.aspx"); }
        }

        public static string BillingURL
        {
            get { return BuildUrl(@"admin/billing/default.aspx"); }
        }
    }
}
