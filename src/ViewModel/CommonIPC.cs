/*
 * Answers shell-integration queries about local paths: sync and backup status, older versions,
 * publication and on-demand backups. Each query asks the model's path controller for the frozen
 * files that cover the path. GetItemStatus folds every covering container into one ItemStatus and
 * hides the sync status while the DisplayOverlay option is off. GetOlderVersions and
 * GetOlderVersionDescriptor share _lastOlderVersions: the first fills it and returns indexes, and
 * the second resolves an index against the latest listing.
 */
using System.Linq;
using Telmeria.Sysatia.Sync.Miscellaneous;
using System.Collections.Generic;
using Telmeria.Sysatia.Sync.Database;
using System;
using Telmeria.Sysatia.Interface;
using Telmeria.Sysatia.Sync.IPC;
using Telmeria.Sysatia.Sync.Library.Interface.PlatformSpecific;
using Telmeria.Utility;

namespace Telmeria.Sysatia.Sync.ViewModel
{
	public class CommonIPC
	{

		/// <summary>
		/// Cached DisplayOverlay option, kept current by the PropertyChanged handler.
		/// </summary>
		bool						_displayStatus;
		IList< Tuple< FrozenFile, FrozenFile > >	_lastOlderVersions;

		public CommonIPC()
		{
			_displayStatus = GlobalOptions.Instance.DisplayOverlay;
			GlobalOptions.Instance.PropertyChanged += Instance_PropertyChanged;
		}

		void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if ( e.PropertyName == "DisplayOverlay")
				_displayStatus = GlobalOptions.Instance.DisplayOverlay;
		}

		public ItemStatus GetItemStatus( string absolutePath )
		{
			// Error here marks "no container matched" and becomes NoStatus after the loop; an
			// exception sets it again.
			SyncStatus status = SyncStatus.Error;
			BackupStatus backupStatus = BackupStatus.NoStatus;
			bool isPublished = false;
			bool canBePublished = false;
			try {
				// Higher Kind values come first and each container overwrites status, so the last
				// container processed decides the final status.
				foreach ( var frozenFile in Model.Instance.PathController.GetFrozenFiles(absolutePath).OrderBy( f => f.Container, ContainerComparer.Instance )) {
					LocalContainer dir = Model.Instance.PathController.GetContainerByName( frozenFile.IContainer.Name );
					switch ( dir.Kind ) {
					case ContainerKind.Backup :
						// An empty relative path is the backup root; subfolders get no backup
						// status, while files inside count as backup content.
						if ( String.IsNullOrEmpty( frozenFile.RelativePath ) )
							backupStatus = BackupStatus.IsBackupRoot;
						else if ( frozenFile.Folder )
							backupStatus = BackupStatus.NoStatus;
						else
							backupStatus = BackupStatus.IsBackupContent;
						status = SyncStatus.NoStatus;
						break ;
					case ContainerKind.Sync:
						var syncDir = (SynchronizedDir)dir;
						// Inactive directories, and paths matched by the system or user filters,
						// show no sync status.
						if ( !syncDir.IsActive ) {
							status = SyncStatus.NoStatus;
							break ;
						}
						if ( Model.Instance.SystemFilters.IsMatch( frozenFile.RelativePath ) ) {
							status = SyncStatus.NoStatus;
							break ;
						}
						if ( syncDir.UserFilters.IsMatch( frozenFile.RelativePath ) ) {
							status = SyncStatus.NoStatus;
							break ;
						}
						if ( Model.Instance.DirtyObjects.IsDirty(frozenFile) )
							status = SyncStatus.Unsynchronized;
						else
						{
							var localFile = dir.GetFile( frozenFile.RelativePath );
							// The file exists on disk but the directory has no record of it and it
							// is not the root, so it is marked dirty and queued; a status query
							// can therefore start a synchronization.
							if ( localFile == null && !String.IsNullOrEmpty(frozenFile.RelativePath) )
							{
								if ( PlatformManager.Instance.FileSystem.Exists(absolutePath) )
								{
									status = SyncStatus.Unsynchronized;
									Model.Instance.DirtyObjects.MarkAsDirty( frozenFile );
									Model.Instance.QueueSynchronization( frozenFile );
								}
								else
									status = SyncStatus.NoStatus;
							}
							else
								status = SyncStatus.Synchronized;
						}
						if ( status != SyncStatus.NoStatus ) {
							// Only non-root items can be published, and publication is read only
							// when a status was found.
							canBePublished = !String.IsNullOrEmpty(frozenFile.RelativePath);
							isPublished = Model.Instance.Publication.IsPublished(frozenFile);
						}
						break ;
					}
				}
				if ( status == SyncStatus.Error ) {
					status = SyncStatus.NoStatus;
					canBePublished = false;
					backupStatus = BackupStatus.NoStatus;
				}
				// Folders with no backup role are offered as backup candidates only while
				// connected; while Paused they cannot be backed up.
				if (backupStatus == BackupStatus.NoStatus)
				{
					IFileInfo info = PlatformManager.Instance.FileSystem.Info(absolutePath);
					var sysatiaState = Model.Instance.StateManager.CurrentState;
					if (sysatiaState > StateManager.State.Disconnected && info.Exists && info.Folder)
						backupStatus = sysatiaState == StateManager.State.Paused 
							? BackupStatus.CannotCreateBackup : BackupStatus.CanCreateBackup;
				}
			} catch ( Exception ex ) {
				Log.Main.Error( "Cannot give status for file {0}: {1}", absolutePath, ex );
				// backupStatus and isPublished keep whatever was set before the exception.
				status = SyncStatus.Error;
				canBePublished = false;
			}
			// With overlays off, only the sync status is hidden; the backup and publication flags
			// are still returned.
			return new ItemStatus( _displayStatus ? status : SyncStatus.NoStatus, backupStatus, isPublished, canBePublished );
		}

