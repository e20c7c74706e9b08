using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Telmeria.Sysatia.Interface;
using Telmeria.Sysatia.Interface.Constant;
using Telmeria.Sysatia.Sync.Database;
using Telmeria.WS;

namespace Telmeria.Sysatia.Sync
{
	/// <summary>
	/// The account's containers and the local folders they stand for.
	/// </summary>
	public class RootPathController
	{
		[Serializable]
		public class NestedSyncException : ApplicationException
		{
			public NestedSyncException(string message) : base(message) { }
			protected NestedSyncException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}

		[Serializable]
		public class SynchronizationDirNotFoundException : ApplicationException
		{
			public SynchronizationDirNotFoundException(string message) : base(message) { }
			protected SynchronizationDirNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}

		List<LocalContainer> _containers = new List<LocalContainer>();

		/// <summary>
		/// Raised when a container is added or removed.
		/// </summary>
		public event EventHandler ContainersChanged;

		/// <summary>
		/// This computer's id, which marks the backups it owns.
		/// </summary>
		public static string ComputerId
		{
			get
			{
				var file = Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "computer.id");
				if (!File.Exists(file)) {
					Directory.CreateDirectory(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY);
					File.WriteAllText(file, Guid.NewGuid().ToString());
				}
				return File.ReadAllText(file).Trim();
			}
		}

		public static string NormalizedPath(string path)
		{
			var full = Path.GetFullPath(path);
			var root = Path.GetPathRoot(full);
			return full.Length > root.Length ? full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : full;
		}

