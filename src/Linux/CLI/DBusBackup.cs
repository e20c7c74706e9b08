/*
 * Exposes one backup container over D-Bus. The container is looked up by the name given at
 * construction on every access, so each property reads live model state. Setters require a backup
 * owned by this machine, and every action first requires the state manager to be at least Started.
 * Register publishes the object under a path derived from the display name and drops any earlier
 * registration; Dispose drops it too. OnPropertyChanged forwards change notices only for names
 * that are properties of IDBusBackup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBus;
using Telmeria.Sysatia.Interface;
using Telmeria.Sysatia.Sync.Library.Interface.PlatformSpecific;
using Telmeria.Sysatia.Sync.Miscellaneous;
using System.Text.RegularExpressions;
using System.Threading;
using Telmeria.Sysatia.Interface.Constant;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	[ExportInterfaceMembersOnly]
	public class DBusBackup : DBusProperties, IDBusBackup, IDisposable
	{
		public const string PATH_PARENT = "/com/sysatia/Backup";

		readonly string _name;
		IDisposable _registration;

		public DBusBackup(string name)
		{
			RegisterThis();
			_name = name;
		}

		/// <summary>
		/// Requires an absolute path that exists and is a directory; each failed check throws
		/// ArgumentException.
		/// </summary>
		internal static void CheckBackupPath(string path)
		{
			if(!System.IO.Path.IsPathRooted(path))
				throw new ArgumentException("Path must be absolute", "path");

			var info = PlatformManager.Instance.FileSystem.Info(path);
			if (!info.Exists)
				throw new ArgumentException($"The directory {path} does not exists.");
			if(!info.Folder)
				throw new ArgumentException($"The path {path} does not refer to a directory.");
		}

		private void CheckNotPaused()
		{
			// Any state ordered before Started is rejected.
			if (Model.Instance.StateManager.CurrentState < StateManager.State.Started)
				throw new InvalidOperationException("This action is allowed only when sysaTia is active.");
		}

		BackupDir Handle 
		{ 
			get 
			{ 
				// The lookup runs on every access; the cast throws if the named container is not a
				// BackupDir.
				return (BackupDir)Model.Instance.PathController.GetContainerByName(this._name);
			}
		}

		BackupDir GetOwnedHandle()
		{
			var handle = Handle;
			if(!handle.Owned)
				throw new InvalidOperationException("The backup must be owned to change it.");
			return handle;
		}

		internal void Register(DBus.Bus bus)
		{
			// Drops any earlier registration, so calling Register again re-registers instead of
			// leaving the old path registered.
			Dispose();
			// Every character outside letters, digits and underscore becomes an underscore, e.g.
			// display name "My Photos-2" gives "/com/sysatia/Backup/My_Photos_2".
			var path = new ObjectPath(PATH_PARENT + "/" + Regex.Replace(Handle.DisplayName, "[^a-zA-Z0-9_]", "_"));
			_registration = bus.RegisterWithHandle(path, this);
		}

		internal void OnPropertyChanged(string propName)
		{
			// The reflection check skips model property names that are not part of the D-Bus
			// interface.
			if (typeof(IDBusBackup).GetProperty(propName) != null)
				this.RaisePropertiesChanged("com.sysatia.backup", propName);
		}

		#region IDisposable implementation

		public void Dispose()
		{
			if(_registration != null)
			{
				_registration.Dispose();
				_registration = null;
			}
		}

		#endregion

		#region IDbusBackup implementation

		public string Name 
		{ 
			get 
			{ 
				return Handle.DisplayName;
			}
		}

		public bool Owned
		{
			get
			{
				return Handle.Owned;
			}
		}

		public bool BackupInProgress
		{
			get
			{
				return Handle.IsWorking;
			}
		}

		public long LastBackup 
		{
			get
			{
				var val = Handle.LastBackup;
				// Whole seconds since TimeStampedMessage.EPOCH (the cast truncates fractions), or
				// -1 when no backup time is recorded.
				return val == null ? -1 : (long)(val.Value - TimeStampedMessage.EPOCH).TotalSeconds;
			}
		}

		public long Size 
		{ 
			get 
			{ 
				// Blocks the D-Bus caller until the statistics task finishes.
				var task = Handle.GetStatistics(CancellationToken.None); 
				task.Wait(); 
				if(task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
					return task.Result.BytesUsed;
				else
					return 0;
			}
		}

		public string Frequency 
		{ 
			get 
			{ 
				return Handle.Frequency.ToString();
			} 
			set 
			{ 
				// Parsing ignores case; a string matching no BackupFrequency name makes Enum.Parse
				// throw ArgumentException.
				GetOwnedHandle().Frequency = 
					(BackupFrequency)Enum.Parse(
						typeof(BackupFrequency), value, true);
			}
		}

		public string DeletePolicy 
		{
			get 
			{ 
				return Handle.DeletedFileHandling.ToString(); 
			}
			set 
			{ 
				GetOwnedHandle().DeletedFileHandling = 
					(BackupDeletedFilesHandling)Enum.Parse(
						typeof(BackupDeletedFilesHandling), value, true);
			}
		}

		public int VersionsKept 
		{ 
			get 
			{ 
				return Handle.VersionsKept;
			} set 
			{ 
				GetOwnedHandle().VersionsKept = value;
			} 
		}

		public string LocalPath 
		{ 
			get 
			{ 
				// Unowned backups report an empty string rather than a path.
				return Owned ? Handle.LocalPath : String.Empty;
			} set 
			{ 
				// The path is validated before ownership is checked, so an invalid path throws
				// ArgumentException even for an unowned backup.
				CheckBackupPath(value);
				var handle = Handle;
				if(handle.Owned)
				{
					handle.LocalPath = value;
					handle.Save();
				}
				else
				{
					throw new InvalidOperationException("Backup is not attached to this computer.");
				}
			}
		}

		public void AttachToThisComputer(string localPath)
		{
			CheckNotPaused();
			CheckBackupPath(localPath);
			Model.Instance.PathController.AttachBackupToCurrentComputer(Handle, localPath, CancellationToken.None);
			Model.Instance.QueueSynchronization(Handle.File);
		}

		public void BackupNow()
		{
			CheckNotPaused();
			Model.Instance.QueueSynchronization(GetOwnedHandle().File);
			Model.Instance.TriggerSynchronization();
		}

		public void DownloadInto(string localPath)
		{
			CheckNotPaused();
			// A missing target is accepted; an existing one must be an empty directory.
			IFileInfo info = PlatformManager.Instance.FileSystem.Info(localPath);
			if(info.Exists)
			{
				if(! info.Folder)
					throw new ArgumentException($"The path {localPath} does not refer to a directory.", "localPath");
				if(PlatformManager.Instance.FileSystem.List(localPath).Count() > 0)
					throw new ArgumentException($"The path {localPath} must be empty.", "localPath");
			}

			// The path is normalized before it is handed to the model.
			Model.Instance.DownloadBackup(Handle, RootPathController.NormalizedPath(localPath));
		}

		public void Delete()
		{
			CheckNotPaused();
			Model.Instance.DeleteBackup(Handle);
		}
		#endregion
	}
}
