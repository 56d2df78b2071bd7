/*
 * Lists the storage backends a configuration can choose from, each tagged with a Description
 * attribute whose text can be read back at run time.
 */
using System.ComponentModel;

namespace Obrabex.Sdx.Server.Utilities.Config
{
	public enum StorageMode
	{
		/// <summary>
		/// Auto is the first member, so it has the value 0, which an unset field of this enum
		/// holds.
		/// </summary>
		[Description("Automatically guess based on other attributes")]
		Auto,

		[Description("File system directory")]
		Directory,

		[Description("Amazon S3 (or compatible)")]
		S3,

		[Description("Amazon S3 (or compatible) with a local directory cache")]
		S3Directory,

		[Description("")]
		Couchbase,

		[Description("")]
		S3Couchbase,

		[Description("Dual Amazon S3 (or compatible), where one is 'main' storage and one is 'cache'")]
		S3Cache,

		[Description("MongoDB")]
		Mongo,

		[Description("Amazon S3 (or compatible) with MongoDB cache")]
		S3Mongo,

		[Description("Azure blob")]
		Azure,
	}
}
