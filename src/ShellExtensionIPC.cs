using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Telmeria.Sysatia.Interface;
using Telmeria.Sysatia.Interface.Constant;
using Telmeria.Sysatia.Sync.IPC;
using Telmeria.Sysatia.Sync.ViewModel;
using Telmeria.Utility;

namespace Telmeria.Sysatia.Sync
{
	/// <summary>
	/// Answers the file manager's extension over an IPC channel, through CommonIPC.
	/// </summary>
	public class ShellExtensionIPC : MarshalByRefObject, IShellExtensionIPC
	{
		static IpcChannel _channel;

		readonly CommonIPC _common = new CommonIPC();

		/// <summary>
		/// Serves one instance at IPCConstants.SHELLEXT_URL.
		/// </summary>
		public static void StartServer()
		{
			if (_channel != null)
				return;
			_channel = new IpcChannel(IPCConstants.PORT_NAME);
			ChannelServices.RegisterChannel(_channel, false);
			RemotingServices.Marshal(new ShellExtensionIPC(), IPCConstants.SHELLEXT_OBJECT_NAME, typeof(IShellExtensionIPC));
		}

		/// <summary>
		/// The instance lives as long as the program.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Publish(string absolutePath)
		{
			_common.Publish(absolutePath);
		}

		public void Unpublish(string absolutePath)
		{
			_common.Unpublish(absolutePath);
		}

		public string GetPublishUrl(string absolutePath)
		{
			return _common.GetPublishUrl(absolutePath);
		}

		public void GetItemStatus(string absolutePath, out int status, out int backupStatus, out bool published, out bool canBePublished)
		{
			var itemStatus = _common.GetItemStatus(absolutePath);
			status = (int)itemStatus.Status;
			backupStatus = (int)itemStatus.BackupStatus;
			published = itemStatus.IsPublished;
			canBePublished = itemStatus.CanBePublished;
		}

		public Tuple<long, DateTime>[] GetOlderVersions(string absolutePath)
		{
			return _common.GetOlderVersions(absolutePath);
		}

		/// <summary>
		/// Downloads the chosen version beside the current file, named after its date.
		/// </summary>
		public void DownloadOlderVersion(long versionId)
		{
			var descriptor = _common.GetOlderVersionDescriptor(versionId);
			if (descriptor == null)
				throw new ArgumentException("Unknown version " + versionId, "versionId");
			var current = descriptor.Item1;
			var old = descriptor.Item2;
			var validFrom = new DateTime(old.LocalModified, DateTimeKind.Utc).ToLocalTime();
			var target = Path.Combine(Path.GetDirectoryName(current.LocalPath), Path.GetFileNameWithoutExtension(current.LocalPath)
				+ " (" + validFrom.ToString("yyyy-MM-dd HHmmss") + ")" + Path.GetExtension(current.LocalPath));
			Model.Instance.Download(Model.Instance.Session, old.Container.Name, old.RelativePath, old.Version, target, old.Size);
		}

		/// <summary>
		/// Backs a folder up under its name, as the daemon does: monthly, no old versions, deleted
		/// files deleted.
		/// </summary>
		public void CreateBackup(string absolutePath)
		{
			var backup = Model.Instance.PathController.CreateBackup(absolutePath, Path.GetFileName(RootPathController.NormalizedPath(absolutePath)),
				BackupFrequency.Monthly, 0, BackupDeletedFilesHandling.Delete);
			Model.Instance.QueueSynchronization(backup.File);
		}

		public void IncrementBackup(string absolutePath)
		{
			_common.IncrementBackup(absolutePath);
		}
	}
}
