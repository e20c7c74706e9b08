using System;
using System.Collections.Generic;
using System.Linq;
using DBus;
using Telmeria.Sysatia.Interface.Constant;
using Telmeria.Sysatia.Sync.AI.Publication;
using Telmeria.Sysatia.Sync.ViewModel;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	/// <summary>
	/// The logged account: its synchronized folder, publications and backups. Each backup is a
	/// child object under DBusBackup.PATH_PARENT.
	/// </summary>
	[ExportInterfaceMembersOnly]
	public class DBusAccountIPC : DBusProperties, IDBusAccount, IDisposable
	{
		public const string OBJECT_PATH = "/com/sysatia/Account";
		const string INTERFACE = "com.sysatia.account";

		readonly CommonIPC _common = new CommonIPC();
		/// <summary>
		/// One bus object per backup of the account.
		/// </summary>
		readonly Dictionary<BackupDir, DBusBackup> _backups = new Dictionary<BackupDir, DBusBackup>();
		DBusRegistration _registration;
		Bus _bus;

		public event ItemChangedCallback ItemChanged;

		public DBusAccountIPC()
		{
			RegisterThis();
		}

		/// <summary>
		/// Registers this object and every backup object on the bus.
		/// </summary>
		internal void Register(Bus bus)
		{
			Dispose();
			_registration = bus.RegisterWithHandle(new ObjectPath(OBJECT_PATH), this);
			lock (_backups) {
				_bus = bus;
				foreach (var backup in _backups.Values)
					RegisterBackup(backup);
			}
		}

		/// <summary>
		/// Unregisters this object and the backup objects.
		/// </summary>
		public void Dispose()
		{
			lock (_backups) {
				_bus = null;
				foreach (var backup in _backups.Values)
					backup.Dispose();
			}
			if (_registration != null) {
				_registration.Dispose();
				_registration = null;
			}
		}

		/// <summary>
		/// Follows the backups of the account: one DBusBackup is created, updated and removed with
		/// each of them.
		/// </summary>
		public void ListenCore()
		{
			Model.Instance.PathController.ContainersChanged += (s, e) => UpdateBackups();
			UpdateBackups();
		}

		void UpdateBackups()
		{
			var current = Model.Instance.PathController.Backups.ToList();
			lock (_backups) {
				// Removed first: a reloaded backup gets a new object at the same path.
				foreach (var gone in _backups.Keys.Except(current).ToList()) {
					_backups[gone].Dispose();
					_backups.Remove(gone);
				}
				foreach (var backup in current.Except(_backups.Keys).ToList()) {
					var dbusBackup = new DBusBackup(backup.Name);
					backup.PropertyChanged += (s, e) => OnBackupChanged(dbusBackup, e.PropertyName);
					_backups.Add(backup, dbusBackup);
					RegisterBackup(dbusBackup);
				}
			}
		}

		void RegisterBackup(DBusBackup backup)
		{
			if (_bus == null)
				return;
			try {
				backup.Register(_bus);
			} catch (Exception ex) {
				// Two backups whose names give the same object path: the second one is not served.
				Telmeria.Utility.Log.Main.Warn("Cannot register backup object: {0}", ex.Message);
			}
		}

		void OnBackupChanged(DBusBackup backup, string propertyName)
		{
			switch (propertyName) {
			case "DisplayName":
				propertyName = "Name";
				break;
			case "IsWorking":
				propertyName = "BackupInProgress";
				break;
			case "DeletedFileHandling":
				propertyName = "DeletePolicy";
				break;
			}
			backup.OnPropertyChanged(propertyName);
		}

		public void RaiseItemChangedEvent(string absolutePath)
		{
			ItemChanged?.Invoke(absolutePath);
		}

		/// <summary>
		/// Published through PropertiesChanged when synchronization becomes active or inactive.
		/// </summary>
		internal bool IsActive
		{
			set
			{
				RaisePropertiesChanged(INTERFACE, new Dictionary<string, object> { { "IsActive", value } });
			}
		}

		static void CheckLogged()
		{
			if (!Model.Instance.IsLogged)
				throw new InvalidOperationException("No account is logged in.");
		}

		static SynchronizedDir DefaultHub
		{
			get
			{
				return Model.Instance.PathController.GetSynchronizedDirByName("default");
			}
		}

		/// <summary>
		/// Points the default hub to the folder, or disables it when the folder is null, "none" or
		/// empty.
		/// </summary>
		internal static void SetSynchronizedDir(string path)
		{
			var hub = DefaultHub;
			try {
				if (string.IsNullOrEmpty(path) || path == "none") {
					hub.IsActive = false;
				} else {
					if (!System.IO.Path.IsPathRooted(path))
						throw new ArgumentException("Path must be absolute", "path");
					hub.LocalPath = RootPathController.NormalizedPath(path);
					hub.IsActive = true;
				}
				hub.Save();
			} catch (RootPathController.NestedSyncException ex) {
				// dbus-sharp names an error after its exception's type, and the bus refuses the name
				// of a nested type.
				throw new ArgumentException(ex.Message, "path");
			}
		}

		/// <summary>
		/// Runs a publication call, which fails when the core reports another outcome than the
		/// expected one.
		/// </summary>
		static void Publication(Action call, PublicationEventKind expected)
		{
			var outcome = PublicationEventKind.Error;
			EventHandler<PublicationEventArgs> onOutcome = (s, e) => outcome = e.Kind;
			Model.Instance.Publication.PublicationEvent += onOutcome;
			try {
				call();
			} finally {
				Model.Instance.Publication.PublicationEvent -= onOutcome;
			}
			if (outcome != expected)
				throw new InvalidOperationException("The publication failed: " + outcome);
		}

		static AI.SynchronizationStatus SynchronizationStatus
		{
			get
			{
				var proxy = Model.Instance.ApiProxy;
				return (proxy == null ? null : proxy.GetSynchronizationStatus()) ?? new AI.SynchronizationStatus();
			}
		}

		#region IDBusAccount implementation

		public DBusItemStatus GetItemStatus(string absolutePath)
		{
			var status = _common.GetItemStatus(absolutePath);
			return new DBusItemStatus {
				Status = status.Status.ToString(),
				BackupStatus = status.BackupStatus.ToString(),
				IsPublished = status.IsPublished,
				CanBePublished = status.CanBePublished
			};
		}

		public QueueStatus QueueStatus
		{
			get
			{
				var status = SynchronizationStatus;
				return new QueueStatus {
					Downloads = status.TotalDownloads - status.CompletedDownloads,
					Uploads = status.TotalUploads - status.CompletedUploads,
					MiscOperations = status.TotalMiscOperations - status.CompletedMiscOperations,
					BytesToDownload = status.TotalBytesToDownload - status.BytesDownloaded,
					BytesToUpload = status.TotalBytesToUpload - status.BytesUploaded
				};
			}
		}

		public DBusOperationProgress[] RunningOperations
		{
			get
			{
				var status = SynchronizationStatus;
				return new [] {
					new DBusOperationProgress { Kind = "Download", Completed = status.CompletedDownloads, Total = status.TotalDownloads,
						BytesDone = status.BytesDownloaded, BytesTotal = status.TotalBytesToDownload },
					new DBusOperationProgress { Kind = "Upload", Completed = status.CompletedUploads, Total = status.TotalUploads,
						BytesDone = status.BytesUploaded, BytesTotal = status.TotalBytesToUpload },
					new DBusOperationProgress { Kind = "Misc", Completed = status.CompletedMiscOperations, Total = status.TotalMiscOperations }
				}.Where(o => o.Completed < o.Total).ToArray();
			}
		}

		public PublicationDescriptor[] PublishedFiles
		{
			get
			{
				if (!Model.Instance.IsLogged)
					return new PublicationDescriptor[0];
				return Model.Instance.Publication.PublishedFiles.Select(p => new PublicationDescriptor {
					AbsolutePath = p.AbsolutePath,
					Url = p.Url ?? string.Empty,
					EndDate = p.EndDate == null ? -1 : (long)(p.EndDate.Value.ToUniversalTime() - TimeStampedMessage.EPOCH).TotalSeconds
				}).ToArray();
			}
		}

		/// <summary>
		/// Empty when the item is not published.
		/// </summary>
		public string GetPublishUrl(string absolutePath)
		{
			CheckLogged();
			return _common.GetPublishUrl(absolutePath) ?? string.Empty;
		}

		public void Logout()
		{
			CheckLogged();
			Model.Instance.Disconnect();
		}

		public string Account
		{
			get
			{
				return Model.Instance.IsLogged ? Model.Instance.CurrentAccount.Email : string.Empty;
			}
		}

		/// <summary>
		/// Empty when the synchronized folder is disabled; "none" or empty disables it.
		/// </summary>
		public string SynchronizedDir
		{
			get
			{
				if (!Model.Instance.IsLogged)
					return string.Empty;
				var hub = DefaultHub;
				return hub.IsActive ? hub.LocalPath : string.Empty;
			}
			set
			{
				CheckLogged();
				SetSynchronizedDir(value);
				RaisePropertiesChanged(INTERFACE, "SynchronizedDir");
			}
		}

		/// <summary>
		/// Folders of the synchronized folder, relative to it, that are not synchronized.
		/// </summary>
		public string[] ExcludedFolders
		{
			get
			{
				if (!Model.Instance.IsLogged)
					return new string[0];
				return DefaultHub.UserFilters.ExcludedFolders.ToArray();
			}
			set
			{
				CheckLogged();
				var hub = DefaultHub;
				hub.UserFilters.ExcludedFolders = value.ToList();
				hub.Save();
				Model.Instance.TriggerSynchronization();
				RaisePropertiesChanged(INTERFACE, "ExcludedFolders");
			}
		}

		public void SynchronizeNow()
		{
			CheckLogged();
			Model.Instance.ApiProxy.SynchronizeNow();
		}

		/// <summary>
		/// Publishes for the given number of days.
		/// </summary>
		public void PublishWithDuration(string absolutePath, int duration)
		{
			CheckLogged();
			if (duration <= 0)
				throw new ArgumentException("The duration must be a positive number of days.", "duration");
			Publication(() => Model.Instance.Publication.WebPublish(absolutePath, duration), PublicationEventKind.Published);
		}

		public void Publish(string absolutePath)
		{
			CheckLogged();
			Publication(() => _common.Publish(absolutePath), PublicationEventKind.Published);
		}

		public void Unpublish(string absolutePath)
		{
			CheckLogged();
			Publication(() => _common.Unpublish(absolutePath), PublicationEventKind.Unpublished);
		}

		public void SetPauseState(bool paused)
		{
			CheckLogged();
			Model.Instance.StateManager.IsPaused = paused;
		}

		public long TotalBytes
		{
			get
			{
				var quota = Model.Instance.CurrentQuota;
				return quota == null ? 0 : quota.Total;
			}
		}

		public long UsedBytes
		{
			get
			{
				var quota = Model.Instance.CurrentQuota;
				return quota == null ? 0 : quota.Used;
			}
		}

		/// <summary>
		/// An empty name gives the folder's name; an empty frequency gives Monthly.
		/// </summary>
		public void CreateBackup(string path, string name, string frequency, int versionsKept, bool keepDeletedFiles)
		{
			CheckLogged();
			DBusBackup.CheckBackupPath(path);
			path = RootPathController.NormalizedPath(path);
			if (string.IsNullOrEmpty(name))
				name = System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
			var backupFrequency = string.IsNullOrEmpty(frequency) ? BackupFrequency.Monthly
				: (BackupFrequency)Enum.Parse(typeof(BackupFrequency), frequency, true);
			var backup = Model.Instance.PathController.CreateBackup(path, name, backupFrequency, versionsKept,
				keepDeletedFiles ? BackupDeletedFilesHandling.Keep : BackupDeletedFilesHandling.Delete);
			Model.Instance.QueueSynchronization(backup.File);
		}

		#endregion
	}
}
