using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using SfD=System.Diagnostics;

namespace Obrabex.Sdx.Common
{
	#region PackageTaskInfo class

	/// <summary>
	/// Describe a package task
	/// </summary>
	[Serializable]
	public class PackageTaskInfo
	{
		/// <summary>
		/// Construct a package task with the specified upload information specifier
		/// </summary>
		/// <param name="task"></param>
		/// <param name="progress"></param>
		public PackageTaskInfo(PackageTask task, PackageTaskProgress progress)
		{
			// A task is required. Progress may be null, which HasProgress reports.
			if (task == null)
				throw new ArgumentNullException("task");

			Task = task;
			Progress = progress;
		}

		/// <summary>
		/// Get the package task
		/// </summary>
		public PackageTask Task { get; private set; }

		/// <summary>
		/// Get task progress
		/// </summary>
		public PackageTaskProgress Progress { get; private set; }

		/// <summary>
		/// Get or set the task status
		/// </summary>
		public TaskStatus Status { get; set; }

		public bool HasProgress { get { return Progress != null; } }
	}

	#endregion

	#region PackageTask class

	/// <summary>
	/// Describe a package going to be uploaded by the upload system
	/// </summary>
	[Serializable]
	public sealed class PackageTask
	{
		/// <summary>
		/// This allows us to determine if the package was created by the Obrabex client or another SEP compatible client.
		/// </summary>
		public const string PackageIdPropertyName = "sdxPackageId";
		/// <summary>
		/// Both names are user-property keys written onto the Outlook message, and OutlookItemSent
		/// reads the id key back. Renaming them stops earlier tagged messages from matching.
		/// </summary>
		public const string PackageFileNamePropertyName = "sdxPackageFileName";

		/// <summary>
		/// Construct a package task
		/// </summary>
		public PackageTask()
		{
			// The XML serializer calls this constructor and then overwrites the value from
			// createdUtc when loading.
			CreatedUtc = DateTime.UtcNow;
		}

		/// <summary>
		/// Merge media properties with the current recipient details
		/// </summary>
		/// <param name="properties"></param>
		/// <remarks>Properties are only merged if they have a value, i.e, a recpient list with zero entries won't upate while a a list with on item will merge</remarks>
		public void UpdateMediaProperties(MediaProperties properties)
		{
			// If recipient details are set then update the recorded details also
			if (properties.RecipientList != null)
				MediaInfo.Properties.RecipientList = properties.RecipientList;

			// Only update if there is a difference
			if (properties.SecurityLabelId != null)
			{
				// A null incoming label id leaves the recorded label unchanged.
				if (properties.SecurityLabelId != MediaInfo.Properties.SecurityLabelId || properties.SecurityLabelName != MediaInfo.Properties.SecurityLabelName)
				{
					MediaInfo.Properties.SecurityLabelId = properties.SecurityLabelId;
					MediaInfo.Properties.SecurityLabelName = properties.SecurityLabelName;
				}
			}

			// If tags are set then update the recorded tags
			if (properties.TagList != null)
				MediaInfo.Properties.TagList = properties.TagList;

			// A null description leaves the recorded one in place. Null and empty recorded
			// descriptions compare equal, and an empty incoming string replaces a non-empty one.
			if (properties.Description != null)
			{
				/* There is an issue with 0.5.15 and the description field here, even if the description is set in the GUI it is not 
				 * being recorded, neither the text box cannot be removed or reduced  */
				if ((properties.Description ?? string.Empty) != (MediaInfo.Properties.Description ?? string.Empty))
					MediaInfo.Properties.Description = properties.Description;
			}

			// If absolute dates have different values, update them
			if (!IsApproximatelyEquals(properties.NotAfterUtc, MediaInfo.Properties.NotAfterUtc))
				MediaInfo.Properties.NotAfterUtc = properties.NotAfterUtc;

			// Unlike the fields above, dates are always compared, so a null incoming date clears a
			// recorded date.
			if (!IsApproximatelyEquals(properties.NotBeforeUtc, MediaInfo.Properties.NotBeforeUtc))
				MediaInfo.Properties.NotBeforeUtc = properties.NotBeforeUtc;

		}

		/// <summary>
		/// Null matches only null. Two dates match when they are at most one second apart; for
		/// example, 10:00:00.2 and 10:00:01.1 differ by 0.9 s and match. DateTime.Subtract ignores
		/// Kind.
		/// </summary>
		static bool IsApproximatelyEquals(DateTime? dt1, DateTime? dt2)
		{
			if (dt1.HasValue != dt2.HasValue)
				return false;

			// both null then they are the same
			if (!dt1.HasValue)
				return true;

			// I do not like doing equals on a date like this but imprecision on the XML serialiser
			// causes the dates to be different by a fraction of a second so ignore anything that
			// different by up to 1 second, pfft
			if (Math.Abs(dt1.Value.Subtract(dt2.Value).TotalSeconds) > 1)
				return false;

			return true;
		}

		/// <summary>
		/// Identity is the media guid alone, and GetHashCode uses the same guid. MediaInfo and its
		/// Id must be set on both sides.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as PackageTask;
			if (other == null)
				return false;

