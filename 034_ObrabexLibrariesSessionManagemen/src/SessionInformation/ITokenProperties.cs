/*
 * Declares settable token properties: an expiry time, an integer mode and a location string.
 */
using System;

namespace Obrabex.Libraries.SessionManagement.SessionInformation
{
    public interface ITokenProperties
    {
        DateTime Expires { get; set; }
        int Mode { get; set; }
        string Location { get; set; }
    }
}
