using System;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	/// <summary>
	/// The structs below travel on the bus as D-Bus structures: their public fields, in order.
	/// </summary>
	public struct CoreMessage
	{
		public enum eLevel
		{
			Info,
			Warning,
			Error,
			Critical
		}

		public eLevel Level;
		public string Message;
		/// <summary>
		/// Absolute path of the item the message is about, empty when none.
		/// </summary>
		public string TargetPath;
	}

	public struct TimeStampedMessage
	{
		public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Seconds since EPOCH.
		/// </summary>
		public long TimeStamp;
		public CoreMessage Message;
	}

	public struct DBusItemStatus
	{
		/// <summary>
		/// Names of the SyncStatus and BackupStatus values.
		/// </summary>
		public string Status;
		public string BackupStatus;
		public bool IsPublished;
		public bool CanBePublished;
	}

	/// <summary>
	/// What is left to do: operations and bytes not done yet.
	/// </summary>
	public struct QueueStatus
	{
		public long Downloads;
		public long Uploads;
		public long MiscOperations;
		public long BytesToDownload;
		public long BytesToUpload;
	}

	public struct DBusOperationProgress
	{
		/// <summary>
		/// "Download", "Upload" or "Misc".
		/// </summary>
		public string Kind;
		public long Completed;
		public long Total;
		public long BytesDone;
		public long BytesTotal;
	}

	public struct PublicationDescriptor
	{
		public string AbsolutePath;
		public string Url;
		/// <summary>
		/// Seconds since TimeStampedMessage.EPOCH; -1 when the publication does not end.
		/// </summary>
		public long EndDate;
	}
}
