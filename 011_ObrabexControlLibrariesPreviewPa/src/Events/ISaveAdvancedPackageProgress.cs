using Obrabex.Libraries.Packages.Models;

namespace Obrabex.ControlLibraries.PreviewPane.Events
{
	/// <summary>
	/// One step of an export from the folder view.
	/// </summary>
	public interface ISaveAdvancedPackageProgress
	{
		string Filename { get; }
		int TotalFiles { get; }
		int CurrentFile { get; }
	}

	/// <summary>
	/// The running state of an export: CurrentFile advances from one file to the next.
	/// </summary>
	public interface ISaveAdvancedPackageProgressInfo
	{
		int TotalFiles { get; }
		OpenPackageContext Context { get; }
		string PathToPackage { get; }
		int CurrentFile { get; set; }
	}
}
