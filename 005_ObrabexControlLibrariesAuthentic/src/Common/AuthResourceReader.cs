/*
 * Reads a text resource embedded in the executing assembly. It turns a relative resource name into
 * the full manifest name and returns the whole content as a string.
 */
namespace Obrabex.ControlLibraries.Authentication.Common
{
	using System.IO;
	using System.Reflection;

	public static class AuthResourceReader
	{
		public static string LoadResource(AuthResource resource)
		{
			return LoadResource(resource.Name);
		}

		private static string LoadResource(string resourceName)
		{
			var assembly = Assembly.GetExecutingAssembly();
			var fullResourceName = FormatResourceName(assembly, resourceName);
			using (var stream = assembly.GetManifestResourceStream(fullResourceName))
			{
				// An unknown resource name yields an empty string instead of an exception.
				if (stream == null)
				{
					return string.Empty;
				}

				using (StreamReader reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}

		private static string FormatResourceName(Assembly assembly, string resourceName)
		{
			// Example: "Resources/error page.html" in assembly Foo becomes
			// "Foo.Resources.error_page.html".
			return assembly.GetName().Name + "." + resourceName.Replace(" ", "_").Replace("\\", ".").Replace("/", ".");
		}
	}
}
