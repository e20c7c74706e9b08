/*
 * Declares D-Bus interfaces for daemon state and login, account and publication operations,
 * backups and settings, plus the standard freedesktop Properties and Application interfaces. The
 * Interface attribute binds each one to its bus interface name, and the delegates at the top give
 * the signatures of the signals exposed as events.
 */
using System.Collections.Generic;
using DBus;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	public delegate void CoreMessageCallback( CoreMessage.eLevel level, string message, string targetPath);
	public delegate void ItemChangedCallback(string absolutePath);
	public delegate void StateChangedCallback(string oldState, string newState);
	/// <summary>
	/// Follows the freedesktop PropertiesChanged signal: the interface whose properties changed, a
	/// map of their new values, and the names of properties that changed without a value being
	/// sent.
	/// </summary>
	public delegate void PropertiesChangedCallback (string iface, IDictionary<string, object> changed_properties, string[] invalidated_properties);

	[Interface("com.sysatia.general")]
	public interface IDBusGeneral
	{
		string CurrentState { get; }
		long CurrentUploadSpeed { get; }
		long CurrentDownloadSpeed { get; }
		TimeStampedMessage[] LastMessages { get; }
		event CoreMessageCallback Messages;

		void Login(string email, string password, string synchronizedDir);
		void Reconnect();
		void Stop();

		event StateChangedCallback StateChanged;
	}

	[Interface("com.sysatia.account")]
	public interface IDBusAccount
	{
		/// <summary>
		/// The Argument attribute gives the returned value the bus argument name status.
		/// </summary>
		[return: Argument("status")]
		DBusItemStatus GetItemStatus(string absolutePath);

		QueueStatus QueueStatus { get; }
		DBusOperationProgress[] RunningOperations { get; }

		event ItemChangedCallback ItemChanged;

		PublicationDescriptor[] PublishedFiles {get;}

		[return: Argument("publicUrl")]
		string GetPublishUrl(string absolutePath);

		void Logout();

		string Account { get; }
		string SynchronizedDir { get; set; }
		string[] ExcludedFolders { get; set; }

		void SynchronizeNow();

		void PublishWithDuration(string absolutePath, int duration);
		void Publish(string absolutePath);
		void Unpublish(string absolutePath);

		void SetPauseState(bool paused);

		long TotalBytes { get; }
		long UsedBytes { get; }

		void CreateBackup(string path, string name, string frequency, int versionsKept, bool keepDeletedFiles);
	}

	/// <summary>
	/// Get, Set and GetAll take the name of the interface that owns the property, since one object
	/// may carry properties of several interfaces.
	/// </summary>
	[Interface("org.freedesktop.DBus.Properties")]
	public interface Properties {
		[return:Argument("value")]
		object Get (string @interface, string propname);

		void Set (string @interface, string propname, object value);

		[return:Argument("props")]
		IDictionary<string, object> GetAll (string @interface);

		event PropertiesChangedCallback PropertiesChanged;
	}

	[Interface("com.sysatia.backup")]
	public interface IDBusBackup
	{
		string Name { get; }
		bool Owned { get; }
		long LastBackup { get; }
		long Size { get; }
		string LocalPath { get; set; }
		bool BackupInProgress { get; }
		string Frequency { get; set; }
		string DeletePolicy { get; set; }
		int VersionsKept { get; set; }

		void BackupNow();
		void DownloadInto(string localPath);
		void AttachToThisComputer(string localPath);
		void Delete();
	}
	[Interface("com.sysatia.settings")]
	public interface IDBusSettings
	{
		uint TimeBetweenSynchronization { get; set; }
		bool UseRecycleBin { get; set; }
		bool AllowBugReporting { get; set; }
		long UploadSpeedLimit { get; set; }
		long DownloadSpeedLimit { get; set; }
		/// <summary>
		/// The proxy values have no setters, unlike the properties above. This interface changes
		/// them through SetProxy, SetAuthenticatedProxy and UnsetProxy, and it exposes no password
		/// value.
		/// </summary>
		bool ProxyEnabled { get; }
		string ProxyHost { get; }
		int ProxyPort { get; }
		string ProxyUsername { get; }

		string GetSetting (string setting);
		void SetSetting (string setting, string value);

		void SetProxy(string hostname, int port);
		void SetAuthenticatedProxy (string hostname, int port, string username, string password);
		void UnsetProxy ();
	}

	/// <summary>
	/// Standard application activation interface: activate the app, open a list of URIs, or run a
	/// named action with parameters, each call carrying a platform data map.
	/// </summary>
	[Interface("org.freedesktop.Application")]
	public interface IApplication {
		void Activate (IDictionary<string,object> platform_data);
		void Open (string[] uris, IDictionary<string,object> platform_data);
		void ActivateAction (string action_name, object[] parameter, IDictionary<string,object> platform_data);
	}
}
