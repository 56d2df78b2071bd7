/*
 * Entry point for building a package; InvokePostProcess gates BasePackager's final step.
 */
using Obrabex.Libraries.SessionManagement;

namespace Obrabex.Sdx.PackageProcessor
{
	public interface IPackager
	{
		void Process(PackageInfo packageInfo, IPackagerProgress progress, IEsiSession session);

		bool InvokePostProcess { get; set; }
	}
}
