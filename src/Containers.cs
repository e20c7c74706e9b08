/*
 * Holds the containers the engine keeps in step with the server, and the rules for leaving items
 * out of them. Filters decides for each relative path whether it is skipped. LocalContainer keeps
 * each container's records of items as last synchronized; it loads them lazily from LocalState,
 * guards them with a lock on the container, and forgets them when the container's folder changes.
 * SynchronizedDir reads and writes its settings in a conf file on this computer. BackupDir keeps
 * its settings in a property dictionary that Save sends to the session, and raises PropertyChanged
 * after each stored change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telmeria.Sysatia.Interface;
using Telmeria.Sysatia.Interface.Constant;
using Telmeria.Sysatia.Sync.Database;

namespace Telmeria.Sysatia.Sync
{
	/// <summary>
	/// Paths to leave out of synchronization: names matching a pattern (system filters) or folders
	/// the user excluded, with everything under them.
	/// </summary>
	public class Filters
	{
		readonly Regex[] _patterns;
		List<string> _excludedFolders = new List<string>();

		public Filters(params string[] namePatterns)
		{
			// Each wildcard pattern becomes an anchored, case-insensitive regex: "*.tmp" is
			// escaped to "\*\.tmp", then rewritten to "^.*\.tmp$", so it matches "Notes.TMP" but
			// not "a.tmp.bak".
			_patterns = namePatterns.Select(p => new Regex("^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
				RegexOptions.IgnoreCase)).ToArray();
		}

		public IList<string> ExcludedFolders
		{
			// The getter returns a copy, so a caller's changes reach the filters only through the
			// setter.
			get { return _excludedFolders.ToList(); }
			// Slashes at either end are trimmed, empty entries dropped and duplicates removed, so
			// "/Photos/" and "Photos" are stored once as "Photos"; null clears the list.
			set { _excludedFolders = (value ?? new string[0]).Select(f => f.Trim('/')).Where(f => f.Length > 0).Distinct().ToList(); }
		}

		public bool IsMatch(string relativePath)
		{
			// The container root, an empty path, is never filtered.
			if (string.IsNullOrEmpty(relativePath))
				return false;
			// The "/" suffix keeps "Photos" from excluding "Photos2", while "Photos/2024/a.jpg" is
			// excluded.
			if (_excludedFolders.Any(f => relativePath == f || relativePath.StartsWith(f + "/", StringComparison.Ordinal)))
				return true;
			// Each path segment is tested, so a folder name matching a pattern also excludes
			// everything below it.
			return relativePath.Split('/').Any(name => _patterns.Any(p => p.IsMatch(name)));
		}
	}

	public abstract class LocalContainer
	{
		/// <summary>
		/// Null until Files is first read; ClearState sets it to an empty dictionary.
		/// </summary>
		Dictionary<string, FrozenFile> _files;

		protected LocalContainer(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public abstract ContainerKind Kind { get; }

		public abstract string LocalPath { get; set; }

		public FrozenLocalContainer Freeze()
		{
			return new FrozenLocalContainer(Name, Kind, LocalPath);
		}

		/// <summary>
		/// The record of the item as last synchronized, or null.
		/// </summary>
		public FrozenFile GetFile(string relativePath)
		{
			lock (this) {
				FrozenFile file;
				// A null path is looked up as "", the root.
				return Files.TryGetValue(relativePath ?? "", out file) ? file : null;
			}
		}

		/// <summary>
		/// The record of the container's root.
		/// </summary>
		public FrozenFile File
		{
			// Built anew on each read, not taken from the stored records.
			get { return new FrozenFile(Freeze(), "", true); }
		}

		internal Dictionary<string, FrozenFile> Files
		{
			// Records are loaded against Freeze(), so they carry the container's name, kind and
			// folder as they stand at load time.
			get { lock (this) return _files ?? (_files = LocalState.Load(Freeze())); }
		}

		internal void SetFile(FrozenFile file)
		{
			lock (this)
				Files[file.RelativePath] = file;
		}

		internal void RemoveFile(string relativePath)
		{
			lock (this)
				Files.Remove(relativePath);
		}

		internal void SaveState()
		{
			lock (this)
				LocalState.Save(Name, Files.Values.ToList());
		}

		/// <summary>
		/// Forgets what was synchronized, as for a new folder.
		/// </summary>
		internal void ClearState()
		{
			lock (this) {
				// An empty dictionary, not null, so the deleted state file is not read back on the
				// next access.
				_files = new Dictionary<string, FrozenFile>(StringComparer.Ordinal);
				LocalState.Delete(Name);
			}
		}
	}

	/// <summary>
	/// A hub of the account kept in step with a local folder; its folder, activity and excluded
	/// folders are this computer's own, kept in CONF_DIRECTORY.
	/// </summary>
	public class SynchronizedDir : LocalContainer
	{
		string _localPath;

		internal SynchronizedDir(string name)
			: base(name)
		{
			IsActive = true;
			UserFilters = new Filters();
			// Only the hub named "default" starts with a folder, sysaTia under the user's profile;
			// a LocalPath line in the conf file overrides it.
			_localPath = name == "default" ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "sysaTia") : null;
			if (!System.IO.File.Exists(ConfPath))
				return;
			var excluded = new List<string>();
			foreach (var line in System.IO.File.ReadAllLines(ConfPath)) {
				// Lines are split at the first '=', so values may contain '='; lines without one
				// are skipped, as are unknown keys.
				int i = line.IndexOf('=');
				if (i < 0)
					continue;
				string key = line.Substring(0, i), value = line.Substring(i + 1);
				if (key == "LocalPath")
					_localPath = value.Length == 0 ? null : value;
				else if (key == "IsActive")
					IsActive = bool.Parse(value);
				else if (key == "Excluded")
					excluded.Add(value);
			}
			// Assigned through the setter, so the excluded folders are trimmed and deduplicated
			// like any other.
			UserFilters.ExcludedFolders = excluded;
		}

		internal string ConfPath
		{
			get { return Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "hubs", Name + ".conf"); }
		}

		internal bool Configured
		{
			// True once a conf file exists for this hub, as Save writes it.
			get { return System.IO.File.Exists(ConfPath); }
		}

		public override ContainerKind Kind
		{
			get { return ContainerKind.Sync; }
		}

		public bool IsActive { get; set; }

		public Filters UserFilters { get; private set; }

		/// <summary>
		/// Another folder is a new start: what was synchronized with the old one is forgotten. A
		/// folder inside another hub's, or holding it, is refused before anything changes.
		/// </summary>
		public override string LocalPath
		{
			get { return _localPath; }
			set
			{
				var path = string.IsNullOrEmpty(value) ? null : RootPathController.NormalizedPath(value);
				// The normalized path is compared, so setting the same folder again keeps the
				// synchronized records.
				if (path == _localPath)
					return;
				if (path != null)
					Model.Instance.PathController.CheckNotNested(this, path);
				_localPath = path;
				// Runs for a null path too, so clearing the folder also forgets the records.
				ClearState();
			}
		}

		public void Save()
		{
			// Only an active hub with a folder is checked for nesting before its settings are
			// written.
			if (IsActive && LocalPath != null)
				Model.Instance.PathController.CheckNotNested(this, LocalPath);
			Directory.CreateDirectory(Path.GetDirectoryName(ConfPath));
			// A null LocalPath is written as "LocalPath=", which the constructor reads back as
			// null.
			System.IO.File.WriteAllLines(ConfPath, new[] { "LocalPath=" + LocalPath, "IsActive=" + IsActive }
				.Concat(UserFilters.ExcludedFolders.Select(f => "Excluded=" + f)));
		}
	}

	public class BackupStatistics
	{
		public long BytesUsed { get; internal set; }
	}

	/// <summary>
	/// An old version of a backed-up file.
	/// </summary>
	public class FileVersion
	{
		readonly FrozenFile _current;

		internal FileVersion(FrozenFile current, string id, DateTime validFrom, long size)
		{
			_current = current;
			Id = id;
			ValidFrom = validFrom;
			Size = size;
		}

		public string Id { get; private set; }
		public DateTime ValidFrom { get; private set; }
		public long Size { get; private set; }

		public FrozenFile Freeze()
		{
			return new FrozenFile(_current.Container, _current.RelativePath, false) { Version = Id, Size = Size, LocalModified = ValidFrom.Ticks };
		}
	}

	/// <summary>
	/// A backup of a folder. Its settings live with the backup on the server; it uploads only from
	/// the computer that owns it.
	/// </summary>
	public class BackupDir : LocalContainer, INotifyPropertyChanged
	{
		readonly Dictionary<string, string> _properties;
		bool _isWorking;

		internal BackupDir(string name, IDictionary<string, string> properties)
			: base(name)
		{
			// A copy, so later changes to the caller's dictionary do not reach this backup.
			_properties = new Dictionary<string, string>(properties);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		internal IDictionary<string, string> Properties
		{
			get { return _properties; }
		}

		string Get(string key)
		{
			string value;
			lock (_properties)
				return _properties.TryGetValue(key, out value) ? value : "";
		}

		/// <summary>
		/// The key is the calling property's name, so each property is stored under its own name.
		/// An unchanged value is neither saved nor announced; Save and the event run outside the
		/// lock.
		/// </summary>
		void Set(string value, [CallerMemberName] string key = null)
		{
			lock (_properties) {
				if (Get(key) == value)
					return;
				_properties[key] = value;
			}
			Save();
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
		}

		public override ContainerKind Kind
		{
			get { return ContainerKind.Backup; }
		}

		public string DisplayName
		{
			get { return Get("DisplayName"); }
		}

		/// <summary>
		/// Attached to this computer.
		/// </summary>
		public bool Owned
		{
			get { return Get("Owner") == RootPathController.ComputerId; }
		}

		public override string LocalPath
		{
			get { return Get("LocalPath"); }
			set { Set(RootPathController.NormalizedPath(value)); }
		}

		public BackupFrequency Frequency
		{
			// Stored as the enum's name, such as "Daily".
			get { return (BackupFrequency)Enum.Parse(typeof(BackupFrequency), Get("Frequency")); }
			set { Set(value.ToString()); }
		}

		public BackupDeletedFilesHandling DeletedFileHandling
		{
			get { return (BackupDeletedFilesHandling)Enum.Parse(typeof(BackupDeletedFilesHandling), Get("DeletedFileHandling")); }
			set { Set(value.ToString()); }
		}

		public int VersionsKept
		{
			get { return int.Parse(Get("VersionsKept")); }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value", "The number of versions kept cannot be negative.");
				Set(value.ToString());
			}
		}

		public DateTime? LastBackup
		{
			// Stored as UTC ticks in text; an empty value means no backup yet.
			get { return Get("LastBackup").Length == 0 ? (DateTime?)null : new DateTime(long.Parse(Get("LastBackup")), DateTimeKind.Utc); }
			internal set { Set(value == null ? "" : value.Value.ToUniversalTime().Ticks.ToString()); }
		}

		public bool IsWorking
		{
			get { return _isWorking; }
			internal set
			{
				// Kept only in memory and never saved; the event is raised only on a change.
				if (_isWorking == value)
					return;
				_isWorking = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsWorking"));
			}
		}

		internal bool IsDue(DateTime now)
		{
			if (LastBackup == null)
				return true;
			// Any frequency other than Hourly, Daily or Weekly counts as 30 days. For a daily
			// backup last made at 10:00, a check at 09:59 the next day finds 23h59m, which is less
			// than the period, so the backup is not due.
			var period = Frequency == BackupFrequency.Hourly ? TimeSpan.FromHours(1) : Frequency == BackupFrequency.Daily ? TimeSpan.FromDays(1)
				: Frequency == BackupFrequency.Weekly ? TimeSpan.FromDays(7) : TimeSpan.FromDays(30);
			return now - LastBackup.Value >= period;
		}

		internal void Own(string localPath)
		{
			// Both keys are written directly rather than through Set, so the records are cleared
			// and the properties saved once before either change is announced.
			lock (_properties) {
				_properties["Owner"] = RootPathController.ComputerId;
				_properties["LocalPath"] = RootPathController.NormalizedPath(localPath);
			}
			ClearState();
			Save();
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Owned"));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocalPath"));
		}

		public void Save()
		{
			lock (_properties)
				Model.Instance.Session.SetContainerProperties(Name, _properties);
		}

		public Task<BackupStatistics> GetStatistics(CancellationToken token)
		{
			// The session is taken on the calling thread, before the work moves to the thread
			// pool.
			var session = Model.Instance.Session;
			return Task.Run(() => {
				var files = session.ListFiles(Name).Where(f => !f.Folder).ToList();
				token.ThrowIfCancellationRequested();
				// Cancellation is checked once, after the listing. BytesUsed adds the current
				// sizes to those of all old versions: files of 100 and 50 bytes, the first with
				// versions of 80 and 20, give 250.
				long versions = files.Sum(f => session.ListVersions(Name, f.RelativePath).Sum(v => v.Item3));
				return new BackupStatistics { BytesUsed = files.Sum(f => f.Size) + versions };
			}, token);
		}

		public IEnumerable<FileVersion> GetOldVersions(string relativePath)
		{
			// Versions are tied to the last synchronized record, or to a new record of the path
			// when none exists; ToList queries the server once, at the call.
			var current = GetFile(relativePath) ?? new FrozenFile(Freeze(), relativePath, false);
			return Model.Instance.Session.ListVersions(Name, relativePath)
				.Select(v => new FileVersion(current, v.Item1, v.Item2, v.Item3)).ToList();
		}
	}
}
