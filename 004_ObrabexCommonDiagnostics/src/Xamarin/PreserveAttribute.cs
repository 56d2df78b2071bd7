using System;
using System.Diagnostics;

namespace Obrabex.Common.Diagnostics.Xamarin
{
	/// <summary>
	/// Use to preserve assemblies, fields, methods and classes from the managed linker step
	/// <see href="http://developer.xamarin.com/guides/ios/advanced_topics/linker/#Linker_Per_File_Behaviors"/>
	/// </summary>
	public sealed class	PreserveAttribute : Attribute
	{
		/// <summary>
		/// Apply appropriate linker configuration to all members of a class.
		/// </summary>
		public bool AllMembers;

		/// <summary>
		/// Indicates that a conditional element should be preserved.
		/// </summary>
        public bool Conditional;
	}
}
