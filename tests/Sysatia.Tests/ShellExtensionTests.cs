/*
 * Exercises the shell-extension IPC interface end to end against one logged-in test client,
 * checking status, publishing, older-version recovery and backup creation. The test first
 * synchronizes a file and starts the IPC server, then gets a remoting proxy from the shell
 * extension URL. Every later step goes through that proxy. The steps share the client's Root
 * folder and the Model singleton, so each one builds on the state the earlier ones leave.
 */
using System;
using System.IO;
using System.Linq;
using Telmeria.Sysatia.Interface.Constant;
using Telmeria.Sysatia.Sync;
using Telmeria.Sysatia.Sync.IPC;
using Xunit;

namespace Sysatia.Tests
{
	public class ShellExtensionTests
	{
		[Fact]
		public void ExtensionGetsStatusPublishesAndRestoresOldVersions()
		{
			var a = TestClient.Fresh().LogIn();
			var file = a.Write("shared.txt", "s");
			TestClient.Synchronize();
			// The server is started before the proxy is made, so calls through the proxy have a
			// listener to reach.
			ShellExtensionIPC.StartServer();
			var ipc = (IShellExtensionIPC)Activator.GetObject(typeof(IShellExtensionIPC), IPCConstants.SHELLEXT_URL);

			int status, backupStatus;
			bool published, canBePublished;
			ipc.GetItemStatus(file, out status, out backupStatus, out published, out canBePublished);
			Assert.Equal((int)SyncStatus.Synchronized, status);
			Assert.True(canBePublished);
			Assert.False(published);
			ipc.Publish(file);
			ipc.GetItemStatus(file, out status, out backupStatus, out published, out canBePublished);
			Assert.True(published);
			Assert.StartsWith("file://", ipc.GetPublishUrl(file));

			// The "kept" folder lies outside the synchronized hub folder and becomes a backup
			// source of its own.
			var folder = Directory.CreateDirectory(Path.Combine(a.Root, "kept")).FullName;
			var kept = Path.Combine(folder, "k.txt");
			File.WriteAllText(kept, "old");
			var backup = Model.Instance.PathController.CreateBackup(folder, "Kept", BackupFrequency.Monthly, 3, BackupDeletedFilesHandling.Keep);
			TestClient.WaitForPass(() => ipc.IncrementBackup(folder));
			File.WriteAllText(kept, "new content");
			// The double trigger of the first increment leaves a pass behind, which may start before
			// the second increment is queued and so skip the backup: then the next pass takes it.
			for (int i = 0; i < 3 && ipc.GetOlderVersions(kept).Length == 0; ++i)
				TestClient.WaitForPass(() => ipc.IncrementBackup(folder));
			var versions = ipc.GetOlderVersions(kept);
			Assert.Single(versions);
			// An id that matches no older version is rejected with an ArgumentException.
			Assert.Throws<ArgumentException>(() => ipc.DownloadOlderVersion(7));
			// Restoring writes the old version beside the current file rather than over it, so the
			// folder ends up with exactly one other file, and that file holds "old".
			ipc.DownloadOlderVersion(versions[0].Item1);
			Assert.Equal("new content", File.ReadAllText(kept));
			var restored = Directory.GetFiles(folder).Single(f => f != kept);
			Assert.Equal("old", File.ReadAllText(restored));

			// A folder of the hub is backed up while the hub goes on synchronizing it.
			var docs = Path.GetDirectoryName(a.Write("docs/d.txt", "d"));
			ipc.GetItemStatus(docs, out status, out backupStatus, out published, out canBePublished);
			Assert.Equal((int)BackupStatus.CanCreateBackup, backupStatus);
			TestClient.WaitForPass(() => ipc.CreateBackup(docs));
			var created = Model.Instance.PathController.Backups.Single(b => b.DisplayName == "docs");
			Assert.Equal(BackupFrequency.Monthly, created.Frequency);
			// A backup created through the IPC call keeps no old versions.
			Assert.Equal(0, created.VersionsKept);
			Assert.Equal("d", File.ReadAllText(SyncTests.ServerFile(a, created.Name, "d.txt")));
			// The same file still reaches the hub's "default" container, so backing up the folder
			// does not take it out of synchronization.
			Assert.Equal("d", File.ReadAllText(SyncTests.ServerFile(a, "default", "docs/d.txt")));
		}
	}
}
