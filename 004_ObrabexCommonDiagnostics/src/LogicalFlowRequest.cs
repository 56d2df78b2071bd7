namespace Obrabex.Common.Diagnostics {
	using System;

	/// <summary>
	/// An identifier that can be used to link together log events across
	/// different servers
	/// </summary>
	[Serializable]
	public class LogicalFlowRequest : ILogicalOperation {

		/// <summary>
		/// A static method to impersonate a flow from the given id and name.
		/// </summary>
		public static LogicalFlowRequest FromName(Guid id, string name) {
			// The name is used as given, with no "#" suffix, and CreatedUtc is the time of this
			// call.
			return new LogicalFlowRequest(id, name, DateTime.UtcNow);
		}

		/// <summary>
		/// A static method to impersonate a flow from the given name.
		/// </summary>
		public static LogicalFlowRequest FromName(string name) {
			return new LogicalFlowRequest(Guid.NewGuid(), name, DateTime.UtcNow);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public LogicalFlowRequest()
			: this((string)null) {
		}

		/// <summary>
		/// Constructor. 
		/// </summary>
		/// <param name="prefix">A string to prepend to this flow's name</param>
		public LogicalFlowRequest(string prefix)
			: this(Guid.NewGuid(), prefix) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">The flow's id</param>
		/// <param name="prefix">A string to prepend to this flow's name</param>
		public LogicalFlowRequest(Guid id, string prefix)
			: this(id, prefix, '-', '_') {
		}

		/// <summary>
		/// There are scenarios (SMTP) where we need to control what special
		/// characters are allowed ('/' means something in emails).
		/// </summary>
		public LogicalFlowRequest(Guid id, string prefix, char plus, char slash) {
			Id = id;
			// Bytes 7 to 15 of the id (9 bytes) encode to exactly 12 Base64 characters with no '='
			// padding. A null prefix leaves the name starting with "#".
			Name = prefix + "#" + Convert.ToBase64String(Id.ToByteArray(), 7, 9).Replace('+', plus).Replace('/', slash);
			CreatedUtc = DateTime.UtcNow;
		}

		private LogicalFlowRequest(Guid id, string name, DateTime created) {
			Id = id;
			Name = name;
			CreatedUtc = created;
		}

		/// <summary>
		/// Gets a unique id for this flow
		/// </summary>
		public Guid Id { get; }

		/// <summary>
		/// Gets a unique name for this flow (id + prefix)
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the creation time of this flow in UTC time
		/// </summary>
		public DateTime CreatedUtc { get; }

	}

}
