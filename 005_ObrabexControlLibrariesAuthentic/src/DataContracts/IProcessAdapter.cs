/*
 * Exposes a process's main window handle as an IntPtr behind an interface.
 */
namespace Obrabex.ControlLibraries.Authentication.DataContracts
{
	using System;

	public interface IProcessAdapter
	{
        IntPtr MainWindowHandle { get; }
	}
}
