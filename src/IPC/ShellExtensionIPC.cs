/*
 * Declares the requests a shell extension makes about a path (publish, unpublish, public URL,
 * status, older versions, backups) and enums that name sync, directory, publication and backup
 * states.
 */
using System;

namespace Telmeria.Sysatia.Sync.IPC
{
	public interface IShellExtensionIPC
	{
		void Publish(string absolutePath);
		void Unpublish(string absolutePath);
		string GetPublishUrl(string absolutePath);
		/// <summary>
		/// Answers come back through out parameters, and status and backupStatus are typed int
		/// rather than as the enums declared below.
		/// </summary>
		void GetItemStatus(string absolutePath, out int status, out int backupStatus, out Boolean published, out Boolean canBePublished);
		Tuple<long,DateTime>[] GetOlderVersions(string absolutePath);
		void DownloadOlderVersion(long versionId);
		void CreateBackup(string absolutePath);
		void IncrementBackup(string absolutePath);
	}

	public enum SyncStatus
	{
		NoStatus = 0,
		Synchronized,
		Unsynchronized,
		Error
	}

	public enum DirectoryStatus
	{
		CanBeSynchronized = 0,
		CannotBeSyncronized,
		RootActive,
		RootInactive,
		NotRootActive,
		NotRootInactive,
		Error
	}

	public enum PublicationStatus
	{
		Published = 0,
		Unpublished = 1,
		NotSupported = 2
	}

	public enum BackupStatus
	{
		NoStatus = 0,
		CanCreateBackup,
		IsBackupRoot,
		IsBackupContent,
		CannotCreateBackup
	}
}
