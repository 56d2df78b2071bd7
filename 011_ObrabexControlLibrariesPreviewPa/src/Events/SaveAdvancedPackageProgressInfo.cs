/*
 * Holds the total file count, open-package context and package path for an advanced-package save;
 * only CurrentFile has a setter, so it can change after construction.
 */
using Obrabex.Libraries.Packages.Models;

namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	internal sealed class SaveAdvancedPackageProgressInfo : ISaveAdvancedPackageProgressInfo
	{
		public SaveAdvancedPackageProgressInfo(int totalFiles, OpenPackageContext context, string pathToPackage)
		{
			TotalFiles = totalFiles;
			Context = context;
			PathToPackage = pathToPackage;
		}

		public int TotalFiles { get; }
		public OpenPackageContext Context { get; }
		public string PathToPackage { get; }
		public int CurrentFile { get; set; }
	}
}
