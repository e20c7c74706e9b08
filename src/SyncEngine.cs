/*
 * Runs synchronization on one background thread: RunEngine wakes on a trigger, a queued container,
 * the watchers' debounce timer or the configured interval, and, unless paused or outside the
 * planning hours, runs a pass under _passLock. A pass plans operations for each active hub by
 * comparing its last records, a local scan and the server listing through Decide, and for each
 * owned backup that is due or queued; ExecuteAll then runs them, transfers in parallel. Afterwards
 * states are saved, dirty marks of items now in step are cleared and finished backups are dated.
 * The figures in Status are shared with unplanned transfers under StatusLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Telmeria.Sysatia.Interface.Constant;
using Telmeria.Sysatia.Sync.AI;
using Telmeria.Sysatia.Sync.Database;
using Telmeria.Sysatia.Sync.Library.Interface.PlatformSpecific;
using Telmeria.Utility;
using Telmeria.WS;

namespace Telmeria.Sysatia.Sync
{
	/// <summary>
	/// The synchronization engine: passes over every active hub and every due backup of this
	/// computer, every TimeBetweenSynchronization seconds within the planning hours, or at once
	/// when asked.
	/// </summary>
	public partial class Model
	{
		/// <summary>
		/// Record stores an item's present state as synchronized without moving data; Forget only
		/// drops its record. Neither counts in the progress figures.
		/// </summary>
		internal enum OpKind { Upload, Download, DeleteLocal, DeleteRemote, CreateLocalFolder, CreateRemoteFolder, Conflict, Record, Forget }

		/// <summary>
		/// Modified holds the last write time in UTC ticks; a folder's Size is 0.
		/// </summary>
		internal class LocalItem
		{
			public bool Folder;
			public long Size;
			public long Modified;
		}

		/// <summary>
		/// Local or Remote is null when the item is absent on that side.
		/// </summary>
		internal class Op
		{
			public OpKind Kind;
			public LocalContainer Container;
			public string RelativePath;
			public LocalItem Local;
			public RemoteFile Remote;
			/// <summary>Bytes its transfer moved.</summary>
			public long Moved;

			/// <summary>
			/// Key of the unsynchronized set that ExecuteAll answers and RunPass checks backups
			/// against.
			/// </summary>
			public string FullPath { get { return Container.Name + "/" + RelativePath; } }
		}

		readonly AutoResetEvent _wake = new AutoResetEvent(false);
		/// <summary>
		/// Names of containers asked for by QueueSynchronization; also the lock under which the
		/// engine thread is started and stopped.
		/// </summary>
		readonly HashSet<string> _queued = new HashSet<string>();
		Thread _engine;
		/// <summary>
		/// Both flags are written by other threads and read by the engine loop; _forced makes the
		/// next turn run a pass outside the planning hours and skip the wait.
		/// </summary>
		volatile bool _stopping;
		volatile bool _forced;

		readonly Dictionary<string, FileSystemWatcher> _watchers = new Dictionary<string, FileSystemWatcher>();
		/// <summary>
		/// One-shot timer with no due time until a local change sets it.
		/// </summary>
		Timer _changeTimer;

		internal readonly object StatusLock = new object();
		/// <summary>
		/// The figures of the work under way, passes and transfers: empty again once the last of
		/// them ends.
		/// </summary>
		internal SynchronizationStatus Status = new SynchronizationStatus();
		/// <summary>
		/// Passes and unplanned transfers under way; Status is replaced when this drops to zero.
		/// </summary>
		int _works;
		/// <summary>Held by a pass, and by what must not run during one.</summary>
		readonly object _passLock = new object();
		/// <summary>The container a pass works on, which its failure names.</summary>
		LocalContainer _current;
		internal readonly SpeedMeter UploadMeter = new SpeedMeter();
		internal readonly SpeedMeter DownloadMeter = new SpeedMeter();
		/// <summary>
		/// One per direction, shared by every transfer of it, so the speed limit holds for their
		/// sum.
		/// </summary>
		readonly Throttle _uploadThrottle = new Throttle();
		readonly Throttle _downloadThrottle = new Throttle();

		void StartEngine()
		{
			lock (_queued) {
				if (_engine != null)
					return;
				_stopping = false;
				// The first turn then runs a pass at once, whatever the hour.
				_forced = true;
				StateManager.ChangeState(StateManager.State.Starting);
				_changeTimer = new Timer(_ => TriggerSynchronization());
				_engine = new Thread(RunEngine) { IsBackground = true, Name = "Synchronization" };
				_engine.Start();
			}
		}

		internal void StopEngine()
		{
			Thread engine;
			lock (_queued) {
				engine = _engine;
				// Cleared under the lock so StartEngine can start a new thread afterwards.
				_engine = null;
				_stopping = true;
			}
			_wake.Set();
			// A stop requested from the engine thread itself cannot join that thread without
			// deadlock.
			if (engine != null && engine != Thread.CurrentThread)
				engine.Join();
			Watch(new SynchronizedDir[0]);
			if (_changeTimer != null)
				_changeTimer.Dispose();
		}

		/// <summary>
		/// Follows the changes in the hubs' folders: a changed item is marked dirty and a pass
		/// runs shortly after.
		/// </summary>
		void Watch(IEnumerable<SynchronizedDir> dirs)
		{
			lock (_watchers) {
				// ToDictionary throws when two hubs share one local path.
				var wanted = dirs.ToDictionary(d => d.LocalPath);
				// Watchers of paths no longer wanted go first; ToList copies the keys because the
				// dictionary changes inside the loop.
				foreach (var path in _watchers.Keys.Where(p => !wanted.ContainsKey(p)).ToList()) {
					_watchers[path].Dispose();
					_watchers.Remove(path);
				}
				foreach (var dir in wanted.Values.Where(d => !_watchers.ContainsKey(d.LocalPath))) {
					var watcher = new FileSystemWatcher(dir.LocalPath) { IncludeSubdirectories = true };
					FileSystemEventHandler changed = (s, e) => OnLocalChange(dir, e.FullPath);
					watcher.Changed += changed;
					watcher.Created += changed;
					watcher.Deleted += changed;
					// A rename dirties both the old name and the new one.
					watcher.Renamed += (s, e) => { OnLocalChange(dir, e.OldFullPath); OnLocalChange(dir, e.FullPath); };
					watcher.EnableRaisingEvents = true;
					_watchers.Add(dir.LocalPath, watcher);
				}
			}
		}

		void OnLocalChange(SynchronizedDir dir, string path)
		{
			var relativePath = RootPathController.RelativePath(dir.LocalPath, path);
			// An empty relative path is the hub's root; filtered items are never synchronized, so
			// their changes are ignored.
			if (string.IsNullOrEmpty(relativePath) || SystemFilters.IsMatch(relativePath) || dir.UserFilters.IsMatch(relativePath))
				return;
			// An item as it was last synchronized is not a change, e.g. the engine's own download.
			if (InStep(dir, relativePath))
				return;
			DirtyObjects.MarkAsDirty(new FrozenFile(dir.Freeze(), relativePath, false));
			try {
				// Each change pushes the trigger back to two seconds after it, so a burst of
				// changes yields one pass.
				_changeTimer.Change(2000, Timeout.Infinite);
			} catch (ObjectDisposedException) {
				// The engine stopped meanwhile.
			}
		}

		/// <summary>
		/// Whether a hub's item stands on disk as it was last synchronized, or is gone with its record.
		/// </summary>
		static bool InStep(SynchronizedDir dir, string relativePath)
		{
			var known = dir.GetFile(relativePath);
			var path = RootPathController.Combine(dir.LocalPath, relativePath);
			var file = new FileInfo(path);
			if (known == null)
				return !file.Exists && !Directory.Exists(path);
			// A file needs its exact recorded size and UTC write ticks, so a save that keeps the
			// size but moves the time counts as a change.
			return known.Folder ? Directory.Exists(path) : file.Exists && file.Length == known.Size && file.LastWriteTimeUtc.Ticks == known.LocalModified;
		}

		/// <summary>
		/// Asks for a pass now.
		/// </summary>
		public void TriggerSynchronization()
		{
			_forced = true;
			_wake.Set();
		}

		/// <summary>
		/// Asks for a pass over the item's container now; a backup then runs even if not due.
		/// </summary>
		public void QueueSynchronization(FrozenFile file)
		{
			// For a hub this adds nothing, as every active hub is planned in every pass; a queued
			// backup is planned even when not due.
			lock (_queued)
				_queued.Add(file.Container.Name);
			TriggerSynchronization();
		}

		static bool InPlanning(DateTime now)
		{
			// Indexed by the local hour, 0 to 23.
			return GlobalOptions.Instance.Planning.ElementAt(now.Hour);
		}

		void RunEngine()
		{
			while (!_stopping) {
				// Read and cleared before the pass: a trigger arriving during it sets the flag
				// again, and the check below then skips the wait so another pass follows at once.
				bool forced = _forced;
				_forced = false;
				if (StateManager.IsPaused)
					StateManager.ChangeState(StateManager.State.Paused);
				else if (forced || InPlanning(DateTime.Now)) {
					try {
						lock (_passLock)
							RunPass();
					} catch (Exception ex) {
						Log.Main.Error("Synchronization pass failed: {0}", ex);
						// A failure is reported against the container the pass was working on, or
						// the default hub when there is none.
						var container = _current ?? PathController.GetSynchronizedDirByName("default");
						if (container != null)
							OnStatus(new SynchonizationStatusEventArgs(SynchonizationStatusEventArgs.eStatus.IndexingWholeError,
								container.File, ex.Message));
					}
				}
				// At least one second, so a zero or negative interval cannot spin; a Set ends the
				// wait early.
				if (!_stopping && !_forced)
					_wake.WaitOne(TimeSpan.FromSeconds(Math.Max(1, GlobalOptions.Instance.TimeBetweenSynchronization)));
			}
		}

		void RunPass()
		{
			var session = Session;
			_current = null;
			// A first pass leaves Starting in place rather than passing through Started.
			if (StateManager.CurrentState != StateManager.State.Starting)
				StateManager.ChangeState(StateManager.State.Started);
			StateManager.IsIndexing = true;
			OnStatus(new SynchonizationStatusEventArgs(SynchonizationStatusEventArgs.eStatus.IndexingWholeStarted, null));
			HashSet<string> queued;
			// Snapshot then clear, so containers queued during this pass wait for the next one.
			lock (_queued) {
				queued = new HashSet<string>(_queued);
				_queued.Clear();
			}
			var ops = new List<Op>();
			var backups = new List<BackupDir>();
			var watched = new List<SynchronizedDir>();
			foreach (var dir in PathController.SynchronizedDirs.Where(d => d.IsActive && d.LocalPath != null)) {
				_current = dir;
				try {
					ops.AddRange(PlanSynchronizedDir(session, dir));
					watched.Add(dir);
				} catch (Exception ex) when (!(ex is ThreadAbortException)) {
					Log.Main.Error("Cannot index {0}: {1}", dir.LocalPath, ex);
					OnStatus(new SynchonizationStatusEventArgs(SynchonizationStatusEventArgs.eStatus.IndexingWholeError, dir.File, ex.Message));
				}
			}
			foreach (var backup in PathController.Backups.Where(b => b.Owned && Directory.Exists(b.LocalPath)
					&& (queued.Contains(b.Name) || b.IsDue(DateTime.UtcNow)))) {
				_current = backup;
				try {
					ops.AddRange(PlanBackup(session, backup));
					// Marked working only once planning succeeded; the finally below clears it.
					backup.IsWorking = true;
					backups.Add(backup);
				} catch (Exception ex) when (!(ex is ThreadAbortException)) {
					Log.Main.Error("Cannot index {0}: {1}", backup.LocalPath, ex);
					OnStatus(new SynchonizationStatusEventArgs(SynchonizationStatusEventArgs.eStatus.IndexingWholeError, backup.File, ex.Message));
				}
			}
			// Only hubs planned in this pass keep or get a watcher, and only while their folder
			// exists, since a watcher cannot be created on a missing folder.
			Watch(watched.Where(d => Directory.Exists(d.LocalPath)));
			StateManager.IsIndexing = false;
			// Counted before the totals are added, so an unplanned transfer ending now cannot
			// reset Status under them.
			BeginWork();
			try {
				lock (StatusLock) {
					// A transfer adds one file and its size, an upload's from the scan and a
					// download's from the listing; every other operation but Record and Forget
					// adds one miscellaneous operation. Execute completes each in the same
					// categories.
					foreach (var op in ops) {
						if (op.Kind == OpKind.Upload)
							Status.Add(true, 1, op.Local.Size, 0, 0);
						else if (op.Kind == OpKind.Download)
							Status.Add(false, 1, op.Remote.Size, 0, 0);
						else if (op.Kind != OpKind.Record && op.Kind != OpKind.Forget)
							Status.TotalMiscOperations++;
					}
				}
				if (ops.Any(o => o.Kind != OpKind.Record && o.Kind != OpKind.Forget))
					StateManager.ChangeState(StateManager.State.Synchonizing);
				var unsynchronized = ExecuteAll(session, ops);
				// Every hub is saved even without operations, and each container with operations
				// even after a stop.
				foreach (var container in ops.Select(o => o.Container).Concat(PathController.SynchronizedDirs).Distinct()) {
					_current = container;
					container.SaveState();
				}
				// What is synchronized is dirty no more.
				foreach (var dir in PathController.SynchronizedDirs.Where(d => d.LocalPath != null))
					DirtyObjects.Clear(DirtyObjects.Marked(dir.Name).Where(m => InStep(dir, m.Substring(dir.Name.Length + 1))));
				// A backup is done once all its files went up; otherwise the next pass tries again.
				foreach (var backup in backups.Where(b => !_stopping && !ops.Any(o => o.Container == b && unsynchronized.Contains(o.FullPath))))
					backup.LastBackup = DateTime.UtcNow;
				if (ops.Count > 0)
					UpdateQuota();
			} finally {
				// Runs even when execution throws, so backups do not stay marked working and the
				// work count falls back.
				foreach (var backup in backups)
					backup.IsWorking = false;
				EndWork();
			}
			if (!_stopping)
				StateManager.ChangeState(StateManager.State.SynchonizationDone);
		}

		/// <summary>
		/// Runs the operations in their order, but for the transfers: up to
		/// NetworkSimultaneousConnections of them run at once, and the deletions, which come last,
		/// wait for them. Returns the items left unsynchronized.
		/// </summary>
		HashSet<string> ExecuteAll(Session session, List<Op> ops)
		{
			// Every item starts unsynchronized and leaves the set when its operation succeeds; the
			// lock is needed because transfers finish on other threads.
			var unsynchronized = new HashSet<string>(ops.Select(o => o.FullPath), StringComparer.Ordinal);
			Action<Op> run = op => {
				if (Execute(session, op))
					lock (unsynchronized)
						unsynchronized.Remove(op.FullPath);
			};
			var transfers = new List<Task>();
			// The empty continuation absorbs faults so waiting never throws; they are rethrown
			// below.
			Action wait = () => Task.WhenAll(transfers).ContinueWith(t => { }).Wait();
			// At least one slot, so a zero setting still runs transfers one at a time.
			var slots = new SemaphoreSlim((int)Math.Max(1, GlobalOptions.Instance.NetworkSimultaneousConnections));
			try {
				foreach (var op in ops) {
					if (_stopping)
						break;
					if (op.Kind == OpKind.Upload || op.Kind == OpKind.Download) {
						// Blocks the loop while all slots are taken, so the operations after this
						// one wait too.
						slots.Wait();
						transfers.Add(Task.Factory.StartNew(() => {
							try {
								run(op);
							} finally {
								slots.Release();
							}
						}, TaskCreationOptions.LongRunning));
					} else {
						// Plans are sorted by ordinal path, so a folder is created on this thread
						// before any transfer inside it starts; a deletion waits for every
						// transfer started so far.
						if (op.Kind == OpKind.DeleteLocal || op.Kind == OpKind.DeleteRemote)
							wait();
						run(op);
					}
				}
			} finally {
				// No transfer outlives its pass.
				wait();
			}
			// An exception Execute does not catch is rethrown here, the first in plan order.
			foreach (var transfer in transfers)
				transfer.GetAwaiter().GetResult();
			return unsynchronized;
		}

		/// <summary>
		/// The items under a folder, but for those the filters leave out.
		/// </summary>
		Dictionary<string, LocalItem> ScanLocal(string root, Filters userFilters)
		{
			var result = new Dictionary<string, LocalItem>(StringComparer.Ordinal);
			// Depth-first with an explicit stack; a filtered folder is neither listed nor entered,
			// and keys are '/'-separated paths relative to root.
			var pending = new Stack<string>();
			pending.Push(root);
			while (pending.Count > 0) {
				foreach (var entry in new DirectoryInfo(pending.Pop()).EnumerateFileSystemInfos()) {
					var relativePath = RootPathController.RelativePath(root, entry.FullName);
					if (SystemFilters.IsMatch(relativePath) || (userFilters != null && userFilters.IsMatch(relativePath)))
						continue;
					var file = entry as FileInfo;
					if (file == null)
						pending.Push(entry.FullName);
					// Folders carry a write time too, but no planning step compares it.
					result[relativePath] = new LocalItem { Folder = file == null, Size = file == null ? 0 : file.Length, Modified = entry.LastWriteTimeUtc.Ticks };
				}
			}
			return result;
		}

		IEnumerable<Op> PlanSynchronizedDir(Session session, SynchronizedDir dir)
		{
			if (!Directory.Exists(dir.LocalPath)) {
				// A hub with records but no folder would read every item as deleted locally, so it
				// is warned about and skipped; one without records just gets its folder created.
				if (dir.Files.Count > 0) {
					OnWarn(new WarnEventArgs(WarnEventArgs.eWarnLevel.error, dir.Name, dir.LocalPath + " is missing: its hub is not synchronized.", true));
					return new Op[0];
				}
				Directory.CreateDirectory(dir.LocalPath);
			}
			var local = ScanLocal(dir.LocalPath, dir.UserFilters);
			// Filters apply to all three sides, so a filtered item is never planned.
			var remote = session.ListFiles(dir.Name).Where(r => !SystemFilters.IsMatch(r.RelativePath) && !dir.UserFilters.IsMatch(r.RelativePath))
				.ToDictionary(r => r.RelativePath, StringComparer.Ordinal);
			var known = dir.Files.Keys.Where(k => !SystemFilters.IsMatch(k) && !dir.UserFilters.IsMatch(k)).ToList();
			var ops = new List<Op>();
			foreach (var path in local.Keys.Concat(remote.Keys).Concat(known).Distinct().OrderBy(p => p, StringComparer.Ordinal)) {
				LocalItem l;
				RemoteFile r;
				local.TryGetValue(path, out l);
				remote.TryGetValue(path, out r);
				var kind = Decide(dir.GetFile(path), l, r);
				if (kind != null)
					ops.Add(new Op { Kind = kind.Value, Container = dir, RelativePath = path, Local = l, Remote = r });
			}
			// A folder is deleted only once nothing that stays is left in it.
			var remains = new HashSet<string>(remote.Keys.Where(p => !ops.Any(o => o.RelativePath == p && o.Kind == OpKind.DeleteRemote)), StringComparer.Ordinal);
			// Example: docs was deleted here while docs/new.txt appeared on the server;
			// docs/new.txt is downloaded and the deletion of docs is dropped.
			ops.RemoveAll(o => o.Kind == OpKind.DeleteRemote && o.Remote.Folder && remains.Any(p => p.StartsWith(o.RelativePath + "/", StringComparison.Ordinal)));
			// Deletions run deepest first, after everything else.
			return ops.Where(o => o.Kind != OpKind.DeleteLocal && o.Kind != OpKind.DeleteRemote)
				.Concat(ops.Where(o => o.Kind == OpKind.DeleteLocal || o.Kind == OpKind.DeleteRemote).OrderByDescending(o => o.RelativePath, StringComparer.Ordinal));
		}

		/// <summary>
		/// What to do with an item from its last synchronized record and both sides now.
		/// </summary>
		static OpKind? Decide(FrozenFile known, LocalItem local, RemoteFile remote)
		{
			// An item that is a folder on any side follows the folder rules; a folder on one side
			// and a file on the other is a conflict.
			if ((local != null && local.Folder) || (remote != null && remote.Folder) || (known != null && known.Folder)) {
				if (local != null && remote != null && local.Folder != remote.Folder)
					return OpKind.Conflict;
				// With no record, an item on one side only is created on the other; present on
				// both, it is only recorded.
				if (known == null)
					return local != null && remote == null ? OpKind.CreateRemoteFolder : local == null && remote != null ? OpKind.CreateLocalFolder : OpKind.Record;
				// With a record: gone from both, the record is dropped; gone from one side, it is
				// deleted from the other; present on both, nothing is done.
				return local == null && remote == null ? OpKind.Forget : local == null ? OpKind.DeleteRemote : remote == null ? OpKind.DeleteLocal : (OpKind?)null;
			}
			// A file with no record on one side only is copied to the other; on both sides it is a
			// Conflict, which just records it when the contents match.
			if (known == null)
				return local != null && remote == null ? OpKind.Upload : local == null ? OpKind.Download : OpKind.Conflict;
			bool localChanged = local != null && (local.Size != known.Size || local.Modified != known.LocalModified);
			bool remoteChanged = remote != null && remote.Version != known.RemoteVersion;
			if (local == null && remote == null)
				return OpKind.Forget;
			// Example: a recorded file deleted here but given a new version on the server is
			// downloaded again rather than deleted there.
			if (local == null)
				return remoteChanged ? OpKind.Download : OpKind.DeleteRemote;
			if (remote == null)
				return localChanged ? OpKind.Upload : OpKind.DeleteLocal;
			if (localChanged && remoteChanged)
				return OpKind.Conflict;
			return localChanged ? OpKind.Upload : remoteChanged ? OpKind.Download : (OpKind?)null;
		}

		IEnumerable<Op> PlanBackup(Session session, BackupDir backup)
		{
			// Backups ignore user filters; only local items are walked here, server items gone
			// locally come after.
			var local = ScanLocal(backup.LocalPath, null);
			var remote = session.ListFiles(backup.Name).ToDictionary(r => r.RelativePath, StringComparer.Ordinal);
			var ops = new List<Op>();
			foreach (var item in local.OrderBy(i => i.Key, StringComparer.Ordinal)) {
				RemoteFile r;
				remote.TryGetValue(item.Key, out r);
				var known = backup.GetFile(item.Key);
				OpKind? kind = null;
				// Folders missing on the server are created, present but unrecorded ones recorded.
				// A file uploads when missing remotely, unrecorded, or when the server's version
				// differs from the record; present remotely with no record it is a Conflict, which
				// uploads unless contents match. A recorded file with a matching version uploads
				// only if its size or write time changed.
				if (item.Value.Folder)
					kind = r == null ? OpKind.CreateRemoteFolder : known == null ? OpKind.Record : (OpKind?)null;
				else if (r == null || known == null || known.RemoteVersion != r.Version)
					kind = r != null && known == null ? OpKind.Conflict : OpKind.Upload;
				else if (item.Value.Size != known.Size || item.Value.Modified != known.LocalModified)
					kind = OpKind.Upload;
				if (kind != null)
					ops.Add(new Op { Kind = kind.Value, Container = backup, RelativePath = item.Key, Local = item.Value, Remote = r });
			}
			// Server items no longer local, deepest first and after every upload.
			var deleted = remote.Values.Where(r => !local.ContainsKey(r.RelativePath)).OrderByDescending(r => r.RelativePath, StringComparer.Ordinal);
			foreach (var r in deleted) {
				// Delete removes them from the server; any other handling only drops the record
				// and leaves the server copy.
				bool delete = backup.DeletedFileHandling == BackupDeletedFilesHandling.Delete;
				ops.Add(new Op { Kind = delete ? OpKind.DeleteRemote : OpKind.Forget, Container = backup, RelativePath = r.RelativePath, Remote = r });
			}
			return ops;
		}

		static long Limit(long own)
		{
			var shared = (long)Math.Min(GlobalOptions.Instance.NetworkBandwidthLimit, long.MaxValue);
			// Two positive limits give the smaller; otherwise the larger, so a non-positive one
			// gives way. E.g. 500 and 200 give 200, 500 and 0 give 500.
			return own > 0 && shared > 0 ? Math.Min(own, shared) : Math.Max(own, shared);
		}

		void BeginWork()
		{
			lock (StatusLock)
				_works++;
		}

		void EndWork()
		{
			lock (StatusLock) {
				// Fresh figures only when no pass or transfer remains; a pass ending during an
				// unplanned download leaves them.
				if (--_works == 0)
					Status = new SynchronizationStatus();
			}
		}

		/// <summary>
		/// A transfer's source, read no faster than the direction's limit, which every transfer of
		/// that direction shares, and counted in the figures. A transfer the pass planned (op) was
		/// counted in the totals beforehand, and Execute settles it; another one is counted in
		/// them here, and once it ends, failed or not, it is completed with what it moved as its
		/// total.
		/// </summary>
		Stream Transfer(Stream source, bool upload, long size, Op op)
		{
			// Unplanned transfers, including those a conflict makes, count themselves as work and
			// in the totals.
			if (op == null) {
				BeginWork();
				lock (StatusLock)
					Status.Add(upload, 1, size, 0, 0);
			}
			long moved = 0;
			return new ThrottledStream(source, upload ? _uploadThrottle : _downloadThrottle,
				Limit(upload ? GlobalOptions.Instance.UploadSpeedLimit : GlobalOptions.Instance.DownloadSpeedLimit), n => {
					(upload ? UploadMeter : DownloadMeter).Add(n);
					// Each chunk feeds the speed meter, the op's Moved for Execute, and the
					// transferred bytes.
					lock (StatusLock) {
						moved += n;
						if (op != null)
							op.Moved = moved;
						Status.Add(upload, 0, 0, 0, n);
					}
				}, () => {
					if (op != null)
						return;
					// The total is corrected to what moved and one file completed: size 1000 with
					// 600 moved lowers the total by 400.
					lock (StatusLock)
						Status.Add(upload, 0, moved - size, 1, 0);
					EndWork();
				});
		}

		RemoteFile Upload(Session session, LocalContainer container, string relativePath, Op op = null)
		{
			// Only a backup keeps older versions on the server; a hub passes 0.
			int versions = container is BackupDir ? ((BackupDir)container).VersionsKept : 0;
			var path = RootPathController.Combine(container.LocalPath, relativePath);
			// ReadWrite sharing lets a file still open for writing elsewhere be read.
			var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			using (var input = Transfer(file, true, op == null ? file.Length : op.Local.Size, op))
				return session.Upload(container.Name, relativePath, input, versions);
		}

		/// <summary>
		/// Downloads through a temporary file, so a failure leaves the target as it was.
		/// </summary>
		internal void Download(Session session, string container, string relativePath, string version, string target, long size, Op op = null)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			try {
				// Example: 5000 bytes needed with 3000 free throws with BytesNeeded 2000, which
				// Execute reports as disk space needed.
				var free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(target))).AvailableFreeSpace;
				if (free < size)
					throw new IOException("Not enough disk space") { Data = { { "BytesNeeded", size - free } } };
			} catch (ArgumentException) {
				// No drive information here: the copy itself tells.
			}
			var temporary = target + ".sysatia-tmp";
			using (var input = Transfer(session.OpenRead(container, relativePath, version), false, size, op))
			using (var output = File.Create(temporary))
				input.CopyTo(output);
			// The old target is removed only after the copy completed.
			if (File.Exists(target))
				File.Delete(target);
			File.Move(temporary, target);
		}

		void DeleteLocal(string path)
		{
			if (GlobalOptions.Instance.UseRecycleBin)
				PlatformManager.Instance.FileSystem.MoveToRecycleBin(path);
			else if (Directory.Exists(path))
				Directory.Delete(path, true);
			else
				File.Delete(path);
		}

		static bool SameContent(Session session, string container, string relativePath, string localPath)
		{
			// Called only for equal sizes; both streams are read through to be hashed.
			using (var sha = SHA1.Create())
			using (var remote = session.OpenRead(container, relativePath))
			using (var local = File.OpenRead(localPath)) {
				var remoteHash = sha.ComputeHash(remote);
				return remoteHash.SequenceEqual(sha.ComputeHash(local));
			}
		}

		void Record(LocalContainer container, string relativePath, bool folder, RemoteFile remote)
		{
			// Size and write time are read from disk after the operation, so the record matches
			// what the next scan sees.
			var info = new FileInfo(RootPathController.Combine(container.LocalPath, relativePath));
			container.SetFile(new FrozenFile(container.Freeze(), relativePath, folder) {
				Size = folder ? 0 : info.Length,
				LocalModified = folder ? 0 : info.LastWriteTimeUtc.Ticks,
				RemoteVersion = remote == null ? "" : remote.Version,
			});
		}

		/// <summary>
		/// Runs an operation; false when it failed or was skipped. An item whose name this system
		/// refuses is skipped with a conflict of its kind. Failed or not, the operation is completed
		/// in the figures, and a transfer's total is what it moved.
		/// </summary>
		bool Execute(Session session, Op op)
		{
			var container = op.Container;
			_current = container;
			// The folder flag comes from whichever side is a folder.
			var target = new FrozenFile(container.Freeze(), op.RelativePath, (op.Local != null && op.Local.Folder) || (op.Remote != null && op.Remote.Folder));
			try {
				var path = RootPathController.Combine(container.LocalPath, op.RelativePath);
				switch (op.Kind) {
				case OpKind.Upload:
					var uploaded = Upload(session, container, op.RelativePath, op);
					// Records the scan's size and time, not the file's now, so a change made
					// during the upload shows as a change in the next pass.
					container.SetFile(new FrozenFile(container.Freeze(), op.RelativePath, false) {
						Size = op.Local.Size, LocalModified = op.Local.Modified, RemoteVersion = uploaded.Version });
					break;
				case OpKind.Download:
					Download(session, container.Name, op.RelativePath, null, path, op.Remote.Size, op);
					Record(container, op.RelativePath, false, op.Remote);
					break;
				case OpKind.CreateLocalFolder:
					Directory.CreateDirectory(path);
					Record(container, op.RelativePath, true, op.Remote);
					break;
				case OpKind.CreateRemoteFolder:
					session.CreateFolder(container.Name, op.RelativePath);
					Record(container, op.RelativePath, true, null);
					break;
				case OpKind.DeleteLocal:
					// Deletions run deepest first, so a folder still holding items, such as
					// filtered ones, is kept on disk; its record goes either way.
					if (!op.Local.Folder || !Directory.EnumerateFileSystemEntries(path).Any())
						DeleteLocal(path);
					container.RemoveFile(op.RelativePath);
					break;
				case OpKind.DeleteRemote:
					session.Delete(container.Name, op.RelativePath, container is BackupDir ? ((BackupDir)container).VersionsKept : 0);
					container.RemoveFile(op.RelativePath);
					break;
				case OpKind.Forget:
					container.RemoveFile(op.RelativePath);
					break;
				case OpKind.Record:
					Record(container, op.RelativePath, op.Local.Folder, op.Remote);
					break;
				case OpKind.Conflict:
					Conflict(session, container, op, path);
					break;
				}
				// Only hub items are reported to the platform and as modified; recording and
				// forgetting change neither side.
				if (op.Kind != OpKind.Record && op.Kind != OpKind.Forget && container is SynchronizedDir) {
					PlatformManager.Instance.ItemChanged(path);
					OnStatus(new SynchonizationStatusEventArgs(SynchonizationStatusEventArgs.eStatus.Modified, target));
				}
				return true;
			} catch (WebServiceException ex) when (ex.Status == WebserviceStatus.QuotaExceeded) {
				OnStatus(new SynchonizationStatusEventArgs(SynchonizationStatusEventArgs.eStatus.QuotaExceeded, target, ex.Message));
			} catch (Exception ex) when (ex is PathTooLongException || ex is NotSupportedException || ex.GetType() == typeof(ArgumentException)) {
				Log.Main.Warn("{0} of {1} refused: {2}", op.Kind, target.FullPath, ex.Message);
				OnConflict(new ConflictEventArgs(target, ex is PathTooLongException ? ConflictEventArgs.ConflictKind.TooLongName
					: op.RelativePath.Split('/').Any(n => n.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) ? ConflictEventArgs.ConflictKind.IllegalCharacter
					: ConflictEventArgs.ConflictKind.IllegalName));
			} catch (IOException ex) when (ex.Data.Contains("BytesNeeded")) {
				// Must be caught before the general IOException below.
				OnStatus(new SynchonizationStatusEventArgs(SynchonizationStatusEventArgs.eStatus.DiskSpaceNeeded, target, ex.Message, (long)ex.Data["BytesNeeded"]));
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is WebServiceException) {
				// Skipped items stay unsynchronized; any other exception type escapes to
				// ExecuteAll or the pass.
				Log.Main.Warn("{0} of {1} skipped: {2}", op.Kind, target.FullPath, ex);
				OnStatus(new SynchonizationStatusEventArgs(SynchonizationStatusEventArgs.eStatus.Skipped, target, ex.Message));
			} finally {
				// E.g. a planned 1000-byte download failing after 400 bytes lowers the total by
				// 600 and counts one file completed.
				lock (StatusLock) {
					if (op.Kind == OpKind.Upload)
						Status.Add(true, 0, op.Moved - op.Local.Size, 1, 0);
					else if (op.Kind == OpKind.Download)
						Status.Add(false, 0, op.Moved - op.Remote.Size, 1, 0);
					else if (op.Kind != OpKind.Record && op.Kind != OpKind.Forget)
						Status.CompletedMiscOperations++;
				}
			}
			return false;
		}

		/// <summary>
		/// Both sides changed: the same content is simply recorded; otherwise the local copy is
		/// kept beside the item under a new name and the server's content takes the item's place.
		/// A backup has no other side to keep: its local file is uploaded.
		/// </summary>
		void Conflict(Session session, LocalContainer container, Op op, string path)
		{
			bool files = op.Local != null && op.Remote != null && !op.Local.Folder && !op.Remote.Folder;
			// Sizes are compared first so content is hashed only when it can match.
			if (files && op.Local.Size == op.Remote.Size && SameContent(session, container.Name, op.RelativePath, path)) {
				Record(container, op.RelativePath, false, op.Remote);
				return;
			}
			// A backup overwrites the server copy; its transfer has no op and counts as unplanned.
			if (container is BackupDir) {
				var uploaded = Upload(session, container, op.RelativePath);
				container.SetFile(new FrozenFile(container.Freeze(), op.RelativePath, false) {
					Size = op.Local.Size, LocalModified = op.Local.Modified, RemoteVersion = uploaded.Version });
				return;
			}
			// Example: notes.txt becomes notes (conflit yyyy-MM-dd HHmmss).txt in local time.
			var name = Path.GetFileNameWithoutExtension(op.RelativePath) + " (conflit " + DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ")" + Path.GetExtension(op.RelativePath);
			var copyPath = Path.Combine(Path.GetDirectoryName(path), name);
			var copyRelativePath = RootPathController.RelativePath(container.LocalPath, copyPath);
			if (op.Local.Folder)
				Directory.Move(path, copyPath);
			else
				File.Move(path, copyPath);
			if (op.Remote.Folder) {
				Directory.CreateDirectory(path);
				Record(container, op.RelativePath, true, op.Remote);
			} else {
				Download(session, container.Name, op.RelativePath, null, path, op.Remote.Size);
				Record(container, op.RelativePath, false, op.Remote);
			}
			// A renamed file is uploaded as a new item; a renamed folder has neither record nor
			// server copy, so a later pass plans its creation.
			if (!op.Local.Folder) {
				var uploaded = Upload(session, container, copyRelativePath);
				Record(container, copyRelativePath, false, uploaded);
			}
			// Reported under the original path with the server side's folder flag.
			OnConflict(new ConflictEventArgs(new FrozenFile(container.Freeze(), op.RelativePath, op.Remote.Folder), ConflictEventArgs.ConflictKind.Content));
		}
	}
}
