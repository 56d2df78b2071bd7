/*
 * Serializable pair of a file's name and its source location.
 */
namespace Obrabex.Sdx.PackageProcessor
{
  [System.Serializable]
  public class SourceFile
  {
    public string Name { get; set; }
    public string SourceLocation { get; set; }
  }
}
