using System;
using System.Diagnostics;
using System.Reflection;

namespace Obrabex.Sdx.Common
{
	/// <summary>
	/// Describe an app that has registered itself with the system tray 
	/// </summary>
	[Serializable]
	public class RegisteredApp
	{
		/// <summary>
		/// Captures the calling process at construction: a new random registration id, the entry
		/// assembly name and the process id. GetEntryAssembly must not return null here.
		/// </summary>
		public RegisteredApp(ISystemTrayNotification callBack)
		{
			Callback = callBack;
			AssemblyName = Assembly.GetEntryAssembly().FullName;
			Id = Guid.NewGuid();
			ProcessId = Process.GetCurrentProcess().Id;
		}

		/// <summary>
		/// Get a reference to the callback interface wrapper
		/// </summary>
		public ISystemTrayNotification Callback { get; private set; }

		/// <summary>
		/// Get the registration id
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// Get or set if registration can be removed
		/// </summary>
		public bool CanRemove { get; set; }

		/// <summary>
		/// Get the originator assembly
		/// </summary>
		public string AssemblyName { get; private set; }

		/// <summary>
		/// Get the process id
		/// </summary>
		public int ProcessId { get; private set; }

		public override string ToString()
		{
			return string.Format("id={0} assembly={1}", Id, AssemblyName);
		}
	}
}