		public static string Combine(string localPath, string relativePath)
		{
			if (string.IsNullOrEmpty(relativePath))
				return localPath;
			return Path.Combine(localPath, relativePath.Replace('/', Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// The relative path of an absolute one inside a folder, or null when it is outside.
		/// </summary>
		internal static string RelativePath(string localPath, string absolutePath)
		{
			if (string.IsNullOrEmpty(localPath) || string.IsNullOrEmpty(absolutePath))
				return null;
			var folder = NormalizedPath(localPath);
			var path = NormalizedPath(absolutePath);
			if (path == folder)
				return "";
			var prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
			return path.StartsWith(prefix, StringComparison.Ordinal) ? path.Substring(prefix.Length).Replace(Path.DirectorySeparatorChar, '/') : null;
		}

		IList<LocalContainer> Containers
		{
			get { lock (this) return _containers.ToList(); }
		}

		public IEnumerable<SynchronizedDir> SynchronizedDirs
		{
			get { return Containers.OfType<SynchronizedDir>(); }
		}

		public IEnumerable<BackupDir> Backups
		{
			get { return Containers.OfType<BackupDir>(); }
		}

		public bool HasMultipleContainers
		{
			get { return Containers.Count > 1; }
		}

		public LocalContainer GetContainerByName(string name)
		{
			return Containers.FirstOrDefault(c => c.Name == name);
		}

		public SynchronizedDir GetSynchronizedDirByName(string name)
		{
			return SynchronizedDirs.FirstOrDefault(c => c.Name == name);
		}

		/// <summary>
		/// The containers whose local folder on this computer is in use.
		/// </summary>
		IEnumerable<LocalContainer> LocalContainers
		{
			get
			{
				return Containers.Where(c => c.LocalPath != null && (c is SynchronizedDir ? ((SynchronizedDir)c).IsActive : ((BackupDir)c).Owned));
			}
		}

		/// <summary>
		/// The innermost container of the given type whose folder holds the path.
		/// </summary>
		public T GetContainerByPath<T>(string absolutePath) where T : LocalContainer
		{
			return LocalContainers.OfType<T>().Where(c => RelativePath(c.LocalPath, absolutePath) != null)
				.OrderByDescending(c => c.LocalPath.Length).FirstOrDefault();
		}

		/// <summary>
		/// One record per container whose folder holds the path: the last synchronized one, or a
		/// new one when the item is not known yet.
		/// </summary>
		public IEnumerable<FrozenFile> GetFrozenFiles(string absolutePath)
		{
			foreach (var container in LocalContainers) {
				var relativePath = RelativePath(container.LocalPath, absolutePath);
				if (relativePath == null)
					continue;
				yield return container.GetFile(relativePath) ?? new FrozenFile(container.Freeze(), relativePath, Directory.Exists(absolutePath));
			}
		}

		/// <summary>
		/// Two hubs cannot be inside one another; a backup may be anywhere.
		/// </summary>
		internal void CheckNotNested(SynchronizedDir container, string localPath)
		{
			foreach (var other in LocalContainers.OfType<SynchronizedDir>().Where(c => c != container)) {
				if (RelativePath(other.LocalPath, localPath) != null || RelativePath(localPath, other.LocalPath) != null)
					throw new NestedSyncException(string.Format("{0} and {1} cannot be inside one another.", localPath, other.LocalPath));
			}
		}

		/// <summary>
		/// Reads the account's containers from the server. Hubs new on the server, hubs gone from
		/// it and hubs whose folder is missing are reported; a hub gone from the server is
		/// forgotten, its local files are left as they are.
		/// </summary>
		internal InitializationDoneEventArgs Load(Session session)
		{
			if (!session.ListContainers().Any(c => c.Name == "default"))
				session.CreateContainer("default", ContainerKind.Sync.ToString(), null);
			var remote = session.ListContainers();
			var result = new InitializationDoneEventArgs();
			var containers = new List<LocalContainer>();
			foreach (var c in remote) {
				if (c.Kind == ContainerKind.Backup.ToString()) {
					containers.Add(new BackupDir(c.Name, c.Properties));
					continue;
				}
				var dir = new SynchronizedDir(c.Name);
				if (!dir.Configured && dir.Name != "default") {
					dir.IsActive = false;
					result.NewSynchronizedDirs.Add(dir);
				} else if (dir.IsActive && dir.Configured && !Directory.Exists(dir.LocalPath))
					result.SyncPathMissingSynchronizedDirs.Add(dir);
				containers.Add(dir);
			}
			var hubs = Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "hubs");
			if (Directory.Exists(hubs)) {
				foreach (var file in Directory.GetFiles(hubs, "*.conf")) {
					var name = Path.GetFileNameWithoutExtension(file);
					if (remote.Any(c => c.Name == name))
						continue;
					result.DeletedSynchronizedDirs.Add(name);
					File.Delete(file);
					LocalState.Delete(name);
				}
			}
			lock (this)
				_containers = containers;
			ContainersChanged?.Invoke(this, EventArgs.Empty);
			return result;
		}

		internal void Clear()
		{
			lock (this)
				_containers = new List<LocalContainer>();
			ContainersChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Puts the default hub back as it was before the user set it up.
		/// </summary>
		public void CleanSynchronizedDir()
		{
			var dir = GetSynchronizedDirByName("default");
			if (dir == null)
				return;
			if (File.Exists(dir.ConfPath))
				File.Delete(dir.ConfPath);
			dir.ClearState();
			var fresh = new SynchronizedDir(dir.Name);
			lock (this)
				_containers[_containers.IndexOf(dir)] = fresh;
		}

		/// <summary>
		/// Creates a backup of a local folder, owned by this computer.
		/// </summary>
		public BackupDir CreateBackup(string localPath, string displayName, BackupFrequency frequency, int versionsKept, BackupDeletedFilesHandling deletedFiles)
		{
			if (string.IsNullOrWhiteSpace(displayName))
				throw new ArgumentException("The backup's name cannot be empty.", "displayName");
			if (versionsKept < 0)
				throw new ArgumentOutOfRangeException("versionsKept");
			if (Backups.Any(b => b.DisplayName == displayName))
				throw new ArgumentException("A backup named " + displayName + " exists already.", "displayName");
			localPath = NormalizedPath(localPath);
			if (Backups.Any(b => b.Owned && b.LocalPath == localPath))
				throw new ArgumentException(localPath + " is backed up already.", "localPath");
			var properties = new Dictionary<string, string> {
				{ "DisplayName", displayName }, { "Owner", ComputerId }, { "LocalPath", localPath },
				{ "Frequency", frequency.ToString() }, { "DeletedFileHandling", deletedFiles.ToString() },
				{ "VersionsKept", versionsKept.ToString() }, { "LastBackup", "" },
			};
			var name = "backup-" + Guid.NewGuid().ToString("N");
			Model.Instance.Session.CreateContainer(name, ContainerKind.Backup.ToString(), properties);
			var backup = new BackupDir(name, properties);
			lock (this)
				_containers.Add(backup);
			ContainersChanged?.Invoke(this, EventArgs.Empty);
			return backup;
		}

		internal void Remove(LocalContainer container)
		{
			lock (this)
				_containers.Remove(container);
			LocalState.Delete(container.Name);
			ContainersChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Makes this computer the backup's owner, backing up the given folder from now on.
		/// </summary>
		public void AttachBackupToCurrentComputer(BackupDir backup, string localPath, CancellationToken token)
		{
			token.ThrowIfCancellationRequested();
			backup.Own(localPath);
		}
	}
}