		/// <summary>
		/// Ids returned are indexes into a list kept for GetOlderVersionDescriptor; every call
		/// replaces that list, so ids from an earlier call may point to other versions.
		/// </summary>
		public Tuple< long, DateTime >[] GetOlderVersions( string absolutePath )
		{
			try {
				// The list is replaced before the lookup, so a failing call leaves it empty or
				// partly filled.
				_lastOlderVersions = new List< Tuple< FrozenFile, FrozenFile > >();
				var olders = new List< Tuple< long, DateTime > >();
				foreach ( var f in Model.Instance.PathController.GetFrozenFiles(absolutePath).Where( f => f.Container.Kind == ContainerKind.Backup ) ) {
					var oldVersions = ( (BackupDir) Model.Instance.PathController.GetContainerByName( f.Container.Name ) ).GetOldVersions( f.RelativePath );
					foreach( var old in oldVersions ) {
						// The id is the running count, giving 0, 1, 2 and so on across all
						// backups, which matches the index in _lastOlderVersions.
						olders.Add( Tuple.Create((long)olders.Count, old.ValidFrom) );
						// Pairs the backup's frozen file with a frozen copy of that old version.
						_lastOlderVersions.Add( Tuple.Create( f, old.Freeze() ) );
					}
				}
				return olders.ToArray();
			} catch ( Exception ex ) {
				Log.Main.Error( "Failed to give older versions for {0}: {1}", absolutePath, ex );
			}
			return new Tuple< long, DateTime >[]{};
		}

		public Tuple< FrozenFile, FrozenFile > GetOlderVersionDescriptor( long id )
		{
			// An id past the list, or any id before a listing exists, logs an error and returns
			// null.
			if ( _lastOlderVersions != null && id < _lastOlderVersions.Count ) {
				return _lastOlderVersions[ (int) id ];
			}
			Log.Main.Error("Got an invalid file ID {0}.", id);
			return null;
		}

		public void IncrementBackup( string absolutePath )
		{
			var dir = Model.Instance.PathController.GetContainerByPath< BackupDir >(absolutePath);
			// A null lookup means no backup container was found, and nothing is queued.
			if ( dir == null )
				return ;
			Model.Instance.QueueSynchronization(dir.File);
			Model.Instance.TriggerSynchronization();
		}

		public void Publish( string absolutePath )
		{
			Model.Instance.Publication.WebPublish( absolutePath );
		}

		public void Unpublish( string absolutePath )
		{
			Model.Instance.Publication.Unpublish( absolutePath );
		}

		public string GetPublishUrl( string absolutePath )
		{
			return Model.Instance.Publication.GetPublishUrl( absolutePath );
		}

		private class ContainerComparer : IComparer< FrozenLocalContainer > {
			public static readonly ContainerComparer Instance = new ContainerComparer();
			public int Compare( FrozenLocalContainer x, FrozenLocalContainer y ) {
				// Subtracting kinds sorts higher Kind first; ties fall back to an ordinal
				// comparison of LocalPath.
				var comp = y.Kind - x.Kind;
				if ( comp != 0 )
					return comp;
				return StringComparer.Ordinal.Compare( x.LocalPath, y.LocalPath );
			}
		}

		/// <summary>
		/// Immutable result returned by GetItemStatus.
		/// </summary>
		public struct ItemStatus {
			public readonly SyncStatus Status;
			public readonly BackupStatus BackupStatus;
			public readonly bool IsPublished;
			public readonly bool CanBePublished;
			public ItemStatus( SyncStatus status, BackupStatus backupStatus, bool isPublished, bool canBePublished ) {
				Status = status;
				IsPublished = isPublished;
				CanBePublished = canBePublished;
				BackupStatus = backupStatus;
			}
		}

	}

}
