/*
 * Contract giving the recipients and media restriction properties the user chose for the mail.
 */
using Obrabex.Libraries.SwitchPackager.SwitchPackages;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.Collections.Generic;

namespace Obrabex.Libraries.SwitchPackager
{
    public interface IUserChosenMailProperties
    {
        IEnumerable<RecipientInfo> Recipients { get; }

        IMediaRestrictionProperties MediaProperties { get; }
    }
}
