/*
 * Contract bundling a container, the mail properties the user chose and the DLP response used to
 * build a package.
 */
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.SwitchPackager
{
    public interface IPackageInfoCreationPlan
    {
        IContainer Container { get; }
        IUserChosenMailProperties UserChosenMailProperties { get; }

        IDlpResponse DlpResponse { get; }
    }
}
