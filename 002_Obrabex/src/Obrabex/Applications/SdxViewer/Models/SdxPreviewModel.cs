/*
 * Immutable holder for the path of the package to preview.
 */
namespace Obrabex.Applications.SdxViewer.Models
{
	internal sealed class SdxPreviewModel
	{
		public string PackagePath { get; }

		public SdxPreviewModel(string packagePath)
		{
			PackagePath = packagePath;
		}
	}
}
