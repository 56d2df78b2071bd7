/*
 * Immutable progress record for saving an advanced package, holding the file name, total file
 * count and current file number, all fixed at construction.
 */
namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	internal sealed class SaveAdvancedPackageProgress : ISaveAdvancedPackageProgress
	{
		public SaveAdvancedPackageProgress(string filename, int totalFiles, int currentFile)
		{
			Filename = filename;
			TotalFiles = totalFiles;
			CurrentFile = currentFile;
		}

		public string Filename { get; }
		public int TotalFiles { get; }
		public int CurrentFile { get; }
	}
}
