/*
 * Contract for obtaining a device cookie string through GetCookie.
 */
namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal interface IDeviceCookieOverrideProvider
    {
        string GetCookie();
    }
}
