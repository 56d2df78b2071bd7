/*
 * Pairs an open attempt's outcome with its decrypted package, which stays null when access fails.
 */
namespace Obrabex.Libraries.Packages.Models;

public class PackageResult
{
  public OpenPackageResult OpenPackageResult { get; set; }
  public DecryptedPackage DecryptedPackage { get; set; }
  public string ViewState { get; set; }
}
