using Obrabex.Libraries.Packages.Models;

namespace Obrabex.ControlLibraries.PreviewPane.Models
{
    /// <summary>
    /// Outcome of opening a package, handed to the control; UserPrincipalName is the package creator's.
    /// </summary>
    public sealed class InformDecryptionCompleteModel
    {
        public bool Success { get; set; }
        public string UserPrincipalName { get; set; }
        public PackageResult PackageResult { get; set; }
    }
}