			return MediaInfo.Id.MediaGuid.Equals(other.MediaInfo.Id.MediaGuid);
		}

		public override int GetHashCode()
		{
			return MediaInfo.Id.MediaGuid.GetHashCode();
		}

		public override string ToString()
		{
			// A null UploadInfo prints "none". A set UploadInfo needs Location and Server.
			return string.Format("id={0} location={1}", MediaInfo.Id.MediaGuid.ToString(), UploadInfo != null ? UploadInfo.Location.Server.UriString : "none");
		}

		/// <summary>
		/// The creation time of this task
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("createdUtc")]
		public DateTime CreatedUtc { get; set; }

		/// <summary>
		/// Get or set the task media information
		/// </summary>
		[System.Xml.Serialization.XmlElement("mediaInfo")]
		public MediaInfo MediaInfo { get; set; }

		/// <summary>
		/// Get or set the task upload information
		/// </summary>
		[System.Xml.Serialization.XmlElement("uploadInfo")]
		public PackageUploadInfo UploadInfo { get; set; }

		/// <summary>
		/// Shortcut to get the task id
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Guid Id { get { return MediaInfo.Id.MediaGuid; } }
	}

	#endregion

	#region PackageUploadInfo class

	/// <summary>
	/// Describes the upload of a package
	/// </summary>
	[Serializable]
	public sealed class PackageUploadInfo
	{
		/// <summary>
		/// The XML serializer requires a public parameterless constructor.
		/// </summary>
		public PackageUploadInfo() { }
		/// <summary>
		/// Source file to upload
		/// </summary>
		public string SourceFile { get; set; }

		/// <summary>
		/// Upload location specifier
		/// </summary>
		public UploadLocation Location { get; set; }

		/// <summary>
		/// Upload mechanism
		/// </summary>
		public DataExchangeMechanism DataExchangeMechanism { get; set; }

		/// <summary>
		/// Get or set the parts that form all upload information
		/// </summary>
		public UploadPart[] Parts { get; set; }
	}

	#endregion

	#region TaskStatus class

	/// <summary>
	/// Indicates the task status
	/// </summary>
	[Serializable]
	public class TaskStatus : System.Xml.Serialization.IXmlSerializable
	{
		/// <summary>
		/// Code and SubCode have private setters, but ReadXml overwrites them during
		/// deserialization.
		/// </summary>
		public StatusCode Code { get; private set; }
		public StatusSubCode SubCode { get; private set; }
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Upload related status information
		/// </summary>
		public static TaskStatus UploadPending = new TaskStatus(StatusCode.Upload, StatusSubCode.Pending);
		public static TaskStatus UploadProcessing = new TaskStatus(StatusCode.Upload, StatusSubCode.Processing);
		public static TaskStatus UploadFailed = new TaskStatus(StatusCode.Upload, StatusSubCode.Failed);
		public static TaskStatus UploadCancelled = new TaskStatus(StatusCode.Upload, StatusSubCode.Cancelled);

		/// <summary>
		/// Registration related status information
		/// </summary>
		public static TaskStatus RegistrationPending = new TaskStatus(StatusCode.Registration, StatusSubCode.Pending);
		public static TaskStatus RegistrationProcessing = new TaskStatus(StatusCode.Registration, StatusSubCode.Processing);
		public static TaskStatus RegistrationFailed = new TaskStatus(StatusCode.Registration, StatusSubCode.Failed);
		public static TaskStatus RegistrationCancelled = new TaskStatus(StatusCode.Registration, StatusSubCode.Cancelled);

		/// <summary>
		/// Complete
		/// </summary>
		public static TaskStatus Complete = new TaskStatus(StatusCode.Complete, StatusSubCode.None);

		/// <summary>
		/// Package removed
		/// </summary>
		public static TaskStatus Removed = new TaskStatus(StatusCode.Removed, StatusSubCode.None);

		/// <summary>
		/// Construct an unknown status code
		/// </summary>
		public TaskStatus()
			: this(StatusCode.Unknown, StatusSubCode.None)
		{
		}

		/// <summary>
		/// Construct a task status
		/// </summary>
		/// <param name="code"></param>
		/// <param name="subCode"></param>
		public TaskStatus(StatusCode code, StatusSubCode subCode)
		{
			Code = code;
			SubCode = subCode;
		}

		/// <summary>
		/// IXmlSerializable allows null here.
		/// </summary>
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Expects the code and subCode attributes to hold enum member names, as WriteXml writes
		/// them. A missing or unknown name makes Enum.Parse throw.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			Code = (StatusCode)Enum.Parse(typeof(StatusCode), reader["code"]);
			SubCode = (StatusSubCode)Enum.Parse(typeof(StatusSubCode), reader["subCode"]);
			ErrorMessage = reader["errorMessage"];
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteAttributeString("code", Code.ToString());
			writer.WriteAttributeString("subCode", SubCode.ToString());
			writer.WriteAttributeString("errorMessage", ErrorMessage);
		}

		public override string ToString()
		{
			// For example, "Upload:Pending".
			return string.Format("{0}:{1}", Code.ToString(), SubCode.ToString());
		}
	}

	#endregion
}
