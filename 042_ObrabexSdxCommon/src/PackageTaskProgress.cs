using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Obrabex.Sdx.Common
{
	/// <summary>
	/// Describe progress of an upload package
	/// </summary>
	[Serializable]
	public sealed class PackageTaskProgress : INotifyPropertyChanged
	{
		TimeSpan? _runningTime;
		long? _bytesDone;

		/// <summary>
		/// Get or set the task id
		/// </summary>
		[XmlElement("id")]
		public Guid TaskId { get; set; }

		/// <summary>
		/// Get or set the total number of bytes to upload
		/// </summary>
		[XmlElement("total")]
		public long TotalBytes { get; set; }

		/// <summary>
		/// Get or set the number of bytes uploaded
		/// </summary>
		/// <remarks>Setting this value triggers property change event</remarks>
		[XmlElement("done")]
		public long? DoneBytes
		{
			get { return _bytesDone; }
			set
			{
				// A value above TotalBytes is stored as TotalBytes, so TotalBytes must be set
				// first. An unchanged value raises no event.
				if (_bytesDone != value)
				{
					if (value > TotalBytes)
						_bytesDone = TotalBytes;
					else
						_bytesDone = value;

					OnPropertyChanged("DoneBytes");
				}
			}
		}

		/// <summary>
		/// Get or set the state
		/// </summary>
		[XmlElement("state")]
		public PackageTaskState State { get; set; }

		/// <summary>
		/// Get or set the type of task described
		/// </summary>
		[XmlElement("type")]
		public PackageProgressType Type { get; set; }

		/// <summary>
		/// Get the running time of this task
		/// </summary>
		[XmlIgnore]
		public TimeSpan? Running { get { return _runningTime; } }

		/// <summary>
		/// Get or set the bytes offset at start of this task
		/// </summary>
		[XmlIgnore]
		public long StartOffset { get; set; }

		/// <summary>
		/// Get or set some additional detail on the task progress
		/// </summary>
		[XmlIgnore]
		public string Information { get; set; }

		/// <summary>
		/// Construct a task progress object
		/// </summary>
		public PackageTaskProgress() { }

		/// <summary>
		/// Construct a task progress object
		/// </summary>
		/// <param name="type"></param>
		public PackageTaskProgress(PackageProgressType type)
		{
			Type = type;
		}

		public void Update(long total, long done, long offset, TimeSpan? runningTime)
		{
			Update(total, done, offset, runningTime, true);
		}

		/// <summary>
		/// Update upload task information
		/// </summary>
		/// <param name="total"></param>
		/// <param name="done"></param>
		/// <param name="runningTime"></param>
		/// <param name="fireChangeEvent"></param>
		public void Update(long total, long done, long offset, TimeSpan? runningTime, bool fireChangeEvent)
		{
			// TotalBytes is assigned before DoneBytes so that the clamp uses the new total. Any
			// done above zero counts as Running.
			TotalBytes = total;
			StartOffset = offset;
			DoneBytes = done;
			State = done > 0 ? PackageTaskState.Running : PackageTaskState.Waiting;
			_runningTime = runningTime;
		}

		/// <summary>
		/// Get upload rate
		/// </summary>
		public double? BytesPerSecond
		{
			get
			{
				// Calculate the upload rate, it makes no sense if the 
				// running time is zero
				if (Running == null)
					return null;

				double seconds = Running.Value.TotalSeconds;
				// Only bytes sent in this run count. For example, done 600, offset 200 and 40 s
				// give 400 / 40 = 10 bytes per second.
				long bytes = DoneBytes != null ? DoneBytes.Value - StartOffset : 0;

				// If we have no time or bytes don't divide
				if (seconds <= 0 || bytes <= 0)
					return null;

				return bytes / seconds;
			}
		}

		/// <summary>
		/// Get the estimated remaining 
		/// </summary>
		public TimeSpan? GetRemaining()
		{
			if (BytesPerSecond == null || DoneBytes == null)
				return null;

			// For example, total 1000, done 600 and a rate of 10 give 40 s.
			return TimeSpan.FromSeconds((TotalBytes - DoneBytes.Value) / BytesPerSecond.Value);
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Excluded from binary serialization so that subscribers are not serialized along with the
		/// progress.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
