/*
 * Integration tests for the sync client. Each test starts from TestClient.Fresh(), logs in and
 * drives the Model.Instance singleton. Results are checked straight in the server's on-disk tree,
 * under accounts/<the one account>/containers/<container>/files. Passes run through
 * TestClient.Synchronize or through WaitForPass, which wraps a call that triggers one.
 * Other(...).Use() switches to a second client on the same server, and Use() switches back. Event
 * handlers are attached to the singleton before the pass whose events they must catch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Telmeria.Sysatia.Interface.Constant;
using Telmeria.Sysatia.Sync;
using Telmeria.Sysatia.Sync.AI;
using Telmeria.Sysatia.Sync.AI.Publication;
using Telmeria.Sysatia.Sync.IPC;
using Telmeria.Sysatia.Sync.ViewModel;
using Telmeria.Sysatia.Sync.ViewModel.SelectiveSync;
using Xunit;

namespace Sysatia.Tests
{
	public class SyncTests
	{
		/// <summary>
		/// Single() requires exactly one account directory on the server. An empty relativePath
		/// yields the container's files folder itself, which the last test polls.
		/// </summary>
		internal static string ServerFile(TestClient client, string container, string relativePath)
		{
			var accounts = Directory.GetDirectories(Path.Combine(client.Server, "accounts")).Single();
			return Path.Combine(accounts, "containers", container, "files", relativePath);
		}

		static void SetQuota(TestClient client, long quota)
		{
			// Only one account.txt may exist anywhere below accounts. The pattern "Quota=.*" stops
			// at the end of a line, because "." does not match a newline, so a line "Quota=500"
			// becomes "Quota=10" and the rest of the file is kept.
			var account = Directory.GetFiles(Path.Combine(client.Server, "accounts"), "account.txt", SearchOption.AllDirectories).Single();
			File.WriteAllText(account, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(account), "Quota=.*", "Quota=" + quota));
		}

		[Fact]
		public void LocalFileReachesTheServerAndAnotherClient()
		{
			var a = TestClient.Fresh().LogIn();
			a.Write("docs/note.txt", "hello");
			var events = new List<SynchonizationStatusEventArgs>();
			// The handler is attached before the pass so that the Modified event for the new file
			// is recorded.
			Model.Instance.SynchronizationStatusEvent += (s, e) => events.Add(e);
			TestClient.Synchronize();
			Assert.Equal("hello", File.ReadAllText(ServerFile(a, "default", "docs/note.txt")));
			Assert.Contains(events, e => e.Status == SynchonizationStatusEventArgs.eStatus.Modified && e.Target.RelativePath == "docs/note.txt");

			// Logging in client b on the same server runs a pass that downloads the file into b's
			// folder.
			var b = a.Other("b").Use().LogIn();
			Assert.Equal("hello", File.ReadAllText(Path.Combine(b.Folder, "docs", "note.txt")));
		}

		[Fact]
		public void DeletionsTravelBothWaysAcrossRestarts()
		{
			var a = TestClient.Fresh().LogIn();
			a.Write("one.txt", "1");
			a.Write("two.txt", "2");
			TestClient.Synchronize();
			var b = a.Other("b").Use().LogIn();
			File.Delete(Path.Combine(b.Folder, "one.txt"));
			TestClient.Synchronize();
			Assert.False(File.Exists(ServerFile(a, "default", "one.txt")));

			a.Use();
			// Logging a in again runs a pass that applies b's deletion locally. The file is moved
			// into a.Root/data/Trash/files, and a .trashinfo file records its original path.
			TestClient.WaitForPass(() => Model.Instance.Login());
			Assert.False(File.Exists(Path.Combine(a.Folder, "one.txt")));
			Assert.Contains(Directory.GetFiles(Path.Combine(a.Root, "data", "Trash", "files")), f => f.EndsWith("one.txt"));
			Assert.Contains("Path=" + Path.Combine(a.Folder, "one.txt"), File.ReadAllText(Path.Combine(a.Root, "data", "Trash", "info", "one.txt.trashinfo")));
			Assert.True(File.Exists(ServerFile(a, "default", "two.txt")));
		}

		[Fact]
		public void EditsOnBothSidesAreAConflictKeepingBothCopies()
		{
			var a = TestClient.Fresh().LogIn();
			a.Write("plan.txt", "v1");
			TestClient.Synchronize();
			var b = a.Other("b").Use().LogIn();
			b.Write("plan.txt", "from b");
			TestClient.Synchronize();
			a.Use();
			a.Write("plan.txt", "from a, longer");
			ConflictEventArgs conflict = null;
			SynchronizationStatus during = null;
			Model.Instance.ConflictEvent += (s, e) => {
				conflict = e;
				during = Model.Instance.ApiProxy.GetSynchronizationStatus();
			};
			TestClient.WaitForPass(() => Model.Instance.Login());
			// The copies' bytes are counted in the totals, and the figures are gone with the pass.
			Assert.Equal(during.TotalBytesToDownload, during.BytesDownloaded);
			Assert.Equal(during.TotalBytesToUpload, during.BytesUploaded);
			// Every public field of SynchronizationStatus is read through reflection, converted to
			// long and must equal 0.
			Assert.All(typeof(SynchronizationStatus).GetFields(), f => Assert.Equal(0L, Convert.ToInt64(f.GetValue(Model.Instance.ApiProxy.GetSynchronizationStatus()))));
			Assert.Equal("plan.txt", conflict.First.RelativePath);
			// The server's version from b keeps the original name. The local edit is saved as
			// "plan (conflit *).txt" and is uploaded as well.
			Assert.Equal("from b", File.ReadAllText(Path.Combine(a.Folder, "plan.txt")));
			var copy = Directory.GetFiles(a.Folder, "plan (conflit *).txt").Single();
			Assert.Equal("from a, longer", File.ReadAllText(copy));
			Assert.True(File.Exists(ServerFile(a, "default", Path.GetFileName(copy))));
		}

		[Fact]
		public void ExcludedFoldersAndSystemFilesStayLocal()
		{
			var a = TestClient.Fresh().LogIn();
			a.Write("private/diary.txt", "secret");
			a.Write("shared/Thumbs.db", "x");
			a.Write("shared/ok.txt", "ok");
			var dir = Model.Instance.PathController.GetSynchronizedDirByName("default");
			// Unchecking "private", then calling Apply and Save, stores it as an excluded folder.
			// HasChanged is checked between Apply and Save.
			var selective = new SelectiveSyncViewModel(dir, null);
			selective.Folders.Single(f => f.Path == "private").IsChecked = false;
			selective.Apply();
			Assert.True(selective.HasChanged);
			selective.Save();
			TestClient.Synchronize();
			Assert.False(File.Exists(ServerFile(a, "default", "private/diary.txt")));
			// Thumbs.db is not uploaded even though the test sets no exclusion for the "shared"
			// folder.
			Assert.False(File.Exists(ServerFile(a, "default", "shared/Thumbs.db")));
			Assert.True(File.Exists(ServerFile(a, "default", "shared/ok.txt")));
			a.Use();
			TestClient.WaitForPass(() => Model.Instance.Login());
			// The exclusion is still there after a fresh login.
			Assert.Equal(new[] { "private" }, Model.Instance.PathController.GetSynchronizedDirByName("default").UserFilters.ExcludedFolders);
		}

		[Fact]
		public async System.Threading.Tasks.Task BackupKeepsOldVersionsAndDownloadsIntoAnEmptyFolder()
		{
			var a = TestClient.Fresh().LogIn();
			var source = Path.Combine(a.Root, "photos");
			Directory.CreateDirectory(Path.Combine(source, "2024"));
			File.WriteAllText(Path.Combine(source, "2024", "cat.txt"), "v1");
			var backup = Model.Instance.PathController.CreateBackup(source, "Photos", BackupFrequency.Monthly, 2, BackupDeletedFilesHandling.Keep);
			TestClient.WaitForPass(() => Model.Instance.QueueSynchronization(backup.File));
			Assert.NotNull(backup.LastBackup);
			foreach (var content in new[] { "v2", "v3", "v4" }) {
				File.WriteAllText(Path.Combine(source, "2024", "cat.txt"), content);
				// content[1] is the digit character, and its char code is used as minutes: '2'
				// gives 50, '3' gives 51 and '4' gives 52. Each write therefore gets a later,
				// distinct timestamp.
				File.SetLastWriteTimeUtc(Path.Combine(source, "2024", "cat.txt"), DateTime.UtcNow.AddMinutes(content[1]));
				TestClient.WaitForPass(() => Model.Instance.QueueSynchronization(backup.File));
			}
			// The source changed through v1 to v4, which superseded three versions, but the backup
			// keeps only 2.
			Assert.Equal(2, backup.GetOldVersions("2024/cat.txt").Count());
			File.Delete(Path.Combine(source, "2024", "cat.txt"));
			// With BackupDeletedFilesHandling.Keep, deleting the source file still lets the
			// download below restore v4.
			TestClient.WaitForPass(() => Model.Instance.QueueSynchronization(backup.File));

			var target = Path.Combine(a.Root, "restore");
			// The target folder is not created beforehand. Every version is two bytes, so three
			// stored copies give the 6 bytes checked below.
			await Model.Instance.DownloadBackup(backup, target);
			Assert.Equal("v4", File.ReadAllText(Path.Combine(target, "2024", "cat.txt")));
			// v4, and the two old versions kept.
			Assert.Equal(6, (await backup.GetStatistics(CancellationToken.None)).BytesUsed);

			Model.Instance.DeleteBackup(backup);
			Assert.Empty(Model.Instance.PathController.Backups);
		}

		[Fact]
		public void BackupDeletesFilesWhenItsPolicySays()
		{
			var a = TestClient.Fresh().LogIn();
			var source = Path.Combine(a.Root, "work");
			Directory.CreateDirectory(source);
			File.WriteAllText(Path.Combine(source, "old.txt"), "x");
			// Delete policy with no versions kept: removing the source file removes it from the
			// backup container on the next pass.
			var backup = Model.Instance.PathController.CreateBackup(source, "Work", BackupFrequency.Daily, 0, BackupDeletedFilesHandling.Delete);
			TestClient.WaitForPass(() => Model.Instance.QueueSynchronization(backup.File));
			Assert.True(File.Exists(ServerFile(a, backup.Name, "old.txt")));
			File.Delete(Path.Combine(source, "old.txt"));
			TestClient.WaitForPass(() => Model.Instance.QueueSynchronization(backup.File));
			Assert.False(File.Exists(ServerFile(a, backup.Name, "old.txt")));
			// A second backup of the same source folder is refused.
			Assert.Throws<ArgumentException>(() => Model.Instance.PathController.CreateBackup(source, "Work", BackupFrequency.Daily, 0, BackupDeletedFilesHandling.Delete));
		}

		[Fact]
		public void PublishThenUnpublish()
		{
			var a = TestClient.Fresh().LogIn();
			var path = a.Write("report.txt", "public");
			TestClient.Synchronize();
			var kinds = new List<PublicationEventKind>();
			Model.Instance.Publication.PublicationEvent += (s, e) => kinds.Add(e.Kind);
			// The returned URL is a file URI whose local path holds the published copy. The only
			// check on the end date is that it lies more than two days ahead.
			var url = Model.Instance.Publication.WebPublish(path, 3);
			Assert.Equal("public", File.ReadAllText(new Uri(url).LocalPath));
			Assert.Equal(url, Model.Instance.Publication.GetPublishUrl(path));
			Assert.True(Model.Instance.Publication.PublishedFiles.Single().EndDate > DateTime.UtcNow.AddDays(2));
			// Publishing an already published file returns null and raises AlreadyPublished.
			// Unpublishing twice raises Unpublished and then NotPublished, and the event order is
			// asserted at the end.
			Assert.Null(Model.Instance.Publication.WebPublish(path));
			Model.Instance.Publication.Unpublish(path);
			Model.Instance.Publication.Unpublish(path);
			Assert.False(File.Exists(new Uri(url).LocalPath));
			Assert.Null(Model.Instance.Publication.GetPublishUrl(path));
			Assert.Equal(new[] { PublicationEventKind.Published, PublicationEventKind.AlreadyPublished, PublicationEventKind.Unpublished, PublicationEventKind.NotPublished }, kinds.ToArray());
		}

		[Fact]
		public void ItemStatusOfSynchronizedChangedExcludedAndBackedUpPaths()
		{
			var a = TestClient.Fresh().LogIn();
			var synced = a.Write("done.txt", "1");
			a.Write("skip/x.txt", "x");
			var dir = Model.Instance.PathController.GetSynchronizedDirByName("default");
			// The exclusion is set on the filters directly and saved before the pass, so "skip" is
			// never uploaded.
			dir.UserFilters.ExcludedFolders = new[] { "skip" };
			dir.Save();
			TestClient.Synchronize();
			var backupFolder = Path.Combine(a.Root, "backed");
			Directory.CreateDirectory(backupFolder);
			File.WriteAllText(Path.Combine(backupFolder, "b.txt"), "b");
			Model.Instance.PathController.CreateBackup(backupFolder, "Backed", BackupFrequency.Weekly, 0, BackupDeletedFilesHandling.Keep);

			var ipc = new CommonIPC();
			var status = ipc.GetItemStatus(synced);
			Assert.Equal(SyncStatus.Synchronized, status.Status);
			Assert.True(status.CanBePublished);
			Assert.Equal(BackupStatus.CanCreateBackup, ipc.GetItemStatus(a.Root).BackupStatus);
			// While sync is paused no pass runs, so new and changed files stay Unsynchronized. The
			// change to done.txt is picked up asynchronously, hence the 10-second SpinUntil.
			Model.Instance.StateManager.IsPaused = true;
			Assert.Equal(SyncStatus.Unsynchronized, ipc.GetItemStatus(a.Write("new.txt", "n")).Status);
			a.Write("done.txt", "changed");
			Assert.True(SpinWait.SpinUntil(() => ipc.GetItemStatus(synced).Status == SyncStatus.Unsynchronized, 10000));
			// A path inside an excluded folder reports NoStatus rather than Unsynchronized.
			Assert.Equal(SyncStatus.NoStatus, ipc.GetItemStatus(Path.Combine(a.Folder, "skip", "x.txt")).Status);
			Assert.Equal(BackupStatus.IsBackupContent, ipc.GetItemStatus(Path.Combine(backupFolder, "b.txt")).BackupStatus);
			Assert.Equal(BackupStatus.IsBackupRoot, ipc.GetItemStatus(backupFolder).BackupStatus);
			Assert.Equal(BackupStatus.CannotCreateBackup, ipc.GetItemStatus(a.Root).BackupStatus);
		}

		[Fact]
		public void LoginReportsNewGoneAndMissingHubs()
		{
			var a = TestClient.Fresh().LogIn();
			// A container created on the server is reported in NewSynchronizedDirs by the next
			// login, because each login's event replaces init.
			Model.Instance.Session.CreateContainer("work", "Sync", null);
			InitializationDoneEventArgs init = null;
			Model.Instance.InitializationDoneEvent += (s, e) => init = e;
			TestClient.WaitForPass(() => Model.Instance.Login());
			Assert.Equal("work", init.NewSynchronizedDirs.Single().Name);
			var work = Model.Instance.PathController.GetSynchronizedDirByName("work");
			// The new hub gets a local folder and is activated before the pass.
			work.LocalPath = Directory.CreateDirectory(Path.Combine(a.Root, "work")).FullName;
			work.IsActive = true;
			work.Save();
			a.Write("kept.txt", "k");
			TestClient.Synchronize();
			// A hub's folder inside another hub's is refused before anything changes.
			var hub = Model.Instance.PathController.GetSynchronizedDirByName("default");
			// Setting a path inside another hub's folder throws before anything changes: the old
			// path, compared in normalized form, and the indexed file both remain.
			Assert.Throws<RootPathController.NestedSyncException>(() => hub.LocalPath = Path.Combine(work.LocalPath, "inner"));
			Assert.Equal(RootPathController.NormalizedPath(a.Folder), hub.LocalPath);
			Assert.NotNull(hub.GetFile("kept.txt"));
			// Deleting the hub's folder makes the next login report the hub in
			// SyncPathMissingSynchronizedDirs.
			Directory.Delete(a.Folder, true);
			TestClient.WaitForPass(() => Model.Instance.Login());
			Assert.Equal("default", init.SyncPathMissingSynchronizedDirs.Single().Name);
			// Deleting the container on the server makes the next login list it in
			// DeletedSynchronizedDirs.
			Model.Instance.Session.DeleteContainer("work");
			TestClient.WaitForPass(() => Model.Instance.Login());
			Assert.Equal(new[] { "work" }, init.DeletedSynchronizedDirs);
		}

		[Fact]
		public void UploadsPastTheQuotaAreReportedAndSpeedLimitsHold()
		{
			var a = TestClient.Fresh().LogIn();
			SetQuota(a, 10);
			// A 40-byte file against a 10-byte quota must raise QuotaExceeded during the login
			// pass.
			a.Write("big.txt", new string('x', 40));
			var statuses = new List<SynchonizationStatusEventArgs.eStatus>();
			Model.Instance.SynchronizationStatusEvent += (s, e) => statuses.Add(e.Status);
			TestClient.WaitForPass(() => Model.Instance.Login());
			Assert.Contains(SynchonizationStatusEventArgs.eStatus.QuotaExceeded, statuses);

			SetQuota(a, 1000000);
			// The 40000-byte file is twice the 20000 limit, so the pass should take about 2 s. The
			// check asks only for more than 1.5 s.
			GlobalOptions.Instance.UploadSpeedLimit = 20000;
			a.Write("big.txt", new string('x', 40000));
			var started = DateTime.UtcNow;
			TestClient.Synchronize();
			Assert.True(DateTime.UtcNow - started > TimeSpan.FromSeconds(1.5));
			Assert.True(File.Exists(ServerFile(a, "default", "big.txt")));
		}

		[Fact]
		public void AnotherComputerTakesABackupOver()
		{
			var a = TestClient.Fresh().LogIn();
			var source = Directory.CreateDirectory(Path.Combine(a.Root, "music")).FullName;
			File.WriteAllText(Path.Combine(source, "song.txt"), "la");
			var backup = Model.Instance.PathController.CreateBackup(source, "Music", BackupFrequency.Hourly, 1, BackupDeletedFilesHandling.Keep);
			TestClient.WaitForPass(() => Model.Instance.QueueSynchronization(backup.File));

			var b = a.Other("b").Use().LogIn();
			// Client b sees a's backup but does not own it until it attaches the backup to a
			// folder of its own.
			var theirs = Model.Instance.PathController.Backups.Single();
			Assert.False(theirs.Owned);
			var target = Directory.CreateDirectory(Path.Combine(a.Root, "music-b")).FullName;
			File.WriteAllText(Path.Combine(target, "new.txt"), "b");
			// The attached folder already holds new.txt, which the next pass uploads into the
			// backup's container.
			Model.Instance.PathController.AttachBackupToCurrentComputer(theirs, target, System.Threading.CancellationToken.None);
			TestClient.WaitForPass(() => Model.Instance.QueueSynchronization(theirs.File));
			Assert.True(theirs.Owned);
			Assert.Equal("b", File.ReadAllText(ServerFile(a, theirs.Name, "new.txt")));

			a.Use();
			TestClient.WaitForPass(() => Model.Instance.Login());
			// Once b has taken the backup over, a no longer owns it after logging in again.
			Assert.False(Model.Instance.PathController.Backups.Single().Owned);
		}

		[Fact]
		public void AFailedPassNamesTheContainerItWorkedOn()
		{
			var a = TestClient.Fresh().LogIn();
			// The hubs' state cannot be saved.
			Directory.Delete(Path.Combine(a.Conf, "state"), true);
			File.WriteAllText(Path.Combine(a.Conf, "state"), "");
			// A BlockingCollection is used because the handler may run on another thread. Take
			// throws OperationCanceledException if no error arrives within 30 s.
			var errors = new BlockingCollection<SynchonizationStatusEventArgs>();
			Model.Instance.SynchronizationStatusEvent += (s, e) => {
				if (e.Status == SynchonizationStatusEventArgs.eStatus.IndexingWholeError)
					errors.Add(e);
			};
			a.Write("x.txt", "x");
			Model.Instance.ApiProxy.SynchronizeNow();
			Assert.Equal("default", errors.Take(new CancellationTokenSource(30000).Token).Target.Container.Name);
		}

		[Fact]
		public void ANameThisSystemRefusesIsAConflictAndThePassGoesOn()
		{
			var a = TestClient.Fresh().LogIn();
			// A path the server holds but that is too long under another client's deeper folder.
			var deep = string.Join("/", Enumerable.Range(0, 19).Select(i => new string((char)('a' + i), 200)));
			Directory.CreateDirectory(ServerFile(a, "default", deep));
			File.WriteAllText(ServerFile(a, "default", "ok.txt"), "ok");
			var b = a.Other(new string('b', 250) + "/" + new string('c', 250)).Use();
			var conflicts = new List<ConflictEventArgs>();
			Model.Instance.ConflictEvent += (s, e) => conflicts.Add(e);
			b.LogIn();
			Assert.Equal("ok", File.ReadAllText(Path.Combine(b.Folder, "ok.txt")));
			// The refused path is reported as a TooLongName conflict on a prefix of the deep path,
			// while ok.txt still arrives.
			Assert.Contains(conflicts, c => c.Kind == ConflictEventArgs.ConflictKind.TooLongName && deep.StartsWith(c.First.RelativePath));
		}

		[Fact]
		public void ABackupWithAFailedUploadIsTriedAgain()
		{
			var a = TestClient.Fresh().LogIn();
			var source = Directory.CreateDirectory(Path.Combine(a.Root, "letters")).FullName;
			File.WriteAllText(Path.Combine(source, "l.txt"), "letter");
			// A 1-byte quota makes the upload of the 6-byte letter fail, so LastBackup stays null.
			SetQuota(a, 1);
			var backup = Model.Instance.PathController.CreateBackup(source, "Letters", BackupFrequency.Monthly, 0, BackupDeletedFilesHandling.Keep);
			TestClient.WaitForPass(() => Model.Instance.QueueSynchronization(backup.File));
			Assert.Null(backup.LastBackup);
			SetQuota(a, 1000000);
			// A plain pass with no backup queued still retries the failed backup.
			TestClient.Synchronize();
			Assert.Equal("letter", File.ReadAllText(ServerFile(a, backup.Name, "l.txt")));
			Assert.NotNull(backup.LastBackup);
		}

		[Fact]
		public void AChangeThatFailedToGoUpStaysUnsynchronized()
		{
			var a = TestClient.Fresh().LogIn();
			var path = a.Write("f.txt", "1");
			TestClient.Synchronize();
			// With a 1-byte quota the change cannot be uploaded, so the file stays Unsynchronized
			// even after the pass.
			SetQuota(a, 1);
			a.Write("f.txt", "changed");
			var ipc = new CommonIPC();
			Assert.True(SpinWait.SpinUntil(() => ipc.GetItemStatus(path).Status == SyncStatus.Unsynchronized, 10000));
			TestClient.Synchronize();
			Assert.Equal(SyncStatus.Unsynchronized, ipc.GetItemStatus(path).Status);
		}

		[Fact]
		public void TransfersRunAtOnceWithinTheSharedSpeedLimit()
		{
			var a = TestClient.Fresh().LogIn();
			// Four files of 20000 bytes with three connections allowed: at most three can upload
			// at once.
			GlobalOptions.Instance.NetworkSimultaneousConnections = 3;
			GlobalOptions.Instance.UploadSpeedLimit = 40000;
			for (int i = 0; i < 4; i++)
				a.Write("f" + i + ".bin", new string('x', 20000));
			int most = 0;
			var started = DateTime.UtcNow;
			// The pass runs on a worker thread while this thread busy-polls the container root for
			// *.uploading files, recording the highest count seen.
			var pass = System.Threading.Tasks.Task.Run(() => TestClient.Synchronize());
			while (!pass.IsCompleted)
				most = Math.Max(most, Directory.GetFiles(ServerFile(a, "default", ""), "*.uploading").Length);
			pass.Wait();
			Assert.Equal(3, most);
			// 80000 bytes at a shared limit of 40000 take about 2 s, and the check asks for more
			// than 1.8 s. If each connection had its own limit, the pass would finish sooner.
			Assert.True(DateTime.UtcNow - started > TimeSpan.FromSeconds(1.8));
		}
	}
}
